/*
 * Holds user identity fields and a separate domain and area pair, each mapped to a camel-case JSON
 * key by a Newtonsoft attribute.
 */
namespace Zalraria.Services.Models
{
    using Newtonsoft.Json;

	public class RaygunUser
    {
        [JsonProperty("identifier")]
        public string Identifier { get; set; }

        /// <summary>
        /// A plain bool, so it is written as JSON true or false and reads false when never set.
        /// </summary>
        [JsonProperty("isAnonymous")]
        public bool IsAnonymous { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("fullName")]
        public string FullName { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("uuid")]
        public string Uuid { get; set; }
	}

    public class UserCustomData
    {
        [JsonProperty("domain")]
        public string Domain { get; set; }

        [JsonProperty("area")]
        public string Area { get; set; }
    }
}
