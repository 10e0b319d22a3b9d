/*
 * An octree that keeps spatial objects apart. Add stores an object only when no stored object
 * collides with it, and otherwise returns that collider. Objects live in leaves, and an object
 * that spans several leaves is stored in each one. A leaf holding more than the threshold splits
 * into eight equal octants, made through the subclass's CreateOctant with one fewer subdivision
 * level, and passes its objects down. IOctreeObject supplies the box test that routes objects and
 * the collision test that rejects them.
 */
using System.Collections;

using Axiom.Math;

namespace GameFramework.Pathfinding
{
    internal interface IOctreeObject
    {
        bool Intersects(AxisAlignedBox extents);
        bool Collides(IOctreeObject obj);
        Vector3 Position { get; }
    }

    internal abstract class BaseOctree
    {
        protected AxisAlignedBox _extents;
        protected int _threshold;
        protected int _subdivisions;

        protected abstract BaseOctree CreateOctant(Vector3 minExtent, Vector3 maxExtent, int threshold, int subdivisions);

        protected ArrayList _objects = new ArrayList();
        /// <summary>
        /// Null while this octant is a leaf; once set, _objects stays empty here.
        /// </summary>
        protected BaseOctree[,,] _subspace;

        protected BaseOctree(Vector3 minExtent, Vector3 maxExtent, int threshold, int subdivisions)
        {
            _extents = new AxisAlignedBox(minExtent, maxExtent);
            _threshold = threshold;
            _subdivisions = subdivisions;
        }

        protected IOctreeObject Add(IOctreeObject obj)
        {
            // Every octant is searched for a collider before obj is stored in any of them.
            IOctreeObject collider = FindCollider(obj);
            // An object that meets no leaf is never stored, yet Add still returns null for it.
            if (collider == null)
                Store(obj);

            return collider;
        }

        /// <summary>
        /// Stores obj in each leaf whose extents it meets, splitting a leaf that grows too full.
        /// </summary>
        private void Store(IOctreeObject obj)
        {
            if (!obj.Intersects(_extents))
                return;

            if (_subspace != null)
            {
                foreach (BaseOctree octant in _subspace)
                {
                    octant.Store(obj);
                }
            }
            else
            {
                _objects.Add(obj);
                ApplySubdivision();
            }
        }


        /// <summary>
        /// The first stored object in these extents that obj collides with, or null.
        /// </summary>
        private IOctreeObject FindCollider(IOctreeObject obj)
        {
            if (!obj.Intersects(_extents))
                return null;

            if (_subspace != null)
            {
                foreach (BaseOctree octant in _subspace)
                {
                    IOctreeObject collider = octant.FindCollider(obj);
                    // Octants are searched in array order, and the first collider found is
                    // returned.
                    if (collider != null)
                        return collider;
                }
            }
            else
            {
                foreach (IOctreeObject other in _objects)
                {
                    if (obj.Collides(other))
                        return other;
                }
            }

            return null;
        }

        private void ApplySubdivision()
        {
            // Splits only when depth remains and the count passes the threshold: with a threshold
            // of 4, the fifth object triggers it.
            if (_subdivisions > 0 && _objects.Count > _threshold)
            {
                Vector3 halfextents = (_extents.Maximum - _extents.Minimum) / 2;

                _subspace = new BaseOctree[2, 2, 2];
                for (int x = 0; x < 2; x++)
                {
                    for (int y = 0; y < 2; y++)
                    {
                        for (int z = 0; z < 2; z++)
                        {
                            // Example: for a box from (0,0,0) to (8,8,8), halfextents is 4, so
                            // octant (1,0,1) spans (4,0,4) to (8,4,8).
                            Vector3 minExtent = _extents.Minimum + halfextents * new Vector3(x, y, z);
                            Vector3 maxExtent = minExtent + halfextents;

                            _subspace[x, y, z] = CreateOctant(minExtent, maxExtent, _threshold, _subdivisions - 1);
                        }
                    }
                }

                foreach (IOctreeObject obj in _objects)
                {
                    // Add now routes each object into the new octants, and a child may split in
                    // turn with one fewer level, until _subdivisions reaches 0.
                    Add(obj);
                }

                // Cleared only after the loop, because changing an ArrayList while enumerating it
                // throws.
                _objects.Clear();
            }
        }
    }
}
