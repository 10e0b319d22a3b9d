// Stand-in for the Axiom 3-D engine: a rotation quaternion.
using System;

namespace Axiom.Math
{
    /// <summary>
    /// A rotation as a quaternion (w, x, y, z). Angles are in radians; a product a * b rotates
    /// by b first, then by a.
    /// </summary>
    public struct Quaternion
    {
        public float w;
        public float x;
        public float y;
        public float z;

        public static readonly Quaternion Identity = new Quaternion(1, 0, 0, 0);

        public Quaternion(float w, float x, float y, float z)
        {
            this.w = w;
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>The rotation by angle radians about axis, which must be unit length.</summary>
        public static Quaternion FromAngleAxis(float angle, Vector3 axis)
        {
            float half = 0.5f * angle;
            float sin = (float)System.Math.Sin(half);
            return new Quaternion((float)System.Math.Cos(half), sin * axis.x, sin * axis.y, sin * axis.z);
        }

        /// <summary>
        /// The rotation that turns the unit X, Y and Z axes onto the given orthonormal axes.
        /// </summary>
        public static Quaternion FromAxes(Vector3 xAxis, Vector3 yAxis, Vector3 zAxis)
        {
            // Rotation matrix whose columns are the axes.
            float[,] m = new float[3, 3]
            {
                { xAxis.x, yAxis.x, zAxis.x },
                { xAxis.y, yAxis.y, zAxis.y },
                { xAxis.z, yAxis.z, zAxis.z }
            };
            Quaternion q = new Quaternion();
            float trace = m[0, 0] + m[1, 1] + m[2, 2];
            if (trace > 0)
            {
                float root = (float)System.Math.Sqrt(trace + 1);
                q.w = 0.5f * root;
                root = 0.5f / root;
                q.x = (m[2, 1] - m[1, 2]) * root;
                q.y = (m[0, 2] - m[2, 0]) * root;
                q.z = (m[1, 0] - m[0, 1]) * root;
            }
            else
            {
                int[] next = { 1, 2, 0 };
                int i = 0;
                if (m[1, 1] > m[0, 0])
                {
                    i = 1;
                }
                if (m[2, 2] > m[i, i])
                {
                    i = 2;
                }
                int j = next[i];
                int k = next[j];
                float root = (float)System.Math.Sqrt(m[i, i] - m[j, j] - m[k, k] + 1);
                float[] xyz = new float[3];
                xyz[i] = 0.5f * root;
                root = 0.5f / root;
                q.w = (m[k, j] - m[j, k]) * root;
                xyz[j] = (m[j, i] + m[i, j]) * root;
                xyz[k] = (m[k, i] + m[i, k]) * root;
                q.x = xyz[0];
                q.y = xyz[1];
                q.z = xyz[2];
            }
            return q;
        }

        /// <summary>The unit X, Y and Z axes turned by this rotation.</summary>
        public void ToAxes(out Vector3 xAxis, out Vector3 yAxis, out Vector3 zAxis)
        {
            xAxis = XAxis;
            yAxis = YAxis;
            zAxis = ZAxis;
        }

        /// <summary>The unit X axis turned by this rotation.</summary>
        public Vector3 XAxis
        {
            get
            {
                float ty = 2 * y;
                float tz = 2 * z;
                return new Vector3(1 - (ty * y + tz * z), ty * x + tz * w, tz * x - ty * w);
            }
        }

        /// <summary>The unit Y axis turned by this rotation.</summary>
        public Vector3 YAxis
        {
            get
            {
                float tx = 2 * x;
                float ty = 2 * y;
                float tz = 2 * z;
                return new Vector3(ty * x - tz * w, 1 - (tx * x + tz * z), tz * y + tx * w);
            }
        }

        /// <summary>The unit Z axis turned by this rotation.</summary>
        public Vector3 ZAxis
        {
            get
            {
                float tx = 2 * x;
                float ty = 2 * y;
                float tz = 2 * z;
                return new Vector3(tz * x + ty * w, tz * y - tx * w, 1 - (tx * x + ty * y));
            }
        }

        public float Dot(Quaternion q)
        {
            return w * q.w + x * q.x + y * q.y + z * q.z;
        }

        /// <summary>Makes this quaternion unit length in place and returns its old length.</summary>
        public float Normalize()
        {
            float length = (float)System.Math.Sqrt(w * w + x * x + y * y + z * z);
            if (length > 0)
            {
                float inv = 1.0f / length;
                w *= inv;
                x *= inv;
                y *= inv;
                z *= inv;
            }
            return length;
        }

        /// <summary>
        /// Spherical interpolation from a (time 0) to b (time 1); with shortestPath it takes the
        /// shorter way round.
        /// </summary>
        public static Quaternion Slerp(float time, Quaternion a, Quaternion b, bool shortestPath)
        {
            float cos = a.Dot(b);
            Quaternion t;
            if (cos < 0 && shortestPath)
            {
                cos = -cos;
                t = -b;
            }
            else
            {
                t = b;
            }

            if (System.Math.Abs(cos) < 1 - 1e-03f)
            {
                float sin = (float)System.Math.Sqrt(1 - cos * cos);
                float angle = (float)System.Math.Atan2(sin, cos);
                float invSin = 1.0f / sin;
                float coeff0 = (float)System.Math.Sin((1 - time) * angle) * invSin;
                float coeff1 = (float)System.Math.Sin(time * angle) * invSin;
                return coeff0 * a + coeff1 * t;
            }

            // Nearly the same rotation: interpolate linearly and renormalize.
            Quaternion r = (1 - time) * a + time * t;
            r.Normalize();
            return r;
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z,
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x);
        }

        public static Quaternion operator *(float s, Quaternion q)
        {
            return new Quaternion(s * q.w, s * q.x, s * q.y, s * q.z);
        }

        /// <summary>Rotates v by q, which must be unit length.</summary>
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 qvec = new Vector3(q.x, q.y, q.z);
            Vector3 uv = qvec.Cross(v);
            Vector3 uuv = qvec.Cross(uv);
            uv = uv * (2.0f * q.w);
            uuv = uuv * 2.0f;
            return v + uv + uuv;
        }

        public static Quaternion operator +(Quaternion a, Quaternion b)
        {
            return new Quaternion(a.w + b.w, a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Quaternion operator -(Quaternion q)
        {
            return new Quaternion(-q.w, -q.x, -q.y, -q.z);
        }

        public static bool operator ==(Quaternion a, Quaternion b)
        {
            return a.w == b.w && a.x == b.x && a.y == b.y && a.z == b.z;
        }

        public static bool operator !=(Quaternion a, Quaternion b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Quaternion && this == (Quaternion)obj;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(w, x, y, z);
        }
    }
}
