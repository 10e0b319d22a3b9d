/*
 * Gives a swimming agent its movement, falling back to walking while it is grounded. A grounded
 * player looking upward past 0.15 is lifted 5 units off the ground to start swimming. Off the
 * ground, velocity is steered by PushToTarget, a player's Jump gives an upward boost, and two
 * terrain probes decide whether the agent lands or moves freely.
 */
using Axiom.Math;
using GameFramework.Objects.Agents;

namespace GameFramework.Movement {
    class WaterMovement : WalkMovement {
        public WaterMovement(string name, Agent outer)
            : base(name, outer) {
		}

        public override void Activate(){

        }

        public override void Deactivate(){

        }

        public override void Update(float timeSinceLast)
        {
            if (_outer.OnGround && _outer.IsPlayer) {
                PlayerAgent player = (PlayerAgent) _outer;

                if (player.EyeDirection[1] > 0.15) {

                    _outer.OnGround = false;
                    _outer.Position += 5f * Vector3.UnitY;
                }
            }

            if (_outer.OnGround) {
                base.Update(timeSinceLast);
                return;
            }

            // The up axis is read before the orientation is replaced, so the jump and the probes
            // use the agent's previous up.
            Vector3 up = _outer.Orientation.YAxis;
            _outer.Orientation = _orientation;

            _outer.Velocity = PushToTarget(_outer.Velocity, timeSinceLast);

            if (_outer.IsPlayer) {
                PlayerAgent player = (PlayerAgent)_outer;

                if (player.Controls.Pressed("Jump")) {
                    _outer.Velocity = Flatten(_outer.Velocity, up);
                    // The jump strips velocity along up with Flatten, then adds half of MaxSpeed
                    // along up.
                    _outer.Velocity += ((AgentMovement)_outer.Movement).MaxSpeed / 2f * up;
                }
            }

            Vector3 point, normal;
            // Probes from 250 down to 15 units above the agent, so a surface in that band sets the
            // agent onto it as grounded.
            if (Global.Terrain.GetWorldCollisionPoint(_outer.Position + 250f * up, 
                _outer.Position + 15f * up, out point, out normal)) {

                _outer.Position = point;
                _outer.OnGround = true;

                return;
            }

            Vector3 deltaPos = _outer.Velocity * timeSinceLast;
            if (Global.Terrain.GetWorldCollisionPoint(_outer.Position, _outer.Position + deltaPos, out point, out normal)) {

                // Velocity becomes the distance actually covered over the frame: a hit halfway
                // along deltaPos halves it.
                _outer.Velocity = (point - _outer.Position) / timeSinceLast;
                _outer.Position = point;
                _outer.OnGround = true;

                return;
            }

            _outer.Position += deltaPos;
            _outer.OnGround = false;
        }
    }
}
