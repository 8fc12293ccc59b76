// Stand-in for the maps app's geocoding web service, which cannot be had here: an in-process
// handler holding the places the host hands it, answering a reverse-geocoding request with the
// address of the nearest place.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Geolocation;
using Windows.Devices.Geolocation.Geofencing;

namespace Stubs
{
    public sealed class GeocodingWebService : HttpMessageHandler
    {
        private readonly List<KeyValuePair<string, BasicGeoposition>> _places = new List<KeyValuePair<string, BasicGeoposition>>();

        public void AddPlace(string address, double latitude, double longitude)
        {
            _places.Add(new KeyValuePair<string, BasicGeoposition>(address, new BasicGeoposition { Latitude = latitude, Longitude = longitude }));
        }

        /// <summary>
        /// GET .../reverse?point=LAT,LON&amp;key=KEY: refused without a key, 404 when no place is
        /// known, else {"address": nearest place's address}.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var query = System.Web.HttpUtility.ParseQueryString(request.RequestUri.Query);
            if (string.IsNullOrEmpty(query["key"]))
            {
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.Unauthorized));
            }

            string[] point = (query["point"] ?? "").Split(',');
            double latitude, longitude;
            if (point.Length != 2
                || !double.TryParse(point[0], NumberStyles.Float, CultureInfo.InvariantCulture, out latitude)
                || !double.TryParse(point[1], NumberStyles.Float, CultureInfo.InvariantCulture, out longitude))
            {
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.BadRequest));
            }
            if (_places.Count == 0)
            {
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound));
            }

            var position = new BasicGeoposition { Latitude = latitude, Longitude = longitude };
            var nearest = _places.OrderBy(p => GeofenceMonitor.DistanceInMeters(p.Value, position)).First();
            return Task.FromResult(MobileOperatorDiscoveryService.Json(new { address = nearest.Key }));
        }
    }
}
