/*
 * Writes each status change through the one shared Instance as an information line on
 * System.Diagnostics.Trace, with the type before the message, as in "Start: Loading".
 */
using System.Diagnostics;

namespace ReflectionStudio.Core.Events
{
    public enum StatusEventType
    {
        Start,
        End
    }

    /// <summary>
    /// Tells the program's status, written to System.Diagnostics.Trace.
    /// </summary>
    public class EventDispatcher
    {
        public static readonly EventDispatcher Instance = new EventDispatcher();

        public void RaiseStatus(string message, StatusEventType type)
        {
            Trace.TraceInformation("{0}: {1}", type, message);
        }
    }
}
