using System;

namespace MathLib
{
    /// <summary>
    /// Seedable random numbers (xorshift). The same seed gives the same sequence on every
    /// machine, so a battle replays the same on the client and the server; LoadFrom copies the
    /// state, so a cloned battle goes on with the same numbers.
    /// </summary>
    public class Random
    {
        private static int _seedCounter = Environment.TickCount;
        private static readonly Random _global = new Random();

        private uint _state;

        /// <summary>
        /// The shared generator: the one RandomGetter gives when it is set, else a generator of
        /// its own.
        /// </summary>
        public static Random Global
        {
            get { return RandomGetter != null ? RandomGetter() : _global; }
        }

        public static Func<Random> RandomGetter { get; set; }

        public Random() : this(System.Threading.Interlocked.Increment(ref _seedCounter))
        {
        }

        public Random(int seed)
        {
            _state = (uint)seed ^ 0x9E3779B9u;
            if (_state == 0)
                _state = 0x6D2B79F5u;
        }

        public void LoadFrom(Random other)
        {
            _state = other._state;
        }

        private uint NextUInt()
        {
            uint s = _state;
            s ^= s << 13;
            s ^= s >> 17;
            s ^= s << 5;
            _state = s;
            return s;
        }

        /// <summary>
        /// A double in [0, 1).
        /// </summary>
        public double NextDouble()
        {
            return NextUInt() / 4294967296.0;
        }

        /// <summary>
        /// An int in [0, max).
        /// </summary>
        public int Next(int max)
        {
            return max <= 0 ? 0 : (int)(NextDouble() * max);
        }

        /// <summary>
        /// An int in [min, max).
        /// </summary>
        public int Next(int min, int max)
        {
            return min + Next(max - min);
        }

        public float Next(float min, float max)
        {
            return min + (float)NextDouble() * (max - min);
        }

        public double Next(double min, double max)
        {
            return min + NextDouble() * (max - min);
        }

        /// <summary>
        /// True with probability p (0 never, 1 always).
        /// </summary>
        public bool EvalProb(decimal p)
        {
            if (p <= 0m)
                return false;
            return (decimal)NextDouble() < p;
        }
    }
}
