/*
 * Sends a GET for an operator's configuration, with the operator id and device serial number
 * formatted into the query. A 200 reply is parsed into MOConfigurationResponse.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Web.Http;

namespace WinStoreTasks.MODiscovery
{
    internal class MOConfigurationRequest
    {
        static string endpoint = "https://discovery.example/MobileDiscoveryService/api/operatorconfigurations?moid={0}&deviceSerialNumber={1}&iccId=";

        public static async Task<MOConfigurationResponse> SendRequest(string moId, string imeiOrMeid)
        {
            HttpResponseMessage response = null;
            MOConfigurationResponse responseModel = null;

            try
            {
                string url = String.Format(endpoint, moId, imeiOrMeid);

                var request = new HttpRequestMessage(HttpMethod.Get, new Uri(url));

                // Each request carries a fresh GUID as its tracking header.
                request.Headers.Add("x-ms-tracking-id", Guid.NewGuid().ToString());

                using var httpClient = new HttpClient();
                response = await httpClient.SendRequestAsync(request);

                // Any other status, a network failure or a body that fails to parse leaves
                // responseModel null, because the catch swallows every exception.
                if (response.StatusCode == Windows.Web.Http.HttpStatusCode.Ok)
                {
                    responseModel = new MOConfigurationResponse(response.Content.ToString());
                }
            }
            catch
            {
            }
            finally
            {
                response?.Dispose();
            }

            return responseModel;
        }
    }
}
