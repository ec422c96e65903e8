/*
 * Describes one stack frame for JSON, with a nullable line number so a frame can lack it.
 */
namespace Zalraria.Services.Models
{
    using Newtonsoft.Json;

    public class StackTrace
    {
        [JsonProperty("lineNumber")]
        public int? LineNumber { get; set; }

        [JsonProperty("className")]
        public string ClassName { get; set; }

        [JsonProperty("columnNumber")]
        public long ColumnNumber { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("methodName")]
        public string MethodName { get; set; }

        /// <summary>
        /// Has no attribute, so Newtonsoft writes it under its own name, Raw.
        /// </summary>
        public string Raw { get; set; }
    }
}
