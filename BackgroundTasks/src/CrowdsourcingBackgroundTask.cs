using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppCore;
using AppCore.Common;
using DataTypes;
using Instrumentation;
using LocationCrowdsourcing;
using Windows.ApplicationModel.Background;
using Windows.Devices.Geolocation.Geofencing;

namespace BackgroundTasks
{
    /// <summary>
    /// Background task for location crowdsourcing.
    /// </summary>
    public sealed class CrowdsourcingBackgroundTask: IBackgroundTask
    {
        /// <summary>
        /// One deferral per instance, shared by Run and the Canceled handler.
        /// </summary>
        BackgroundTaskDeferral deferral;

        /// <summary>
        /// Entry to background tasks. Options are: geofence timer, geofence and location history.
        /// Each task responds to cancellation of the background work.
        /// </summary>
        async void IBackgroundTask.Run(IBackgroundTaskInstance taskInstance)
        {
            var taskName = taskInstance.Task.Name;
            MapsEventSource.Log.TraceBackgroundTaskStart(taskName);
            // The handler is attached before taking the deferral, so a cancellation that arrives
            // during the work still completes it.
            taskInstance.Canceled += taskInstance_Canceled;
            deferral = taskInstance.GetDeferral();
            // Runs on every task start, whatever the task name.
            DevicePowerHelper.CheckForPowerUsageMetricsReset();

            try
            {
                switch (taskName)
                {
                    case BackgroundTaskRegistrar.GeofenceTimerTaskName:
                        {
                            await GeofenceManager.CreateLocationCrowdsourceGeofence();
                            break;
                        }
                    case BackgroundTaskRegistrar.GeofenceTaskName:
                        {
                            // Some geofence occurred somewhere. Is it our geofence?
                            if (GeofenceMonitor.Current.ReadReports().FirstOrDefault(report => report.Geofence.Id == "LocationCrowdsourceGeofence") != null)
                            {
                                MapsEventSource.Log.TraceLocationCrowdsourceGeofenceHit();

                                await new ActiveLocationTracing().Trace();
                            }
                            break;
                        }
                    case BackgroundTaskRegistrar.LocationHistoryTaskName:
                        {
                            await LocationHistoryTracing.Trace();
                            break;
                        }
                    // Unknown names do no work, but the deferral is still completed.
                    default:
                        {
                            break;
                        }
                }
            }
            catch (Exception)
            {
                // A failed step, such as an unavailable location, is dropped; the deferral is still
                // completed below.
            }

            Done(taskName);
        }

        void taskInstance_Canceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            var taskName = sender.Task.Name;

            MapsEventSource.Log.TraceBackgroundTaskCancelled(taskName, reason.ToString());

            Done(taskName);
        }

        /// <summary>
        /// Called at the end of Run and on cancellation; only the first call completes the deferral.
        /// </summary>
        void Done(string taskName)
        {
            var pending = Interlocked.Exchange(ref deferral, null);
            if (pending == null)
            {
                return;
            }
            MapsEventSource.Log.TraceBackgroundTaskStop(taskName);
            // Completing the deferral tells the system the task has finished, and it may end the
            // process.
            pending.Complete();
        }
    }
}
