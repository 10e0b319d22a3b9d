/*
 * Free-flying agent movement: activation zeroes velocity and sets the agent grounded, and each
 * update applies the stored orientation, eases velocity via PushToTarget, adds any jump and moves
 * the agent.
 */
using GameFramework.Objects.Agents;
using Axiom.Math;
 
namespace GameFramework.Movement {
    class NoclipMovement : AgentMovement
    {
        public NoclipMovement(string name, Agent outer)
            : base(name, outer)
        {
        }
 
        public override void Activate()
        {
            _outer.OnGround = true;
            _outer.Velocity = Vector3.Zero;
        }
 
        public override void Deactivate()
        {
            _outer.OnGround = false;
        }
 
        public override void Update(float timeSinceLast)
        {
            // Read before the orientation is replaced, so a jump pushes along the previous up
            // axis.
            Vector3 oldUp = _outer.Orientation.YAxis;
            _outer.Orientation = _orientation;
            _outer.Velocity = PushToTarget(_outer.Velocity, timeSinceLast);
            if(_jump > 0)
            {
                _outer.Velocity = Flatten(_outer.Velocity, oldUp);
                _outer.Velocity += _jump * oldUp * 4.0f;
            }
            // Position advances at four times the velocity.
            _outer.Position += _outer.Velocity * timeSinceLast * 4.0f;
            base.Update(timeSinceLast);
        }
    }
}
