using System;
using System.Globalization;
using System.Text.Json;
using System.Threading.Tasks;
using DataTypes.MapSearch;
using Windows.Devices.Geolocation;
using Windows.Web.Http;

namespace AppCore.Services.Geocoding
{
    /// <summary>
    /// Calls the maps geocoding web service with the app's key, culture, market, region and form
    /// code.
    /// </summary>
    public class GeocodingService
    {
        const string ReverseGeocodingEndpoint = "https://geocoding.example/reverse?point={0},{1}&key={2}&culture={3}&market={4}&region={5}&form={6}";

        readonly SearchParameterModel parameters;

        public GeocodingService(SearchParameterModel parameters)
        {
            this.parameters = parameters;
        }

        /// <summary>
        /// Returns the address at the position, or null when the request fails.
        /// </summary>
        public async Task<string> ReverseGeocodeAsync(BasicGeoposition position)
        {
            try
            {
                // A missing setting becomes an empty parameter rather than throwing. Every value
                // is URL-escaped, so characters such as & cannot split the query.
                Func<string, string> escape = value => Uri.EscapeDataString(value ?? string.Empty);
                // The invariant culture keeps a decimal point in the coordinates, e.g. 47.6 rather
                // than 47,6 under a comma-decimal culture.
                string url = string.Format(CultureInfo.InvariantCulture, ReverseGeocodingEndpoint, position.Latitude, position.Longitude,
                    escape(parameters.BingMapsKey), escape(parameters.Culture), escape(parameters.Market), escape(parameters.UserRegion), escape(parameters.AppExFORMCode));

                using var httpClient = new HttpClient();
                using var response = await httpClient.SendRequestAsync(new HttpRequestMessage(HttpMethod.Get, new Uri(url)));
                if (response.StatusCode != HttpStatusCode.Ok)
                {
                    return null;
                }

                // Bad JSON or a missing "address" property throws here, and the catch below turns
                // it into null.
                using (var answer = JsonDocument.Parse(response.Content.ToString()))
                {
                    return answer.RootElement.GetProperty("address").GetString();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
