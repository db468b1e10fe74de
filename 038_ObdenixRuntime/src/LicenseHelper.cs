/*
 * Decides which license tier applies by decrypting a license string of the form
 * "<entries>:<type>". Entries is a ';'-separated list that must hold either an entry starting with
 * "*" or the physical address of a local adapter. GetLicenseFromLicenseString checks the entries
 * with CheckValidity and then maps the type part with GetLicense. A failure at any step gives
 * License.BadLicense.
 */
using System.Linq;

namespace Obdenix.Runtime
{
    public static class LicenseHelper
    {
        public const string GlobalLicenseMarker = "*";

        public static License GetLicenseFromLicenseString(string licenseString, out System.Nullable<System.DateTime> temp)
        {
            var decryptedLicense = Obdenix.Common.CryptoBase.DecryptText(licenseString);

            // Only the text after the first colon and before any second one is passed on as the
            // type.
            if (!Obdenix.StringExtensions.IsNullOrEmpty(decryptedLicense) && decryptedLicense.Split(':').Length > 1 && CheckValidity(decryptedLicense.Split(':')[0]))
            {
                return GetLicense(decryptedLicense.Split(':')[1], out temp);
            }

            temp = null;
            return License.BadLicense;
        }

        private static bool CheckValidity(string checkableLicensesString)
        {
            var checkableMacAddresses = checkableLicensesString.Split(';');

            // An entry beginning with "*" makes the license valid on any machine.
            if (checkableMacAddresses.Any(license => license.StartsWith("*", System.StringComparison.Ordinal)))
            {
                return true;
            }

            var macAddresses = System.Net.NetworkInformation.NetworkInterface
                .GetAllNetworkInterfaces()
                .Where(nic => nic.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback &&
                              nic.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Tunnel)
                .Select(nic => nic.GetPhysicalAddress().ToString())
                .ToList();

            foreach (var macAddress in checkableMacAddresses)
            {
                if (macAddresses.Contains(macAddress))
                {
                    return true;
                }
            }

            return false;
        }

        public static License GetLicense(string licenseType, out System.Nullable<System.DateTime> temp)
        {
            temp = null;
            // The codes "5", "4", "1" and "2" map to Community, Basic, Professional and
            // Enterprise, and temp stays null for them.
            switch(licenseType)
            {
                case "5":
                    return License.Community;
                case "4":
                    return License.Basic;
                case "1":
                    return License.Professional;
                case "2":
                    return License.Enterprise;
                default:
                    // Any other value is read as "<x>:<date>" with the date in ddMMyyyy form. A
                    // valid date gives Temporary and stores the date in temp; anything else gives
                    // BadLicense.
                    var dateParts = licenseType.Split(':');
                    if (dateParts.Length > 1 && System.DateTime.TryParseExact(dateParts[1], "ddMMyyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var value))
                    {
                        temp = value;
                        return License.Temporary;
                    }
                    break;
            }

            return License.BadLicense;
        }
    }
}
