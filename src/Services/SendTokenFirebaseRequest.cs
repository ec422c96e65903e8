/*
 * Pairs a client id with a Firebase token and models a topic response of general topic names plus
 * two dates kept as strings.
 */
namespace Zalraria.Services
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class FirebaseRequest
    {
        public string ClientId { get; set; }
        public string FirebaseToken { get; set; }
    }
    public class FirebaseTopicResponse
    {
        public List<string> GeneralTopics { get; set; }
        public string DuploLaunchingDate { get; set; }
        public string DuploLaunchingDateInternal { get; set; }
    }
}
