using System;
using Windows.ApplicationModel.Background;
using Windows.ApplicationModel.AppService;
using Windows.ApplicationModel;
using Windows.Foundation.Collections;

namespace WinStoreTasks
{
    public sealed partial class StoreConfigurationTask : IBackgroundTask, ISettingsContainer
    {
        BackgroundTaskDeferral _serviceDeferral = null;
        AppServiceConnection _appServiceConnection;

        /// <summary>
        /// The system calls this when the registered trigger fires. The taskInstance parameter
        /// identifies that particular run.
        /// The deferral keeps the task alive until a response is sent; it is completed in
        /// OnRequestReceived after the first request, or when the task is cancelled.
        /// </summary>
        public void Run(IBackgroundTaskInstance taskInstance)
        {
            taskInstance.Canceled += OnCanceled;
            _serviceDeferral = taskInstance.GetDeferral();

            AppServiceTriggerDetails details = taskInstance.TriggerDetails as AppServiceTriggerDetails;
            // Only connections for this app service name get a request handler; any other trigger
            // completes the deferral at once.
            if (details != null && details.Name == "microsoft-storeconfig")
            {
                _appServiceConnection = details.AppServiceConnection;
                _appServiceConnection.RequestReceived += OnRequestReceived;
            }
            else
            {
                _serviceDeferral.Complete();
            }
        }

        /// <summary>
        /// Completing the task deferral after one reply means each connection answers a single
        /// request.
        /// </summary>
        async private void OnRequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            var messageDeferral = args.GetDeferral();

            ValueSet returnData = new ValueSet();
            returnData.Add("MOID", GetMoId());
            returnData.Add("OEMID", GetOemId());
            returnData.Add("SCMID", GetScmId());
            returnData.Add("Platform", GetPlatform());
            returnData.Add("Architecture", GetArchitecture());
            returnData.Add("Hardware", GetHardware());
            returnData.Add("UrlSegment", GetUrlSegment());

            await args.Request.SendResponseAsync(returnData);

            messageDeferral.Complete();
            _serviceDeferral.Complete();
        }

        /// <summary>
        /// The JSON-blob MODiscoveryDatabase keeps its values in the app's LocalSettings.
        /// </summary>
        Windows.Storage.ApplicationDataContainer ISettingsContainer.GetContainer()
        {
            return Windows.Storage.ApplicationData.Current.LocalSettings;
        }

        private void OnCanceled(
            IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            _serviceDeferral.Complete();
        }

        /// <summary>
        /// Values are inserted without URL encoding, so they must not contain characters such as
        /// ampersands or equals signs.
        /// </summary>
        private static string s_UrlFormat = "moid={0}&oemid={1}&scmid={2}&platform={3}&architecture={4}&hardware={5}";

        private static string GetMoId()
        {
            MODiscoveryDatabaseClass databaseClass = new MODiscoveryDatabaseClass();
            return databaseClass.ActiveMoId;
        }

        private static string GetOemId()
        {
            return "";
        }
        private static string GetScmId()
        {
            return "";
        }
        private static string GetPlatform()
        {
            return "";
        }
        private static string GetArchitecture()
        {
            return "";
        }
        private static string GetHardware()
        {
            return "";
        }

        /// <summary>
        /// Return a url-based query string that apps will use to reach store for searching available app updates
        /// </summary>
        /// <returns>Url query string</returns>
        /// <example>moid=35843516A768CD&amp;oemid=F4D2D89422B411E49EF50024BE4FF016&amp;scmid=ID53761454_1D_ZZ&amp;platform=NT_AMD64_Desktop&amp;architecture=AMD64&amp;hardware=System_Product_Name</example>
        public static string GetUrlSegment()
        {
            // Each getter runs again here, so the MOID field and the MOID inside UrlSegment come
            // from separate database reads. With every other getter returning empty, an MOID of
            // 123 gives "moid=123&oemid=&scmid=&platform=&architecture=&hardware=".
            return String.Format(s_UrlFormat, GetMoId(), GetOemId(), GetScmId(), GetPlatform(), GetArchitecture(), GetHardware());
        }


    }
}
