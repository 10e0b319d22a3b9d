/*
 * Represents one node of an A*-style path search, placed in an octree by its bounding sphere. Fn
 * is kept equal to Gn plus Hn: the constructor sets it and both setters recompute it, so a node's
 * cost can be lowered in place.
 */
using Axiom.Math;

namespace GameFramework.Pathfinding
{
    class Node : IOctreeObject
    {
        Vector3 _position;
        Quaternion _orientation;
        Sphere _bounds;

        bool _open = true;
        
        int _fn;
        int _gn;
        int _hn;

        /// <summary>
        /// Settable so a cheaper route can re-point it; following parents back from a node traces
        /// the route.
        /// </summary>
        Node _parent;

        public Node(Vector3 position, Quaternion orientation, float radius, Node parent, int gn, int hn)
        {
            _position = position;
            _orientation = orientation;
            _bounds = new Sphere(_position, radius);
            _parent = parent;

            _gn = gn;
            _hn = hn;
            
            // For example, gn 40 and hn 60 give Fn 100, and setting Gn to 30 later gives 90.
            _fn = gn + hn;
        }

        public bool Intersects(AxisAlignedBox octant)
        {
            return _bounds.Intersects(octant);
        }

        public bool Collides(IOctreeObject obj)
        {
            // The other object is cast to Node, so testing against any other IOctreeObject type
            // throws InvalidCastException.
            return _bounds.Intersects(((Node)obj).Bounds);
        }

        #region Properties

        public bool Open
        {
            get
            {
                return _open;

            }

            set
            {
                _open = value;
            }
        }

        public Vector3 Position
        {
            get
            {
                return _position;
            }
        }

        public Quaternion Orientation
        {
            get
            {
                return _orientation;
            }
        }

        public Sphere Bounds
        {
            get
            {
                return _bounds;
            }
        }

        public int Gn
        {
            get
            {
                return _gn;
            }

            set
            {
                _gn = value;
                _fn = _gn + _hn;
            }
        }

        public int Hn
        {
            get
            {
                return _hn;
            }

            set
            {
                _hn = value;
                _fn = _gn + _hn;
            }
        }

        public int Fn
        {
            get
            {
                return _fn;
            }
        }

        public Node Parent
        {
            get
            {
                return _parent;
            }

            set
            {
                _parent = value;
            }
        }

        #endregion
    }
}
