using Axiom.Math;

namespace GameFramework.Graphics
{
    /// <summary>
    /// A terrain triangle: its three points (offsets from Center once the patch has centred
    /// them), its centre and its normal.
    /// </summary>
    class Triangle
    {
        public Vector3[] Points = new Vector3[3];
        public Vector3 Center;
        public Vector3 Normal;
    }
}
