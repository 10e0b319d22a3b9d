// Stand-in for the BulletX physics library (XnaDevRu.Bullet): the contact solver a world is given.
namespace XnaDevRu.Bullet.Dynamics
{
    /// <summary>
    /// Bullet's contact solver; Jitter2's world solves the contacts itself, so it holds nothing.
    /// </summary>
    public class SequentialImpulseConstraintSolver
    {
    }
}
