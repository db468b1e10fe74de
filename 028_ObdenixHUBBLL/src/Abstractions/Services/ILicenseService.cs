using Obdenix.HUB.BLL.DTO.Response.Licensing;
using Obdenix.HUB.BLL.Services;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.Abstractions.Services;

/// <summary>
/// Contract for the hub's stored license and its replacement.
/// </summary>
public interface ILicenseService
{
    Task<CheckLicenseResult> CheckHubLicenseAsync();
    
    /// <summary>
    /// Validates a new license key without storing it.
    /// This method checks the key by connecting via named pipes to refresh hub servers.
    /// </summary>
    /// <param name="newLicenseKey">The new license key to validate.</param>
    /// <returns>HubLicenseInfo for the new key if valid.</returns>
    /// <exception cref="System.Exception">Thrown if the key is invalid, expired, or validation fails.</exception>
    Task<LicenseInfo> CheckNewHubLicenseAsync(string newLicenseKey);
    /// <summary>
    /// Unlike the check above, this stores the key and returns a result instead of throwing.
    /// </summary>
    Task<ResponseResult> UpdateLicenseKeyAsync(string licenseKey);
}
