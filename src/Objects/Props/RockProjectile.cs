/*
 * A thrown rock that stays inert under a "none" movement until something switches it to a movement
 * named "physics". Only then do its lifetime countdown and its damage on contact apply. Hitting
 * the world deletes it whatever its movement is.
 */
using Axiom.Math;
using GameFramework.Movement;

namespace GameFramework.Objects.Props
{
    class RockProjectile:ProjectileProp
    {
        /// <summary>
        /// Seconds of flight left; it is only reduced while the movement is "physics".
        /// </summary>
        float _timeToLive = 30.0f;

        public RockProjectile()
        {

        }

        public RockProjectile(Vector3 pos, Vector3 vel, Quaternion orientation)
            : base(pos, vel, orientation)
        {
            
        }

        public RockProjectile(Vector3 pos, Vector3 vel, Quaternion orientation, StdObject owner)
            : base(pos, vel, orientation, owner)
        {

        }

        protected override void Initialize()
        {
            base.Initialize();
            this.SetModel("rock.mesh");
            // The rock starts with no movement, so it neither ages nor deals damage until physics
            // takes over.
            AddMovement(new NoMovement("none", this));
            SetMovement("none");
        }

        public float TimeToLive
        {
            get { return _timeToLive; }
            set { _timeToLive = value; }
        }

        public override void PreUpdate(float timeSinceLast)
        {
            base.PreUpdate(timeSinceLast);
            if (this.Movement.Name == "physics")
            {
                _timeToLive -= timeSinceLast;
                if (_timeToLive < 0)
                    Delete();
            }
        }

        public override void Collided(StdObject obj, float timeSinceLast)
        {
            // Trees are ignored entirely, so a rock passes through them.
            if (obj is Tree)
                return;
            if (this.Movement.Name == "physics")
            {
                base.Collided(obj, timeSinceLast);
                // Damage is credited to the rock's owner, then the rock is removed and a sound
                // instance with a unique name is played.
                obj.InflictDamage(this.Damage, this.Owner);
                Delete();
                Sound.SoundManager.Instance.PlaySound("rock", "rock" + Global.GetUniqueName());
            }
        }

        public override void WorldCollided(float timeSinceLast)
        {
            base.WorldCollided(timeSinceLast);
            Delete();
        }
    }
}
