/*
 * Reads, creates and replaces the Hub's license key, which is stored as the "LicenseKey" row of
 * the Settings table, and reports its state through ILicenseKeyService. CheckHubLicenseAsync
 * writes a trial key when no key is stored, maps the decoded LicenseInfo onto CheckLicenseResult,
 * and logs the current session out when the license is invalid. CheckNewHubLicenseAsync previews a
 * candidate key without saving it. UpdateLicenseKeyAsync saves a valid key and then reports usage
 * beyond its limits as warnings. Both writes go through SetLicenseKey.
 */
using System;
using System.Threading.Tasks;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Response.Licensing;
using Obdenix.HUB.BLL.Licensing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;
using Serilog.Events;

namespace Obdenix.HUB.BLL.Services
{
    public class LicenseService : Abstractions.Services.ILicenseService
    {
        private IAuthSessionService _session;
        private IObdenixHUBDatabase _obdenixDatabase;
        private Abstractions.Services.ISecurityService _securityService;
        private IConfiguration _configuration;
        private IObdenixHUBDatabase _database;
        private Abstractions.Services.ILicenseKeyService _licenseKeyService;

        public LicenseService(
            IAuthSessionService session,
            IObdenixHUBDatabase obdenixDatabase,
            ISecurityService securityService,
            IConfiguration configuration,
            IObdenixHUBDatabase database,
            ILicenseKeyService licenseKeyService)
        {
            _session = session;
            _obdenixDatabase = obdenixDatabase;
            _securityService = securityService;
            _configuration = configuration;
            _database = database;
            _licenseKeyService = licenseKeyService;
        }

        private const string SETTING_NAME_LICENSE_KEY = "LicenseKey";

        public async Task<CheckLicenseResult> CheckHubLicenseAsync()
        {
            try
            {
                var settingsLicenseKey = await _database.Settings.GetSingleOrDefaultAsync(x => x.SettingName == SETTING_NAME_LICENSE_KEY);
                var licenseKey = settingsLicenseKey?.SettingValue;
                LicenseInfo licenseInfo = null;
                // With no stored key, a trial key for this machine is created and saved at once,
                // so the first check on a fresh install persists it.
                if (string.IsNullOrEmpty(licenseKey))
                {
                    var trialKey = await _licenseKeyService.CreateTrialKey();
                    licenseKey = trialKey;
                    settingsLicenseKey = await SetLicenseKey(settingsLicenseKey, licenseKey);
                }

                licenseInfo = await _licenseKeyService.GetEffectiveLicenseAsync(licenseKey);
                // A null result falls back to DateTime.MinValue, which makes DaysToExpiration
                // strongly negative and the fallback validity false.
                var expirationDate = licenseInfo?.ExpirationDate ?? DateTime.MinValue;

                // IsValid takes the decoded flag and compares the date with today only when there
                // is no LicenseInfo; a date 3 days ahead gives DaysToExpiration 3. The admin right
                // is only queried for an authorized caller, because && short-circuits.
                var result = new CheckLicenseResult
                {
                    AnyLicenseKeyPresent = licenseInfo != null,
                    IsValid = licenseInfo?.IsValid ?? expirationDate >= DateTime.Today,
                    ExpirationDate = expirationDate,
                    DaysToExpiration = (expirationDate - DateTime.Today).Days,
                    CanUpdateLicenseKey = _securityService.IsAuthorized
                        && await _securityService.HasUserAccessRight(Data.Common.Enums.AccessRightEnum.Admin.ToString()),
                    LicenseType = (int)(licenseInfo?.LicenseType ?? LicenseType.HubOnly),
                    HubFlows = licenseInfo?.HubFlows ?? 0,
                    ObdenixLinks = licenseInfo?.ObdenixLinks ?? 0,
                    ObdenixLinkUsers = licenseInfo?.ObdenixLinkUsers ?? 0,
                    InvalidReason = licenseInfo?.InvalidReason ?? string.Empty
                };

                // An invalid license ends the signed-in session, while anonymous callers just get
                // the result.
                if (!result.IsValid && _securityService.IsAuthorized)
                {
                    await _session.LogoutAsync();
                }

               return result;
            }
            catch (Exception e)
            {
                // Any failure returns null rather than a result, so callers must handle null.
                return null;
            }
        }

        public async Task<LicenseInfo> CheckNewHubLicenseAsync(string newLicenseKey)
        {
            try
            {
                var settingsLicenseKey = await _database.Settings.GetSingleOrDefaultAsync(x => x.SettingName == SETTING_NAME_LICENSE_KEY);
                var currentLicenseKey = settingsLicenseKey?.SettingValue;
                if (string.IsNullOrWhiteSpace(newLicenseKey))
                {
                    return LicenseInfo.CreateDefaultInvalid("New license key is empty.");
                }

                // The comparison is ordinal and case-sensitive, so a key that differs only in case
                // is decoded normally.
                if (newLicenseKey.Equals(currentLicenseKey))
                {
                    return LicenseInfo.CreateDefaultInvalid("License key already in use.");
                }

                // The decoded key is returned for preview only, and nothing is saved here.
                return await _licenseKeyService.DecryptLicenseKey(newLicenseKey);
            }
            catch (Exception e)
            {
                // Errors return null, as in CheckHubLicenseAsync.
                return null;
            }
        }

        public async Task<ResponseResult> UpdateLicenseKeyAsync(string licenseKey)
        {
            try
            {
                // An empty key counts as invalid without a call to the key service.
                var isValid = (!string.IsNullOrEmpty(licenseKey) ? await _licenseKeyService.ValidateLicenseKey(licenseKey) : false);
                LicenseOverrunResult? overrun = null;
                if (isValid)
                {
                    var setting = await _database.Settings.GetSingleOrDefaultAsync(x => x.SettingName == SETTING_NAME_LICENSE_KEY);
                    // The key is saved before the allowance check, so an overrun does not stop it
                    // being applied and only adds warnings.
                    await SetLicenseKey(setting, licenseKey);
                    // Decoded a second time to get the limits that
                    // HubLicenseAllowance.EvaluateAsync compares against.
                    var licenseInfo = await _licenseKeyService.DecryptLicenseKey(licenseKey);
                    overrun = await HubLicenseAllowance.EvaluateAsync(_database, licenseInfo);
                }

                // An invalid key gives IsValid false and leaves the stored key unchanged.
                var updateResult = new ResponseResult<UpdateLicenseKeyResult>(null, null,
                    new UpdateLicenseKeyResult { IsValid = isValid });
                if (overrun?.HasOverrun == true)
                {
                    foreach (var warning in overrun.Warnings)
                    {
                        updateResult.Warnings.Add(warning);
                        Serilog.Log.Warning("The license key that was just applied does not cover what this Hub uses: {Warning}", warning);
                    }
                }

                return updateResult;
            }
            catch (Exception e)
            {
                // Failures become a status-500 result that carries the exception text.
                return new ResponseResult<UpdateLicenseKeyResult>(e.ToString(), null, null, 500);
            }
        }

        private async Task<Setting> SetLicenseKey(Setting licenseKeySetting, string licenseKey)
        {
            // Creates the row on first use with type PlainText; otherwise the existing row passed
            // in is updated.
            if (licenseKeySetting == null)
            {
                licenseKeySetting = new Setting
                {
                    SettingName = SETTING_NAME_LICENSE_KEY,
                    SettingType = "PlainText"
                };
                _database.Settings.Add(licenseKeySetting);
            }
            licenseKeySetting.SettingValue = licenseKey;
            // Saves at once, so a new row and an updated row are both persisted before the method
            // returns.
            await _database.SaveChangesAsync();
            return licenseKeySetting;
        }
    }
}
