/*
 * Tests drive the background-task code through the stubs: the constructor resets the host, places
 * the device and turns on the feature and the user's consent, and then each test either calls
 * BackgroundTaskRegistrar.UpdateRegistration or runs a task, by registered name through
 * Host.RunRegisteredTaskAsync or directly through a HostedTaskInstance. Results are read back from
 * the registrations, GeofenceMonitor.Current, LocalSettings containers, a recorded EventSource log
 * and the tile XML. That state is static and shared across tests, so each test relies on the reset
 * in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using AppCore;
using BackgroundTasks;
using DataTypes;
using Stubs;
using Windows.ApplicationModel.Background;
using Windows.Devices.Geolocation;
using Windows.Devices.Geolocation.Geofencing;
using Windows.Storage;
using Xunit;

namespace Tests
{
    public class BackgroundTasksTests
    {
        const string EntryPoint = "BackgroundTasks.CrowdsourcingBackgroundTask";

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test. Host.Reset
        /// clears the stubs' static state but not StandardApp.Current's config and settings, which
        /// is why they are set again here. Later traces expect this starting position, 47.6205,
        /// -122.3493.
        /// </summary>
        public BackgroundTasksTests()
        {
            Host.Reset();
            Host.MoveDevice(47.6205, -122.3493);
            StandardApp.Current.Model.Config.FeatureConfig.LocationCrowdsourcingEnabled = true;
            StandardApp.Current.Model.Settings.LocationCrowdsourceState = LocationCrowdsourceState.UserConsent;
        }

        /// <summary>
        /// Sorted by name so assertions compare against a fixed order whatever order the tasks were
        /// registered in.
        /// </summary>
        static string[] RegisteredNames()
        {
            return BackgroundTaskRegistration.AllTasks.Values.Select(task => task.Name).OrderBy(name => name).ToArray();
        }

        /// <summary>
        /// Seeds a registration by hand with the crowdsourcing entry point and a 15-minute periodic
        /// trigger, so tests can check which registrations UpdateRegistration keeps or removes.
        /// </summary>
        static void Register(string name)
        {
            var builder = new BackgroundTaskBuilder();
            builder.Name = name;
            builder.TaskEntryPoint = EntryPoint;
            builder.SetTrigger(new TimeTrigger(15, false));
            builder.Register();
        }

        /// <summary>
        /// Always creates a missing container, so a trace never written reads as an empty array
        /// instead of null; each value is cast to string.
        /// </summary>
        static string[] Trace(string containerName)
        {
            return ApplicationData.Current.LocalSettings.CreateContainer(containerName, ApplicationDataCreateDisposition.Always).Values.Values.Cast<string>().ToArray();
        }

        [Fact]
        public void UpdateRegistration_WithConsent_RegistersTheThreeTasksOnce()
        {
            BackgroundTaskRegistrar.UpdateRegistration();
            // The second call shows that repeating the update adds no duplicate registrations.
            BackgroundTaskRegistrar.UpdateRegistration();

            var tasks = BackgroundTaskRegistration.AllTasks.Values.ToDictionary(task => task.Name);
            Assert.Equal(new[] { "Geofence", "GeofenceTimer", "LocationHistory" }, RegisteredNames());
            Assert.All(tasks.Values, task => Assert.Equal(EntryPoint, task.TaskEntryPoint));
            Assert.Equal(60u, ((TimeTrigger)tasks["LocationHistory"].Trigger).FreshnessTime);
            // Any GeofenceTimer freshness from 240 to 479 minutes passes, so the test pins only
            // the range.
            Assert.InRange(((TimeTrigger)tasks["GeofenceTimer"].Trigger).FreshnessTime, 240u, 479u);
            Assert.Equal(LocationTriggerType.Geofence, ((LocationTrigger)tasks["Geofence"].Trigger).TriggerType);
        }

        [Theory]
        [InlineData(false, true, true)]
        [InlineData(true, false, true)]
        [InlineData(true, true, false)]
        public void UpdateRegistration_WithoutFeatureConsentOrLocation_RemovesOnlyItsTasksAndTheGeofence(bool feature, bool consent, bool location)
        {
            // Clears the position the constructor set, so when location is false the device has no
            // position at all.
            Host.Reset();
            if (location)
            {
                Host.MoveDevice(47.6205, -122.3493);
            }
            StandardApp.Current.Model.Config.FeatureConfig.LocationCrowdsourcingEnabled = feature;
            StandardApp.Current.Model.Settings.LocationCrowdsourceState = consent ? LocationCrowdsourceState.UserConsent : LocationCrowdsourceState.UserDeclined;
            // "Other" is not one of the registrar's names and must survive every case.
            foreach (var name in new[] { "Geofence", "GeofenceTimer", "LocationHistory", "Other" })
            {
                Register(name);
            }
            // A geofence with the crowdsourcing id, centred at 0,0, which must be removed whenever
            // any one of the three conditions fails.
            GeofenceMonitor.Current.Geofences.Add(new Geofence("LocationCrowdsourceGeofence", new Geocircle(new BasicGeoposition(), 1000), MonitoredGeofenceStates.Exited, false));

            BackgroundTaskRegistrar.UpdateRegistration();

            Assert.Equal(new[] { "Other" }, RegisteredNames());
            Assert.Empty(GeofenceMonitor.Current.Geofences);
        }

        [Fact]
        public void UpdateRegistration_AccessDenied_RegistersAndRemovesNothing()
        {
            Host.BackgroundAccessDenied = true;
            BackgroundTaskRegistrar.UpdateRegistration();
            Assert.Empty(RegisteredNames());

            // Seeded by hand, then consent is declined; the registration survives, so with access
            // denied the update removes nothing either.
            Register("Geofence");
            StandardApp.Current.Model.Settings.LocationCrowdsourceState = LocationCrowdsourceState.UserDeclined;
            BackgroundTaskRegistrar.UpdateRegistration();
            Assert.Equal(new[] { "Geofence" }, RegisteredNames());
        }

        [Fact]
        public void UpdateRegistration_NewAppVersion_RegistersTheTasksAfresh()
        {
            BackgroundTaskRegistrar.UpdateRegistration();
            var before = BackgroundTaskRegistration.AllTasks.Keys.ToList();
            // Storing an older version than the running app's makes the next update unregister and
            // register again: still three tasks, but no key shared with the earlier ones.
            ApplicationData.Current.LocalSettings.Values["BackgroundTasksRegisteredAppVersion"] = "0.0.0.1";

            BackgroundTaskRegistrar.UpdateRegistration();

            Assert.Equal(3, RegisteredNames().Length);
            Assert.Empty(BackgroundTaskRegistration.AllTasks.Keys.Intersect(before));
        }

        [Fact]
        public async Task GeofenceTimer_PutsTheGeofenceAroundTheDevice()
        {
            BackgroundTaskRegistrar.UpdateRegistration();
            // Moved before the timer runs, so the geofence must be centred here and not at the
            // constructor's position.
            Host.MoveDevice(47.6097, -122.3422);

            await Host.RunRegisteredTaskAsync("GeofenceTimer");
            // The second run must replace the geofence, not add one, as Assert.Single below shows.
            await Host.RunRegisteredTaskAsync("GeofenceTimer");

            var geofence = Assert.Single(GeofenceMonitor.Current.Geofences);
            Assert.Equal("LocationCrowdsourceGeofence", geofence.Id);
            Assert.Equal(47.6097, geofence.Geoshape.Center.Latitude);
            Assert.Equal(-122.3422, geofence.Geoshape.Center.Longitude);
            Assert.Equal(MonitoredGeofenceStates.Exited, geofence.MonitoredStates);
        }

        [Fact]
        public async Task Geofence_AfterLeavingIt_AddsThePositionToTheTrace()
        {
            BackgroundTaskRegistrar.UpdateRegistration();
            // The geofence goes around the constructor's position; the test expects the move of
            // about 1.31 km to leave it, so the monitor holds an Exited report for it.
            await Host.RunRegisteredTaskAsync("GeofenceTimer");
            Host.MoveDevice(47.6097, -122.3422);

            await Host.RunRegisteredTaskAsync("Geofence");

            Assert.EndsWith(";47.6097;-122.3422", Assert.Single(Trace("LocationCrowdsourceTrace")));
            // A Geofence run writes only to the crowdsourcing trace, not to the history.
            Assert.Empty(Trace("LocationHistory"));
        }

        [Fact]
        public async Task Geofence_ReportOfAnotherGeofence_AddsNothing()
        {
            BackgroundTaskRegistrar.UpdateRegistration();
            // No GeofenceTimer run here; the 1.31 km move leaves this 100 m circle, so "Other"
            // gets an Exited report that must add nothing.
            GeofenceMonitor.Current.Geofences.Add(new Geofence("Other", new Geocircle(new BasicGeoposition { Latitude = 47.6205, Longitude = -122.3493 }, 100), MonitoredGeofenceStates.Exited, false));
            Host.MoveDevice(47.6097, -122.3422);

            await Host.RunRegisteredTaskAsync("Geofence");

            Assert.Empty(Trace("LocationCrowdsourceTrace"));
        }

        [Fact]
        public async Task LocationHistory_AddsThePositionToTheHistory()
        {
            BackgroundTaskRegistrar.UpdateRegistration();

            await Host.RunRegisteredTaskAsync("LocationHistory");
            await Host.RunRegisteredTaskAsync("LocationHistory");

            Assert.Equal(2, Trace("LocationHistory").Length);
            // Index 1 is the entry from the second run, at the constructor's position.
            Assert.EndsWith(";47.6205;-122.3493", Trace("LocationHistory")[1]);
        }

        sealed class EventRecorder : EventListener
        {
            public readonly List<string> Events = new List<string>();

            protected override void OnEventSourceCreated(EventSource eventSource)
            {
                if (eventSource.Name == "Maps-BackgroundTasks")
                {
                    // Verbose so that every event of the background tasks' source is recorded.
                    EnableEvents(eventSource, EventLevel.Verbose);
                }
            }

            protected override void OnEventWritten(EventWrittenEventArgs eventData)
            {
                // Records the name and the payload values, as in
                // "TraceBackgroundTaskCancelled:Unknown,Abort".
                Events.Add(eventData.EventName + ":" + string.Join(",", eventData.Payload));
            }
        }

        [Fact]
        public async Task CrowdsourcingTask_UnknownNameAndCancel_CompleteAndLogWithThePowerCheck()
        {
            var settings = ApplicationData.Current.LocalSettings;
            // A reset date of yesterday plus an existing metrics container set up the case in
            // which the power check resets the metrics.
            settings.Values["PowerUsageMetricsResetDate"] = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            settings.CreateContainer("PowerUsageMetrics", ApplicationDataCreateDisposition.Always);
            using (var recorder = new EventRecorder())
            {
                var instance = new HostedTaskInstance("Unknown", null);

                await instance.RunAsync(new CrowdsourcingBackgroundTask());
                // Cancelling after the run has finished still logs, so the task's Canceled handler
                // stays attached.
                instance.Cancel(BackgroundTaskCancellationReason.Abort);

                Assert.Equal(new[] { "TraceBackgroundTaskStart:Unknown", "TraceBackgroundTaskStop:Unknown", "TraceBackgroundTaskCancelled:Unknown,Abort" }, recorder.Events);
            }
            // The first run deleted the metrics container and moved the reset date to today.
            Assert.False(settings.Containers.ContainsKey("PowerUsageMetrics"));
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), settings.Values["PowerUsageMetricsResetDate"]);

            settings.CreateContainer("PowerUsageMetrics", ApplicationDataCreateDisposition.Always);
            // With the reset date now today, a second run leaves the new container in place.
            await new HostedTaskInstance("Unknown", null).RunAsync(new CrowdsourcingBackgroundTask());
            Assert.True(settings.Containers.ContainsKey("PowerUsageMetrics"));
        }

        [Fact]
        public async Task CrowdsourcingTask_LocationUnavailable_CompletesWithoutAGeofence()
        {
            Host.Reset();

            // Host.Reset removed the position, and this stub's GetGeopositionAsync then throws;
            // awaiting the run shows that no exception escapes it.
            await new HostedTaskInstance("GeofenceTimer", null).RunAsync(new CrowdsourcingBackgroundTask());

            Assert.Empty(GeofenceMonitor.Current.Geofences);
        }

        static void StoreConfigAndPlaces(string key)
        {
            var values = ApplicationData.Current.LocalSettings.Values;
            // In this stub's settings, writing null removes the key, so StoreConfigAndPlaces(null)
            // leaves no key stored.
            values["BingMapsKey"] = key;
            values["Culture"] = "en-US";
            var geocoding = new GeocodingWebService();
            geocoding.AddPlace("400 Broad St", 47.6205, -122.3493);
            geocoding.AddPlace("1st Ave & Pike St", 47.6097, -122.3422);
            // Requests to geocoding.example reach this service, which answers 401 without a key
            // and otherwise gives the nearest place's address.
            Host.InstallWebService("geocoding.example", geocoding);
        }

        [Fact]
        public async Task LiveTile_KnownPosition_ShowsTheNearestAddress()
        {
            StoreConfigAndPlaces("key");
            // About 37 m from "1st Ave & Pike St" and about 1.29 km from "400 Broad St", so the
            // first is nearest.
            Host.MoveDevice(47.6100, -122.3420);

            await new HostedTaskInstance("LiveTileUpdate", null).RunAsync(new LiveTileUpdateTask());

            // The & in the address is escaped as &amp; in the tile's XML.
            Assert.Contains("<text>1st Ave &amp; Pike St</text>", Host.TileXml);
        }

        [Fact]
        public async Task LiveTile_NoPositionOrNoAddress_LeavesTheTile()
        {
            // With no key the service refuses the request, so the tile stays empty even though the
            // device has a position.
            StoreConfigAndPlaces(null);
            await new HostedTaskInstance("LiveTileUpdate", null).RunAsync(new LiveTileUpdateTask());
            Assert.Null(Host.TileXml);

            // Reset also clears the settings, the web services and the position, so the config is
            // stored again but there is still no position.
            Host.Reset();
            StoreConfigAndPlaces("key");
            await new HostedTaskInstance("LiveTileUpdate", null).RunAsync(new LiveTileUpdateTask());
            Assert.Null(Host.TileXml);
        }
    }
}
