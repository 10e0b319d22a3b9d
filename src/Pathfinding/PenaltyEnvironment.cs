/*
 * A named octree of Penalty regions that reports the penalty at a point, with a mutex serializing
 * Clear, AddPenalty and GetPenalty. Child octants share the name, but each has its own mutex,
 * which GetPenalty takes as it recurses.
 */
using System.Threading;

using Axiom.Math;

namespace GameFramework.Pathfinding
{
    internal class PenaltyEnvironment : BaseOctree
    {
        private string _name;
        private Mutex _mutex = new Mutex();

        public PenaltyEnvironment(string name, Vector3 minExtent, Vector3 maxExtent, int threshold, int subdivisions) : base(minExtent, maxExtent, threshold, subdivisions)
        {
            _name = name;
        }

        public string Name { get { return _name; } }

        protected override BaseOctree CreateOctant(Vector3 minExtent, Vector3 maxExtent, int threshold, int subdivisions)
        {
            return new PenaltyEnvironment(_name, minExtent, maxExtent, threshold, subdivisions);
        }

        public void Clear()
        {
            _mutex.WaitOne();
            // Drops the whole subtree, leaving an empty leaf with the same extents.
            _subspace = null;
            _objects.Clear();
            _mutex.ReleaseMutex();
        }

        public void AddPenalty(Penalty penalty)
        {
            _mutex.WaitOne();
            // Add's result is discarded, so a penalty that collides with a stored one is left out
            // without notice.
            Add(penalty);
            _mutex.ReleaseMutex();
        }

        public int GetPenalty(Vector3 position)
        {
            _mutex.WaitOne();
            int ret = 0;

            if (_extents.Intersects(position))
            {
                if (_subspace != null)
                {
                    foreach (PenaltyEnvironment env in _subspace)
                    {
                        // The first octant with a nonzero total wins; a point on a shared face is
                        // summed in one octant only.
                        ret = env.GetPenalty(position);
                        if (ret != 0)
                            break;
                    }
                }
                else
                {
                    foreach (Penalty p in _objects)
                    {
                        if (p.Extents.Intersects(position))
                            ret += p.Value;
                    }
                }
            }

            _mutex.ReleaseMutex();
            return ret;
        }
    }
}
