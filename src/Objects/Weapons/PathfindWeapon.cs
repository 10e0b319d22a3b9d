/*
 * Weapon whose primary fire casts a ray from the owner's eyes and spawns a beetle at the terrain
 * hit point, aggroed onto the owner, at most once every 0.25 seconds.
 */
using GameFramework.Objects.Agents;
using Axiom.Math;
using Axiom.Core;
using GameFramework.Objects;

namespace GameFramework.Objects.Weapons
{
    class PathfindWeapon : Weapon
    {
        private double _nextAttack;
        public PathfindWeapon(string name, Agent owner) : base(name, owner){}
        protected override void Initialize(){base.Initialize();}

        public override void Primary(float timeSinceLast)
        {
            // The constructor only accepts an Agent, so the cast matches that owner.
            Agent ownAgent = (Agent)Owner;
            Vector3 eyePos = ownAgent.EyePosition;
            Vector3 collPoint, collNormal;
            // Ray length is 30000 units; a miss spawns nothing and leaves the cooldown unchanged.
            if (Global.Terrain.GetWorldCollisionPoint(eyePos, eyePos + 30000 * ownAgent.EyeDirection, out collPoint, out collNormal))
            {
                if (Global.timeSinceStart > _nextAttack)
                {
                    BeetleAgent bug = new BeetleAgent(collPoint, Vector3.Zero, Quaternion.Identity);
                    bug.AggroTarget = Owner;
                    // Cooldown starts only after a successful spawn.
                    _nextAttack = Global.timeSinceStart + 0.25;
                }
            }
        }

        public override void Secondary(float timeSinceLast){}
    }
}
