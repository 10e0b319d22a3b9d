using Axiom.Math;
using GameFramework.Objects;
using GameFramework.Objects.Agents;

namespace GameFramework.Movement
{
	/// <summary>
	/// Walking on any terrain surface. The up axis follows the terrain normal found by a ray along
	/// the agent's own down axis, gravity pulls along that down axis, and a wall met ahead or a face
	/// below an edge walked over is stood on. The owner's CoordinateFrame, which PlayerAgent turns
	/// the body in, is kept matched to the surface. Reset turns the up axis back to world Y; once
	/// upright, IsReset is true and the owner goes back to its "walk" movement.
	/// </summary>
	class WallWalkMovement : AgentMovement
	{
		/// <summary>
		/// The ray along the down axis runs from this far above the feet...
		/// </summary>
		const float _probeAbove = 50f;
		/// <summary>
		/// ...to this far below them; a surface further away leaves the up axis as it is.
		/// </summary>
		const float _probeBelow = 1000f;
		/// <summary>
		/// Radians per second turned back towards world Y after Reset, so a half turn takes a
		/// second.
		/// </summary>
		const float _resetSpeed = (float)System.Math.PI;

		bool _resetting;
		bool _isReset;

		public WallWalkMovement(string name, StdObject outer) : base(name, outer) { }

		/// <summary>
		/// True once a Reset has brought the up axis back to world Y; Activate clears it.
		/// </summary>
		public bool IsReset
		{
			get { return _isReset; }
		}

		/// <summary>
		/// Starts turning the up axis back to world Y; Update carries it out.
		/// </summary>
		public void Reset()
		{
			_resetting = true;
		}

		/// <summary>
		/// Takes the up axis from the body, so setting this movement again right after Deactivate
		/// (MultiplayerState does so every frame) gives back the frame Deactivate stood upright.
		/// </summary>
		public override void Activate()
		{
			_resetting = false;
			_isReset = false;
			TurnTo(_outer.Orientation.YAxis);
		}

		/// <summary>
		/// Stands the frame upright, so the movement that follows is not tilted.
		/// </summary>
		public override void Deactivate()
		{
			TurnTo(Vector3.UnitY);
		}

		/// <summary>
		/// The owner's CoordinateFrame: its Y axis is the up axis.
		/// </summary>
		Quaternion Frame
		{
			get { return ((Agent)_outer).CoordinateFrame; }
			set { ((Agent)_outer).CoordinateFrame = value; }
		}

		/// <summary>
		/// Turns the frame, the target orientation and the velocity together, so heading and
		/// speed carry over onto the new surface.
		/// </summary>
		void Turn(Quaternion rotation)
		{
			Quaternion frame = rotation * Frame;
			frame.Normalize();
			Frame = frame;
			_orientation = rotation * _orientation;
			_outer.Velocity = rotation * _outer.Velocity;
		}

		/// <summary>
		/// Turns the frame by the shortest arc that brings its up axis onto up.
		/// </summary>
		void TurnTo(Vector3 up)
		{
			Turn(Frame.YAxis.GetRotationTo(up));
		}

		public override void Update(float timeSinceLast)
		{
			Vector3 point;
			Vector3 normal;

			if (_resetting)
			{
				Vector3 frameUp = Frame.YAxis;
				float dot = frameUp.Dot(Vector3.UnitY);
				dot = dot < -1f ? -1f : dot > 1f ? 1f : dot;
				float angle = (float)System.Math.Acos(dot);
				Quaternion upright = frameUp.GetRotationTo(Vector3.UnitY);
				if (angle <= _resetSpeed * timeSinceLast)
				{
					Turn(upright);
					_isReset = true;
					// Without a walk movement the owner stays here, upright.
					if (_outer.SetMovement("walk"))
					{
						return;
					}
				}
				else
				{
					Turn(Quaternion.Slerp(_resetSpeed * timeSinceLast / angle, Quaternion.Identity, upright, true));
				}
			}
			else
			{
				Vector3 bodyUp = _outer.Orientation.YAxis;
				if (Global.Terrain.GetWorldCollisionPoint(
					_outer.Position + _probeAbove * bodyUp, _outer.Position - _probeBelow * bodyUp, out point, out normal))
				{
					TurnTo(normal);
				}
			}

			if (_angular > 0)
			{
				var xAxis = _outer.Orientation.XAxis;
				var dot = _orientation.XAxis.Dot(xAxis);
				dot = dot < -1f ? -1f : dot > 1 ? 1f : dot;
				var angle = (float)System.Math.Acos(dot);
				if (angle > 0.01f)
				{
					var tRot = (float)System.Math.Min((_angular * timeSinceLast) / angle, 1f);
					_outer.Orientation = Quaternion.Slerp(tRot, _outer.Orientation, _orientation, true);
				}
			}
			else
			{
				_outer.Orientation = _orientation;
			}

			Vector3 up = Frame.YAxis;
			Vector3 gravity = -_gravity.Length * up;

			// Steering as in WalkMovement: in the surface plane, with less control in the air.
			var velocity = Flatten(_outer.Velocity, up);
			var acceleration = _acceleration;
			var friction = _friction;
			_acceleration /= _outer.OnGround ? 1 : 5;
			_friction /= _outer.OnGround ? 1 : 10;
			velocity = PushToTarget(velocity, timeSinceLast);
			_acceleration = acceleration;
			_friction = friction;
			_outer.Velocity = velocity + _outer.Velocity.Dot(up) * up;

			if (_outer.OnGround && (_jump > 0f))
			{
				_outer.OnGround = false;
				_outer.Velocity = Flatten(_outer.Velocity, up) + _jump * up;
				_jump = 0;
			}

			if (_outer.OnGround)
			{
				_outer.Velocity = Flatten(_outer.Velocity, up);

				var position = _outer.Position;
				var step = _outer.Velocity * timeSinceLast;
				var next = position + step;
				// step becomes the unit direction of travel.
				var length = step.Normalize();
				// As in WalkMovement, rises up to 60 degrees are stepped up; the ground is followed
				// down as far, plus one frame of gravity.
				var footSize = (float)System.Math.Tan(System.Math.Acos(0.50f)) * length;
				var drop = footSize + gravity.Length * timeSinceLast * timeSinceLast;

				if (Global.Terrain.GetWorldCollisionPoint(position - 8f * step, next, out point, out normal))
				{
					Vector3 ground;
					Vector3 groundNormal;
					if (Global.Terrain.GetWorldCollisionPoint(next + footSize * up, next, out ground, out groundNormal)
						&& groundNormal.Dot(up) >= 0.5f)
					{
						// a small step
						_outer.Velocity = (ground - position) / timeSinceLast;
						_outer.Position = ground;
					}
					else if (_resetting)
					{
						_outer.Velocity = Vector3.Zero;
					}
					else
					{
						// a wall ahead: stand on it
						_outer.Position = point;
						TurnTo(normal);
					}
				}
				else if (Global.Terrain.GetWorldCollisionPoint(next, next - drop * up, out point, out normal))
				{
					_outer.Velocity = (point - position) / timeSinceLast;
					_outer.Position = point;
				}
				else if (!_resetting && Global.Terrain.GetWorldCollisionPoint(
					next - drop * up, position - drop * up - 8f * step, out point, out normal))
				{
					// over an edge: the ground falls away, so stand on the face below it
					_outer.Position = point;
					TurnTo(normal);
				}
				else
				{
					_outer.Velocity = (next - position) / timeSinceLast;
					_outer.Position = next;
					_outer.OnGround = false;
				}
			}
			else
			{
				_outer.Velocity += gravity * timeSinceLast;
				var step = _outer.Velocity * timeSinceLast;
				if (Global.Terrain.GetWorldCollisionPoint(
					_outer.Position, _outer.Position + step, out point, out normal))
				{
					_outer.Velocity = (point - _outer.Position) / timeSinceLast;
					_outer.Position = point;
					_outer.OnGround = true;
					if (!_resetting)
					{
						TurnTo(normal);
					}
				}
				else if (Global.Terrain.GetWorldCollisionPoint(
					_outer.Position + 100f * up, _outer.Position + 15f * up, out point, out normal))
				{
					_outer.Position = point;
					_outer.OnGround = true;
				}
				else
				{
					_outer.Position += step;
				}
			}

			if (_outer.OnGround)
			{
				_outer.WorldCollided(timeSinceLast);
			}

			base.Update(timeSinceLast);
		}
	}
}
