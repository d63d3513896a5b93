/*
 * Compile-time constants for the discovery port, device selection and message switches.
 */
namespace IxvaNor
{
    static class AppConfig
    {
        public const int    DiscoveryPort = 18517;
        public const bool   DeviceSelectionShowAlways = false;
        public const bool   ShowMessageWhileLostDevicefound = true;
    }
}
