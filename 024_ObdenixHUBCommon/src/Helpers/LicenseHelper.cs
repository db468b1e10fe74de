/*
 * Decrypts a Base64 AES-CBC license string, checks it against the machine's MAC addresses and maps
 * its feature code to a License value, turning every failure into BadLicense rather than an
 * exception. GetLicenseId encodes up to three MAC addresses, and CheckBoxId checks a box id
 * pattern.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Obdenix.HUB.Common.Extensions;
using PCLCrypto;
using PCLCrypto.NetFxCrypto;
using static PCLCrypto.WinRTCrypto;

namespace Obdenix.HUB.Common.Helpers
{
    public static class LicenseHelper
    {
        public enum License
        {
            BadLicense = -1,
            None = 0,
            Professional = 1,
            Enterprise = 2,
            Temporary = 3,
            Basic = 4,
            Community = 5
        }

        private static ISymmetricKeyAlgorithmProvider SymmetricKeyAlgorithmProvider { get; } = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);
        /// <summary>
        /// Built once from GetKey and shared by every GetLicense call.
        /// </summary>
        private static ICryptographicKey CryptographicKey { get; } = SymmetricKeyAlgorithmProvider.CreateSymmetricKey(GetKey());

        public static License GetLicense(string physicalAddresses, string runtimeVersion, string licenseString)
        {
            try
            {
                string licensePlain;

                try
                {
                    var cryptoTransform = CryptographicEngine.CreateDecryptor(CryptographicKey, null);
                    using var chipherTextStream = new MemoryStream(Convert.FromBase64String(licenseString ?? string.Empty));
                    using var cryptoStream = new CryptoStream(chipherTextStream, cryptoTransform, CryptoStreamMode.Read);
                    using var streamReader = new StreamReader(cryptoStream);
                    licensePlain = streamReader.ReadToEnd();
                }
                catch
                {
                    return License.BadLicense;
                }

                // The plaintext must hold exactly one ':'; e.g. "AA11;BB22:1" splits into the MAC
                // list "AA11;BB22" and the feature "1".
                if (licensePlain.Split(':').Length != 2)
                {
                    return License.BadLicense;
                }

                var licenseFeature = licensePlain.Split(':')[1];

                var isOldRuntime = false;
                if (Version.TryParse(runtimeVersion, out var runtimeVersionObject) && runtimeVersionObject < Version.Parse("2.17.0.0")) // Abwärtskompatibiltät
                {
                    isOldRuntime = true;           // für alte Runtimes
                }

                var macs = physicalAddresses.Split(';');
                var licenseAddresses = licensePlain.Split(';');


                // Splitting the plaintext by ';' and taking each part before ':' yields the
                // licensed MACs ("AA11" and "BB22" above); a match between any one of them and any
                // given address is enough.
                if (physicalAddresses.IsNotNullOrEmpty() && !macs.Any(mac => licenseAddresses.Any(s2Elem => mac.Equals(s2Elem.Split(':')[0]))) && !isOldRuntime) // Mac-Adressen überprüfen
                {
                    return License.BadLicense;
                }

                switch (licenseFeature)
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
                    {
                        // Any other feature counts as Temporary only when it is exactly a ddMMyyyy
                        // date in invariant culture.
                        if (DateTime.TryParseExact(licensePlain.Split(':')[1].AsSpan(), "ddMMyyyy".AsSpan(), CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                        {
                            return License.Temporary;
                        }
                        break;
                    }
                }

                return License.BadLicense;
            }
            catch (Exception)
            {
                return License.BadLicense;
            }
        }

        public static bool CheckBoxId(string boxId)
        {
            if (string.IsNullOrEmpty(boxId)) return false;

            // Matches PB, PBR or PBC followed by at least four digits, e.g. "PBC0042", but not
            // "PB123" or "pb1234".
            var regex = new Regex(@"^(PBR|PB|PBC)\d{4,}$");

            return regex.IsMatch(boxId);
        }

        public static string GetLicenseId(List<string> physicalAddresses)
        {
            // Dashes are removed and only the first three addresses kept, e.g. "00-1A-2B" becomes
            // "001A2B", before the ";" join and UTF-8 Base64 encoding.
            var addresses = physicalAddresses.Select(cont => cont.Replace("-", "")).Take(3).ToList();
            var concatAddresses = string.Join(";", addresses);

            return Convert.ToBase64String(Encoding.UTF8.GetBytes(concatAddresses));
        }

        /// <summary>
        /// Derives a 16-byte AES key with 5000 iterations; changing the password, salt, count or
        /// length makes every existing license string decrypt to BadLicense.
        /// </summary>
        private static byte[] GetKey()
        {
            var salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

            return DeriveBytes.GetBytes("LICENSE_KEY_PASSWORD_PLACEHOLDER", salt, 5000, 16);
        }
    }
}
