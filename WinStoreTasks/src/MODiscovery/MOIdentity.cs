/*
 * Identifies the mobile operator from card data by posting a JSON request and reading the operator
 * id back. Identify builds an MOIdentityRequest and SendRequest posts it. Only a reply carrying an
 * operator id sets IdentificationSuccess and Moid; otherwise both keep their earlier values.
 */
using Newtonsoft.Json;
using System;
using System.Text;
using System.Threading.Tasks;
using Windows.Web.Http;

namespace WinStoreTasks.MODiscovery
{
    internal class MOIdentity
    {
        static string endpoint = "https://discovery.example/MobileDiscoveryService/api/operatoridentifications";

        public MOIdentity()
        {
            IdentificationSuccess = false;
        }

        public string Moid { get; set; }
        public string IdentityVersion { get; set; }
        public bool IdentificationSuccess { get; set; }

        public async Task Identify(UICCRawData data)
        {
            // The request constructor throws for a radio type other than GSM or CDMA. That
            // exception leaves Identify, because it is raised outside SendRequest's try.
            MOIdentityRequest request = new MOIdentityRequest(data);
            MOIdentityResponse response = await SendRequest(request);

            if (response != null && response.Moid != null)
            {
                IdentificationSuccess = true;
                Moid = response.Moid;
            }
        }

        public async Task<MOIdentityResponse> SendRequest(MOIdentityRequest request)
        {
            MOIdentityResponse responseModel = null;

            try
            {
                string requestJson = JsonConvert.SerializeObject(request);

                var httpRequest = new HttpRequestMessage(HttpMethod.Post, new Uri(endpoint));
                // The body is the serialized request, sent as UTF-8 JSON.
                httpRequest.Content = new HttpStringContent(requestJson, Windows.Storage.Streams.UnicodeEncoding.Utf8, "application/json");
                httpRequest.Headers.Add("x-ms-tracking-id", Guid.NewGuid().ToString());

                using var httpClient = new HttpClient();
                using var response = await httpClient.SendRequestAsync(httpRequest);

                // Non-200 replies, failures and unparsable bodies all end as a null result.
                if (response.StatusCode == Windows.Web.Http.HttpStatusCode.Ok)
                {
                    responseModel = new MOIdentityResponse(response.Content.ToString());
                }
            }
            catch
            {
            }

            return responseModel;
        }
    }
}
