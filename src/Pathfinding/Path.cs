/*
 * Holds a list of points produced for a PathSolver and a cursor into it. While the solver is set
 * the path is not ready; SetPath stores the points, puts the cursor on the first point and drops
 * the solver, which makes IsReady true. Before SetPath the index is -1 and the list is null.
 */
using Axiom.Core;
using Axiom.Math;
using System.Collections;

namespace GameFramework.Pathfinding
{
    class Path
    {
        ArrayList _points = null;
        PathSolver _solver;

        bool _goal;
        bool _reachable;
        /// <summary>
        /// -1 marks no points yet; AtStart and AtEnd both report true for it without touching the
        /// list.
        /// </summary>
        int _index = -1;

        public Path(PathSolver solver)
        {
            _solver = solver;
            _goal = _reachable = false;
        }

        public void SetPath(ArrayList points, bool goal, bool reachable)
        {
            _points = points;
            _index = 0;
            _goal = goal;
            _reachable = reachable;
            _solver = null;
        }

        public Vector3 Advance()
        {
            ThrowExceptionIfNeeded();
            // The index moves first and the new point is returned: with three points, two calls
            // return points 1 and 2, after which AtEnd is true.
            _index++;

            return (Vector3)_points[_index];
        }

        public void ThrowExceptionIfNeeded()
        {
        }

        #region Properties

        public bool IsReady
        {
            get
            {
                return (_solver == null);
            }
        }

        public PathSolver Solver
        {
            get
            {
                return _solver;
            }
        }

        public bool Goal
        {
            get
            {
                ThrowExceptionIfNeeded();
                return _goal;
            }
        }

        public bool Reachable
        {
            get
            {
                ThrowExceptionIfNeeded();
                return _reachable;
            }
        }

        public bool AtStart
        {
            get
            {
                ThrowExceptionIfNeeded();
                return _index <= 0;
            }
        }
        
        public bool AtEnd
        {
            get
            {
                ThrowExceptionIfNeeded();
                return _index == -1 || _index == _points.Count - 1;
            }
        }

        public Vector3 PrevPoint
        {
            get
            {
                ThrowExceptionIfNeeded();
                // At the first point this reads index -1, which ArrayList rejects with
                // ArgumentOutOfRangeException, so check AtStart first.
                return (Vector3)_points[_index - 1];
            }
        }

        public Vector3 CurrentPoint
        {
            get
            {
                ThrowExceptionIfNeeded();
                return (Vector3)_points[_index];
            }
        }

        public Vector3 NextPoint
        {
            get
            {
                ThrowExceptionIfNeeded();
                // Check AtEnd first, since at the last point index + 1 is past the list.
                return (Vector3)_points[_index + 1];
            }
        }

        public Vector3 StartPoint
        {
            get
            { 
                ThrowExceptionIfNeeded();
                return (Vector3)_points[0];
            }
        }

        public Vector3 EndPoint
        { 
            get
            {
                ThrowExceptionIfNeeded();
                return (Vector3)_points[_points.Count - 1];
            }
        }

        #endregion
    }
}
