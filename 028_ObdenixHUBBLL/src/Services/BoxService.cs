/*
 * Serves the hub's box features for the signed-in user: listing the boxes their user group can
 * reach, registering a box, summarizing the last day of box availability, and downloading a box
 * certificate. Each public method identifies the user through the session and works against the
 * hub database, and it also uses the in-memory box pool or a direct connection to the box where
 * live data is needed. Listing and adding both pass each list item through SetBoxResponseData, so
 * runtime state and role are filled the same way. Listing returns at once and pushes screenshot
 * thumbnails later over SignalR. Adding saves to the database, then notifies the user group's
 * overview and clears the list cache.
 */
using System.IO.Compression;
using System.Net.Http.Headers;
using System.Net.Sockets;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.Box;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BLL.Helpers;
using Obdenix.HUB.BLL.SignalR.Hubs;
using Obdenix.HUB.BLL.SignalR.Services.BoxOverview;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.BoxConnection.Exceptions;
using Obdenix.HUB.BoxConnection.Helpers;
using Obdenix.HUB.BoxConnection.Models;
using Obdenix.HUB.BoxConnection.Shared.Enum;
using Obdenix.HUB.BoxConnection.Shared.Models;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Extensions;
using Obdenix.HUB.Common.Helpers;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Common.Services;
using Obdenix.HUB.Common.SignalR;
using Obdenix.HUB.Common.SignalR.Abstraction;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;
using File = System.IO.File;

namespace Obdenix.HUB.BLL.Services;

/// <summary>
/// Most dependencies are handed to BoxBaseService. This class keeps its own fields only for the
/// services it uses directly.
/// </summary>
public class BoxService(
    IObdenixHUBDatabase obdenixDatabase,
    IHttpContextAccessor httpContextAccessor,
    IAuthSessionService session,
    ObdenixBoxConnection obdenixBoxConnection,
    BoxUpdateProcessor boxUpdateProcessor,
    IBoxAuthService boxAuthService,
    IServiceProvider serviceProvider,
    ISignalrBoxOverviewNotificationService signalrBoxOverviewNotificationService,
    ISignalrBoxNotificationService signalrBoxNotificationService,
    IThumbnailService thumbnailService,
    IFileManagementStorageService storageService)
    : BoxBaseService(obdenixDatabase, session, obdenixBoxConnection, boxUpdateProcessor,boxAuthService, serviceProvider,
        signalrBoxOverviewNotificationService, storageService), IBoxService
{
    private readonly IThumbnailService _thumbnailService = thumbnailService;
    private readonly IHttpContextAccessor _httpContextAccessor = httpContextAccessor;
    /// <summary>
    /// _session.UserID scopes the queries below to the current user.
    /// </summary>
    private readonly IAuthSessionService _session = session;
    private readonly ISignalrBoxOverviewNotificationService _signalrBoxOverviewNotificationService = signalrBoxOverviewNotificationService;
    private readonly ISignalrBoxNotificationService _signalrBoxNotificationService = signalrBoxNotificationService;

    /// <summary>
    /// Builds the grouped box list for the current user. Boxes are loaded from the database with
    /// their group links and given live state by SetBoxResponseData. Fields are then blanked
    /// according to the user's rights, and the boxes are placed into the user's box groups.
    /// Screenshots are not part of the response; they follow over SignalR once ResponseKey is
    /// signalled.
    /// </summary>
    public async Task<ResponseResult> ListAsync()
    {
        var userGroup = await ObdenixDatabase.Users.GetUserGroupAsync(_session.UserID);
        // A user without a user group gets an error result instead of a list, since the box links
        // below are keyed by that group.
        if (userGroup == null)
        {
            return new ResponseResult(null, [ResourcesHelper.GetValue("_General_NoUserGroupsSpecified")]);
        }

        try
        {
            var userGroupId = userGroup.UserGroupId;

            // Username and BoxGroupID are read from the UserGroupBox row of this user group,
            // because a box's links are filtered per user group and each link carries its own
            // username and group.
            var boxes = (await ObdenixDatabase.Boxes.GetAllByUserAsync(_session.UserID,
                "UserGroupBoxes,Boxes,BoxGroups,UserBoxGroupPreferences")).Select(p =>
            {
                return new BoxListItemResponse
                {
                    Name = p.Name,
                    IsHubAuthTrusted = p.IsHubAuthTrusted,
                    BoxID = p.BoxId,
                    IPAddress = p.IPAddress,
                    RuntimeVersion = p.RuntimeVersion,
                    RuntimeBranch = p.RuntimeBranch,
                    Username = p.UserGroupBoxes.FirstOrDefault(a => a.UserGroupId == userGroupId).Username,
                    BoxGroupID = p.UserGroupBoxes.FirstOrDefault(b => b.UserGroupId == userGroupId).BoxGroupId
                };
            }).ToList();

            // SetBoxResponseData is called without a screenshot here, so ScreenshotBase64 stays
            // null and thumbnails are sent later by the background task.
            foreach (var box in boxes)
            {
                await SetBoxResponseData(box);
            }

            // There are two levels of masking. Without the sensitive-info right, the address,
            // runtime details, trust flag, username and role are all cleared. With that right but
            // without the IP right, only the address is cleared.
            if (!await CanCurrentUserSeeSensitiveBoxInfoAsync())
            {
                foreach (var boxListItemResponse in boxes)
                {
                    boxListItemResponse.IPAddress = null;
                    boxListItemResponse.RuntimeVersion = null;
                    boxListItemResponse.RuntimeBranch = null;
                    boxListItemResponse.IsHubAuthTrusted = false;
                    boxListItemResponse.Username = null;
                    boxListItemResponse.Role = null;
                }
            }
            else if (!await CanCurrentUserSeeBoxIpAddressAsync())
            {
                foreach (var boxListItemResponse in boxes)
                {
                    boxListItemResponse.IPAddress = null;
                }
            }

            // Only groups that hold at least one of the listed boxes are loaded, so empty groups
            // do not appear in the response.
            var groupIds = boxes.GroupBy(p => p.BoxGroupID).Select(p => p.Key).ToHashSet();

            // Default groups come first and the rest follow by name.
            var boxGroups = (await ObdenixDatabase.BoxGroups.FindAsync(p => groupIds.Contains(p.BoxGroupId),
                asNoTracking: true)).
                OrderBy(p => p.BoxGroupId).
                OrderByDescending(p => p.IsDefault).ThenBy(p => p.Name).ToList();
            var response = new BoxListResponse
            {
                Groups = boxGroups.Select(p =>
                {
                    // IsOpen takes the expansion flag of the first loaded preference row and
                    // defaults to true, so a group with no saved preference is shown expanded.
                    return new BoxGroupResponse
                    {
                        BoxGroupID = p.BoxGroupId,
                        Name = p.Name,
                        IsOpen = p.UserBoxGroupPreferences.FirstOrDefault()?.GroupExpanded ?? true
                    };
                }).ToList()
            };

            // Each group's Items holds its boxes sorted by name, and a box is listed only under
            // the group whose BoxGroupID it carries.
            foreach (var group in response.Groups)
            {
                group.Items = boxes.Where(p => p.BoxGroupID == group.BoxGroupID).OrderBy(p => p.Name).ToList();
            }

            // ResponseKey is a fresh GUID, and the background task below waits until this key is
            // signalled through LiveUpdatesHub.
            var responseKey = Guid.NewGuid().ToString();
            response.ResponseKey = responseKey;

            // The connection ID is read here, on the request path, because the background work
            // runs after the response has returned and sends thumbnails to this connection only.
            var signalRConnectionId = SignalRHelper.GetCurrentConnectionId(_httpContextAccessor);

            // The task is fire-and-forget: the response is returned without waiting, and errors
            // inside the task do not reach the caller.
            _ = Task.Run(async () =>
            {
                // The screenshot query starts before the wait, so it runs in parallel with the
                // wait and its result is awaited only afterwards.
                var getBoxScreenshotsTask = ObdenixDatabase.Boxes.GetBoxScreenshotsAsync();
                
                try
                {
                    // If the key is not signalled within 15 seconds, or the wait fails for any
                    // reason, the task ends and no thumbnails are sent.
                    using var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(15));
                    await LiveUpdatesHub.WaitForKeyAsync<object>(responseKey, cancellationTokenSource.Token);
                }
                catch (Exception)
                {
                    return;
                }
                
                var boxScreenshots = await getBoxScreenshotsTask;
                
                // Each box's stored screenshot is passed through GetOrCreateThumbnail with scale
                // 0.5, jpeg and quality 35. The result is pushed as a ScreenshotUpdate to the
                // requesting connection only.
                foreach (var box in boxes)
                {
                    var screenshotBase64 = boxScreenshots[box.BoxID];
                    var thumbnail = await _thumbnailService.GetOrCreateThumbnail(screenshotBase64, 0.5, "jpeg", quality: 35);

                    await _signalrBoxNotificationService.SendBoxUpdatedNotificationAsync(box.BoxID, thumbnail,
                        BoxActionEnum.ScreenshotUpdate,
                        signalRConnectionId);

                    // The 30 ms pause spaces out the SignalR messages, so for 20 boxes the sends
                    // take at least 600 ms.
                    await Task.Delay(30);
                }
            });

            return new ResponseResult<BoxListResponse>(null, null, response);
        }
        catch (Exception e)
        {
            // Any failure while building the list is logged and returned as the message plus stack
            // trace in the result's error list.
            Log.Error(e, e.Message);
            return new ResponseResult(null, [e.Message + e.StackTrace]);
        }
    }

    /// <summary>
    /// Fills the live fields of a list item from the in-memory box pool and the update processor. A
    /// box missing from ObdenixBoxesPool.Boxes is reported as Unavailable and gets no Role. A box
    /// in the pool gets its state, its update flags and a role chosen by runtime version. ListAsync
    /// calls it without a screenshot, and AddAsync passes the stored one.
    /// </summary>
    private async Task SetBoxResponseData(BoxListItemResponse box, string boxScreenshot = null)
    {
        // This version threshold decides how Role is found below.
        var targetRuntimeVersion = new BoxVersion("2.9.1.82");
        var boxRuntimeVersion = new BoxVersion(box.RuntimeVersion);
        
        box.ScreenshotBase64 = boxScreenshot;
        box.AvailableBranch = BoxUpdateProcessor.AvailableBoxBranch;
        
        if (ObdenixBoxesPool.Boxes.TryGetValue(box.BoxID, out var boxRuntime))
        {
            box.State = boxRuntime.State.ToString();
            box.IsBoxUpdatingInProcess = boxRuntime.IsBoxUpdatingInProcess;
            box.AvailableVersionToUpdate = BoxUpdateProcessor.AvailableBoxVersionDisplayString;

            // Above the threshold, the role comes from the pool's user list, matched by username
            // ignoring case, so "admin" matches "Admin"; if no user matches or the user has no
            // role, Role stays unset. At or below the threshold, the role from GetPBAdminRole is
            // assigned.
            if (boxRuntimeVersion > targetRuntimeVersion)
            {
                var boxUser = boxRuntime.Users?.FirstOrDefault(p => p.Username.Equals(box.Username, StringComparison.OrdinalIgnoreCase));
                if (boxUser?.Role != null)
                {
                    box.Role = new(boxUser.Role);
                }
            }
            else
            {
                box.Role = BoxRoleResponse.GetPBAdminRole();
            }
        }
        else
        {
            box.State = EObdenixBoxState.Unavailable.ToString();
        }

        // This flag is set whether or not the box is in the pool, since it is read from the update
        // processor rather than from the box.
        box.IsDownloadingUpdateFile = BoxUpdateProcessor.IsDownloadingUpdateFile;
    }

    /// <summary>
    /// Registers a box for the current user's group, or, when checkBoxDefaultUser is set, only
    /// probes whether the box accepts the default account. The box is reached by hostname or IP,
    /// and its encryption mode is queried first and reused for every later call. Its description,
    /// role and properties decide whether it can be added. The Box row is found by the box's own ID
    /// or created, then linked to the user group and saved. A new link is announced over SignalR,
    /// and the list cache is cleared.
    /// </summary>
    public override async Task<ResponseResult<BoxAddResponse>> AddAsync(BoxSaveRequest boxSaveParams, bool checkBoxDefaultUser = false)
    {
        try
        {
            if (!BoxHelper.IsHostnameOrIpAddress(boxSaveParams.HostnameOrIPAddress, out var boxIpAddress))
            {
                return new ResponseResult<BoxAddResponse>(null,
                    [ResourcesHelper.GetValue("BoxControllerHandler_TheDeviceNameOrIPAddressIsNotValid")]);
            }

            // A null boxIpAddress keeps the input as a hostname. Otherwise the hostname starts
            // empty and the parsed address is used.
            var boxHostname = boxIpAddress == null ? boxSaveParams.HostnameOrIPAddress : null;
            var boxIpAddressString = boxIpAddress?.ToString();

            if (!string.IsNullOrWhiteSpace(boxHostname) && string.IsNullOrWhiteSpace(boxIpAddressString))
            {
                // A hostname is resolved so that BoxConnectionInfo gets both values. For example,
                // input "box-01" gives boxHostname "box-01" together with the resolved address
                // string.
                boxIpAddressString = await BoxHelper.GetIpAddressAsync(boxHostname);
            }
          
            var boxConnectionInfo = new BoxConnectionInfo(boxHostname, boxIpAddressString);
            // The encryption result is stored on the Box as ConnectionEncrypted and passed to
            // every connection info below.
            var encryptionResult = await ObdenixBoxConnection.GetChannelEncryptionInfoAsync(boxConnectionInfo);
            
            // In probe mode, GetBoxInfoAsync is tried with the ObdenixAdmin account and an empty
            // password. SetBoxDefaultUserPass reports whether it succeeded, and any exception
            // counts as failure. Every path of this branch returns, so nothing is saved in this
            // mode.
            if (checkBoxDefaultUser)
            {
                // Error logging on the shared connection is turned off while probing, since a
                // failed login is an expected outcome here, and the previous value is restored in
                // finally.
                var allowLogErrorTemp = ObdenixBoxConnection.AllowLogError;
                ObdenixBoxConnection.AllowLogError = false;
                
                try
                {
                    boxConnectionInfo = new BoxConnectionInfo(boxHostname, boxIpAddressString, "ObdenixAdmin", string.Empty,
                        encryptionResult);
                    await ObdenixBoxConnection.GetBoxInfoAsync(boxConnectionInfo);
                    return new ResponseResult<BoxAddResponse>(null, null,
                        new BoxAddResponse { SetBoxDefaultUserPass = true, BoxDefaultUserName = "ObdenixAdmin" });
                }
                catch (Exception)
                {
                    return new ResponseResult<BoxAddResponse>(null, null,
                        new BoxAddResponse { SetBoxDefaultUserPass = false, BoxDefaultUserName = "ObdenixAdmin" });
                }
                finally
                {
                    ObdenixBoxConnection.AllowLogError = allowLogErrorTemp;
                }
            }
        
            // Credentials are required only after the probe branch, because that branch does not
            // use them.
            if (string.IsNullOrWhiteSpace(boxSaveParams.Username))
                return new ResponseResult<BoxAddResponse>(null,
                    [ResourcesHelper.GetValue("_General_TheUsernameMustBeDefined")]);
            if (string.IsNullOrWhiteSpace(boxSaveParams.Password))
                return new ResponseResult<BoxAddResponse>(null,
                    [ResourcesHelper.GetValue("_General_ThePasswordMustBeDefined")]);

            // When only an address is known, or the hostname equals it, the box is asked for its
            // hostname with the address in both slots. A null Data keeps the current name, which
            // may stay empty.
            if ((string.IsNullOrWhiteSpace(boxHostname) || boxHostname.Equals(boxIpAddressString, StringComparison.InvariantCulture)) && !string.IsNullOrWhiteSpace(boxIpAddressString))
            {
                var sha256Hostname = await ObdenixBoxConnection.GetHostnameAsyncAsync(new BoxConnectionInfo(boxIpAddressString, boxIpAddressString, boxSaveParams.Username, boxSaveParams.Password, encryptionResult));

                if (sha256Hostname.Data != null)
                {
                    boxHostname = sha256Hostname.Data;
                }
            }
            boxConnectionInfo = new BoxConnectionInfo(boxHostname, boxIpAddressString, boxSaveParams.Username,
                boxSaveParams.Password, encryptionResult);

            // These three calls use the same credentials. A BoxUnauthorizedException from any of
            // them ends in the invalid-credentials result below.
            var boxDescription = await ObdenixBoxConnection.GetBoxInfoAsync(boxConnectionInfo);
            var boxRole = await ObdenixBoxConnection.GetBoxUserRoleAsync(boxConnectionInfo);
            var boxProperties = await ObdenixBoxConnection.GetBoxPropertiesAsync(boxConnectionInfo);
            BoxProperty? boxLicenseProperty = null;
            BoxProperty? boxIdProperty = null;
            var boxResponse = new BoxAddResponse();

            // When the license or boxid property (matched ignoring case) is missing or empty, the
            // response marks the box as not initialized and carries whichever values were found.
            // Adding still continues afterwards.
            if (boxProperties != null)
            {
                boxLicenseProperty = boxProperties.Data
                    .FirstOrDefault(r => r.Name.ToLowerInvariant() == "license");

                boxIdProperty = boxProperties.Data
                    .FirstOrDefault(r => r.Name.ToLowerInvariant() == "boxid");
                
                if (string.IsNullOrEmpty(boxLicenseProperty?.Value) || string.IsNullOrEmpty(boxIdProperty?.Value))
                {
                    // Request Hardware Id
                    var boxConnections = await ObdenixBoxConnection.GetConnectionsAsync(boxConnectionInfo);

                    if (boxConnections?.Data != null)
                    {
                        var boxHardwareKey =
                            LicenseHelper.GetLicenseId(
                                boxConnections.Data.Select(c => c.PhysicalAddress).ToList());
                        boxResponse.HardwareKey = boxHardwareKey;
                    }

                    boxResponse.BoxIsNotInitialized = true;
                    boxResponse.License = boxLicenseProperty?.Value;
                    boxResponse.BoxId = boxIdProperty?.Value;
                }
            }
            
            // A null role is treated as a runtime too old to report roles. This check and the two
            // after it throw InvalidOperationException, whose message the general catch returns.
            if (boxRole.Data == null)
                throw new
                    InvalidOperationException(ResourcesHelper.GetValue(
                        "BoxControllerHandler_PleaseCheckTheBoxIsAtLeastOnVersion28"));

            if (!boxRole.Data.CanTakeScreenshot)
                throw new
                    InvalidOperationException(ResourcesHelper.GetValue(
                        "_General_UserMustAtLeastHaveCantakescreenshotPermission"));

            if (string.IsNullOrEmpty(boxDescription.Data.BoxId))
                throw new
                    InvalidOperationException(
                        "Box ID is not set for this Box. Please assign a valid Box ID before adding it to the Hub.");

            // Boxes are matched by the ID the box reports, ignoring case. Re-adding the same box
            // therefore updates its row instead of creating a second one, even if its address
            // changed.
            var box =
                await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p =>
                    p.DeviceID.ToLower() == boxDescription.Data.BoxId.ToLower());
            if (box == null)
            {
                // The adding user's credentials are stored on the Box itself as well as on the
                // UserGroupBox link below.
                box = new Box
                {
                    Name = boxHostname,
                    IPAddress = boxIpAddressString,
                    Password = boxSaveParams.Password,
                    RuntimeVersion = boxDescription.Data.RuntimeVersion,
                    RuntimeBranch = boxDescription.Data.BranchName,
                    Username = boxSaveParams.Username,
                    DeviceID = boxDescription.Data.BoxId,
                    ConnectionEncrypted = encryptionResult,
                    IsWindowsAdminUser = boxDescription.Data.IsWindowsAdminUser
                };
                
                box.PhysicalAddresses = boxDescription.Data.PhysicalAddresses;

                await ObdenixDatabase.Boxes.AddAsync(box);
                // The row is saved before the screenshot so that it has its BoxId, which the
                // screenshot, pool and link steps all use.
                await ObdenixDatabase.SaveChangesAsync();

                // The first screenshot is best effort: logging is muted, any failure is ignored,
                // and only a non-empty image is stored, base64-encoded.
                var allowLogErrorTemp = ObdenixBoxConnection.AllowLogError;
                ObdenixBoxConnection.AllowLogError = false;
                try
                {
                    boxConnectionInfo = new BoxConnectionInfo(box.Name, box.IPAddress, box.Username,
                        box.Password, box.ConnectionEncrypted, box.JwtPrivateKey, box.IsHubAuthTrusted,
                        box.BoxId, isWindowsAdminUser: box.IsWindowsAdminUser ?? false);
                    var screenshotBase64 = await ObdenixBoxConnection.TakeScreenshotAsync(boxConnectionInfo);
                    if (screenshotBase64 != null && screenshotBase64.Length > 0)
                    {
                        await ObdenixDatabase.Boxes.SaveBoxScreenshotAsync(box.BoxId, Convert.ToBase64String(screenshotBase64));
                    }
                }
                catch
                {
                }
                finally
                {
                    ObdenixBoxConnection.AllowLogError = allowLogErrorTemp;
                }


                // The new box joins the in-memory pool and its users and roles are loaded, so
                // SetBoxResponseData finds it when the notification is built below.
                ObdenixBoxesPool.AddNewBox(box);

                await ObdenixBoxesPool.GetBoxUsersAndRoles(box.BoxId);
            }
            else
            {
                // For an existing box, the stored credentials are replaced only when the box
                // reports a Windows admin user. The address, runtime version, branch and
                // encryption mode are always refreshed.
                if (boxDescription.Data.IsWindowsAdminUser)
                {
                    box.Username = boxSaveParams.Username;
                    box.Password = boxSaveParams.Password;
                    box.IsWindowsAdminUser = true;
                }

                box.IPAddress = boxIpAddressString;
                box.RuntimeVersion = boxDescription.Data.RuntimeVersion;
                box.RuntimeBranch = boxDescription.Data.BranchName;
                box.ConnectionEncrypted = encryptionResult;
                await ObdenixDatabase.SaveChangesAsync();
            }

            // Whether a link between this box and the user group already exists decides both what
            // is written and whether the overview notification is sent.
            var userGroupId = await ObdenixDatabase.Users.GetUserGroupIDAsync(_session.UserID);

            var existingUserGroupBox = await ObdenixDatabase.UserGroupBoxRepository.FirstOrDefaultAsync(p =>
                p.BoxId == box.BoxId && p.UserGroupId == userGroupId);

            UserGroupBox? userGroupBox = null;
            BoxGroup? defaultGroup = null;

            // A new link is placed in the user's default group, which is created if needed. It
            // gets a TakeScreenshot permission only when the box is hub-auth trusted.
            if (existingUserGroupBox == null)
            {
                defaultGroup = await ObdenixDatabase.UserGroupRepository.GetOrCreateUserDefaultGroupAsync(userGroupId);

                userGroupBox = new()
                {
                    UserGroupId = userGroupId,
                    BoxId = box.BoxId,
                    BoxGroupId = defaultGroup.BoxGroupId,
                    Username = boxSaveParams.Username,
                    Password = boxSaveParams.Password,
                    IsWindowsAdminUser = boxDescription.Data.IsWindowsAdminUser
                };

                if (box.IsHubAuthTrusted)
                {
                    var userGroupBoxPermissions = new BoxPermission
                    {
                        TakeScreenshot = true,
                        UserGroupBox = userGroupBox
                    };

                    // The permission references the unsaved link object, so the single save below
                    // inserts both rows.
                    await ObdenixDatabase.BoxPermissionRepository.AddAsync(userGroupBoxPermissions);
                }

                await ObdenixDatabase.UserGroupBoxRepository.AddAsync(userGroupBox);
            }
            else
            {
                // An existing link gains a TakeScreenshot permission only when it has none, so
                // repeated adds create no duplicates. Its credentials and Windows-admin flag are
                // always overwritten.
                if (box.IsHubAuthTrusted)
                {
                    var existingPermissions = await ObdenixDatabase.BoxPermissionRepository.FirstOrDefaultAsync(p => 
                                    p.UserGroupBoxId == existingUserGroupBox.UserGroupBoxId);
                    
                    if (existingPermissions == null)
                    {
                        existingPermissions = new()
                        {
                            TakeScreenshot = true,
                            UserGroupBoxId = existingUserGroupBox.UserGroupBoxId
                        };

                        await ObdenixDatabase.BoxPermissionRepository.AddAsync(existingPermissions);    
                    }
                    
                }

                existingUserGroupBox.Username = boxSaveParams.Username;
                existingUserGroupBox.Password = boxSaveParams.Password;
                existingUserGroupBox.IsWindowsAdminUser =  boxDescription.Data.IsWindowsAdminUser;
            }

            // One save commits the link, permission and credential changes together.
            await ObdenixDatabase.SaveChangesAsync();

            // Only a newly linked box is pushed to the user group's overview. Re-adding an already
            // linked box sends nothing, though the cache is still cleared.
            if (existingUserGroupBox == null)
            {
                // defaultGroup was set in the new-link branch, which is the only way to reach this
                // point.
                var boxListItemResponse = new BoxListItemResponse
                {
                    Name = box.Name,
                    IsHubAuthTrusted = box.IsHubAuthTrusted,
                    BoxID = box.BoxId,
                    IPAddress = box.IPAddress,
                    RuntimeVersion = box.RuntimeVersion,
                    Username = boxSaveParams.Username,
                    BoxGroupID = defaultGroup!.BoxGroupId,
                    BoxGroupName = defaultGroup.Name
                };

                // The stored screenshot is included when the first capture succeeded.
                var boxScreenshot = await ObdenixDatabase.Boxes.GetBoxScreenshotAsync(box.BoxId);

                await SetBoxResponseData(boxListItemResponse, boxScreenshot);

                await _signalrBoxOverviewNotificationService.SendBoxAddNotificationAsync(boxListItemResponse, userGroupId);
            }

            await ClearListCacheAsync();

            // BoxDbId is the hub's database key, separate from the box-reported ID returned in
            // BoxId.
            boxResponse.BoxDbId = box.BoxId;

            return new ResponseResult<BoxAddResponse>(null, null, boxResponse);
        }
        catch (BoxUnauthorizedException)
        {
            // Wrong credentials on any of the box calls end here.
            return new ResponseResult<BoxAddResponse>(null,
                [ResourcesHelper.GetValue("_General_InvalidUserOrPassword")]);
        }
        catch (SocketException e)
        {
            Log.Error(e, e.Message);
            // Only an unknown host gets a friendly message. Other socket errors are rethrown, and
            // because that throw is inside a catch block, the later catch clauses of this try do
            // not handle it.
            if (e.SocketErrorCode == SocketError.HostNotFound)
            {
                return new ResponseResult<BoxAddResponse>(null,
                    [ResourcesHelper.GetValue("BoxControllerHandler_HostNotFound")]);
            }
        
            throw;
        }
        catch (HttpRequestException e)
        {
            // HTTP-level connection failures are logged and reported as an unreachable hostname or
            // address.
            Log.Error(e, e.Message);
            return new ResponseResult<BoxAddResponse>(null,
                [ResourcesHelper.GetValue("BoxControllerHandler_CannotConnectToHostnameOrIPAddress")]);
        }
        catch (Exception ex)
        {
            // Everything else, including the validation errors thrown above, is logged with its
            // stack trace and returned with its message.
            Log.Error(ex, $"{ex.Message} {ex.StackTrace}");
            return new ResponseResult<BoxAddResponse>(null, [ex.Message]);
        }
    }

    /// <summary>
    /// Builds per-box availability timelines from the current user's state logs for the last day.
    /// Boxes absent from the pool or in the Empty state are skipped. Each timeline ends with a
    /// synthetic point at the current time that carries the last logged state. A second pass then
    /// gives points colours and durations.
    /// </summary>
    public async Task<ResponseResult> GetBoxesAvailabilitiesAsync()
    {
        try
        {
            var logs = await ObdenixDatabase.BoxStateLogs.GetLastDayLogsAsync(_session.UserID);
            var boxes = new BoxAvailabilityResponse();
            boxes.Boxes = new List<BoxAvailabilityItemResponse>();
            // finding space for nice formatting
            var boxNameMaxLength = logs.Keys.Select(p => p.Name.Length).DefaultIfEmpty(0).Max() + 15;
            foreach (var log in logs)
            {
                // skip empty boxes
                if (!ObdenixBoxesPool.Boxes.ContainsKey(log.Key.BoxId) ||
                    ObdenixBoxesPool.Boxes[log.Key.BoxId].State == EObdenixBoxState.Empty)
                {
                    continue;
                }

                var box = new BoxAvailabilityItemResponse
                {
                    BoxID = log.Key.BoxId,
                    // add padding spaces to make the names the same length
                    BoxName = log.Key.Name.Length < boxNameMaxLength
                        ? log.Key.Name.PadRight(boxNameMaxLength, ' ')
                        : log.Key.Name,
                };

                BoxAvailabilityPoint? boxAvailabilityFirstPoint = null;
                var boxAvailabilityPoints = new List<BoxAvailabilityPoint>();
                // Points keep the order the log returns them in. Durations below are differences
                // between neighbouring points, so they are positive only when that order is by
                // date.
                foreach (var boxStateLog in log.Value)
                {
                    var boxAvailabilityPoint = new BoxAvailabilityPoint
                    {
                        BoxState = boxStateLog.BoxState,
                        PointDate = boxStateLog.LogDate
                    };
                    boxAvailabilityFirstPoint ??= boxAvailabilityPoint;
                    boxAvailabilityPoints.Add(boxAvailabilityPoint);
                }

                box.BoxAvailabilityPoints = new();
                box.BoxAvailabilityPoints.AddRange(boxAvailabilityPoints);
                // The closing point at DateTime.Now gives the last logged state a duration up to
                // the present. With no logs for a box, its state is null.
                var lastPoint = new BoxAvailabilityPoint
                {
                    BoxState = box.BoxAvailabilityPoints.LastOrDefault()?.BoxState,
                    PointDate = DateTime.Now
                };
                box.BoxAvailabilityPoints.Add(lastPoint);


                boxes.Boxes.Add(box);
            }

            // In this pass, every point except the last gets PointSeconds, the time to the next
            // point. It also gets a colour for three known states, and its PointDate is moved to
            // the next point's date so that it marks the segment's end. Example: logs of Runtime
            // at 10:00 and Unavailable at 10:05, with now at 10:20, give 300 seconds shown as
            // 10:05:00 and 900 seconds shown as 10:20:00.
            foreach (var box in boxes.Boxes)
            {
                for (var i = 0; i < box.BoxAvailabilityPoints.Count - 1; i++)
                {
                    var boxAvailabilityPoint = box.BoxAvailabilityPoints[i];
                    var nextBoxAvailabilityPoint = box.BoxAvailabilityPoints[i + 1];
                    boxAvailabilityPoint.PointSeconds =
                        (int)(nextBoxAvailabilityPoint.PointDate - boxAvailabilityPoint.PointDate).TotalSeconds;
                    // States other than these three get no colour.
                    if (boxAvailabilityPoint.BoxState == EObdenixBoxState.Unavailable.ToString())
                    {
                        boxAvailabilityPoint.Color = "#717171";
                    }

                    if (boxAvailabilityPoint.BoxState == EObdenixBoxState.Runtime.ToString())
                    {
                        boxAvailabilityPoint.Color = "#A5F2B6";
                    }

                    if (boxAvailabilityPoint.BoxState == EObdenixBoxState.RuntimeNotRunning.ToString())
                    {
                        boxAvailabilityPoint.Color = "#DD7073";
                    }

                    // The next point's label is cleared before that point is processed. The
                    // closing point is never processed itself, so it keeps an empty label.
                    nextBoxAvailabilityPoint.PointDateDisplay = "";
                    boxAvailabilityPoint.PointDate = nextBoxAvailabilityPoint.PointDate;
                    boxAvailabilityPoint.PointDateDisplay = $"{boxAvailabilityPoint.PointDate:g}";
                    // The label that remains is the segment's end time as HH:mm:ss.
                    boxAvailabilityPoint.PointDateDisplay =
                        boxAvailabilityPoint.PointDate.ToString("HH:mm:ss");
                }
            }

            return new ResponseResult<BoxAvailabilityResponse>(null, null, boxes);
        }
        catch (Exception e)
        {
            Log.Error(e, e.Message);
            return new ResponseResult(null, [e.Message]);
        }
    }

    /// <summary>
    /// Returns a box's certificate as an in-memory stream, downloaded using the box record and the
    /// current user's UserGroupBox credentials. A missing box and any download failure are logged
    /// and rethrown, and the caller owns the returned stream.
    /// </summary>
    public async Task<Stream?> DownloadBoxCertificateAsync(int boxId)
    {
        try
        {
            var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId);

            if (box != null)
            {
                var userGroupBox = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxId, _session.UserID);

                var boxConnection =
                    await this.ObdenixBoxConnection.DownloadCertificateAsync(new BoxConnectionInfo(box, userGroupBox));


                // The downloaded bytes are wrapped in the stream, not written to disk.
                return new MemoryStream(boxConnection.Data);
            }

            throw new InvalidOperationException(ResourcesHelper.GetValue("BoxControllerHandler_ErrorDownloadBoxCertificate"));
        }
        catch (Exception e)
        {
            Log.Error(e, e.Message);
            throw;
        }
    }
}
