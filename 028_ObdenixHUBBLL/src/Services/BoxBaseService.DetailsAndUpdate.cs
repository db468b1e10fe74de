/*
 * These methods serve the box details, timezone, health, visualization and update requests for the
 * current session user. The read methods share one pattern: load the box row and the user's
 * user-group-box pairing from the database, build a BoxConnectionInfo, store the channel
 * encryption info on it, then call GetBoxInfoAsync. A null reply or null Data from that call is
 * reported as "box not found", and only after a reply do they make their follow-up calls.
 * UpdateVisualization and UpdateBox instead pass new(box, userBoxPair) to the connection layer.
 * Update state is read from BoxUpdateProcessor and ObdenixBoxesPool.Boxes. Failures become error
 * ResponseResults rather than thrown exceptions.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.Box;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BLL.Extensions;
using Obdenix.HUB.BLL.Helpers;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.BoxConnection.Models;
using Obdenix.HUB.BoxConnection.Shared.Models;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Helpers;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.Services
{
    public abstract partial class BoxBaseService
    {
        /// <summary>Returns details of a box.</summary>
        public async Task<ResponseResult> GetDetails(BoxGetDetailsRequest boxBaseParams)
        {
            // Both database lookups and every box call sit inside this try, so a failure anywhere
            // ends in one of the catch blocks below. No exception reaches the caller.
            try
            {
                var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxBaseParams.BoxID);
                // The pairing supplies the credentials and group for this box as seen by
                // Session.UserID, so two users of the same box can connect with different
                // usernames.
                var userBoxPair = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxBaseParams.BoxID, Session.UserID);

                // A null IsWindowsAdminUser on the pairing is passed as false; the other arguments
                // are taken positionally from the box row and the pairing.
                var connectionInfo = new BoxConnectionInfo(box.Name, box.IPAddress, userBoxPair.Username, userBoxPair.Password, false, box.JwtPrivateKey, box.IsHubAuthTrusted, box.BoxId, box.DeviceID, false, userBoxPair.IsWindowsAdminUser ?? false);
                // The encryption info is assigned before any other box call, because each later
                // call in this method receives this connectionInfo or a Clone of it.
                connectionInfo.ConnectionEncrypted = await ObdenixBoxConnection.GetChannelEncryptionInfoAsync(connectionInfo);

                // Used both as a reachability check and as the source of RuntimeVersion, DefaultID
                // and the application list; a null result or null Data falls to the
                // _General_BoxDidNotFound error.
                var boxInfoFromBox = await ObdenixBoxConnection.GetBoxInfoAsync(connectionInfo);
                if (boxInfoFromBox != null && boxInfoFromBox.Data != null)
                {
                    // The box's time is kept as the string returned and copied into Time
                    // unchanged.
                    string boxDateTime = await ObdenixBoxConnection.GetServerTimeAsync(connectionInfo.Clone());

                    // Name, IPAddress and IsHubAuthTrusted come from the database row, while
                    // RuntimeVersion and DefaultID come from the live box reply; BoxGroupName is
                    // read through the pairing's BoxGroup.
                    BoxDetailsResponse boxDetailsResponse = new BoxDetailsResponse()
                    {
                        BoxID = box.BoxId,
                        Name = box.Name,
                        IsHubAuthTrusted = box.IsHubAuthTrusted,
                        IPAddress = box.IPAddress,
                        RuntimeVersion = boxInfoFromBox.Data.RuntimeVersion,
                        DefaultID = boxInfoFromBox.Data.DefaultID,
                        Username = userBoxPair.Username,
                        BoxGroupName = userBoxPair.BoxGroup.Name,
                        BoxGroupID = userBoxPair.BoxGroupId,
                        Time = boxDateTime,
                    };
                    // The screenshot is read from the database, not fetched from the box; the
                    // application list starts empty and is filled by the loop below.
                    boxDetailsResponse.Visualization = new VisualizationResponse { Image = await ObdenixDatabase.Boxes.GetBoxScreenshotAsync(box.BoxId) };
                    boxDetailsResponse.Visualization.Obdenixs = new System.Collections.Generic.List<ObdenixVisualizationItemResponse>();
                

                    // Box role was echoed by newer Box versions. It is used for UI.
                    var runtimeVersion = new BoxVersion(boxInfoFromBox.Data.RuntimeVersion);
                    var minVersionForBoxRole = new BoxVersion("2.9.1.18");
                    // For hub-trusted boxes the role is built from the hub's own permission row
                    // instead of asking the box, and CanManageUsers is always false on this path.
                    if (box.IsHubAuthTrusted)
                    {
                        // The permission row is matched on both the box and the pairing's
                        // UserGroupBoxId, so only the current user's group permissions are used.
                        var userGroupPermission = await ObdenixDatabase.BoxPermissionRepository.FirstOrDefaultAsync(p => p.UserGroupBox.BoxId == box.BoxId && p.UserGroupBoxId == userBoxPair.UserGroupBoxId);
                        boxDetailsResponse.Role = new BoxRoleResponse(new Obdenix.HUB.BoxConnection.Shared.Models.BoxRole
                        {
                            CanManageUsers = false,
                            CanManageLogs = userGroupPermission.ManageLogs,
                            CanManageVisualizations = userGroupPermission.ManageApplications,
                            CanReadData = userGroupPermission.ReadData,
                            CanWriteData = userGroupPermission.WriteData,
                            CanSetProperties = userGroupPermission.SetProperties,
                            CanSetResources = userGroupPermission.SetResources,
                            CanTakeScreenshot = userGroupPermission.TakeScreenshot,
                            CanSetSystemSettings = userGroupPermission.SystemSettings,
                            CanUseCloudCommunication = userGroupPermission.AllowCloudCommunication
                        });
                    }
                    else if (runtimeVersion > minVersionForBoxRole)
                    {
                        // Reached only for boxes that are not hub-trusted and whose runtime
                        // version is above the minimum; older boxes skip the query entirely.
                        var boxRole = await ObdenixBoxConnection.GetBoxUserRoleAsync(connectionInfo);

                        // When the box does not reply to the role query, Data is null.
                        // Log and continue without a role rather than failing the whole page load.
                        if (boxRole.Data == null)
                        {
                            Log.Warning("Box {BoxId} did not return a user role; showing the details page without box permissions.", box.BoxId);
                        }
                        else
                        {
                            boxDetailsResponse.Role = new BoxRoleResponse(boxRole.Data);
                        }
                    }

                    // Any path that left Role unset, such as an older box or a missing role reply,
                    // gets a default BoxRoleResponse, so Role is non-null before masking.
                    boxDetailsResponse.Role ??= new BoxRoleResponse();

                    // Applications are listed newest first by UploadTime. IsCurrent is true for an
                    // entry whose Id equals the DefaultID the box reported.
                    foreach (var pb in boxInfoFromBox.Data.Obdenixs.OrderByDescending(a => a.UploadTime)) // from newest applications to eldest
                    {

                        ObdenixVisualizationItemResponse obdenix = new ObdenixVisualizationItemResponse
                        {
                            Card = pb.Card,
                            CreatedDesignerVersion = pb.CreatedDesignerVersion,
                            Definition = pb.Definition,
                            Description = pb.Description,
                            Id = pb.Id,
                            RequiredRuntimeVersion = pb.RequiredRuntimeVersion,
                            Resolution = pb.Resolution,
                            Title = pb.Title,
                            UploadTime = pb.UploadTime,
                            Version = pb.Version,
                            IsCurrent = boxDetailsResponse.DefaultID == pb.Id
                        };

                        boxDetailsResponse.Visualization.Obdenixs.Add(obdenix);
                    }
                    // These update fields come from BoxUpdateProcessor and are the same for every
                    // box; only RuntimeBranch comes from this box's row.
                    boxDetailsResponse.IsDownloadingUpdateFile = BoxUpdateProcessor.IsDownloadingUpdateFile;
                    boxDetailsResponse.AvailableVersionToUpdate = BoxUpdateProcessor.AvailableBoxVersionDisplayString;
                    boxDetailsResponse.RuntimeBranch = box.RuntimeBranch;
                    boxDetailsResponse.AvailableBranch = BoxUpdateProcessor.AvailableBoxBranch;
                    // Update flags are set only for boxes present in ObdenixBoxesPool.Boxes; for
                    // others IsBoxUpdatingInProcess and IsBoxUpdateRequired keep their defaults.
                    if (Obdenix.HUB.BoxConnection.ObdenixBoxesPool.Boxes.ContainsKey(box.BoxId))
                    {
                        boxDetailsResponse.IsBoxUpdatingInProcess = Obdenix.HUB.BoxConnection.ObdenixBoxesPool.Boxes[box.BoxId].IsBoxUpdatingInProcess;
                        var availableVersionForBox = BoxUpdateProcessor.AvailableBoxVersion;
                        if (availableVersionForBox != null && new BoxVersion(Obdenix.HUB.BoxConnection.ObdenixBoxesPool.Boxes[boxBaseParams.BoxID].RuntimeVersion) < availableVersionForBox)
                        {
                            boxDetailsResponse.IsBoxUpdateRequired = true;
                        }
                    }

                    // Masking is applied last, after every field is filled, so it overrides
                    // earlier values: without the sensitive-info right, Role becomes null even
                    // though it was defaulted above, and IsHubAuthTrusted reads false.
                    if (!await CanCurrentUserSeeSensitiveBoxInfoAsync())
                    {
                        boxDetailsResponse.IPAddress = null;
                        boxDetailsResponse.RuntimeVersion = null;
                        boxDetailsResponse.RuntimeBranch = null;
                        boxDetailsResponse.IsHubAuthTrusted = false;
                        boxDetailsResponse.Username = null;
                        boxDetailsResponse.Role = null;
                    }
                    else
                    {
                        // The IP address has its own narrower right, checked only when the
                        // sensitive-info right is granted.
                        if (!await CanCurrentUserSeeBoxIpAddressAsync())
                        {
                            boxDetailsResponse.IPAddress = null;
                        }
                    }

                    return new ResponseResult<BoxDetailsResponse>(data: boxDetailsResponse);
                }
                else
                    return new ResponseResult(errors: new System.Collections.Generic.List<string> { ResourcesHelper.GetValue("_General_BoxDidNotFound") });
            }
            catch (TaskCanceledException)
            {
                // Cancelled box calls are reported with a fixed English timeout message instead of
                // a resource string, and they are not logged.
                return new ResponseResult(errors: new() { "Timeout while trying to connect to box" });
            }
            catch (AggregateException agrEx) when (agrEx.InnerException is TaskCanceledException) // Happens during Windows resource switching => the box does not answer
            {
                // Only an AggregateException whose InnerException is a TaskCanceledException is
                // handled here; any other AggregateException goes to the general catch below.
                return new ResponseResult(errors: new() { "Timeout while trying to connect to box" });
            }
            catch (Exception ex)
            {
                // Every other exception is logged and its message is returned to the client as the
                // error text.
                Log.Error(ex, ex.Message);
                return new ResponseResult(errors: new() { ex.Message });
            }
        }

        /// <summary>
        /// Follows the same load, connect and check pattern as GetDetails; the box info reply only
        /// gates the timezone query, and every failure returns the same fixed text instead of the
        /// exception message.
        /// </summary>
        public async Task<ResponseResult> GetBoxTimezones(int boxId)
        {
            try
            {
                var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId);
                var userBoxPair = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxId, Session.UserID);

                var connectionInfo = new BoxConnectionInfo(box.Name, box.IPAddress, userBoxPair.Username, userBoxPair.Password, false, box.JwtPrivateKey, box.IsHubAuthTrusted, box.BoxId, box.DeviceID, false, userBoxPair.IsWindowsAdminUser ?? false);
                connectionInfo.ConnectionEncrypted = await ObdenixBoxConnection.GetChannelEncryptionInfoAsync(connectionInfo);

                var boxInfoFromBox = await ObdenixBoxConnection.GetBoxInfoAsync(connectionInfo);
                if (boxInfoFromBox != null && boxInfoFromBox.Data != null)
                {
                    // Called only after the box answered GetBoxInfoAsync.
                    var response = await ObdenixBoxConnection.GetBoxTimezonesAsync(connectionInfo.Clone());

                    var result = new BoxTimezoneResponse()
                    {
                        Timezones = response.Data.Timezones.Select(t => new BoxTimezone(t)).ToList(),
                        CurrentTimezoneId = response.Data.CurrentTimezoneId
                    };

                    return new ResponseResult<BoxTimezoneResponse>(data: result);
                }
                else
                    return new ResponseResult(errors: new System.Collections.Generic.List<string> { ResourcesHelper.GetValue("_General_BoxDidNotFound") });
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Error getting boxes timezones.");
            }
        }

        /// <summary>
        /// Combines the box's own health report with proxy settings and direct port checks made
        /// from the hub.
        /// </summary>
        public async Task<ResponseResult> GetBoxHealthAndPortsInfo(int boxId)
        {
            try
            {
                var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId);
                var userBoxPair = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxId, Session.UserID);

                var connectionInfo = new BoxConnectionInfo(box.Name, box.IPAddress, userBoxPair.Username, userBoxPair.Password, false, box.JwtPrivateKey, box.IsHubAuthTrusted, box.BoxId, box.DeviceID, false, userBoxPair.IsWindowsAdminUser ?? false);
                connectionInfo.ConnectionEncrypted = await ObdenixBoxConnection.GetChannelEncryptionInfoAsync(connectionInfo);

                var boxInfoFromBox = await ObdenixBoxConnection.GetBoxInfoAsync(connectionInfo);
                if (boxInfoFromBox != null && boxInfoFromBox.Data != null)
                {
                    // Health is fetched only after the box answered the info call.
                    var boxHealthInfos = await ObdenixBoxConnection.GetBoxHealthInfoAsync(connectionInfo.Clone());
                    var info = new BoxHealthAndPortResponse();
                    // When Data is null the health fields keep their defaults; ConnectionEncrypted
                    // below is still taken from the connection info, with null read as false.
                    if (boxHealthInfos.Data != null)
                    {
                        info.CertificateValid = boxHealthInfos.Data.CertificateValid;
                        info.InternetConnected = boxHealthInfos.Data.InternetConnected;
                        info.LanConnected = boxHealthInfos.Data.LanConnected;
                        info.ManagementRunning = boxHealthInfos.Data.ManagementRunning;
                        info.RuntimeRunning = boxHealthInfos.Data.RuntimeRunning;
                        info.TimeServerName = boxHealthInfos.Data.TimeServerName;
                        info.WebServerRunning = boxHealthInfos.Data.WebServerRunning;
                        info.WifiConnectionName = boxHealthInfos.Data.WifiConnectionName;
                    }
                    // If HealthInfo is null, because of an old runtime, we keep default values: all false
                    info.ConnectionEncrypted = connectionInfo.ConnectionEncrypted.GetValueOrDefault();

                    // A proxy reply without Data leaves ProxyAddress null instead of failing.
                    var proxy = await ObdenixBoxConnection.GetProxyAsync(connectionInfo);
                    info.ProxyAddress = proxy.Data?.Address;
                    var boxHelper = new BoxHelpers();
                    // The four checks run at the same time. Each writes its result through its own
                    // callback into a separate Port…Running property, so they do not overwrite
                    // each other; the last argument is true only for 40408 and 40409.
                    var tasks = new Task[]
                    {
                        boxHelper.CheckPortAsync(40404, result => info.Port40404Running = result, box.Name, box.IPAddress, false),
                        boxHelper.CheckPortAsync(40405, result => info.Port40405Running = result, box.Name, box.IPAddress, false),
                        boxHelper.CheckPortAsync(40408, result => info.Port40408Running = result, box.Name, box.IPAddress, true),
                        boxHelper.CheckPortAsync(40409, result => info.Port40409Running = result, box.Name, box.IPAddress, true)
                    };
                    // Awaiting all tasks ensures every port property is set before info is
                    // returned; if any check throws, the exception reaches the catch below and no
                    // partial result is sent.
                    await Task.WhenAll(tasks);

                    return new ResponseResult<BoxHealthAndPortResponse>(data: info);
                }
                else
                    return new ResponseResult(errors: new System.Collections.Generic.List<string> { ResourcesHelper.GetValue("_General_BoxDidNotFound") });
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult(errors: new() { ex.Message });
            }
        }

        /// <summary>
        /// Applies activate, deactivate or delete to one application on the box, then returns a
        /// freshly rebuilt details view.
        /// </summary>
        public async Task<ResponseResult> UpdateVisualization(BoxUpdateVisualizationRequest boxBaseParams)
        {
            try
            {
                // Unlike the read methods, a missing box row is checked here and answered with
                // _General_BoxDidNotFound.
                var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxBaseParams.BoxID);

                if (box != null)
                {
                    var userBoxPair = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxBaseParams.BoxID, Session.UserID);

                    bool isSucceeded = false;
                    // Action is matched by exact, case-sensitive string comparison; any other
                    // value leaves isSucceeded false and ends in the update error below.
                    if (boxBaseParams.Action == "activate")
                    {
                        // The connection is built with new(box, userBoxPair) rather than the
                        // explicit BoxConnectionInfo setup used above; the boolean Data of the
                        // reply is the success flag.
                        isSucceeded = (await ObdenixBoxConnection.ActivateObdenixAsync(new(box, userBoxPair), boxBaseParams.ID)).Data;
                    }
                    else if (boxBaseParams.Action == "deactivate")
                    {
                        isSucceeded = (await ObdenixBoxConnection.DeactivateObdenixAsync(new(box, userBoxPair), boxBaseParams.ID)).Data;
                    }
                    else if (boxBaseParams.Action == "delete")
                    {
                        isSucceeded = (await ObdenixBoxConnection.DeleteObdenixAsync(new(box, userBoxPair), boxBaseParams.ID)).Data;
                    }

                    // A failed action returns before the box info is read again, so no details are
                    // rebuilt.
                    if (!isSucceeded)
                    {
                        return new ResponseResult(errors: new List<string> { ResourcesHelper.GetValue("BoxBaseControllerHandler_ThereWasAnErrorOnUpdatingBoxVisualization") });
                    }

                    // -- Update of Box information  -- //
                    var boxInfoFromBox = await ObdenixBoxConnection.GetBoxInfoAsync(new(box, userBoxPair));
                    // The rebuilt view is narrower than GetDetails: applications stay in the box's
                    // order, Username comes from the box row instead of the pairing, and no role,
                    // time or update fields are set.
                    if (boxInfoFromBox != null && boxInfoFromBox.Data != null)
                    {
                        BoxDetailsResponse boxDetailsResponse = new BoxDetailsResponse()
                        {
                            BoxID = box.BoxId,
                            Name = box.Name,
                            IPAddress = box.IPAddress,
                            RuntimeVersion = boxInfoFromBox.Data.RuntimeVersion,
                            DefaultID = boxInfoFromBox.Data.DefaultID,
                            Username = box.Username,
                        };
                        boxDetailsResponse.Visualization = new VisualizationResponse { Image = await ObdenixDatabase.Boxes.GetBoxScreenshotAsync(box.BoxId) };
                        boxDetailsResponse.Visualization.Obdenixs = new System.Collections.Generic.List<ObdenixVisualizationItemResponse>();

                        foreach (var pb in boxInfoFromBox.Data.Obdenixs)
                        {
                            ObdenixVisualizationItemResponse obdenix = new ObdenixVisualizationItemResponse
                            {
                                Card = pb.Card,
                                CreatedDesignerVersion = pb.CreatedDesignerVersion,
                                Definition = pb.Definition,
                                Description = pb.Description,
                                Id = pb.Id,
                                RequiredRuntimeVersion = pb.RequiredRuntimeVersion,
                                Resolution = pb.Resolution,
                                Title = pb.Title,
                                UploadTime = pb.UploadTime,
                                Version = pb.Version,
                                IsCurrent = boxDetailsResponse.DefaultID == pb.Id
                            };

                            // IsCurrent reflects the DefaultID reported after the action, so an
                            // activation shows up here.
                            boxDetailsResponse.Visualization.Obdenixs.Add(obdenix);
                        }

                        // The same sensitive-info check used by GetDetails is applied here, and
                        // the IP address additionally has its own, narrower right.
                        if (!await CanCurrentUserSeeSensitiveBoxInfoAsync())
                        {
                            // Only the three fields set on this view are masked; the IP address
                            // has its own check in the next branch.
                            boxDetailsResponse.IPAddress = null;
                            boxDetailsResponse.RuntimeVersion = null;
                            boxDetailsResponse.Username = null;
                        }
                        else if (!await CanCurrentUserSeeBoxIpAddressAsync())
                        {
                            boxDetailsResponse.IPAddress = null;
                        }

                        return new ResponseResult<BoxDetailsResponse>(data: boxDetailsResponse);
                    }
                    else
                        return new ResponseResult(errors: new System.Collections.Generic.List<string> { ResourcesHelper.GetValue("_General_BoxDidNotFound") });
                }
                else
                    return new ResponseResult(errors: new System.Collections.Generic.List<string> { ResourcesHelper.GetValue("_General_BoxDidNotFound") });
            }
            catch (Exception ex)
            {
                // The exception message is logged and returned as the error text.
                Log.Error(ex, ex.Message);
                return new ResponseResult(errors: new System.Collections.Generic.List<string> { ex.Message });
            }
        }

        /// <summary>
        /// Starts a runtime update of one box through BoxUpdateProcessor, after checking that no
        /// download is running and that an update version is available.
        /// </summary>
        public async Task<ResponseResult> UpdateBox(int boxId, string targetBranch = null)
        {
            try
            {
                // Throwing here sends control to the catch below, so the "already downloading"
                // message is logged and returned as an error rather than escaping.
                if (BoxUpdateProcessor.IsDownloadingUpdateFile)
                {
                    throw new Exception(ResourcesHelper.GetValue("_General_DownloadingOfUpdateFileIsAlreadyInProcess"));
                }

                // A null AvailableBoxVersion is answered with the success data "DownloadNeeded",
                // not an error, so the client must check the data value.
                if (BoxUpdateProcessor.AvailableBoxVersion == null)
                {
                    // The runtime archive isn't on the local disk yet – tell the client to trigger a download
                    // instead of failing with a server error.
                    return new ResponseResult<string>(data: "DownloadNeeded");
                }

                var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId);

                // A missing box row yields _General_BoxDidNotFound instead of starting an update.
                if (box != null)
                {
                    var userBoxPair = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxId, Session.UserID);

                    // The string returned by UpdateBoxAsync is passed back unchanged as the
                    // response data.
                    var result = await BoxUpdateProcessor.UpdateBoxAsync(boxId, new(box, userBoxPair));
                    return new ResponseResult<string>(data: result);
                }
                else
                    return new ResponseResult(errors: new List<string> { ResourcesHelper.GetValue("_General_BoxDidNotFound") });
            }
            catch (Exception ex)
            {
                // Failures from the update processor and the deliberate throw above both end here,
                // logged with their message.
                Log.Error(ex, ex.Message);
                return new ResponseResult(errors: new List<string> { ex.Message });
            }
        }
    }
}
