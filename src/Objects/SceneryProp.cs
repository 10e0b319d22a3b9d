/*
 * A Prop subtype with no behaviour of its own; each constructor forwards to the matching Prop
 * constructor.
 */
using Axiom.Math;

namespace GameFramework.Objects
{
    class SceneryProp : Prop
    {
        public SceneryProp()
        {
        }
        
        public SceneryProp(Vector3 pos, Vector3 vel, Quaternion orientation) :
            base(pos, vel, orientation)
        {
        }
        
        public SceneryProp(Vector3 pos, Vector3 vel, Quaternion orientation, StdObject owner) :
            base(pos, vel, orientation, owner)
        {
        }
    }
}
