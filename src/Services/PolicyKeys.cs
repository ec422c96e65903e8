/*
 * String keys naming policies for HTTP errors, location, timeouts, circuit breakers, ride start
 * and finish, and scooter command execution, so that registration and lookup use the same text.
 * All sixteen values are distinct; a duplicate would make two keys find the same policy.
 */
namespace Zalraria.Services
{
    public static class PolicyKeys
    {
        public const string HtmlErrorPolicy = "HtmlErrorPolicy";
        public const string LocationErrorPolicy = "LocationErrorPolicy";
        public const string CircuitBreakerPolicy = "CircuitBreakerPolicy";
        public const string ZalrariaAPIWrapPolicy = "ZalrariaAPIWrapPolicy";
        public const string TimeoutPolicy = "TimeoutPolicy";
        public const string ExecuteCommandsPolicy = "ExecuteCommandsPolicy";
        public const string ExecuteCommandsTimeoutPolicy = "ExecuteCommandsTimeoutPolicy";
        /// <summary>
        /// The value, not the constant name, is the key: this constant holds
        /// "HttpRequestExceptionPolicy" and the next holds "IOExceptionPolicy".
        /// </summary>
        public const string iOSSpecificPolicy = "HttpRequestExceptionPolicy";
        public const string AndroidSpecificPolicy = "IOExceptionPolicy";
        public const string ExecuteCommandsCircuitBreakerPolicy = "ExecuteCommandsCircuitBreakerPolicy";
        /// <summary>
        /// Its value also differs from its name, so refer to it through this constant rather than
        /// retyping the text.
        /// </summary>
        public const string GoogleServiceUnavailableKey = "UnaviailableErrorPolicy";
        public const string FinishRidePolicy = "FinishRidePolicy";
        public const string StartRidePolicy = "StartRidePolicy";
        public const string FifteenSecondstimeoutPolicy = "FifteenSecondstimeoutPolicy";
        public const string ExecuteCommandsDuploPolicy = "ExecuteCommandsDuploPolicy";
        public const string ExecuteCommandsTimeoutDuploPolicy = "ExecuteCommandsTimeoutDuploPolicy";
    }
}
