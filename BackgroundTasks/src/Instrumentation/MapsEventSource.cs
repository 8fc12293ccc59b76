using System.Diagnostics.Tracing;

namespace Instrumentation
{
    /// <summary>
    /// The maps app's trace events of its background tasks.
    /// </summary>
    [EventSource(Name = "Maps-BackgroundTasks")]
    public sealed class MapsEventSource : EventSource
    {
        /// <summary>
        /// This is the single instance. EventSource expects one instance per name, so callers use
        /// Log instead of creating another.
        /// </summary>
        public static readonly MapsEventSource Log = new MapsEventSource();

        /// <summary>
        /// Each Event id must match the number passed to WriteEvent, and the arguments must follow
        /// the method's parameter order. A mismatch stops the event from being written.
        /// </summary>
        [Event(1, Level = EventLevel.Informational)]
        public void TraceBackgroundTaskStart(string taskName)
        {
            WriteEvent(1, taskName);
        }

        [Event(2, Level = EventLevel.Informational)]
        public void TraceBackgroundTaskStop(string taskName)
        {
            WriteEvent(2, taskName);
        }

        [Event(3, Level = EventLevel.Warning)]
        public void TraceBackgroundTaskCancelled(string taskName, string reason)
        {
            WriteEvent(3, taskName, reason);
        }

        [Event(4, Level = EventLevel.Informational)]
        public void TraceLocationCrowdsourceGeofenceHit()
        {
            WriteEvent(4);
        }

        [Event(5, Level = EventLevel.Warning)]
        public void TraceBackgroundTaskRegistrationBlocked(string message)
        {
            WriteEvent(5, message);
        }

        [Event(6, Level = EventLevel.Error)]
        public void TraceBackgroundTaskRegistrationException(string message)
        {
            WriteEvent(6, message);
        }
    }
}
