using Obdenix.HUB.Data.Common.Enums;

namespace Obdenix.HUB.BLL.DTO.Response.Licensing
{
    /// <summary>
    /// API Response for the check_license command
    /// </summary>
    public class CheckLicenseResult
    {
        /// <summary>
        /// Whether the license key is valid
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// The date of the license expiration
        /// </summary>
        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// The number of days until expiration
        /// </summary>
        public int DaysToExpiration { get; set; }

        /// <summary>
        /// Whether the user has the permission to update the product key
        /// </summary>
        public bool CanUpdateLicenseKey { get; set; }

        /// <summary>
        /// Whether any license key is present at all
        /// </summary>
        public bool AnyLicenseKeyPresent { get; set; }

        /// <summary>
        /// The reason that the license is invalid
        /// </summary>
        public string InvalidReason { get; set; } = string.Empty;

        /// <summary>
        /// These four counts are plain integers passed to the client.
        /// LicenseOverrunResult.HasOverrun is true if any of its three IsOver flags is set.
        /// </summary>
        public int LicenseType { get; set; }
        public int HubFlows { get; set; }
        public int ObdenixLinks { get; set; }
        public int ObdenixLinkUsers { get; set; }
    }

    /// <summary>
    /// API Response for the verify_license_overrun command
    /// </summary>
    public class LicenseOverrunResult
    {
        /// <summary>
        /// The number of HUB Flows that may be configured with the current license. This value is 
        /// not available and always set to zero when the license is not valid.
        /// </summary>
        public int HubFlowsAllowed { get; set; }

        /// <summary>
        /// The number of HUB Flows currently configured on the HUB.
        /// </summary>
        public int HubFlowsInUse { get; set; }

        /// <summary>
        /// Determines if the amount of HUB Flows configured with the current license is smaller that the amount currently
        /// in use. If this value is true, the license is overrun.
        /// </summary>
        public bool IsOverHubFlowAllowance { get; set; }

        /// <summary>
        /// The number of Obdenix Links that may be configured with the current license. This value is 
        /// not available and always set to zero when the license is not valid.
        /// </summary>
        public int ObdenixLinksAllowed { get; set; }

        /// <summary>
        /// The number of Obdenix Links currently configured on the HUB.
        /// </summary>
        public int ObdenixLinksInUse { get; set; }

        /// <summary>
        /// Determines if the amount of Obdenix Links configured with the current license is smaller that the amount currently
        /// in use. If this value is true, the license is overrun.
        /// </summary>
        public bool IsOverObdenixLinkAllowance { get; set; }

        /// <summary>
        /// The number of Obdenix Links users that may be configured with the current license. This value is 
        /// not available and always set to zero when the license is not valid.
        /// </summary>
        public int ObdenixLinkUsersAllowed { get; set; }

        /// <summary>
        /// The number of Obdenix Links Users currently configured on the HUB.
        /// </summary>
        public int ObdenixLinkUsersInUse { get; set; }

        /// <summary>
        /// Determines if the amount of Obdenix Links Users configured with the current license is smaller that the amount currently
        /// in use. If this value is true, the license is overrun.
        /// </summary>
        public bool IsOverObdenixLinkUserAllowance { get; set; }

        /// <summary>
        /// Determines if there are any overruns by checking all specific detection properties for their respective state.
        /// </summary>
        public bool HasOverrun => this.IsOverHubFlowAllowance || this.IsOverObdenixLinkAllowance ||
                                  this.IsOverObdenixLinkUserAllowance;

        /// <summary>
        /// If there is a license overrun, this string may contain one or multiple warning messages to inform the administrator
        /// of any critical state.
        /// </summary>
        public List<string> Warnings { get; set; } = new();
    }

    /// <summary>
    /// API Response for the update_license_key command
    /// </summary>
    public class UpdateLicenseKeyResult
    {
        /// <summary>
        /// True when the new license key is accepted by the HUB
        /// </summary>
        public bool IsValid { get; set; }
    }
}
