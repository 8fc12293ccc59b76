// Stand-in for Windows.ApplicationModel.Background: the task contract that the OS runs, and the
// app's registrations of background tasks kept in memory for the host to run (see Host.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Windows.ApplicationModel.Background
{
    public interface IBackgroundTask
    {
        void Run(IBackgroundTaskInstance taskInstance);
    }

    public delegate void BackgroundTaskCanceledEventHandler(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason);

    public interface IBackgroundTaskInstance
    {
        BackgroundTaskRegistration Task { get; }

        object TriggerDetails { get; }

        event BackgroundTaskCanceledEventHandler Canceled;

        BackgroundTaskDeferral GetDeferral();
    }

    public enum BackgroundTaskCancellationReason
    {
        Abort,
        Terminating,
        SystemPolicy
    }

    /// <summary>
    /// Tells the host that the task's work has finished; completing it again does nothing.
    /// </summary>
    public sealed class BackgroundTaskDeferral
    {
        private readonly TaskCompletionSource<bool> _completion = new TaskCompletionSource<bool>();

        internal Task Completion
        {
            get
            {
                return _completion.Task;
            }
        }

        public void Complete()
        {
            _completion.TrySetResult(true);
        }
    }

    public interface IBackgroundTrigger
    {
    }

    public sealed class TimeTrigger : IBackgroundTrigger
    {
        public TimeTrigger(uint freshnessTime, bool oneShot)
        {
            FreshnessTime = freshnessTime;
        }

        public uint FreshnessTime { get; }
    }

    public enum LocationTriggerType
    {
        Geofence
    }

    public sealed class LocationTrigger : IBackgroundTrigger
    {
        public LocationTrigger(LocationTriggerType triggerType)
        {
            TriggerType = triggerType;
        }

        public LocationTriggerType TriggerType { get; }
    }

    /// <summary>
    /// A background task of the app, keeping its entry point and trigger so that the host can run
    /// it.
    /// </summary>
    public sealed class BackgroundTaskRegistration
    {
        private static readonly Dictionary<Guid, BackgroundTaskRegistration> s_registered = new Dictionary<Guid, BackgroundTaskRegistration>();

        internal BackgroundTaskRegistration(string name, string taskEntryPoint, IBackgroundTrigger trigger)
        {
            TaskId = Guid.NewGuid();
            Name = name;
            TaskEntryPoint = taskEntryPoint;
            Trigger = trigger;
        }

        /// <summary>
        /// A fresh copy on each call, so a caller may unregister while it walks it.
        /// </summary>
        public static IReadOnlyDictionary<Guid, BackgroundTaskRegistration> AllTasks
        {
            get
            {
                return new Dictionary<Guid, BackgroundTaskRegistration>(s_registered);
            }
        }

        public Guid TaskId { get; }

        public string Name { get; }

        public string TaskEntryPoint { get; }

        public IBackgroundTrigger Trigger { get; }

        public void Unregister(bool cancelTask)
        {
            s_registered.Remove(TaskId);
        }

        internal static void Add(BackgroundTaskRegistration registration)
        {
            s_registered[registration.TaskId] = registration;
        }

        internal static void Clear()
        {
            s_registered.Clear();
        }
    }

    public sealed class BackgroundTaskBuilder
    {
        private IBackgroundTrigger _trigger;

        public string Name { get; set; }

        public string TaskEntryPoint { get; set; }

        public void SetTrigger(IBackgroundTrigger trigger)
        {
            _trigger = trigger;
        }

        public BackgroundTaskRegistration Register()
        {
            var registration = new BackgroundTaskRegistration(Name, TaskEntryPoint, _trigger);
            BackgroundTaskRegistration.Add(registration);
            return registration;
        }
    }

    public enum BackgroundAccessStatus
    {
        Unspecified,
        AlwaysAllowed,
        Denied
    }

    /// <summary>
    /// Access is Unspecified until the app requests it; the request is granted unless the host has
    /// denied background access.
    /// </summary>
    public static class BackgroundExecutionManager
    {
        private static BackgroundAccessStatus s_status = BackgroundAccessStatus.Unspecified;

        internal static bool AccessDenied { get; set; }

        public static BackgroundAccessStatus GetAccessStatus()
        {
            return s_status;
        }

        public static Task<BackgroundAccessStatus> RequestAccessAsync()
        {
            s_status = AccessDenied ? BackgroundAccessStatus.Denied : BackgroundAccessStatus.AlwaysAllowed;
            return Task.FromResult(s_status);
        }

        /// <summary>
        /// Drops the app's registrations and resets the status.
        /// </summary>
        public static void RemoveAccess()
        {
            BackgroundTaskRegistration.Clear();
            s_status = BackgroundAccessStatus.Unspecified;
        }
    }
}
