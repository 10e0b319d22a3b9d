/*
 * Gives an agent a flame jet that burns what lies in a cone in front of its eyes. PreUpdate builds
 * an invisible carrier object for the flame particle system once. Each frame it then moves the
 * carrier in front of the owner's eyes, refills ammo and writes the player's label. Primary spends
 * ammo, switches the emitter on and damages eligible objects in range and inside the cone, at most
 * once every 0.5 of Global.timeSinceStart. PrimaryRelease switches the emitter off, and Unequip
 * deletes the carrier.
 */
using System;
using Axiom.Math;
using Axiom.ParticleSystems;
using GameFramework.Objects.Agents;

namespace GameFramework.Objects.Weapons
{
    class FlameThrower : Weapon
    {
        /// <summary>
        /// Largest distance from the owner's eyes to a target's bounding-box center that still
        /// takes damage; the constructor sets it to 700.
        /// </summary>
        int _range;
        int _dps = 50;
        /// <summary>
        /// Half-angle of the damage cone in degrees; PreUpdate also gives it to the emitter angle,
        /// so the visible flame spreads to match.
        /// </summary>
        float _degrees = 30;
        float _ammo = 100;
        /// <summary>
        /// Earliest Global.timeSinceStart at which the next damage tick may happen.
        /// </summary>
        double _nextAttack;

        /// <summary>
        /// Non-colliding carrier of the flame particle system; it is null until the first PreUpdate
        /// and again after Unequip.
        /// </summary>
        private StdObject _dummy;
        ParticleSystem _fire;

        public FlameThrower(string name, Agent owner)
            : base(name, owner)
        {
            _matname = "Weapons/FlameThrowerIcon";
            _range = 700;
        }

        public override void PrimaryRelease(float timeSinceLast)
        {
            base.PrimaryRelease(timeSinceLast);
            // Release can come before PreUpdate has built the particle system, so it is checked
            // first.
            if (_fire != null && _fire.Emitters.Count > 0)
                _fire.Emitters[0].IsEnabled = false;
        }
        
        public override void Primary(float timeSinceLast)
        {
            // While the eyes are under water, the weapon neither fires nor spends ammo.
            if (((Agent)Owner).EyePosition[1] < Global.WaterHeight)
                return;
            if(_ammo>0)
            {
                // Ammo drains 30 per unit of timeSinceLast. PreUpdate adds 10 back per unit while
                // the owner is alive and above water, so a full 100 lasts about 5 units of
                // continuous firing.
                _ammo -= 30*timeSinceLast;
            }
            else
            {
                _fire.Emitters[0].IsEnabled = false;
                return;
            }
            _ammo = _ammo < 0 ? 0 : _ammo;
            if (_fire != null && _fire.Emitters.Count > 0)
                _fire.Emitters[0].IsEnabled = true;
            // The flame stays switched on every frame, but damage is dealt only once per 0.5 of
            // Global.timeSinceStart.
            if (Global.timeSinceStart < _nextAttack)
                return;

            base.Primary(timeSinceLast);

            // Cosine of the half-angle: 30 degrees gives about 0.866.
            float cos = (float)Math.Cos(_degrees * Math.PI / 180);

            foreach (StdObject o in ObjectList.Instance.Objects)
            {
                if (o.IsAwake
                    && o.IsVisible
                    && o.HasModel
                    && !o.IsDead
                    && !(o is RockMonsterAgent)
                    && o != this
                    && o != Owner)
                {

                    Vector3 dir = o.BoundingBox.Center - ((Agent)Owner).EyePosition;
                    // Normalize turns dir into a unit vector and returns its former length, which
                    // is used as the distance.
                    float distance = dir.Normalize();

                    if (distance < _range)
                        if (dir.Dot(((Agent)Owner).EyeDirection) > cos)
                            o.InflictDamage((int)(_dps * 0.5), Owner);
                }
            }
            _nextAttack = Global.timeSinceStart + 0.5;
        }

        public override void Secondary(float timeSinceLast)
        {
            base.Secondary(timeSinceLast);
        }
        public override void Unequip()
        {
            if (_dummy != null)
            {
                _dummy.DeleteParticleSystem("flame");
                _dummy.Delete();
                _dummy = null;
            }

            base.Unequip();
        }
        public override void PreUpdate(float timeSinceLast)
        {
            base.PreUpdate(timeSinceLast);
            // The carrier is built on the first frame, and built again after Unequip has deleted
            // it.
            if (_dummy == null)
            {
                _dummy = new StdObject(Vector3.Zero, Vector3.Zero, Quaternion.Identity, this);
                _dummy.SetModel("rock.mesh");
                _dummy.IsCollideable = false;
                // Zero scale hides the rock mesh, so only the particles show.
                _dummy.Scale = new Vector3(0, 0, 0);
            
                _fire = _dummy.CreateParticleSystem("flame", "ParticleSystems/FlameThrow");
                _fire.Emitters[0].Direction = new Vector3(1, 0, 0);
                _fire.Emitters[0].IsEnabled = false;
            }

            if (Owner.IsDead || ((Agent)Owner).EyePosition[1] < Global.WaterHeight)
            {
                _fire.Emitters[0].IsEnabled = false;
                return;
            }

            if (Owner.IsPlayer)
                ((PlayerAgent)Owner).WeaponLabelText = "Flame Thrower : " + ((int)_ammo).ToString() + "/100";
            // Refill of 10 per unit of time, capped at 100; it is skipped while the owner is dead
            // or under water.
            _ammo += 10 * timeSinceLast;
            _ammo = _ammo > 100 ? 100 : _ammo;
   
            Vector3 eyeForward, eyeUp, eyeSide;
            ((Agent)Owner).EyeAngles.ToAxes(out eyeForward, out eyeUp, out eyeSide);

            // Places the nozzle 150 units ahead of the eyes and 20 units below them, facing where
            // the eyes face.
            _dummy.Position = ((Agent)Owner).EyePosition + eyeForward * 150 - eyeUp * 20;
            _dummy.Orientation = ((Agent)Owner).EyeAngles;


            _fire.Emitters[0].Angle = Degrees;

        }

        public int Range
        {
            get { return _range; }
            set { _range = value; }
        }

        public float Degrees
        {
            get { return _degrees; }
            set { _degrees = value; }
        }

        public int DamagePerSecond
        {
            get { return _dps; }
            set { _dps = value; }
        }
    }
}
