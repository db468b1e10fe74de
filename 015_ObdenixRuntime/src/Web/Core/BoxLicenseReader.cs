using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Common;
using Obdenix.Runtime.Web.Management;

namespace Obdenix.Runtime.Web.Core
{
    /// <summary>
    /// Reads the device's activated license from the box values. Returns <see cref="License.None"/> when the value is
    /// not present.
    /// </summary>
    public static class BoxLicenseReader
    {
        /// <summary>
        /// Key under which the encrypted license string is stored in the box values.
        /// </summary>
        private const string LicenseValueName = "License";

        /// <summary>"*" in a license line means the license is not tied to a particular machine.</summary>
        public const string GlobalLicenseMarker = "*";

        /// <summary>
        /// Convenience wrapper that drops the expiry from ReadWithExpiryAsync.
        /// </summary>
        public static async Task<License> ReadAsync(WebEnvironmentService environmentService, CancellationToken cancellationToken = default)
        {
            var (license, _) = await ReadWithExpiryAsync(environmentService, cancellationToken).ConfigureAwait(false);
            return license;
        }

        /// <summary>
        /// Like <see cref="ReadAsync"/>, but also reports the expiry of a <see cref="License.Temporary"/> license when known
        /// (otherwise <c>null</c>).
        /// </summary>
        public static async Task<(License license, DateTime? temporaryUntil)> ReadWithExpiryAsync(WebEnvironmentService environmentService, CancellationToken cancellationToken = default)
        {
            // The token is only checked here, because GetObdenixValuesAsync takes no token and
            // cannot be cancelled once started.
            cancellationToken.ThrowIfCancellationRequested();
            var boxValues = await environmentService.GetObdenixValuesAsync().ConfigureAwait(false);
            var licenseString = boxValues.TryGetValue(LicenseValueName, out var value) ? value : null;
            // A missing value gives None, which differs from BadLicense: a value that is present
            // but unusable always yields BadLicense.
            if (licenseString is null)
            {
                return (License.None, null);
            }

            var license = GetLicenseFromLicenseString(licenseString, out var temporaryUntil);
            return (license, temporaryUntil);
        }

        /// <summary>Return the display name of the license.</summary>
        public static string GetDisplayName(License license)
        {
            return license switch
            {
                License.Professional => "Pro",
                License.Enterprise => "Enterprise",
                License.Basic => "Basic",
                License.Community => "Community",
                License.Temporary => "Temporary",
                License.None => "No license",
                _ => "Bad License",
            };
        }

        /// <summary>
        /// The decrypted text is expected as "machines:type". If decryption gives null, there are
        /// fewer than two fields, or the machine does not match, the result is BadLicense.
        /// </summary>
        private static License GetLicenseFromLicenseString(string licenseString, out DateTime? temporaryUntil)
        {
            var licenseStringDecrypted = CryptoBase.DecryptText(licenseString);
            var parts = licenseStringDecrypted?.Split(':');
            if (parts is { Length: >= 2 })
            {
                string checkableLicenses = parts[0];
                string configuredLicense = parts[1];
                if (IsThisMachine(checkableLicenses))
                {
                    return GetLicense(configuredLicense, out temporaryUntil);
                }
            }

            temporaryUntil = null;
            return License.BadLicense;
        }

        /// <summary>
        /// The machine list is ';'-separated. The global marker matches any machine.
        /// </summary>
        private static bool IsThisMachine(string checkableLicenses)
        {
            if (checkableLicenses.Split(';').Contains(GlobalLicenseMarker))
            {
                return true;
            }

            // A (handler) machine can have several network interfaces and every one has its own MAC address.
            // A license can contain more than one MAC address, so check against the addresses of all
            // physical interfaces (loopback and tunnels hold no MAC address).
            var macAddresses = NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.NetworkInterfaceType != NetworkInterfaceType.Loopback
                              && nic.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                .Select(nic => nic.GetPhysicalAddress().ToString())
                .ToList();

            // This is an exact, case-sensitive comparison with PhysicalAddress.ToString(), which
            // gives uppercase hex with no separators, so license entries must use that form.
            return checkableLicenses.Split(';').Any(macAddresses.Contains);
        }

        /// <summary>
        /// The expiry is cleared up front so that every return path leaves the out value set.
        /// </summary>
        private static License GetLicense(string licenseType, out DateTime? temporaryUntil)
        {
            temporaryUntil = null;
            switch (licenseType)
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
                    // A temporary license carries its expiry after a ':' in the form ddMMyyyy.
                    var parts = licenseType.Split(':');
                    // A date that fails to parse gives BadLicense. The expiry is only reported
                    // here and is not compared with the current date.
                    if (parts is { Length: >= 2 } && DateTime.TryParseExact(parts[1], "ddMMyyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var expiry))
                    {
                        temporaryUntil = expiry;
                        return License.Temporary;
                    }

                    return License.BadLicense;
            }
        }
    }
}
