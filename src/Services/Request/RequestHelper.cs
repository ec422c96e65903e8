/*
 * Builds the HTTP pieces the request layer uses: URIs from an endpoint and base URL, clients with
 * a timeout and a JSON Accept header, and request messages with an auth header and an optional
 * JSON body. GetHttpClient creates its client through CreateHandler, which may send every request
 * to a server named in an environment variable. BuildRequest can log the request headers through
 * the logger resolved from Locator, masking sensitive values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Zalraria.Services.Logger;
using Zalraria.ViewModels.Base;

namespace Zalraria.Services.Request
{
    public static class RequestHelper
    {
        /// <summary>
        /// Relative endpoint paths, in the same form BuildPath takes, for other code to match
        /// against. The list is public and mutable.
        /// </summary>
        public static List<string> SpecialEndpoints = new List<string>
        {
            "eventos_app/track_ecometrics_events.json",
            "clientes/update_app_version.json",
            "clientes/save_firebase_token.json"
        };

        /// <summary>
        /// TrackRequest logs the values of these headers as ***. A header counts as sensitive only
        /// if its name exactly matches one of these strings.
        /// </summary>
        static readonly string[] SensitiveHeaders = { "apiKey", "X-ApiKey", "X-zalraria-token" };

        public static Uri BuildPath(string endpoint, string query = "", string baseUrl = "https://app.example")
        {
            var u = new UriBuilder(baseUrl);

            if (baseUrl.Equals("https://app.example"))
            {
                u.Path = $"api/{endpoint}";
            }
            else if (baseUrl.Equals("https://core.spreedly.com/"))
            {
                u.Path = $"v1/{endpoint}";
            }
            else
            {
                u.Path = endpoint;
            }

            u.Query = query;

            return u.Uri;
        }

        /// <summary>
        /// The timeout is in seconds; the default of 60 allows one minute per request.
        /// </summary>
        public static HttpClient GetHttpClient(int timeout = 60)
        {
            var httpClient = new HttpClient(CreateHandler());
            ResetHttpClient(ref httpClient, timeout);

            return httpClient;
        }

        /// <summary>
        /// With the setting ZALRARIA_SERVER (a base such as http://127.0.0.1:5080) every request is
        /// sent to that server, keeping its path and query; unset, requests go where they were built.
        /// </summary>
        public static HttpMessageHandler CreateHandler()
        {
            // The variable is read each time a handler is created, so a change affects only
            // clients created afterwards.
            var server = System.Environment.GetEnvironmentVariable("ZALRARIA_SERVER");
            return string.IsNullOrEmpty(server) ? new HttpClientHandler() : (HttpMessageHandler)new ServerRedirectHandler(new Uri(server));
        }

        class ServerRedirectHandler : DelegatingHandler
        {
            readonly Uri _server;

            public ServerRedirectHandler(Uri server) : base(new HttpClientHandler())
            {
                _server = server;
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                request.RequestUri = new Uri(_server, request.RequestUri.PathAndQuery);
                return base.SendAsync(request, cancellationToken);
            }
        }

        /// <summary>
        /// Clear removes every default header, including Accept, before the JSON Accept header is
        /// added back, so repeated calls leave exactly one Accept value. HttpClient throws if
        /// Timeout is changed after its first request, so this must run before the client is used.
        /// </summary>
        public static void ResetHttpClient(ref HttpClient httpClient, int timeout = 60)
        {
            httpClient.Timeout = TimeSpan.FromSeconds(timeout);
            httpClient.DefaultRequestHeaders.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        /// <summary>
        /// At most one auth header is added per request; Token sends the user's token and None
        /// sends no credentials.
        /// </summary>
        static void SetRequestHeaders(ref HttpRequestMessage httpRequest, AuthMethodType authMethod)
        {
            const string apiKey = "API_KEY_PLACEHOLDER";
            if (authMethod == AuthMethodType.ApiKey)
            {
                httpRequest.Headers.Add("apiKey", apiKey);
            }
            else if (authMethod == AuthMethodType.RaygunApiKey)
            {
                httpRequest.Headers.Add("X-ApiKey", "RAYGUN_API_KEY_PLACEHOLDER");
            }
            else if (authMethod == AuthMethodType.Token)
            {
                // With fake services enabled, a fixed token value is sent instead of the stored
                // access token.
                if (AppSettings.UseFakeServices)
                {
                    httpRequest.Headers.Add("X-zalraria-token", "FAKE_ACCESS_TOKEN_PLACEHOLDER");
                }
                else 
                {
                    httpRequest.Headers.Add("X-zalraria-token", AppSettings.AccessToken);
                }
            }
        }

        public static HttpRequestMessage BuildRequest(HttpMethod method, Uri uri, AuthMethodType authMethod = AuthMethodType.None, string content = null, bool trackHeaders = false, bool usesZalrariaBaseUrl = true)
        {
            var r = new HttpRequestMessage {
                RequestUri = uri,
                Method = method
            };

            // The auth header is set before tracking, so the logged headers include it, masked.
            SetRequestHeaders(ref r, authMethod);

            if (trackHeaders)
            {
                // Only the path is passed, so query strings never reach the log.
                TrackRequest(ref r, uri.AbsolutePath);
            }

            // HttpMethod compares by method name, so a GET request never gets a body. Other
            // methods get one only when content is non-empty.
            if (method != HttpMethod.Get)
            {
                if (!string.IsNullOrEmpty(content))
                {
                    r.Content = new StringContent(content, Encoding.UTF8, "application/json");
                }
            }

            return r;
        }

        public static void TrackRequest(ref HttpRequestMessage request, string shortenedUri)
        {
            var loggerService = Locator.Instance.Resolve<ILoggerService>();

            // Accept is set on the client's default headers, not on the request. So a request
            // built here with AuthMethodType.None has no headers at this point and takes the
            // warning branch.
            if (request.Headers?.Count() > 0)
            {
                var listHeaders = request.Headers.ToArray();
                var headersCustomData = new List<string>();

                foreach (var header in listHeaders)
                {
                    if (header.Value.Count() > 0)
                    {
                        // Only the first value of each header is logged.
                        var value = SensitiveHeaders.Contains(header.Key) ? "***" : header.Value.First();
                        headersCustomData.Add($"{header.Key}: {value}");
                    }
                    else
                    {
                        headersCustomData.Add($"{header.Key}: null");
                    }
                }

                loggerService.Trace($"POST header data {shortenedUri}", new LoggerData { Level = "info", Type = "request", CustomData = headersCustomData });
            }
            else
            {
                loggerService.Trace($"POST request {shortenedUri} without headers", new LoggerData { Level = "warning", Type = "request" });
            }
        }
    }
}
