/*
 * Whole-second time value, used both as a point in time (seconds since the Unix epoch) and as a
 * duration. Arithmetic and comparisons work directly on the int seconds, and JSON conversion goes
 * through NetworkTimeSerializer.
 */
using System;
using Newtonsoft.Json;

namespace Heroes.Common.NetworkFramework
{
    [JsonConverter(typeof(NetworkTimeSerializer))]
    public struct Time : IComparable<Time>
    {
        public DateTime ToDateTime()
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(Seconds_);
        }

        public TimeSpan ToTimeSpan()
        {
            // Seconds are widened to ticks, 10 million per second, for TimeSpan.
            return new TimeSpan(Seconds_ * TimeSpan.TicksPerSecond);
        }

        /// <summary>
        /// The unit getters truncate by integer division. Example: 90000 seconds give 1 day and 25
        /// hours.
        /// </summary>
        public int Weeks { get { return Seconds_ / (60 * 60 * 24 * 7); } }
        public int Days { get { return Seconds_ / (60 * 60 * 24); } }
        public int Hours { get { return Seconds_ / (SecondsInHour); } }
        public int Minutes { get { return Seconds_ / 60; } }
        public int Seconds { get { return Seconds_; } }

        public const int SecondsInHour = 60 * 60;

        public int CompareTo(Time other)
        {
            return Seconds_.CompareTo(other.Seconds_);
        }

        /// <summary>
        /// Drops the fractional part of the current UTC second count.
        /// </summary>
        public static Time Now { get { return Time.FromSeconds((int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds); } }
        public static TimeSpan TimeSpanNow { get { return DateTime.UtcNow - new DateTime(1970, 1, 1); } }

        public static Time FromSeconds(int seconds)
        {
            return new Time { Seconds_ = seconds };
        }

        public static Time operator +(Time a, Time b)
        {
            return Time.FromSeconds(a.Seconds + b.Seconds);
        }

        public static Time operator -(Time a, Time b)
        {
            return Time.FromSeconds(a.Seconds - b.Seconds);
        }

        public static Time operator *(Time a, int b)
        {
            return Time.FromSeconds(a.Seconds * b);
        }

        public static bool operator <=(Time a, Time b)
        {
            return a.Seconds <= b.Seconds;
        }

        public static bool operator >=(Time a, Time b)
        {
            return a.Seconds >= b.Seconds;
        }

        public static bool operator <(Time a, Time b)
        {
            return a.Seconds < b.Seconds;
        }

        public static bool operator >(Time a, Time b)
        {
            return a.Seconds > b.Seconds;
        }

        public static bool operator ==(Time a, Time b)
        {
            return a.Seconds == b.Seconds;
        }

        public static bool operator !=(Time a, Time b)
        {
            return a.Seconds != b.Seconds;
        }

        /// <summary>
        /// The only state. The default value is the epoch itself, or a zero duration.
        /// </summary>
        private int Seconds_;
    }
}
