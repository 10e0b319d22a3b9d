// Stand-in for the Axiom 3-D engine: a two-component float vector.
using System;
using System.Globalization;

namespace Axiom.Math
{
    /// <summary>
    /// A two-component vector of floats, used for screen positions and sizes.
    /// </summary>
    public struct Vector2
    {
        public float x;
        public float y;

        public static readonly Vector2 Zero = new Vector2(0, 0);

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x + b.x, a.y + b.y);
        }

        public static Vector2 operator -(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x - b.x, a.y - b.y);
        }

        public static Vector2 operator *(Vector2 v, float s)
        {
            return new Vector2(v.x * s, v.y * s);
        }

        public static Vector2 operator *(float s, Vector2 v)
        {
            return new Vector2(v.x * s, v.y * s);
        }

        public static Vector2 operator /(Vector2 v, float s)
        {
            float inv = 1.0f / s;
            return new Vector2(v.x * inv, v.y * inv);
        }

        public static bool operator ==(Vector2 a, Vector2 b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(Vector2 a, Vector2 b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Vector2 && this == (Vector2)obj;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Vector2({0}, {1})", x, y);
        }
    }
}
