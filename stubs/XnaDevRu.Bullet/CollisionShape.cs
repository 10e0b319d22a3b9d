// Stand-in for the BulletX physics library (XnaDevRu.Bullet): the base of the collision shapes.
using System.Collections.Generic;

using Jitter2.Collision.Shapes;
using Microsoft.Xna.Framework;

namespace XnaDevRu.Bullet
{
    /// <summary>
    /// A shape a body collides with; each body gets its own Jitter2 shapes made from it.
    /// </summary>
    public abstract class CollisionShape
    {
        /// <summary>
        /// The diagonal of the inertia tensor about the shape's centre for the given mass.
        /// </summary>
        public abstract void CalculateLocalInertia(float mass, out Vector3 inertia);

        /// <summary>
        /// New Jitter2 shapes for one body; a Jitter2 shape belongs to a single body.
        /// </summary>
        internal abstract IEnumerable<RigidBodyShape> CreateJitterShapes();
    }
}
