using System;
using AppCore;
using DataTypes;
using DataTypes.MapSearch;
using Windows.ApplicationModel.Background;

namespace BackgroundTasks
{
    /// <summary>
    /// Update user location tile on device lock screen if needed.
    /// </summary>
    public sealed class LiveTileUpdateTask : IBackgroundTask
    {
        /// <summary>
        /// Entry to background tasks: Live tile update.
        /// </summary>
        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            // Reads the position the geofence monitor already holds instead of starting a new
            // location request.
            var position = Windows.Devices.Geolocation.Geofencing.GeofenceMonitor.Current.LastKnownGeoposition;
            // Returns before taking a deferral, so with no known position the tile is left
            // unchanged.
            if (position == null)
            {
                // No position to check.
                return;
            }

            var deferral = taskInstance.GetDeferral();

            // Get config.
            var backgroundConfigModel = new BackgroundTaskConfigModel();
            // Config is loaded from stored settings because the background task runs without the
            // app model.
            backgroundConfigModel.LoadFromSettings();

            var geocodingService = new AppCore.Services.Geocoding.GeocodingService(new SearchParameterModel()
            {
                BingMapsKey = backgroundConfigModel.BingMapsKey,
                AppExFORMCode = backgroundConfigModel.AppExFORMCode,
                Culture = backgroundConfigModel.Culture,
                Market = backgroundConfigModel.Market,
                UserRegion = backgroundConfigModel.UserRegion,
                Ready = true
            });

            try
            {
                await LiveTile.SendTileUpdate(position.Coordinate.Point.Position, geocodingService);
            }
            catch (Exception)
            {
                // A failed update leaves the tile as it is; the deferral is still completed.
            }
            deferral.Complete();
        }
    }
}
