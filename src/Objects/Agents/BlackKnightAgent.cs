/*
 * An enemy AI agent that walks toward targets and burns them with a flame thrower, choosing
 * animations by speed and attack phase. Initialize sets up movement, weapon, team, stats, pathing
 * and model, then starts the agent in the Wait state. PreUpdate picks walk or stand animations
 * only while no attack is running, because Goal owns the animation during an attack. Goal fires
 * when the aggro target is within 90% of weapon range and raises _attackTime toward _throwTime to
 * go from the start-throw to the throwing animation; otherwise it releases the weapon and resets
 * the timer.
 */
using System;
using Axiom.Core;
using Axiom.Math;
using GameFramework.Movement;
using GameFramework.Script;
using GameFramework.Objects.Weapons;

namespace GameFramework.Objects.Agents
{
    class BlackKnightAgent : AIAgent
    {
        /// <summary>
        /// Seconds of continuous firing before the throwing loop replaces the start animation.
        /// </summary>
        const float _throwTime = 0.3f;

        /// <summary>
        /// Firing time, clamped to _throwTime; zero means not attacking, which lets PreUpdate drive
        /// animations.
        /// </summary>
        float _attackTime;

        public BlackKnightAgent() : base()
        { }

        public BlackKnightAgent(Vector3 pos, Vector3 vel,
            Quaternion orientation)
            : base(pos, vel, orientation)
        { }

        public BlackKnightAgent(Vector3 pos, Vector3 vel,
            Quaternion orientation, StdObject owner)
            : base(pos, vel, orientation, owner)
        { }

        protected override void Initialize()
        {
            base.Initialize();
            Scale = new Vector3(5f, 5f, 5f);
            PenaltyEnvironment = "BlackKnightShared";

            AgentMovement move = new WalkMovement("walk", this);
            move.MaxSpeed = 1600f;
            move.Friction = 3500f;
            // Kept 1500 above friction, giving 5000 here.
            move.Acceleration = move.Friction + 1500f;
            move.AngularVelocity = 4f;
            move.Gravity = new Vector3(0f, -4000f, 0f);
            this.AddMovement(move);
            this.SetMovement("walk");

            NodeRange = 500f;
            // Scales with the model, so 80 up times scale 5 gives (0, 400, 0).
            EyeOffset = new Vector3(0f, 80f, 0f) * Scale;

            //Weapons loading and allocing happens here
            FlameThrower att = new FlameThrower("flame", this);
            // 1500 units; Goal only attacks inside 90% of this, 1350.
            att.Range = 15 * 100;
            att.DamagePerSecond = 20;
            AddWeapon(att);
            EquipWeapon("flame");

            GoalRange = 1000f; AggroRange = 5000f;

            this.Team = "enemy";
            this.HP = 500;
            this.PathData = new AgentPath(this, _microSpace, _microSteps,
                _macroSpace, _macroSteps);
            this.DeadBodyTime = 60f;

            this.SetModel("black_deity.mesh",
                new Vector3(0f, 0f, 0f),
                Quaternion.FromAngleAxis(1.5707964f,
                Vector3.UnitY) * Quaternion.Identity);

            this.SetBaseAnimation("stand", 1f, true);

            State = new AIAgentState(Wait);

            this.Experience = 200;
        }

        public override void Parse(ScriptToken tokens)
        {
            base.Parse(tokens);
        }

        public override void ObjectDeath()
        {
            base.ObjectDeath();
            this.SetBaseAnimation("death", 2.0f, false);
        }

        public override void PreUpdate(float timeSinceLast)
        {
            base.PreUpdate(timeSinceLast);

            if (!this.IsDead)
            {
                Vector3 upVec = this.Orientation.YAxis;
                // Removes the part of velocity along the agent's up axis, leaving horizontal
                // motion.
                Vector3 linXZVelocity = this.Velocity - this.Velocity.Dot(upVec) * upVec;

                float linSpeed = linXZVelocity.Length;

                if (_attackTime <= 0f)
                { 
                    //Handle animations
                    if (linSpeed > 1f)
                    {
                        // Playback rate follows speed, so 1000 units per second plays at twice
                        // normal rate.
                        this.SetBaseAnimation("walk", linSpeed / (500f),
                            true);
                    }
                    else
                    {
                        this.SetBaseAnimation("stand", 1f, true);
                    }
                }
            }
        }

        public override void Goal(float timeSinceLast)
        {
            FlameThrower flame = (FlameThrower)this.Weapon;
            float range = flame.Range * 0.9f;

            // Squared distance is compared with squared range to skip a square root; 1350 squared
            // is 1,822,500.
            if ((this.AggroTarget != null) && ((this.AggroTarget.Position - this.Position).LengthSquared < range * range))
            {
                this.Weapon.Primary(timeSinceLast);

                (this.Movement as AgentMovement).TargetDirection = Vector3.Zero;
                base.Goal(timeSinceLast);
                // Keeps the state at Goal while the target stays in range.
                this.State = new AIAgentState(Goal);

                _attackTime += timeSinceLast;
                // With 0.2 s frames, the first frame reaches 0.2 and plays start throw; the second
                // clamps 0.4 to 0.3 and switches to throwing.
                _attackTime = (_attackTime > _throwTime) ? _throwTime : _attackTime;

                if (_attackTime < _throwTime)
                {
                    this.SetBaseAnimation("start throw", 2.0f, true);
                }
                else if (_attackTime >= _throwTime)
                {
                    this.SetBaseAnimation("throwing", 2.0f, true);
                    _attackTime = _throwTime;
                }
            }
            else
            {
                base.Goal(timeSinceLast);
                this.Weapon.PrimaryRelease(timeSinceLast);
                // Resetting hands animation control back to PreUpdate.
                _attackTime = 0f;
            }
        }
    }
}
