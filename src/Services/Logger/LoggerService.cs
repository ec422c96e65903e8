/*
 * Records trace messages as breadcrumbs in the Akavache local cache under the key "Bcrumbs" and
 * ships them with exception reports to the Raygun entries API. Trace shows each message on the
 * main map view model, then on a background task reads the cached list, appends one breadcrumb and
 * writes it back with a 24-hour expiry. SendReport builds a request from device info, AppSettings
 * user fields, tags, a parsed stack trace and the cached breadcrumbs, posts it through a named
 * Polly policy, then empties the cache. Network timings and user identity go through the Raygun
 * client singleton instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using Zalraria.Converters;
using Zalraria.Extensions;
using Zalraria.Services.Connectivity;
using Zalraria.Services.DeviceInfo;
using Zalraria.Services.Models;
using Zalraria.Services.Request;
using Zalraria.ViewModels;
using Zalraria.ViewModels.Base;
using Mindscape.Raygun4Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Polly.Registry;
using Environment = Zalraria.Services.Models.Environment;
using StackTrace = Zalraria.Services.Models.StackTrace;

namespace Zalraria.Services.Logger
{
    public class LoggerService : ILoggerService
    {
        //Dependencies        
        IConnectivityService _connectivityService;
        /// <summary>
        /// Supplies platform, version, manufacturer, model, UUID and app version for every report.
        /// </summary>
        IDeviceInfoService _deviceInfo;        
        /// <summary>
        /// HttpInvoker looks up the named post policy here on every send.
        /// </summary>
        readonly IReadOnlyPolicyRegistry<string> _policyLocator;

        //Attributes
        HttpClient _httpClient;
        /// <summary>
        /// Shared by the request body and Serialize: UTC dates, null members left out, camel-case
        /// property names, plus StringToBooleanConverter.
        /// </summary>
        readonly JsonSerializerSettings _jsonSettings;
        /// <summary>
        /// Held only around the copy, append and write-back in Trace; the cache read before it
        /// happens outside the lock.
        /// </summary>
        object _lockObjectControlThread = new object();
        // CONSTRUCTOR ============================================================
        public LoggerService(
            IConnectivityService connectivityService,
            IDeviceInfoService deviceInfo,
            IReadOnlyPolicyRegistry<string> policyLocator)
        {
            _jsonSettings = new JsonSerializerSettings
            {
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };
            _jsonSettings.Converters.Add(new StringToBooleanConverter());

            _connectivityService = connectivityService;
            _deviceInfo = deviceInfo;
            _policyLocator = policyLocator;

            // Init http client to make calls to Raygun endpoint
            _httpClient = RequestHelper.GetHttpClient(60);
            
            // Set Raygun identity manually
            IdentifySession();
        }
        // PUBLIC METHODS ============================================================ 
        public void IdentifySession()
        {
            // With no ClientId the Raygun user info is left as it was, until IdentifySession is
            // called again once ClientId is set.
            if (string.IsNullOrEmpty(AppSettings.ClientId))
                return;
            
            // The email is passed to the identifier message's constructor, but Identifier is then
            // set to ClientId by the initializer.
            RaygunClient.Current.UserInfo = new Mindscape.Raygun4Net.Messages.RaygunIdentifierMessage(AppSettings.Email)
            {
                Email = AppSettings.Email,
                FirstName = AppSettings.FirstName,
                FullName = $@"{AppSettings.FirstName} {AppSettings.LastName}",
                Identifier = AppSettings.ClientId
            };
        }

        public void Trace(string message, LoggerData loggerData = null, bool cleanPrevious = false)
        {
            // The view model gets the message synchronously on the caller's thread. Caching runs
            // on a pool task, so Trace returns before the breadcrumb is stored, and any failure
            // there only reaches the console.
            Locator.Instance.Resolve<MainMapViewModel>().LoggerServiceText = message;
            Task.Run(async () =>
            {
                try
                {
                    // Emptying the cache first makes the new breadcrumb the only entry.
                    if (cleanPrevious)
                        await FlushLogs();

                    // A missing or unreadable key falls back to an empty list instead of faulting,
                    // so the first trace starts a new list.
                    var storedBreadcrumbs = await BlobCache.LocalMachine.GetObject<IEnumerable<Breadcrumb>>("Bcrumbs")
                                                     .Catch(Observable.Return(new List<Breadcrumb>()));

                    lock (_lockObjectControlThread)
                    {
                        // ToList copies the cached sequence into a list that can take the new
                        // entry.
                        var breadcrumbList = storedBreadcrumbs.ToList();
                        breadcrumbList.Add(GenerateRaygunBreadcrumb(message, loggerData));

                        // The whole list is rewritten and its expiry reset on every trace. For
                        // example, three traces leave three entries, all expiring 24 hours after
                        // the third.
                        BlobCache.LocalMachine.InsertObject<IEnumerable<Breadcrumb>>("Bcrumbs", breadcrumbList, DateTimeOffset.Now.AddHours(24));
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            });
        }

        /// <summary>
        /// Without loggerData only the timestamp and message are set. Otherwise every LoggerData
        /// field is copied, and a null CustomData becomes an empty list.
        /// </summary>
        static Breadcrumb GenerateRaygunBreadcrumb(string message, LoggerData loggerData)
        {
            return loggerData == null ? new Breadcrumb
            {
                Timestamp = DateTime.Now.ToUnixTime(),
                Message = message
            } : new Breadcrumb
            {                
                Timestamp = DateTime.Now.ToUnixTime(),
                Level = loggerData.Level,
                Type = loggerData.Type,
                Category = loggerData.Category,
                Message = message,
                ClassName = loggerData.Class,
                MethodName = loggerData.Method,
                CustomData = loggerData.CustomData ?? new List<string>()
            };
        }

        async Task FlushLogs()
        {
            // Stores an empty list under the same key rather than removing it, and passes no
            // expiry.
            await BlobCache.LocalMachine.InsertObject<IEnumerable<Breadcrumb>>("Bcrumbs", new List<Breadcrumb>());
        }

        /// <summary>
        /// Everything up to the post and flush sits in one try, so any failure, including a failed
        /// post, is swallowed and the cached breadcrumbs stay for a later report. The console line
        /// after the try is written in every case.
        /// </summary>
        public async Task SendReport(Exception ex, params string[] tags)
        {            
            try
            {
                var lastStackTrace = new System.Diagnostics.StackTrace(ex, true);
                var frames = lastStackTrace.GetFrame(lastStackTrace.FrameCount - 1);


                // OsVersion joins platform and version; for example, platform "Android" and
                // version "14" give "Android 14".
                var raygunEnvironment = new Environment
                {
                    OsVersion = $"{_deviceInfo.Platform} {_deviceInfo.Version}",
                    DeviceManufacturer = _deviceInfo.Manufacturer,
                    Model = _deviceInfo.Model,                    
                    Platform = _deviceInfo.Platform
                };

                // User fields are read from AppSettings at send time, not from the UserInfo that
                // IdentifySession set on the Raygun client.
                var raygunUser = new RaygunUser()
                {
                    Identifier = AppSettings.ClientId,
                    IsAnonymous = false,
                    Email = AppSettings.Email,
                    FullName = $@"{AppSettings.FirstName} {AppSettings.LastName}",
                    Uuid = _deviceInfo.UUID
                };


                var raygunRequest = new RaygunRequest
                {
                    OccurredOn = DateTime.Now.ToUniversalTime(),
                    Details = new Details
                    {
                        Error = new Error
                        {
                            Data = ex.Data,                            
                            ClassName = $@"{ex.GetType()}",
                            Message = ex.Message,
                            StackTrace = BuildStackTrace(ex)
                        },
                        Environment = raygunEnvironment,
                        User = raygunUser,
                        Version = _deviceInfo.UnifiedAppVersionFormat,
                    }
                };

                // Caller tags are copied into a new list so more can be appended. Omitting the
                // tags gives an empty params array; only an explicit null reaches the else branch.
                if (tags != null)
                    raygunRequest.Details.Tags = tags.ToList();
                else
                    raygunRequest.Details.Tags = new List<string>();

                // The connection type always ends up as the last tag; for example, tags ("sync")
                // become "sync" followed by the connection type's name.
                raygunRequest.Details.Tags.Add(_connectivityService.GetConnectionType().ToString());

                // Same fallback as Trace: a missing or unreadable key yields an empty list.
                var storedBreadcrumbs = await BlobCache.LocalMachine.GetObject<IEnumerable<Breadcrumb>>("Bcrumbs")
                                                       .Catch(Observable.Return(new List<Breadcrumb>()));

                var bCrumbs = storedBreadcrumbs.ToList();
                // Breadcrumbs is assigned only when at least one is stored.
                if (bCrumbs?.Count > 0)
                    raygunRequest.Details.Breadcrumbs = bCrumbs;

                // Builds the "entries" path on the Raygun API host and sends through PostAsync.
                await PostAsync(RequestHelper.BuildPath("entries", string.Empty, "https://api.raygun.com"), raygunRequest);

                // The cache is emptied only after PostAsync completes without throwing.
                await FlushLogs();

                raygunRequest = null;
            }
            catch (Exception)
            {
                // ignored
            }
            Console.WriteLine($@"[{ex.GetType().Name}] - {ex.Message}");
        }

        /// <summary>
        /// Works from AppSettings.BreadcrumbList, not the cache. A non-empty stored list makes it
        /// raise its own OperationCanceledException, which the first catch sends as a report
        /// carrying whatever breadcrumbs the cache holds. "[]" or an empty value sends nothing, and
        /// any other read or parse error only prints a console line.
        /// </summary>
        public async Task SendSavedLogs()
        {
            try
            {
                var list = JsonConvert.DeserializeObject<List<Breadcrumb>>(AppSettings.BreadcrumbList);

                if (list?.Count > 0)
                {
                    throw new OperationCanceledException("Stored breadcrumbs before app crash");
                }

            } 
            catch (OperationCanceledException e)
            {
                await SendReport(e);
            }
            catch (Exception)
            {
                Console.WriteLine(@"Could not read breadcrumbs");
            }
        }

        /// <summary>
        /// Tries the text parser first, whose frames also keep each raw line. It falls back to
        /// System.Diagnostics frames when parsing throws or returns nothing. An exception with
        /// blank stack trace text gives an empty array.
        /// </summary>
        static StackTrace[] BuildStackTrace(Exception exception)
        {
            var stackTraceList = new List<StackTrace>();

            var exceptionStackTrace = exception.StackTrace;
            if (string.IsNullOrWhiteSpace(exceptionStackTrace))
            {
                return stackTraceList.ToArray();
            }

            // Using the built-in parser can sometimes fail 
            // e.g. VerificationException
            // https://msdn.microsoft.com/en-us/library/system.security.verificationexception(v=vs.110).aspx)            
            try
            {
                var parsedStackTrace = ParseStackTrace(exception.StackTrace);
                if (parsedStackTrace.Length > 0)
                {
                    return parsedStackTrace;
                }
            }
            catch
            {
            }

            // The fallback asks for file information, so file names and line numbers appear only
            // where debug symbols are available.
            var lastStackTrace = new System.Diagnostics.StackTrace(exception, true);
            var frames = lastStackTrace.GetFrames();

            // Ensure we have frames to process
            if (frames == null || frames.Length == 0)
            {
                return stackTraceList.ToArray();
            }


            foreach (var frame in frames)
            {
                var method = frame.GetMethod();

                if (method == null)
                {
                    continue;
                }

                // Line number of 0 means "no line number".
                var lineNumberToUse = frame.GetFileLineNumber();
                if (lineNumberToUse == 0)
                {
                    // When an empty line number is returned, IL offset is used instead.
                    lineNumberToUse = frame.GetILOffset();
                }

                var methodName = GenerateMethodName(method);
                var fileName = frame.GetFileName();

                // A null ReflectedType is reported as "(unknown)".
                var declaringType = method.ReflectedType != null ? method.ReflectedType.FullName : "(unknown)";

                var fileStackTrace = new StackTrace
                {
                    FileName = fileName,
                    LineNumber = lineNumberToUse,
                    MethodName = methodName,
                    ClassName = declaringType
                };
                stackTraceList.Add(fileStackTrace);
            }
            return stackTraceList.ToArray();
        }

        // Partial adaptation of raygun parser
        // https://github.com/MindscapeHQ/raygun4net/blob/master/Mindscape.Raygun4Net/Builders/RaygunStackTraceBuilder.cs
        static StackTrace[] ParseStackTrace(string stackTrace)
        {
            var frames = new List<StackTrace>();
            // Each line is parsed on its own. A line that parses adds a frame even if every field
            // stays null. A line that throws is kept only as raw text, and only if it is not
            // blank.
            var traceLines = stackTrace.Split(new[] { '\n' }, StringSplitOptions.None);

            foreach (var line in traceLines)
            {
                try
                {
                    int? lineNumber = null;
                    string fileName = null;
                    string method = null;
                    string clsName = null;

                    string current = line.Trim();

                    // line number
                    int iMethod = current.LastIndexOf(":", StringComparison.Ordinal);
                    // The text after the last colon counts as a line number only if it parses as
                    // an int. For example, "at A.B.M (int x) in /src/F.cs:42" gives 42 and leaves
                    // "at A.B.M (int x) in /src/F.cs"; a non-numeric tail is left in place.
                    if (iMethod > 0)
                    {
                        int val;
                        bool isLine = int.TryParse(current.Substring(iMethod + 1), out val);
                        if (isLine)
                        {
                            lineNumber = val;
                            current = current.Substring(0, iMethod);
                        }
                    }

                    // file name
                    iMethod = current.LastIndexOf(" in ", StringComparison.Ordinal);
                    // Everything after the last " in " is the file name; the 4 skips the separator
                    // itself.
                    if (iMethod > 0)
                    {
                        fileName = current.Substring(iMethod + 4);
                        current = current.Substring(0, iMethod);
                    }

                    // method, namespace, class
                    if (!current.StartsWith("at (", StringComparison.Ordinal))
                    {
                        // Lines starting "at (" and lines not starting "at " get no method or
                        // class, only file, line and raw text.
                        if (current.StartsWith("at ", StringComparison.Ordinal))
                        {
                            string param = "";
                            // start of parameters
                            int i = current.LastIndexOf("(", StringComparison.Ordinal);
                            // The parameters run from the last "(" up to just before a "[0x" or
                            // "<0x" marker, or to the end. For example, "at A.B.M (int x)
                            // [0x00010]" gives "(int x)" after Trim.
                            if (i > 0)
                            {
                                // there may be another occurrence of "(" in a generic method to ignore
                                int j = current.IndexOf("[0x", StringComparison.Ordinal) - 1;
                                if (j < 0)
                                {
                                    j = current.IndexOf("<0x", StringComparison.Ordinal) - 1;
                                    if (j < 0)
                                    {
                                        j = current.Length - 1;
                                    }
                                }
                                param = current.Substring(i, (j - i) + 1).Trim();
                            }
                            else
                            {
                                // With no "(" the rest of the line is treated as the region that
                                // holds the method name.
                                i = current.Length;
                            }
                            // A "<" before the parameters selects the text between "<" and ">" as
                            // the name, and itOffset 2 later cuts the ".<" before it. For example,
                            // "at A.B.<Run>b__0 ()" gives method "Run()" and class "A.B".
                            int iMethodBegin = current.IndexOf("<", StringComparison.Ordinal) + 1;
                            int end = iMethodBegin;
                            var itOffset = 0;
                            if (iMethodBegin > 0 && iMethodBegin < i) // It's a convoluted method e.g. <RawConnect>b__0
                            {
                                end = current.IndexOf(">", iMethodBegin, StringComparison.Ordinal) - 1;
                                itOffset = 2;
                            }
                            // An empty bracketed name, or none at all, falls back to a ".."
                            // searched backward from the "(". For example, "at A.B..ctor ()"
                            // starts the name at the second dot, giving ".ctor()", and itOffset 1
                            // leaves class "A.B".
                            if (end - iMethodBegin <= 0)
                            {
                                // first occurance of token ".." before method name
                                iMethodBegin = current.LastIndexOf("..", i, StringComparison.Ordinal) + 1;
                                end = i - 1;
                                itOffset = 1;
                            }
                            // A missing ".." leaves iMethodBegin at 0, so the last single "." is
                            // used instead. For example, "at A.B.M (int x)" gives method "M(int
                            // x)" and class "A.B".
                            if (iMethodBegin <= 0)
                            {
                                // first occurance of token "." before method name
                                iMethodBegin = current.LastIndexOf(".", i, StringComparison.Ordinal) + 1;
                                end = i - 1;
                                itOffset = 1;
                            }
                            if (iMethodBegin > 0)
                            {
                                // Trim drops the space before "(", so name and parameters join
                                // without a gap.
                                method = current.Substring(iMethodBegin, (end - iMethodBegin) + 1).Trim();
                                method += param;
                                current = current.Substring(0, iMethodBegin - itOffset);
                            }

                            // class, namespace
                            iMethod = current.IndexOf("at ", StringComparison.Ordinal);
                            // The class is everything after "at " in what remains, namespace
                            // included.
                            if (iMethod >= 0)
                            {
                                clsName = current.Substring(iMethod + 3);
                            }
                        }
                    }

                    var frame = new StackTrace
                    {
                        FileName = fileName,
                        LineNumber = lineNumber,
                        MethodName = method,
                        ClassName = clsName,
                        Raw = line.Trim()
                    };
                    frames.Add(frame);
                }
                catch
                {
                    // Could not parse the stack trace proper so store what we have here
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        frames.Add(new StackTrace { Raw = line.Trim() });
                    }
                }
            }

            return frames.ToArray();
        }

        /// <summary>
        /// Builds a signature such as "Select[T](Int32 count, String name)": bracketed generic
        /// argument names for generic methods, then each parameter's short type name and name.
        /// includeGenericArg only marks the first item so that separators go between entries.
        /// </summary>
        private static string GenerateMethodName(MethodBase method)
        {
            var sb = new StringBuilder();
            sb.Append(method.Name);

            var includeGenericArg = true;

            if (method is MethodInfo && method.IsGenericMethod)
            {
                var genArgs = method.GetGenericArguments();
                sb.Append("[");
                for (var i = 0; i < genArgs.Length; i++)
                {
                    if (!includeGenericArg)
                    {
                        sb.Append(",");
                    }
                    else
                    {
                        includeGenericArg = false;
                    }
                    sb.Append(genArgs[i].Name);
                }
                sb.Append("]");
            }

            sb.Append("(");
            var parms = method.GetParameters();
            includeGenericArg = true;

            for (var i = 0; i < parms.Length; i++)
            {
                if (!includeGenericArg)
                {
                    sb.Append(", ");
                }
                else
                {
                    includeGenericArg = false;
                }

                var parmType = "<UnknownType>";
                if (parms[i].ParameterType != null)
                {
                    parmType = parms[i].ParameterType.Name;
                }

                sb.Append(parmType + " " + parms[i].Name);
            }

            sb.Append(")");

            return sb.ToString();
        }

        Task<string> PostAsync(Uri uri, RaygunRequest data)
        {
            // Serialization runs on a pool thread, and the response is not read; the task's result
            // is always an empty string.
            return HttpInvoker(uri, async ct =>
            {
                var json = await Task.Run(() => JsonConvert.SerializeObject(data, _jsonSettings));

                // The request is authorized with the Raygun API key auth type through
                // RequestHelper.
                var request = RequestHelper.BuildRequest(HttpMethod.Post, uri, AuthMethodType.RaygunApiKey, json, false);
                var response = await _httpClient.SendAsync(request, ct);             

                return string.Empty;
            });            
        }

        async Task<T> HttpInvoker<T>(Uri origin, Func<CancellationToken, Task<T>> action)
        {
            var resourceKey = $"{origin.DnsSafeHost}{origin.PathAndQuery}";
            // The post uses the registry policy "ZalrariaAPIWrapPolicy", so that policy decides
            // retries and timeouts. No cancellation token is passed, so only the policy can
            // cancel.
            var executionPolicy = _policyLocator.Get<Polly.AsyncPolicy>("ZalrariaAPIWrapPolicy");                            
            
            var result = await executionPolicy
                .ExecuteAsync(ct => action(ct), CancellationToken.None);

            return result;
        }
        
        public string Serialize(object obj)
        {
            // Null gives "-" and any serialization failure gives "error", so a caller always gets
            // a string to log.
            if (obj == null)
                return "-";

            try
            {
                return JsonConvert.SerializeObject(obj, _jsonSettings);
            }
            catch
            {
                return "error";
            }
        }

        public void MeasureNetworkCalls(long elapsedMilis, string httpMethod, string endpoint)
        {
            // Calls with no endpoint are not timed. The event name joins method and endpoint; for
            // example, "GET" and "/users" give "GET /users".
            if (!string.IsNullOrEmpty(endpoint))
                RaygunClient.Current.SendPulseTimingEvent(Mindscape.Raygun4Net.RaygunPulseEventType.NetworkRequest,
                                                          $@"{httpMethod} {endpoint}", elapsedMilis);            
        }
        
        /// <summary>
        /// Untagged messages default to level "info" and type "manual".
        /// </summary>
        public void TraceAndDebug(string message, LoggerData loggerData = null)
        {
            if (loggerData == null)
            {
                loggerData = new LoggerData
                {
                    Level = "info",
                    Type = "manual"
                };
            }

            // Goes through whatever ILoggerService the locator resolves rather than this instance,
            // so when the fake logger is registered nothing is cached.
            Locator.Instance.Resolve<ILoggerService>().Trace(message, loggerData, false);
        }        
    }
}
