/*
 * Routes messages to System.Diagnostics.Trace at three levels, so output goes wherever the
 * configured trace listeners send it.
 */
using System;
using System.Diagnostics;

namespace Pro.Common.Logging
{
    /// <summary>
    /// Writes messages to the trace listeners.
    /// </summary>
    public static class Log
    {
        public static void Info(string message)
        {
            Trace.TraceInformation(message);
        }

        public static void Warning(string message)
        {
            Trace.TraceWarning(message);
        }

        public static void Error(string message)
        {
            Trace.TraceError(message);
        }

        public static void Error(Exception exception)
        {
            // ToString includes the type, message, stack trace and inner exceptions, not just the
            // message.
            Trace.TraceError(exception.ToString());
        }
    }
}
