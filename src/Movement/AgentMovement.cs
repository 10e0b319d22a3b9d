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

        /// <summary>
        /// Steers the part of the object's velocity across up toward the target with PushToTarget,
        /// with less control in the air (acceleration /5 and friction /10, restored right after),
        /// and returns it with the part along up added back.
        /// </summary>
        public Vector3 Steer(Vector3 up, float time)
        {
            Vector3 velocity = Flatten(_outer.Velocity, up);

            float acceleration = _acceleration;
            float friction = _friction;
            _acceleration /= _outer.OnGround ? 1 : 5;
            _friction /= _outer.OnGround ? 1 : 10;

            velocity = PushToTarget(velocity, time);

            _acceleration = acceleration;
            _friction = friction;

            return velocity + (_outer.Velocity.Dot(up) * up);
        }

        /// <summary>
        /// Turns the object toward the target orientation at the angular velocity, or at once
        /// when that is zero.
        /// </summary>
        public void TurnToTarget(float time)
        {
            if (_angular > 0)
            {
                var xOrientationAxis = _orientation.XAxis;

                var dot = xOrientationAxis.Dot(_outer.Orientation.XAxis);
                // Clamp before Acos, since rounding can push the dot just past ±1 and give NaN.
                dot = dot < -1f ? -1f : dot > 1 ? 1f : dot;
                var angle = (float)System.Math.Acos(dot);
                if (angle > 0.01f)
                {
                    // Fraction of the remaining angle covered this frame, capped at 1 to avoid
                    // overshoot: 3 rad/s × 0.1 s over 0.6 rad gives 0.5.
                    var tRot = System.Math.Min((_angular * time) / angle, 1f);
                    _outer.Orientation = Quaternion.Slerp(tRot, _outer.Orientation, _orientation, true);
                }
            }
            else
            {
                _outer.Orientation = _orientation;
            }
        }

        #endregion

        public override void Update(float timeSinceLast)
        {
            base.Update(timeSinceLast);
        }

    }
}
