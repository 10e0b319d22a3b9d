// Stand-in for the BulletX physics library (XnaDevRu.Bullet): the base of everything a world holds.
namespace XnaDevRu.Bullet
{
    /// <summary>
    /// An object in a dynamics world: its shape and the caller's own data.
    /// </summary>
    public class CollisionObject
    {
        private CollisionShape collisionShape;

        protected CollisionObject(CollisionShape collisionShape)
        {
            this.collisionShape = collisionShape;
        }

        public CollisionShape CollisionShape
        {
            get { return collisionShape; }
        }

        /// <summary>
        /// Caller's data; the library never reads it.
        /// </summary>
        public object UserData { get; set; }
    }
}
