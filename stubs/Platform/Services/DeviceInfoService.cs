// Stands in for the Android head's DeviceInfoService (src/Droid/Services/DeviceInfoService.cs): the
// device is this machine (name, OS version, machine id) and the app's version is the one the
// Xamarin.Essentials stand-in reports (VersionTracking), as Android reads both from the package.
using System;
using System.IO;
using Xamarin.Essentials;
using Zalraria.Services.DeviceInfo;
using Zalraria.Services.Models;
using Environment = System.Environment;

namespace Zalraria.Platform.Services
{
    public class DeviceInfoService : IDeviceInfoService
    {
        public string Manufacturer => Environment.OSVersion.Platform.ToString();
        public string Model => Environment.MachineName;
        public string Version => Environment.OSVersion.Version.ToString();
        public string Platform => "Android";
        public string AppVersionCode => VersionTracking.CurrentBuild;
        public string AppVersionName => VersionTracking.CurrentVersion;
        public string UnifiedAppVersionFormat => $"{AppVersionName} ({AppVersionCode})";

        // Android: odd last three digits of the version code mean a beta build.
        public bool HasAppBetaInstalled => int.TryParse(AppVersionCode.Length > 3 ? AppVersionCode.Substring(AppVersionCode.Length - 3) : AppVersionCode, out var revision) && revision % 2 != 0;

        public string UUID => File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;

        // Android answers false on an emulator; this machine is no phone either.
        public bool IsDevice => false;

        public bool HasOSVersionSupported() => true;

        public UserDeviceInfo GetUserDeviceInfo() => new UserDeviceInfo
        {
            Model = Model,
            Version = Version,
            Platform = Platform,
            AppVersionCode = AppVersionCode,
            AppVersionName = AppVersionName
        };
    }
}
