using System;
using System.Windows.Threading;

namespace Pro.Serialization.Tests
{
    /// <summary>
    /// Runs the current thread's dispatcher, so that its timers tick and file events arrive.
    /// </summary>
    public static class Pump
    {
        public static void For(double seconds)
        {
            Until(() => false, seconds);
        }

        /// <summary>
        /// Pumps until the condition holds or the time is up; returns the condition.
        /// </summary>
        public static bool Until(Func<bool> condition, double seconds = 10)
        {
            var started = DateTime.UtcNow;
            var frame = new DispatcherFrame();
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
            timer.Tick += (s, e) => frame.Continue = !condition() && DateTime.UtcNow - started < TimeSpan.FromSeconds(seconds);
            timer.Start();
            Dispatcher.PushFrame(frame);
            timer.Stop();
            return condition();
        }
    }
}
