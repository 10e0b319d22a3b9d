/*
 * Converts vectors and quaternions between the Axiom math types and the XNA types used by the
 * Bullet physics code, copying the components one by one.
 */
using System;

using Microsoft.Xna.Framework;

using XnaDevRu.Bullet;

namespace GameFramework.Physics
{
    class PhysicsUtilities
    {
        public static Axiom.Math.Vector3 AxiomVector3(Vector3 v)
        {
            return new Axiom.Math.Vector3(v.X, v.Y, v.Z);
        }

        public static Vector3 MicrosoftVector3(Axiom.Math.Vector3 v)
        {
            return new Vector3(v.x, v.y, v.z);
        }

        public static Microsoft.Xna.Framework.Quaternion MicrosoftQuaternion(Axiom.Math.Quaternion q)
        {
            return new Microsoft.Xna.Framework.Quaternion(q.x, q.y, q.z, q.w);
        }

        public static Axiom.Math.Quaternion AxiomQuaternion(Microsoft.Xna.Framework.Quaternion q)
        {
            // Axiom's constructor takes w first and XNA's takes it last, so the components are
            // reordered in both directions.
            return new Axiom.Math.Quaternion(q.W, q.X, q.Y, q.Z);
        }
    }
}
