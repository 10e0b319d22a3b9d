/*
 * Exposes a Bullet physics collision shape that derived classes store in shape.
 */
using XnaDevRu.Bullet;
using Axiom.Math;

namespace GameFramework.Physics.CollisionShapes
{
    class CollisionShape
    {
        protected XnaDevRu.Bullet.CollisionShape shape;

        public XnaDevRu.Bullet.CollisionShape Shape { get { return this.shape; } }
    }
}
