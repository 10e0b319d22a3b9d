// Stand-in for the Axiom 3-D engine: an axis-aligned bounding box.
namespace Axiom.Math
{
    /// <summary>
    /// A box whose faces line up with the axes, given by its Minimum and Maximum corners. A box
    /// made with no corners is null: it holds nothing until something is merged into it.
    /// </summary>
    public class AxisAlignedBox
    {
        private Vector3 minimum;
        private Vector3 maximum;
        private bool isNull;

        /// <summary>A null box.</summary>
        public AxisAlignedBox()
        {
            isNull = true;
        }

        public AxisAlignedBox(Vector3 min, Vector3 max)
        {
            SetExtents(min, max);
        }

        public Vector3 Minimum
        {
            get { return minimum; }
        }

        public Vector3 Maximum
        {
            get { return maximum; }
        }

        public bool IsNull
        {
            get { return isNull; }
        }

        public Vector3 Center
        {
            get { return (minimum + maximum) * 0.5f; }
        }

        /// <summary>The eight corners: each combination of minimum and maximum per axis.</summary>
        public Vector3[] Corners
        {
            get
            {
                return new Vector3[]
                {
                    new Vector3(minimum.x, minimum.y, minimum.z),
                    new Vector3(maximum.x, minimum.y, minimum.z),
                    new Vector3(minimum.x, maximum.y, minimum.z),
                    new Vector3(maximum.x, maximum.y, minimum.z),
                    new Vector3(minimum.x, minimum.y, maximum.z),
                    new Vector3(maximum.x, minimum.y, maximum.z),
                    new Vector3(minimum.x, maximum.y, maximum.z),
                    new Vector3(maximum.x, maximum.y, maximum.z)
                };
            }
        }

        public void SetExtents(Vector3 min, Vector3 max)
        {
            isNull = false;
            minimum = min;
            maximum = max;
        }

        /// <summary>Grows this box to hold box too; a null box adds nothing.</summary>
        public void Merge(AxisAlignedBox box)
        {
            if (box == null || box.isNull)
            {
                return;
            }
            if (isNull)
            {
                SetExtents(box.minimum, box.maximum);
                return;
            }
            minimum = new Vector3(
                System.Math.Min(minimum.x, box.minimum.x),
                System.Math.Min(minimum.y, box.minimum.y),
                System.Math.Min(minimum.z, box.minimum.z));
            maximum = new Vector3(
                System.Math.Max(maximum.x, box.maximum.x),
                System.Math.Max(maximum.y, box.maximum.y),
                System.Math.Max(maximum.z, box.maximum.z));
        }

        /// <summary>True when the boxes overlap or touch; never for a null box.</summary>
        public bool Intersects(AxisAlignedBox box)
        {
            if (box == null || isNull || box.isNull)
            {
                return false;
            }
            return maximum.x >= box.minimum.x && minimum.x <= box.maximum.x
                && maximum.y >= box.minimum.y && minimum.y <= box.maximum.y
                && maximum.z >= box.minimum.z && minimum.z <= box.maximum.z;
        }

        /// <summary>True when the sphere reaches into the box.</summary>
        public bool Intersects(Sphere sphere)
        {
            if (sphere == null || isNull)
            {
                return false;
            }
            Vector3 c = sphere.Center;
            float d = 0;
            for (int i = 0; i < 3; i++)
            {
                if (c[i] < minimum[i])
                {
                    float s = c[i] - minimum[i];
                    d += s * s;
                }
                else if (c[i] > maximum[i])
                {
                    float s = c[i] - maximum[i];
                    d += s * s;
                }
            }
            return d <= sphere.Radius * sphere.Radius;
        }

        /// <summary>True when the point lies inside the box or on its faces.</summary>
        public bool Intersects(Vector3 point)
        {
            if (isNull)
            {
                return false;
            }
            return point.x >= minimum.x && point.x <= maximum.x
                && point.y >= minimum.y && point.y <= maximum.y
                && point.z >= minimum.z && point.z <= maximum.z;
        }
    }
}
