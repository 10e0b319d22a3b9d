// Stand-in for the BulletX physics library (XnaDevRu.Bullet): conversions to and from Jitter2's
// maths.
using Jitter2.LinearMath;
using Microsoft.Xna.Framework;

namespace XnaDevRu.Bullet
{
    /// <summary>
    /// Converts between the XNA maths of the API and Jitter2's; both quaternions are (x, y, z, w)
    /// and turn vectors the same way.
    /// </summary>
    internal static class JitterMath
    {
        public static JVector ToJitter(Vector3 v)
        {
            return new JVector(v.X, v.Y, v.Z);
        }

        public static Vector3 ToXna(JVector v)
        {
            return new Vector3(v.X, v.Y, v.Z);
        }

        public static JQuaternion ToJitter(Quaternion q)
        {
            return new JQuaternion(q.X, q.Y, q.Z, q.W);
        }

        public static Quaternion ToXna(JQuaternion q)
        {
            return new Quaternion(q.X, q.Y, q.Z, q.W);
        }
    }
}
