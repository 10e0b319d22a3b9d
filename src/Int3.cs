/*
 * Integer triples that VoxelMap and GrenadeProjectile use as voxel coordinates: their components
 * can be read and written by name or by index, combined with component-wise arithmetic, and
 * converted to and from Axiom's Vector3.
 */
using Axiom.Math;

namespace GameFramework
{
    /// <summary>
    /// Integer triple for voxel and grid coordinates; made from a Vector3 it truncates each
    /// component. Compared by value, so it serves as a Dictionary key.
    /// </summary>
    struct Int3
    {
        public int x;
        public int y;
        public int z;

        public Int3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Int3(Vector3 v)
        {
            // The cast truncates toward zero, so (2.9, -0.5, 7) becomes (2, 0, 7); small negative
            // values land on 0, not -1.
            x = (int)v.x;
            y = (int)v.y;
            z = (int)v.z;
        }

        public int this[int index]
        {
            get
            {
                // Any index other than 0 or 1, such as 5 or -1, reads z, since there is no range
                // check.
                return index == 0 ? x : index == 1 ? y : z;
            }
            set
            {
                // The setter writes z for any index other than 0 or 1, as the getter reads it.
                if (index == 0)
                    x = value;
                else if (index == 1)
                    y = value;
                else
                    z = value;
            }
        }

        public Vector3 ToVector3()
        {
            return new Vector3(x, y, z);
        }

        public static bool operator ==(Int3 a, Int3 b)
        {
            return a.x == b.x && a.y == b.y && a.z == b.z;
        }

        public static bool operator !=(Int3 a, Int3 b)
        {
            return !(a == b);
        }

        public static Int3 operator +(Int3 a, Int3 b)
        {
            return new Int3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Int3 operator -(Int3 a, Int3 b)
        {
            return new Int3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Int3 operator *(Int3 a, int s)
        {
            return new Int3(a.x * s, a.y * s, a.z * s);
        }

        public override bool Equals(object obj)
        {
            // Null or a boxed value of another type gives false.
            return obj is Int3 && this == (Int3)obj;
        }

        public override int GetHashCode()
        {
            // Each component is multiplied by a large constant and the results are XORed, with
            // overflow wrapping; equal triples hash alike, as == requires, so (1, 0, 0) hashes to
            // 73856093.
            return (x * 73856093) ^ (y * 19349663) ^ (z * 83492791);
        }
    }
}
