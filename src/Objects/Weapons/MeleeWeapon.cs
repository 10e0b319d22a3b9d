/*
 * Implements a close-range attack for an agent. Each primary use, once a cooldown has passed,
 * scans the shared ObjectList for the nearest living, visible enemy in front of the owner's eyes
 * and within MeleeRange, then deals it the owner's Strength as damage. MeleeDelay sets the
 * cooldown, measured against Global.timeSinceStart.
 */
using System;
using Axiom;
using GameFramework.Objects.Agents;
using Axiom.Core;
using Axiom.Math;

namespace GameFramework.Objects.Weapons
{
    class MeleeWeapon : Weapon
    {
        #region Pivate Members

        private int _damage = 0;
        private int _range = 0;
        private float _delay = 0.0f;
        /// <summary>
        /// Time before which Primary does nothing; reset after each attack.
        /// </summary>
        private double _nextAttack;

        #endregion

        public MeleeWeapon(string name, Agent owner)
            : base(name, owner)
        {

        }

        #region Members


        public override void Primary(float timeSinceLast)
        {
            if (Global.timeSinceStart < _nextAttack)
            {
                return;
            }

            base.Primary(timeSinceLast);

            //find the opposing team
            string enemyTeam;
            // Any team other than "player" treats "player" as its enemy.
            if (this.Owner.Team.Equals("player"))
            {
                enemyTeam = "enemy";
            }
            else
            {
                enemyTeam = "player";
            }

            StdObject mostLikelyTarget = null;
            float bestDistance, currentDistance;
            // Only objects strictly nearer than MeleeRange qualify, and each pick tightens the
            // limit so the nearest wins.
            bestDistance = this.MeleeRange;

            foreach (StdObject obj in ObjectList.Instance.Objects)
            {
                if (obj.IsAwake &&
                    obj.IsVisible &&
                    obj.HasModel &&
                    !obj.IsDead &&
                    obj != this &&
                    obj != Owner &&
                    obj.Team.Equals(enemyTeam))
                {
                    //angle should be within 30 degrees
                    Vector3 direction = obj.BoundingBox.Center - ((Agent)Owner).EyePosition;
                    // Normalize returns the original length, keeping the distance while making
                    // direction unit length.
                    currentDistance = direction.Normalize();
                    // With a unit eye direction, a target 60 degrees off gives a dot of 0.5 and is
                    // skipped.
                    if (currentDistance < bestDistance && direction.Dot(((Agent)Owner).EyeDirection) > .87)
                    {
                        mostLikelyTarget = obj;
                        bestDistance = currentDistance;
                    }
                }
            }

            // The cooldown below restarts whether or not anything was hit.
            if (mostLikelyTarget != null)
            {
                mostLikelyTarget.InflictDamage(((Agent)Owner).Strength, Owner);
            }

            //next attack
            _nextAttack = Global.timeSinceStart + _delay;
            
        }


        /// <summary>
        /// Adds nothing beyond the base weapon's behavior.
        /// </summary>
        public override void Secondary(float timeSinceLast)
        {
            base.Secondary(timeSinceLast);
        }


        #endregion

        public int MeleeRange
        {
            get
            {
                return _range;
            }
            set
            {
                _range = value;
            }
        }

        public float MeleeDelay
        {
            get
            {
                return _delay;
            }
            set
            {
                _delay = value;
            }
        }
    }
}
