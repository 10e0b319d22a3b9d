/*
 * Wraps a Bullet sphere of the given radius as this framework's collision shape.
 */
using Axiom.Math;

namespace GameFramework.Physics.CollisionShapes
{
    class SphereShape : CollisionShape
    {
        public SphereShape(float radius) : base()
        {
            this.shape = new XnaDevRu.Bullet.SphereShape(radius);
        }
    }
}
