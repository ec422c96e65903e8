// Stand-in for the Xam.Plugin.Connectivity package (not served here): the enum the app names.
namespace Plugin.Connectivity.Abstractions
{
    public enum ConnectionType
    {
        Cellular,
        WiFi,
        Desktop,
        Wimax,
        Other,
        Bluetooth
    }
}
