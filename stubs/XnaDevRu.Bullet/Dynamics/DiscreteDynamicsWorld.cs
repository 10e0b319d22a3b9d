// Stand-in for the BulletX physics library (XnaDevRu.Bullet): the dynamics world, a Jitter2 world.
using System.Collections.Generic;

using Jitter2;
using Microsoft.Xna.Framework;

namespace XnaDevRu.Bullet.Dynamics
{
    /// <summary>
    /// Holds the bodies added to it and steps them in a Jitter2 world. Bodies never fall asleep,
    /// so a body is Active until switched off.
    /// </summary>
    public class DiscreteDynamicsWorld
    {
        private const float MaxStep = 1f / 60;

        private World world = new World();
        private List<CollisionObject> collisionObjects = new List<CollisionObject>();

        /// <summary>
        /// Jitter2 finds and resolves the contacts, so the dispatcher and broadphase are not used.
        /// Gravity starts as Bullet's (0, -10, 0).
        /// </summary>
        public DiscreteDynamicsWorld(CollisionDispatcher dispatcher, OverlappingPairCache pairCache)
        {
            world.AllowDeactivation = false;
            Gravity = new Vector3(0, -10, 0);
        }

        /// <summary>
        /// Kept for the caller; Jitter2's own solver resolves the contacts.
        /// </summary>
        public SequentialImpulseConstraintSolver ConstraintSolver { get; set; }

        public Vector3 Gravity
        {
            get { return JitterMath.ToXna(world.Gravity); }
            set { world.Gravity = JitterMath.ToJitter(value); }
        }

        /// <summary>
        /// Every body added, in the order added, including those switched off.
        /// </summary>
        public List<CollisionObject> CollisionObjects
        {
            get { return collisionObjects; }
        }

        public void AddRigidBody(RigidBody body)
        {
            collisionObjects.Add(body);
            body.AddedTo(world);
        }

        /// <summary>
        /// Advances the simulation by timeStep seconds, in equal steps of at most 1/60 s.
        /// </summary>
        public void StepSimulation(float timeStep)
        {
            if (timeStep <= 0)
            {
                return;
            }
            int steps = (int)System.Math.Ceiling(timeStep / MaxStep);
            for (int i = 0; i < steps; i++)
            {
                world.Step(timeStep / steps, false);
            }
        }
    }
}
