using System;
using System.Diagnostics;

namespace Pro.Common.Time
{
    /// <summary>
    /// Measures the time since it was started or last restarted.
    /// </summary>
    public class Clock
    {
        private readonly Stopwatch _stopwatch = new Stopwatch();

        public TimeSpan ElapsedTime => _stopwatch.Elapsed;

        public Clock(bool start)
        {
            if (start) _stopwatch.Start();
        }

        public void Restart()
        {
            _stopwatch.Restart();
        }
    }
}
