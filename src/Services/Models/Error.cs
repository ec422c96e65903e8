/*
 * Describes an error in a JSON shape, with each property mapped to a camel-case key.
 */
namespace Zalraria.Services.Models
{
    using Newtonsoft.Json;

    public class Error
    {
        /// <summary>
        /// Same type as the outer error, so causes form a chain that ends where this is null.
        /// </summary>
        [JsonProperty("innerError")]
        public Error InnerError { get; set; }

        [JsonProperty("data")]
        public System.Collections.IDictionary Data { get; set; }

        [JsonProperty("className")]
        public string ClassName { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("stackTrace")]
        public StackTrace[] StackTrace { get; set; }
    }
}
