/*
 * Keeps an object pinned to its owner at an offset measured along the owner's own axes, copying
 * the owner's orientation and velocity.
 */
using Axiom.Math;
using GameFramework.Objects;
using GameFramework.Objects.Agents;

namespace GameFramework.Movement
{
    class RelativeMovement:BaseMovement
    {
        private Vector3 _offset;

        public RelativeMovement(string name,StdObject outer,Vector3 offset):base(name,outer)
        {
            _offset = offset;
        }

        public Vector3 Offset
        {
            get { return _offset; }
            set { _offset = value; }
        }
        public override void Activate()
        {

        }

        public override void Deactivate()
        {
        }

        public override void Update(float timeSinceLast)
        {
            if (_outer.Owner != null)
            {
                Vector3 x, y, z;
                // For a player the axes come from the eye angles, so the offset follows where the
                // player looks; otherwise the body orientation is used. For example, offset (0, 1,
                // -2) puts the object one unit along the owner's y axis and two units against its
                // z axis.
                if (_outer.Owner.IsPlayer)
                {
                    Quaternion q = ((Agent)_outer.Owner).EyeAngles;
                    q.ToAxes(out x, out y, out z);
                }
                else
                {
                    _outer.Owner.Orientation.ToAxes(out x, out y, out z);
                }

                _outer.Position = _outer.Owner.Position + x * _offset[0] + y * _offset[1] + z * _offset[2];
                // Orientation is copied from the body, even when the position used eye angles.
                _outer.Orientation = _outer.Owner.Orientation;
                _outer.Velocity = _outer.Owner.Velocity;
            }
            base.Update(timeSinceLast);
        }
         
    }
}
