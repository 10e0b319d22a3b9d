/*
 * Keeps an AI agent's route toward a goal, choosing between no path, a single fine path (one-tier)
 * and a coarse macro path whose next node is reached by a fine micro path (two-tier). PathMachine
 * computes paths asynchronously and reports back through OnMicroReady and OnMacroReady, while
 * _pathReady stays false between a request and its callback so that Update does nothing. Each
 * Update checks the path type, drops a path whose end is farther from the goal than the agent
 * itself is, and moves to the next node once the agent gets close. Switching the path type is
 * throttled by _nextUpdate to once every three seconds of game time.
 */
using GameFramework.Pathfinding;
using Axiom.Math;

namespace GameFramework.Objects.Agents
{
    internal class AgentPath
    {
        protected enum PathType { None, OneTier, TwoTier };

        const float _updateDelay = 3.0f; //seconds
        AIAgent _outer;

        PathType _type;

        Path _micro; //one-tier
        Path _macro; //two-tier

        int _microSpace;  //raw space
        int _microSteps;  //nodes considered
        int _macroSpace;
        int _macroSteps;

        float _timeSinceLast;

        /// <summary>
        /// Game time before which UpdatePathType does nothing; SetPath pushes it forward by
        /// _updateDelay and ResetPath clears it.
        /// </summary>
        double _nextUpdate;  //game time of when to update again.

        Vector3 _goal;
        bool _reachable;
        /// <summary>
        /// False between a path request and its callback; while it is false, Update stops early and
        /// Current returns the agent's own position.
        /// </summary>
        bool _pathReady; //updated by path callbacks

        public bool IsGoal
        { get { return (_goal - _outer.Position).LengthSquared < _outer.GoalRange * _outer.GoalRange; } }
        public Vector3 Goal { get { return _goal; } }
        public Vector3 Current
        {
            get
            {
                // With no path, or once inside the goal range, the agent heads straight for the
                // goal; while a micro path is pending it stays where it is.
                if (_type == PathType.None || IsGoal)
                    return _goal;
                else if (_micro != null && _micro.IsReady && _pathReady)
                    return _micro.CurrentPoint;
                else
                    return _outer.Position;
            }
        }
        public bool Reachable
        {
            get
            {
                // Having no path counts as reachable, whatever _reachable holds.
                if (_type == PathType.None) { return true; }
                else { return _reachable; }
            }
        }

        public int MicroSpace { get { return _microSpace; } }
        public int MacroSpace { get { return _macroSpace; } } 
        public int MicroSteps { get { return _microSteps; } }
        public int MacroSteps { get { return _macroSteps; } } 

        public AgentPath(AIAgent outer, int microSpace, int microSteps, int macroSpace, int macroSteps)
        {
            _outer = outer;
            _microSpace = microSpace;
            _microSteps = microSteps;
            _macroSpace = macroSpace;
            _macroSteps = macroSteps;

            _type = PathType.None;
            _micro = _macro = null;
            _timeSinceLast = 0;

            _nextUpdate = 0;

            _goal = _outer.Position;
            _reachable = false;
            _pathReady = true;
        }

        public virtual void Update(float timeSinceLast)
        {
            Update(timeSinceLast, _goal);
        }
        public virtual void Update(float timeSinceLast, Vector3 goal)
        {
            _timeSinceLast = timeSinceLast;
            _goal = goal;

            if (IsGoal)
                return;

            //only generate a path if we're on the ground.
            if (!_outer.OnGround)
                return;

            // Each later step re-checks _pathReady, because UpdatePathType and EvaluatePath may
            // issue a new request that clears it.
            if (!_pathReady) //in limbo waiting for a pathread callback
                return;

            UpdatePathType();

            if (!_pathReady)
                return;

            EvaluatePath();
            
            if (!_pathReady)
                return;

            AdvancePath();
        }

        public virtual void ResetPath()
        {
            SetPath(PathType.None);

            // SetPath has just pushed _nextUpdate forward; clearing it lets UpdatePathType choose
            // a new type at once.
            _nextUpdate = 0;

            //uses None type to set to a useful path type
            if (_outer.OnGround)
                UpdatePathType();
        }


        protected virtual void UpdatePathType()
        {
            if (Global.timeSinceStart < _nextUpdate)
                return;

            _nextUpdate = Global.timeSinceStart + _updateDelay;

            float gSqDist = (_goal - _outer.Position).LengthSquared; //distance to goal squared

            switch (_type)
            {
                case PathType.None:
                    // Distances here are compared squared. With _macroSpace 10 and GoalRange 5, no
                    // path turns two-tier beyond 40 units and one-tier beyond 10; a two-tier path
                    // falls back to one-tier only under 20, and either path is dropped under 5.
                    if (gSqDist > (4*_macroSpace)*(4*_macroSpace))
                        SetPath(PathType.TwoTier);
                    else if (gSqDist > 2*_outer.GoalRange*(2 * _outer.GoalRange))
                        SetPath(PathType.OneTier);
                    break;
                case PathType.OneTier:
                    if (gSqDist < _outer.GoalRange*_outer.GoalRange)
                        SetPath(PathType.None);
                    else if (gSqDist > (4*_macroSpace)*(4*_macroSpace))
                        SetPath(PathType.TwoTier);
                    break;
                case PathType.TwoTier:
                    if (gSqDist < _outer.GoalRange*_outer.GoalRange)
                        SetPath(PathType.None);
                    else if (gSqDist < (2*_macroSpace)*(2*_macroSpace))
                        SetPath(PathType.OneTier);
                    break;
            }
        }

        protected void SetPath(PathType type)
        {
            _nextUpdate = Global.timeSinceStart + _updateDelay;

            // Requests that are still pending are cancelled; the identity checks in the callbacks
            // also ignore any result that belongs to a replaced path.
            if (_micro != null && !_micro.IsReady)
                PathMachine.Instance.CancelPath(_micro);

            if (_macro != null && !_macro.IsReady)
                PathMachine.Instance.CancelPath(_macro);

            _type = type;

            switch (type)
            {
                case PathType.None:
                    _pathReady = true;
                    _macro = _micro = null;
                    break;
                case PathType.OneTier:
                    _pathReady = false;
                    _macro = null;
                    _micro = PathMachine.Instance.CreatePath(_outer.Position, _goal,
                        _microSpace, _microSteps,
                        _outer, new OnPathReadyDelegate(OnMicroReady));
                    break;
                case PathType.TwoTier:
                    _pathReady = false;
                    _macro = PathMachine.Instance.CreatePath(_outer.Position, _goal,
                        _macroSpace, _macroSteps,
                        _outer, new OnPathReadyDelegate(OnMacroReady));
                    _micro = null;
                    break;
            }
        }

        public void OnMicroReady(Path micro)
        {
            // A result for a path that has since been replaced is ignored.
            if (_micro != micro)
            {
                return;
            }

            // When the fine path does not report Goal, the agent switches to a coarse two-tier
            // path instead.
            if (!micro.Goal)
            {
                SetPath(PathType.TwoTier);
                return;
            }

            _reachable = micro.Reachable;
            _pathReady = true;

            if (micro.AtEnd)
            {
                SetPath(PathType.None);
            }
            else
            {
                // Advances past the path's starting point before the agent follows it.
                micro.Advance();
            }
        }
        public void OnMacroReady(Path macro)
        {
            if (_macro != macro)
            {
                return;
            }
            
            // _pathReady is not set here; it stays false until the micro path requested toward the
            // macro path's next point reports back.
            _reachable = macro.Reachable;
            if (macro.AtEnd)
            {
                SetPath(PathType.None);
                return;
            }
            macro.Advance();

            _pathReady = false;
            _micro = PathMachine.Instance.CreatePath(_outer.Position, macro.CurrentPoint,
                _microSpace, _microSteps, _outer, new OnPathReadyDelegate(OnMicroReady));
        }

        protected virtual void AdvancePath()
        {
            if (_type == PathType.None)
                return;

            Vector3 currentPoint = _micro.CurrentPoint
                    - _outer.Position;

            // The distance to the node is measured in the plane across the agent's up axis. With
            // NodeRange 2, a node 1.5 units away sideways and 10 units above still counts as
            // reached.
            Vector3 up = _outer.Orientation.YAxis;

            //flattten down to the plane perpendicular to agent's up direction.
            currentPoint -= currentPoint.Dot(up) * up;

            //dist to the resulting plane point
            if (currentPoint.LengthSquared < _outer.NodeRange * _outer.NodeRange)
            {
                if (_micro.AtEnd)
                {
                    // A finished one-tier path, or a finished final micro leg of a two-tier path,
                    // resets the path so that a new type is chosen from the current distance.
                    if (_type == PathType.OneTier)
                    {
                        ResetPath();
                        return;
                    }

                    if (_macro.AtEnd)
                    {
                        ResetPath();
                        return;
                    }

                    // Otherwise the macro path moves to its next node and a new micro path to that
                    // node is requested.
                    _macro.Advance();

                    _pathReady = false;
                    _micro = PathMachine.Instance.CreatePath(_outer.Position, _macro.CurrentPoint, _microSpace,
                            _microSteps, _outer, new OnPathReadyDelegate(OnMicroReady));
                }
                else
                {
                    _micro.Advance();
                }
            }
        }

        protected virtual void EvaluatePath()
        {
            if (_type == PathType.None)
                return;

            //see if the goal has come close to the end of our path
            //then defer to the look-ahead
            float dist = (_goal - _outer.Position).LengthSquared;
            float eToGNode;

            //Compute the distance-to-goal for the look ahead

            if (_type == PathType.OneTier)
            {
                // Only a path that reports Goal is checked; otherwise the step does nothing.
                if (!_micro.Goal)
                {
                    return;
                }

                eToGNode = (_goal - _micro.EndPoint).LengthSquared;
            }
            else
            {
                if (!_macro.Goal)
                {
                    return;
                }

                eToGNode = (_goal - _macro.EndPoint).LengthSquared;
            }

            // The path is dropped when the agent is closer to the goal than the path's end is. An
            // agent 3 units from the goal (9 squared) and a path ending 5 units from it (25
            // squared) triggers a reset.
            if (dist < eToGNode)
                ResetPath();
        }

    }
}
