/*
 * Builds a Bullet collision shape from an Axiom submesh's triangles, with a bounding-volume
 * hierarchy over them for collision queries.
 */
using Axiom.Math;

using XnaDevRu.Bullet;

namespace GameFramework.Physics.CollisionShapes
{
    class TriangleMeshShape : CollisionShape
    {
        public TriangleMeshShape(Axiom.Core.SubMesh mesh) : base()
        {
            StridingMeshInterface smi = new StridingMeshInterface();
            smi.Mesh = mesh;
            shape = new BvhTriangleMeshShape(smi);
        }
    }
}
