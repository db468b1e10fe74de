/*
 * Serves box requests for the current session. It lists a user group's boxes with their states and
 * credentials, reads and stores per-user overview settings, and moves a box between box groups.
 * Moving a box can create or delete groups, notify overview clients over SignalR, and install or
 * schedule the target group's application. It also sets a box's time server. Most methods resolve
 * the caller's user group from Session.UserID, work through ObdenixDatabase and return a
 * ResponseResult. Most catch exceptions, log them with Serilog and return an error message instead
 * of throwing.
 */
using Microsoft.Extensions.DependencyInjection;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.Box;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BLL.Helpers;
using Obdenix.HUB.BLL.SignalR.Services.BoxOverview;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.Common.Models;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Repositories;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;
using System.IO.Compression;
using System.Linq.Expressions;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using Obdenix.HUB.Data.Extensions;
using Obdenix.HUB.BoxConnection.Shared.Enum;
using Obdenix.HUB.BLL.DTO.Response.ExternalAPI;
using Serilog;
using Obdenix.HUB.BLL.DTO.Response.ExternalWebAPI;

namespace Obdenix.HUB.BLL.Services
{
    public abstract partial class BoxBaseService
    {
        private const string BoxNotFoundMessage = "The requested Obdenix Box was not found.";
        private readonly IBoxAuthService _boxAuthService;
        private readonly IServiceProvider _serviceProvider;
        private readonly ISignalrBoxOverviewNotificationService _signalrBoxOverviewNotificationService;
        private readonly IFileManagementStorageService _storage;
        private const int MaxParallelBoxReads = 8;

        protected Data.IObdenixHUBDatabase ObdenixDatabase { get; }
        protected BoxUpdateProcessor BoxUpdateProcessor { get; }

        /// <summary>
        /// Session has a public setter, so the user id that every per-user method below reads can
        /// be swapped after construction.
        /// </summary>
        public IAuthSessionService Session { get; set; }
        public ObdenixBoxConnection ObdenixBoxConnection { get; }

        /// <summary>
        /// Returns true only when an ISecurityService can be resolved, the caller is authorized and
        /// the caller holds the UserGroupAdministrator or UserAccountAdministrator right. The
        /// account right is checked only when the group right is missing.
        /// </summary>
        protected async Task<bool> CanCurrentUserSeeBoxIpAddressAsync()
        {
            // GetService returns null when nothing is registered, and that case counts as no
            // access rather than an error.
            var security = _serviceProvider.GetService<ISecurityService>();

            if (security == null || !security.IsAuthorized)
            {
                return false;
            }

            if (await security.HasUserAccessRight(AccessRightEnum.UserGroupAdministrator.ToString()))
            {
                return true;
            }

            return await security.HasUserAccessRight(AccessRightEnum.UserAccountAdministrator.ToString());
        }

        /// <summary>
        /// Uses the same gate as the IP address check and adds DataProtectionAdministrator as a
        /// third right. Holding any one of the three is enough.
        /// </summary>
        protected async Task<bool> CanCurrentUserSeeSensitiveBoxInfoAsync()
        {
            var security = _serviceProvider.GetService<ISecurityService>();

            if (security == null || !security.IsAuthorized)
            {
                return false;
            }

            if (await security.HasUserAccessRight(AccessRightEnum.UserGroupAdministrator.ToString()))
            {
                return true;
            }

            if (await security.HasUserAccessRight(AccessRightEnum.UserAccountAdministrator.ToString()))
            {
                return true;
            }

            return await security.HasUserAccessRight(AccessRightEnum.DataProtectionAdministrator.ToString());
        }

        /// <summary>
        /// Registers a box with the given credentials; the box service implements it.
        /// </summary>
        public abstract Task<ResponseResult<BoxAddResponse>> AddAsync(BoxSaveRequest boxSaveParams, bool checkBoxDefaultUser = false);

        public BoxBaseService(IObdenixHUBDatabase obdenixDatabase, IAuthSessionService session, ObdenixBoxConnection obdenixBoxConnection, BoxUpdateProcessor boxUpdateProcessor, IBoxAuthService boxAuthService, IServiceProvider serviceProvider, ISignalrBoxOverviewNotificationService signalrBoxOverviewNotificationService, IFileManagementStorageService storageService)
        {
            _boxAuthService = boxAuthService;
            _serviceProvider = serviceProvider;
            _signalrBoxOverviewNotificationService = signalrBoxOverviewNotificationService;
            _storage = storageService;
            BoxUpdateProcessor = boxUpdateProcessor;
            ObdenixDatabase = obdenixDatabase;
            Session = session;
            ObdenixBoxConnection = obdenixBoxConnection;
        }

        /// <summary>
        /// Builds one BoxResponse per box linked to the user group. When loadedBoxesIds is null,
        /// every state comes from the box's first stored BoxStates entry. When it is given, only
        /// the boxes not in that list are checked live. Example: a group with boxes 1, 2 and 3 and
        /// loadedBoxesIds [1, 3] queries box 2 live, while boxes 1 and 3 keep their stored state.
        /// </summary>
        public async Task<ResponseResult<List<BoxResponse>>> GetBoxesByUserGroupKeyAsync(string userGroupKey, List<int>? loadedBoxesIds)
        {
            try
            {
                // The state factory is needed only on the live path, when loadedBoxesIds is
                // non-null.
                var boxHelper = _serviceProvider.GetService<IBoxStateFactory>();
                var userGroup = await ObdenixDatabase.UserGroupRepository.GetUserGroupAsync(userGroupKey);
                var allUserGroupBoxes = userGroup.UserGroupBoxes.ToList();

                Dictionary<int, EObdenixBoxState>? boxStates = null;
                if (loadedBoxesIds != null)
                {
                    var missingBoxes = allUserGroupBoxes
                        .Where(ugb => !loadedBoxesIds.Contains(ugb.BoxId))
                        .ToList();

                    // Each live result is reduced to Available or Unavailable from IsOnline. The
                    // dictionary is looked up below by Box.BoxId.
                    boxStates = (await boxHelper.GetStatesAsync(missingBoxes.Select(b => (b.Box, b)).ToList()))
                        .ToDictionary(p => p.Key, p => p.Value.IsOnline ? EObdenixBoxState.Available : EObdenixBoxState.Unavailable);
                }

                var boxResponses = new List<BoxResponse>();
                foreach (var userGroupBox in allUserGroupBoxes)
                {
                    // The password is left out for hub-auth-trusted boxes and for null passwords.
                    // Otherwise its ASCII bytes are Base64 encoded, for example "abc" becomes
                    // "YWJj". A live state, when present, wins over the stored state and is sent
                    // as the enum name.
                    var boxResponse = new BoxResponse
                    {
                        IPAddress = userGroupBox.Box.IPAddress,
                        Name = userGroupBox.Box.Name,
                        Password = userGroupBox.Box.IsHubAuthTrusted || userGroupBox.Password == null ? null : Convert.ToBase64String(Encoding.ASCII.GetBytes(userGroupBox.Password)),
                        RuntimeVersion = userGroupBox.Box.RuntimeVersion,
                        BoxID = userGroupBox.Box.DeviceID,
                        Group = userGroupBox.UserGroup.Name,
                        BoxGroup = userGroupBox.BoxGroup.Name,
                        BoxDbId = userGroupBox.BoxId,
                        Username = userGroupBox.Username,
                        State = (boxStates != null && boxStates.TryGetValue(userGroupBox.Box.BoxId, out var value)) ? value.ToString() : userGroupBox.Box.BoxStates.FirstOrDefault()?.State
                    };
                    boxResponses.Add(boxResponse);
                }
                // Succeeds with whatever list was built, including an empty one when the group has
                // no boxes.
                return new ResponseResult<List<BoxResponse>>(null, null, boxResponses, null);
            }
            catch (Exception ex)
            {
                // Any failure, such as a lookup error for the group key, is logged and turned into
                // a localized message.
                Log.Error(ex, ex.Message);
                return new ResponseResult<List<BoxResponse>>(ResourcesHelper.GetValue("BoxBaseControllerHandler_GettingUserGroupsBoxesIsFailed"));
            }
        }

        /// <summary>
        /// Sync variant of the box list. Hub-auth-trusted boxes are skipped entirely when
        /// authTokenEnabled is false. When they are included, they carry a box token instead of a
        /// username and password.
        /// </summary>
        public async Task<ResponseResult<List<BoxSyncResponse>>> GetBoxesForSyncByUserGroupKeyAsync(string userGroupKey, bool authTokenEnabled)
        {
            try
            {
                var userGroup = await ObdenixDatabase.UserGroupRepository.GetUserGroupAsync(userGroupKey);
                var boxesByUserGroup = userGroup.UserGroupBoxes.ToList();

                List<BoxSyncResponse> boxResponses = new List<BoxSyncResponse>();
                foreach (var userGroupBox in boxesByUserGroup)
                {
                    // With authTokenEnabled false, a group made only of trusted boxes yields an
                    // empty but successful list.
                    if (userGroupBox.Box.IsHubAuthTrusted && !authTokenEnabled)
                    { continue; }

                    BoxSyncResponse boxSyncResponse = new BoxSyncResponse
                    {
                        IPAddress = userGroupBox.Box.IPAddress,
                        Name = userGroupBox.Box.Name,
                        RuntimeVersion = userGroupBox.Box.RuntimeVersion,
                        BoxID = userGroupBox.Box.DeviceID,
                        Group = userGroupBox.UserGroup.Name,
                        BoxGroup = userGroupBox.BoxGroup?.Name,
                        BoxDbId = userGroupBox.BoxId,
                        State = userGroupBox.Box.BoxStates.FirstOrDefault()?.State,
                        IsHubAuthTrusted = userGroupBox.Box.IsHubAuthTrusted
                    };
                    if (userGroupBox.Box.IsHubAuthTrusted)
                    {
                        // The token is derived from the box's private key, the user group id and
                        // the box id, so each box and group pair gets its own token.
                        boxSyncResponse.BoxToken = await _boxAuthService.GetBoxToken(userGroupBox.Box.JwtPrivateKey, userGroupBox.UserGroupId, userGroupBox.Box.BoxId);
                    }
                    else
                    {
                        boxSyncResponse.Username = userGroupBox.Username;
                        // Same encoding as the overview list: Base64 of the ASCII bytes, or null
                        // when no password is stored.
                        boxSyncResponse.Password = userGroupBox.Password == null ? null : Convert.ToBase64String(Encoding.ASCII.GetBytes(userGroupBox.Password));
                    }
                    boxResponses.Add(boxSyncResponse);
                }
                return new ResponseResult<List<BoxSyncResponse>>(null, null, boxResponses, null);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult<List<BoxSyncResponse>>(ResourcesHelper.GetValue("BoxBaseControllerHandler_GettingUserGroupsBoxesIsFailed"));
            }
        }

        public async Task<ResponseResult> GetListTypeAsync()
        {
            // The preference key must match the one SetBoxListTypeAsync writes. No try/catch here,
            // so a read failure propagates to the caller.
            var boxListType = await ObdenixDatabase.UserPreferenceRepository.GetUserPreferenceAsync<int>(Session.UserID, "ObdenixBoxesOverviewListType");
            return new ResponseResult<int>(null, null, boxListType, null);
        }

        public async Task<ResponseResult> GetGroupsAsync()
        {
            // Only the id and name of each group visible to the user are returned.
            var allBoxGroups = await ObdenixDatabase.BoxGroups.GetAllByUserAsync(Session.UserID);

            var boxGroupResponse = allBoxGroups.Select(p =>
                   new DTO.Response.BoxGroupResponse
                   {
                       BoxGroupID = p.BoxGroupId,
                       Name = p.Name
                   }).ToList();

            return new ResponseResult<List<BoxGroupResponse>>(null, null, boxGroupResponse, null);
        }

        public async Task<ResponseResult> SetBoxGroupState(BoxGroupExpandedStateRequest groupStateRequest)
        {
            // Persists the expanded or collapsed flag per user and box group and returns the
            // stored preference entity.
            var preference = await ObdenixDatabase.BoxGroups.SetBoxGroupPreferencesAsync(groupStateRequest.boxGroupId, Session.UserID, groupStateRequest.isExpanded);

            return new ResponseResult<UserBoxGroupPreference>(null, null, preference, null);
        }
        public async Task<ResponseResult> SetBoxListTypeAsync(BoxSetListTypeRequest boxSetListTypeParams)
        {
            try
            {
                // Writes under the same key GetListTypeAsync reads. A failure returns the raw
                // exception message.
                await ObdenixDatabase.UserPreferenceRepository.SaveUserPreferenceAsync(Session.UserID, "ObdenixBoxesOverviewListType", boxSetListTypeParams.ListType);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult(null, new List<string>() { ex.Message }, null);
            }

            return new ResponseResult(null, null, null);
        }

        /// <summary>
        /// Flow: find the link between the box and the caller's user group, then pick the target
        /// group (an existing one by name, a new one, or a chosen id). Next, save, drop the old
        /// group if it is now unused and not the default, and notify clients. Finally, handle the
        /// target group's application by installing it now, scheduling it, or returning variables
        /// that still need values. With no application, any pending scheduled upload is cleared.
        /// </summary>
        public async Task<ResponseResult> SetBoxGroupAsync(BoxSetGroupRequest boxSetGroupParams)
        {
            try
            {
                var userGroupId = await ObdenixDatabase.Users.GetUserGroupIDAsync(Session.UserID);
                // The BoxGroup navigation is loaded with the link. A box not linked to the
                // caller's user group skips the whole move block.
                var userGroupBox = await ObdenixDatabase.UserGroupBoxRepository.FirstOrDefaultAsync(p => p.BoxId == boxSetGroupParams.BoxID && p.UserGroupId == userGroupId, a => a.BoxGroup);
                if (userGroupBox != null)
                {
                    int oldBoxGroupID = userGroupBox.BoxGroupId;

                    if (boxSetGroupParams.IsNewGroup)
                    {
                        // The name match ignores case and searches box links within the user
                        // group. A group is found this way only if some box still uses it;
                        // otherwise a new group with that name is created.
                        var existingBoxGroup = await ObdenixDatabase.UserGroupBoxRepository.FirstOrDefaultAsync(p => p.BoxGroup.Name.ToLower() == boxSetGroupParams.NewGroupName.ToLower() && p.UserGroupId == userGroupId,a => a.BoxGroup);

                        if (existingBoxGroup == null)
                        {
                            //we have to create a new box group
                            var boxGroup = new BoxGroup() { Name = boxSetGroupParams.NewGroupName, UserGroupId = userGroupId };
                            ObdenixDatabase.BoxGroups.Add(boxGroup);
                            // Saving before reading BoxGroupId lets the new group's key be
                            // assigned before the link points at it.
                            await ObdenixDatabase.SaveChangesAsync();
                            userGroupBox.BoxGroupId = boxGroup.BoxGroupId;
                        }
                        else
                        {
                            //we can use the existing one
                            userGroupBox.BoxGroupId = existingBoxGroup.BoxGroupId;
                        }
                    }
                    else
                    {
                        //we can use the existing one, as long as it belongs to the user's group
                        int requestedBoxGroupId = boxSetGroupParams.BoxGroupID.Value;
                        // The user group filter means a group id from another user group is
                        // rejected with a not-found message instead of being assigned.
                        var selectedBoxGroup = await ObdenixDatabase.BoxGroups.FirstOrDefaultAsync(p => p.BoxGroupId == requestedBoxGroupId && p.UserGroupId == userGroupId);
                        if (selectedBoxGroup == null)
                        {
                            return new ResponseResult(null, new List<string>(1) { "The requested box group was not found." }, null);
                        }
                        userGroupBox.BoxGroupId = selectedBoxGroup.BoxGroupId;
                    }

                    // Saving before the usage check means the moved box no longer counts as a user
                    // of its old group.
                    await ObdenixDatabase.SaveChangesAsync();

                    // Example: box 5 moves from group 10 to group 12. If no other link in this
                    // user group still points at 10, group 10 is removed unless it is marked
                    // IsDefault.
                    var boxGroupUsage = await ObdenixDatabase.UserGroupBoxRepository.FirstOrDefaultAsync(p => p.BoxGroupId == oldBoxGroupID && p.UserGroupId == userGroupId);
                    if (boxGroupUsage == null)
                    {
                        //we delete the old one, but only if it is not needed by another box and if it is not the default group
                        var oldBoxGroup = await ObdenixDatabase.BoxGroups.FirstOrDefaultAsync(p => p.BoxGroupId == oldBoxGroupID);

                        if (!oldBoxGroup.IsDefault)
                        {
                            ObdenixDatabase.BoxGroups.Remove(oldBoxGroup);
                            await ObdenixDatabase.SaveChangesAsync();
                        }
                    }
                    var newBoxGroup =
                        await ObdenixDatabase.BoxGroups.FirstOrDefaultAsync(p =>
                            p.BoxGroupId == userGroupBox.BoxGroupId);
                    // Overview clients of the user group receive the box id, the new group id and
                    // the group's stored name.
                    await _signalrBoxOverviewNotificationService.SendBoxGroupChangeNotificationAsync(userGroupId,
                        boxSetGroupParams.BoxID, userGroupBox.BoxGroupId, newBoxGroup.Name);
                }

                // For a new group the response echoes the requested name; otherwise it uses the
                // stored name.
                var boxGroup1 = await ObdenixDatabase.BoxGroups.FirstOrDefaultAsync(p => p.BoxGroupId == userGroupBox.BoxGroupId);
                var response = new BLL.DTO.Response.BoxSetGroupResponse
                {
                    boxGroupID = userGroupBox.BoxGroupId,
                    boxGroupName = boxSetGroupParams.IsNewGroup ? boxSetGroupParams.NewGroupName : boxGroup1.Name
                };

                // Check if there is a application in the Group this Box is moved to.
                // If there is any application, we need to check whether there is special variables that we need to ask for value.
                List<UploadDefinedVariable>? uploadDefinedVariables = new List<UploadDefinedVariable>();
                BoxUploadDefinedVariablesResponse? boxUploadDefinedVariablesResponse = null;
                // The application, if any, belongs to the target group. It decides what happens to
                // the moved box next.
                var boxGroupApplication = await ObdenixDatabase.BoxGroupApplicationRepository.GetByBoxGroupId(userGroupBox.BoxGroupId);

                if (boxGroupApplication != null)
                {
                    var blobHead = await ObdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(boxGroupApplication.FileManagementBlobHeadId);
                    // The application archive is read fully from storage by its on-disk name and
                    // then opened as a zip in memory.
                    byte[] content = await _storage.LoadFileAsync(blobHead.UniqueNameOnDisk);
                    using (MemoryStream ms = new MemoryStream(content))
                    {
                        ZipArchive archive = new ZipArchive(ms);
                        // The variables are read from the archive for this box. A null or empty
                        // result means nothing needs to be asked before installing.
                        uploadDefinedVariables = await GetUploadDefinedVariablesAsync(boxSetGroupParams.BoxID, archive);
                    }

                    if (uploadDefinedVariables == null || uploadDefinedVariables.Count == 0)
                    {
                        // The pool is indexed by box id. An online box gets the upload
                        // immediately, and any other state leads to a scheduled upload.
                        var boxInfo = ObdenixBoxesPool.Boxes[boxSetGroupParams.BoxID];
                        if (boxInfo.State == EObdenixBoxState.Available)
                        {
                            //Our box is online, we need to install the application immediately
                            await UploadApplicationFromHubStorageAsync(boxSetGroupParams.BoxID, blobHead.FileManagementBlobHeadId, null);
                        }
                        else
                        {
                            // Schedules the upload for this single box in its new group, to run
                            // once the box can take it.
                            await AddUploadSchedules(new List<int> { boxSetGroupParams.BoxID }, userGroupBox.BoxGroupId, blobHead.FileManagementBlobHeadId, null);
                        }
                    }
                    else
                    {
                        // Nothing is installed yet. The caller gets the variables to fill in, plus
                        // the file path, name and id needed to start the upload later.
                        boxUploadDefinedVariablesResponse = new BoxUploadDefinedVariablesResponse { HasUploadDefinedVariables = true, BoxId = boxSetGroupParams.BoxID, UploadDefinedVariables = uploadDefinedVariables };
                        response.uploadDefinedVariables = boxUploadDefinedVariablesResponse;
                        response.path = blobHead.Path;
                        response.filename = blobHead.Filename;
                        response.fileId = blobHead.FileManagementBlobHeadId;
                    }
                }
                else
                {
                    // With no application on the target group, any upload scheduled for this box
                    // is removed and saved.
                    await ObdenixDatabase.BoxScheduledAppUploadRepository.RemoveIfExists(boxSetGroupParams.BoxID);
                    await ObdenixDatabase.SaveChangesAsync();
                }
                
                return new ResponseResult<BLL.DTO.Response.BoxSetGroupResponse>(null, null, response, null);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                // Errors return the raw exception message, including the error from a missing
                // BoxGroupID value.
                return new ResponseResult(null, new List<string>(1) { ex.Message }, null);
            }
        }

        /// <summary>
        /// Sends the new time server and time zone to the box through the box connection, built
        /// from the box record and its link to the caller's user group. If the box is not linked to
        /// that group, nothing is sent and success is still returned.
        /// </summary>
        public async Task<ResponseResult> SetBoxTimeServerAsync(BoxSetTimeServerRequest boxSetGroupParams)
        {
            try
            {
                var userGroupId = await ObdenixDatabase.Users.GetUserGroupIDAsync(Session.UserID);
                var userGroupBox = await ObdenixDatabase.UserGroupBoxRepository.FirstOrDefaultAsync(p => p.BoxId == boxSetGroupParams.BoxID && p.UserGroupId == userGroupId);
                if (userGroupBox != null)
                {
                    // The box is loaded by id here; a missing box record shows up as an exception
                    // and an error message.
                    var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxSetGroupParams.BoxID);

                    await ObdenixBoxConnection.SetTimeserverAsync(new BoxConnection.Models.BoxConnectionInfo(box, userGroupBox), boxSetGroupParams.BoxNewTimeServer, boxSetGroupParams.BoxNewTimezone);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                // Connection or database failures are logged and returned as the exception
                // message.
                return new ResponseResult(null, new List<string>() { ex.Message }, null);
            }

            return new ResponseResult(null, null, null);
        }
    }
}
