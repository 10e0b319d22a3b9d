/*
 * Provides a spinning collectible that gives a player health or a weapon on first touch.
 * Initialize gives it a physics movement with friction and downward gravity. Parse reads Type,
 * which builds a two-sided textured quad mesh whose material depends on the kind, and reads
 * ScaleFactor. Each PreUpdate turns it about the vertical axis. Collided applies the effect for a
 * PlayerAgent, then deletes the object and sets taken, so later collisions do nothing.
 */
using System;
using Axiom.Math;
using Axiom.Graphics;
using Axiom.Core;
using Axiom.Collections;

using GameFramework.Script;
using GameFramework.Movement;
using GameFramework.Objects.Weapons;
using GameFramework.Objects.Agents;

namespace GameFramework.Objects
{
    class PickUpObj : Prop
    {
        /// <summary>
        /// Grows by the elapsed time on every update and is never wrapped; it is used directly as
        /// the rotation angle.
        /// </summary>
        float _angle;
        
        public enum PickUpObjType
        {
            HP,
            Flamethrower,
            TerrainGrenadeWeapon
        }

        /// <summary>
        /// Only stores the kind; the mesh and material are built by SetType.
        /// </summary>
        public PickUpObjType Type
        {
            set { type = value; }
        }

        private string meshname;
        private Mesh mesh;
        private SubMesh submesh;
        private HardwareVertexBuffer vbuffer;
        private HardwareIndexBuffer ibuffer;

        private bool taken;

        private PickUpObjType type;

        /// <summary>
        /// With a mesh, the mesh bounds are offset by Position, and scale is not applied. With the
        /// bounds SetType assigns, this gives Position to Position + (400,400,400). Without a mesh,
        /// the box sits at the world origin.
        /// </summary>
        public override AxisAlignedBox BoundingBox
        {
            get
            {
                if (mesh != null)
                    return new AxisAlignedBox(Position + mesh.BoundingBox.Minimum, Position + mesh.BoundingBox.Maximum);
                else
                    return new AxisAlignedBox(Vector3.Zero, new Vector3(400, 400, 400));
            }
        }


        protected override void Initialize()
        {
            PhysicsMovement movement = new PhysicsMovement("physics", this);
            movement.Friction = 2500;
            movement.Gravity = new Vector3(0, -1000, 0);
            AddMovement(movement);
            SetMovement("physics");
            base.Initialize();
        }

        /// <summary>
        /// Each call creates a new manual mesh under a fresh unique name and makes it the model.
        /// </summary>
        public void SetType(PickUpObjType ptype)
        {
            type = ptype;
            meshname = Global.GetUniqueName();
            mesh = MeshManager.Instance.CreateManual(meshname);
            submesh = mesh.CreateSubMesh();
            submesh.useSharedVertices = false;
            submesh.vertexData = new VertexData();
            submesh.vertexData.vertexStart = 0;
            submesh.indexData.indexStart = 0;

            // Create declaration (memory format) of vertex data
            VertexDeclaration decl = submesh.vertexData.vertexDeclaration;
            // Float3 takes 12 bytes and Float2 takes 8, so each vertex is 20 bytes, which matches
            // the five floats per vertex written below.
            int offset = 0; // offset in the buffer that the elements will get stored into

            // Basic vertex info
            decl.AddElement(0, offset, VertexElementType.Float3, VertexElementSemantic.Position);
            offset += VertexElement.GetTypeSize(VertexElementType.Float3);
            decl.AddElement(0, offset, VertexElementType.Float2, VertexElementSemantic.TexCoords);
            offset += VertexElement.GetTypeSize(VertexElementType.Float2);

            // Allocate space for 4 vertices
            submesh.vertexData.vertexCount = 4;

            // Create the hardware vertex buffer, we're gonna pour data into it shortly
            vbuffer = HardwareBufferManager.Instance.CreateVertexBuffer(
                decl.GetVertexSize(0),	// size of one whole vertex
                4,						// number of vertices
                BufferUsage.StaticWriteOnly);

            // With 150 by 150, half is 75, so the quad spans x from -75 to 75 and y from 0 to 150,
            // standing on the object's origin.
            Vector2 dim = new Vector2(150, 150);
            Vector2 half = new Vector2(dim.x / 2, dim.y / 2);
            Vector2 tx = new Vector2(1, 1);
            
            
            // lock the vertex buffer so we can pour data into it
            IntPtr pBuffer = vbuffer.Lock(BufferLocking.Discard);
            unsafe
            {
                int i = 0;
                // The vertices run top-left (uv 0,0), bottom-left (0,1), bottom-right (1,1) and
                // top-right (1,0), each as x, y, z, u, v.
                float* pVertex = (float*)pBuffer.ToPointer();
                // Position, texture coords
                pVertex[i++] = -half.x; pVertex[i++] = 2*half.y; pVertex[i++] = 0.0f; pVertex[i++] = 0.0f; pVertex[i++] = 0.0f;
                pVertex[i++] = -half.x; pVertex[i++] = 0;        pVertex[i++] = 0.0f; pVertex[i++] = 0.0f; pVertex[i++] = tx.y;
                pVertex[i++] =  half.x; pVertex[i++] = 0;        pVertex[i++] = 0.0f; pVertex[i++] = tx.x; pVertex[i++] = tx.y;
                pVertex[i++] =  half.x; pVertex[i++] = 2 * half.y;       pVertex[i++] = 0.0f; pVertex[i++] = tx.x; pVertex[i++] = 0.0f;
            }
            vbuffer.Unlock();

            // set the vertex data for the submesh via the binding
            submesh.vertexData.vertexBufferBinding.SetBinding(0, vbuffer);


            // allocate index buffer for 12 indexes (4 triangles)
            ibuffer = HardwareBufferManager.Instance.CreateIndexBuffer(
                IndexType.Size16, // 16bit
                4 * 3,
                BufferUsage.StaticWriteOnly);

            // lock the buffer
            pBuffer = ibuffer.Lock(BufferLocking.Discard);
            unsafe
            {
                // The back triangles reuse the same vertices in reverse winding, so the quad is
                // drawn from both sides when back faces are culled.
                short* pIndex = (short*)pBuffer.ToPointer();
                // front
                pIndex[0] = 0; pIndex[1] = 1; pIndex[2] = 2;
                pIndex[3] = 2; pIndex[4] = 3; pIndex[5] = 0;
                // back
                pIndex[6] = 2; pIndex[7] = 1; pIndex[8] = 0;
                pIndex[9] = 0; pIndex[10] = 3; pIndex[11] = 2;
            }
            // Unlock
            ibuffer.Unlock();

            // set the submesh parameters
            submesh.indexData.indexCount = 12;
            submesh.indexData.indexBuffer = ibuffer;

            mesh.Load();

            // The bounds are a fixed 400 cube rather than the quad's extent. The sphere radius is
            // half its diagonal: 400·√3/2 ≈ 346.4.
            Vector3 v = new Vector3(400,400,400);
            mesh.BoundingBox = new AxisAlignedBox(Vector3.Zero, v);
            mesh.BoundingSphereRadius = v.Length / 2;

            if (type == PickUpObjType.Flamethrower)
                submesh.MaterialName = "Weapons/FlamethrowerCollect";
            else if (type == PickUpObjType.TerrainGrenadeWeapon)
                submesh.MaterialName = "Weapons/TerrainCollect";
            else if (type == PickUpObjType.HP)
                submesh.MaterialName = "Weapons/HealthCollect";

            this.SetModel(meshname);
        }

        /// <summary>
        /// Only a PlayerAgent can collect it, and taken blocks a second pickup before deletion
        /// takes effect.
        /// </summary>
        public override void Collided(StdObject obj, float timeSinceLast)
        {
            // pick up logic
            if (obj is PlayerAgent && !taken)
            {
                PlayerAgent player = (PlayerAgent)obj;

                if (type == PickUpObjType.HP)
                {
                    // Health is capped at 100; for example, 80 becomes 130 and is then clamped to
                    // 100.
                    player.HP += 50;
                    if (player.HP > 100)
                        player.HP = 100;
                }
                else if (type == PickUpObjType.Flamethrower)
                {
                    player.AddWeapon(new FlameThrower(Global.GetUniqueName(), player));
                }
                else if (type == PickUpObjType.TerrainGrenadeWeapon)
                {
                    player.AddWeapon(new TerrainGrenadeWeapon(Global.GetUniqueName(), player));
                }

                base.Collided(obj, timeSinceLast);

                Delete();
                taken = true;
            }
            
        }

        public override void PreUpdate(float timeSinceLast)
        {
            _angle += timeSinceLast;

            // The orientation is rebuilt from the total angle each update rather than turned by a
            // step.
            Orientation = Quaternion.FromAngleAxis(_angle, Vector3.UnitY);

            base.PreUpdate(timeSinceLast);
        }

        /// <summary>
        /// Transforms a script tag into its relevant meanings.
        /// </summary>
        /// <param name="tokens"></param>
        public override void Parse(ScriptToken tokens)
        {
            foreach (ScriptToken pair in tokens.Children)
            {
                if (!pair.Processed)
                {
                    if (pair.Name == "Type")
                    {
                        pair.Processed = true;
                        // Enum.Parse is case-sensitive by default, so the text must match HP,
                        // Flamethrower or TerrainGrenadeWeapon exactly; other text throws.
                        PickUpObjType pt = (PickUpObjType)Enum.Parse(typeof(PickUpObjType), pair.Text);
                        SetType(pt);
                    }
                    else if (pair.Name == "ScaleFactor")
                    {
                        // Marking ScaleFactor processed here stops Prop's parse from applying it
                        // again. A MeshName token is still applied afterwards by Prop and would
                        // replace the quad model.
                        pair.Processed = true;
                        float s = float.Parse(pair.Text);
                        this.Scale = new Vector3(s, s, s);
                    }
                }
            }
            base.Parse(tokens);
        }
    }
}
