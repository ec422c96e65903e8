/*
 * Pairs a client identifier with a device information service so both travel as one request.
 */
using Zalraria.Models;
using Zalraria.Services.DeviceInfo;

namespace Zalraria.Services
{
    public class DeviceInfoRequest
    {
        public string ClientId { get; set; }
        public IDeviceInfoService DeviceInfo { get; set; }
    }
}
