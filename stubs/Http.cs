// Stand-in for Windows.Web.Http: each request is handed on to System.Net.Http, through the
// in-process web service that the host installed for the request's host name (see Host.cs).
// Nothing leaves the machine: a request to a host with no service installed fails.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Windows.Web.Http
{
    public enum HttpStatusCode
    {
        Ok = 200,
        BadRequest = 400,
        Unauthorized = 401,
        NotFound = 404
    }

    public sealed class HttpMethod
    {
        private HttpMethod(string method)
        {
            Method = method;
        }

        public static HttpMethod Get { get; } = new HttpMethod("GET");

        public static HttpMethod Post { get; } = new HttpMethod("POST");

        public string Method { get; }
    }

    public interface IHttpContent
    {
    }

    /// <summary>
    /// A text body; ToString gives the text.
    /// </summary>
    public sealed class HttpStringContent : IHttpContent
    {
        private readonly string _content;

        public HttpStringContent(string content, Windows.Storage.Streams.UnicodeEncoding encoding, string mediaType)
        {
            _content = content;
            MediaType = mediaType;
        }

        public string MediaType { get; }

        public override string ToString()
        {
            return _content;
        }
    }

    public sealed class HttpRequestMessage
    {
        public HttpRequestMessage(HttpMethod method, Uri uri)
        {
            Method = method;
            RequestUri = uri;
        }

        public HttpMethod Method { get; }

        public Uri RequestUri { get; }

        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public IHttpContent Content { get; set; }
    }

    /// <summary>
    /// The body is already read into a string, so Dispose has nothing to release.
    /// </summary>
    public sealed class HttpResponseMessage : IDisposable
    {
        internal HttpResponseMessage(HttpStatusCode statusCode, IHttpContent content)
        {
            StatusCode = statusCode;
            Content = content;
        }

        public HttpStatusCode StatusCode { get; }

        public IHttpContent Content { get; }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Each request opens and closes its own invoker, so Dispose has nothing to release.
    /// </summary>
    public sealed class HttpClient : IDisposable
    {
        internal static readonly Dictionary<string, HttpMessageHandler> Services = new Dictionary<string, HttpMessageHandler>(StringComparer.OrdinalIgnoreCase);

        public async Task<HttpResponseMessage> SendRequestAsync(HttpRequestMessage request)
        {
            HttpMessageHandler service;
            if (!Services.TryGetValue(request.RequestUri.Host, out service))
            {
                throw new HttpRequestException("No route to " + request.RequestUri.Host);
            }

            var outgoing = new System.Net.Http.HttpRequestMessage(new System.Net.Http.HttpMethod(request.Method.Method), request.RequestUri);
            foreach (var header in request.Headers)
            {
                outgoing.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            var content = request.Content as HttpStringContent;
            if (content != null)
            {
                outgoing.Content = new StringContent(content.ToString(), System.Text.Encoding.UTF8, content.MediaType);
            }

            using (var invoker = new HttpMessageInvoker(service, false))
            using (var response = await invoker.SendAsync(outgoing, CancellationToken.None))
            {
                string body = await response.Content.ReadAsStringAsync();
                return new HttpResponseMessage((HttpStatusCode)response.StatusCode, new HttpStringContent(body, Windows.Storage.Streams.UnicodeEncoding.Utf8, "application/json"));
            }
        }

        public void Dispose()
        {
        }
    }
}
