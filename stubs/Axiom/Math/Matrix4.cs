// Stand-in for the Axiom 3-D engine: a 4x4 float matrix for transforms and projections.
namespace Axiom.Math
{
    /// <summary>
    /// A 4x4 matrix, row-major (m[row][column]), acting on column vectors: M * v, and in A * B
    /// B applies first.
    /// </summary>
    public struct Matrix4
    {
        public float m00, m01, m02, m03;
        public float m10, m11, m12, m13;
        public float m20, m21, m22, m23;
        public float m30, m31, m32, m33;

        public static readonly Matrix4 Identity = new Matrix4(
            1, 0, 0, 0,
            0, 1, 0, 0,
            0, 0, 1, 0,
            0, 0, 0, 1);

        public Matrix4(
            float m00, float m01, float m02, float m03,
            float m10, float m11, float m12, float m13,
            float m20, float m21, float m22, float m23,
            float m30, float m31, float m32, float m33)
        {
            this.m00 = m00; this.m01 = m01; this.m02 = m02; this.m03 = m03;
            this.m10 = m10; this.m11 = m11; this.m12 = m12; this.m13 = m13;
            this.m20 = m20; this.m21 = m21; this.m22 = m22; this.m23 = m23;
            this.m30 = m30; this.m31 = m31; this.m32 = m32; this.m33 = m33;
        }

        /// <summary>The diagonal scale terms m00, m11, m22.</summary>
        public Vector3 Scale
        {
            get { return new Vector3(m00, m11, m22); }
            set
            {
                m00 = value.x;
                m11 = value.y;
                m22 = value.z;
            }
        }

        /// <summary>
        /// The view transform of an eye at position with the given orientation: world points
        /// into the eye's frame, where it looks down -Z with +Y up.
        /// </summary>
        public static Matrix4 MakeViewMatrix(Vector3 position, Quaternion orientation)
        {
            Vector3 xAxis, yAxis, zAxis;
            orientation.ToAxes(out xAxis, out yAxis, out zAxis);
            return new Matrix4(
                xAxis.x, xAxis.y, xAxis.z, -xAxis.Dot(position),
                yAxis.x, yAxis.y, yAxis.z, -yAxis.Dot(position),
                zAxis.x, zAxis.y, zAxis.z, -zAxis.Dot(position),
                0, 0, 0, 1);
        }

        public static Matrix4 operator *(Matrix4 a, Matrix4 b)
        {
            return new Matrix4(
                a.m00 * b.m00 + a.m01 * b.m10 + a.m02 * b.m20 + a.m03 * b.m30,
                a.m00 * b.m01 + a.m01 * b.m11 + a.m02 * b.m21 + a.m03 * b.m31,
                a.m00 * b.m02 + a.m01 * b.m12 + a.m02 * b.m22 + a.m03 * b.m32,
                a.m00 * b.m03 + a.m01 * b.m13 + a.m02 * b.m23 + a.m03 * b.m33,

                a.m10 * b.m00 + a.m11 * b.m10 + a.m12 * b.m20 + a.m13 * b.m30,
                a.m10 * b.m01 + a.m11 * b.m11 + a.m12 * b.m21 + a.m13 * b.m31,
                a.m10 * b.m02 + a.m11 * b.m12 + a.m12 * b.m22 + a.m13 * b.m32,
                a.m10 * b.m03 + a.m11 * b.m13 + a.m12 * b.m23 + a.m13 * b.m33,

                a.m20 * b.m00 + a.m21 * b.m10 + a.m22 * b.m20 + a.m23 * b.m30,
                a.m20 * b.m01 + a.m21 * b.m11 + a.m22 * b.m21 + a.m23 * b.m31,
                a.m20 * b.m02 + a.m21 * b.m12 + a.m22 * b.m22 + a.m23 * b.m32,
                a.m20 * b.m03 + a.m21 * b.m13 + a.m22 * b.m23 + a.m23 * b.m33,

                a.m30 * b.m00 + a.m31 * b.m10 + a.m32 * b.m20 + a.m33 * b.m30,
                a.m30 * b.m01 + a.m31 * b.m11 + a.m32 * b.m21 + a.m33 * b.m31,
                a.m30 * b.m02 + a.m31 * b.m12 + a.m32 * b.m22 + a.m33 * b.m32,
                a.m30 * b.m03 + a.m31 * b.m13 + a.m32 * b.m23 + a.m33 * b.m33);
        }

        /// <summary>Transforms the point v (w = 1) and divides by the resulting w.</summary>
        public static Vector3 operator *(Matrix4 m, Vector3 v)
        {
            float invW = 1.0f / (m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33);
            return new Vector3(
                (m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03) * invW,
                (m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13) * invW,
                (m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23) * invW);
        }
    }
}
