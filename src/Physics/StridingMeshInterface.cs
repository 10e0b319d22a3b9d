/*
 * Presents one Axiom submesh to the Bullet physics port as a triangle mesh with a single part.
 * Both vertex accessors lock the submesh's first vertex buffer and its index buffer, copy the
 * positions into Xna vectors and the indices into a list, and leave both buffers locked. The
 * matching UnLock methods release them, so each accessor call must be followed by its unlock. Mesh
 * has to be set before any of these methods run.
 */
using System;
using System.Collections.Generic;

using Axiom.Core;
using Axiom.Graphics;
using Axiom.Math;

using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace GameFramework.Physics
{
    public class StridingMeshInterface : XnaDevRu.Bullet.StridingMeshInterface
    {
        private SubMesh _mesh;

        public StridingMeshInterface()
        {
            _scaling = new Microsoft.Xna.Framework.Vector3(1, 1, 1);
        }

        public override void GetLockedVertexIndexBase(out List<Vector3> verts, out List<int> indicies, out int numfaces, int subpart)
        {
            verts = new List<Vector3>();
            indicies = new List<int>();
            subpart = 0;
            HardwareVertexBuffer vb = _mesh.vertexData.vertexBufferBinding.GetBuffer(0);
            unsafe
            {
                IntPtr buf = vb.Lock(BufferLocking.Normal);

                HardwareIndexBuffer ind = _mesh.indexData.indexBuffer;
                IntPtr inds = ind.Lock(BufferLocking.Normal);

                // Counts faces as a plain triangle list, three indices per face, and drops any
                // remainder.
                numfaces = ind.IndexCount / 3;

                float* floats = (float*)buf.ToPointer();
                // 16-bit indices, as in the read-only path.
                short* ints = (short*)inds.ToPointer();


                for (int i = 0; i < ind.IndexCount; i++)
                    indicies.Add(ints[i]);

                // Reads the first three floats of each vertex, stepping by the vertex size of
                // buffer 0.
                int stride = _mesh.vertexData.vertexDeclaration.GetVertexSize(0) / sizeof(float);
                // E.g. a 32-byte vertex gives a stride of 8, so floats 0 to 2, then 8 to 10, and
                // so on are read as positions.
                for (int i = 0; i < vb.VertexCount * stride; i += stride)
                    verts.Add(new Vector3(floats[i], floats[i + 1], floats[i + 2]));


            }
        }

        /// <summary>
        /// Copies the same way as GetLockedVertexIndexBase, with the same locking, and leaves both
        /// buffers locked as well.
        /// </summary>
        public override void GetLockedReadOnlyVertexIndexBase(out List<Vector3> verts, out List<int> indicies, out int numfaces, int subpart)
        {
            verts = new List<Vector3>();
            indicies = new List<int>();
            subpart = 0;
            HardwareVertexBuffer vb = _mesh.vertexData.vertexBufferBinding.GetBuffer(0);
            unsafe
            {
                IntPtr buf = vb.Lock(BufferLocking.Normal);

                HardwareIndexBuffer ind = _mesh.indexData.indexBuffer;
                IntPtr inds = ind.Lock(BufferLocking.Normal);

                numfaces = ind.IndexCount / 3;

                float* floats = (float*)buf.ToPointer();
                short* ints = (short*)inds.ToPointer();


                for (int i = 0; i < ind.IndexCount; i++)
                    indicies.Add(ints[i]);

                int stride = _mesh.vertexData.vertexDeclaration.GetVertexSize(0) / sizeof(float);
                for (int i = 0; i < vb.VertexCount * stride; i += stride)
                    verts.Add(new Vector3(floats[i], floats[i + 1], floats[i + 2]));


            }
        }

        /// <summary>
        /// Releases the vertex and index buffers.
        /// </summary>
        public override void UnLockVertexBase(int subpart)
        {
            // Unlocks the same two buffers the accessors locked: buffer 0 of the binding, then the
            // index buffer.
            HardwareVertexBuffer vb = _mesh.vertexData.vertexBufferBinding.GetBuffer(0);
            vb.Unlock();
            _mesh.indexData.indexBuffer.Unlock();
        }

        /// <summary>
        /// Releases the same buffers as UnLockVertexBase.
        /// </summary>
        public override void UnLockReadOnlyVertexBase(int subpart)
        {
            HardwareVertexBuffer vb = _mesh.vertexData.vertexBufferBinding.GetBuffer(0);
            vb.Unlock();
            _mesh.indexData.indexBuffer.Unlock();
        }

        public override int SubPartsCount()
        {
            // One part only, matching the single buffer pair that the accessors read.
            return 1;
        }

        /// <summary>
        /// Nothing is preallocated, since each accessor builds new lists on every call.
        /// </summary>
        public override void PreallocateVertices(int numverts)
        {

        }

        public override void PreallocateIndices(int numindices)
        {

        }

        public SubMesh Mesh
        {
            get { return _mesh; }
            set { _mesh = value; }
        }
    }
}
