// Stand-in for the host's side of Windows (the OS that installs the device, runs background tasks
// and serves the network): what the example and the tests call to set up the device and services
// and to run a task. It is not an API of Windows itself.
using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Windows.ApplicationModel.Background;
using Windows.Devices.Geolocation;
using Windows.Devices.Geolocation.Geofencing;
using Windows.Devices.Sms;
using Windows.Networking.NetworkOperators;
using Windows.Storage;
using Windows.UI.Notifications;

namespace Stubs
{
    public static class Host
    {
        /// <summary>
        /// Back to a new device: no settings, modem, position, geofences, registrations, background
        /// access, tile or web services.
        /// </summary>
        public static void Reset()
        {
            ApplicationData.Current.ClearAsync().Wait();
            MobileBroadbandModem.Installed = null;
            Windows.Web.Http.HttpClient.Services.Clear();
            BackgroundExecutionManager.RemoveAccess();
            BackgroundExecutionManager.AccessDenied = false;
            GeofenceMonitor.Current.Reset();
            TileUpdateManager.Shown = null;
        }

        /// <summary>
        /// Installs the phone's modem with a SIM; ready says whether it reports DeviceReady.
        /// </summary>
        public static void InstallModem(string iccId, string imsi, string mobileEquipmentId, CellularClass cellularClass, bool ready, params string[] telephoneNumbers)
        {
            MobileBroadbandModem.Installed = new MobileBroadbandModem(new MobileBroadbandDeviceInformation
            {
                SimIccId = iccId,
                SubscriberId = imsi,
                MobileEquipmentId = mobileEquipmentId,
                CellularClass = cellularClass,
                NetworkDeviceStatus = ready ? NetworkDeviceStatus.DeviceReady : NetworkDeviceStatus.DeviceNotReady,
                TelephoneNumbers = telephoneNumbers
            });
        }

        /// <summary>
        /// Serves the requests to that host name with the in-process service.
        /// </summary>
        public static void InstallWebService(string hostName, HttpMessageHandler service)
        {
            Windows.Web.Http.HttpClient.Services[hostName] = service;
        }

        /// <summary>
        /// The user's choice in the system settings: when true, requests for background access are
        /// denied.
        /// </summary>
        public static bool BackgroundAccessDenied
        {
            get
            {
                return BackgroundExecutionManager.AccessDenied;
            }
            set
            {
                BackgroundExecutionManager.AccessDenied = value;
            }
        }

        public static void MoveDevice(double latitude, double longitude)
        {
            GeofenceMonitor.Current.MoveTo(new BasicGeoposition { Latitude = latitude, Longitude = longitude });
        }

        /// <summary>
        /// The XML of the notification that the app's tile shows, or null.
        /// </summary>
        public static string TileXml
        {
            get
            {
                return TileUpdateManager.Shown == null ? null : TileUpdateManager.Shown.Content.GetXml();
            }
        }

        /// <summary>
        /// Runs the registered task of that name: creates its entry point class, found in the
        /// assembly named after the entry point's namespace, and waits for it to finish.
        /// </summary>
        public static Task RunRegisteredTaskAsync(string name)
        {
            var registration = BackgroundTaskRegistration.AllTasks.Values.Single(r => r.Name == name);
            string entryPoint = registration.TaskEntryPoint;
            Type type = Assembly.Load(entryPoint.Substring(0, entryPoint.LastIndexOf('.'))).GetType(entryPoint, true);
            return new HostedTaskInstance(registration, null).RunAsync((IBackgroundTask)Activator.CreateInstance(type));
        }
    }

    /// <summary>
    /// One run of a background task.
    /// </summary>
    public sealed class HostedTaskInstance : IBackgroundTaskInstance
    {
        private BackgroundTaskDeferral _deferral;

        /// <summary>
        /// A run of a task that is not registered by the app, such as an app service.
        /// </summary>
        public HostedTaskInstance(string name, object triggerDetails)
            : this(new BackgroundTaskRegistration(name, null, null), triggerDetails)
        {
        }

        internal HostedTaskInstance(BackgroundTaskRegistration task, object triggerDetails)
        {
            Task = task;
            TriggerDetails = triggerDetails;
        }

        public BackgroundTaskRegistration Task { get; }

        public object TriggerDetails { get; }

        public event BackgroundTaskCanceledEventHandler Canceled;

        public BackgroundTaskDeferral GetDeferral()
        {
            if (_deferral == null)
            {
                _deferral = new BackgroundTaskDeferral();
            }
            return _deferral;
        }

        /// <summary>
        /// Runs the task; the result completes with the deferral the task took, or at once when it
        /// took none.
        /// </summary>
        public System.Threading.Tasks.Task RunAsync(IBackgroundTask task)
        {
            task.Run(this);
            return _deferral == null ? System.Threading.Tasks.Task.CompletedTask : _deferral.Completion;
        }

        public void Cancel(BackgroundTaskCancellationReason reason)
        {
            var canceled = Canceled;
            if (canceled != null)
            {
                canceled(this, reason);
            }
        }
    }
}
