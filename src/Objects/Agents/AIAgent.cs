/*
 * Drives an enemy as a small state machine whose current state is a delegate that PreUpdate calls
 * after refreshing the path toward the aggro target's ground position. Wait picks a target and
 * hands over to Seek, Seek follows the path into Goal or drops into Stuck, and Goal and Stuck
 * return to Wait; death switches to Dead, which deletes the body after a delay. Stuck probes
 * nearby space, jumps with a cooldown of 2 on Global.timeSinceStart, and marks the trouble spot as
 * a penalty region in PathMachine under PenaltyEnvironment. A state must be set through State
 * before the first PreUpdate, since _State is invoked with no null check.
 */
using System;
using Axiom.Collections;
using Axiom.Core;
using Axiom.Math;
using GameFramework.Movement;
using GameFramework.Pathfinding;
using GameFramework.Script;

namespace GameFramework.Objects.Agents
{
    /// <summary>
    /// One state of an enemy's behaviour, run each frame with the time since the last.
    /// </summary>
    delegate void AIAgentState(float timeSinceLast);

    abstract class AIAgent : Agent
    {
        #region Fields

        protected const int _microSpace = 400;
        protected const int _microSteps = 4;

        protected const int _macroSpace = 1200;
        /// <summary>
        /// Sets how many probe directions Stuck walks through, with i from 1 to 6 and one value
        /// skipped.
        /// </summary>
        protected const int _macroSteps = 6;

        StdObject _aggroTarget;
        float _aggroRange;
        float _goalRange;
        float _nodeRange = 300;

        AgentPath _path;
        
        AIAgentState _State;

        /// <summary>
        /// Time accumulated while the agent asks to move but barely moves; CheckStuck reports stuck
        /// once it passes 1 and then clears it.
        /// </summary>
        float _stuckTime;
        /// <summary>
        /// Earliest Global.timeSinceStart at which another jump is allowed; every jump sets it 2
        /// ahead.
        /// </summary>
        double _nextJump;

        /// <summary>
        /// Set once Stuck has found an escape point; while set, Stuck backs toward _unstuckPosition
        /// instead of probing again.
        /// </summary>
        bool _unstuck;
        Vector3 _unstuckPosition;

        /// <summary>
        /// Counts down by the frame time in Dead, and the body is deleted once it falls below zero,
        /// so 60 is the default delay.
        /// </summary>
        float _bodyTimer = 60;

        /// <summary>
        /// Handed to the last hitter's ReceiveGift on death; null means no gift.
        /// </summary>
        string _gift;

        string _penaltyEnv = "none";

        #endregion

        #region Construction

        public AIAgent()
            :base()
        {
        }

        public AIAgent(Vector3 pos, Vector3 vel, Quaternion orientation)
            :base(pos, vel, orientation)
        {
        }

        public AIAgent(Vector3 pos, Vector3 vel, Quaternion orientation, StdObject owner)
            : base(pos, vel, orientation, owner)
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Each unprocessed child is matched against every known name and then marked processed
        /// even if no name matched. int.Parse and float.Parse throw FormatException on bad text,
        /// and the range values are parsed as integers, so GoalRange 12.5 fails although the
        /// properties are floats. The Movement casts throw if Movement is not an AgentMovement.
        /// </summary>
        public override void  Parse(ScriptToken tokens)
        {
            foreach (ScriptToken token in tokens.Children)
            {
                if (!token.Processed)
                {
                    if (token.Name == "HP")
                    {
                        this.HP = int.Parse(token.Text);
                    }

                    if (token.Name == "Strength")
                    {
                        this.Strength = int.Parse(token.Text);
                    }

                    if (token.Name == "Experience")
                    {
                        this.Experience = int.Parse(token.Text);
                    }

                    if (token.Name == "AngularVelocity")
                    {
                        ((AgentMovement)Movement).AngularVelocity = float.Parse(token.Text);
                    }

                    if (token.Name == "MaxSpeed")
                    {
                        ((AgentMovement)Movement).MaxSpeed = float.Parse(token.Text);
                    }

                    if (token.Name == "ScaleX")
                    {
                        // Scale tokens add to the current scale instead of replacing it: from
                        // (1,1,1), ScaleX 2 gives (3,1,1).
                        this.Scale = Scale + new Vector3(float.Parse(token.Text), 0, 0);
                    }

                    if (token.Name == "ScaleY")
                    {
                        this.Scale = Scale + new Vector3(0, float.Parse(token.Text), 0);
                    }

                    if (token.Name == "ScaleZ")
                    {
                        this.Scale = Scale + new Vector3(0, 0, float.Parse(token.Text));
                    }

                    if (token.Name == "Reach")
                    {
                        // Reach only takes effect when the weapon is already a MeleeWeapon at
                        // parse time; otherwise the token is just marked processed.
                        if (Weapon is Objects.Weapons.MeleeWeapon)
                        {
                            ((Objects.Weapons.MeleeWeapon)Weapon).MeleeRange = int.Parse(token.Text);
                        }
                    }

                    if (token.Name == "GoalRange")
                    {
                        GoalRange = int.Parse(token.Text);
                    }

                    if (token.Name == "NodeRange")
                    {
                        NodeRange = int.Parse(token.Text);
                    }

                    if (token.Name == "AggroRange")
                    {
                        AggroRange = int.Parse(token.Text);
                    }

                    if (token.Name == "DeadBodyTime")
                    {
                        DeadBodyTime = int.Parse(token.Text);
                    }

                    token.Processed = true;
                }
            }

            base.Parse(tokens);
        }

        #endregion

        #region Implementation

        public string PenaltyEnvironment
        {
            get
            {
                return _penaltyEnv;
            }

            set
            {
                // The environment is registered with PathMachine before it is stored, so Stuck can
                // later add penalty regions under it.
                PathMachine.Instance.AddPenaltyEnvironment(value);
                _penaltyEnv = value;
            }
        }


        public override Quaternion EyeAngles
        {
            get
            {
                // Only a target with a model is looked at, since its bounding-box center is the
                // aim point.
                if (AggroTarget != null)
                {
                    if(AggroTarget.HasModel)
                    {
                        Vector3 toTarget = AggroTarget.BoundingBox.Center - EyePosition;
                        toTarget.Normalize();

                        Vector3 normal;
                        Quaternion orientation = this.Orientation;

                        // A dot above 0.5 means the target lies within 60 degrees of the agent's
                        // forward X axis; otherwise the base eye angles are used.
                        if (toTarget.Dot(orientation.XAxis) > 0.5f)
                        {
                            normal = this.Orientation.ZAxis;
                            // Removing the component along the agent's Z axis leaves the aim in
                            // its forward-up plane; for an agent with identity orientation, a
                            // target 10 ahead and 10 above the eye gives a 45-degree upward
                            // rotation from UnitX.
                            toTarget -= (toTarget.Dot(normal) * normal);
                            toTarget.Normalize();

                            return Vector3.UnitX.GetRotationTo(toTarget) * Quaternion.Identity;
                        }
                    }
                }
            
                return base.EyeAngles;
            }
        }

        public StdObject AggroTarget
        {
            get
            {
                return _aggroTarget;
            }
            
            set
            {
                _aggroTarget = value;
            }
        }
        
        public float AggroRange
        {
            get
            {
                return _aggroRange;
            }

            set
            {
                _aggroRange = value;
            }
        }

        public float GoalRange
        {
            get
            {
                return _goalRange;
            }

            set
            {
                _goalRange = value;
            }
        }

        public float NodeRange
        {
            get
            {
                return _nodeRange;
            }

            set
            {
                _nodeRange = value;
            }
        }

        public AgentPath PathData
        {
            get
            {
                return _path;
            }

            set
            {
                _path = value;
            }
        }

        public AIAgentState State
        {
            set
            {
                _State = value;
            }
        }

        public float DeadBodyTime
        {
            get
            {
                return _bodyTimer;
            }

            set
            {
                _bodyTimer = value;
            }
        }

        public string Gift
        {
            get
            {
                return _gift;
            }

            set
            {
                _gift = value;
            }
        }

        protected float FaceTarget(Vector3 target)
        {
            Vector3 direction;
            return FaceTarget(target, out direction);
        }

        protected float FaceTarget(Vector3 target, out Vector3 direction)
        {
            // The direction is flattened against the agent's up axis, and Normalize returns its
            // length before scaling, which becomes the returned distance: a target 3 up and 4
            // ahead gives 4.
            direction = target - Position;
            Vector3 axis = Orientation.YAxis;
            direction -= direction.Dot(axis) * axis;
            float distance = direction.Normalize();

            // Turning is skipped within 1 unit, where the flattened direction is too short to give
            // a heading.
            if (distance > 1.0f)
            {
                ((AgentMovement)Movement).TargetOrientation = Vector3.UnitX.GetRotationTo(direction);
            }

            return distance;
        }

        public override void ObjectDeath()
        {
            base.ObjectDeath();
            Velocity = Vector3.Zero;
            ((AgentMovement)Movement).TargetDirection = Vector3.Zero;
            
            // The killer gets this enemy's Experience and its gift; LastHitBy is cast to Agent,
            // which throws if the last hitter was some other StdObject.
            if(LastHitBy != null)
            {
                ((Agent)LastHitBy).Experience += Experience;
                if (_gift != null)
                    ((Agent)LastHitBy).ReceiveGift(_gift);
            }

            this.State = new AIAgentState(Dead);
        }

        public override void PreUpdate(float timeSinceLast)
        {
            base.PreUpdate(timeSinceLast);

            // The path is refreshed only while there is a target, and PathData must then be set.
            // If no ground lies below the target, the path updates without a new goal.
            if (AggroTarget != null)
            {
                Vector3 goal;

                if (FindAggroTargetGroundPos(out goal))
                {
                    PathData.Update(timeSinceLast, goal);
                }
                else
                {
                    PathData.Update(timeSinceLast);
                }
            }

            _State.Invoke(timeSinceLast);
        }

        public bool FindAggroTargetGroundPos(out Vector3 goal)
        {
            // Defaults to the agent's own position so goal is always assigned, and it stays so
            // when false is returned.
            goal = Position;

            if (_aggroTarget.OnGround)
            {
                goal = _aggroTarget.Position;
                return true;
            }

            Vector3 point;
            Vector3 normal;
            // An airborne target is projected straight down onto the terrain by a ray 100000 long.
            if (Global.Terrain.GetWorldCollisionPoint(_aggroTarget.Position, 
                _aggroTarget.Position - Vector3.UnitY * 100000, out point, out normal))
            {
                goal = point;
                return true;
            }

            return false;
        }

        public virtual void Wait(float timeSinceLast)
        {
            if (_aggroTarget == null)
            {
                // Squared lengths avoid a square root: AggroRange 500 means a squared distance
                // under 250000. The first player in list order within range wins.
                foreach (PlayerAgent player in ObjectList.Instance.Players)
                {
                    if ((player.Position - Position).LengthSquared < AggroRange * AggroRange)
                    {
                        _aggroTarget = player;
                        _State = new AIAgentState(Seek);
                        return;
                    }
                }
            }
            else
            {
                // A target already set, for example by InflictDamage, moves straight to Seek.
                _State = new AIAgentState(Seek);
            }
        }

        bool CheckStuck(float timeSinceLast)
        {
            // Airborne agents never count as stuck, and _stuckTime is left unchanged.
            if(!OnGround)
                return false;

            // Stuck by time: a requested direction with speed under 1 for more than 1 of
            // accumulated time, so frames of 0.25 trip on the fifth, at 1.25.
            if (((AgentMovement)Movement).TargetDirection.LengthSquared > 0.0001f && Velocity.LengthSquared < 1)
            {
                _stuckTime += timeSinceLast;

                if (_stuckTime > 1)
                {
                    _stuckTime = 0;
                    return true;
                }
            }
            else
                _stuckTime = 0;

            // Stuck by geometry: when moving faster than 1, this frame's displacement is tested in
            // one step, and an untraversable move reports stuck at once.
            if (Velocity.LengthSquared > 1)
            {
                Vector3 pos = Position;
                return (!((IPathfindingMovement)Movement).Traversable(ref pos, Velocity * timeSinceLast, 1));
            }

            return false;
        }

        public virtual void Seek(float timeSinceLast)
        {
            // All motion is cleared before Stuck takes over so it starts from rest.
            if (CheckStuck(timeSinceLast))
            {
                ((AgentMovement)Movement).TargetDirection = Vector3.Zero;
                Velocity = Vector3.Zero;
                this._State = new AIAgentState(Stuck);

                return;
            }

            Vector3 direction = Vector3.Zero;
            float dist;

            // With a reachable path the agent turns to the current path point; otherwise it only
            // turns toward the final goal and its movement request is left as it was.
            if (PathData.Reachable)
            {
                dist = FaceTarget(PathData.Current, out direction);
            }
            else
            {
                dist = FaceTarget(PathData.Goal, out direction);
            }

            // IsGoal is checked after facing, so this frame's turn still happens.
            if (PathData.IsGoal)
            {
                _State = new AIAgentState(Goal);
                return;
            }
            
            if (PathData.Reachable)
            {
                // if we are facing the target then move to the target
                Vector3 actual = Orientation.XAxis;
                
                // It moves along its present heading only when more than 1 away and within about
                // 78 degrees of the point (dot above 0.2), so it turns in place at sharp corners.
                if (dist > 1 && direction.Dot(actual) > 0.2)
                {
                    ((AgentMovement)Movement).TargetDirection = actual;
                }
                else
                {
                    ((AgentMovement)Movement).TargetDirection = Vector3.Zero;
                }
            }
        }

        public virtual void Goal(float timeSinceLast)
        {
            // Clearing _stuckTime keeps time spent at the goal from counting toward being stuck
            // later.
            _stuckTime = 0;
            FaceTarget(_aggroTarget.Position);

            // Leaving the goal goes through Wait, which with the target still set passes on to
            // Seek on its next call.
            if (PathData.IsGoal == false)
            {
                _State = new AIAgentState(Wait);
            }
        }

        public virtual void Stuck(float timeSinceLast)
        {
            Vector3 actual, side, up;
            Orientation.ToAxes(out actual, out up, out side);

            // Three cases: backing toward a found escape point, probing for one while on the
            // ground, or giving up while airborne.
            if (_unstuck)
            {
                Vector3 dir = _unstuckPosition - Position;
                // The vertical component is removed, and the agent faces away from the escape
                // point and drives backward (-actual).
                dir -= dir.Dot(up) * up;

                // Backing continues until the escape point is within GoalRange, then the agent
                // resets its path and waits.
                if (dir.Normalize() > GoalRange)
                {
                    ((AgentMovement)Movement).TargetOrientation = Vector3.UnitX.GetRotationTo(-dir);
                    ((AgentMovement)Movement).TargetDirection = -actual;

                    // Getting stuck again while backing abandons the escape and, if the cooldown
                    // has passed and there is room behind, jumps backward.
                    if (CheckStuck(timeSinceLast))
                    {
                        _unstuck = false;
                        PathData.ResetPath();
                        _State = new AIAgentState(Wait);
                        
                        Vector3 pos = Position;
                        if (Global.timeSinceStart > _nextJump && ((IPathfindingMovement)Movement).Traversable(ref pos, -actual * (float)PathData.MicroSpace, PathData.MicroSteps))
                        {
                            ((AgentMovement)Movement).Jump = 1500;
                            Velocity = -actual * ((AgentMovement)Movement).MaxSpeed;
                            _nextJump = Global.timeSinceStart + 2;
                        }
                    }
                }
                else
                {
                    _unstuck = false;
                    PathData.ResetPath();
                    _State = new AIAgentState(Wait);
                }
            }
            else if (OnGround)
            {
                Vector3 pos = Position;
                // Room ahead within MicroSpace, tested in MicroSteps steps, plus a passed cooldown
                // lead to a forward jump at full speed instead of probing.
                if (Global.timeSinceStart > _nextJump && ((IPathfindingMovement)Movement).Traversable(ref pos, actual * (float)PathData.MicroSpace, PathData.MicroSteps))
                {
                    PathData.ResetPath();
                    _State = new AIAgentState(Wait);

                    ((AgentMovement)Movement).Jump = 1500;
                    Velocity = actual * ((AgentMovement)Movement).MaxSpeed;
                    _nextJump = Global.timeSinceStart + 2;
                }
                else
                {
                    // Probe order over i is straight back, back plus side, minus side, plus side,
                    // then back minus side; none points forward, which the jump test above
                    // covered. Diagonal probes are MicroSpace times root two long.
                    for (int i = 1; i <= (_macroSteps); i++)
                    {
                        // For i = 1..6, i % 6 gives 1..5 then 0. For example, i = 1 gives fwdBack
                        // -1 and rightLeft 0, and i = 4 gives fwdBack 0 and rightLeft 0, which is
                        // skipped. rightLeft scales the side axis.
                        int fwdBack = ((i % _macroSteps) / 3) - (1);
                        int rightLeft = ((i % _macroSteps) % 3) - (1);

                        if (fwdBack != 0 || rightLeft != 0)
                        {
                            pos = Position;

                            Vector3 dir = ((float)fwdBack * actual + (float)rightLeft * side) * (float)PathData.MicroSpace;

                            // pos is passed by reference, so the escape point is whatever position
                            // Traversable leaves in it.
                            if (((IPathfindingMovement)Movement).Traversable(ref pos, dir, PathData.MicroSteps))
                            {
                                _unstuck = true;
                                _unstuckPosition = pos;
                                
                                // The first traversable probe ends the search. A penalty box of
                                // value 150 reaching MicroSpace each way from the agent is added
                                // unless GetPenalty already reports 500 or more here.
                                if (PathMachine.Instance.GetPenalty(Position, PenaltyEnvironment) >= 500)
                                {
                                    break;
                                }

                                PathMachine.Instance.AddPenaltyRegion(PenaltyEnvironment, Position, (float)PathData.MicroSpace * new Vector3(1, 1, 1), 150);
                                
                                break;
                            }
                        }
                    }

                    // No probe succeeded, so the path is reset and, if the cooldown has passed,
                    // the agent jumps forward anyway.
                    if(!_unstuck)
                    {
                        PathData.ResetPath();
                        _State = new AIAgentState(Wait);
                        
                        if (Global.timeSinceStart > _nextJump)
                        {
                            ((AgentMovement)Movement).Jump = 1500;
                            Velocity = actual * ((AgentMovement)Movement).MaxSpeed;
                            _nextJump = Global.timeSinceStart + 2;
                        }
                    }
                }
            }
            else
            {
                // An airborne agent leaves the stuck state at once.
                _unstuck = false;
                PathData.ResetPath();
                _State = new AIAgentState(Wait);
            }
        }

        public virtual void Dead(float timeSinceLast)
        {
            _bodyTimer -= timeSinceLast;

            if (_bodyTimer < 0)
                Delete();
        }
        
        public override void InflictDamage(int damage, StdObject inflictor)
        {
            // The first damage dealer becomes the target when none is set, so an agent in Wait
            // starts seeking on its next call.
            if (AggroTarget == null)
            {
                AggroTarget = inflictor;
            }

            base.InflictDamage(damage, inflictor);
        }

        #endregion
    }
}
