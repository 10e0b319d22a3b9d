/*
 * Implements a charge-and-throw weapon. Secondary, called while charging, creates a non-collidable
 * rock with a dirt particle system and grows the charge at ChargeSpeed per second up to MaxCharge.
 * It also scales the rock with the charge. PreUpdate updates the player's label and keeps the held
 * rock in front of the eyes, running the dust only while the charge changes. Primary launches a
 * collidable rock whose speed and damage rise with the charge, deletes the held one and resets the
 * charge. Primary relies on Secondary having created _bullet and _dirt.
 */
using System;
using System.Linq;
using Axiom.Core;
using Axiom.Graphics;
using Axiom.ParticleSystems;
using GameFramework.Objects.Agents;
using GameFramework.Objects.Props;
using Axiom.Math;

namespace GameFramework.Objects.Weapons
{
    class RockWeapon : Weapon
    {
        /// <summary>
        /// _lastCharge keeps the previous update's charge so PreUpdate can tell whether charging is
        /// still in progress.
        /// </summary>
        float _charge, _lastCharge;
        private float _chargespeed = 100f, _chargemax = 200f;
        private float _scalefactor = 1.0f;

        private RockProjectile _bullet;

        public RockWeapon(string name, Agent owner)
            : base(name, owner)
        {
            _matname = "Weapons/RockWeaponIcon";
        }

        public float Charge
        {
            get { return _charge; }
            set { _charge = value; }
        }
        public float MaxCharge
        {
            get { return _chargemax; }
            set { _chargemax = value; }
        }
        public float ChargeSpeed
        {
            get { return _chargespeed; }
            set { _chargespeed = value; }
        }
        public float ScaleFactor
        {
            get { return _scalefactor; }
            set { _scalefactor = value; }
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        ParticleSystem _dirt;
        public override void Primary(float timeSinceLast)
        {
            if (_charge > 0)
            {
                Vector3 forward, up, side;
                Orientation.ToAxes(out forward, out up, out side);

                Vector3 dir = ((Agent)Owner).EyeDirection;
                
                Vector3 origin;
                Vector3 hitnormal;
                // Tests the segment from 100 units behind the eyes to the held rock against the
                // terrain. When the call returns true, origin holds its collision point.
                if (Global.Terrain.GetWorldCollisionPoint(((Agent)Owner).EyePosition - 100 * ((Agent)Owner).EyeDirection, _bullet.Position, out origin, out hitnormal) == false)
                {
                    // back cast succeeded. make sure that we don't spawn the shot
                    // inside the terrain
                    origin = _bullet.Position;
                }
                    

                // Launch speed grows with charge: at 200 the forward part is 750 + 100·200 =
                // 20750, plus 200 upward and the weapon's own velocity.
                RockProjectile firedshot = new RockProjectile(origin, Velocity + dir * (750 + 100 * _charge) + up * 200, ((Agent)Owner).EyeAngles, Owner);
                firedshot.Scale = _bullet.Scale;
                // For example, with charge 200 and Strength 5, damage is 0.5·200·(1+1) = 200.
                firedshot.Damage = (int)(0.5f * _charge * (1+ ((Agent)Owner).Strength / 5));
                firedshot.IsCollideable = true;
                // Rock monsters throw four times as fast, but damage drops to charge·0.05, which
                // is 10 at a charge of 200.
                if (Owner is RockMonsterAgent)
                {
                    firedshot.Velocity = firedshot.Velocity * 4f;
                    firedshot.Damage = (int)(_charge * 0.05f);
                }
                firedshot.SetMovement("physics");
                _bullet.Delete();
                _bullet = null;
                // disable the emitter
                _dirt.Emitters[0].IsEnabled = false;
                _dirt = null;
                
            }
            // The charge is reset even when nothing was held, so the next Secondary starts a new
            // rock.
            _charge = 0;
        }
        public override void Secondary(float timeSinceLast)
        {
            Vector3 forward, up, side;
            Orientation.ToAxes(out forward, out up, out side);

            // establish the starting object if we don't have one for this charge cycle
            if (_charge <= 0)
            {
                _bullet = new RockProjectile(Vector3.Zero, Vector3.Zero, ((Agent)Owner).EyeAngles, Owner);
                _bullet.IsCollideable = false;
                _dirt = _bullet.CreateParticleSystem("dirt", "ParticleSystems/DirtCloud");
                _dirt.Emitters[0].IsEnabled = false;
            }

            // scale the object based on charge time
            
            float f = _charge / _chargemax * _scalefactor + 0.05f;
            _bullet.Scale = new Vector3(f / 1.5f, f, f / 1.5f);

            // For example, at 100 per second the charge reaches the default maximum of 200 after
            // two seconds of charging.
            _charge += _chargespeed * timeSinceLast;

            // bound max power
            _charge = Math.Min(_chargemax, _charge);
            _dirt.Emitters[0].IsEnabled = true;
        }

        public override void PreUpdate(float timeSinceLast)
        {
            base.PreUpdate(timeSinceLast);

            if(Owner.IsPlayer)
            {
                ((PlayerAgent)Owner).WeaponLabelText = "Rock Thrower : " + ((int)_charge).ToString() + "/" + _chargemax.ToString();
            }

            // The rock is held only while its movement is named "none"; a rock that has been set
            // moving is not repositioned.
            if (_bullet != null && _bullet.Movement.Name == "none")
            {
                Vector3 eyeForward, eyeUp, eyeSide;
                ((Agent)Owner).EyeAngles.ToAxes(out eyeForward, out eyeUp, out eyeSide);
                _bullet.Position = ((Agent)Owner).EyePosition + eyeForward * 150 - eyeUp * 20;
                _bullet.Orientation = ((Agent)Owner).EyeAngles;
                // Dust runs only while the charge changed by more than 0.001 since the last
                // update, so it stops once the charge hits the maximum.
                _dirt.Emitters[0].IsEnabled = Math.Abs(_lastCharge - _charge) > 0.001f;
                _lastCharge = _charge;
            }

            
        }

        public override void Equip()
        {
            base.Equip();
        }
        public override void Unequip()
        {
            base.Unequip();
            // An unfinished rock is removed and the charge cleared, so re-equipping starts from
            // zero.
            if (_bullet != null)
            {
                _bullet.Delete();
            }
            _bullet = null;
            _charge = 0.0f;
            
        }



    }
}
