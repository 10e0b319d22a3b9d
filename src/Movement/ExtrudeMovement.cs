/*
 * Deforms terrain while wall-walking: after the base update, if the agent is moving and the delay
 * has passed, a ray cast from ahead of and below the eye back along the forward axis finds
 * terrain, and the hit is carved in the voxel map and marked with an AreaDeformObject.
 */
using GameFramework.Objects;
using GameFramework.Objects.Agents;
using GameFramework.Graphics;
using Axiom.Math;

namespace GameFramework.Movement {
	class ExtrudeMovement : WallWalkMovement {
		const int _toolSize = 7;
		const float _deformSpeed = 5f;
		const float _deformDelay = 0.08f;
		const float _deformRadius = 850f;
		float _nextDeform;

		public ExtrudeMovement(string name, StdObject outer) : base(name, outer) {
		}

		public override void Activate() {
		}
		public override void Deactivate() {
		}

		public override void Update(float timeSinceLast) {
			base.Update(timeSinceLast);
			// A near-zero direction means the agent is not moving, so nothing is deformed.
			if (_direction.Length < 0.01) {
				return;
			}
			if (Global.timeSinceStart < _nextDeform) {
				return;
			}
			// Limits deforms to at most one per 0.08 seconds of game time.
			_nextDeform = (float)Global.timeSinceStart + _deformDelay;

			Vector3 eyeForward, eyeUp, eyeSide;
			((Agent)_outer).EyeAngles.ToAxes(out eyeForward, out eyeUp, out eyeSide);

			Int3 p;
			VoxelMap vm = Global.Terrain.VoxelMap;

			//Get a position far to the top and sides of the eye, to deform more.
			Vector3 probeStart = ((Agent)_outer).EyePosition + _deformRadius * ((1.5f*eyeForward) - eyeUp);
			// The probe ray runs 4250 units (5 * 850) back along the forward axis from the offset
			// start point.
			Vector3 probeEnd = probeStart - _deformRadius * 5 * eyeForward;
			Vector3 contactPoint, contactNormal;
			if (Global.Terrain.GetWorldCollisionPoint(probeStart, probeEnd, out contactPoint, out contactNormal)) {
				Vector3 te = Global.Terrain.TerrainExtents;
				// Divides the contact by the terrain extents and scales by map size, so x at half
				// the extent on a 128-wide map gives 64.
				p = new Int3(new Vector3(contactPoint.x / te.x, contactPoint.y / te.y, contactPoint.z / te.z) * vm.Size.ToVector3());
				vm.ApplySphereTool(new Int3(p.x, p.y, p.z), _toolSize, 0.4f);
				new AreaDeformObject(contactPoint, 1400f, true, _outer, _outer);

				Global.Terrain.VoxelMap = vm;
			}
		}
	}
}
