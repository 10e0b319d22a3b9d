/*
 * Builds a flat, textured, two-sided quad in the XZ plane as a manual mesh and places it in the
 * scene at loc with the given material. All the work happens in the constructor, in one pass. It
 * declares a position-plus-texcoord vertex layout and writes four vertices through a raw pointer
 * into a locked hardware buffer. It then writes twelve 16-bit indices, loads the mesh and gives it
 * a very large bounding volume. Finally it creates an entity from the mesh and attaches it to a
 * new child of the root scene node. The mesh, both buffers, the entity and the node are kept in
 * fields.
 */
using System;
using Axiom.Core;
using Axiom.Graphics;
using Axiom.Math;
using Axiom.Graphics.Collections;
using Axiom.FileSystem;
namespace GameFramework.Graphics
{
    class Water
    {
        string MeshName;
        Mesh WaterMesh;
        SceneNode Node;
        Entity entity;

        HardwareVertexBuffer vbuffer;
        HardwareIndexBuffer ibuffer;

        public unsafe Water(Axiom.Graphics.Material mat, Vector2 size, Vector3 loc)
        {
            // A unique name is needed because the entity below is created by looking up the mesh
            // under this name.
            MeshName = Global.GetUniqueName();
            WaterMesh = MeshManager.Instance.CreateManual(MeshName);

            SubMesh s = WaterMesh.CreateSubMesh();
            // The submesh carries its own vertex data instead of using a set shared across the
            // mesh.
            s.useSharedVertices = false;
            s.vertexData = new VertexData();
            s.vertexData.vertexStart = 0;
            s.indexData.indexStart = 0;

            VertexDeclaration decl = s.vertexData.vertexDeclaration;
            int offset = 0;

            // Each vertex is five floats: position (x,y,z) then texture coordinates (u,v). Offset
            // moves past each element, so the texcoords start 12 bytes in.
            decl.AddElement(0, offset, VertexElementType.Float3, VertexElementSemantic.Position);
            offset += VertexElement.GetTypeSize(VertexElementType.Float3);
            decl.AddElement(0, offset, VertexElementType.Float2, VertexElementSemantic.TexCoords);
            offset += VertexElement.GetTypeSize(VertexElementType.Float2);

            s.vertexData.vertexCount = 4;
            // The vertex size comes from the declaration above: 20 bytes for the two elements,
            // with four vertices.
            vbuffer = HardwareBufferManager.Instance.CreateVertexBuffer(decl.GetVertexSize(0), 4, BufferUsage.StaticWriteOnly);

            // Half extents centre the quad on its origin, so size (100,40) puts the corners at x
            // ±50 and z ±20.
            Vector2 hsize = new Vector2(size.x/2, size.y/2);
            // The texture spans the quad once in each direction; larger values would tile it.
            Vector2 repeats = new Vector2(1,1);

            // The discard lock returns a writable pointer, and the buffer must be unlocked before
            // it is bound.
            IntPtr vertices = vbuffer.Lock(BufferLocking.Discard);

            int j = 0;
            float* pos = (float*)vertices.ToPointer();

            // Corners are written in the order (-x,-z), (-x,+z), (+x,+z), (+x,-z), with y fixed at
            // 0 and uv from 0 to repeats. That is 20 floats, matching vertexCount 4.
            pos[j++] = -hsize.x; pos[j++] = 0.0f;       pos[j++] = -hsize.y;
            pos[j++] = 0;       pos[j++] = 0;

            pos[j++] = -hsize.x; pos[j++] = 0.0f;       pos[j++] = hsize.y;
            pos[j++] = 0;       pos[j++] = repeats.y;

            pos[j++] = hsize.x;  pos[j++] = 0.0f;       pos[j++] =hsize.y;
            pos[j++] = repeats.x;           pos[j++] = repeats.y;

            pos[j++] = hsize.x;  pos[j++] = 0.0f;       pos[j++] = -hsize.y;
            pos[j++] = repeats.x;           pos[j++] = 0;

            vbuffer.Unlock();

            s.vertexData.vertexBufferBinding.SetBinding(0, vbuffer);

            // indexes
            ibuffer = HardwareBufferManager.Instance.CreateIndexBuffer(IndexType.Size16, 12, BufferUsage.StaticWriteOnly);
            vertices = ibuffer.Lock(BufferLocking.Discard);

            // get a pointer we can write with

            short* faces = (short*)vertices.ToPointer();

            // Triangles (0,1,2) and (2,3,0) cover the quad with one winding.
            faces[0] = 0;
            faces[1] = 1;
            faces[2] = 2;
            
            faces[3] = 2;
            faces[4] = 3;
            faces[5] = 0;
            
            // The same two triangles with reversed winding make the surface visible from both
            // above and below when back faces are culled.
            faces[6] = 2;
            faces[7] = 1;
            faces[8] = 0;
            
            faces[9] = 0;
            faces[10] = 3;
            faces[11] = 2;

            ibuffer.Unlock();

            // The index count must match the twelve values written above.
            s.indexData.indexCount = 12;
            s.indexData.indexBuffer = ibuffer;

            WaterMesh.Load();

            // A very large bound, centred on the plane, keeps it from being culled.
            Vector3 hugeSize = new Vector3(10000000f, 10000000f, 10000000f);
            WaterMesh.BoundingBox = new AxisAlignedBox(-hugeSize, hugeSize);
            WaterMesh.BoundingSphereRadius = hugeSize.Length / 2.0f;

            entity = Global.Mgr.CreateEntity(Global.GetUniqueName(), MeshName);
            entity.CastShadows = false;
            // The mesh's only submesh becomes SubEntities[0], which receives the material.
            entity.SubEntities[0].Material = mat;

            Node = Global.Mgr.RootSceneNode.CreateChildSceneNode(Global.GetUniqueName());
            // The quad is centred on the node's origin, so loc is the centre of the water.
            Node.Position = loc;
            Node.AttachObject(entity);
        }
    }
}
