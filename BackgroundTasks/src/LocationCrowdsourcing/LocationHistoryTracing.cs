using System.Globalization;
using System.Threading.Tasks;
using Windows.Devices.Geolocation;
using Windows.Storage;

namespace LocationCrowdsourcing
{
    /// <summary>
    /// The user's own location history, kept in LocalSettings.
    /// </summary>
    public static class LocationHistoryTracing
    {
        const string LocationHistoryContainerName = "LocationHistory";

        public static Task Trace()
        {
            return AddCurrentPosition(LocationHistoryContainerName);
        }

        /// <summary>
        /// Reads the position and adds "time;latitude;longitude" to the named LocalSettings
        /// container, keyed by its place in the trace.
        /// </summary>
        internal static async Task AddCurrentPosition(string containerName)
        {
            var position = await new Geolocator().GetGeopositionAsync();
            var point = position.Coordinate.Point.Position;
            var trace = ApplicationData.Current.LocalSettings.CreateContainer(containerName, ApplicationDataCreateDisposition.Always);
            trace.Values[trace.Values.Count.ToString(CultureInfo.InvariantCulture)] = string.Format(CultureInfo.InvariantCulture, "{0:o};{1};{2}", position.Coordinate.Timestamp, point.Latitude, point.Longitude);
        }
    }
}
