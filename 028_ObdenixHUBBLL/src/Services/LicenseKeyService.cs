/*
 * Turns an encrypted license key string into a LicenseInfo and can mint a trial key for the local
 * machine. A key is Base64 AES-CBC ciphertext of a semicolon-separated record. The record holds
 * two machine names, an expiry date as ddMMyyyy, a numeric license type, then hub-flow, link and
 * link-user counts, and older keys may lack the last count. CheckKey lazily fills two instance
 * fields with the cipher key. Every public entry point calls CheckKey before EncryptText or
 * DecryptText uses those fields.
 */
using System.Diagnostics;
using System.Globalization;
using System.Net;
using PCLCrypto;

namespace Obdenix.HUB.BLL.Services
{
    public class LicenseKeyService : Abstractions.Services.ILicenseKeyService
    {
        private const int KeyValidityInDays = 60;
        private const int TrialKeyHubFlows = 10;
        private const int TrialKeyObdenixLinks = 5;
        private const int TrialKeyObdenixLinkUsers = 5;
        /// <summary>
        /// Lower bound on the link count for the HubOnly and HubAndFlows types, applied in
        /// GetObdenixLinkCount.
        /// </summary>
        private const int OriginalTypeObdenixLinks = 1;
        /// <summary>
        /// Link-user count given to keys that have no seventh field.
        /// </summary>
        private const int LegacyKeyObdenixLinkUsers = 1;

        private ISymmetricKeyAlgorithmProvider _symmetricKeyAlgorithmProvider;
        private ICryptographicKey _cryptographicKey;

        public Task<LicenseInfo> GetEffectiveLicenseAsync(string licenseKey)
            => DecryptLicenseKey(licenseKey);

        public async Task<bool> ValidateLicenseKey(string licenseKey, DateTime? referenceDate = null)
        {
            CheckKey();
            // Validity is exactly what DecryptLicenseKey reports, so both the expiry check and the
            // hostname check apply.
            var info = await DecryptLicenseKey(licenseKey);
            return info.IsValid;
        }

        public async Task<LicenseInfo> DecryptLicenseKey(string licenseKey)
        {
            CheckKey();

            var isValid = true;
            LicenseInfo licenseInfo;
            var invalidReason = string.Empty;
            try
            {
                var decryptedLicenseKeyString = await DecryptText(licenseKey);

                // Any failure from here on ends in the catch and yields an invalid LicenseInfo
                // instead of an exception: bad Base64, wrong padding, fewer than four fields or a
                // non-numeric type.
                var values = decryptedLicenseKeyString.Split(';');

                var licenseMachine = Dns.GetHostName();

                var name1 = values[0];
                var name2 = values[1];
                var invalidReasons = new List<string>();

                // A key that expires today is still valid. If the date does not parse,
                // expirationDate stays DateTime.MinValue and is still stored in the result.
                if (!DateTime.TryParseExact(values[2], "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None,
                        out var expirationDate) || expirationDate < DateTime.Today)
                {
                    isValid = false;
                    invalidReasons.Add("License expired");
                }

                // The local host name must equal either name, ignoring case. Both checks can fail
                // together, which gives "License expired, Hostname not matching".
                if (!(name1.Equals(licenseMachine, StringComparison.OrdinalIgnoreCase)
                      || name2.Equals(licenseMachine, StringComparison.OrdinalIgnoreCase)))
                {
                    isValid = false;
                    invalidReasons.Add("Hostname not matching");
                }

                invalidReason = string.Join(", ", invalidReasons);

                // The cast accepts any integer, so a type that is not a named value reaches the
                // default branches of the count helpers.
                var licenseType = (LicenseType)int.Parse(values[3]);
                var hubFlows = GetHubFlowCount(licenseType, values);
                var obdenixLinks = GetObdenixLinkCount(licenseType, values);
                var obdenixLinkUsers = GetObdenixLinkUserCount(values);
                licenseInfo = new LicenseInfo()
                {
                    ExpirationDate = expirationDate,
                    MachineName1 = name1,
                    MachineName2 = name2,
                    LicenseType = licenseType,
                    HubFlows = hubFlows,
                    ObdenixLinks = obdenixLinks,
                    ObdenixLinkUsers = obdenixLinkUsers,
                    IsValid = isValid,
                    InvalidReason = invalidReason
                };
            }
            catch (Exception e)
            {
                // Each logging call is wrapped on its own, so a failing logger or event log write
                // cannot turn the invalid result into an exception.
                try
                {
                    Serilog.Log.Error("There was an error parsing the license type.");
                }
                catch
                {
                }

                try
                {
                    EventLog.WriteEntry("Obdenix Hub",
                        "There was an error parsing the license type.\r\n" + e,
                        EventLogEntryType.Error);
                }
                catch
                {
                }

                isValid = false;
                invalidReason = $"License string could not be parsed";
                licenseInfo = new LicenseInfo()
                {
                    ExpirationDate = DateTime.MinValue,
                    MachineName1 = null,
                    MachineName2 = null,
                    LicenseType = LicenseType.HubOnly,
                    IsValid = isValid,
                    InvalidReason = invalidReason
                };
            }
            return licenseInfo;
        }

        /// <summary>
        /// HubOnly gets no flows and HubAndFlows gets int.MaxValue, the same as
        /// LicenseInfo.UnlimitedHubFlows; every other type reads field 4.
        /// </summary>
        private static int GetHubFlowCount(LicenseType licenseType, string[] values) => licenseType switch
        {
            LicenseType.HubOnly => 0,
            LicenseType.HubAndFlows => int.MaxValue,
            _ => ParseLicenseCount(values, 4)
        };

        private static int GetObdenixLinkCount(LicenseType licenseType, string[] values)
        {
            var obdenixLinks = ParseLicenseCount(values, 5);
            // For these two types a field of 0, or a missing field, still gives 1 link, while a
            // field of 4 gives 4; other types take the parsed value as is.
            return licenseType is LicenseType.HubOnly or LicenseType.HubAndFlows
                ? Math.Max(OriginalTypeObdenixLinks, obdenixLinks)
                : obdenixLinks;
        }

        private static int GetObdenixLinkUserCount(string[] values)
            => values.Length > 6
                ? ParseLicenseCount(values, 6)
                : LegacyKeyObdenixLinkUsers;

        private static int ParseLicenseCount(string[] values, int index)
            => values.Length > index && int.TryParse(values[index], out var count) && count >= 0 ? count : 0;

        public async Task<string> CreateTrialKey()
        {
            CheckKey();

            var machineName = Dns.GetHostName();

            // Both machine names are the current host and the type field is 3, so the trial only
            // validates on this machine and for KeyValidityInDays days; the trial counts go into
            // fields 4 to 6.
            var text =
                $"{machineName};{machineName};{DateTime.Today.AddDays(KeyValidityInDays).ToString("ddMMyyyy")};3;{TrialKeyHubFlows};{TrialKeyObdenixLinks};{TrialKeyObdenixLinkUsers}";
            return await EncryptText(text);
        }

        private void CheckKey()
        {
            // Runs once per instance, and later calls reuse the provider and key.
            if (_symmetricKeyAlgorithmProvider == null || _cryptographicKey == null)
            {
                _symmetricKeyAlgorithmProvider =
                    WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);
                _cryptographicKey = _symmetricKeyAlgorithmProvider.CreateSymmetricKey(GetKey());
            }
        }

        private byte[] GetKey()
        {
            var key = "<LICENSE_KEY_PASSPHRASE>";

            var salt = new[] { (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00, (byte)0x00 };
            var iterations = 5000;
            var numberOfBytesToBeProduced = 16;

            // Derives a 16-byte AES key from the fixed passphrase and salt with 5000 iterations;
            // changing any of these values makes every key issued with the old values fail to
            // decrypt.
            return NetFxCrypto.DeriveBytes.GetBytes(key, salt, iterations, numberOfBytesToBeProduced);
        }

        private async Task<string> EncryptText(string text)
        {
            // _cryptographicKey must already be set by CheckKey.
            var cryptoTransform = WinRTCrypto.CryptographicEngine.CreateEncryptor(_cryptographicKey);
            byte[] encryptedBytes = null;
            using (var ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, cryptoTransform, CryptoStreamMode.Write))
                {
                    using (var sw = new StreamWriter(cs))
                    {
                        await sw.WriteAsync(text ?? string.Empty);
                    }
                }

                // Read only after the inner usings close, because disposing the writer and the
                // CryptoStream flushes the text and writes the final padded block.
                encryptedBytes = ms.ToArray();
            }

            return Convert.ToBase64String(encryptedBytes);
        }

        private async Task<string> DecryptText(string text)
        {
            var cryptoTransform = WinRTCrypto.CryptographicEngine.CreateDecryptor(_cryptographicKey);
            // A null key decodes to no bytes, and invalid Base64 throws FormatException, which
            // DecryptLicenseKey catches.
            using (var ms = new MemoryStream(Convert.FromBase64String(text ?? string.Empty)))
            {
                using (var cs = new CryptoStream(ms, cryptoTransform, CryptoStreamMode.Read))
                {
                    using (var sr = new StreamReader(cs))
                    {
                        return await sr.ReadToEndAsync();
                    }
                }
            }
        }
    }
}
