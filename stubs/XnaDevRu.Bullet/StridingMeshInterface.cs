// Stand-in for the BulletX physics library (XnaDevRu.Bullet): the view of a triangle mesh that a
// caller supplies.
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace XnaDevRu.Bullet
{
    /// <summary>
    /// Hands out a mesh's vertices and triangle indices, one subpart at a time, locked while read.
    /// </summary>
    public abstract class StridingMeshInterface
    {
        protected Vector3 _scaling = new Vector3(1, 1, 1);

        public abstract void GetLockedVertexIndexBase(out List<Vector3> verts, out List<int> indicies, out int numfaces, int subpart);

        public abstract void GetLockedReadOnlyVertexIndexBase(out List<Vector3> verts, out List<int> indicies, out int numfaces, int subpart);

        public abstract void UnLockVertexBase(int subpart);

        public abstract void UnLockReadOnlyVertexBase(int subpart);

        public abstract int SubPartsCount();

        public abstract void PreallocateVertices(int numverts);

        public abstract void PreallocateIndices(int numindices);

        /// <summary>
        /// Multiplies every vertex the mesh hands out.
        /// </summary>
        internal Vector3 Scaling
        {
            get { return _scaling; }
        }
    }
}
