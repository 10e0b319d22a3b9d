// Stand-in for the Axiom 3-D engine: meshes. A mesh named by file is missing art: its blank
// placeholder file must be found through the resource folders, and it has no geometry and the
// bounds of a 100-unit cube resting on its origin.
using System.Collections.Generic;
using Axiom.Graphics;
using Axiom.Math;

namespace Axiom.Core
{
    /// <summary>A part of a mesh with its own vertices, indices and material.</summary>
    public class SubMesh
    {
        public bool useSharedVertices = true;
        public VertexData vertexData;
        public IndexData indexData = new IndexData();

        public string MaterialName { get; set; }
    }

    /// <summary>A mesh: sub-meshes and bounds.</summary>
    public class Mesh
    {
        private readonly string name;
        private readonly List<SubMesh> subMeshes = new List<SubMesh>();

        public Mesh(string name)
        {
            this.name = name;
            BoundingBox = new AxisAlignedBox();
        }

        public string Name { get { return name; } }
        public AxisAlignedBox BoundingBox { get; set; }
        public float BoundingSphereRadius { get; set; }
        public int SubMeshCount { get { return subMeshes.Count; } }

        public SubMesh CreateSubMesh()
        {
            SubMesh subMesh = new SubMesh();
            subMeshes.Add(subMesh);
            return subMesh;
        }

        public void Load()
        {
        }
    }

    /// <summary>Creates manual meshes and loads meshes by file name, once each.</summary>
    public class MeshManager
    {
        private static readonly MeshManager instance = new MeshManager();
        private readonly Dictionary<string, Mesh> meshes = new Dictionary<string, Mesh>();

        public static MeshManager Instance
        {
            get { return instance; }
        }

        public Mesh CreateManual(string name)
        {
            Mesh mesh = new Mesh(name);
            meshes[name] = mesh;
            return mesh;
        }

        /// <summary>
        /// The mesh of that name; one not yet made is loaded from its file, which must exist.
        /// </summary>
        public Mesh Load(string name)
        {
            Mesh mesh;
            if (!meshes.TryGetValue(name, out mesh))
            {
                ResourceManager.FindCommonResourceData(name).Dispose();
                mesh = new Mesh(name);
                mesh.CreateSubMesh();
                mesh.BoundingBox = new AxisAlignedBox(new Vector3(-50, 0, -50), new Vector3(50, 100, 50));
                mesh.BoundingSphereRadius = 100;
                meshes[name] = mesh;
            }
            return mesh;
        }
    }
}
