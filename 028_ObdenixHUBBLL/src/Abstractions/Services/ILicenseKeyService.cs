/*
 * Contract for checking, decrypting and resolving license keys into LicenseInfo, and for issuing a
 * trial key as a string.
 */
using Obdenix.HUB.BLL.Services;

namespace Obdenix.HUB.BLL.Abstractions.Services;

public interface ILicenseKeyService
{
    Task<bool> ValidateLicenseKey(string licenseKey, DateTime? referenceDate = null);
    Task<LicenseInfo> DecryptLicenseKey(string licenseKey);
    Task<LicenseInfo> GetEffectiveLicenseAsync(string licenseKey);
    Task<string> CreateTrialKey();
}
