/*
 * Builds a fixed set of Polly resilience policies once, at construction, and exposes them by
 * string key through the read-only registry interface. The constructor first creates standalone
 * timeout, circuit-breaker and retry policies. It then layers them into platform-specific wraps
 * whose outermost retry differs: an HttpRequestException retry on iOS, and an IOException or
 * host-resolution retry on Android. The helper methods receive several of those instances as
 * arguments, so breaker and retry state is shared between registered wraps rather than rebuilt.
 * After construction, every lookup simply forwards to the inner PolicyRegistry.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Zalraria.Services.Logger;
using Zalraria.ViewModels.Base;
using Newtonsoft.Json;
using Polly;
using Polly.CircuitBreaker;
using Polly.Registry;
using Polly.Retry;
using Polly.Timeout;
using Polly.Wrap;
using Xamarin.Forms;

namespace Zalraria.Services.Base
{
    /// <summary>
    /// Implements only the read side of the registry interface; entries are added in the
    /// constructor and in the helper methods it calls.
    /// </summary>
    public class PolicyLocator: IReadOnlyPolicyRegistry<string>
    {
        /// <summary>
        /// Backing store for every entry; each read member below forwards to it.
        /// </summary>
        private PolicyRegistry _registry;

        public int Count => _registry.Count;

        public IsPolicy this[string key] => _registry[key];

        public PolicyLocator()
        {
            // Must exist before the first Add below and before the helper calls at the end of the
            // constructor, which also write into it.
            _registry = new PolicyRegistry();

            // Policy for handle the timeout policies
            AsyncTimeoutPolicy timeoutPolicy = Policy.TimeoutAsync(30, TimeoutStrategy.Optimistic, (context, timespan, task) =>
            {
                // Optimistic 30-second timeout whose callback does nothing, so a timeout here
                // throws TimeoutRejectedException without a log entry. Being optimistic, it only
                // takes effect if the executed delegate honours the cancellation token Polly
                // passes in.
                return Task.CompletedTask;
            });
            // Registered for callers to fetch directly; none of the wraps built below include it.
            _registry.Add("TimeoutPolicy", timeoutPolicy);

            // This 15-second limit is the innermost layer of the main, start-ride and finish-ride
            // wraps, so it bounds each single attempt, not the whole retried call.
            AsyncTimeoutPolicy fifteenSecondstimeoutPolicy = Policy.TimeoutAsync(15, TimeoutStrategy.Optimistic, async (context, timespan, task) =>
            {
                // The logger is looked up each time a timeout fires rather than once at
                // construction, so it only has to be registered in Locator by the time a call
                // times out.
                ILoggerService loggerService = Locator.Instance.Resolve<ILoggerService>();
                loggerService.Trace("Timeout", new LoggerData
                {
                    Level = "warning",
                    Type = "manual",
                    CustomData = new System.Collections.Generic.List<string>
                    {
                        $"{context.PolicyKey} at {context.OperationKey}",
                        $"execution timed out after {timespan.TotalSeconds} seconds.",
                    }
                }, false);
                await Task.CompletedTask;
            });
            // One instance serves as the innermost layer of three wraps, so its callback logs
            // timeouts from all of them; PolicyKey and OperationKey come from the Context the
            // caller executes with.
            _registry.Add("FifteenSecondstimeoutPolicy", fifteenSecondstimeoutPolicy);

            //Handle the errors - Send requests again if there are json exceptions
            AsyncRetryPolicy jsonReaderExceptionPolicy = Policy.Handle<JsonReaderException>()
                                                          .WaitAndRetryAsync(3, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)), (exception, timeSpan, retryCount, context) => { });

            // Handles any JsonReaderException with three retries waiting 2^attempt seconds (2, 4
            // and 8), so up to four attempts and 14 seconds of waiting. It is registered on its
            // own and is not part of any wrap built here.
            _registry.Add("HtmlErrorPolicy", jsonReaderExceptionPolicy);

            // Circuit Breaker      
            var exceptionsAllowedBeforeBreaking = 3;
            // Three consecutive handled exceptions open the circuit. Calls then fail immediately
            // with BrokenCircuitException for 10 seconds before a trial call is let through.
            var durationOfBreak = TimeSpan.FromSeconds(10);

            // Counts any JsonReaderException, but an HttpRequestException only when its message
            // contains the given text; other exceptions pass through without affecting the count.
            // This single instance sits in the main, start-ride and finish-ride wraps, so failures
            // in one flow can open the circuit for all three.
            AsyncCircuitBreakerPolicy circuitBreakerPolicy = Policy.Handle<JsonReaderException>().Or<HttpRequestException>(ex => ex.Message.Contains("An error occurred while sending the request"))
                                                              .CircuitBreakerAsync(exceptionsAllowedBeforeBreaking, durationOfBreak, (ex, delay) => { }, () => { }, () => { });

            _registry.Add("CircuitBreakerPolicy", circuitBreakerPolicy);

            // Handles every JsonReaderException and HttpRequestException, retrying twice after 2
            // seconds each, for up to three attempts. Placed just outside the breaker, one call
            // can open it. With a JsonReaderException each time: attempt 1 fails (count 1), wait 2
            // s, attempt 2 fails (count 2), wait 2 s, attempt 3 fails (count 3, circuit opens),
            // then the exception is rethrown.
            AsyncRetryPolicy unavailableErrorPolicy = Policy.Handle<JsonReaderException>().Or<HttpRequestException>()
                                                       .WaitAndRetryAsync(new[]
                                                                              {
                                                                                  TimeSpan.FromSeconds(2),
                                                                                  TimeSpan.FromSeconds(2),
                                                                              }, (exception, timeSpan, retryCount, context) =>
                                                                                  {
                                                                                      ILoggerService loggerService = Locator.Instance.Resolve<ILoggerService>();
                                                                                      loggerService.Trace("GoogleServiceUnavailablePolicy", new LoggerData
                                                                                      {
                                                                                          Level = "warning",
                                                                                          Type = "manual",
                                                                                          CustomData = new System.Collections.Generic.List<string>
                                                                                          {
                                                                                              $"{context?.PolicyKey} at {context?.OperationKey}",
                                                                                              $"Retry #{retryCount}, Waiting {timeSpan.TotalSeconds} seconds to make another request",
                                                                                              $"Execute exception: {exception.Message}",
                                                                                          }
                                                                                      }, false);
                                                                                  });

            // Result-based condition: a non-null response with status 502 Bad Gateway counts as a
            // failure to retry. A null response or any other status is returned to the caller
            // unchanged.
            PolicyBuilder<HttpResponseMessage> responsePolicy = Policy.HandleResult<HttpResponseMessage>(response => response != null && response.StatusCode == System.Net.HttpStatusCode.BadGateway);
            // Uses the same two 2-second waits as the exception retry above, but is triggered by
            // the response value. Its callback's first argument is the delegate result rather than
            // an exception, so the log writes a fixed text and no exception message.
            AsyncRetryPolicy<HttpResponseMessage> unavailableResponseErrorPolicy = responsePolicy.WaitAndRetryAsync(new[]
                                                                        {
                                                                            TimeSpan.FromSeconds(2),
                                                                            TimeSpan.FromSeconds(2),
                                                                        }, (exception, timeSpan, retryCount, context) =>
                                                                            {
                                                                                ILoggerService loggerService = Locator.Instance.Resolve<ILoggerService>();
                                                                                loggerService.Trace("GoogleServiceUnavailablePolicyResponse", new LoggerData
                                                                                {
                                                                                    Level = "warning",
                                                                                    Type = "manual",
                                                                                    CustomData = new System.Collections.Generic.List<string>
                                                                                    {
                                                                                        $"{context?.PolicyKey} at {context?.OperationKey}",
                                                                                        $"Retry #{retryCount}, Waiting {timeSpan.TotalSeconds} seconds to make another request",
                                                                                              "Service Unavailable",
                                                                                    }
                                                                                }, false);
                                                                            });

            unavailableErrorPolicy.WrapAsync(unavailableResponseErrorPolicy);
            // The registered entry is the exception-based retry instance itself, which is also the
            // second layer of every platform wrap built below.
            _registry.Add("UnaviailableErrorPolicy", unavailableErrorPolicy);

            // http request exception policy            
            AsyncRetryPolicy httpRequestExceptionPolicy = Policy.Handle<HttpRequestException>(ex => ex.Message.Contains("An error occurred while sending the request"))
                                                           .WaitAndRetryAsync(new[]
                                                                              {
                                                                                  TimeSpan.FromSeconds(1),
                                                                                  TimeSpan.FromSeconds(2),
                                                                                  TimeSpan.FromSeconds(3),
                                                                              }, (exception, timeSpan, retryCount, context) =>
                                                                                  {
                                                                                      ILoggerService loggerService = Locator.Instance.Resolve<ILoggerService>();
                                                                                      loggerService.Trace("HttpRequestException", new LoggerData
                                                                                      {
                                                                                          Level = "warning",
                                                                                          Type = "manual",
                                                                                          CustomData = new System.Collections.Generic.List<string>
                                                                                          {
                                                                                              $"{context.PolicyKey} at {context.OperationKey}",
                                                                                              $"Retry #{retryCount}, Waiting {timeSpan.TotalSeconds} seconds to make another request",
                                                                                              $"Execute exception: {exception.Message}",
                                                                                          }
                                                                                      }, false);
                                                                                  });
            // iOS outer retry: only an HttpRequestException whose message contains the given text
            // is retried, after 1, 2 and 3 seconds. That allows up to four runs of everything
            // nested inside it and 6 seconds of waiting.
            _registry.Add("HttpRequestExceptionPolicy", httpRequestExceptionPolicy);

            // io exception policy            
            AsyncRetryPolicy ioExceptionPolicy = Policy.Handle<IOException>()
                                                  .Or<Exception>(ex => ex.Message.Contains("Unable to resolve host"))
                                                  .WaitAndRetryAsync(new[]
                                                                     {
                                                                         TimeSpan.FromSeconds(1),
                                                                         TimeSpan.FromSeconds(2),
                                                                         TimeSpan.FromSeconds(3),
                                                                     }, (exception, timeSpan, retryCount, context) =>
                                                                         {
                                                                             ILoggerService loggerService = Locator.Instance.Resolve<ILoggerService>();
                                                                             loggerService.Trace("IOException", new LoggerData
                                                                             {
                                                                                 Level = "warning",
                                                                                 Type = "manual",
                                                                                 CustomData = new System.Collections.Generic.List<string>
                                                                                 {
                                                                                     $"{context.PolicyKey} at {context.OperationKey}",
                                                                                     $"Retry #{retryCount}, Waiting {timeSpan.TotalSeconds} seconds to make another request",
                                                                                     $"Execute exception: {exception.Message}",
                                                                                 }
                                                                             }, false);
                                                                         });

            // Android outer retry, on the same 1, 2, 3 second schedule: any IOException, or any
            // exception at all whose message contains the host-resolution text.
            _registry.Add("IOExceptionPolicy", ioExceptionPolicy);

            // Stays null on a platform that is neither iOS nor Android, and is registered that
            // way.
            AsyncPolicyWrap zalrariaApiWrapPolicy = null;

            if (Device.RuntimePlatform == Device.iOS)
            {
                // Policy.WrapAsync puts the first policy outermost: the platform retry sees
                // failures only after the 2-second retries, the circuit breaker and the 15-second
                // timeout inside it have given up.
                zalrariaApiWrapPolicy = Policy.WrapAsync(httpRequestExceptionPolicy,
                                                         unavailableErrorPolicy,
                                                         circuitBreakerPolicy,
                                                         fifteenSecondstimeoutPolicy);
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                zalrariaApiWrapPolicy = Policy.WrapAsync(ioExceptionPolicy,
                                                         unavailableErrorPolicy,
                                                         circuitBreakerPolicy,
                                                         fifteenSecondstimeoutPolicy);
            }

            // From the outside in, both platforms layer the platform retry, the 2-second retry,
            // the breaker and the 15-second timeout. A TimeoutRejectedException from the innermost
            // layer is not one of the types the breaker or the 2-second retry handle, so those
            // layers pass it straight through.
            _registry.Add("ZalrariaAPIWrapPolicy", zalrariaApiWrapPolicy);

            // The helpers take the instances built above, so these calls must come after them.
            // ExecuteCommandsPolicy builds its own timeout and breaker instead of reusing the
            // constructor's.
            ExecuteCommandsPolicy(unavailableErrorPolicy, ioExceptionPolicy, httpRequestExceptionPolicy);
            FinishRidePolicy(unavailableErrorPolicy, fifteenSecondstimeoutPolicy, circuitBreakerPolicy, ioExceptionPolicy, httpRequestExceptionPolicy);
            StartRidePolicy(unavailableErrorPolicy, fifteenSecondstimeoutPolicy, circuitBreakerPolicy, ioExceptionPolicy, httpRequestExceptionPolicy);
            AddressFromLocationPolicy();
        }

        /// <summary>
        /// The first parameter receives unavailableErrorPolicy from the constructor.
        /// </summary>
        private void StartRidePolicy(AsyncRetryPolicy unavailableErrorPolicy, AsyncTimeoutPolicy fifteenSecondstimeoutPolicy, AsyncCircuitBreakerPolicy circuitBreakerPolicy, AsyncRetryPolicy iOExceptionPolicy, AsyncRetryPolicy httpRequestExceptionPolicy)
        {
            // Same layering and the same instances as the main wrap, so the two differ only in
            // registry key, and start-ride calls move the main breaker's circuit too.
            AsyncPolicyWrap startRidePolicy = null;

            if (Device.RuntimePlatform == Device.iOS)
            {
                startRidePolicy = Policy.WrapAsync(httpRequestExceptionPolicy,
                                                   unavailableErrorPolicy,
                                                   circuitBreakerPolicy,
                                                   fifteenSecondstimeoutPolicy);
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                startRidePolicy = Policy.WrapAsync(iOExceptionPolicy,
                                                   unavailableErrorPolicy,
                                                   circuitBreakerPolicy,
                                                   fifteenSecondstimeoutPolicy);
            }

            _registry.Add("StartRidePolicy", startRidePolicy);
        }

        /// <summary>
        /// Creates a 25-second optimistic timeout and a separate breaker, registers each
        /// individually, and layers them under the shared retries. It then passes that breaker on
        /// to the Duplo wrap.
        /// </summary>
        private void ExecuteCommandsPolicy(AsyncRetryPolicy unavailableErrorPolicy, AsyncRetryPolicy iOExceptionPolicy, AsyncRetryPolicy httpRequestExceptionPolicy)
        {
            AsyncPolicyWrap executeCommandsPolicy = null;

            //Handle the timeout policies
            AsyncTimeoutPolicy timeoutPolicy = Policy.TimeoutAsync(25, TimeoutStrategy.Optimistic, async (context, timespan, task) =>
            {
                ILoggerService loggerService = Locator.Instance.Resolve<ILoggerService>();
                loggerService.Trace("ExecuteCommands timeout", new LoggerData
                {
                    Level = "warning",
                    Type = "manual",
                    CustomData = new System.Collections.Generic.List<string>
                    {
                        $"{context.PolicyKey} at {context.OperationKey}",
                        $"execution timed out after {timespan.TotalSeconds} seconds.",
                    }
                }, false);
                await Task.CompletedTask;
            });

            _registry.Add("ExecuteCommandsTimeoutPolicy", timeoutPolicy);

            // Circuit Breaker      
            var exceptionsAllowedBeforeBreaking = 3;
            var durationOfBreak = TimeSpan.FromSeconds(10);

            // Unlike the constructor's breaker, this one compares messages with Equals. An
            // HttpRequestException or IOException counts only when its message is exactly the
            // given text; extra text or different casing is not counted and cannot trip the
            // circuit. Any JsonReaderException counts.
            AsyncCircuitBreakerPolicy circuitBreakerPolicy = Policy.Handle<JsonReaderException>().Or<HttpRequestException>(ex => ex.Message.Equals("An error occurred while sending the request"))
                                                              .Or<IOException>(ex => ex.Message.Equals("unexpected end of stream"))
                .CircuitBreakerAsync(exceptionsAllowedBeforeBreaking, durationOfBreak, (ex, delay) => { }, () => { }, () => { });

            // Shared with the Duplo wrap, so failures through either command wrap move the same
            // circuit.
            _registry.Add("ExecuteCommandsCircuitBreakerPolicy", circuitBreakerPolicy);


            // Same outer layers as the main wrap, with the 25-second timeout innermost.
            if (Device.RuntimePlatform == Device.iOS)
            {
                executeCommandsPolicy = Policy.WrapAsync(httpRequestExceptionPolicy,
                                                         unavailableErrorPolicy,
                                                         circuitBreakerPolicy,
                                                         timeoutPolicy);
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                executeCommandsPolicy = Policy.WrapAsync(iOExceptionPolicy,
                                                         unavailableErrorPolicy,
                                                         circuitBreakerPolicy,
                                                         timeoutPolicy);
            }

            _registry.Add("ExecuteCommandsPolicy", executeCommandsPolicy);
            // Called last so the Duplo wrap receives the breaker created above.
            ExecuteCommandsDuploPolicy(unavailableErrorPolicy, iOExceptionPolicy, httpRequestExceptionPolicy, circuitBreakerPolicy);
        }

        /// <summary>
        /// Builds a command wrap with a pessimistic 10-second limit and an extra innermost retry
        /// for timeouts.
        /// </summary>
        private void ExecuteCommandsDuploPolicy(AsyncRetryPolicy unavailableErrorPolicy, AsyncRetryPolicy iOExceptionPolicy, AsyncRetryPolicy httpRequestExceptionPolicy, AsyncCircuitBreakerPolicy circuitBreakerPolicy)
        {
            AsyncPolicyWrap executeCommandsDuploPolicy = null;

            // Pessimistic: the caller gets TimeoutRejectedException after 10 seconds even if the
            // delegate ignores cancellation, and the abandoned work may keep running in the
            // background.
            AsyncTimeoutPolicy timeoutPolicy = Policy.TimeoutAsync(10, TimeoutStrategy.Pessimistic);

            // Innermost layer, inside the 10-second timeout: it retries only timeouts thrown by
            // the executed delegate itself, twice after 1 second each. All attempts share the
            // single 10-second budget around them. Example: runs of 4 seconds go 0–4, wait to 5,
            // 5–9, wait to 10, and the timeout fires during that second wait.
            AsyncRetryPolicy retryPolicyTimeoutDuplo = Policy.Handle<Polly.Timeout.TimeoutRejectedException>()
                                                        .Or<System.TimeoutException>()
                                                        .WaitAndRetryAsync(new[]
                                                                           {
                                                                               TimeSpan.FromSeconds(1),
                                                                               TimeSpan.FromSeconds(1)
                                                                           }, (exception, timeSpan, retryCount, context) =>
                                                                               {
                                                                               });
            // Only the timeout is registered on its own; the timeout retry exists solely inside
            // the wrap.
            _registry.Add("ExecuteCommandsTimeoutDuploPolicy", timeoutPolicy);

            if (Device.RuntimePlatform == Device.iOS)
            {
                executeCommandsDuploPolicy = Policy.WrapAsync(httpRequestExceptionPolicy,
                                                              unavailableErrorPolicy,
                                                              circuitBreakerPolicy,
                                                              timeoutPolicy,
                                                              retryPolicyTimeoutDuplo);
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                executeCommandsDuploPolicy = Policy.WrapAsync(iOExceptionPolicy,
                                                              unavailableErrorPolicy,
                                                              circuitBreakerPolicy,
                                                              timeoutPolicy,
                                                              retryPolicyTimeoutDuplo);
            }

            _registry.Add("ExecuteCommandsDuploPolicy", executeCommandsDuploPolicy);
        }

        // Reenviar RequestExceptions, TimeOut
        public void FinishRidePolicy(AsyncRetryPolicy unavailableErrorPolicy, AsyncTimeoutPolicy timeoutPolicy, AsyncCircuitBreakerPolicy circuitBreakerPolicy, AsyncRetryPolicy iOExceptionPolicy, AsyncRetryPolicy httpRequestExceptionPolicy)
        {
            // Identical layering to the main and start-ride wraps; the constructor passes its
            // 15-second timeout as the timeout argument.
            AsyncPolicyWrap finishRidePolicy = null;
            if (Device.RuntimePlatform == Device.iOS)
            {
                finishRidePolicy = Policy.WrapAsync(httpRequestExceptionPolicy,
                                                    unavailableErrorPolicy,
                                                    circuitBreakerPolicy,
                                                    timeoutPolicy);
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                finishRidePolicy = Policy.WrapAsync(iOExceptionPolicy,
                                                    unavailableErrorPolicy,
                                                    circuitBreakerPolicy,
                                                    timeoutPolicy);
            }

            // Public, but the registry rejects a key already present, so calling this again after
            // construction throws an ArgumentException.
            _registry.Add("FinishRidePolicy", finishRidePolicy);
        }

        /// <summary>
        /// Builds the location-lookup wrap, the only one here that does not vary by platform;
        /// calling it again fails on its duplicate key.
        /// </summary>
        public void AddressFromLocationPolicy()
        {
            // Pessimistic 3-second cap that abandons a slow lookup rather than waiting for it to
            // honour cancellation.
            AsyncTimeoutPolicy timeoutPolicy = Policy.TimeoutAsync(TimeSpan.FromSeconds(3), TimeoutStrategy.Pessimistic);

            // Retries any exception once after 1 second, with no logging.
            AsyncRetryPolicy retryPolicyException = Policy.Handle<Exception>()
                                                     .WaitAndRetryAsync(new[]{
                                                                        TimeSpan.FromSeconds(1)
                                                                        }, (exception, delay, retryCount, context) =>
                                                                        {
                                                                        });
            // From the outside in: the retry, the 3-second timeout, then the same retry instance
            // again around the delegate. Because the outer retry handles every exception, a
            // TimeoutRejectedException from the middle layer is retried once.
            AsyncPolicyWrap locationErrorPolicy = Policy.WrapAsync(retryPolicyException,
                                                              timeoutPolicy,
                                                              retryPolicyException);

            _registry.Add("LocationErrorPolicy", locationErrorPolicy);
        }

        /// <summary>
        /// Forwards to the registry, which throws when the key is absent; use TryGet when absence
        /// is expected.
        /// </summary>
        public TPolicy Get<TPolicy>(string key) where TPolicy : IsPolicy
        {
            return _registry.Get<TPolicy>(key);
        }

        /// <summary>
        /// Returns false with a default policy when the key is missing, instead of throwing.
        /// </summary>
        public bool TryGet<TPolicy>(string key, out TPolicy policy) where TPolicy : IsPolicy
        {
            return _registry.TryGet(key, out policy);
        }

        /// <summary>
        /// Yields every registered key and policy pair, including a null wrap registered on an
        /// unsupported platform.
        /// </summary>
        public System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<string, IsPolicy>> GetEnumerator()
        {
            return _registry.GetEnumerator();
        }

        /// <summary>
        /// Non-generic form required by IEnumerable; delegates to the generic enumerator above.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool ContainsKey(string key)
        {
            return _registry.ContainsKey(key);
        }
    }
}
