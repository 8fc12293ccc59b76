using System;
using System.Globalization;
using Windows.Storage;

namespace AppCore.Common
{
    public static class DevicePowerHelper
    {
        const string PowerUsageMetricsContainerName = "PowerUsageMetrics";

        const string PowerUsageMetricsResetDateSettingName = "PowerUsageMetricsResetDate";

        /// <summary>
        /// Clears the power usage metrics once a day: when the stored reset date is not today, the
        /// metrics container is deleted and today's date stored.
        /// </summary>
        public static void CheckForPowerUsageMetricsReset()
        {
            var settings = ApplicationData.Current.LocalSettings;
            string today = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            if (settings.Values[PowerUsageMetricsResetDateSettingName] as string != today)
            {
                settings.DeleteContainer(PowerUsageMetricsContainerName);
                settings.Values[PowerUsageMetricsResetDateSettingName] = today;
            }
        }
    }
}
