// Stand-in for the Syncfusion.Licensing package (not served here): it keeps the key it is given
// and validates none, since no Syncfusion control is used.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static string RegisteredKey { get; private set; }

        public static void RegisterLicense(string licenseKey) => RegisteredKey = licenseKey;
    }
}
