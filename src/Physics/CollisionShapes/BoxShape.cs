using Axiom.Math;

namespace GameFramework.Physics.CollisionShapes
{
    /// <summary>
    /// A Bullet box centred on the body; the vector gives its half extents.
    /// </summary>
    class BoxShape : CollisionShape
    {
        public BoxShape(Vector3 halfExtents) : base()
        {
            // Wraps a Bullet box with the given half extents.
            this.shape = new XnaDevRu.Bullet.BoxShape(PhysicsUtilities.MicrosoftVector3(halfExtents));
        }
    }
}
