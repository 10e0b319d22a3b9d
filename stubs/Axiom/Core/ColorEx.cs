// Stand-in for the Axiom 3-D engine: a colour with alpha.
namespace Axiom.Core
{
    /// <summary>
    /// A red, green, blue and alpha colour, each 0..1.
    /// </summary>
    public struct ColorEx
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public ColorEx(float r, float g, float b)
            : this(1, r, g, b)
        {
        }

        public ColorEx(float a, float r, float g, float b)
        {
            this.a = a;
            this.r = r;
            this.g = g;
            this.b = b;
        }

        public static ColorEx White { get { return new ColorEx(1, 1, 1); } }
        public static ColorEx Blue { get { return new ColorEx(0, 0, 1); } }
        public static ColorEx SteelBlue { get { return new ColorEx(0.27f, 0.51f, 0.71f); } }
        public static ColorEx AntiqueWhite { get { return new ColorEx(0.98f, 0.92f, 0.84f); } }
    }
}
