using Axiom.Math;
using GameFramework.Objects.Agents;
using GameFramework.Objects.Props;

namespace GameFramework.Objects.Weapons
{
    /// <summary>
    /// Throws a terrain grenade along the eye direction on the primary action, at most one per
    /// second while the action is held.
    /// </summary>
    class TerrainGrenadeWeapon : Weapon
    {
        /// <summary>
        /// Seconds between throws.
        /// </summary>
        float _throwDelay = 1.0f;
        double _nextThrow;

        public TerrainGrenadeWeapon(string name, Agent owner)
            : base(name, owner)
        {
            _matname = "Weapons/TerrainWeaponIcon";
        }

        public override void Primary(float timeSinceLast)
        {
            if (Global.timeSinceStart < _nextThrow)
                return;
            _nextThrow = Global.timeSinceStart + _throwDelay;

            base.Primary(timeSinceLast);

            Agent owner = (Agent)Owner;
            Vector3 eyeForward, eyeUp, eyeSide;
            owner.EyeAngles.ToAxes(out eyeForward, out eyeUp, out eyeSide);

            // Starts where RockWeapon holds its rock, 150 ahead of the eye, or, when terrain lies
            // between the eye and that point, at the terrain.
            Vector3 held = owner.EyePosition + eyeForward * 150 - eyeUp * 20;
            Vector3 origin;
            Vector3 hitnormal;
            if (Global.Terrain.GetWorldCollisionPoint(owner.EyePosition - 100 * owner.EyeDirection, held, out origin, out hitnormal) == false)
            {
                origin = held;
            }

            // PhysicsMovement launches the grenade with a force of 18 times this velocity for one
            // step, so at 60 frames a second it leaves at about 0.3 of it: 2250 forward and 450
            // up, plus the thrower's own velocity.
            GrenadeProjectile grenade = new GrenadeProjectile(origin, Velocity + owner.EyeDirection * 7500 + Orientation.YAxis * 1500, owner.EyeAngles, Owner);
            grenade.SetMovement("physics");
        }

        public override void PreUpdate(float timeSinceLast)
        {
            base.PreUpdate(timeSinceLast);

            if (Owner.IsPlayer)
            {
                ((PlayerAgent)Owner).WeaponLabelText = "Terrain Grenade";
            }
        }
    }
}
