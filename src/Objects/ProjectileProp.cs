/*
 * Defines a prop that falls and slows down under physics. Its constructors only pass position,
 * velocity, orientation and an optional owner to Prop, and Initialize attaches a physics movement
 * before running the base setup.
 */
using Axiom.Math;
using GameFramework.Movement;

namespace GameFramework.Objects
{
    internal class ProjectileProp : Prop
    {
        // ---------------------------------------------------------------
        #region Constructors
        // ---------------------------------------------------------------

        public ProjectileProp()
        {
        }

        public ProjectileProp(Vector3 pos, Vector3 vel, Quaternion orientation)
            : base(pos, vel, orientation)
        {
        }

        /// <summary>
        /// Same as the three-argument form, but also hands the owning object to Prop.
        /// </summary>
        public ProjectileProp(Vector3 pos, Vector3 vel, Quaternion orientation, StdObject owner)
            : base(pos, vel, orientation, owner)
        {
        }

        #endregion Constructors
        // ---------------------------------------------------------------
        #region Methods

        protected override void Initialize()
        {
            // Bound to this prop under the name "physics".
            PhysicsMovement physics = new PhysicsMovement("physics", this);
            physics.Friction = 2500;
            // Pulls straight down along negative Y, with no sideways component.
            physics.Gravity = new Vector3(0f, -1000f, 0f);
            AddMovement(physics);

            // Runs only after the physics movement has been added.
            base.Initialize();
        }

        #endregion Methods
    }
}
