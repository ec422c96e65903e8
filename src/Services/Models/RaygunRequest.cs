/*
 * Json.NET models for an error report: a timestamp with its offset, and a Details block with
 * client, environment, tags, custom data, request, response, user and breadcrumbs. The
 * JsonProperty attributes fix the camelCase wire names no matter what naming settings a serializer
 * uses. FromJson is the way in from raw text and runs through the shared Converter.Settings.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Zalraria.Services.Models
{
    public class RaygunRequest
    {
        /// <summary>
        /// DateTimeOffset keeps the sender's UTC offset instead of folding the time into local
        /// time.
        /// </summary>
        [JsonProperty("occurredOn")]
        public DateTimeOffset OccurredOn { get; set; }

        [JsonProperty("details")]
        public Details Details { get; set; }

        /// <summary>
        /// Deserialization follows whatever Converter.Settings sets up. Malformed JSON makes
        /// JsonConvert throw, and the literal text "null" yields null.
        /// </summary>
        public static RaygunRequest FromJson(string json) => JsonConvert.DeserializeObject<RaygunRequest>(json, Converter.Settings);
    }

    public class Details
    {
        [JsonProperty("machineName")]
        public string MachineName { get; set; }

        /// <summary>
        /// The grouping key travels as an opaque string, and this class never computes or checks
        /// it.
        /// </summary>
        [JsonProperty("groupingKey")]
        public string GroupingKey { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("client")]
        public Client Client { get; set; }

        [JsonProperty("error")]
        public Error Error { get; set; }

        /// <summary>
        /// Inside this namespace the name Environment binds to the class below and not to
        /// System.Environment, even with using System in effect, because types in the enclosing
        /// namespace win over using directives.
        /// </summary>
        [JsonProperty("environment")]
        public Environment Environment { get; set; }

        [JsonProperty("tags")]
        public List<string> Tags { get; set; }

        [JsonProperty("userCustomData")]
        public UserCustomData UserCustomData { get; set; }

        [JsonProperty("request")]
        public Request Request { get; set; }

        [JsonProperty("response")]
        public Response Response { get; set; }

        [JsonProperty("user")]
        public RaygunUser User { get; set; }

        /// <summary>
        /// A missing "breadcrumbs" key leaves this list null rather than empty.
        /// </summary>
        [JsonProperty("breadcrumbs")]
        public List<Breadcrumb> Breadcrumbs { get; set; }
    }

    public class Breadcrumb
    {
        /// <summary>
        /// Timestamp and LineNumber are 64-bit integers. This model sets no unit or epoch for the
        /// timestamp.
        /// </summary>
        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }

        [JsonProperty("level")]
        public string Level { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("className")]
        public string ClassName { get; set; }

        [JsonProperty("methodName")]
        public string MethodName { get; set; }

        [JsonProperty("lineNumber")]
        public long LineNumber { get; set; }

        /// <summary>
        /// CustomData is a list of plain strings, so each entry has to be pre-formatted text and
        /// not a structured object.
        /// </summary>
        [JsonProperty("customData")]
        public List<string> CustomData { get; set; }
    }

    public class Client
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("clientUrl")]
        public string ClientUrl { get; set; }
    }

    /// <summary>
    /// The members are free-form strings, and the model does no parsing or validation of OS version
    /// or platform.
    /// </summary>
    public class Environment
    {
        [JsonProperty("osVersion")]
        public string OsVersion { get; set; }

        [JsonProperty("deviceManufacturer")]
        public string DeviceManufacturer { get; set; }

        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }
    }
}
