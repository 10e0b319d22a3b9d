/*
 * Wraps a Bullet rigid body built from an Axiom position, orientation and collision shape, and
 * exposes its position and orientation as Axiom types. Update adds up elapsed time and, when
 * MaxLiveTime is positive and has been passed, stops the simulation and raises Death. Disable does
 * the same straight away. SaveLastPosition records a snapshot of the position that LastPosition
 * returns.
 */
using XnaDevRu.Bullet.Dynamics;
using XnaDevRu.Bullet;

using Axiom.Math;

using Matrix = Microsoft.Xna.Framework.Matrix;
using XnaVector3 = Microsoft.Xna.Framework.Vector3;

namespace GameFramework.Physics
{
    class RigidBody
    {
        private XnaDevRu.Bullet.Dynamics.RigidBody body;

        private Vector3 lastpos;

        private float livetime;
        private float maxlife;

        public delegate void DeathCallback(object sender);
        public DeathCallback Death;

        public RigidBody(float mass, Vector3 pos, Quaternion orientation, CollisionShapes.CollisionShape shape)
        {
            Matrix mat = Matrix.CreateFromQuaternion(PhysicsUtilities.MicrosoftQuaternion(orientation));
            mat.Translation = PhysicsUtilities.MicrosoftVector3(pos);
            XnaVector3 inertia = new XnaVector3();
            // With zero mass the inertia stays zero, which Bullet treats as a static body; only
            // bodies with mass get their inertia from the shape.
            if (mass != 0) shape.Shape.CalculateLocalInertia(mass, out inertia);
            DefaultMotionState state = new DefaultMotionState(mat, Matrix.Identity);
            float friction = 0.0f;
            float rollingfriction = 0.0f;
            float restitution = 0.5f;
            float linear = 0;
            // Friction and rolling friction are zero and restitution is 0.5, so contacts do not
            // slow sliding and bounces keep some energy.
            body = new XnaDevRu.Bullet.Dynamics.RigidBody(mass, state, shape.Shape, inertia, friction, rollingfriction, restitution, linear);
            // Lets code that holds only the Bullet body get back to this wrapper.
            body.UserData = this;
        }
        
        public void ApplyForce(Vector3 force, Vector3 relpos)
        {
            body.ApplyForce(PhysicsUtilities.MicrosoftVector3(force), PhysicsUtilities.MicrosoftVector3(relpos));
        }

        public void SaveLastPosition()
        {
            lastpos = Position;
        }

        public void Disable()
        {
            body.ActivationState = ActivationState.DisableSimulation;
            if(Death!=null)
                Death(this);
        }

        public void Update(float timesincelast)
        {
            //Verify for life
			livetime += timesincelast;
			// A max life of zero or less means no time limit. Once the limit has been passed,
			// Death is raised on every later Update, because livetime keeps growing.
			if(maxlife > 0){
				if(livetime > maxlife){
					body.ActivationState = ActivationState.DisableSimulation;
			        if(Death!=null)
                        Death(this);
				}
			}            
        }

        public void Translate(Vector3 offset)
        {
            body.Translate(PhysicsUtilities.MicrosoftVector3(offset));
        }

        public void ResetVelocity()
        {
            // Clears pending forces and both velocities so the body is at rest; its position is
            // unchanged.
            body.ClearForces();
            body.LinearVelocity = new XnaVector3(0);
            body.AngularVelocity = new XnaVector3(0);
        }

        public XnaDevRu.Bullet.Dynamics.RigidBody Body
        {
            get
            {
                return body;
            }
        }

        public Vector3 Position
        {
            get
            {
                return PhysicsUtilities.AxiomVector3(body.WorldTransform.Translation);
            }
        }

        public Vector3 LastPosition
        {
            get
            {
                return lastpos;
            }
        }

        public Quaternion Orientation
        {
            get
            {
                return PhysicsUtilities.AxiomQuaternion(body.Orientation);
            }
        }
        
        public float LiveTime
        {
            get
            {
                return livetime;
            }
        }
        
        public float MaxLiveTime
        {
            get{
                return maxlife;
            }
            
            set
            {
                maxlife = value;
            }
        }
    }
}
