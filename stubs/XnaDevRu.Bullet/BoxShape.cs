// Stand-in for the BulletX physics library (XnaDevRu.Bullet): a box about the body's centre.
using System.Collections.Generic;

using Jitter2.Collision.Shapes;
using Jitter2.LinearMath;
using Microsoft.Xna.Framework;

namespace XnaDevRu.Bullet
{
    /// <summary>
    /// A box given by its half extents, simulated as a Jitter2 box (which takes full extents).
    /// </summary>
    public class BoxShape : CollisionShape
    {
        private Vector3 halfExtents;

        public BoxShape(Vector3 boxHalfExtents)
        {
            halfExtents = boxHalfExtents;
        }

        public override void CalculateLocalInertia(float mass, out Vector3 inertia)
        {
            Vector3 size = halfExtents * 2;
            inertia = mass / 12 * new Vector3(size.Y * size.Y + size.Z * size.Z,
                                              size.X * size.X + size.Z * size.Z,
                                              size.X * size.X + size.Y * size.Y);
        }

        internal override IEnumerable<RigidBodyShape> CreateJitterShapes()
        {
            JVector size = JitterMath.ToJitter(halfExtents * 2);
            return new RigidBodyShape[] { new Jitter2.Collision.Shapes.BoxShape(size) };
        }
    }
}
