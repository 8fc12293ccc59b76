using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Geolocation;
using Windows.Devices.Geolocation.Geofencing;

namespace LocationCrowdsourcing
{
    /// <summary>
    /// Keeps the one location crowdsourcing geofence, whose exit fires the Geofence task.
    /// </summary>
    public static class GeofenceManager
    {
        const string LocationCrowdsourceGeofenceId = "LocationCrowdsourceGeofence";

        const double LocationCrowdsourceGeofenceRadiusInMeters = 1000;

        /// <summary>
        /// Replaces the geofence by a circle around the current position, monitored for exit.
        /// </summary>
        public static async Task CreateLocationCrowdsourceGeofence()
        {
            var position = await new Geolocator().GetGeopositionAsync();
            RemoveLocationCrowdsourceGeofence();
            var circle = new Geocircle(position.Coordinate.Point.Position, LocationCrowdsourceGeofenceRadiusInMeters);
            GeofenceMonitor.Current.Geofences.Add(new Geofence(LocationCrowdsourceGeofenceId, circle, MonitoredGeofenceStates.Exited, false));
        }

        public static void RemoveLocationCrowdsourceGeofence()
        {
            foreach (var geofence in GeofenceMonitor.Current.Geofences.Where(geofence => geofence.Id == LocationCrowdsourceGeofenceId).ToList())
            {
                GeofenceMonitor.Current.Geofences.Remove(geofence);
            }
        }
    }
}
