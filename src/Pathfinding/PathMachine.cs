#region Using declarations

using System;
using System.Collections.Generic;

using Axiom.Math;
using Axiom.Graphics;

using GameFramework.AsyncUpdate;
using GameFramework.Movement;
using GameFramework.Objects.Agents;

#endregion

namespace GameFramework.Pathfinding
{
    /// <summary>
    /// Class that keeps track of environmental penalties and
    /// handles the pathfinding.
    /// </summary>
    class PathMachine
    {
        private Dictionary<string, PenaltyEnvironment> _penaltyEnvs;

        /// <summary>
        /// Set by the first constructed PathMachine only; stays null until one is created.
        /// </summary>
        private static PathMachine instance;
        public static PathMachine Instance
        {
            get { return PathMachine.instance; }
        }

        /// <summary>
        /// Sets the static instance of this class and initializes penalty environment list.
        /// </summary>
        internal PathMachine()
        {
            // A second instance leaves the singleton alone and also never gets its own penalty
            // dictionary, so calling its methods would fail.
            if (instance == null)
            {
                instance = this;
                _penaltyEnvs = new Dictionary<string, PenaltyEnvironment>();
            }
        }

        /// <summary>
        /// Add a penalty environment to the penalty environment list.
        /// Creates a penalty list that uses the whole world extents.
        /// </summary>
        /// <param name="name">Name of environment</param>
        /// <returns>'''true''' if added successfully, '''false''' otherwise.</returns>
        public bool AddPenaltyEnvironment(string name)
        {
            // "none" is reserved: agents with that environment path without penalties, so it can
            // never be registered.
            if (name.Equals("none") ||
                _penaltyEnvs.ContainsKey(name))
                return false;

            // Each environment spans from the origin to the full terrain extents.
            _penaltyEnvs.Add(name, new PenaltyEnvironment(name,
                Vector3.Zero, Global.Terrain.TerrainExtents, 10, 5));
            return true;
        }

        /// <summary>
        /// Add a penalty within a penalty environment
        /// </summary>
        /// <param name="env">Environment to add penalty to</param>
        /// <param name="position">Center of the penalty by world position</param>
        /// <param name="extents">Half-length, half-width, half-height of the penalty box</param>
        /// <param name="value">Weight of the penalty</param>
        public void AddPenaltyRegion(string env, Vector3 position, Vector3 extents, int value)
        {
            try
            {
                _penaltyEnvs[env].AddPenalty(new Penalty(position, extents, value));
            }
            catch (KeyNotFoundException ex)
            {
                // Rethrown with the environment name so a misspelt script value is easy to find;
                // the original lookup error is kept as the inner exception.
                throw new Exception("'" + env + "' is an undefined penalty environment.", ex);
            }
        }

        /// <summary>
        /// Clear regions of all penalty environments
        /// </summary>
        public void ClearPenaltyRegions()
        {
            foreach (PenaltyEnvironment pe in _penaltyEnvs.Values)
            {
                pe.Clear();
            }
        }

        /// <summary>
        /// Get the penalty at a given position in an environment
        /// </summary>
        /// <param name="position">World position</param>
        /// <param name="env">Name of the environment</param>
        /// <returns>Weight of the penalty at the world location (will be 0 if invalid)</returns>
        public int GetPenalty(Vector3 position, string env)
        {
            // Unknown environments count as no penalty rather than failing, unlike
            // AddPenaltyRegion.
            if (_penaltyEnvs.ContainsKey(env))
                return _penaltyEnvs[env].GetPenalty(position);
            return 0;
        }

        /// <summary>
        /// Given a position and an agent, create a path.  This resets 
        /// the current path data for the given agent.  Note that the 
        /// position passed here will be worked with in world-space.
        /// </summary>
        public Path CreatePath(Vector3 start, Vector3 end, int space, int steps, AIAgent agent)
        {
            return CreatePath(start, end, space, steps, agent, null);
        }
        public Path CreatePath(Vector3 start, Vector3 end, int space, int steps, AIAgent agent, OnPathReadyDelegate onReady)
        {
            // Only movements that support pathfinding can follow a path; other agents get null.
            if (!(agent.Movement is IPathfindingMovement))
                return null;

            PathSolver solver;
            PenaltyEnvironment env = null;
            if (!agent.PenaltyEnvironment.Equals("none"))
            {
                // An environment name that was never added throws KeyNotFoundException here.
                env = _penaltyEnvs[agent.PenaltyEnvironment];
            }
            solver = new PathSolver(start, end, agent.Orientation, space, steps, (IPathfindingMovement)agent.Movement, env, onReady);
            // The solver runs in the background through the async manager, so the returned path
            // fills in later; onReady, if given, is passed to the solver.
            AsyncUpdateManager.Instance.Add(solver);
            return solver.Path;
        }

        /// <summary>
        /// Cancel a path trace in progress (for lag control purposes).
        /// </summary>
        /// <param name="path">Path to cancel.</param>
        public void CancelPath(Path path)
        {
            // Removing the solver stops further work on the path; the path object itself stays
            // with its holder.
            AsyncUpdateManager.Instance.Remove(path.Solver);
        }
    }
}
