using System;

namespace Pro.Common.Time
{
    /// <summary>
    /// A length of time, usable wherever a TimeSpan is expected.
    /// </summary>
    public struct TimeSlice
    {
        private readonly TimeSpan _span;

        private TimeSlice(TimeSpan span)
        {
            _span = span;
        }

        public static TimeSlice FromSeconds(double seconds)
        {
            return new TimeSlice(TimeSpan.FromSeconds(seconds));
        }

        public static implicit operator TimeSpan(TimeSlice slice)
        {
            return slice._span;
        }
    }
}
