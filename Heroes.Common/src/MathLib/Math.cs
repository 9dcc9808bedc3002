/*
 * Numeric helpers for clamping, interpolating, rounding, powers and swaps; inside MathLib the name
 * Math means this class, so its bodies call System.Math explicitly.
 */
using System;

namespace MathLib
{
    public static class Math
    {
        public static T Clamp<T>(T v, T min, T max) where T : IComparable<T>
        {
            if (v.CompareTo(min) < 0)
                return min;
            if (v.CompareTo(max) > 0)
                return max;
            return v;
        }

        public static float FastPow(float x, float e)
        {
            return (float)System.Math.Pow(x, e);
        }

        public static int Lerp(int a, int b, float t)
        {
            // Lerp(0, 10, 0.25f) rounds 2.5 to even, giving 2.
            return a + (int)System.Math.Round((b - a) * (double)t);
        }

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        public static int RoundToInt(double v)
        {
            // Halves go to the even neighbour: 3.5 gives 4, 2.5 gives 2.
            return (int)System.Math.Round(v);
        }

        public static void Swap<T>(ref T a, ref T b)
        {
            T tmp = a;
            a = b;
            b = tmp;
        }
    }
}
