/*
 * Reads licence data for devices. GetLicense decrypts a licence string, checks that it names one
 * of the device's physical addresses, and maps its type field to a License value.
 * GetTempLicenseDate extracts the date of a temporary licence. The remaining methods check a box
 * ID pattern and build a Base64 licence ID from connection addresses.
 */
using License = Obdenix.Runtime.License;
using Obdenix.Common;
using Obdenix.Common.Types;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Obdenix.Designer.Helpers
{
    public static class LicenseHelper
    {
        /// <summary>
        /// Gets a license for the specified license string and device information.
        /// </summary>
        public static License GetLicense(ObdenixDevice device, string licenseString)
        {
            // Any exception, including a failed decryption or a null PhysicalAddresses failing in
            // Split, ends as License.BadLicense through the catch.
            try
            {
                var license = CryptoBase.DecryptText(licenseString);
                // The decrypted text must hold exactly one ':'; the part after it is the type
                // field.
                var splitted = license.Split(':');
                if (splitted.Length != 2)
                    return License.BadLicense;
                var type = splitted[1];
                var skipAddressCheck = false;
                if (System.Version.TryParse(device.RuntimeVersion, out System.Version version))
                {
                    if (System.Version.Parse("2.17.0.0") > version)
                        skipAddressCheck = true;
                }
                var physicalAddresses = device.PhysicalAddresses.Split(';');
                // The whole text is split here, so the last entry still carries the ':type'
                // suffix, which the comparison below strips with Split(':')[0]. For A;B:5 the
                // addresses compared are A and B.
                var licenseAddresses = license.Split(';');
                if (licenseAddresses.Any(address => address.StartsWith("*", StringComparison.Ordinal)))
                    skipAddressCheck = true;
                // The licence is rejected only when the device reports addresses, none of them
                // equals a licence address exactly, and no skip applies. A device with no
                // addresses passes this step.
                if (StringExtensions.IsNotNullOrEmpty(device.PhysicalAddresses) &&
                    !physicalAddresses.Any(mac => licenseAddresses.Any(s2Elem => mac.Equals(s2Elem.Split(':')[0]))) &&
                    !skipAddressCheck)
                    return License.BadLicense;
                switch (type)
                {
                    case "5": return License.Community;
                    case "4": return License.Basic;
                    case "1": return License.Professional;
                    case "2": return License.Enterprise;
                    default:
                        // Any other type field that parses as a ddMMyyyy date counts as Temporary;
                        // the date is not compared with the current date here.
                        if (DateTime.TryParseExact(license.Split(':')[1], "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                            return License.Temporary;
                        break;
                }
                return License.BadLicense;
            }
            catch (Exception)
            {
                return License.BadLicense;
            }
        }

        /// <summary>
        /// Gets the temporary license date from a license string.
        /// </summary>
        /// <param name="licenseString">Encrypted license string.</param>
        /// <returns>Date of a temporary license.</returns>
        public static DateTime? GetTempLicenseDate(string licenseString)
        {
            var license = CryptoBase.DecryptText(licenseString);
            // Unlike GetLicense there is no try block here, so decryption errors reach the caller.
            if (license.Split(':').Length != 2 || license.Split(':')[1].Length != 8)
                return null;
            if (DateTime.TryParseExact(license.Split(':')[1], "ddMMyyyy", CultureInfo.InvariantCulture,
                                       DateTimeStyles.None, out DateTime date))
                return date;
            return null;
        }

        public static bool CheckBoxId(string boxId)
        {
            if (string.IsNullOrEmpty(boxId))
                return false;
            // The pattern is PBR, PB or PBC followed by at least four digits: PB1234 and PBC00001
            // match, PB123 does not.
            var regex = new Regex(@"^(PBR|PB|PBC)\d{4,}$");
            return regex.IsMatch(boxId);
        }

        /// <summary>
        /// Gets a Obdenix Box license ID based our of IP/MAC connections.
        /// </summary>
        /// <param name="connections">IP/MAC connections of a Obdenix Box [It is recommended to use the first 3 prefered physical device addresses]</param>
        /// <returns>License ID</returns>
        public static string GetLicenseId(List<IPv4Connection> connections)
        {
            // Hyphens are removed and only the first three connections are used, so AA-BB and
            // CC-DD give AABB;CCDD, which is then Base64-encoded as UTF-8. Fewer than three
            // connections give fewer entries.
            var uniqueIds = connections.Select(cont => cont.PhysicalAddress.Replace("-", "")).Take(3).ToList();
            var idString = string.Join(";", uniqueIds);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(idString));
        }

    }
}
