/*
 * Describes a box-shaped cost region stored in an octree, with an integer cost. The box spans
 * position minus extent to position plus extent, so extent (400,400,400) gives an 800-wide cube
 * centred on position.
 */
using Axiom.Math;

namespace GameFramework.Pathfinding
{
    class Penalty : IOctreeObject
    {
        AxisAlignedBox _extents;
        int _value;

        public Penalty(Vector3 position, Vector3 extent, int value)
        {
            _extents = new AxisAlignedBox(position - extent, position + extent);
            _value = value;
        }

        public bool Intersects(AxisAlignedBox octant)
        {
            return _extents.Intersects(octant);
        }

        public bool Collides(IOctreeObject obj)
        {
            // Penalties never report collisions with other octree objects.
            return false;
        }

        #region Properties

        public AxisAlignedBox Extents
        {
            get
            {
                return _extents;
            }   
        }

        public int Value
        {
            get
            {
                return _value;
            }
        }

        public Vector3 Position
        {
            get
            {
                return _extents.Center;
            }
        }

        #endregion
    }
}
