using System.Security;
using System.Threading.Tasks;
using AppCore.Services.Geocoding;
using Windows.Data.Xml.Dom;
using Windows.Devices.Geolocation;
using Windows.UI.Notifications;

namespace AppCore
{
    /// <summary>
    /// The app's live tile, showing the address where the user is.
    /// </summary>
    public static class LiveTile
    {
        const string TileTemplate = "<tile><visual><binding template=\"TileWide\"><text>{0}</text></binding></visual></tile>";

        /// <summary>
        /// Sends the tile the address of the position; when no address comes back the tile stays
        /// as it is.
        /// </summary>
        public static async Task SendTileUpdate(BasicGeoposition position, GeocodingService geocodingService)
        {
            string address = await geocodingService.ReverseGeocodeAsync(position);
            if (address == null)
            {
                return;
            }

            var content = new XmlDocument();
            content.LoadXml(string.Format(TileTemplate, SecurityElement.Escape(address)));
            TileUpdateManager.CreateTileUpdaterForApplication().Update(new TileNotification(content));
        }
    }
}
