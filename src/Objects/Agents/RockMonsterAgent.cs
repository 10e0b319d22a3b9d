/*
 * Drives a large enemy that switches between throwing the boulder it carries and a melee smash.
 * Initialize sets up walking, both weapons, health and the boulder. Rock power refills in
 * PreUpdate, and Seek switches to the rock when power is full, then throws once the target is
 * near, level and the weapon is charged. Throw spends power until the monster falls back to smash.
 * PreUpdate also picks the charge, move and idle animations, and PostUpdate keeps the boulder
 * above the monster and rolls it while walking. _throwTime is shared by Seek, Throw and PreUpdate
 * to hold off charging and animation changes during a throw's wind-up.
 */
using System;

using Axiom.Math;

using GameFramework.Movement;
using GameFramework.Objects.Weapons;
using GameFramework.Script;
using GameFramework.Objects;

namespace GameFramework.Objects.Agents
{
    class RockMonsterAgent : AIAgent
    {
        double _throwTime;
        float _rockPower;
        double _nextIdle;
        float _throwGoalRange = 1000.0f;
        float _maxRockPower = 10;
        StdObject _boulder;

        public RockMonsterAgent() : base()
        {
        }

        public RockMonsterAgent(Vector3 pos, Vector3 vel, Quaternion orientation) : base(pos, vel, orientation)
        {
        }

        public RockMonsterAgent(Vector3 pos, Vector3 vel, Quaternion orientation, StdObject owner) : base(pos, vel, orientation, owner)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();

            PenaltyEnvironment = "RockMonsterShared";
            
            // Init our movement
            WalkMovement mv = new WalkMovement("walk", this);
            mv.MaxSpeed = 400;
            mv.Friction = 2500;
            // With friction 2500 this gives an acceleration of 4000, which exceeds friction by
            // 1500.
            mv.Acceleration = mv.Friction + 1500;
            mv.AngularVelocity = 2;
            mv.Gravity = new Vector3(0, -4000, 0);
            AddMovement(mv);
            SetMovement("walk");

            // Frame for the eyes
            Scale = new Vector3(2, 2, 2);
            // Scale is set first so the eye offset is scaled with it: (15, 80, 0) times (2, 2, 2)
            // gives (30, 160, 0). Seek's height limit of twice the eye height is then 320.
            EyeOffset = new Vector3(15, 80, 0) * Scale;

            // Setup melee smash
            MeleeWeapon smash = new MeleeWeapon("smash", this);
            smash.MeleeRange = 500;
            smash.MeleeDelay = 1.5f;
            AddWeapon(smash);
            EquipWeapon("smash");

            // Setup rock 'gun'
            RockWeapon rock = new RockWeapon("rock", this);
            rock.MaxCharge = 100;
            rock.ChargeSpeed = 50;
            rock.ScaleFactor = 3;
            AddWeapon(rock);

            // Goal range supercedes default
            GoalRange = 300;
            ThrowGoalRange = 1750;
            // Starts full, so the first Seek with a target equips the rock at once.
            _rockPower = _maxRockPower;

            // Distances at which the rock monster
            // will see
            AggroRange = 5000;
            Team = "enemy";

            HP = 200;
            PathData = new AgentPath(this, _microSpace, _microSteps, _macroSpace, _macroSteps);

            // Time that the dead bodies last
            DeadBodyTime = 30;

            // Set the model files
            SetModel("rockmonster.mesh", new Vector3(0, 0, 0), Quaternion.FromAngleAxis(1.5707963267948966f, Vector3.UnitY) * Quaternion.Identity);

            // Start with an idle state
            SetBaseAnimation("idle2", 1f, true);
            SetBounds(new Vector3(-40, 0, -40), new Vector3(40, 115, 40));

            // Create rock
            Vector3 forward, up, side;
            Orientation.ToAxes(out forward, out up, out side);

            _boulder = new StdObject(Position, Velocity, Orientation, this);
            _boulder.SetModel("boulder.mesh", new Vector3(0, 0, 0), Quaternion.FromAngleAxis(1.5707963267948966f, Vector3.UnitY) * Quaternion.Identity);
            
            _boulder.IsCollideable = false;
            // The Scale assignment above ran before the boulder existed, so the setter skipped it
            // and the scale is copied here instead.
            _boulder.Scale = this.Scale;

            State = new AIAgentState(this.Wait);

            Experience = 150;
        }

        public override void Parse(ScriptToken tokens)
        {
            // Children already marked processed are skipped. A child stays marked only if it is
            // one of this class's two keys; others are reset to unprocessed for base.Parse. Both
            // values go through int.Parse, so a fractional value throws a FormatException.
            foreach (ScriptToken child in tokens.Children)
            {
                if (child.Processed)
                    continue;

                child.Processed = true;
                if (child.Name == "ThrowGoalRange")
                {
                    this.ThrowGoalRange = int.Parse(child.Text);
                }
                else if (child.Name == "MaxRockPower")
                {
                    this.MaxRockPower = int.Parse(child.Text);
                }
                else
                {
                    child.Processed = false;
                }
            }
            base.Parse(tokens);
        }

        public float ThrowGoalRange
        {
            get { return _throwGoalRange; }
            set { _throwGoalRange = value; }
        }

        public float MaxRockPower
        {
            get { return _maxRockPower; }
            set { _maxRockPower = value; }
        }

        public override Vector3 Scale
        {
            get
            {
                return base.Scale;
            }
            set
            {
                base.Scale = value;
                // The null check covers the Scale assignment in Initialize, which runs before the
                // boulder is created.
                if (_boulder != null)
                {
                    _boulder.Scale = Scale;
                }
            }
        }

        public override void ObjectDeath()
        {
            base.ObjectDeath();
            SetBaseAnimation("death", 1, false);
            EquipWeapon("smash");
        }

        public override void InflictDamage(int damage, StdObject inflictor)
        {
            base.InflictDamage(damage, inflictor);
        }

        #region Frame Updates

        public override void PreUpdate(float timeSinceLast)
        {
            base.PreUpdate(timeSinceLast);
            if (!IsDead)
            {
                // Add some rock power
                _rockPower += timeSinceLast;
                // Power gains one per second of frame time and is clamped at the maximum, so with
                // the default maximum of 10 a refill from 0 takes 10 seconds.
                _rockPower = _rockPower > _maxRockPower ? _maxRockPower : _rockPower;

                // During a wind-up Seek has set _throwTime 0.8 seconds ahead. Until then nothing
                // here charges or overrides the throw animation.
                if (Global.timeSinceStart > _throwTime)
                {
                    bool throwing = false;
                    if (Weapon.Name == "rock")
                    {
                        RockWeapon weapon = (RockWeapon)this.Weapon;
                        // With the rock equipped but not fully charged, the monster charges it
                        // through Secondary and plays the charge animation instead of a move or
                        // idle one.
                        if (weapon.Charge < weapon.MaxCharge)
                        {
                            throwing = true;
							Weapon.Secondary(timeSinceLast);
                            SetBaseAnimation("charge", 2f, true);
                        }
                    }

                    if (!throwing)
                    {
                        float speedSquared = this.Velocity.LengthSquared;
                        float maxSpeed = ((AgentMovement)this.Movement).MaxSpeed;
                        // A squared speed above 100 means a speed above 10.
                        bool moving = speedSquared > 100;
                        // The move animation rate grows with the square of speed. At 200 with
                        // MaxSpeed 400 it is 4 × 40000 / 160000 = 1, and at full speed it is 4.
                        if (moving)
                        {
                            // Moving animation
                            SetBaseAnimation("move", 4f * speedSquared / (maxSpeed * maxSpeed), true);
                        }
                        else if (Global.timeSinceStart > _nextIdle)
                        {
                            // Idle animation
                            System.Random rand = new System.Random();
                            // Picks idle1 or idle2 at random and keeps the choice for 4.8 seconds
                            // before picking again.
                            if (rand.Next() % 2 == 0)
                                SetBaseAnimation("idle1", 1f, true);
                            else
                                SetBaseAnimation("idle2", 1f, true);
                            _nextIdle = Global.timeSinceStart + 2 * 2.4;
                        }
                    }
                }
            }
        }

        public override void PostUpdate(float timeSinceLast)
        {
            base.PostUpdate(timeSinceLast);

            // Adjust boulder position
            Vector3 forward, up, side;
            Orientation.ToAxes(out forward, out up, out side);
            // Keeps the boulder above the monster along its up axis. With scale (2, 2, 2) and up
            // (0, 1, 0) the dot product is 2, so the boulder sits 70 units up.
            _boulder.Position = Position + 35 * Scale.Dot(up) * up;
            _boulder.Velocity = Velocity;
            Vector3 dir = this.Velocity - this.Velocity.Dot(up) * up;
            // Normalize returns the length of the horizontal velocity, which is the ground speed
            // used for the roll.
            float speed = dir.Normalize();
            Vector3 axis = dir.Cross(up);
            // Each frame the boulder turns about the axis across its direction of travel, and the
            // turn is combined with its current orientation. The angle scales with speed, so at
            // MaxSpeed it turns 5 radians per second.
            _boulder.Orientation = Quaternion.FromAngleAxis(-5f * (speed / ((AgentMovement)this.Movement).MaxSpeed) * timeSinceLast, axis) * _boulder.Orientation;
        }

        #endregion

        #region AI Processes

        public override void Seek(float timeSinceLast)
        {
            base.Seek(timeSinceLast);
            if (this.AggroTarget == null)
                return;

            // If we have the rocks, determine if we want to throw it now quick
            // Note that he will decide not to throw it if his target is on a
            // different level.
            if (Weapon.Name == "rock")
            {
                Vector3 dir = this.AggroTarget.Position - this.Position;
                Vector3 up = Orientation.YAxis;
                float height = dir.Dot(up);
                // A target more than twice the eye height above, along the up axis, is not thrown
                // at. Otherwise the height is removed, so only ground distance is compared with
                // ThrowGoalRange, which is 1750 by default.
                if (height < 2 * EyeOffset[1])
                {
                    dir -= height * up;
                    if (dir.LengthSquared < ThrowGoalRange * ThrowGoalRange)
                    {
                        ((AgentMovement)this.Movement).TargetDirection = Vector3.Zero;
                        this.FaceTarget(AggroTarget.Position);
                        RockWeapon weapon = (RockWeapon)this.Weapon;
                        // A full charge starts the wind-up: the throw animation plays and Throw
                        // fires 0.8 seconds later. Otherwise the monster stays in place while
                        // PreUpdate charges the weapon.
                        if (weapon.Charge >= weapon.MaxCharge)
                        {
                            _throwTime = Global.timeSinceStart + 0.8f;
                            this.SetBaseAnimation("throw", 1.5f, false);
                            this.State = new AIAgentState(Throw);
                            return;
                        }
                        // Charging
                        ((AgentMovement)this.Movement).TargetDirection = Vector3.Zero;
                    }
                }
            }
            
            // If we can equip our rock, lets do it.
            else if (_maxRockPower - _rockPower < 0.01f)
            {
                // The rock is equipped only when another weapon is in hand and power is within
                // 0.01 of its maximum.
                this.EquipWeapon("rock");
            }
        }

        public override void Goal(float timeSinceLast)
        {
            if (Weapon.Name == "smash")
            {
                // The base goal behaviour runs only with smash in hand. The monster then stands
                // still and strikes when the target is within MeleeRange (500), comparing squared
                // distances.
                base.Goal(timeSinceLast);
                ((AgentMovement)this.Movement).TargetDirection = Vector3.Zero;

                // Attack him!
                float meleeRange = ((MeleeWeapon)this.Weapon).MeleeRange;

                if (AggroTarget != null)
                {
                    if ((AggroTarget.Position - this.Position).LengthSquared < meleeRange * meleeRange)
                    {
                        this.Weapon.Primary(timeSinceLast);
                        this.SetGestureAnimation("smash", 2f);
                    }
                }
            }
            else
            {
                this.EquipWeapon("smash");
            }
        }

        public virtual void Throw(float timeSinceLast)
        {
            // Keeps facing the target and standing still through the wind-up; the throw happens on
            // the first update after _throwTime.
            FaceTarget(AggroTarget.Position);
            ((AgentMovement)this.Movement).TargetDirection = Vector3.Zero;
            if (Global.timeSinceStart > _throwTime)
            {
                this.Weapon.Primary(timeSinceLast);
                // Reduce rock power and revert to melee
                _rockPower -= 5;
                if (_rockPower < 0)
                {
                    _rockPower = 0;
                    this.EquipWeapon("smash");
                }
                // Returns to Wait, the same state Initialize starts in.
                this.State = new AIAgentState(this.Wait);
            }
        }

        public override void Dead(float timeSinceLast)
        {
            base.Dead(timeSinceLast);
            if (DeadBodyTime <= 0)
            {
                // The boulder is an object of its own, so it is deleted once the dead body's time
                // runs out.
                _boulder.Delete();
            }
        }

        #endregion
    }
}
