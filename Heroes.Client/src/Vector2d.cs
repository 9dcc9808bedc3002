using System;
using Newtonsoft.Json;

namespace MathLib
{
    /// <summary>
    /// A point of a map zone polygon. Equal points are equal keys, so zones that reuse a vertex
    /// can find each other through a HashSet.
    /// </summary>
    public struct Vector2d : IEquatable<Vector2d>
    {
        [JsonProperty("x")]
        public float x;
        [JsonProperty("y")]
        public float y;

        public Vector2d(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static bool operator ==(Vector2d a, Vector2d b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(Vector2d a, Vector2d b)
        {
            return !(a == b);
        }

        public bool Equals(Vector2d other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector2d && Equals((Vector2d)obj);
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() * 397 ^ y.GetHashCode();
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }
    }
}
