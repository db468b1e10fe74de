/*
 * Manages certificates, channel encryption, global function calls, variable updates and resources
 * on remote boxes. Most methods follow one path: load the box row from ObdenixDatabase, load the
 * box credentials for the session user (or for a given user group) from UserGroupRepository,
 * combine both into a BoxConnectionInfo, and pass it to ObdenixBoxConnection. Incoming JSON values
 * are converted to plain parameter values before they are sent to a box. Each method catches
 * exceptions, logs most of them through Serilog, and returns a ResponseResult carrying data or
 * error messages instead of throwing, with 403 or 404 status codes in some cases.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json.Linq;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.Constants;
using Obdenix.HUB.BLL.Helpers;
using Obdenix.HUB.BLL.DTO.Request.Box;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.BoxConnection.Exceptions;
using Obdenix.HUB.BoxConnection.Models;
using Obdenix.HUB.BoxConnection.Shared.Models;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Extensions;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Repositories;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;

namespace Obdenix.HUB.BLL.Services
{
    public abstract partial class BoxBaseService
    {
        public async Task<ResponseResult> GetBoxCertificatesAsync(int boxId)
        {
            try
            {
                var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId);
                var userGroupBoxBoxData = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxId, Session.UserID);
                // The box and the session user's group credentials together form the connection
                // info used for the remote certificate query.
                var certificates = await ObdenixBoxConnection.GetCertificatesAsync(new BoxConnectionInfo(box, userGroupBoxBoxData));

                // The property pattern matches only a non-null response whose Data is also
                // non-null, so a missing reply and an empty payload both skip the mapping.
                if (certificates is { Data: not null })
                {
                    var listData = certificates.Data.Select(p => new BoxCertificateResponse(p)).ToList();

                    return new ResponseResult<List<BoxCertificateResponse>>(
                        data: listData);
                }

                // With no certificate data, the caller gets a success result with no payload
                // rather than an error.
                return new ResponseResult();
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);

                return new ResponseResult(errors: new List<string>() { exception.Message });
            }
        }

        public async Task<ResponseResult> UploadBoxCertificateAsync(IFormFile file, StringValues strstore, StringValues strboxIds)
        {
            try
            {
                // The file and store checks run in their own try block so that their
                // ArgumentExceptions are logged and returned before any file bytes are read.
                try
                {
                    // EndsWith with a plain string is case-sensitive here, so a name such as
                    // "x.HUBCERT" is rejected.
                    if (!file.FileName.EndsWith(".hubcert"))
                    {
                        throw new ArgumentException(ResourcesHelper.GetValue("BoxControllerHandler_WrongFile"));
                    }

                    var certificateStoreName = strstore.ToString();
                    // Only three store names pass: Root, My and CertificateAuthority. Because of
                    // this check, the later Enum.Parse calls on strstore always receive a valid
                    // member name.
                    if (!(certificateStoreName == EStoreName.Root.ToString() ||
                          certificateStoreName == EStoreName.My.ToString() ||
                          certificateStoreName == EStoreName.CertificateAuthority.ToString()))
                    {
                        throw new ArgumentException(ResourcesHelper.GetValue("BoxControllerHandler_WrongStoreName"));
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(exception, exception.Message);

                    return new ResponseResult(errors: new List<string> { exception.Message });
                }

                // The uploaded file is copied fully into memory, because the parser below takes a
                // byte array rather than a stream.
                byte[] bytesCert = null;
                await using var fileStream = file.OpenReadStream();
                {
                    using var memoryStream = new MemoryStream();
                    await fileStream.CopyToAsync(memoryStream);
                    bytesCert = memoryStream.ToArray();
                }

                // The bundle is parsed once and then verified against the local certificate, which
                // is loaded by the serial number held in the application settings. The same
                // verified bundle is sent unchanged to every listed box.
                var boxularCertBundle = CertificateSigner.ParsePCX10Certbundle(bytesCert);
                var localCert = CertificateSigner.Load(ApplicationConstants.ApplicationSettingsParams.CertificateSerialNumber);

                // If the signature check fails, no box is contacted and a "wrong signed" error is
                // returned.
                var certBundleSignatureStatus = CertificateSigner.VerifyCertbundle(boxularCertBundle.CertBundle, localCert);
                if (certBundleSignatureStatus)
                {
                    // The comma-separated id list is split with empty entries removed. For
                    // example, "3,,5" yields ["3","5"], so each id reaches the loop once per
                    // occurrence.
                    var boxIds = strboxIds.ToString().Trim().Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    foreach (var boxId in boxIds)
                    {
                        // The id stays a string, so the box row is matched by comparing
                        // BoxId.ToString() with it, while the group lookup parses the same string
                        // as an int. An id that cannot be parsed throws a FormatException, which
                        // the outer catch turns into an error result.
                        var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId.ToString() == boxId);
                        var userGroupBoxBoxData = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(int.Parse(boxId), Session.UserID);

                        // The loop stops at the first box whose upload returns null. Boxes later
                        // in the list are skipped, and an error naming that box is returned.
                        if (await ObdenixBoxConnection.UploadCertificateAsync(new BoxConnectionInfo(box, userGroupBoxBoxData),
                                (int)Enum.Parse(typeof(EStoreName), strstore.ToString()),
                                boxularCertBundle.CertBundle) == null)
                        {
                            return new ResponseResult(errors: new List<string> { $"The certificate could not be uploaded to box {boxId}" });
                        }
                    }
                }
                else
                {
                    return new ResponseResult(errors: new List<string> { ResourcesHelper.GetValue("BoxControllerHandler_WrongSigned") });
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);

                return new ResponseResult(errors: new List<string> { exception.Message });
            }

            // Reached only after every listed box has accepted the bundle. An empty id list also
            // ends here with success.
            return new ResponseResult();
        }

        public async Task<ResponseResult> DeleteBoxCertificatesAsync(BoxDeleteCertificateRequest boxDeleteCertificateParams)
        {
            try
            {
                var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxDeleteCertificateParams.BoxID);
                var userGroupBoxBoxData = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxDeleteCertificateParams.BoxID, Session.UserID);

                // StoreName must match an EStoreName member exactly; otherwise Enum.Parse throws
                // and the catch returns its message as an error.
                await ObdenixBoxConnection.RemoveCertificateAsync(
                    new BoxConnectionInfo(box, userGroupBoxBoxData),
                    (int)Enum.Parse(typeof(EStoreName), boxDeleteCertificateParams.StoreName),
                    boxDeleteCertificateParams.Thumbprint);

                // Success is reported as soon as the remote call returns, because that call's
                // result is not inspected.
                return new ResponseResult<bool>(data: true);
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);

                return new ResponseResult(errors: new List<string> { exception.Message });
            }
        }

        public async Task<ResponseResult> DenyUnsecureChannelAsync(int boxId)
        {
            try
            {
                var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId);
                // Unlike the certificate methods, a missing box is reported with a localized "not
                // found" error instead of being passed on to the connection layer.
                if (box != null)
                {
                    var userGroupBoxBoxData = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxId, Session.UserID);
                    // The connection info is built field by field rather than from the box entity.
                    // The flag after the password is false here and true in
                    // AllowUnsecureChannelAsync.
                    await ObdenixBoxConnection.DenyUnsecureChannelAsync(new BoxConnectionInfo(box.Name, box.IPAddress, userGroupBoxBoxData.Username, userGroupBoxBoxData.Password, false, box.JwtPrivateKey, box.IsHubAuthTrusted, box.BoxId, box.DeviceID, false, userGroupBoxBoxData.IsWindowsAdminUser.GetValueOrDefault()));

                    // The database flag changes only after the remote call returns. If the box
                    // rejects the request or the call throws, the stored state stays as it was.
                    box.ConnectionEncrypted = true;
                    await ObdenixDatabase.SaveChangesAsync();

                    // The pooled in-memory entry, if the box is pooled, gets the same flag so that
                    // readers of the pool see the new state without reloading from the database.
                    if (ObdenixBoxesPool.Boxes.TryGetValue(boxId, out var boxInfo))
                    {
                        boxInfo.ConnectionEncrypted = true;
                    }

                    return new ResponseResult<bool>(data: true);
                }

                return new ResponseResult(errors: new List<string> { ResourcesHelper.GetValue("_General_BoxDidNotFound") });
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);

                return new ResponseResult(errors: new List<string> { exception.Message });
            }
        }

        public async Task<ResponseResult> AllowUnsecureChannelAsync(int boxId)
        {
            try
            {
                var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId);
                if (box != null)
                {
                    var userGroupBoxBoxData = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxId, Session.UserID);
                    await ObdenixBoxConnection.AllowUnsecureChannelAsync(new BoxConnectionInfo(box.Name, box.IPAddress, userGroupBoxBoxData.Username, userGroupBoxBoxData.Password, true, box.JwtPrivateKey, box.IsHubAuthTrusted, box.BoxId, box.DeviceID, false, userGroupBoxBoxData.IsWindowsAdminUser.GetValueOrDefault()));
                    // Mirrors DenyUnsecureChannelAsync: the remote call comes first, then the
                    // database row, then the pooled entry, all set to unencrypted.
                    box.ConnectionEncrypted = false;
                    await ObdenixDatabase.SaveChangesAsync();

                    if (ObdenixBoxesPool.Boxes.TryGetValue(boxId, out var boxInfo))
                    {
                        boxInfo.ConnectionEncrypted = false;
                    }

                    return new ResponseResult<bool>(data: true);
                }

                return new ResponseResult(errors: new List<string> { ResourcesHelper.GetValue("_General_BoxDidNotFound") });
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);

                return new ResponseResult(errors: new List<string> { exception.Message });
            }
        }

        public async Task<ResponseResult> RunGlobalFunctionAsync(BoxRunGlobalFunctionRequest runGlobalFunctionParam, int? userGroupId = null)
        {
            try
            {
                if (runGlobalFunctionParam.Parameters != null)
                {
                    // Only non-null values are examined, and of those only JsonElement values are
                    // converted. Values that are already plain objects are left as they are.
                    var jsonElemeNTowKeys = runGlobalFunctionParam.Parameters.Where(p => p.Value != null).ToList();
                    foreach (var param in jsonElemeNTowKeys)
                    {
                        if (param.Value is not JsonElement jsonElement)
                        {
                            continue;
                        }
                        var value = jsonElement.ConvertToParameterValue();
                        // The converted value is written back into the request's own list at the
                        // item's position, so the dictionary built below carries plain values
                        // instead of JsonElements.
                        runGlobalFunctionParam.Parameters[runGlobalFunctionParam.Parameters.IndexOf(param)].Value = value;
                    }
                }

                // A DeviceId, when present, takes priority and is resolved together with the
                // optional user group. Otherwise BoxID is used.
                var box = runGlobalFunctionParam.DeviceId != null
                    ? await ObdenixDatabase.Boxes.GetBoxByUserGroupAsync(runGlobalFunctionParam.DeviceId, userGroupId)
                    : await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == runGlobalFunctionParam.BoxID);

                if (box == null)
                {
                    return new ResponseResult(BoxNotFoundMessage, null, StatusCodes.Status404NotFound);
                }

                // Without a userGroupId, credentials come from the session user's group link. With
                // one, they come from that group directly. A missing link gives the same 404 as a
                // missing box.
                var userGroupBoxBoxData = userGroupId == null ? await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(box.BoxId, Session.UserID) : await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxByUserGroupAsync(box.BoxId, ((int)userGroupId));
                if (userGroupBoxBoxData == null)
                {
                    return new ResponseResult(BoxNotFoundMessage, null, StatusCodes.Status404NotFound);
                }

                var user = await ObdenixDatabase.Users.GetAsync(Session.UserID);
                // If the session user cannot be found, an empty user name is sent rather than
                // failing the call.
                var userName = "";
                if (user != null)
                {
                    userName = user.UserName;
                }
                // Parameters with a null or empty name are dropped. A repeated name makes
                // ToDictionary throw, and the catch returns that as an error. For example,
                // [{a,1},{"",2},{b,3}] becomes {a:1, b:3}.
                var result = await ObdenixBoxConnection.RunGlobalFunctionAsync(new BoxConnectionInfo(box, userGroupBoxBoxData), runGlobalFunctionParam.FunctionName, userName, (runGlobalFunctionParam.Parameters ?? new List<BoxRunGlobalFunctionParameter>())
                    .Where(p => !string.IsNullOrEmpty(p.Name)).ToDictionary(p => p.Name, p => p.Value));

                return new ResponseResult<string>(data: result);
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);

                return new ResponseResult(errors: new List<string> { exception.Message });
            }
        }

        public async Task<ResponseResult> UpdateVariablesAsync(BoxUpdateVariablesRequest updateVariablesParam, int? userGroupId = null)
        {
            try
            {
                if (updateVariablesParam.ScalarInstructions != null)
                {
                    foreach (var scalarInstruction in updateVariablesParam.ScalarInstructions)
                    {
                        // Each scalar Data is cast directly to JsonElement. A value of any other
                        // type throws InvalidCastException, which reaches the general catch and
                        // yields the generic failure message.
                        var jToken = (JsonElement)scalarInstruction.Data;
                        var value = jToken.ConvertToParameterValue();
                        // Numbers are turned into their string form, so JSON 42 is sent as "42".
                        // Every other kind keeps the converted value.
                        updateVariablesParam.ScalarInstructions[updateVariablesParam.ScalarInstructions.IndexOf(scalarInstruction)].Data = jToken.ValueKind == JsonValueKind.Number ? $"{value}" : value;
                    }
                }

                if (updateVariablesParam.ListInstructions != null)
                {
                    foreach (var listInstruction in updateVariablesParam.ListInstructions)
                    {
                        if (listInstruction.Data != null)
                        {
                            // A snapshot of the dictionary is enumerated, because assigning to its
                            // entries while enumerating the dictionary itself would throw.
                            foreach (var data in listInstruction.Data.ToList())
                            {
                                // Null entries stay null. Every other value is expected to be a
                                // JsonElement and is converted in place under the same key.
                                var dataValue = data.Value == null ? null : ((JsonElement)data.Value).ConvertToParameterValue();

                                listInstruction.Data[data.Key] = dataValue;
                            }
                        }
                    }
                }

                var box = updateVariablesParam.DeviceId != null
                    ? await ObdenixDatabase.Boxes.GetBoxByUserGroupAsync(updateVariablesParam.DeviceId, userGroupId)
                    : await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == updateVariablesParam.BoxID);

                if (box == null)
                {
                    return new ResponseResult(BoxNotFoundMessage, null, StatusCodes.Status404NotFound);
                }

                var userGroupBoxBoxData = userGroupId == null ? await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(box.BoxId, Session.UserID) : await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxByUserGroupAsync(box.BoxId, ((int)userGroupId));
                if (userGroupBoxBoxData == null)
                {
                    return new ResponseResult(BoxNotFoundMessage, null, StatusCodes.Status404NotFound);
                }

                var result = await ObdenixBoxConnection.UpdateVariablesAsync(new BoxConnectionInfo(box, userGroupBoxBoxData), updateVariablesParam);

                return new ResponseResult<string>(data: result);
            }
            catch (InvalidOperationException exception)
            {
                Log.Error(exception, exception.Message);

                return new ResponseResult(exception.Message);
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);

                return new ResponseResult("The box data could not be updated");
            }
        }

        public async Task<ResponseResult> GetBoxResourcesAsync(int boxId)
        {
            try
            {
                var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId);
                // Boxes whose runtime version compares at or below this minimum get a success
                // result with null data, and no connection is made.
                var runtimeMinVersion = new BoxVersion("3.6.3.0.8");
                if (new BoxVersion(box.RuntimeVersion) <= runtimeMinVersion)
                {
                    return new ResponseResult<List<ResourceModel>>(data: null);
                }

                var userGroupBoxBoxData = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxId, Session.UserID);
                var boxConnectionInfo = new BoxConnectionInfo(box.Name, box.IPAddress, userGroupBoxBoxData.Username, userGroupBoxBoxData.Password, false, box.JwtPrivateKey, box.IsHubAuthTrusted, box.BoxId, box.DeviceID, false, userGroupBoxBoxData.IsWindowsAdminUser.GetValueOrDefault());
                // The box is first asked whether its channel is encrypted, and the answer is set
                // on the connection info before the resource request. The stored database flag is
                // not used for this request.
                var encryptionStatus = await ObdenixBoxConnection.GetChannelEncryptionInfoAsync(boxConnectionInfo);
                boxConnectionInfo.ConnectionEncrypted = encryptionStatus;
                var result = await ObdenixBoxConnection.GetBoxResourcesAsync(boxConnectionInfo);

                return new ResponseResult<List<ResourceModel>>(data: result.Data);
            }
            catch (TaskCanceledException)
            {
                return new ResponseResult(errors: new List<string> { "Timeout while trying to connect to box" });
            }
            catch (AggregateException ex) when (ex.InnerException is TaskCanceledException)
            {
                return new ResponseResult(errors: new List<string> { "Timeout while trying to connect to box" });
            }
            catch (BoxForbiddenException exception)
            {
                return new ResponseResult(errors: new List<string> { exception.Message }, statusCode: StatusCodes.Status403Forbidden);
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);

                return new ResponseResult(errors: new List<string> { exception.Message });
            }
        }

        public async Task<ResponseResult<Stream>> DownloadBoxResourceAsync(BoxDownloadResourceRequest boxBaseParams)
        {
            try
            {
                var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxBaseParams.BoxID);
                if (box != null)
                {
                    var userGroupBoxBoxData = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxBaseParams.BoxID, Session.UserID);
                    var boxConnectionInfo = new BoxConnectionInfo(box, userGroupBoxBoxData);

                    // The box is asked for the role of the connecting user, and resources may be
                    // downloaded only if that role can manage visualizations.
                    var boxRoleResponse =
                        new BoxRoleResponse((
                                await ObdenixBoxConnection.GetBoxUserRoleAsync(boxConnectionInfo))
                            .Data);

                    if (!boxRoleResponse.CanManageVisualizations)
                    {
                        throw new BoxUnauthorizedException("Box does not have permission to download resources.", false);
                    }

                    // The downloaded bytes are wrapped in a new MemoryStream. Because the stream
                    // is not disposed here, the caller that receives the result owns it.
                    var result = new MemoryStream((await ObdenixBoxConnection.DownloadResourceAsync(boxConnectionInfo, boxBaseParams.ObdenixId, boxBaseParams.ResourceId)).Data);

                    return new ResponseResult<Stream>(
                        data: result);
                }
                else
                {
                    // A missing box is reported by throwing, so the general catch below logs it
                    // and turns it into an error result.
                    throw new Exception(ResourcesHelper.GetValue("BoxControllerHandler_ErrorDownloadBoxCertificate"));
                }
            }
            catch (BoxUnauthorizedException exception)
            {
                return new ResponseResult<Stream>(errors: new List<string> { exception.Message },
                    statusCode: StatusCodes.Status403Forbidden);
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);

                return new ResponseResult<Stream>(errors: new List<string> { exception.Message });
            }
        }

        public async Task<ResponseResult> UploadBoxResourceAsync(BoxUploadResourceRequest boxBaseParams)
        {
            try
            {
                var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxBaseParams.BoxID);
                if (box != null)
                {
                    var userGroupBoxBoxData = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxBaseParams.BoxID, Session.UserID);
                    var boxConnectionInfo = new BoxConnectionInfo(box, userGroupBoxBoxData);

                    var boxRoleResponse =
                        new BoxRoleResponse((
                                await ObdenixBoxConnection.GetBoxUserRoleAsync(boxConnectionInfo))
                            .Data);

                    // Uploads need the same visualization-management role as downloads, and the
                    // check runs before the file is read.
                    if (!boxRoleResponse.CanManageVisualizations)
                    {
                        throw new BoxUnauthorizedException("Box does not have permission to upload resources.", false);
                    }

                    // The whole uploaded file is buffered into memory, and its bytes are then sent
                    // to the box in a single call.
                    await using var memoryStream = new MemoryStream();
                    await boxBaseParams.File.CopyToAsync(memoryStream);

                    var fileBytes = memoryStream.ToArray();

                    await ObdenixBoxConnection.UploadResourceAsync(boxConnectionInfo, boxBaseParams.ObdenixId,
                        boxBaseParams.ResId, fileBytes);

                    // Success carries no data. Any failure from the upload call is turned into an
                    // error result by the catches below.
                    return new ResponseResult();
                }
                else
                {
                    throw new Exception(ResourcesHelper.GetValue("BoxControllerHandler_ErrorDownloadBoxCertificate"));
                }
            }
            catch (BoxUnauthorizedException exception)
            {
                return new ResponseResult<Stream>(errors: new List<string> { exception.Message },
                    statusCode: StatusCodes.Status403Forbidden);
            }
            catch (Exception exception)
            {
                Log.Error(exception, exception.Message);

                return new ResponseResult<Stream>(errors: new List<string> { exception.Message });
            }
        }
    }
}
