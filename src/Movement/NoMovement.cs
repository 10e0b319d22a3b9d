using GameFramework.Objects;

namespace GameFramework.Movement
{
    /// <summary>
    /// Movement that leaves its object where code puts it.
    /// </summary>
    internal class NoMovement : BaseMovement
    {
        public NoMovement(string name, StdObject outer)
            : base(name, outer)
        {
        }

        public override void Activate()
        {
        }

        public override void Deactivate()
        {
        }
    }
}
