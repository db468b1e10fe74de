/*
 * Adds two operations to the box service: setting the first admin password on a newly found box
 * and then registering it, and reporting a box's update state. It also adds a helper that warns
 * when a solution package uses datasources the box's license does not cover. Set-password makes
 * these calls in order: it probes whether the channel is encrypted, reads the box description,
 * sets the password, then calls AddAsync. The state report combines update data held statically by
 * BoxUpdateProcessor with the per-box entry in ObdenixBoxesPool.
 */
using System.IO.Compression;
using System.Net;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

using Obdenix.HUB.BLL.DTO.Request.Box;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.BoxConnection.Helpers;
using Obdenix.HUB.BoxConnection.Models;
using Obdenix.HUB.BoxConnection.Shared;
using Obdenix.HUB.BoxConnection.Shared.Models;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Helpers;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;

namespace Obdenix.HUB.BLL.Services;

public abstract partial class BoxBaseService
{
    /// <summary>
    /// Validates the requested admin password and the target address, sets that password on the
    /// device's built-in "ObdenixAdmin" account, then registers the device with those credentials.
    /// Every failure, including an exception, comes back as a ResponseResult with errors and no
    /// data.
    /// </summary>
    public async Task<ResponseResult<BoxAddResponse>> SetDefaultUserPasswordAsync(BoxSetDefaultUserPasswordRequest boxSetPasswordParams)
    {
        // Any exception in the steps below is caught at the end and its message becomes the only
        // error.
        try
        {
            // This empty check runs before validation so that an empty password gets its own
            // message. A null password throws here and is reported through the catch.
            if (boxSetPasswordParams.NewPassword.Length == 0)
            {
                return new ResponseResult<BoxAddResponse>(null, new List<string> { ResourcesHelper.GetValue("BoxBaseControllerHandler_NewPasswordIsNotDefined") }, data: default);
            }

            PasswordHelper.ValidationResult passwordValidation = PasswordHelper.ValidatePassword(boxSetPasswordParams.NewPassword, false);
            if (!passwordValidation.IsValid)
            {
                // Only the PASSWORD_TOO_SHORT code gets the length message. Every other failure
                // code gets the character-class message.
                return passwordValidation.ErrorCode == "PASSWORD_TOO_SHORT"
                    ? new ResponseResult<BoxAddResponse>(null, new List<string> { "The password must be at least 12 characters long." }, data: default)
                    : new ResponseResult<BoxAddResponse>(null, new List<string> { "The password must contain at least one upper case letter, one lower case letter, a number and a special character." }, data: default);
            }

            if (boxSetPasswordParams.NewConfirmPassword.Length == 0)
            {
                return new ResponseResult<BoxAddResponse>(null, new List<string> { ResourcesHelper.GetValue("BoxBaseControllerHandler_TheConfirmationOfTheNewPasswordIsNotDefined") }, data: default);
            }

            // string.Equals(string) compares ordinally and is case-sensitive, so "Abc1!" and
            // "abc1!" do not match.
            if (!boxSetPasswordParams.NewPassword.Equals(boxSetPasswordParams.NewConfirmPassword))
            {
                return new ResponseResult<BoxAddResponse>(null, new List<string> { ResourcesHelper.GetValue("BoxBaseControllerHandler_NewPasswordAndTheConfirmationOfTheNewPasswordDoNotMatch") }, data: default);
            }

            // On success, ipAddress is non-null only when the input parses as an address. For a
            // hostname it stays null.
            if (!BoxHelper.IsHostnameOrIpAddress(boxSetPasswordParams.HostnameOrIPAddress, out IPAddress ipAddress))
            {
                return new ResponseResult<BoxAddResponse>(null, new List<string> { ResourcesHelper.GetValue("BoxControllerHandler_TheDeviceNameOrIPAddressIsNotValid") }, data: default);
            }

            string hostname = ipAddress != null ? null : boxSetPasswordParams.HostnameOrIPAddress;
            string ipAddressAsString = ipAddress?.ToString();
            // The second clause is true when the IP string is null or blank, so a lookup happens
            // only for hostname input.
            if (string.IsNullOrWhiteSpace(hostname) == false && !string.IsNullOrWhiteSpace(ipAddressAsString) == false)
            {
                // Resolve ip address.
                ipAddressAsString = await BoxHelper.GetIpAddressAsync(hostname);
            }

            // No username is given here, because this connection only probes whether the box uses
            // session encryption. The result may be null.
            BoxConnectionInfo boxConnectionInfo = new BoxConnectionInfo(hostname, ipAddressAsString, string.Empty, string.Empty, false, null, false, null, null, false, false);
            bool? usesSessionEncryption = await ObdenixBoxConnection.GetChannelEncryptionInfoAsync(boxConnectionInfo);

            // The connection is rebuilt with the admin username and the encryption flag from the
            // probe, so that later calls use the right channel.
            boxConnectionInfo = new BoxConnectionInfo(hostname, ipAddressAsString, "ObdenixAdmin", string.Empty, usesSessionEncryption, null, false, null, null, false, false);
            ConnectionResult<BoxDescription> boxInfo = await ObdenixBoxConnection.GetBoxInfoAsync(boxConnectionInfo);

            // If the box description could not be read, Data is null and RuntimeVersion stays
            // null.
            boxConnectionInfo.RuntimeVersion = boxInfo.Data?.RuntimeVersion;
            await ObdenixBoxConnection.SetPasswordAsync(boxConnectionInfo, boxSetPasswordParams.NewPassword);

            // The box is saved with the same address text the caller gave, not the resolved IP,
            // and with the password just set.
            ResponseResult<BoxAddResponse> responseResult = await AddAsync(new BoxSaveRequest()
            {
                HostnameOrIPAddress = boxSetPasswordParams.HostnameOrIPAddress,
                Username = "ObdenixAdmin",
                Password = boxSetPasswordParams.NewPassword
            }, false);

            // The errors from AddAsync are passed on unchanged, and the response carries no data.
            if (responseResult.HasErrors)
            {
                return new ResponseResult<BoxAddResponse>(null, responseResult.Errors, data: default);
            }

            return new ResponseResult<BoxAddResponse>(null, null, responseResult.Data);
        }
        catch (Exception e)
        {
            // The full exception is logged, but the caller only receives its message.
            Log.Error(e, e.Message);
            return new ResponseResult<BoxAddResponse>(null, new List<string> { e.Message }, data: default);
        }
    }

    /// <summary>
    /// Gets the update state of a box.
    /// </summary>
    public async Task<ResponseResult> GetBoxProcessStateAsync(int boxId)
    {
        // Any exception becomes a plain ResponseResult whose only error is the exception message.
        try
        {
            BoxProcessStateResponse boxProcessStateResponse = new BoxProcessStateResponse();
            // These two values come from BoxUpdateProcessor's static state, so they are the same
            // for every boxId.
            boxProcessStateResponse.AvailableVersionToUpdate = BoxUpdateProcessor.AvailableBoxVersionDisplayString;
            boxProcessStateResponse.IsDownloadingUpdateFile = BoxUpdateProcessor.IsDownloadingUpdateFile;

            // This defaults to false, so an unknown boxId reports that no update is required.
            boxProcessStateResponse.IsBoxUpdateRequired = false;
            if (ObdenixBoxesPool.Boxes.ContainsKey(boxId))
            {
                boxProcessStateResponse.IsBoxUpdatingInProcess = ObdenixBoxesPool.Boxes[boxId].IsBoxUpdatingInProcess;

                // An update is required only when a version is on offer and the box's runtime
                // version is lower by BoxVersion comparison. For example, a box on 2.3 with 2.4
                // available gives true.
                if (string.IsNullOrEmpty(boxProcessStateResponse.AvailableVersionToUpdate) == false && new BoxVersion(ObdenixBoxesPool.Boxes[boxId].RuntimeVersion) < new BoxVersion(boxProcessStateResponse.AvailableVersionToUpdate))
                {
                    boxProcessStateResponse.IsBoxUpdateRequired = true;
                }
            }

            // The generic result is returned through the non-generic ResponseResult return type,
            // and it carries the filled state as its data.
            return new ResponseResult<BoxProcessStateResponse>(null, null, boxProcessStateResponse);
        }
        catch (Exception e)
        {
            Log.Error(e, e.Message);
            return new ResponseResult(null, new List<string> { e.Message });
        }
    }


    /// <summary>
    /// Warns that a solution about to be uploaded references datasources the box's license does not cover.
    /// Nothing is rejected: the warning is logged and the collected lines are returned to the caller.
    /// </summary>
    private async Task<List<string>> CheckDatasourceLicenseAsync(ZipArchive package, BoxConnectionInfo boxConnectionInfo, Dictionary<string, BoxLicenseInfo> licenseCache)
    {
        // A null return means there is nothing to warn about. All four early exits below return
        // null rather than an empty list.
        try
        {
            IReadOnlyList<DatasourceLicenseHelper.RestrictedDatasource> restrictedDatasources = DatasourceLicenseHelper.GetRestrictedDatasources(package);
            // A package with no restricted datasources needs no license lookup at all.
            if (restrictedDatasources.Count == 0)
            {
                return null;
            }

            // The caller's licenseCache is passed through to GetBoxLicenseAsync.
            BoxLicenseInfo info = await GetBoxLicenseAsync(boxConnectionInfo, licenseCache);
            // No warning is given when the license is unknown or when its type is one that needs
            // no datasource check.
            if (info?.License == null || !DatasourceLicenseHelper.RequiresLicenseCheck(info.License.Value))
            {
                return null;
            }

            // Datasources beyond the box license's coverage - the ones actually causing the mismatch.
            IReadOnlyList<DatasourceLicenseHelper.RestrictedDatasource> uncoveredDatasources = DatasourceLicenseHelper.GetDatasourcesNotCoveredBy(restrictedDatasources, info.License.Value);
            // Restricted datasources that the current license covers do not produce a warning.
            if (uncoveredDatasources.Count == 0)
            {
                return null;
            }

            // Display names are made distinct for the reason line. The log line below instead
            // lists every uncovered datasource by name and type.
            IReadOnlyList<string> uncoveredDisplayNames = DatasourceLicenseHelper.GetDistinctDisplayNames(uncoveredDatasources);
            LicenseHelper.License requiredLicense = DatasourceLicenseHelper.GetLicenseNeededFor(uncoveredDatasources);

            List<string> lines = new List<string>
            {
                "The application you are trying to upload does not work with your license type.",
                $"Device: {info.DeviceId}",
                $"Current License: {info.License}",
                $"Reason: {string.Join(", ", uncoveredDisplayNames)} {(uncoveredDisplayNames.Count == 1 ? "Datasource" : "Datasources")} not included.",
                $"License needed: {requiredLicense}",
                string.Empty,
                "Contact sales@vendor.example to upgrade your license."
            };

            // One readable log line so the reason is also traceable server-side.
            string datasourceNames = string.Join(", ", uncoveredDatasources.Select(datasource => $"{datasource.Name} of type {datasource.ElementTypeName}"));
            // The empty separator line is left out, so the warning lines are joined by spaces into
            // a single log entry.
            Log.Warning($"Datasource license warning: {string.Join(" ", lines.Where(line => line.Length > 0))} " +
                        $"Datasources: {datasourceNames}");

            return lines;
        }
        catch (Exception exception)
        {
            // The check is best-effort: a failure here must never block the upload itself.
            Log.Warning(exception, "The datasource license check could not be run; the upload continues unchecked.");
            // Returning null here means the caller gets no warning lines.
            return null;
        }
    }
}
