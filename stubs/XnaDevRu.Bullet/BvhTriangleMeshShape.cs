// Stand-in for the BulletX physics library (XnaDevRu.Bullet): a triangle mesh for static geometry.
using System.Collections.Generic;

using Jitter2.Collision.Shapes;
using Jitter2.LinearMath;
using Microsoft.Xna.Framework;

namespace XnaDevRu.Bullet
{
    /// <summary>
    /// Reads every subpart of the mesh once, when made, into a Jitter2 triangle mesh; a body gets
    /// one Jitter2 triangle shape per triangle.
    /// </summary>
    public class BvhTriangleMeshShape : CollisionShape
    {
        private TriangleMesh mesh;

        public BvhTriangleMeshShape(StridingMeshInterface meshInterface)
        {
            List<JVector> vertices = new List<JVector>();
            List<int> indices = new List<int>();
            Vector3 scaling = meshInterface.Scaling;
            for (int part = 0; part < meshInterface.SubPartsCount(); part++)
            {
                List<Vector3> verts;
                List<int> partIndices;
                int numfaces;
                meshInterface.GetLockedReadOnlyVertexIndexBase(out verts, out partIndices, out numfaces, part);
                int first = vertices.Count;
                foreach (Vector3 v in verts)
                {
                    vertices.Add(JitterMath.ToJitter(v * scaling));
                }
                for (int i = 0; i < numfaces * 3; i++)
                {
                    indices.Add(first + partIndices[i]);
                }
                meshInterface.UnLockReadOnlyVertexBase(part);
            }
            // Degenerate triangles are skipped rather than refused.
            mesh = new TriangleMesh(vertices.ToArray(), indices.ToArray(), true);
        }

        /// <summary>
        /// A triangle mesh is for static bodies only; like Bullet, it has no inertia.
        /// </summary>
        public override void CalculateLocalInertia(float mass, out Vector3 inertia)
        {
            inertia = Vector3.Zero;
        }

        internal override IEnumerable<RigidBodyShape> CreateJitterShapes()
        {
            return TriangleShape.CreateAllShapes(mesh);
        }
    }
}
