using Windows.Storage;

namespace AppCore
{
    /// <summary>
    /// The app's configuration that its background tasks need, which the app leaves in
    /// LocalSettings.
    /// </summary>
    public class BackgroundTaskConfigModel
    {
        public string BingMapsKey { get; set; }
        public string AppExFORMCode { get; set; }
        public string Culture { get; set; }
        public string Market { get; set; }
        public string UserRegion { get; set; }

        public void LoadFromSettings()
        {
            var values = ApplicationData.Current.LocalSettings.Values;
            BingMapsKey = values["BingMapsKey"] as string;
            AppExFORMCode = values["AppExFORMCode"] as string;
            Culture = values["Culture"] as string;
            Market = values["Market"] as string;
            UserRegion = values["UserRegion"] as string;
        }
    }
}
