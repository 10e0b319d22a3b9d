// Stand-in for the BulletX physics library (XnaDevRu.Bullet): a sphere about the body's centre.
using System.Collections.Generic;

using Jitter2.Collision.Shapes;
using Microsoft.Xna.Framework;

namespace XnaDevRu.Bullet
{
    /// <summary>
    /// A sphere of the given radius, simulated as a Jitter2 sphere.
    /// </summary>
    public class SphereShape : CollisionShape
    {
        private float radius;

        public SphereShape(float radius)
        {
            this.radius = radius;
        }

        public float Radius
        {
            get { return radius; }
        }

        public override void CalculateLocalInertia(float mass, out Vector3 inertia)
        {
            float i = 0.4f * mass * radius * radius;
            inertia = new Vector3(i, i, i);
        }

        internal override IEnumerable<RigidBodyShape> CreateJitterShapes()
        {
            return new RigidBodyShape[] { new Jitter2.Collision.Shapes.SphereShape(radius) };
        }
    }
}
