using System;
using System.Reflection;
using Microsoft.Phone.Info;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Tasks;

namespace torroFen
{
    /// <summary>
    /// Licence and version: a full Marketplace licence, or a PayPal purchase registered for this
    /// device (setting "cil" holds the device id the publisher's service accepted).
    /// </summary>
    public static class lic
    {
        // PayPal button id, given by the publisher's service with the ads.
        public static string ppID = "";

        public static bool hasLicense()
        {
            return !new LicenseInformation().IsTrial() || App.settings.getSetting("cil", "") == GetDeviceUniqueID();
        }

        public static string GetDeviceUniqueID()
        {
            return Convert.ToBase64String((byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId"));
        }

        public static string getVersion()
        {
            return new AssemblyName(typeof(lic).Assembly.FullName).Version.ToString();
        }

        /// <summary>
        /// Always the same text for the same input, so stored values can be compared.
        /// </summary>
        public static string Encrypt(string text)
        {
            return new security().Encrypt(text, "torroFen");
        }

        public static void buyMarketplace()
        {
            new MarketplaceDetailTask { ContentType = MarketplaceContentType.Applications }.Show();
        }
    }
}
