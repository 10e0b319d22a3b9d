// Stand-in for the Axiom 3-D engine: a three-component float vector.
using System;
using System.Globalization;

namespace Axiom.Math
{
    /// <summary>
    /// A three-component vector of floats. The product of two vectors is taken component by
    /// component; Dot and Cross give the scalar and vector products.
    /// </summary>
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public static readonly Vector3 Zero = new Vector3(0, 0, 0);
        public static readonly Vector3 UnitX = new Vector3(1, 0, 0);
        public static readonly Vector3 UnitY = new Vector3(0, 1, 0);
        public static readonly Vector3 UnitZ = new Vector3(0, 0, 1);
        public static readonly Vector3 NegativeUnitX = new Vector3(-1, 0, 0);
        public static readonly Vector3 NegativeUnitZ = new Vector3(0, 0, -1);

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>Component 0, 1 or 2 (x, y, z).</summary>
        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return x;
                    case 1: return y;
                    case 2: return z;
                    default: throw new ArgumentOutOfRangeException("index");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    case 2: z = value; break;
                    default: throw new ArgumentOutOfRangeException("index");
                }
            }
        }

        public float Length
        {
            get { return (float)System.Math.Sqrt(x * x + y * y + z * z); }
        }

        public float LengthSquared
        {
            get { return x * x + y * y + z * z; }
        }

        /// <summary>Makes this vector unit length in place and returns its old length; a zero
        /// vector stays zero.</summary>
        public float Normalize()
        {
            float length = Length;
            if (length > 1e-08f)
            {
                float inv = 1.0f / length;
                x *= inv;
                y *= inv;
                z *= inv;
            }
            return length;
        }

        public float Dot(Vector3 v)
        {
            return x * v.x + y * v.y + z * v.z;
        }

        public Vector3 Cross(Vector3 v)
        {
            return new Vector3(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x);
        }

        /// <summary>True when every component is within tolerance of the other's.</summary>
        public bool PositionEquals(Vector3 v, float tolerance)
        {
            return System.Math.Abs(x - v.x) <= tolerance
                && System.Math.Abs(y - v.y) <= tolerance
                && System.Math.Abs(z - v.z) <= tolerance;
        }

        /// <summary>
        /// The shortest-arc rotation that turns this direction onto dest. Opposite directions
        /// turn half a circle about an axis perpendicular to this one.
        /// </summary>
        public Quaternion GetRotationTo(Vector3 dest)
        {
            Vector3 v0 = this;
            Vector3 v1 = dest;
            v0.Normalize();
            v1.Normalize();

            float d = v0.Dot(v1);
            if (d >= 1.0f)
            {
                return Quaternion.Identity;
            }
            if (d < 1e-6f - 1.0f)
            {
                Vector3 axis = UnitX.Cross(v0);
                if (axis.LengthSquared < 1e-12f)
                {
                    axis = UnitY.Cross(v0);
                }
                axis.Normalize();
                return Quaternion.FromAngleAxis((float)System.Math.PI, axis);
            }

            float s = (float)System.Math.Sqrt((1 + d) * 2);
            float invs = 1 / s;
            Vector3 c = v0.Cross(v1);
            Quaternion q = new Quaternion(s * 0.5f, c.x * invs, c.y * invs, c.z * invs);
            q.Normalize();
            return q;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator -(Vector3 v)
        {
            return new Vector3(-v.x, -v.y, -v.z);
        }

        public static Vector3 operator *(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        public static Vector3 operator *(Vector3 v, float s)
        {
            return new Vector3(v.x * s, v.y * s, v.z * s);
        }

        public static Vector3 operator *(float s, Vector3 v)
        {
            return new Vector3(v.x * s, v.y * s, v.z * s);
        }

        public static Vector3 operator /(Vector3 v, float s)
        {
            float inv = 1.0f / s;
            return new Vector3(v.x * inv, v.y * inv, v.z * inv);
        }

        public static bool operator ==(Vector3 a, Vector3 b)
        {
            return a.x == b.x && a.y == b.y && a.z == b.z;
        }

        public static bool operator !=(Vector3 a, Vector3 b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3 && this == (Vector3)obj;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y, z);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", x, y, z);
        }
    }
}
