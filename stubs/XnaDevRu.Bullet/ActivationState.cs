// Stand-in for the BulletX physics library (XnaDevRu.Bullet): a body's activation state.
namespace XnaDevRu.Bullet
{
    /// <summary>
    /// Whether a body takes part in the simulation. The numbers are Bullet's.
    /// </summary>
    public enum ActivationState
    {
        Active = 1,
        DisableSimulation = 5,
    }
}
