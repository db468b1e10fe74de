/*
 * Uploads an application package, a zip with a manifest, to one box or a box group, and records
 * scheduled uploads for boxes that are not in the Working state. Group and single-box paths load
 * the package bytes from hub storage or a form file and read the manifest id. Working boxes get
 * the package plus optional upload-defined variables, then activation by manifest id. Offline
 * boxes get BoxScheduledAppUpload rows instead, which the caller saves with SaveChangesAsync.
 * License checks compare datasources the package restricts against the box's license and attach
 * warnings; license lookups can share a per-call cache keyed by box address.
 */
using System.IO.Compression;
using MediatR;
using Microsoft.AspNetCore.Http;
using System.Net;
using Serilog;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Common;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request;
using Obdenix.HUB.BLL.DTO.Request.Box;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.BoxConnection.Models;
using Obdenix.HUB.BoxConnection.Shared;
using Obdenix.HUB.BoxConnection.Shared.Enum;
using Obdenix.HUB.BoxConnection.Shared.Models;
using Obdenix.HUB.Common.Helpers;
using Obdenix.HUB.Data.Extensions;
using System.Web;
using Obdenix.HUB.BLL.Abstractions;
using Obdenix.HUB.Common.Models;
using Obdenix.HUB.Data.Repositories;
using Obdenix.HUB.Flows;
using Obdenix.HUB.Web.Common.DTO;
#nullable enable
namespace Obdenix.HUB.BLL.Services;

public abstract partial class BoxBaseService
{
    /// <summary>
    /// Offline boxes are scheduled and the group's application record is saved before any live
    /// upload starts. A failure on one box lands in FailedBoxes and does not stop the others. Any
    /// exception before or during the loop returns a single generic error instead.
    /// </summary>
    public async Task<ResponseResult> UploadApplicationToBoxGroupAsync(List<int> boxIds, long headId, int boxGroupId, Dictionary<int, string> uploadDefinedVariables)
    {
        try
        {
            var uploadDefinedDataStrings = new Dictionary<int, string?>();
            var boxConnectionInfos = new Dictionary<int, BoxConnectionInfo>();
            var boxNames = new Dictionary<int, string>();
            var offlineBoxes = new List<int>();

            // Null when the group has no application record yet; the branch below then adds one
            // instead of updating.
            var boxGroupApplication = await ObdenixDatabase.BoxGroupApplicationRepository.GetByBoxGroupId(boxGroupId);
            var blobHead = await ObdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(headId);
            var fileName = blobHead.UniqueNameOnDisk;
            var bytes = await _storage.LoadFileAsync(fileName);
            await using var ms = new MemoryStream(bytes);
            using var zipArchive = new ZipArchive(ms, ZipArchiveMode.Read);
            // Reads from this archive only to get the manifest; each box later gets fresh streams
            // over the same byte array.
            var manifest = PackageHelper.GetPackageManifest(zipArchive);
            if (manifest?.Id == null)
            {
                return new ResponseResult("Missing manifest");
            }
            
            foreach (int boxId in boxIds)
            {
                // A box counts as offline when it is missing from the pool or its state is
                // anything but Working.
                if (ObdenixBoxesPool.Boxes.TryGetValue(boxId, out var runtime) && runtime.State == EObdenixBoxState.Working)
                {
                    string? uploadDefinedDataString = null;
                    // With a null dictionary or no entry for the box, the stored value stays null
                    // and the upload goes without variables.
                    uploadDefinedVariables?.TryGetValue(boxId, out uploadDefinedDataString);
                    uploadDefinedDataStrings[boxId] = uploadDefinedDataString;
                    boxNames[boxId] = runtime.Name;
                    boxConnectionInfos[boxId] = await GetBoxConnectionInfoAsync(boxId, boxGroupId);
                }
                else
                {
                    offlineBoxes.Add(boxId);
                }
            }

            // Queues change-tracked rows only; the SaveChangesAsync below persists them together
            // with the group application record.
            await AddUploadSchedules(offlineBoxes, boxGroupId, blobHead.FileManagementBlobHeadId, uploadDefinedVariables);
            if (boxGroupApplication == null)
            {
                ObdenixDatabase.BoxGroupApplicationRepository.Add(new BoxGroupApplication()
                {
                    BoxGroupId = boxGroupId,
                    FileManagementBlobHeadId = blobHead.FileManagementBlobHeadId,
                    UpdatePending = false
                });
            }
            else
            {
                boxGroupApplication.FileManagementBlobHeadId = blobHead.FileManagementBlobHeadId;
                ObdenixDatabase.BoxGroupApplicationRepository.Update(boxGroupApplication);
            }
            await ObdenixDatabase.SaveChangesAsync();

            var response = new BoxGroupUploadResponse();
            // Per-box failures go into response.FailedBoxes rather than into errors, so this
            // result carries no errors even when every box fails.
            var groupResult = new ResponseResult<BoxGroupUploadResponse>(null, null, response);
            // Shared across the loop so boxes with the same address are asked for their license
            // once per call.
            var licenseCache = new Dictionary<string, BoxLicenseInfo?>();

            // Upload app to boxes
            foreach (int boxId in boxIds.Except(offlineBoxes))
            {
                // Two streams over the same bytes: the archive reads one while the other is sent
                // as the upload body, so neither disturbs the other's position.
                await using var uploadStream = new MemoryStream(bytes);
                await using var packageStream = new MemoryStream(bytes);
                using var archive = new ZipArchive(packageStream, ZipArchiveMode.Read);

                // Unlike the single-box path, warnings are added whether or not this box's upload
                // then succeeds.
                var licenseWarning = await GetDatasourceLicenseWarningAsync(archive, boxConnectionInfos[boxId], licenseCache);
                if (licenseWarning != null)
                {
                    groupResult.Warnings.AddRange(licenseWarning);
                }

                uploadStream.Position = 0;
                var result = await UploadAppToBoxAsync(boxConnectionInfos[boxId], manifest.Id, uploadDefinedDataStrings[boxId], new StreamContent(uploadStream));
                var box = new BoxGroupUploadBox { BoxId = boxId, BoxName = boxNames[boxId] };
                (result.HasErrors ? response.FailedBoxes : response.UploadedBoxes).Add(box);
            }

            return groupResult;
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult("Unable to upload application to box group");
        }
    }
    
    /// <summary>
    /// Forwards to the overload above; userGroupId is not passed on.
    /// </summary>
    public async Task<ResponseResult> UploadApplicationToBoxGroupAsync(List<int> boxIds, long headId, int boxGroupId, Dictionary<int, string> uploadDefinedVariables, int userGroupId)
    {
        return await UploadApplicationToBoxGroupAsync(boxIds, headId, boxGroupId, uploadDefinedVariables);
    }

    #region UploadApplicationFromHubStorage

    /// <summary>
    /// A boxGroupId of 0 means the group is resolved from the current session user's group when the
    /// box has to be scheduled.
    /// </summary>
    public async Task<ResponseResult> UploadApplicationFromHubStorageAsync(int boxId, long headId, string uploadDefinedVariables, int boxGroupId = 0)
    {
        try
        {
            var blobHead = await ObdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(headId);
            var fileName = blobHead.UniqueNameOnDisk;
            var bytes = await _storage.LoadFileAsync(fileName);
            // Indexes the pool directly, so the box id must be present in it, unlike the
            // TryGetValue check in the group path.
            if (ObdenixBoxesPool.Boxes[boxId].State != EObdenixBoxState.Working)
            {
                if (boxGroupId == 0)
                {
                    // Finds the session user's group, then that group's entry for this box, to
                    // learn which box group the schedule belongs to.
                    var userGroup = await ObdenixDatabase.UserGroupUserRepository.GetUserGroupByUserId(Session.UserID);
                    var userGroupBox = await ObdenixDatabase.UserGroupBoxRepository.GetUserGroupBoxAsync(boxId, userGroup.UserGroupId);
                    boxGroupId = userGroupBox.BoxGroupId;
                }

                // Schedules only this box, wrapping the single variables string in a dictionary
                // keyed by the box id.
                await AddUploadSchedules([boxId], boxGroupId, blobHead.FileManagementBlobHeadId, new Dictionary<int, string>{{ boxId, uploadDefinedVariables }});
                await ObdenixDatabase.SaveChangesAsync();
                // Returns true as data so callers see a scheduled upload as success.
                return new ResponseResult<bool>(null, null, true);
            }

            await using var ms = new MemoryStream(bytes);
            await using var packageStream = new MemoryStream(bytes);
            return await UploadApplicationAsync(boxId, boxGroupId, uploadDefinedVariables, ms, packageStream);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult("Unable to upload application");
        }
    }
    
    /// <summary>
    /// Forwards to the overload above; userGroupId is not passed on.
    /// </summary>
    public async Task<ResponseResult> UploadApplicationFromHubStorageAsync(int boxId, long headId, string uploadDefinedVariables, int userGroupId, int boxGroupId = 0)
    {
        return await UploadApplicationFromHubStorageAsync(boxId, headId, uploadDefinedVariables, boxGroupId);
    }
    #endregion

    public async Task<ResponseResult> UploadApplicationFromFileAsync(int boxId, IFormFile file, string name, string uploadDefinedVariables, int boxGroupId = 0)
    {
        try
        {
            // The form file is copied twice, into the upload stream and into the stream the
            // archive reads; both end positioned at the end, which UploadApplicationAsync handles
            // by rewinding the upload stream.
            await using var ms = new MemoryStream();
            file.CopyTo(ms);
            await using var packageStream = new MemoryStream();
            file.CopyTo(packageStream);
            return await UploadApplicationAsync(boxId, boxGroupId, uploadDefinedVariables, ms, packageStream);
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult("Unable to upload application");
        }
    }

    /// <summary>
    /// Returns null when the package restricts no datasources or the license covers them; otherwise
    /// returns one text per restricted datasource, all of them and not only those left uncovered,
    /// such as "Temp1 of type X".
    /// </summary>
    private async Task<List<string>?> GetDatasourceLicenseWarningAsync(ZipArchive package, BoxConnectionInfo boxConnectionInfo, Dictionary<string, BoxLicenseInfo?>? licenseCache = null)
    {
        var restrictedDatasources = DatasourceLicenseHelper.GetRestrictedDatasources(package);
        if (restrictedDatasources.Count > 0)
        {
            var boxLicenseInfo = await GetBoxLicenseAsync(boxConnectionInfo, licenseCache);
            // A box with no license info, for example after a timeout, is checked against
            // BadLicense.
            var license = boxLicenseInfo?.License ?? LicenseHelper.License.BadLicense;
            // Passes when the license needs no datasource check, or when no restricted datasource
            // is left uncovered.
            var isValid = !DatasourceLicenseHelper.RequiresLicenseCheck(license) || DatasourceLicenseHelper.GetDatasourcesNotCoveredBy(restrictedDatasources, license).Count == 0;
            if (!isValid)
            {
                return restrictedDatasources.Select(datasource => $"{datasource.Name} of type {datasource.ElementTypeName}").ToList();
            }
        }

        return null;
    }

    /// <summary>
    /// Reads the box's properties and builds license info from the "License" property and a "BoxId"
    /// property matched case-insensitively.
    /// </summary>
    private async Task<BoxLicenseInfo?> GetBoxLicenseInfoAsync(BoxConnectionInfo boxConnectionInfo, Dictionary<string, BoxLicenseInfo?>? licenseCache = null)
    {
        // A cached entry may be null, meaning the box reported no license; it is returned without
        // asking the box again.
        if (licenseCache != null && licenseCache.TryGetValue(boxConnectionInfo.Address, out var cachedInfo))
        {
            return cachedInfo;
        }

        try
        {
            var propsTask = ObdenixBoxConnection.GetBoxPropertiesAsync(boxConnectionInfo);
            // Races the property call against a 20-second delay; on timeout, null is returned and
            // not cached, so a later call retries.
            var ok = await Task.WhenAny(propsTask, Task.Delay(BoxCredentialsProbeTimeout)) == propsTask;
            if (!ok)
            {
                Log.Warning("GetBoxLicenseInfoAsync timed out after {0}s for box {1}", BoxCredentialsProbeTimeout.TotalSeconds, boxConnectionInfo.Address);
                return null;
            }
            var props = await propsTask;

            var licenseValue = props.Data?.FirstOrDefault(p => p.Name == "License")?.Value;
            var deviceIdValue = props.Data?.FirstOrDefault(p => p.Name.Equals("BoxId", StringComparison.OrdinalIgnoreCase))?.Value;

            BoxLicenseInfo? info = null;
            // Without a license value, info stays null and that null is cached below.
            if (!string.IsNullOrEmpty(licenseValue))
            {
                var license = LicenseHelper.GetLicense(null, null, licenseValue);
                info = new BoxLicenseInfo { License = license, DeviceId = deviceIdValue };
            }

            // TryAdd keeps the first entry if another lookup for the same address already stored
            // one.
            licenseCache?.TryAdd(boxConnectionInfo.Address, info);
            return info;
        }
        catch (Exception ex)
        {
            // Errors are logged as warnings and yield null, which the license check treats like a
            // missing license; nothing is cached.
            Log.Warning(ex, $"Failed to get license info from box {boxConnectionInfo.Address}");
            return null;
        }
    }

    /// <summary>
    /// Immutable after creation: the parsed license and the box's reported device id, which may be
    /// null.
    /// </summary>
    public sealed class BoxLicenseInfo
    {
        public LicenseHelper.License? License { get; init; }
        public string? DeviceId { get; init; }
    }

    /// <summary>
    /// Upper bound on waiting for box properties during the license lookup.
    /// </summary>
    private static readonly TimeSpan BoxCredentialsProbeTimeout = TimeSpan.FromSeconds(20);

    /// <summary>
    /// The box row and a user group box must both be found, since every credential and connection
    /// field comes from them.
    /// </summary>
    private async Task<BoxConnectionInfo> GetBoxConnectionInfoAsync(int boxId, int boxGroupId = 0)
    {
        var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId).ConfigureAwait(false);
        // Credentials are looked up for the session user first; the box group lookup is only a
        // fallback when a nonzero group id is given.
        var userGroupBox = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxId, Session.UserID).ConfigureAwait(false);
        if (userGroupBox == null && boxGroupId != 0)
        {
            userGroupBox = await ObdenixDatabase.BoxGroups.GetUserGroupBoxAsync(boxId, boxGroupId).ConfigureAwait(false);
        }
        return new BoxConnectionInfo(box.Name, box.IPAddress, userGroupBox.Username, userGroupBox.Password, box.ConnectionEncrypted, box.JwtPrivateKey, box.IsHubAuthTrusted, box.BoxId, box.DeviceID, false, userGroupBox.IsWindowsAdminUser == true);
    }

    /// <summary>
    /// Creates a schedule for each box that has none in the group and updates existing ones; it
    /// does not save.
    /// </summary>
    private async Task AddUploadSchedules(List<int> boxIds, int boxGroupId, long headId, Dictionary<int, string>? uploadDefinedVariables)
    {
        var newBoxGroupBoxUploadSchedules = new List<BoxScheduledAppUpload>();
        var boxGroupBoxUploadSchedules = await ObdenixDatabase.BoxScheduledAppUploadRepository.GetBoxGroupUploadSchedules(boxGroupId);
        foreach (var boxId in boxIds)
        {
            string? uploadDefinedVariable = null;
            // hasValue is true only when the dictionary exists and holds this box, even if the
            // stored value is null.
            bool hasValue = uploadDefinedVariables?.TryGetValue(boxId, out uploadDefinedVariable) == true;
            var boxGroupBox = boxGroupBoxUploadSchedules.FirstOrDefault(s => s.BoxId == boxId);
            
            if (boxGroupBox == null)
            {
                newBoxGroupBoxUploadSchedules.Add(new BoxScheduledAppUpload
                {
                    BoxId = boxId,
                    FileManagementBlobHeadId = headId,
                    UploadDefinedVariables = uploadDefinedVariable,
                    BoxGroupId = boxGroupId
                });
            }
            else
            {
                // there are two cases:
                // 1) the same package, but new definedVariables. (hasValue==true)
                //    -> update upload definedVariables
                //
                // 2) a new package at all (headId != fileManagementBlobHeadId)
                //    -> overwrite defined variables with the values submitted by the frontend. This may be null. 
                if (hasValue || boxGroupBox.FileManagementBlobHeadId != headId)
                {
                    boxGroupBox.UploadDefinedVariables = uploadDefinedVariable;
                }
                boxGroupBox.FileManagementBlobHeadId = headId;
                boxGroupBox.BoxGroupId = boxGroupId;
            }
        }
        ObdenixDatabase.BoxScheduledAppUploadRepository.AddRange(newBoxGroupBoxUploadSchedules);
        // Passes every schedule loaded for the group, including those for boxes not in boxIds.
        ObdenixDatabase.BoxScheduledAppUploadRepository.UpdateRange(boxGroupBoxUploadSchedules);
    }

    /// <summary>
    /// packageStream is read for the manifest and the license check, and application is sent to the
    /// box.
    /// </summary>
    private async Task<ResponseResult> UploadApplicationAsync(int boxId, int boxGroupId, string uploadDefinedVariables, Stream application, Stream packageStream)
    {
        var boxConnectionInfo = await GetBoxConnectionInfoAsync(boxId, boxGroupId);

        using var archive = new ZipArchive(packageStream);
        var manifest = PackageHelper.GetPackageManifest(archive);
        if (manifest?.Id == null)
        {
            return new ResponseResult("Missing manifest");
        }
        // Called without a cache, so this box is always asked directly.
        var licenseWarning = await GetDatasourceLicenseWarningAsync(archive, boxConnectionInfo);
            
        // Rewinds because the form-file path leaves the stream at its end after copying.
        application.Position = 0;
        var result = await UploadAppToBoxAsync(boxConnectionInfo, manifest.Id, uploadDefinedVariables, new StreamContent(application));
        // Warnings are attached only to a successful upload.
        if (licenseWarning != null && !result.HasErrors)
        {
            result.Warnings.AddRange(licenseWarning);
        }
        return result;
    }

    /// <summary>
    /// Sends the package with the variables as a UTF-8 second part when present, then activates the
    /// application by manifest id. Success returns the manifest id as data.
    /// </summary>
    private async Task<ResponseResult> UploadAppToBoxAsync(BoxConnectionInfo info, string manifestId, string? variables, StreamContent stream)
    {
        try
        {
            if (variables != null)
            {
                await using var uploadDefinedDataStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(variables));
                await ObdenixBoxConnection.UploadVisualizationAsync(info, stream, new StreamContent(uploadDefinedDataStream)).ConfigureAwait(false);
            }
            else
            {
                await ObdenixBoxConnection.UploadVisualizationAsync(info, stream).ConfigureAwait(false);
            }

            // Activate after upload
            await ObdenixBoxConnection.ActivateObdenixAsync(info, manifestId);
            return new ResponseResult<string>(null, null, manifestId);
        }
        catch (Exception)
        {
            // Any exception from upload or activation becomes the same generic error, without
            // logging.
            return new ResponseResult("Unable to upload application");
        }
    }

    /// <summary>
    /// Reads variable definitions from the package's json and fills in current values from the box
    /// when it is working.
    /// </summary>
    private async Task<List<UploadDefinedVariable>> GetUploadDefinedVariablesAsync(int boxId, ZipArchive archive)
    {
        var variables = PackageHelper.GetUploadDefinedVariables(PackageHelper.GetObdenixJson(archive));
        var pbmxManifest = PackageHelper.GetPackageManifest(archive);
        variables = await GetVariableBoxValues(boxId, pbmxManifest.Id, variables);
        return variables;
    }

    private async Task<List<UploadDefinedVariable>> GetVariableBoxValues(int boxId, string manifestId, List<UploadDefinedVariable> variables)
    {
        // Skips any box call when the package defines no variables or the box is not Working; the
        // list is returned as given.
        if (variables.Count > 0 && ObdenixBoxesPool.Boxes.TryGetValue(boxId, out var runtime) && runtime.State == EObdenixBoxState.Working)
        {
            var boxConnectionInfo = await GetBoxConnectionInfoAsync(boxId);
            await ReadVariableBoxValuesAsync(boxConnectionInfo, manifestId, variables);
        }

        return variables;
    }

    private async Task ReadVariableBoxValuesAsync(BoxConnectionInfo boxConnectionInfo, string manifestId, List<UploadDefinedVariable> variables)
    {
        foreach (var variable in variables)
        {
            try
            {
                // Each variable is read on its own; a failed read leaves that variable's BoxValue
                // as it was and moves on.
                variable.BoxValue = await ObdenixBoxConnection.GetRuntimeDataAsync(boxConnectionInfo, variable.Name, null, null, manifestId);
            }
            catch
            {
                // Nothing to do if this fails
            }
        }
    }
}
