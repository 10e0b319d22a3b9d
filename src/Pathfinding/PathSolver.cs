/*
 * Finds a path across the terrain with an A* search that runs in small slices through the async
 * update interface. Each AsyncUpdate call expands up to five cheapest open nodes, taking
 * neighbours in eight directions along the start orientation's axes, a fixed spacing apart. The
 * search stops when the cheapest open node is within one spacing of the goal, the open list
 * empties or the expansion budget runs out. It then fills the Path object, and OnUpdateEnd passes
 * that path to the callback given at construction.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Axiom.Math;
using GameFramework.AsyncUpdate;
using GameFramework.Movement;

namespace GameFramework.Pathfinding
{
    class PathSolver:IAsyncUpdate
    {
        private Vector3 _start;
        private Vector3 _end;
        private Quaternion _orientation;
        private int _space;
        private int _steps;
        private PenaltyEnvironment _penalty;
        private IPathfindingMovement _movement;
        private Path _path;
        private OnPathReadyDelegate OnPathReady;
        private ArrayList _open;
        private ArrayList _closed;
        private NodeGraph _graph;

        /// <summary>
        /// Budget drained by five on every AsyncUpdate call, so the search ends after at most 20
        /// calls even if unsolved.
        /// </summary>
        private int _totalExpansions = 100;
        private const int _expansionsPerUpdate = 5;

        public PathSolver(Vector3 start,Vector3 end,Quaternion orientation,int space,int steps,
                IPathfindingMovement movement, PenaltyEnvironment penalty, OnPathReadyDelegate onReady)
        {
            _start = start;
            _end = end;
            _orientation = orientation;
            _space = space;
            _steps = steps;
            _penalty = penalty;
            _movement = movement;

            _path = new Path(this);
            OnPathReady = onReady;

            _open = new ArrayList();
            _closed = new ArrayList();
            _graph = new NodeGraph(new Vector3(0, 0, 0), Global.Terrain.TerrainExtents,5,5);
            
            Node start_node = new Node(_start,_orientation,_space/4,null,0,
                DiagonalHeuristic(_start,_end,_space));
            _open.Add(start_node);
            _graph.AddNode(start_node);

            _fnComparer = new FnComparer();
        }

        public bool Finished
        {
            get{return _path.IsReady;}
        }

        public Path Path
        {
            get{return _path;}
        }

        public bool AsyncUpdate(float timeSinceLast)
        {

            _totalExpansions -= _expansionsPerUpdate;

            // Checked before expanding, so a start already within range of the goal finishes
            // without any expansion.
            bool solved = (_open.Count > 0) && Goal(((Node)_open[0]).Position,_end,_space);

            for (int expansions = 0; expansions < _expansionsPerUpdate && _open.Count > 0 && !solved;expansions += 1)
            {
                Node n = (Node)_open[0];
                _open.RemoveAt(0);
                n.Open = false;
                _closed.Add(n);

                for (int ox = -1; ox <= 1; ox += 1)
                {
                    for (int oz = -1; oz <= 1; oz += 1)
                    {
                        if (!(ox == 0 && oz == 0))
                        {
                            Vector3 position = n.Position;
                            
                            Vector3 ax,ay,az;
                            n.Orientation.ToAxes(out ax,out ay,out az);
                            // Neighbours lie in the node's local x/z plane, one spacing away;
                            // diagonals use the unnormalised sum of two axes.
                            Vector3 offset = (((float)ox * ax) + ((float)oz * az))*_space;

                            // Traversable may move position by reference; the adjusted point
                            // becomes the neighbour's position.
                            if (_movement.Traversable(ref position,offset,_steps))
                            {
                                // 10 for straight steps and 14 for diagonals, the same integer
                                // costs the heuristic uses, plus any environment penalty at the
                                // new point.
                                int stepCost = (ox == 0 || oz == 0) ? 10 : 14;
                                int penalty;
                                if (_penalty != null)
                                    penalty = _penalty.GetPenalty(position);
                                else
                                    penalty = 0;

                                AddNode(position,n.Orientation,n,_graph,_space,_open,_closed,n.Gn + stepCost + penalty,
                                    DiagonalHeuristic(position,_end,_space));
                            }
                        }
                    }
                }

                // Sorting after each expansion keeps the lowest-Fn node at index 0, which the goal
                // test and the next expansion read.
                _open.Sort(_fnComparer);
                solved = (_open.Count > 0) && Goal(((Node)_open[0]).Position,_end,_space);
            }

            // When budget runs out the path still leads to the best open node but is flagged as
            // unsolved; with no open nodes it holds only the start point.
            if (_totalExpansions <= 0 || _open.Count == 0 || solved)
            {
                ArrayList pathTokens = new ArrayList();
                if (_open.Count > 0)
                {
                    // Parent links run from goal back to start, so the list is reversed to read
                    // start-first.
                    for (Node n = (Node)_open[0];n != null;n = n.Parent)
                    {
                        pathTokens.Add(n.Position);
                    }
                    pathTokens.Reverse();

                    _path.SetPath(pathTokens,solved,true);
                }
                else
                {
                    pathTokens.Add(_start);
                    _path.SetPath(pathTokens,false,false);
                }
                
                // Returning true tells the async updater this solver is done.
                return true;
            }

            return false;
        }

        private void AddNode(Vector3 position,Quaternion orientation,Node parent,NodeGraph graph,int space,ArrayList open,ArrayList closed,int gn,int hn)
        {
            Node learned = new Node(position,orientation,space/4,parent,gn,hn);
            // The graph returns the node already at this location, or null if the location is new.
            Node best = graph.AddNode(learned);
            if (best == null)
            {
                open.Add(learned);
            }
            else if (best != parent)
            {
                // A cheaper route re-parents the existing node; if it was closed it is reopened so
                // its neighbours get re-costed.
                if (gn < best.Gn)
                {
                    best.Parent = parent;
                    best.Gn = gn;
                    if (!best.Open)
                    {
                        closed.Remove(best);
                        best.Open = true;
                        open.Add(best);
                    }
                }
            }
        }

        /// <summary>
        /// Octile distance in grid cells: each diagonal step covers one cell on both axes at cost
        /// 14, and the remainder uses straight steps at cost 10. For example, cell offsets of 3 in
        /// x and 5 in z give 14*3 + 10*(8 - 6) = 62.
        /// </summary>
        private int DiagonalHeuristic(Vector3 start,Vector3 goal,int space)
        {
            Int3 istart = new Int3(start / space);
            Int3 igoal = new Int3(goal / space);

            int min = Math.Min(Math.Abs(istart[0] - igoal[0]),Math.Abs(istart[2] - igoal[2]));

            return 14 * min + 10 * (Math.Abs(istart[0] - igoal[0]) + Math.Abs(istart[2] - igoal[2]) - 2 * min);
        }

        private bool Goal(Vector3 test,Vector3 goal,int tolerance)
        {
            // Squared lengths avoid a square root; the goal counts as reached within one spacing.
            return (goal-test).LengthSquared < tolerance*tolerance;
        }

        public void OnUpdateEnd()
        {
            if (OnPathReady != null)
                OnPathReady(_path);
        }

        private class FnComparer:IComparer
        {
            public int Compare(object x, object y)
            {
                int result;
                // Ties on total cost go to the node with the smaller heuristic, which favours
                // nodes nearer the goal.
                result = ((Node)x).Fn.CompareTo(((Node)y).Fn);
                if (result == 0)
                {
                    result = ((Node)x).Hn.CompareTo(((Node)y).Hn);
                }

                return result;
            }
        }

        private FnComparer _fnComparer;
    }
}
