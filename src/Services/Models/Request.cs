/*
 * Models an HTTP request and response for JSON. Request nests query string, form and headers
 * objects, each a small class with fixed fields, and Response carries only a status code. Every
 * property is written under the key named in its attribute.
 */
namespace Zalraria.Services.Models
{
    using Newtonsoft.Json;

    public class Request
	{
        [JsonProperty("hostName")]
        public string HostName { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("httpMethod")]
        public string HttpMethod { get; set; }

        /// <summary>
        /// The JSON key uses a lowercase i and a capital P, as the attribute gives it.
        /// </summary>
        [JsonProperty("iPAddress")]
        public string IPAddress { get; set; }

        [JsonProperty("queryString")]
        public QueryString QueryString { get; set; }

        [JsonProperty("form")]
        public Form Form { get; set; }

        [JsonProperty("headers")]
        public Headers Headers { get; set; }

        [JsonProperty("rawData")]
        public string RawData { get; set; }
    }

    public class Form
    {
        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("newsletter")]
        public bool Newsletter { get; set; }
    }

    public class Headers
    {
        /// <summary>
        /// These keys are capitalized like HTTP header names, unlike the camel-case keys elsewhere
        /// in this file.
        /// </summary>
        [JsonProperty("Referer")]
        public string Referer { get; set; }

        [JsonProperty("Host")]
        public string Host { get; set; }
    }

    public class QueryString
    {
        [JsonProperty("q")]
        public string Q { get; set; }
    }

	public class Response
	{
		[JsonProperty("statusCode")]
		public long StatusCode { get; set; }
	}
}
