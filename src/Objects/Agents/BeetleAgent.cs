/*
 * A melee enemy agent. Initialize sets up walking, a bite weapon, team, health, pathing and model,
 * and starts the agent in the Wait state. Each hit with positive damage replaces the blood
 * particle system. PreUpdate then shrinks the blood emitter's lifetime until it is cleared, and
 * scales the walk animation with speed. Death cuts the blood short, plays the die animation and
 * adds a path penalty region around the body. Goal zeroes steering and bites whenever the aggro
 * target is within the bite's range.
 */
using Axiom.Overlays;
using Axiom.FileSystem;
using Axiom.Graphics;
using Axiom.Math;
using Axiom.ParticleSystems;

using GameFramework.Movement;
using GameFramework.Objects.Weapons;
using GameFramework.Pathfinding;

namespace GameFramework.Objects.Agents
{
    class BeetleAgent : AIAgent
    {
        private ParticleSystem _blood;
        private float          _bloodtime;
        
        public BeetleAgent()
        {
        }
        
        public BeetleAgent(Vector3 pos, Vector3 vel, Quaternion orientation) :
            base(pos, vel, orientation)
        {
        }
        
        public BeetleAgent(Vector3 pos, Vector3 vel, Quaternion orientation, StdObject owner) :
            base(pos, vel, orientation, owner)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
            PenaltyEnvironment      = "BeetleShared";

            WalkMovement walk       = new WalkMovement("walk", this);
            walk.MaxSpeed           = 400.0f;
            walk.Friction           = 2500.0f;
            // Acceleration is tied to friction so it always exceeds it by 1500. Here that gives
            // 2500 + 1500 = 4000.
            walk.Acceleration       = walk.Friction + 1500.0f;
            walk.AngularVelocity    = 2.0f;
            walk.Gravity            = new Vector3(0.0f,-4000.0f,0.0f);
            AddMovement(walk);
            SetMovement("walk");
            
            EyeOffset               = new Vector3(30.0f,15.0f,0.0f);

            MeleeWeapon bite        = new MeleeWeapon("bite", this);
            bite.MeleeRange         = 350;
            bite.MeleeDelay         = 0.75f;
            bite.PrimarySound       = "bugbite";
            AddWeapon(bite);
            EquipWeapon("bite");

            GoalRange               = 250.0f;
            AggroRange              = 5000.0f;
            
            Team                    = "enemy";
            HP                      = 75;

            PathData                = new AgentPath(this, _microSpace, _microSteps, _macroSpace, _macroSteps);
            
            DeadBodyTime            = 10.0f;
            
            SetModel("beetle.mesh", new Vector3(0.0f,35.0f,0.0f));
            SetBaseAnimation("idle", 1.0f,true);
            State                   = new AIAgentState(Wait);
            Experience              = 50;
        }
        
        public override void Parse(Script.ScriptToken tokens)
        {
            base.Parse(tokens);
        }

        public override void ObjectDeath()
        {
            base.ObjectDeath();
            SetBaseAnimation("die", 1.25f, false);
            // Marks a box scaled 400 on each axis around the body with value 100, under the
            // PenaltyEnvironment name set in Initialize.
            PathMachine.Instance.AddPenaltyRegion(PenaltyEnvironment, Position, 400.0f*new Vector3(1,1,1), 100);
            if(_blood != null && _blood.Emitters.Count > 0)
                _blood.Emitters[0].Duration = 0.25f;
        }
        
        public override void InflictDamage(int damage, StdObject inflictor)
        {
            if(damage > 0)
            {
                // The previous emitter is disabled and cleared before a new system replaces the
                // reference, so the old emitter does not keep spawning.
                if(_blood != null && _blood.Emitters.Count > 0)
                {
                    _blood.Emitters[0].TimeToLive = 0.0f;
                    _blood.Emitters[0].IsEnabled = false;
                    _blood.Emitters.Clear();
                }
                _bloodtime = 1.0f;
                _blood = CreateParticleSystem(Global.GetUniqueName(), "ParticleSystems/BeetleBlood");
                _blood.Emitters[0].TimeToLive = _bloodtime;
            }
            
            base.InflictDamage(damage,inflictor);
        }
        
        public override void PreUpdate(float timeSinceLast)
        {
            base.PreUpdate(timeSinceLast);

            // This branch is only reached after InflictDamage has set _blood, so _blood is
            // non-null here.
            if(_bloodtime > 0.0f)
            {
                // The decrement is a fixed 0.05 per call and ignores timeSinceLast. A fresh 1.0
                // lasts 20 updates.
                _bloodtime -= 0.05f;
                _blood.Emitters[0].TimeToLive = _bloodtime;
            }
            else if(_blood != null && _blood.Emitters.Count > 0)
            {
                _blood.Emitters.Clear();
                _bloodtime = 0.0f;
            }

            if(!IsDead)
            {
                // The threshold of 100 on squared speed corresponds to a speed of 10.
                float speedSquared = Velocity.LengthSquared;
                float maxSpeed = ((AgentMovement)Movement).MaxSpeed;
                if(speedSquared > 100.0f)
                    SetBaseAnimation("walk", 4.0f * speedSquared/(maxSpeed*maxSpeed), true);
                else
                    SetBaseAnimation("idle", 1.0f, true);
            }
        }

        public override void Goal(float timeSinceLast)
        {
            base.Goal(timeSinceLast);

            ((AgentMovement)Movement).TargetDirection = Vector3.Zero;
            // The cast relies on the bite MeleeWeapon equipped in Initialize.
            MeleeWeapon melee = (MeleeWeapon)Weapon;
            float range = melee.MeleeRange;
            if(AggroTarget != null)
            {
                // Squared distances avoid a square root. A range of 350 compares against 122500.
                if((AggroTarget.Position - Position).LengthSquared < range*range)
                {
                    Weapon.Primary(timeSinceLast);
                    SetGestureAnimation("attack", 1.5f);
                }
            }
        }
    }
}
