/*
 * Reports facts about the device and the installed app for shared code. It reads them from
 * Android's Build constants and from the package manager's info for this app. The version
 * properties query the package manager each time they are read, and the combined and beta
 * properties build on those reads. GetUserDeviceInfo gathers a subset of these values into a
 * UserDeviceInfo model.
 */
using System;
using AndroidApp = Android.App.Application;
using AndroidOS = Android.OS.Build;
using Zalraria.Services.DeviceInfo;
using Zalraria.Services.Models;

namespace Zalraria.Droid.Services
{
    public class DeviceInfoService : IDeviceInfoService
    {
        public string Manufacturer
        {
            get
            {
                return Android.OS.Build.Manufacturer;
            }
        }

        /// <summary>
        /// Joins brand and model with a space. For example, brand "acme" and model "X1" give "acme
        /// X1".
        /// </summary>
        public string Model
        {
            get
            {
                return $"{AndroidOS.Brand} {AndroidOS.Model}";
            }
        }

        public string Version
        {
            get
            {
                return AndroidOS.VERSION.Release;
            }
        }

        public string Platform
        {
            get
            {
                return "Android";
            }
        }

        /// <summary>
        /// Every read queries the package manager again; the integer version code is returned as
        /// text.
        /// </summary>
        public string AppVersionCode
        {
            get
            {
                var context = AndroidApp.Context;
                var versionCode = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode;
                return versionCode.ToString();
            }
        }

        public string AppVersionName
        {
            get
            {
                var context = AndroidApp.Context;
                var versionName = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
                return versionName;
            }
        }

        /// <summary>
        /// A version name of 2.3.1 with code 203005 gives "2.3.1 (203005)".
        /// </summary>
        public string UnifiedAppVersionFormat
        {
            get
            {
                return $"{AppVersionName} ({AppVersionCode})";
            }
        }

        /// <summary>
        /// The last three digits of the version code are read as a revision, and an odd revision
        /// counts as a beta. For example, 203005 gives "005", which is 5 and odd, so the result is
        /// true; 203004 gives false. A version code shorter than three digits makes Substring
        /// throw.
        /// </summary>
        public bool HasAppBetaInstalled
        {
            get
            {
                var lastThreeDigits = AppVersionCode.Substring(AppVersionCode.Length - 3);
                var appRevision = Convert.ToInt32(lastThreeDigits);
                return appRevision % 2 != 0;
            }
        }

        public string UUID
        {
            get
            {
                return Android.OS.Build.Serial;
            }
        }

        /// <summary>
        /// The device counts as an emulator when any one of these fingerprint, model, manufacturer,
        /// brand-and-device or product markers matches. Contains is case-sensitive, so "emulator"
        /// in lower case is not matched.
        /// </summary>
        public bool IsDevice
        {
            get
            {
                var isEmulator = AndroidOS.Fingerprint.StartsWith("generic", StringComparison.InvariantCulture)
                    || AndroidOS.Fingerprint.StartsWith("unknown", StringComparison.InvariantCulture)
                    || AndroidOS.Model.Contains("google_sdk")
                    || AndroidOS.Model.Contains("Emulator")
                    || AndroidOS.Model.Contains("Android SDK built for x86")
                    || AndroidOS.Manufacturer.Contains("Genymotion")
                    || (AndroidOS.Brand.StartsWith("generic", StringComparison.InvariantCulture)
                        && AndroidOS.Device.StartsWith("generic", StringComparison.InvariantCulture))
                    || AndroidOS.Product.Equals("google_sdk", StringComparison.InvariantCulture);
                return !isEmulator;
            }
        }

        public bool HasOSVersionSupported()
        {
            //This App only support Android 5 or above
            if (AndroidOS.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop)
                return true;
            return false;
        }

        /// <summary>
        /// Manufacturer and UUID are left out. Each property read here runs its getter, so both
        /// version values query the package manager again.
        /// </summary>
        public UserDeviceInfo GetUserDeviceInfo()
        {
            return new UserDeviceInfo
            {
                Model = Model,
                Version = Version,
                Platform = Platform,
                AppVersionCode = AppVersionCode,
                AppVersionName = AppVersionName
            };
        }
    }
}
