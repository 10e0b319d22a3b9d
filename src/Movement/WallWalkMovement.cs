using Axiom.Math;
using GameFramework.Objects;
using GameFramework.Objects.Agents;

namespace GameFramework.Movement
{
	/// <summary>
	/// Walking on any terrain surface. The up axis follows the normal of the surface under the
	/// agent, found by a ray along its own down axis; gravity pulls along that down axis, and a
	/// wall met ahead is stood on. The owner's CoordinateFrame, which PlayerAgent turns the body
	/// in, is the surface frame. Reset turns the up axis back to world Y; once upright, IsReset is
	/// true and the owner goes back to its "walk" movement.
	/// </summary>
	class WallWalkMovement : AgentMovement
	{
		/// <summary>
		/// Radians per second turned back towards world Y after Reset, so a half turn takes a
		/// second.
		/// </summary>
		const float _resetSpeed = (float)System.Math.PI;
		/// <summary>
		/// A move further than this in one frame is a respawn or a new level: it starts upright.
		/// </summary>
		const float _teleport = 1000f;

		bool _resetting;
		bool _isReset;
		/// <summary>
		/// Where this movement left the agent last frame, and the up axis it had when Deactivate
		/// stood it upright there.
		/// </summary>
		Vector3 _last;
		Vector3 _leftUp;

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
		/// Set again on the spot it was left (MultiplayerState sets it every frame), the movement
		/// turns back the frame Deactivate stood upright.
		/// </summary>
		public override void Activate()
		{
			_resetting = false;
			_isReset = false;
			if (_outer.Position == _last)
			{
				TurnTo(_leftUp);
			}
			_last = _outer.Position;
		}

		/// <summary>
		/// Stands the frame upright, so the movement that follows is not tilted.
		/// </summary>
		public override void Deactivate()
		{
			_leftUp = Frame.YAxis;
			_last = _outer.Position;
			TurnTo(Vector3.UnitY);
		}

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

		void TurnTo(Vector3 up)
		{
			Turn(Frame.YAxis.GetRotationTo(up));
		}

		public override void Update(float timeSinceLast)
		{
			Vector3 point;
			Vector3 normal;

			Vector3 moved = _outer.Position - _last;
			if (moved.Length > _teleport)
			{
				TurnTo(Vector3.UnitY);
				_outer.OnGround = false;
			}
			else if (_outer.OnGround && moved.x * moved.x + moved.z * moved.z < 1)
			{
				// PlayerAgent's physics body falls, and PhysicsManager.TerrainCollide holds its
				// centre, the feet, a radius above the terrain along world Y, which would slide the
				// agent down a wall or lift it off a slope: a change of height alone is undone, back
				// to where the agent was left or onto ground raised there since.
				if (!Global.Terrain.GetWorldCollisionPoint(
					_last + moved.Length * Frame.YAxis, _last, out point, out normal))
				{
					point = _last;
				}
				_outer.Position = point;
			}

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

			TurnToTarget(timeSinceLast);

			Vector3 up = Frame.YAxis;

			_outer.Velocity = Steer(up, timeSinceLast);

			if (_outer.OnGround && (_jump > 0f))
			{
				_outer.OnGround = false;
				_outer.Velocity = Flatten(_outer.Velocity, up) + _jump * up;
				_jump = 0;
			}

			var position = _outer.Position;
			if (_outer.OnGround)
			{
				_outer.Velocity = Flatten(_outer.Velocity, up);
				var step = _outer.Velocity * timeSinceLast;
				var next = position + step;
				// step becomes the unit direction of travel. Surfaces are looked for as far from
				// the path as a 60 degree rise, as WalkMovement steps, and at least 10 units.
				var reach = (float)System.Math.Tan(System.Math.Acos(0.50f)) * step.Normalize() + 10f;

				if (!_resetting && Global.Terrain.GetWorldCollisionPoint(
					position + 10f * up, next + 10f * up + reach * step, out point, out normal)
					&& normal.Dot(up) < 0.5f)
				{
					// a wall ahead: stand on it
					_outer.Position = point;
					TurnTo(normal);
				}
				else if (Global.Terrain.GetWorldCollisionPoint(next + reach * up, next - reach * up, out point, out normal))
				{
					// the surface under the next position
					_outer.Position = point;
					if (!_resetting)
					{
						TurnTo(normal);
					}
				}
				else if (!_resetting && Global.Terrain.GetWorldCollisionPoint(
					next - reach * up, position - reach * up - reach * step, out point, out normal))
				{
					// over an edge: the ground falls away, so stand on the face below it
					_outer.Position = point;
					TurnTo(normal);
				}
				else
				{
					_outer.Position = next;
					_outer.OnGround = false;
				}
			}
			else
			{
				_outer.Velocity -= _gravity.Length * timeSinceLast * up;
				var step = _outer.Velocity * timeSinceLast;
				if (Global.Terrain.GetWorldCollisionPoint(position, position + step, out point, out normal))
				{
					_outer.Position = point;
					_outer.OnGround = true;
					if (!_resetting)
					{
						TurnTo(normal);
					}
				}
				else
				{
					_outer.Position += step;
				}
			}
			_last = _outer.Position;

			if (_outer.OnGround)
			{
				_outer.WorldCollided(timeSinceLast);
			}

			base.Update(timeSinceLast);
		}
	}
}
