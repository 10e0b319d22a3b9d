// Stand-in for the Axiom 3-D engine: a bounding sphere.
namespace Axiom.Math
{
    /// <summary>
    /// A sphere given by its Center and Radius.
    /// </summary>
    public class Sphere
    {
        private Vector3 center;
        private float radius;

        public Sphere(Vector3 center, float radius)
        {
            this.center = center;
            this.radius = radius;
        }

        public Vector3 Center
        {
            get { return center; }
        }

        public float Radius
        {
            get { return radius; }
        }

        /// <summary>True when the spheres overlap or touch.</summary>
        public bool Intersects(Sphere sphere)
        {
            if (sphere == null)
            {
                return false;
            }
            float r = radius + sphere.radius;
            return (sphere.center - center).LengthSquared <= r * r;
        }

        /// <summary>True when the sphere reaches into the box.</summary>
        public bool Intersects(AxisAlignedBox box)
        {
            return box != null && box.Intersects(this);
        }
    }
}
