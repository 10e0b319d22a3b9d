/*
 * Builds and draws one cubic patch of voxel terrain, and answers collision queries against it. A
 * marching-cubes pass over a shared scalar grid turns each level into a triangle list. AddNormals
 * sums face normals into a dictionary that other lists can share, and SetupBuffers writes the
 * triangles into a manual mesh whose entity is attached to this patch's scene node on demand. For
 * each level, PrepareFromScalarGrid must run before SetupFromScalarGrid, and RefreshFromScalarGrid
 * only after both, because it subtracts the old triangles' normals before adding the new ones.
 * Collision tests walk the triangles of the highest-index level, which SetupBuffers has left
 * stored relative to each triangle's center.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Axiom.Core;
using Axiom.Math;
using Axiom.Graphics;

namespace GameFramework.Graphics
{
	class TerrainPatch3d
	{
		/// <summary>
		/// Size of the whole terrain, not of this patch: one patch spans Extents / NPatches on each
		/// axis, and the same value sets the marching-cubes grid spacing.
		/// </summary>
		Vector3 Extents;
		int NPatches;
	
		/// <summary>
		/// This patch's position in the grid of patches; it is multiplied by the cells per side to
		/// find which scalar-grid cells belong to it.
		/// </summary>
		Int3 Ind;
		/// <summary>
		/// Per-level arrays indexed by level and sized by the constructor's nlod; entries stay null
		/// until that level is prepared and set up.
		/// </summary>
		Entity [] LODEntity;
		SubMesh [] LODSubMesh;
		HardwareVertexBuffer [] LODVBuffer;
		/// <summary>
		/// Triangles per level. After SetupBuffers their Points are offsets from Center, and
		/// collision queries read only the last entry.
		/// </summary>
		List<Triangle> [] LODTris;
		Material Mat;
		SceneManager Mgr;
		SceneNode Node;
		/// <summary>
		/// How many times the terrain texture repeats across one patch; see the texture coordinates
		/// in SetupBuffers.
		/// </summary>
		int NRepeats;

		/// <summary>
		/// Fragment program parameters of the first pass of the first technique of the terrain
		/// material, filled in by SetupFromScalarGrid.
		/// </summary>
		public GpuProgramParameters FPP;

		/// <summary>
		/// World position of a corner of the patch box; the scene node sits here, so buffer
		/// positions are relative to it.
		/// </summary>
		public Vector3 Loc;
		public bool Process;
		public int ProposedRLOD;
		public Sphere BoundSphere;

		/// <summary>
		/// Name and handle of the mesh made by the latest PrepareFromScalarGrid call;
		/// SetupFromScalarGrid loads this mesh, so each level must be set up before the next is
		/// prepared.
		/// </summary>
		string Meshname;
		Mesh mesh;

		/// <summary>
		/// Works on the root scene manager's root node rather than Mgr, and checks by node name so
		/// a second call adds nothing.
		/// </summary>
		public void Attach()
		{
			if (!Root.Instance.SceneManager.RootSceneNode.Children.ContainsKey(Node.Name))
			{
				Root.Instance.SceneManager.RootSceneNode.AddChild(Node);
			}
		}
		/// <summary>
		/// Removing only when the name is present makes a call on an unattached node do nothing.
		/// </summary>
		public void Detach()
		{
			if (Root.Instance.SceneManager.RootSceneNode.Children.ContainsKey(Node.Name))
			{
				Root.Instance.SceneManager.RootSceneNode.RemoveChild(Node);
			}
		}
		/// <summary>
		/// Creates the scene node but does not attach it; Attach adds it to the scene. The level
		/// arrays stay empty until the Prepare and Setup steps run.
		/// </summary>
		public TerrainPatch3d(SceneManager mgr, Vector3 loc, Int3 ind, Material mat, int nlod, Vector3 extents, int npatches, int nrepeats)
		{
			Loc = loc;
			Ind = ind;
			Mat = mat;
							
			LODEntity = new Entity[nlod];
			LODSubMesh = new SubMesh[nlod];
			LODVBuffer = new HardwareVertexBuffer[nlod];
			LODTris = new List<Triangle>[nlod];

			Extents = extents;
			Mgr = mgr;
			NPatches = npatches;
			NRepeats = nrepeats;

			Node = Mgr.CreateSceneNode(Global.GetUniqueName());

			Node.Position = Loc;
	
			Vector3 thepatch = Extents / NPatches;

			// Sphere around the patch box: its center is half a patch from Loc and its radius is
			// half the box diagonal. With Extents (100,100,100) and NPatches 4 the patch is 25 on
			// a side, the center is Loc + (12.5,12.5,12.5) and the radius is about 21.65.
			BoundSphere = new Sphere(Loc + thepatch*.5f, thepatch.Length / 2);

		}

		/// <summary>
		/// Detaches the node and frees the vertex and index buffers of the last level only.
		/// </summary>
		~TerrainPatch3d()
		{
			if (Node.Parent != null)
			{
				Node.Parent.RemoveChild(Node);
			}
			
			int i = LODVBuffer.Length-1;
		
			if (LODVBuffer[i] != null)
			{
				LODVBuffer[i].Dispose();
				LODVBuffer[i] = null;
			}
			if (LODSubMesh[i] != null && LODSubMesh[i].indexData.indexBuffer != null)
			{
				LODSubMesh[i].indexData.indexBuffer.Dispose();
				LODSubMesh[i].indexData.indexBuffer = null;
			}
		}

		/// <summary>
		/// Intersects segment start-end with the plane through pos with the given normal. The hit
		/// is accepted only inside a rectangle on that plane: under extents.x from pos along
		/// primary, and under extents.y in the remaining in-plane direction.
		/// </summary>
		public bool GetWorldCollisionPointFromPlaneSeg(Vector3 start, Vector3 end, Vector3 pos, Vector3 normal, Vector3 primary, Vector2 extents, out Vector3 cpt)
		{
			cpt = new Vector3();

			Vector3 raydir = (end - start);

			if (System.Math.Abs(raydir.Dot(normal)) < 0.000000001)		//remember this will be fairly common- Not the same as no collision- should use a bigger threshold, larger than the threshold used below
			{
				return false;		//ray and triangle are parallel, really shouldn't be a collision
			}
				
			float treal = 0;
			float tbot = 0;

			// Parametric solve: t = -n·(start - pos) / n·(end - start), so t is 0 at start and 1
			// at end.
			for (int d = 0; d < 3; ++d)
			{
				treal -= normal[d] * (start[d] - pos[d]);
				tbot += normal[d] * raydir[d];
			}

			float t = treal / tbot;

			// Lets the hit lie up to 10 world units past either end: a segment of length 100 gives
			// a threshold of 0.1 and accepts t from -0.1 to 1.1. cpt uses the unclamped t, so it
			// can lie outside the segment.
			float threshold = 10/raydir.Length;

			if (t + threshold < 0 || t-threshold > 1)			//just outside segment, clipping works around this, but this is only 
			{
				return false;		//the intersection point isn't within the representative segment- but it might be true, coupled with the other triangle point not being true
			}
			else
			{
				cpt = start + raydir * t;

				Vector3 distvec = cpt - pos;
				float primdist = distvec.Dot(primary);
				if (System.Math.Abs(primdist) >= extents.x)				//check primary
				{
					return false;
				}
				else
				{
					// Takes away the primary component so the secondary check measures only the
					// rest of the offset; both checks treat primary as unit length.
					distvec -= primary * primdist;
				}

				if (distvec.Length >= extents.y)			//check secondary
				{
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Finds where the rectangle (pos, primary, secondary, half sizes extents) crosses triangle
		/// t. Each triangle edge is tested against the rectangle and each rectangle side against
		/// the triangle, and the crossing points are collected; the first two found become the
		/// segment, and any further points are ignored.
		/// </summary>
		public bool GetPlaneTriCollision(Vector3 pos, Vector3 normal, Vector3 primary, Vector3 secondary, Vector2 extents, Triangle t, out LineSeg ls)
		{
			ls = new LineSeg();
			List<Vector3> pts1 = new List<Vector3>();
			Vector3 tmp;
			Vector3 start, end;

			//check segments
			start = Loc + t.Center + t.Points[0];
			end = Loc + t.Center + t.Points[1];
			if (GetWorldCollisionPointFromPlaneSeg(start, end, pos, normal, primary, extents, out tmp))
			{
				pts1.Add(tmp);
			}

			start = Loc + t.Center + t.Points[0];
			end = Loc + t.Center + t.Points[2];
			if (GetWorldCollisionPointFromPlaneSeg(start, end, pos, normal, primary, extents, out tmp))
			{
				pts1.Add(tmp);
			}

			start = Loc + t.Center + t.Points[1];
			end = Loc + t.Center + t.Points[2];
			if (GetWorldCollisionPointFromPlaneSeg(start, end, pos, normal, primary, extents, out tmp))
			{
				pts1.Add(tmp);
			}

			Vector3 tmp2;

			//check rectangle sides

			//ur -> ul
			start = pos + primary * extents.x + secondary * extents.y;
			end = pos + primary * extents.x - secondary * extents.y;

			// Rectangle sides go through the triangle test without the facing check that
			// GetWorldCollisionPoint applies, so a crossing from either side of the triangle
			// counts.
			if (GetWorldCollisionPointFromTri(start, end, t, out tmp, out tmp2))
			{
				pts1.Add(tmp);
			}

			//ul -> bl
			start = pos + primary * extents.x - secondary * extents.y;
			end = pos - primary * extents.x - secondary * extents.y;

			if (GetWorldCollisionPointFromTri(start, end, t, out tmp, out tmp2))
			{
				pts1.Add(tmp);
			}

			//bl -> br
			start = pos - primary * extents.x - secondary * extents.y;
			end = pos - primary * extents.x + secondary * extents.y;
			
			if (GetWorldCollisionPointFromTri(start, end, t, out tmp, out tmp2))
			{
				pts1.Add(tmp);
			}

			//br -> ur
			start = pos - primary * extents.x + secondary * extents.y;
			end = pos + primary * extents.x + secondary * extents.y;
			
			if (GetWorldCollisionPointFromTri(start, end, t, out tmp, out tmp2))
			{
				pts1.Add(tmp);
			}
			
			// With fewer than two points no segment is formed, and ls keeps its default value.
			if ((pts1.Count) >= 2)
			{
				ls.Start = pts1[0];
				ls.End = pts1[1];
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Appends a segment for each triangle of the last level that the rectangle crosses. lss is
		/// not cleared, so results add to what the caller already holds.
		/// </summary>
		public void GetPlaneWorldCollision(Vector3 pos, Vector3 normal, Vector3 primary, Vector3 secondary, Vector2 extents, List<LineSeg> lss)		//wow, crappy method...
		{
			foreach (Triangle t in LODTris[LODTris.Length-1])
			{
				LineSeg ls;
				if (GetPlaneTriCollision(pos,normal,primary,secondary,extents,t, out ls))
				{
					lss.Add(ls);
				}
			}
			

		}

		/// <summary>
		/// Intersects segment start-end with the plane of triangle t, then checks that the hit lies
		/// inside the triangle by summing the angles it subtends at the hit point. normal is always
		/// t.Normal, even on a miss.
		/// </summary>
		public bool GetWorldCollisionPointFromTri(Vector3 start, Vector3 end, Triangle t, out Vector3 cpt, out Vector3 normal)		//applies at North, ....
		{
			cpt = new Vector3();
			normal = t.Normal;

			// The plane point is the triangle's center in world space, which relies on Points
			// being stored relative to Center, as SetupBuffers leaves them.
			Vector3 trans = Loc + t.Center;

			Vector3 raydir = (end - start);

			if (System.Math.Abs(raydir.Dot(t.Normal)) < 0.000000001)		//remember this will be fairly common- Not the same as no collision- should use a bigger threshold, larger than the threshold used below
			{
				return false;		//ray and triangle are parallel, really shouldn't be a collision
			}
				
			float treal = 0;
			float tbot = 0;

			for (int d = 0; d < 3; ++d)
			{
				treal -= t.Normal[d] * (start[d] - trans[d]);
				tbot += t.Normal[d] * raydir[d];
			}

			float tr = treal / tbot;

			// Same 10-unit slack past either end as in GetWorldCollisionPointFromPlaneSeg.
			float threshold = 10/raydir.Length;

			if (tr + threshold < 0 || tr-threshold > 1)			//just outside segment, clipping works around this, but this is only 
			{
				return false;		//the intersection point isn't within the representative segment- but it might be true, coupled with the other triangle point not being true
			}
			else
			{
				cpt = start + raydir * tr;
			}
		

			float total = 0;

			// Inside test: for a point inside the triangle, the angles between the unit vectors to
			// consecutive corners sum to 2π (6.283); for a point outside it, they sum to less.
			Vector3 cptrel = cpt - trans;
			Vector3 v1 = t.Points[0];
			v1 -= cptrel;

			float v1dist = v1.Length;

			// A hit within 0.01 of a corner counts at once, which also avoids dividing by a
			// near-zero length.
			if (v1dist < 0.01)			//this is nominally unlikely.
			{
				return true;
			}
			else
			{
				v1 = v1/v1dist;
			}
				
			// Each pass pairs the previous corner direction with the next one, covering corners
			// 0-1, 1-2 and 2-0.
			for (int i = 0; i < 3; ++i)				//now we need to compute v2 and total
			{
				Vector3 v2 = v1;

				v1 = t.Points[(i+1)%3];

				v1 -= cptrel;
				v1dist = v1.Length;

				if (v1dist < 0.01)			//this is nominally unlikely.
				{
					return true;
				}
				else
				{
					v1 = v1/v1dist;
				}

				float dotp = v2.Dot(v1);
				
				
				// Clamping keeps Acos from returning NaN when rounding pushes the dot product just
				// past ±1.
				if (dotp > 1)		//added to reduce fp error
				{
					dotp = 1;
				}
				if (dotp < -1)
				{
					dotp = -1;
				}
				total += (float)System.Math.Acos(dotp);
			}
			
			// Totals within 0.1 of 6.283 pass: a sum of 6.20 is accepted and 6.10 is not.
			total = (float)System.Math.Abs(total - 6.283);

			// Float rounding leaves a point on an edge or near a corner a few hundredths off, so
			// rays along the grid lines would miss the ground.
			return (total < 0.1);
		}

		/// <summary>
		/// Returns the first front-facing triangle of the last level that the segment hits, in list
		/// order, which is not necessarily the one nearest start.
		/// </summary>
		public bool GetWorldCollisionPoint(Vector3 start, Vector3 end, out Vector3 cpt, out Vector3 normal)		//applies at North, ....
		{
			//give end = start+fv*totalsize
			//also only works for area within loc+extents
			
			cpt = new Vector3();
			normal = new Vector3();

			List<Triangle> tris = LODTris[LODTris.Length-1];

			Vector3 raydir = (end - start);
			
			foreach (Triangle t in tris)
			{   
				if (t.Normal.Dot(raydir) >= 0)	//if angle is negative then intersection is mathematically impossible.
				{
					continue;
				}

				if (GetWorldCollisionPointFromTri(start,end,t,out cpt,out normal))
				{
					return true;
				}
			}

			return false;
		}




		/// <summary>
		/// Rebuilds one level's triangles from an updated grid and replaces its buffers. The level
		/// must already be prepared, because the old triangles' normals are subtracted from the
		/// shared dictionary before the new ones are added; this leaves other lists' contributions
		/// at shared keys in place.
		/// </summary>
		public void RefreshFromScalarGrid(float [,,] scalargrid, int lod, VoxelMap vm, Dictionary<Int3, Vector3> normals)			//more of an update, really..
		{
			//make a tris thats not lodtris, populate it, then swap pointers. then setup buffers.

			int cellsPerSide = lod + 1;
			// A level owns lod + 1 cells per side. With Ind (2,0,1) and lod 3, x runs 8..11, y
			// 0..3 and z 4..7, which is 64 cells. Each cell also reads the sample one past it, so
			// the grid must reach index inde on each axis.
			Int3 inds = Ind * cellsPerSide;
			Int3 inde = (Ind+new Int3(1,1,1)) * cellsPerSide;
			
			List<Triangle> tris = new List<Triangle>();
				
			for (int x = inds.x; x < inde.x; ++x)
			{
				for (int y = inds.y; y < inde.y; ++y)
				{
					for (int z = inds.z; z < inde.z; ++z)
					{
						GetTrisForScalarCell(scalargrid, new Int3(x,y,z), inds, tris);
					}
				}
			}

			// Order matters: RemoveNormals keys on the old list's Center-relative points, and
			// AddNormals on the new, still uncentered points. SetupBuffers then looks up each
			// vertex key and recenters the list.
			RemoveNormals(LODTris[lod], normals);
			LODTris[lod] = tris;
			AddNormals(LODTris[lod], normals);
			SetupBuffers(LODSubMesh[lod], ref LODVBuffer[lod], tris, vm, normals);
			
		}

		/// <summary>
		/// First step for a level: builds its triangles, creates a manual mesh with one submesh,
		/// declares the vertex layout and adds the triangles' normals to the shared dictionary. No
		/// buffers are made here.
		/// </summary>
		public void PrepareFromScalarGrid(float[,,] scalargrid, int lod, VoxelMap vm, Dictionary<Int3, Vector3> normals)
		{
			int cellsPerSide = lod + 1;
			Int3 inds = Ind * cellsPerSide;
			Int3 inde = (Ind + new Int3(1, 1, 1)) * cellsPerSide;

			List<Triangle> tris = new List<Triangle>();

			for (int x = inds.x; x < inde.x; ++x)
			{
				for (int y = inds.y; y < inde.y; ++y)
				{
					for (int z = inds.z; z < inde.z; ++z)
					{
						GetTrisForScalarCell(scalargrid, new Int3(x, y, z), inds, tris);
					}
				}
			}

			LODTris[lod] = tris;

			Meshname = Global.GetUniqueName();
			mesh = MeshManager.Instance.CreateManual(Meshname);

			SubMesh sm = mesh.CreateSubMesh();

			sm.useSharedVertices = false;
			sm.vertexData = new VertexData();
			sm.vertexData.vertexStart = 0;
			sm.indexData.indexStart = 0;

			LODSubMesh[lod] = sm;

			VertexDeclaration decl = sm.vertexData.vertexDeclaration;
			
			// Layout per vertex, in source 0: position (3 floats), texture coordinates (2), normal
			// (3) and diffuse color (4), 48 bytes in all. SetupBuffers writes floats in exactly
			// this order.
			int offset = 0;
			decl.AddElement(0, offset, VertexElementType.Float3, VertexElementSemantic.Position);
			offset += VertexElement.GetTypeSize(VertexElementType.Float3);

			decl.AddElement(0, offset, VertexElementType.Float2, VertexElementSemantic.TexCoords);
			offset += VertexElement.GetTypeSize(VertexElementType.Float2);

			decl.AddElement(0, offset, VertexElementType.Float3, VertexElementSemantic.Normal);
			offset += VertexElement.GetTypeSize(VertexElementType.Float3);

			decl.AddElement(0, offset, VertexElementType.Float4, VertexElementSemantic.Diffuse);
			offset += VertexElement.GetTypeSize(VertexElementType.Float4);

			// Normals are added here, before SetupBuffers recenters the points, because AddNormals
			// keys on the uncentered positions.
			AddNormals(LODTris[lod], normals);
		}

		/// <summary>
		/// Second step for a level: fills its buffers, loads the mesh from the latest
		/// PrepareFromScalarGrid call and creates its entity. SetupBuffers needs a dictionary entry
		/// for every vertex of the level.
		/// </summary>
		public void SetupFromScalarGrid(int lod, VoxelMap vm, Dictionary<Int3, Vector3> normals)
		{
			SetupBuffers(LODSubMesh[lod], ref LODVBuffer[lod], LODTris[lod], vm, normals);

			mesh.Load();

			Vector3 thepatch = Extents / NPatches;
			// Box in node-local space, from the origin to one patch size, matching vertices stored
			// relative to Loc.
			mesh.BoundingBox = new AxisAlignedBox(new Vector3(0, 0, 0), thepatch );
			mesh.BoundingSphereRadius = thepatch.Length / 2;

			//OGRE RESOURCE SYSTEM RULES
			Entity ent = Mgr.CreateEntity(Global.GetUniqueName(),Meshname);
			ent.CastShadows = true;
			ent.MaterialName = "Terrain/TerrainMat";

			Material mat = MaterialManager.Instance.GetByName(ent.MaterialName);
			FPP = mat.GetTechnique(0).GetPass(0).FragmentProgramParameters;
			
			// The entity is stored but not attached; SetRLOD or SetDoubleRLOD attaches it.
			LODEntity[lod] = ent;
		}

		/// <summary>
		/// Sets each triangle's unit face normal to (P2 - P0) × (P1 - P0) and adds it into the
		/// shared map under the integer key of Loc + point. Vertices from any list that map to the
		/// same key therefore share one smoothed normal. The points must still be uncentered.
		/// </summary>
		public void AddNormals(List<Triangle> tris, Dictionary<Int3, Vector3> normals)				//tris must be the same as the ones that are used when computing the buffers
		{
			for (int i = 0; i < tris.Count; ++i)
			{
				Vector3 n = (tris[i].Points[2] - tris[i].Points[0]).Cross(tris[i].Points[1] - tris[i].Points[0]);
				n.Normalize();
				tris[i].Normal = n;
			}

			foreach (Triangle t in tris)
			{
				for (int i = 0; i < 3; ++i)
				{
					Int3 ti = new Int3(Loc + t.Points[i]);

					if (normals.ContainsKey(ti))
					{
						// Summing unit normals weights each adjacent face equally; SetupBuffers
						// normalizes the sum later.
						normals[ti] += t.Normal;
					}
					else
					{
						normals[ti] = t.Normal;
					}
				}
			}
		}

		/// <summary>
		/// Undoes AddNormals for a list that SetupBuffers has already processed. Missing keys are
		/// skipped, and emptied entries stay in the map as near-zero vectors rather than being
		/// removed.
		/// </summary>
		public void RemoveNormals(List<Triangle> tris, Dictionary<Int3, Vector3> normals)
		{
			foreach (Triangle t in tris)
			{
				for (int i = 0; i < 3; ++i)
				{
					// The key AddNormals used: Loc plus the point, which SetupBuffers has since made
					// relative to Center.
					Int3 ti = new Int3(Loc + (t.Center + t.Points[i]));
					
					if (normals.ContainsKey(ti))
					{
						normals[ti] -= t.Normal;
					}
				}
			}
		}

		/// <summary>
		/// Replaces a level's GPU buffers. It disposes the old ones, writes three unshared vertices
		/// per triangle and fills a 16-bit index buffer. An empty list leaves the counts at zero
		/// and makes no new buffers. It must run only once per fresh triangle list, because at the
		/// end it moves each triangle's Points to be relative to its Center.
		/// </summary>
		public unsafe void SetupBuffers(SubMesh submesh, ref HardwareVertexBuffer vbuffer, List<Triangle> tris, VoxelMap vm, Dictionary<Int3, Vector3> normals)
		{
			if (vbuffer != null)
			{
				vbuffer.Dispose();
				vbuffer = null;
			}

			if (submesh.indexData.indexBuffer != null)
			{
				submesh.indexData.indexBuffer.Dispose();
				submesh.indexData.indexBuffer = null;
			}

			submesh.vertexData.vertexCount = tris.Count * 3;
			submesh.indexData.indexCount = tris.Count * 3;

			if (tris.Count == 0)
			{
				return;
			}

			VertexDeclaration decl = submesh.vertexData.vertexDeclaration;

			vbuffer = HardwareBufferManager.Instance.CreateVertexBuffer(decl.GetVertexSize(0), tris.Count * 3, BufferUsage.StaticWriteOnly);
			HardwareIndexBuffer ibuffer = HardwareBufferManager.Instance.CreateIndexBuffer(IndexType.Size16, tris.Count * 3, BufferUsage.StaticWriteOnly);

			IntPtr vbufftemp = vbuffer.Lock(BufferLocking.Discard);

			int counter = 0;

			float* BufferPos = (float*)vbufftemp.ToPointer();
			for (int i = 0; i < tris.Count; ++i)			//very hard questions about how this is actually working- data values pretty much stored in a byte array... so yea.
			{
				// For each triangle the corners are written in order 2, 1, 0, the reverse of
				// Points, and each corner takes 12 floats.
				BufferPos[counter++] = tris[i].Points[2].x;
				BufferPos[counter++] = tris[i].Points[2].y;
				BufferPos[counter++] = tris[i].Points[2].z;

				// Planar texture mapping from world x and z, repeating NRepeats times per patch.
				// With Extents.x 100, NPatches 4 and NRepeats 2, u = worldX × 0.08, so a 25-unit
				// patch spans 2 units of u.
				BufferPos[counter++] = (Loc.x + tris[i].Points[2].x) / Extents.x * NPatches * NRepeats;
				BufferPos[counter++] = (Loc.z + tris[i].Points[2].z) / Extents.z * NPatches * NRepeats;

				// The normal is looked up by the same key AddNormals used, normalized, then scaled
				// by the shadow value, so its length carries the InShadow result. A missing key
				// throws KeyNotFoundException.
				float inshdw = vm.InShadow(Loc + tris[i].Points[2]);

				Vector3 norm = normals[new Int3(Loc + tris[i].Points[2])];
				norm.Normalize();
				norm *= inshdw;

				BufferPos[counter++] = norm.x;
				BufferPos[counter++] = norm.y;
				BufferPos[counter++] = norm.z;

				// The terrain type at the corner goes into the four diffuse floats.
				Vector4 tcol = vm.GetTerrainTypeAtPos(Loc + tris[i].Points[2]);

				BufferPos[counter++] = tcol.x;
				BufferPos[counter++] = tcol.y;
				BufferPos[counter++] = tcol.z;
				BufferPos[counter++] = tcol.w;

				BufferPos[counter++] = tris[i].Points[1].x;
				BufferPos[counter++] = tris[i].Points[1].y;
				BufferPos[counter++] = tris[i].Points[1].z;

				BufferPos[counter++] = (Loc.x + tris[i].Points[1].x) / Extents.x * NPatches * NRepeats;
				BufferPos[counter++] = (Loc.z + tris[i].Points[1].z) / Extents.z * NPatches * NRepeats;

				inshdw = vm.InShadow(Loc + tris[i].Points[1]);

				norm = normals[new Int3(Loc + tris[i].Points[1])];
				norm.Normalize();
				norm *= inshdw;

				BufferPos[counter++] = norm.x;
				BufferPos[counter++] = norm.y;
				BufferPos[counter++] = norm.z;

				tcol = vm.GetTerrainTypeAtPos(Loc + tris[i].Points[1]);

				BufferPos[counter++] = tcol.x;
				BufferPos[counter++] = tcol.y;
				BufferPos[counter++] = tcol.z;
				BufferPos[counter++] = tcol.w;

				BufferPos[counter++] = tris[i].Points[0].x;
				BufferPos[counter++] = tris[i].Points[0].y;
				BufferPos[counter++] = tris[i].Points[0].z;

				BufferPos[counter++] = (Loc.x + tris[i].Points[0].x) / Extents.x * NPatches * NRepeats;
				BufferPos[counter++] = (Loc.z + tris[i].Points[0].z) / Extents.z * NPatches * NRepeats;

				inshdw = vm.InShadow(Loc + tris[i].Points[0]);

				norm = normals[new Int3(Loc + tris[i].Points[0])];
				norm.Normalize();
				norm *= inshdw;

				BufferPos[counter++] = norm.x;
				BufferPos[counter++] = norm.y;
				BufferPos[counter++] = norm.z;

				tcol = vm.GetTerrainTypeAtPos(Loc + tris[i].Points[0]);

				BufferPos[counter++] = tcol.x;
				BufferPos[counter++] = tcol.y;
				BufferPos[counter++] = tcol.z;
				BufferPos[counter++] = tcol.w;

				// Centers are computed from the uncentered points after writing, so the buffer
				// keeps patch-relative positions while the stored triangles become center-relative
				// for collision.
				Vector3 center = tris[i].Points[0] + tris[i].Points[1] + tris[i].Points[2];
				center /= 3;

				tris[i].Center = center;

				tris[i].Points[0] -= tris[i].Center;
				tris[i].Points[1] -= tris[i].Center;
				tris[i].Points[2] -= tris[i].Center;
			
			}
			
			vbuffer.Unlock();

			vbufftemp = ibuffer.Lock(BufferLocking.Discard);
			short* ibuffp = (short*)vbufftemp.ToPointer();

			// Indices are simply 0..n-1 because no vertex is shared between triangles.
			for (short i = 0; i < tris.Count * 3; ++i)
			{
				ibuffp[i] = i;
			}

			ibuffer.Unlock();

			// Rebinds source 0 to the new vertex buffer.
			submesh.vertexData.vertexBufferBinding.UnsetAllBindings();
			submesh.vertexData.vertexBufferBinding.SetBinding(0, vbuffer);
			submesh.indexData.indexBuffer = ibuffer;

		}

		/// <summary>
		/// Marching cubes for one cell. It samples the cell's 8 corners and builds an 8-bit mask of
		/// the corners above iso 0.5. It then interpolates a point on each edge the edge table
		/// flags and appends the triangles TriTable lists for that mask.
		/// </summary>
		public void GetTrisForScalarCell(float[,,] scalargrid, Int3 cell, Int3 startcell, List<Triangle> tris)
		{
			float[] cellval = new float[8];

			// Corners 0-3 are the lower z face in x,y order (0,0), (1,0), (1,1), (0,1); corners
			// 4-7 repeat that one step up in z.
			cellval[0] = scalargrid[cell.x, cell.y, cell.z];
			cellval[1] = scalargrid[cell.x + 1, cell.y, cell.z];
			cellval[2] = scalargrid[cell.x + 1, cell.y + 1, cell.z];
			cellval[3] = scalargrid[cell.x, cell.y + 1, cell.z];

			cellval[4] = scalargrid[cell.x, cell.y, cell.z + 1];
			cellval[5] = scalargrid[cell.x + 1, cell.y, cell.z + 1];
			cellval[6] = scalargrid[cell.x + 1, cell.y + 1, cell.z + 1];
			cellval[7] = scalargrid[cell.x, cell.y + 1, cell.z + 1];


			float iso = 0.5f;
			
			int cubeindex = 0;

			// Corner k sets bit k when its value exceeds iso; for example, corners 0 and 6 above
			// iso give mask 1 + 64 = 65.
			if (cellval[0] > iso)
			{
				cubeindex |= 1;
			}
			if (cellval[1] > iso)
			{
				cubeindex |= 2;
			}
			if (cellval[2] > iso)
			{
				cubeindex |= 4;
			}
			if (cellval[3] > iso)
			{
				cubeindex |= 8;
			}
			if (cellval[4] > iso)
			{
				cubeindex |= 16;
			}
			if (cellval[5] > iso)
			{
				cubeindex |= 32;
			}
			if (cellval[6] > iso)
			{
				cubeindex |= 64;
			}
			if (cellval[7] > iso)
			{
				cubeindex |= 128;
			}

			// The cell becomes relative to the patch's first cell, so positions are relative to
			// Loc.
			cell -= startcell; 

			// Grid spacing assumes a cube of N samples per side: Length is N³, the cube root gives
			// N, and Extents spans N - 1 intervals. A 65×65×65 grid gives Extents / 64.
			Vector3 delta = Extents/((float)System.Math.Pow((float)scalargrid.Length,0.3333333333333333) - 1);

			Vector3 [] cellpos = new Vector3 [8];
			cellpos[0] = (cell+(new Int3(0,0,0))).ToVector3() * delta;
			cellpos[1] = (cell+(new Int3(1,0,0))).ToVector3() * delta;
			cellpos[2] = (cell+(new Int3(1,1,0))).ToVector3() * delta;
			cellpos[3] = (cell+(new Int3(0,1,0))).ToVector3() * delta;

			cellpos[4] = (cell+(new Int3(0,0,1))).ToVector3() * delta;
			cellpos[5] = (cell+(new Int3(1,0,1))).ToVector3() * delta;
			cellpos[6] = (cell+(new Int3(1,1,1))).ToVector3() * delta;
			cellpos[7] = (cell+(new Int3(0,1,1))).ToVector3() * delta;

			Vector3 [] vertlist = new Vector3[12];

			// Edge bits 0-3 are the lower face edges, 4-7 the upper face edges, and 8-11 the
			// vertical edges from corner k to k + 4; only flagged edges get a point.
			int basicedgetabl = VoxTables.EdgeTable[cubeindex];

			if ((basicedgetabl & 1) != 0)
			{
				vertlist[0] = VertexInterp(iso,cellpos[0],cellpos[1], cellval[0],cellval[1]);
			}

			if ((basicedgetabl & 2) != 0)
			{
				vertlist[1] = VertexInterp(iso,cellpos[1],cellpos[2], cellval[1],cellval[2]);
			}

			if ((basicedgetabl & 4) != 0)
			{
				vertlist[2] = VertexInterp(iso,cellpos[2],cellpos[3], cellval[2],cellval[3]);
			}

			if ((basicedgetabl & 8) != 0)
			{
				vertlist[3] = VertexInterp(iso,cellpos[3],cellpos[0], cellval[3],cellval[0]);
			}

			if ((basicedgetabl & 16) != 0)
			{
				vertlist[4] = VertexInterp(iso,cellpos[4],cellpos[5], cellval[4],cellval[5]);
			}

			if ((basicedgetabl & 32) != 0)
			{
				vertlist[5] = VertexInterp(iso,cellpos[5],cellpos[6], cellval[5],cellval[6]);
			}

			if ((basicedgetabl & 64) != 0)
			{
				vertlist[6] = VertexInterp(iso,cellpos[6],cellpos[7], cellval[6],cellval[7]);
			}
			
			if ((basicedgetabl & 128) != 0)
			{
				vertlist[7] = VertexInterp(iso,cellpos[7],cellpos[4], cellval[7],cellval[4]);
			}

			if ((basicedgetabl & 256) != 0)
			{
				vertlist[8] = VertexInterp(iso,cellpos[0],cellpos[4], cellval[0],cellval[4]);
			}

			if ((basicedgetabl & 512) != 0)
			{
				vertlist[9] = VertexInterp(iso,cellpos[1],cellpos[5], cellval[1],cellval[5]);
			}

			if ((basicedgetabl & 1024) != 0)
			{
				vertlist[10] = VertexInterp(iso,cellpos[2],cellpos[6], cellval[2],cellval[6]);
			}            

			if ((basicedgetabl & 2048) != 0)
			{
				vertlist[11] = VertexInterp(iso,cellpos[3],cellpos[7], cellval[3],cellval[7]);
			}

			//now build the triangles

			for (int i = 0; VoxTables.TriTable[cubeindex,i] != -1; i+=3)
			{
				// Each TriTable row lists edge indices in triples and ends with -1; every triple
				// becomes one triangle whose corners are the interpolated edge points.
				Triangle t = new Triangle();
				t.Points[0] = vertlist[VoxTables.TriTable[cubeindex,i]];
				t.Points[1] = vertlist[VoxTables.TriTable[cubeindex,1+i]];
				t.Points[2] = vertlist[VoxTables.TriTable[cubeindex,2+i]];

				tris.Add(t);

			}
		}

		/// <summary>
		/// Linear interpolation of the iso crossing between two corners. It snaps to an endpoint
		/// whose value is within 0.00001 of the iso level, and returns p1 when the two values are
		/// that close to each other, which avoids a near-zero divisor. With iso 0.5, val1 0.2 and
		/// val2 0.8, acc is 0.5 and the midpoint is returned.
		/// </summary>
		Vector3 VertexInterp(float isolevel, Vector3 p1, Vector3 p2, float val1, float val2)
		{
			if (System.Math.Abs(isolevel - val1) < 0.00001)
			{
				return p1;
			}

			if (System.Math.Abs(isolevel - val2) < 0.00001)
			{
				return p2;
			}

			if (System.Math.Abs(val2 - val1) < 0.00001)
			{
				return p1;
			}

			Vector3 ret = new Vector3();

			float acc = (isolevel - val1) / (val2 - val1);

			ret.x = p1.x + acc * (p2.x - p1.x);
			ret.y = p1.y + acc * (p2.y - p1.y);
			ret.z = p1.z + acc * (p2.z - p1.z);

			return ret;
		}

		/// <summary>
		/// Shows one level. The index is reversed, so with three levels i = 0 picks entry 2 and i =
		/// 2 picks entry 0. Anything attached before is removed, and a level with no entity leaves
		/// the node empty.
		/// </summary>
		public void SetRLOD(int i)
		{
			Node.Objects.Clear();

			int ind = LODEntity.Length - 1 - i;
			
			if (LODEntity[ind] != null)
			{
				Node.AttachObject(LODEntity[ind]);
			}
		}

		/// <summary>
		/// Like SetRLOD, but attaches the entities for both i and j, with the same reversed
		/// indexing.
		/// </summary>
		public void SetDoubleRLOD (int i, int j)
		{
			Node.Objects.Clear();

			int ind = LODEntity.Length - 1 - i;

			if (LODEntity[ind] != null)
			{
				Node.AttachObject(LODEntity[ind]);
			}

			ind = LODEntity.Length - 1 - j;

			if (LODEntity[ind] != null)
			{
				Node.AttachObject(LODEntity[ind]);
			}
		}

		/// <summary>
		/// Hides the patch by removing its entities; the node itself stays in the scene graph.
		/// </summary>
		public void Disable()
		{
			Node.Objects.Clear();
		}
	}
}
