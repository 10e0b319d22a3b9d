// Stand-in for the BulletX physics library (XnaDevRu.Bullet): where a body starts.
using Microsoft.Xna.Framework;

namespace XnaDevRu.Bullet
{
    /// <summary>
    /// A body's start transform; the body reads its centre of mass from it when made.
    /// </summary>
    public class DefaultMotionState
    {
        private Matrix startWorldTransform;
        private Matrix centerOfMassOffset;

        public DefaultMotionState(Matrix startTrans, Matrix centerOfMassOffset)
        {
            startWorldTransform = startTrans;
            this.centerOfMassOffset = centerOfMassOffset;
        }

        /// <summary>
        /// The centre of mass's transform: the start transform less the centre of mass offset.
        /// </summary>
        internal Matrix WorldTransform
        {
            get { return Matrix.Invert(centerOfMassOffset) * startWorldTransform; }
        }
    }
}
