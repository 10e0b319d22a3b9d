using Axiom.Math;

namespace GameFramework.Graphics
{
    /// <summary>
    /// A line segment, as where a plane cuts the terrain.
    /// </summary>
    struct LineSeg
    {
        public Vector3 Start;
        public Vector3 End;
    }
}
