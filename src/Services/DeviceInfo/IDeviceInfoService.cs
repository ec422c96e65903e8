/*
 * Describes the phone and the installed app: manufacturer, model, OS version, platform, app
 * version code and name, a beta flag, an identifier and a real-device flag. It also offers an
 * OS-support check and returns a UserDeviceInfo model.
 */
using Zalraria.Services.Models;

namespace Zalraria.Services.DeviceInfo
{
    public interface IDeviceInfoService
    {
        bool HasOSVersionSupported();
        string Manufacturer { get; }
        string Model { get; }
        string Version { get; }
        string Platform { get; }
        string AppVersionCode { get; }
        string AppVersionName { get; }
        bool HasAppBetaInstalled { get; }

        bool IsDevice { get; }
        string UUID { get; }
        string UnifiedAppVersionFormat { get; }

        UserDeviceInfo GetUserDeviceInfo();
    }
}
