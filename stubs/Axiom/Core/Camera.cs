// Stand-in for the Axiom 3-D engine: cameras and their view frustum.
using Axiom.Math;

namespace Axiom.Core
{
    /// <summary>A perspective view volume: field of view, aspect ratio and clip planes.</summary>
    public class Frustum : MovableObject
    {
        public Frustum(string name)
            : base(name)
        {
            FieldOfView = (float)System.Math.PI / 4;
            AspectRatio = 1.3333f;
            Near = 100;
            Far = 100000;
        }

        /// <summary>The vertical field of view, in radians.</summary>
        public float FieldOfView { get; set; }
        public float AspectRatio { get; set; }
        public float Near { get; set; }
        public float Far { get; set; }

        /// <summary>The perspective projection, right-handed, to clip space -1..1.</summary>
        public Matrix4 ProjectionMatrix
        {
            get
            {
                float f = 1.0f / (float)System.Math.Tan(FieldOfView / 2);
                Matrix4 m = new Matrix4();
                m.m00 = f / AspectRatio;
                m.m11 = f;
                m.m22 = (Far + Near) / (Near - Far);
                m.m23 = 2 * Far * Near / (Near - Far);
                m.m32 = -1;
                return m;
            }
        }
    }

    /// <summary>
    /// A camera: a position and orientation looking down its local -Z, with Y up.
    /// </summary>
    public class Camera : Frustum
    {
        private Vector3 position = Vector3.Zero;
        private Quaternion orientation = Quaternion.Identity;

        public Camera(string name)
            : base(name)
        {
        }

        public Vector3 Position
        {
            get { return position; }
            set { position = value; }
        }

        public Quaternion Orientation
        {
            get { return orientation; }
            set { orientation = value; }
        }

        /// <summary>The way the camera looks; setting it turns the camera, keeping Y up.</summary>
        public Vector3 Direction
        {
            get { return orientation * Vector3.NegativeUnitZ; }
            set
            {
                Vector3 back = -value;
                back.Normalize();
                Vector3 right = Vector3.UnitY.Cross(back);
                if (right.LengthSquared < 1e-8f)
                {
                    orientation = (orientation * Vector3.NegativeUnitZ).GetRotationTo(value) * orientation;
                    return;
                }
                right.Normalize();
                Vector3 up = back.Cross(right);
                orientation = Quaternion.FromAxes(right, up, back);
            }
        }

        public void LookAt(Vector3 target)
        {
            Direction = target - position;
        }

        /// <summary>World to camera space.</summary>
        public Matrix4 ViewMatrix
        {
            get { return Matrix4.MakeViewMatrix(position, orientation); }
        }

        /// <summary>
        /// True when the sphere lies at least partly inside the view volume.
        /// </summary>
        public bool IsObjectVisible(Sphere sphere)
        {
            Vector3 local = ViewMatrix * sphere.Center;
            float depth = -local.z;
            if (depth + sphere.Radius < Near || depth - sphere.Radius > Far)
            {
                return false;
            }
            float tanY = (float)System.Math.Tan(FieldOfView / 2);
            float tanX = tanY * AspectRatio;
            float slackY = sphere.Radius * (float)System.Math.Sqrt(1 + tanY * tanY);
            float slackX = sphere.Radius * (float)System.Math.Sqrt(1 + tanX * tanX);
            return System.Math.Abs(local.y) <= depth * tanY + slackY &&
                   System.Math.Abs(local.x) <= depth * tanX + slackX;
        }
    }
}
