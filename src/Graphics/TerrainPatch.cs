/*
 * Builds one square terrain patch as a single vertex grid shared by several meshes, one per detail
 * level, and switches which of them its scene node shows. The constructor fills a (LOD+1)-square
 * vertex buffer from the height map and writes every level's triangles into one 16-bit index
 * buffer. It then makes one manual mesh and entity per level; all bind the same vertex buffer and
 * differ only in index range. SetRLOD, SetDoubleRLOD and Disable pick among these entities by
 * index, and RefreshVertexHeights rewrites heights and normals in place.
 */
using System;
using System.Collections.Generic;
using Axiom.Core;
using Axiom.Math;
using Axiom.Input;
using Axiom.Graphics;

namespace GameFramework.Graphics
{
    class TerrainPatch
    {
        /// <summary>
        /// Finest level first: entry k draws LOD / 2^k quads per side, down to a single quad.
        /// </summary>
        List<Entity> LODEntity = new List<Entity>();

        HardwareVertexBuffer buffer;
        int Size;
        float Scale;
        int LOD;

        Vector3 Max;

        static int TerrainPatchInd = 0;

        private SceneNode Node;
        private SceneManager Mgr;

        private string Meshname;


        public Vector3 Basis;

        /// <summary>
        /// Set by Terrain every frame as an index into LODEntity, where 0 is the finest level.
        /// </summary>
        public int ProposedRLOD = 0;

        public bool Process;

        /// <summary>
        /// World-space bounding sphere that Terrain tests against the camera frustum.
        /// </summary>
        public Sphere CSphere;

        public TerrainPatch(SceneManager mgr, HeightMap map, SceneNode parentNode, Material mat, int lod, float scale, Vector3 basis, Vector3 max)
        {
            Mgr = mgr;
            Basis = basis;
            Max = max;
            Scale = scale;
            LOD = lod;
            // LOD quads per side need LOD+1 vertices per side.
            Size = lod+1;

            VertexDeclaration decl = new VertexDeclaration();
            int offset = 0;

            // Each vertex is 8 floats (32 bytes): position, texture coordinates, then normal.
            // SetupVertices and RefreshVertexHeights write in this order. This decl only supplies
            // the vertex size; each submesh below builds the same layout again.
            decl.AddElement(0, offset, VertexElementType.Float3,
                VertexElementSemantic.Position);
            offset += VertexElement.GetTypeSize(VertexElementType.Float3);

            decl.AddElement(0, offset, VertexElementType.Float2,
                VertexElementSemantic.TexCoords);
            offset += VertexElement.GetTypeSize(VertexElementType.Float2);

            decl.AddElement(0, offset, VertexElementType.Float3,
                VertexElementSemantic.Normal);
            
            offset += VertexElement.GetTypeSize(VertexElementType.Float3);
           

            // Every vertex number must fit in the 16-bit index buffer made below, so Size*Size
            // must stay within that range.
            buffer = HardwareBufferManager.Instance.CreateVertexBuffer(decl.GetVertexSize(0), Size * Size, BufferUsage.StaticWriteOnly);
            SetupVertices(map);

            //setup indexes
            int NumIndexes = 0;
            int Level = lod;

            //List to store the index start for each level
            List<int> Indexes = new List<int>();
            // Records where each level's indices start. With lod 8, levels 8, 4, 2 and 1 take 384,
            // 96, 24 and 6 indices, starting at 0, 384, 480 and 504, for 510 in all.
            while (Level > 0)
            {
                Indexes.Add(NumIndexes);

                NumIndexes += Level * Level * 6;
                Level /= 2;
            }

            HardwareIndexBuffer i_buffer = HardwareBufferManager.Instance.CreateIndexBuffer(IndexType.Size16, NumIndexes, BufferUsage.StaticWriteOnly);

            int targetLevel = 0;

            IntPtr ip = i_buffer.Lock(BufferLocking.Discard);
            unsafe
            {
                short* data = (short*)ip;
                short* start;
                int t_lod, step, x, y, xnext, ynext;

                //for each level
                for (t_lod = lod; t_lod > 0; t_lod /= 2)
                {
                    // step is how many grid vertices one quad spans at this level; with lod 4,
                    // level 2 has step 2.
                    step = lod / t_lod;
                    //for x and y
                    for (x = 0; x < t_lod; x++)
                    {
                        for (y = 0; y < t_lod; y++)
                        {
                            //calc this and next indices
                            int xth = (x * step);
                            int yth = (y * step);
                            xnext = (x + 1) * step;
                            ynext = (y + 1) * step;

                            // Quad (x, y) takes 6 slots in row-major order after its level's
                            // start. Vertex (col, row) is col + row*Size, matching the order
                            // SetupVertices writes. Example with lod 4 (Size 5), level 2, quad (1,
                            // 0): start is 96 + 6 = 102, the first triangle is 12, 4, 2 and the
                            // second is 4, 12, 14.
                            start = data + ((x + (y * t_lod)) * 6) + Indexes[targetLevel];
                            //first triangle
                            *(start + 2) = (short)((xth + (yth * this.Size)));

                            *(start + 1) = (short)((xnext + (yth * this.Size)));

                            *(start + 0) = (short)((xth + (ynext * this.Size)));

                            //second triangle
                            *(start + 5) = (short)((xnext + (ynext * this.Size)));

                            *(start + 4) = (short)((xth + (ynext * this.Size)));

                            *(start + 3) = (short)((xnext + (yth * this.Size)));
                        }
                    }
                    targetLevel++;
                }
            }
            i_buffer.Unlock();



            //Setup meshes and bounding spheres
            float miny, maxy;
            // Bounds use the whole map's lowest and highest height, not this patch's, so every
            // patch gets the same local box from (0, miny, 0) to (Scale, maxy, Scale).
            map.GetExtremes(out miny, out maxy);

            AxisAlignedBox aabb = new AxisAlignedBox(new Vector3( 0, miny, 0), new Vector3(Scale, maxy, Scale));
            // Half the box diagonal, so a sphere at the box centre encloses the whole box.
            float radius = (aabb.Maximum - aabb.Minimum).Length / 2;

            // The local box centre is offset by Basis, the node position set below, to put the
            // sphere in world space.
            CSphere = new Sphere((Basis + aabb.Center), radius);

            targetLevel = 0;
            
            //For every level, create one mesh
            for (int t_lod = lod; t_lod > 0; t_lod /= 2)
            {
                // The static patch counter plus the level gives each mesh and entity a distinct
                // name across all patches.
                Meshname = "terrain" + TerrainPatchInd.ToString() + "_" + t_lod.ToString() + ".mesh";
                Mesh mesh = MeshManager.Instance.CreateManual(Meshname);

                SubMesh submesh = mesh.CreateSubMesh();
                submesh.useSharedVertices = false;

                submesh.vertexData = new VertexData();
                submesh.vertexData.vertexStart = 0;
                submesh.vertexData.vertexCount = Size * Size;
                // Every level binds the same vertex buffer, so heights rewritten by
                // RefreshVertexHeights show in all levels at once.
                submesh.vertexData.vertexBufferBinding.SetBinding(0, buffer);
                decl = submesh.vertexData.vertexDeclaration;

                offset = 0;

                decl.AddElement(0, offset, VertexElementType.Float3,
                    VertexElementSemantic.Position);
                offset += VertexElement.GetTypeSize(VertexElementType.Float3);

                decl.AddElement(0, offset, VertexElementType.Float2,
                    VertexElementSemantic.TexCoords);
                offset += VertexElement.GetTypeSize(VertexElementType.Float2);

                decl.AddElement(0, offset, VertexElementType.Float3,
                    VertexElementSemantic.Normal);
                offset += VertexElement.GetTypeSize(VertexElementType.Float3);

                submesh.indexData.indexBuffer = i_buffer;
                // targetLevel advances with t_lod exactly as in the index loop, so this picks the
                // start recorded for the same level.
                submesh.indexData.indexStart = Indexes[targetLevel];
                submesh.indexData.indexCount = t_lod * t_lod * 6;

                submesh.MaterialName = mat.Name;

                mesh.Load();
                mesh.BoundingBox = aabb;
                mesh.BoundingSphereRadius = radius;

                Entity ent = mgr.CreateEntity("TerrainEnt" + TerrainPatchInd.ToString() + "_" + t_lod.ToString(), Meshname);
                ent.CastShadows = false;

                LODEntity.Add(ent);
                targetLevel++;
            }

            // The node sits at Basis, so vertex positions stay local, 0 to Scale on x and z.
            Node = parentNode.CreateChildSceneNode("TerrainPatchNode" + TerrainPatchInd.ToString());
            Node.Position = basis;

            TerrainPatchInd++;
        }

        public void SetRLOD(int i)
        {
            // Clearing first leaves exactly one level attached.
            Node.Objects.Clear();
            Node.AttachObject(LODEntity[i]);
        }

        public void SetDoubleRLOD(int i, int j)
        {
            Node.Objects.Clear();
            // Terrain passes the patch's own level and a finer neighbour's, so both meshes cover
            // the same area.
            Node.AttachObject(LODEntity[i]);
            Node.AttachObject(LODEntity[j]);
        }

        public void Disable()
        {
            Node.Objects.Clear();
        }

        public float GetRadius()
        {
            // Entry 0 is the finest level; every level's mesh is given the same bounds.
            return LODEntity[0].BoundingRadius;
        }

        

        public unsafe void SetupVertices(HeightMap map)
        {
            // Discard is enough because every float of every vertex is written below.
            IntPtr ip = buffer.Lock(BufferLocking.Discard);
            int c = 0;
            unsafe
            {
                float* data = (float*)ip;
                for (int iz = 0; iz < Size; iz++)
                    for (int ix = 0; ix < Size; ix++)
                    {
                        // x and z run from 0 to 1 across the patch and double as texture
                        // coordinates, so the texture spans each patch once.
                        float x = (float)ix / (float)LOD;
                        float z = (float)iz / (float)LOD;

                        Vector3 Loc = new Vector3(x*Scale, 0, z*Scale);

                        // Position as a fraction of the whole terrain. Example with 4 patches of
                        // Scale 100, patch basis x 100, LOD 8 and ix 4: (100 + 50) / 400 = 0.375.
                        Vector2 point = new Vector2((Basis.x + Loc.x) / Max.x, (Basis.z + Loc.z) / Max.z);

                        *(data + c++) = Loc.x;

                        float h;
                        Vector3 N;
                        // The returned height goes straight into y with no further scaling here.
                        map.GetHeightPercent(point.x, point.y, out h, out N);
                        *(data + c++) = h;

                        *(data + c++) = Loc.z;

                        *(data + c++) = x;
                        *(data + c++) = z;

                        *(data + c++) = N.x;
                        *(data + c++) = N.y;
                        *(data + c++) = N.z;
                    }
            }
            buffer.Unlock();
        }
        /// <summary>
        /// Resamples heights and normals in place, keeping x, z and texcoords; x and z are worked
        /// out again as SetupVertices places them, as the write-only buffer can't be read back.
        /// </summary>
        public unsafe void RefreshVertexHeights(HeightMap map)
        {

            // Normal locking keeps the current contents, since only 4 of each vertex's 8 floats
            // are rewritten.
            IntPtr ip = buffer.Lock(BufferLocking.Normal);
            int c = 0;
            Vector3 N;
            float h;
            unsafe
            {
                float* data = (float*)ip;
                for (int iz = 0; iz < Size; iz++)
                    for (int ix = 0; ix < Size; ix++)
                    {
                        Vector2 point = new Vector2((Basis.x + (float)ix / (float)LOD * Scale) / Max.x, (Basis.z + (float)iz / (float)LOD * Scale) / Max.z);
                        // Skips x.
                        c += 1;

                        map.GetHeightPercent(point.x, point.y, out h, out N);
                        *(data + c++) = h;
                        // Skips z and the two texture coordinates, keeping c at 8 floats per
                        // vertex.
                        c += 3;
                        *(data + c++) = N.x;
                        *(data + c++) = N.y;
                        *(data + c++) = N.z;
                    }
            }
            buffer.Unlock();

            // Bounds and CSphere are rebuilt from the map's new extremes and set on every level's
            // mesh, so culling matches the new heights.
            float miny, maxy;
            map.GetExtremes(out miny, out maxy);
            AxisAlignedBox aabb = new AxisAlignedBox(new Vector3(0, miny, 0), new Vector3(Scale, maxy, Scale));
            float radius = (aabb.Maximum - aabb.Minimum).Length / 2;

            CSphere = new Sphere((Basis + aabb.Center), radius);

            foreach (Entity Ent in LODEntity)
            {
                Ent.Mesh.BoundingBox = aabb;
                Ent.Mesh.BoundingSphereRadius = radius;
            }
        }
    }
}
