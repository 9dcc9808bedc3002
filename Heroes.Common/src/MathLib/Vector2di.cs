using System;

namespace MathLib
{
    /// <summary>
    /// Integer 2-D vector: army slot coordinates and battle grid offsets.
    /// </summary>
    public struct Vector2di : IEquatable<Vector2di>
    {
        public int x;
        public int y;

        public Vector2di(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// The length, as a decimal rounded to the nearest multiple of precision, so both sides
        /// of a battle get the same value.
        /// </summary>
        public decimal LengthD(decimal precision)
        {
            decimal square = (decimal)x * x + (decimal)y * y;
            if (square == 0m)
                return 0m;
            decimal root = (decimal)System.Math.Sqrt((double)square);
            for (int i = 0; i < 4; i++)
                root = (root + square / root) / 2m;
            return System.Math.Round(root / precision) * precision;
        }

        public static Vector2di operator +(Vector2di a, Vector2di b)
        {
            return new Vector2di(a.x + b.x, a.y + b.y);
        }

        public static Vector2di operator -(Vector2di a, Vector2di b)
        {
            return new Vector2di(a.x - b.x, a.y - b.y);
        }

        public static bool operator ==(Vector2di a, Vector2di b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(Vector2di a, Vector2di b)
        {
            return !(a == b);
        }

        public bool Equals(Vector2di other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector2di && this == (Vector2di)obj;
        }

        public override int GetHashCode()
        {
            return x * 397 ^ y;
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }
    }
}
