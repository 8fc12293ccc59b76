/*
 * Registers or removes the crowdsourcing background tasks, depending on background access, feature
 * config, GPS availability and user consent. When the stored app version differs from the current
 * one, access is first removed so that tasks are set up again under the new version. Background
 * access is then read and, if needed, requested; without it nothing is registered or removed. With
 * everything enabled, each missing task is registered by name; otherwise this class's tasks are
 * unregistered and the crowdsourcing geofence is removed.
 */
using System;
using System.Linq;
using AppCore;
using AppCore.Common;
using DataTypes;
using Instrumentation;
using LocationCrowdsourcing;
using Windows.ApplicationModel.Background;
using Windows.Storage;
using Windows.Devices.Geolocation.Geofencing;

namespace BackgroundTasks
{
    /// <summary>
    /// Registers background tasks if the user has opted in to location crowdsourcing.
    /// Two tasks are registered for location tracing: a timer task every 240 to 480 minutes
    /// that creates a new geofence each run, plus one geofence task to fire when the
    /// user exits the geofence region. One additional task is registered to
    /// let the user see their own location history.
    /// </summary>
    public sealed class BackgroundTaskRegistrar
    {
        /// <summary>
        /// The removal branch uses this list to unregister only these three tasks, leaving any
        /// other task of the app in place.
        /// </summary>
        static readonly String[] TaskNames = { GeofenceTimerTaskName, GeofenceTaskName, LocationHistoryTaskName };

        /// <summary>
        /// Holds the app version under which tasks were last registered; a different current
        /// version triggers RemoveAccess.
        /// </summary>
        const string BackgroundTaskRegisteredAppVersionSettingName = "BackgroundTasksRegisteredAppVersion";

        /// <summary>
        /// All three tasks share this entry point, which picks its work by switching on the task
        /// name.
        /// </summary>
        const string BackgroundTaskEntryPoint = "BackgroundTasks.CrowdsourcingBackgroundTask";

        internal const string GeofenceTimerTaskName = "GeofenceTimer";

        internal const string GeofenceTaskName = "Geofence";

        internal const string LocationHistoryTaskName = "LocationHistory";

        /// <summary>
        /// One Random is created on first use and then reused for each interval it picks.
        /// </summary>
        static readonly Lazy<Random> Random = new Lazy<Random>(() => new Random());

        /// <summary>
        /// Updates whether background tasks are registered,
        /// based on the user's settings AND whether the device supports GPS.
        /// </summary>
        public static async void UpdateRegistration()
        {
            // Any failure while checking or requesting access is logged and ends the call, so no
            // task is registered or removed.
            try
            {
                string appVersion = Helper.AppVersionString;
                // On a first run the setting is missing, so this is null; the version is stored
                // but no access is removed.
                string previousVersion = ApplicationData.Current.LocalSettings.Values[BackgroundTaskRegisteredAppVersionSettingName] as string;
                if (appVersion != previousVersion)
                {
                    ApplicationData.Current.LocalSettings.Values[BackgroundTaskRegisteredAppVersionSettingName] = appVersion;
                    // For example, stored "1.0" and current "1.1" call RemoveAccess, while an
                    // empty stored value skips it.
                    if (!string.IsNullOrWhiteSpace(previousVersion))
                    {
                        try
                        {
                            // A failed removal is only logged; access is still checked and
                            // requested below.
                            BackgroundExecutionManager.RemoveAccess();
                        }
                        catch (Exception e)
                        {
                            MapsEventSource.Log.TraceBackgroundTaskRegistrationException(string.Format("Exception removing previous background tasks: {0}", e.Message));
                        }
                    }
                }

                var status = BackgroundExecutionManager.GetAccessStatus();
                // The user is asked only when access is Denied or Unspecified; any other status
                // goes on without a request.
                if (status == BackgroundAccessStatus.Denied || status == BackgroundAccessStatus.Unspecified)
                {
                    status = await BackgroundExecutionManager.RequestAccessAsync();
                }

                if (status == BackgroundAccessStatus.Denied || status == BackgroundAccessStatus.Unspecified)
                {
                    MapsEventSource.Log.TraceBackgroundTaskRegistrationBlocked(string.Format("Background access status: {0}", status));
                    return;
                }
            }
            catch (Exception e)
            {
                MapsEventSource.Log.TraceBackgroundTaskRegistrationException(string.Format("Exception getting background task access: {0}", e.Message));
                return;
            }

            // All three conditions must hold; if any one is false, the else branch removes the
            // tasks.
            if (StandardApp.Current.Model.Config.FeatureConfig.LocationCrowdsourcingEnabled
                && StandardApp.Current.Model.Location.IsGpsEnabled
                && StandardApp.Current.Model.Settings.LocationCrowdsourceState == LocationCrowdsourceState.UserConsent)
            {
                // Set before each registration, so the log names the task that failed.
                string taskName = string.Empty;
                try
                {
                    // Names are read once up front; a task already registered under a name is left
                    // as it is and not added again.
                    var registered = BackgroundTaskRegistration.AllTasks.Select(backgroundTask => backgroundTask.Value.Name).ToList();

                    taskName = LocationHistoryTaskName;
                    if (!registered.Contains(LocationHistoryTaskName))
                    {
                        var locationHistoryTask = new BackgroundTaskBuilder();
                        locationHistoryTask.Name = LocationHistoryTaskName;
                        locationHistoryTask.TaskEntryPoint = BackgroundTaskEntryPoint;
                        // A periodic trigger every 60 minutes, because oneShot is false.
                        locationHistoryTask.SetTrigger(new TimeTrigger(60, false));
                        locationHistoryTask.Register();
                    }

                    taskName = GeofenceTimerTaskName;
                    if (!registered.Contains(GeofenceTimerTaskName))
                    {
                        // Randomizing the time interval helps to prevent a 'North Pole' problem.
                        uint timeIntervalInMinutes = (uint)Random.Value.Next(240, 480);

                        var timerTask = new BackgroundTaskBuilder();
                        timerTask.Name = GeofenceTimerTaskName;
                        timerTask.TaskEntryPoint = BackgroundTaskEntryPoint;
                        // Next excludes its upper bound, so the interval is 240 to 479 minutes; a
                        // pick of 300 fires every five hours.
                        timerTask.SetTrigger(new TimeTrigger(timeIntervalInMinutes, false));
                        timerTask.Register();
                    }

                    taskName = GeofenceTaskName;
                    if (!registered.Contains(GeofenceTaskName))
                    {
                        var geofenceTask = new BackgroundTaskBuilder();
                        geofenceTask.Name = GeofenceTaskName;
                        geofenceTask.TaskEntryPoint = BackgroundTaskEntryPoint;
                        // Fires on any geofence event; the task itself checks whether the report
                        // belongs to the crowdsourcing geofence.
                        geofenceTask.SetTrigger(new LocationTrigger(LocationTriggerType.Geofence));
                        geofenceTask.Register();
                    }
                }
                catch (Exception e)
                {
                    // One failure skips the registrations after it, while tasks registered before
                    // it stay in place.
                    MapsEventSource.Log.TraceBackgroundTaskRegistrationException(string.Format("Exception registering background task {0}: {1}", taskName, e.Message));
                }
            }
            else
            {
                try
                {
                    foreach (var task in BackgroundTaskRegistration.AllTasks.Where(task => TaskNames.Contains(task.Value.Name)))
                    {
                        // Passing true also cancels any running instance of the task.
                        task.Value.Unregister(true);
                    }

                    // The id matches the one the background task looks for; SingleOrDefault throws
                    // if two geofences share it, and the catch below logs that.
                    if (GeofenceMonitor.Current.Geofences.SingleOrDefault(geofence => geofence.Id == "LocationCrowdsourceGeofence") != null)
                    {
                        GeofenceManager.RemoveLocationCrowdsourceGeofence();
                    }
                }
                catch (Exception e)
                {
                    MapsEventSource.Log.TraceBackgroundTaskRegistrationException(string.Format("Exception un-registering background tasks: {0}", e.Message));
                }
            }
        }
    }
}
