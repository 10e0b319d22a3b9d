// Stand-in for the Axiom 3-D engine: a light.
using Axiom.Graphics;
using Axiom.Math;

namespace Axiom.Core
{
    /// <summary>A light's kind, position, direction and colours; nothing is lit.</summary>
    public class Light : MovableObject
    {
        public Light(string name)
            : base(name)
        {
        }

        public LightType Type { get; set; }
        public Vector3 Position { get; set; }
        public Vector3 Direction { get; set; }
        public ColorEx Diffuse { get; set; }
        public ColorEx Specular { get; set; }
    }
}
