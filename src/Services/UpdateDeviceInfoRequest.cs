/*
 * Carries the app version, platform, beta flag and client id for a device update, plus nested
 * device info, and models a version reply.
 */
using Zalraria.Models;
using Newtonsoft.Json;
using Zalraria.Services.Models;

namespace Zalraria.Services
{
    public class UpdateDeviceInfoRequest
    {
        public string app_version_code { get; set; }
        public string app_version_name { get; set; }
        public string device_platform { get; set; }
        public bool is_beta { get; set; }
        public string client_id { get; set; }
        /// <summary>
        /// Sits beside client_id, so serialized output carries both keys.
        /// </summary>
        public string clientId { get; set; }
        /// <summary>
        /// A public field set to a new object, so it is non-null until reassigned.
        /// </summary>
        public UserDeviceInfo deviceInfo = new UserDeviceInfo();
    }

    public class AppVersionResponse
    {
        public string version { get; set; }
    }
}
