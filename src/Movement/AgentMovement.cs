using System;

using GameFramework.Objects;

using Axiom.Math;

namespace GameFramework.Movement
{
    internal abstract class AgentMovement : BaseMovement
    {
        protected Vector3 _direction;
        protected float _maxSpeed;

        protected float _jump;

        protected float _acceleration; //see PushToTarget

        protected Quaternion _orientation;
        protected float _angular;

        public AgentMovement(string name, StdObject outer)
            : base(name, outer)
        {
            _direction = Vector3.Zero;
            _maxSpeed = 0;
            _jump = 0;
            _acceleration = 0;
            _orientation = Quaternion.Identity;
            _angular = 0;
        }

        public virtual Vector3 TargetDirection
        {
            get { return _direction; }
            set { _direction = value; }
        }
        public virtual float MaxSpeed
        {
            get { return _maxSpeed; }
            set { _maxSpeed = value; }
        }
        public virtual float Jump
        {
            get { return _jump; }
            set { _jump = value; }
        }
        public virtual float Acceleration
        {
            get { return _acceleration; }
            set { _acceleration = value; }
        }

        public virtual Quaternion TargetOrientation
        {
            get { return _orientation; }
            set { _orientation = value; }
        }

        public virtual float AngularVelocity
        {
            get { return _angular; }
            set { _angular = value; }
        }

        #region Helper Methods

        /// <summary>
        /// Walks directly given target and max speed.
        /// Assumes target direction does not vary.
        /// </summary>
        public Vector3 PushToTarget(Vector3 currentVelocity, float time)
        {
            //get target velocity
            Vector3 target = _direction;
            float targetMag = _maxSpeed * target.Normalize(); //remove unused magnitude

            //if target is nonzero, we want to accelerate
            if (targetMag > .1f)
            {
                currentVelocity += _acceleration * target * time;
            }

            Vector3 velMag = currentVelocity;

            //remove unused magnitude
            //if we are moving, friction decelerates us
            if (velMag.Normalize() > .1f)
            {
                currentVelocity -= _friction * velMag * time;
            }

            //project the current velocity onto velMag
            //if the result is negative, cut to zero
            if (currentVelocity.Dot(velMag) < 0)
            {
                currentVelocity = Vector3.Zero;
            }
            //if projection is along our target
            //and it's too fast, cut to the target velocity
            else if (currentVelocity.Dot(target) > 0 &&
                currentVelocity.LengthSquared > targetMag * targetMag)
            {
                // velMag is now the unit direction, so speed is capped along the current heading.
                currentVelocity = velMag * targetMag;
            }

            return currentVelocity;
        }

        #endregion

        public override void Update(float timeSinceLast)
        {
            base.Update(timeSinceLast);
        }

    }
}
