// Stand-in of what the phone tells about itself: the network in use (Microsoft.Phone.Net.NetworkInformation), the
// device id (Microsoft.Phone.Info), the marketplace licence (Microsoft.Phone.Marketplace), all as the host says.
using System;
using System.Text;
using WindowsPhone;

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType { None = 0, Ethernet = 6, Wireless80211 = 71, MobileBroadbandGsm = 145, MobileBroadbandCdma = 146 }

    public static class NetworkInterface
    {
        // Wi-Fi unless the host says otherwise.
        public static NetworkInterfaceType NetworkInterfaceType { get; internal set; } = NetworkInterfaceType.Wireless80211;
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        public static object GetValue(string propertyName)
        {
            object value;
            if (!TryGetValue(propertyName, out value)) throw new ArgumentOutOfRangeException("propertyName");
            return value;
        }

        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            propertyValue = propertyName == "DeviceUniqueId" ? Encoding.UTF8.GetBytes(PhoneHost.DeviceId) : null;
            return propertyValue != null;
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    public sealed class LicenseInformation
    {
        public bool IsTrial() { return PhoneHost.Trial; }
    }
}

namespace Microsoft.Devices
{
    // The app only names this namespace in a using line.
    public enum DeviceType { Emulator, Device }
}
