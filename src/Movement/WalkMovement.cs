/*
 * Moves an agent by walking over terrain. Each frame it turns and steers the owner, then either
 * keeps it on the ground, starts a jump, or lets it fall under gravity until a terrain hit lands
 * it. Traversable separately tests a path in fixed steps by dropping a probe onto the ground at
 * each step. All terrain tests go through Global.Terrain.GetWorldCollisionPoint, and Update reads
 * and writes the owner's OnGround flag.
 */
using Axiom.Math;
using GameFramework.Objects;

namespace GameFramework.Movement
{
	internal class WalkMovement : AgentMovement, IPathfindingMovement
	{
		public WalkMovement(string name, StdObject outer) : base(name, outer) { }

		public override void Activate() { }
		public override void Deactivate() { }

		public bool Traversable(ref Vector3 position, Vector3 direction, int steps)
		{
			// Normalize makes direction unit length and returns its old length, so length 10 over
			// 5 steps moves 2 units per step.
			float movementAmount = direction.Normalize() / steps;
			// Acos(0.5) is 60 degrees and its tangent is about 1.732, so each probe starts about
			// 1.732 step lengths above the next point.
			float footSize = (float)System.Math.Tan(System.Math.Acos(0.50f)) * movementAmount;
			for (var i = 0; i < steps; i++)
			{
				Vector3 collisionPoint;
				Vector3 collisionNormal;
				var nextPosition = position + direction * movementAmount;
				if (Global.Terrain.GetWorldCollisionPoint(
					nextPosition + Vector3.UnitY*footSize,
					nextPosition - Vector3.UnitY*5000f, out collisionPoint, out collisionNormal))
				{
					// Only rising ground whose normal is more than 60 degrees from up blocks the
					// path; level or falling ground passes.
					if (collisionPoint.y > position.y && collisionNormal.Dot(Vector3.UnitY) < 0.5f)
					{
						return false;
					}
				}
				else
				{
					return false;
				}
				// The next step starts from the ground hit, so the probe follows terrain height.
				position = collisionPoint;
			}
			return true;
		}
		public override void Update(float timeSinceLast)
		{
			Vector3 xAxis;
			Vector3 yAxis;
			Vector3 zAxis;

			_outer.Orientation.ToAxes(out xAxis, out yAxis, out zAxis);

			TurnToTarget(timeSinceLast);

			var directionXZ = _direction;

			directionXZ.Normalize();

			_outer.Velocity = Steer(yAxis, timeSinceLast);

			// The jump removes vertical velocity, adds _jump along the up axis, then clears _jump
			// so it applies once.
			if (_outer.OnGround && (_jump > 0f))
			{
				_outer.OnGround = false;
				_outer.Velocity = (Flatten(_outer.Velocity, yAxis));
				_outer.Velocity += _jump*(yAxis);
				_jump = 0;
			}

			if (_outer.OnGround)
			{
				_outer.Velocity = Flatten(_outer.Velocity, yAxis);

				Vector3 collision;
				Vector3 normal;
				var velocity = _outer.Velocity*timeSinceLast;
				var nextPosition = _outer.Position + velocity;
				var length = velocity.Normalize();
				// The ray runs back length+8 units along the motion and ends at nextPosition, so
				// it finds an obstacle on the path.
				velocity *= length + 8f;
				if (!Global.Terrain.GetWorldCollisionPoint(
					nextPosition - velocity, nextPosition, out collision, out normal))
				{
					var distance = _gravity*timeSinceLast*timeSinceLast;
					// force back onto ground
					if (Global.Terrain.GetWorldCollisionPoint(nextPosition, nextPosition + distance, out collision, out normal))
					{
						_outer.Velocity = (collision - _outer.Position)/timeSinceLast;
						_outer.Position = collision;
					}
					else
					{
						_outer.Velocity = (nextPosition - _outer.Position)/timeSinceLast;
						_outer.Position = nextPosition;
						_outer.OnGround = false;
					}
				}
				else
				{
					// ApproachResting 
					var footSize = (float)System.Math.Tan(System.Math.Acos(0.50f))*length*yAxis;
					// walking into a small step
					if (Global.Terrain.GetWorldCollisionPoint(nextPosition + footSize, nextPosition, out collision, out normal))
					{
						// The agent climbs onto a step whose normal is within 60 degrees of up;
						// steeper surfaces stop it.
						if (normal.Dot(yAxis) < 0.5f)
						{
							_outer.Velocity = Vector3.Zero;
						}
						else
						{
							_outer.Velocity = (collision - _outer.Position)/timeSinceLast;
							_outer.Position = collision;
						}
					}
					else
					{
						_outer.Velocity = Vector3.Zero;
					}
				}
			}
			else
			{
				// While airborne, gravity adds to velocity, and a hit along this frame's motion
				// lands the agent.
				_outer.Velocity += _gravity*timeSinceLast;
				var velocity = _outer.Velocity*timeSinceLast;
				Vector3 collision;
				Vector3 normal;
				if (Global.Terrain.GetWorldCollisionPoint(
					_outer.Position, _outer.Position + velocity, out collision, out normal))
				{
					_outer.Velocity = (collision - _outer.Position)/timeSinceLast;
					_outer.Position = collision;
					_outer.OnGround = true;
				}
				else if (Global.Terrain.GetWorldCollisionPoint(
					_outer.Position + 100f*yAxis, _outer.Position + 15f*yAxis, out collision, out normal))
				{
					_outer.Position = collision;
					_outer.OnGround = true;
				}
				else
				{
					_outer.Position += velocity;
				}
			}

			if (_outer.OnGround)
			{
				// Only grounded agents get the world-collision callback.
				_outer.WorldCollided(timeSinceLast);
			}

			base.Update(timeSinceLast);
		}
	}
}
