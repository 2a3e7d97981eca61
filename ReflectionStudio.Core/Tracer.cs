using System;
using System.Diagnostics;

namespace ReflectionStudio.Core.Events
{
    /// <summary>
    /// Writes the program's errors to System.Diagnostics.Trace.
    /// </summary>
    public static class Tracer
    {
        public static void Error(string message, Exception ex)
        {
            Trace.TraceError("{0}: {1}", ex.Message, message);
        }
    }
}
