// Stand-in for the BulletX physics library (XnaDevRu.Bullet): a rigid body, simulated by Jitter2.
using Jitter2;
using Jitter2.Dynamics;
using Jitter2.LinearMath;
using Microsoft.Xna.Framework;

namespace XnaDevRu.Bullet.Dynamics
{
    /// <summary>
    /// A body whose pose and velocities live in a Jitter2 body while it takes part in a world's
    /// simulation, and here otherwise (before it is added, and while its ActivationState is
    /// DisableSimulation, when it stays where it is). A mass of 0 makes a static body.
    /// </summary>
    public class RigidBody : CollisionObject
    {
        private float inverseMass;
        private Vector3 inverseInertia;
        private float friction;
        private float restitution;
        private float linearDamping;
        private ActivationState activationState = ActivationState.Active;

        private Matrix worldTransform;
        private Vector3 linearVelocity;
        private Vector3 angularVelocity;

        private World world;
        private Jitter2.Dynamics.RigidBody body;

        /// <summary>
        /// A zero component of localInertia means no turning about that axis. Jitter2 has no rolling
        /// friction, so rollingFriction is not used.
        /// </summary>
        public RigidBody(float mass, DefaultMotionState motionState, CollisionShape collisionShape, Vector3 localInertia,
                         float friction, float rollingFriction, float restitution, float linearDamping)
            : base(collisionShape)
        {
            inverseMass = mass != 0 ? 1 / mass : 0;
            inverseInertia = new Vector3(localInertia.X != 0 ? 1 / localInertia.X : 0,
                                         localInertia.Y != 0 ? 1 / localInertia.Y : 0,
                                         localInertia.Z != 0 ? 1 / localInertia.Z : 0);
            this.friction = friction;
            this.restitution = restitution;
            this.linearDamping = linearDamping;
            worldTransform = motionState.WorldTransform;
        }

        public ActivationState ActivationState
        {
            get { return activationState; }
            set
            {
                if (value == ActivationState.DisableSimulation && body != null)
                {
                    Detach();
                }
                activationState = value;
                if (value != ActivationState.DisableSimulation && body == null && world != null)
                {
                    Attach();
                }
            }
        }

        /// <summary>
        /// Rotation and translation of the centre of mass.
        /// </summary>
        public Matrix WorldTransform
        {
            get
            {
                if (body == null)
                {
                    return worldTransform;
                }
                Matrix mat = Matrix.CreateFromQuaternion(JitterMath.ToXna(body.Orientation));
                mat.Translation = JitterMath.ToXna(body.Position);
                return mat;
            }
            set
            {
                if (body == null)
                {
                    worldTransform = value;
                    return;
                }
                body.Orientation = JitterMath.ToJitter(Quaternion.Normalize(Quaternion.CreateFromRotationMatrix(value)));
                body.Position = JitterMath.ToJitter(value.Translation);
            }
        }

        public Quaternion Orientation
        {
            get
            {
                if (body == null)
                {
                    return Quaternion.CreateFromRotationMatrix(worldTransform);
                }
                return JitterMath.ToXna(body.Orientation);
            }
        }

        public Vector3 LinearVelocity
        {
            get { return Simulated ? JitterMath.ToXna(body.Velocity) : linearVelocity; }
            set
            {
                if (Simulated)
                {
                    body.Velocity = JitterMath.ToJitter(value);
                }
                else
                {
                    linearVelocity = value;
                }
            }
        }

        public Vector3 AngularVelocity
        {
            get { return Simulated ? JitterMath.ToXna(body.AngularVelocity) : angularVelocity; }
            set
            {
                if (Simulated)
                {
                    body.AngularVelocity = JitterMath.ToJitter(value);
                }
                else
                {
                    angularVelocity = value;
                }
            }
        }

        /// <summary>
        /// Acts during the next step, at relPos from the centre of mass. A body outside the
        /// simulation, or a static one, is not moved by forces.
        /// </summary>
        public void ApplyForce(Vector3 force, Vector3 relPos)
        {
            if (Simulated)
            {
                JVector f = JitterMath.ToJitter(force);
                JVector at = body.Position + JitterMath.ToJitter(relPos);
                body.AddForce(f, at, true);
            }
        }

        public void ApplyCentralForce(Vector3 force)
        {
            if (Simulated)
            {
                JVector f = JitterMath.ToJitter(force);
                body.AddForce(f, true);
            }
        }

        public void ClearForces()
        {
            if (Simulated)
            {
                body.Force = JVector.Zero;
                body.Torque = JVector.Zero;
            }
        }

        public void Translate(Vector3 offset)
        {
            if (body == null)
            {
                worldTransform.Translation += offset;
            }
            else
            {
                body.Position += JitterMath.ToJitter(offset);
            }
        }

        /// <summary>
        /// Whether a dynamic Jitter2 body holds this body's motion.
        /// </summary>
        private bool Simulated
        {
            get { return body != null && inverseMass != 0; }
        }

        /// <summary>
        /// Called by the world the body is added to; it joins that world's simulation unless
        /// switched off.
        /// </summary>
        internal void AddedTo(World world)
        {
            this.world = world;
            if (activationState != ActivationState.DisableSimulation)
            {
                Attach();
            }
        }

        private void Attach()
        {
            body = world.CreateRigidBody();
            body.AddShapes(CollisionShape.CreateJitterShapes(), MassInertiaUpdateMode.Preserve);
            body.Friction = friction;
            body.Restitution = restitution;
            if (inverseMass == 0)
            {
                body.MotionType = MotionType.Static;
            }
            else
            {
                JVector diagonal = JitterMath.ToJitter(inverseInertia);
                JSymmetricMatrix inertia = JSymmetricMatrix.CreateScale(diagonal);
                body.SetMassInertia(inertia, inverseMass, true);
                // Bullet's damping is the fraction of velocity lost per second, Jitter2's the
                // fraction lost per step, and a world steps at most 1/60 s at a time. Angular
                // damping keeps Jitter2's default, which stills the slight spin its contacts give.
                float kept = Microsoft.Xna.Framework.MathHelper.Clamp(1 - linearDamping, 0, 1);
                body.Damping = (1 - (float)System.Math.Pow(kept, 1.0 / 60), body.Damping.Item2);
            }
            WorldTransform = worldTransform;
            LinearVelocity = linearVelocity;
            AngularVelocity = angularVelocity;
        }

        private void Detach()
        {
            worldTransform = WorldTransform;
            if (inverseMass != 0)
            {
                linearVelocity = LinearVelocity;
                angularVelocity = AngularVelocity;
            }
            world.Remove(body);
            body = null;
        }
    }
}
