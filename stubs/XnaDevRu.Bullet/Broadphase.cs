// Stand-in for the BulletX physics library (XnaDevRu.Bullet): the collision dispatcher and
// broadphase a world is made with.
using Microsoft.Xna.Framework;

namespace XnaDevRu.Bullet
{
    /// <summary>
    /// Finds contacts in Bullet; here Jitter2's world does that, so it holds nothing.
    /// </summary>
    public class CollisionDispatcher
    {
    }

    /// <summary>
    /// Keeps the pairs of overlapping bounds in Bullet; here Jitter2's dynamic tree does that.
    /// </summary>
    public class OverlappingPairCache
    {
    }

    /// <summary>
    /// Bullet's sweep-and-prune broadphase. Jitter2's dynamic tree has no world bounds or handle
    /// limit, so the arguments are not used.
    /// </summary>
    public class AxisSweep3 : OverlappingPairCache
    {
        public AxisSweep3(Vector3 worldAabbMin, Vector3 worldAabbMax, int maxHandles)
        {
        }
    }
}
