/*
 * Sends GET, POST and PUT calls to a JSON HTTP API and turns the response bodies into typed
 * objects with Newtonsoft.Json. Each public method builds a URI through RequestHelper, then passes
 * a send-and-parse lambda to HttpInvoker, which logs the target and runs the lambda under a Polly
 * policy chosen from the registry by request path. Each lambda times its send for the logger and
 * hands the response to HandleResponse, which turns failure statuses and error bodies into
 * exceptions before the text is deserialized. All calls share one HttpClient and the two
 * serializer settings built in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Zalraria.Converters;
using Zalraria.Services.Logger;
using Zalraria.Services.Models;
using Zalraria.Services.Request.Exceptions;
using Newtonsoft.Json;
using Polly;
using Polly.Registry;

namespace Zalraria.Services.Request
{
    public class RequestService : IRequestService
    {
        /// <summary>
        /// Created once when the service is built and reused by every request this instance sends.
        /// </summary>
        private readonly HttpClient _httpClient = RequestHelper.GetHttpClient(60);
        /// <summary>
        /// Outgoing bodies use camelCase names, drop nulls, write UTC dates and apply
        /// StringToBooleanConverter; TypeNameHandling.Auto writes a $type entry only where an
        /// object's runtime type differs from its declared type.
        /// </summary>
        private readonly JsonSerializerSettings _jsonSettings;
        /// <summary>
        /// Matches the request settings except TypeNameHandling.None, so $type entries in a
        /// response do not pick the type that is built; only TResult decides it.
        /// </summary>
        private readonly JsonSerializerSettings _responseJsonSettings;
        private ILoggerService _loggerService;
        private IReadOnlyPolicyRegistry<string> _policyLocator;

        public RequestService(
            ILoggerService loggerService,
            IReadOnlyPolicyRegistry<string> policyLocator)
        {
            _jsonSettings = new JsonSerializerSettings
            {
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
                TypeNameHandling = TypeNameHandling.Auto,
                Converters =
                {
                    new StringToBooleanConverter()
                }
            };
            _responseJsonSettings = new JsonSerializerSettings
            {
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
                TypeNameHandling = TypeNameHandling.None,
                Converters =
                {
                    new StringToBooleanConverter()
                }
            };
            _loggerService = loggerService;
            _policyLocator = policyLocator;
        }

        /// <summary>
        /// The log line holds host plus path and query, without scheme or port: a URI with host h
        /// and path /api/x?id=1 logs "API call to h/api/x?id=1". The policy is chosen from the path
        /// alone, plus data when the caller supplies it.
        /// </summary>
        private async Task<T> HttpInvoker<T>(Uri origin, Func<Context, CancellationToken, Task<T>> action,
            object data = null)
        {
            var originString = $"{origin.DnsSafeHost}{origin.PathAndQuery}";
            _loggerService.Trace($"API call to {originString}",
                new LoggerData
                {
                    Level = "debug",
                    Type = "request"
                });

            var policy = GetPolicyWrap(origin.AbsolutePath, data);

            // Each call starts a new Polly context with "retry" set to 0, so nothing carries over
            // between calls. CancellationToken.None means callers cannot cancel; the ct the lambda
            // receives is whatever the policy passes in.
            var result = await policy.ExecuteAsync((context, ct) => action(context, ct),
                new Dictionary<string, object>
                {
                    {"retry", 0}
                }, CancellationToken.None);
            return result;
        }

        /// <summary>
        /// Maps a request path to a registry key. If the key is not registered, the registry's Get
        /// throws, so every name used here must be registered at startup.
        /// </summary>
        private AsyncPolicy GetPolicyWrap(string absolutePath, object data = null)
        {
            AsyncPolicy policy;
            switch (absolutePath)
            {
                // Paths must match exactly, including the ".json" suffix; any other path, or a
                // different casing, falls through to the general ZalrariaAPIWrapPolicy.
                case "/api/scooters/execute_commands.json":
                    // Only PostAsync passes data. GET and PUT calls to this path therefore always
                    // get ExecuteCommandsPolicy, and a body of any other type also falls to it.
                    var model = data as ScooterControllerRequest;
                    if (model != null && model.IsDuplo)
                    {
                        policy = _policyLocator.Get<AsyncPolicy>("ExecuteCommandsDuploPolicy");                        
                    }
                    else
                    {
                        
                        policy = _policyLocator.Get<AsyncPolicy>("ExecuteCommandsPolicy");                        
                    }

                    break;
                case "/api/viajes/finish.json":
                    policy = _policyLocator.Get<AsyncPolicy>("FinishRidePolicy");
                    break;
                case "/api/viajes/start.json":
                    policy = _policyLocator.Get<AsyncPolicy>("StartRidePolicy");
                    break;
                default:
                    policy = _policyLocator.Get<AsyncPolicy>("ZalrariaAPIWrapPolicy");
                    break;
            }

            return policy;
        }

        public Task<TResult> GetAsync<TResult>(string endpoint, string query = null, AuthMethodType authMethod = AuthMethodType.Token, string baseUrl = "")

        {
            Uri uri;
            // With no baseUrl, RequestHelper's default base is used; with one, a missing query is
            // passed as an empty string so the three-argument overload can be called.
            if (string.IsNullOrEmpty(baseUrl))
            {
                uri = string.IsNullOrEmpty(query) ? RequestHelper.BuildPath(endpoint) : RequestHelper.BuildPath(endpoint, query);
            }
            else
            {
                uri = string.IsNullOrEmpty(query) ? RequestHelper.BuildPath(endpoint, "", baseUrl) : RequestHelper.BuildPath(endpoint, query,baseUrl);
            }
            return HttpInvoker(uri, async (context, ct) =>
            {
                // The message is built inside the lambda so every policy attempt sends a fresh
                // HttpRequestMessage; HttpClient refuses to send the same message twice.
                var requestMessage =
                    RequestHelper.BuildRequest(HttpMethod.Get, uri, authMethod, usesZalrariaBaseUrl: false);

                var stopwatch = Stopwatch.StartNew();
                // Only the send is timed, not reading or parsing the body.
                var response = await _httpClient.SendAsync(requestMessage, ct);
                stopwatch.Stop();
                _loggerService.MeasureNetworkCalls(stopwatch.ElapsedMilliseconds, "GET", endpoint);

                var responseString = await HandleResponse(response);



                return JsonConvert.DeserializeObject<TResult>(responseString, _responseJsonSettings);
            });
        }

        public Task<TResult> PostAsync<TResult>(string endpoint, TResult data,
            AuthMethodType authMethod = AuthMethodType.Token)
        {
           return PostAsync<TResult, TResult>(endpoint, data, authMethod);
        }

        public Task<TResult> PostAsync<TRequest, TResult>(string endpoint, TRequest data,
            AuthMethodType authMethod = AuthMethodType.Token)
        {
            var uri = RequestHelper.BuildPath(endpoint);
            // Serialization runs inside the lambda, so it is repeated on each policy attempt.
            return HttpInvoker(uri, async (context, ct) =>
            {
                string json;
                if (uri.AbsolutePath == "/api/scooters/execute_commands.json")
                {
                    var scooterControllerRequest = data as ScooterControllerRequest;
                    if (scooterControllerRequest != null && scooterControllerRequest.IsDuplo)
                    {
                        json = await Task.Run(() => JsonConvert.SerializeObject(scooterControllerRequest, _jsonSettings));
                    }
                    else
                    {
                        json = await Task.Run(() => JsonConvert.SerializeObject(data, _jsonSettings));
                    }
                }
                else
                {
                    json = await Task.Run(() => JsonConvert.SerializeObject(data, _jsonSettings));
                }


                // Matches the raw endpoint string exactly, not the built URI, against
                // RequestHelper.SpecialEndpoints; the result becomes BuildRequest's last argument.
                var isSpecialEndpoint = RequestHelper.SpecialEndpoints.Where(x => x == endpoint).Count() > 0;
                var requestMessage = RequestHelper.BuildRequest(HttpMethod.Post, uri, authMethod, json,
                    isSpecialEndpoint);
                // The name is the text after the last '/': "users/sign_up.json" gives
                // "sign_up.json". Names containing "login" or "sign_up" are logged without the
                // JSON body; all others attach it as CustomData.
                var requestNameParts = endpoint.Split('/').Last();
                if (requestNameParts.Contains("login") || requestNameParts.Contains("sign_up"))
                {
                    _loggerService.Trace($"POST request data {requestNameParts}",
                        new LoggerData
                        {
                            Level = "info",
                            Type = "request"
                        });
                }
                else
                {
                    _loggerService.Trace($"POST request data {requestNameParts}",
                        new LoggerData
                        {
                            Level = "info",
                            Type = "request",
                            CustomData = new List<string>
                            {
                                json
                            }
                        });
                }

                var stopwatch = Stopwatch.StartNew();
                var rawResponse = await _httpClient.SendAsync(requestMessage, ct);
                stopwatch.Stop();
                _loggerService.MeasureNetworkCalls(stopwatch.ElapsedMilliseconds, "POST", endpoint);

                // Passing data as the third argument lets GetPolicyWrap read IsDuplo on
                // execute_commands calls.
                var contentString = await HandleResponse(rawResponse);

                return JsonConvert.DeserializeObject<TResult>(contentString, _responseJsonSettings);
            }, data);
        }

        public Task<TResult> PutAsync<TResult>(string endpoint, TResult data,
            AuthMethodType authMethod = AuthMethodType.Token)
        {
            return PutAsync<TResult, TResult>(endpoint, data, authMethod);
        }

        public Task<TResult> PutAsync<TRequest, TResult>(string endpoint, TRequest data,
            AuthMethodType authMethod = AuthMethodType.Token)
        {
            var uri = RequestHelper.BuildPath(endpoint);
            // No data is passed here, so the policy depends on the path alone.
            return HttpInvoker(uri, async (context, ct) =>
            {
                // The body is serialized on a thread-pool thread with the request settings, as in
                // PostAsync.
                var json = await Task.Run(() => JsonConvert.SerializeObject(data, _jsonSettings));
                var requestMessage = RequestHelper.BuildRequest(HttpMethod.Put, uri, authMethod, json);
                var stopwatch = Stopwatch.StartNew();
                var rawResponse = await _httpClient.SendAsync(requestMessage, ct);
                stopwatch.Stop();
                _loggerService.MeasureNetworkCalls(stopwatch.ElapsedMilliseconds, "PUT", endpoint);

                var contentString = await HandleResponse(rawResponse);

                return JsonConvert.DeserializeObject<TResult>(contentString, _responseJsonSettings);
            });
        }

        /// <summary>
        /// The whole body is read as text first so the same string can be logged, parsed as an
        /// error or returned. A failed response whose body is not valid JSON throws from the
        /// deserializer rather than from the branches below.
        /// </summary>
        private async Task<string> HandleResponse(HttpResponseMessage response)
        {
            var responseString = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                _loggerService.Trace($"Error response: {responseString}", new LoggerData
                {
                    Level = "error",
                    Type = "request",
                    CustomData = new List<string>
                    {
                        responseString
                    }
                });
                var errorResponse =
                    await Task.Run(() => JsonConvert.DeserializeObject<ErrorResponse>(responseString, _responseJsonSettings));

                if (errorResponse != null)
                {
                    // msg is checked before any status code, so even a 401 or 404 that carries msg
                    // becomes an HttpRequestException, or an InvalidOperationException when error
                    // is "ESTACION_LLENA".
                    if (!string.IsNullOrEmpty(errorResponse.msg))
                    {
                        if (errorResponse.error == "ESTACION_LLENA")
                        {
                            throw new InvalidOperationException(errorResponse.msg);
                        }
                        else
                        {
                            throw new HttpRequestException(errorResponse.msg);
                        }
                    }

                    
                    // A 402 without msg uses only the first entry in errors.
                    if ((int)response.StatusCode == 402)
                    {
                        throw new PaymentRequiredException(errorResponse.errors[0].message);
                    }

                    var defaultMessage = "Ocurrió un error en el servidor. Intenta de nuevo más tarde.";
                    var exceptionMessage = string.Empty;
                    // Messages are joined with Environment.NewLine and no trailing break: errors
                    // "a" and "b" give "a", newline, "b". When errors is null or every message is
                    // empty, the default message is used.
                    if (errorResponse.errors != null)
                    {
                        for (var i = 0; i < errorResponse.errors.Count; i++)
                        {
                            exceptionMessage += errorResponse.errors[i].message;
                            if (i + 1 < errorResponse.errors.Count)
                            {
                                exceptionMessage += System.Environment.NewLine;
                            }
                        }
                    }

                    var finalMessage = !string.IsNullOrEmpty(exceptionMessage)
                        ? exceptionMessage
                        : defaultMessage;

                    // 401 and 404 get their own exception types; any other failure status falls
                    // through to HttpRequestException with the same message.
                    if ((int) response.StatusCode == 401)
                    {
                        throw new ServiceAuthenticationException(finalMessage);
                    }

                    if ((int) response.StatusCode == 404)
                    {
                        throw new ResourceNotFoundException(finalMessage);
                    }

                    throw new HttpRequestException(finalMessage);
                }
                else
                {
                    // An error body that deserializes to null, such as an empty body, gives an
                    // HttpRequestException with no message.
                    throw new HttpRequestException();
                }
            }

            // A success status is still treated as a server failure when the body contains this
            // HTML marker, so callers never deserialize that page.
            if (responseString.Contains("<pre class=\"cake-error\">"))
            {
                throw new InternalServerException("Ocurrió un error en el servidor. Intenta de nuevo más tarde.");
            }

            return responseString;
        }

        /// <summary>
        /// url must be absolute, or the Uri constructor throws. The request sends no
        /// authentication. Unless the URL's path matches one of the cases in GetPolicyWrap, it runs
        /// under ZalrariaAPIWrapPolicy.
        /// </summary>
        public async Task<string> GetJsonDataFromStream(string url, bool useCache = false)
        {
            var uri = new Uri(url);
            var json = await HttpInvoker(uri, async (context, ct) =>
            {
                CacheControlHeaderValue cacheControl = new CacheControlHeaderValue();
                // With useCache the request allows responses up to 90 days old; otherwise it sends
                // no-cache and no-store.
                if (useCache)
                {
                    cacheControl.MaxAge = TimeSpan.FromDays(90);
                }
                else
                {
                    cacheControl.NoCache = true;
                    cacheControl.NoStore = true;
                }

                var requestMessage = RequestHelper.BuildRequest(HttpMethod.Get, uri, AuthMethodType.None);
                requestMessage.Headers.CacheControl = cacheControl;

                var stopwatch = Stopwatch.StartNew();
                var response = await _httpClient.SendAsync(requestMessage);
                var stream = await response.Content.ReadAsStreamAsync();
                // The timing covers the send and opening the content stream, but not reading the
                // lines.
                stopwatch.Stop();
                _loggerService.MeasureNetworkCalls(stopwatch.ElapsedMilliseconds, "GETStream", url);

                var reader = new StreamReader(stream);
                var jsonBuilder = new StringBuilder();

                // Lines are joined with no separator, so line breaks are dropped: "{", "\"x\":1",
                // "}" become {"x":1}. Each line is also written to the console.
                var line = await reader.ReadLineAsync();
                while (line != null)
                {
                    Console.WriteLine(line);
                    jsonBuilder.Append(line);
                    line = await reader.ReadLineAsync();
                }

                // Closing the reader also closes the stream it wraps; the explicit stream close
                // follows it.
                reader.Close();
                stream.Close();

                return jsonBuilder.ToString();
            });

            return json;
        }
    }
}
