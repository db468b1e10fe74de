/*
 * Holds the result of decoding a license key: its limits, the two allowed machine names, whether
 * it is valid and why it is not.
 */
using System;

namespace Obdenix.HUB.BLL.Services
{
    public class LicenseInfo
    {
        /// <summary>
        /// Same value that LicenseKeyService assigns as the hub-flow count for the HubAndFlows
        /// type.
        /// </summary>
        public const int UnlimitedHubFlows = int.MaxValue;

        private DateTime _expirationDate;
        public DateTime ExpirationDate
        {
            get => _expirationDate;
            internal set
            {
                _expirationDate = value;

                // Computed once when the date is set, against today's local date, so it does not
                // change as days pass; a date 10 days ahead gives 10 and a past date gives a
                // negative value.
                DaysUntilExpiration = (_expirationDate - DateTime.Today).Days;
            }
        }

        public int DaysUntilExpiration { get; private set; }

        public string MachineName2 { get; internal set; }

        public string MachineName1 { get; internal set; }

        public LicenseType LicenseType { get; internal set; }

        public int HubFlows { get; internal set; }

        public int ObdenixLinks { get; internal set; }

        public int ObdenixLinkUsers { get; internal set; }

        public bool IsValid { get; internal set; }

        public string InvalidReason { get; internal set; }

        public static LicenseInfo CreateDefaultInvalid(string reason) => new()
        {
            ExpirationDate = DateTime.MinValue,
            MachineName1 = string.Empty,
            MachineName2 = string.Empty,
            LicenseType = LicenseType.HubOnly,
            IsValid = false,
            InvalidReason = reason
        };
    }
}
