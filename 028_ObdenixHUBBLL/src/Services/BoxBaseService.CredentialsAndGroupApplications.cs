/*
 * Handles Box requests for a partial service. It changes a Box's stored login and tests it against
 * the live Box, renames box groups and adds trusted Boxes in bulk. It also reads upload-defined
 * variables from a zip package, taken either from an uploaded file or from hub storage, and reads
 * or removes a group's application. The async methods that touch the database, storage or a Box
 * catch every exception, log it and return a ResponseResult with a message instead of throwing. A
 * credentials change is saved to the database first, then copied into the pooled runtime entry,
 * and only then tested with a time limit. Multi-Box variable reads narrow the Box list to group
 * members, collect definitions per Box, then read current values from connected Boxes in parallel
 * behind a semaphore.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Obdenix.HUB.BLL.DTO.Request.BoxTrustRequest;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BLL.DTO.Response.FileManagement;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.BoxConnection.Exceptions;
using Obdenix.HUB.BoxConnection.Models;
using Obdenix.HUB.BoxConnection.Shared.Enum;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Models;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;

namespace Obdenix.HUB.BLL.Services
{
    public abstract partial class BoxBaseService
    {
        /// <summary>
        /// Writes the new username and password onto both the Box row and the caller's group link
        /// row, saves them with one SaveChangesAsync, and then probes the Box. A rejected or
        /// unreachable probe still comes back as a successful ResponseResult, because the probe
        /// outcome is carried as data.
        /// </summary>
        public async Task<ResponseResult> UpdateBoxCredentialsAsync(int boxId, string username, string password)
        {
            try
            {
                // The group comes from the session user, so only the link row of the caller's own
                // user group gets the new credentials.
                UserGroup currentUserGroup = await ObdenixDatabase.UserGroupUserRepository.GetUserGroupByUserId(Session.UserID);
                UserGroupBox userGroupBox = await ObdenixDatabase.UserGroupBoxRepository.FirstOrDefaultAsync(g => g.UserGroupId == currentUserGroup.UserGroupId && g.BoxId == boxId);
                Box box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(b => b.BoxId == boxId);
                box.Username = username;
                box.Password = password;
                userGroupBox.Username = username;
                userGroupBox.Password = password;

                ObdenixDatabase.Boxes.Update(box);
                await ObdenixDatabase.SaveChangesAsync();

                // Das Passwort wurde in der DB geändert. Wenn die Box gerade verbunden ist,
                // wird beim nächsten Verbindungsaufbau zwangsläufig ein anderer Benutzername verwendet. Wir überprüfen daher die Anmeldedaten,
                // damit wir dem Benutzer direkt eine Rückmeldung geben können.
                if (ObdenixBoxesPool.Boxes.TryGetValue(boxId, out BoxRuntime conn))
                {
                    // The pooled runtime gets the same new values before its state is set to
                    // Disconnected. That way the runtime entry never holds the old credentials
                    // while it is marked for a fresh connection.
                    conn.Username = username;
                    conn.Password = password;
                    conn.State = EObdenixBoxState.Disconnected;
                }

                // The probe runs after the save and uses the already-modified entities, so it
                // tests exactly the values that were stored.
                BoxCredentialsUpdateResponse result = await ProbeBoxCredentialsAsync(box, userGroupBox);

                return new ResponseResult<BoxCredentialsUpdateResponse>(data: result);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult(ex.Message);
            }
        }

        /// <summary>
        /// Always returns exactly one of three outcomes: Verified when GetBoxInfoAsync completes,
        /// Rejected on BoxUnauthorizedException, or Unreachable with a Message for a timeout or any
        /// other failure. It never throws to its caller.
        /// </summary>
        private async Task<BoxCredentialsUpdateResponse> ProbeBoxCredentialsAsync(Box box, UserGroupBox userGroupBox)
        {
            try
            {
                Task<BoxConnection.Shared.Models.ConnectionResult<BoxConnection.Shared.Models.BoxDescription>> probe =
                    ObdenixBoxConnection.GetBoxInfoAsync(new BoxConnectionInfo(box, userGroupBox));

                // Races the probe against a delay, and neither task is cancelled. Example: with a
                // 10 second timeout, a Box that answers in 3 seconds takes the Verified path. A
                // Box that answers after 12 seconds gets Unreachable with the text "did not answer
                // within 10 seconds", even if its answer is later a success.
                Task completed = await Task.WhenAny(probe, Task.Delay(BoxCredentialsProbeTimeout));

                if (!ReferenceEquals(completed, probe))
                {
                    // The Box never answered within the probe timeout, so there is nothing concrete to tell the
                    // user - as far as we know, the credentials might even be fine. Report it separately, so the
                    // frontend can offer to keep them. Should the probe task fault at some later point (e.g. the
                    // Box finally answers with 401), we are no longer awaiting it - observe it here so the
                    // exception does not end up in an "unobserved task exception" event.
                    probe.ContinueWith(
                        t => Log.Verbose(t.Exception, "Box credentials probe timed out, then failed"),
                        TaskContinuationOptions.OnlyOnFaulted);

                    return new BoxCredentialsUpdateResponse
                    {
                        Unreachable = true,
                        Message = $"The Box did not answer within {BoxCredentialsProbeTimeout.TotalSeconds:0} seconds.",
                    };
                }

                // The probe has already finished here. Awaiting it rethrows any exception it ended
                // with, so the catch block below can classify it.
                await probe;

                return new BoxCredentialsUpdateResponse { Verified = true };
            }
            catch (Exception ex)
            {
                // If an AggregateException arrives, it is flattened and its first inner exception
                // is used. When there is no inner exception, the original exception is kept, so
                // the checks below never see null.
                Exception inner = ex is AggregateException aggregate ? aggregate.Flatten().InnerException ?? ex : ex;
                Log.Verbose(inner, inner.Message);

                // Only BoxUnauthorizedException counts as the Box refusing the credentials.
                return inner is BoxUnauthorizedException
                    ? new BoxCredentialsUpdateResponse { Rejected = true }

                    // Everything that is not a rejection of the credentials is reported as "unreachable". This
                    // also covers exceptions like BoxWebSocketException (if the Box accepted the credentials, but
                    // the event channel did not come up).
                    : new BoxCredentialsUpdateResponse { Unreachable = true, Message = inner.Message };
            }
        }

        /// <summary>
        /// Returns data false, not an error, when no group has the given id. The group is saved
        /// first and only then is the group's user group notified over SignalR, so notified clients
        /// see the name that is already stored.
        /// </summary>
        public async Task<ResponseResult> UpdateBoxGroupAsync(int boxGroupId, string groupName)
        {
            try
            {
                BoxGroup boxGroup = await ObdenixDatabase.BoxGroups.FirstOrDefaultAsync(b => b.BoxGroupId == boxGroupId);
                if (boxGroup is null)
                {
                    return new ResponseResult<bool>(data: false);
                }

                boxGroup.Name = groupName;
                ObdenixDatabase.BoxGroups.Update(boxGroup);
                await ObdenixDatabase.SaveChangesAsync();
                // If the notification throws, the rename is already saved, yet the caller gets the
                // generic error message.
                await _signalrBoxOverviewNotificationService.SendBoxGroupNameChangeNotificationAsync(boxGroup.UserGroupId, boxGroup.BoxGroupId, groupName);
                return new ResponseResult<bool>(data: true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Unable to update boxgroup name");
            }
        }

        /// <summary>
        /// Checks every requested user group id before any work starts. One unknown id rejects the
        /// whole batch with status 400 and authenticates nothing. After that, every request's
        /// AuthenticateBox runs at the same time, and the results are split by HasErrors into
        /// resolved request ids and failed request ids.
        /// </summary>
        public async Task<ResponseResult<object>> AddTrustedBoxesAsync(List<BoxTrustRequestItemRequest> boxTrustRequests)
        {
            try
            {
                List<(int, Task<ResponseResult>)> addTrustedBoxTasks = new List<(int, Task<ResponseResult>)>();

                // Loads the ids of all user groups once, so each request is checked against the
                // same list without another database call.
                List<int> userGroupIds = (await ObdenixDatabase.UserGroupRepository.GetUserGroupsAsync()).Select(g => g.UserGroupId).ToList();
                foreach (int userGroupId in boxTrustRequests.Select(a => a.UserGroupID))
                {
                    if (!userGroupIds.Contains(userGroupId))
                    {
                        return new ResponseResult<object>(errors: new List<string> {
                            "The one of the requested user group does not exists!"}, data: null, statusCode: 400);
                    }
                }

                foreach (BoxTrustRequestItemRequest boxTrustRequestItemRequest in boxTrustRequests)
                {
                    // Each task is paired with its request Id, so results can be matched back to
                    // requests after the tasks finish in any order.
                    addTrustedBoxTasks.Add(
                        (boxTrustRequestItemRequest.Id,
                            AuthenticateBox(
                                boxTrustRequestItemRequest.Id,
                                boxTrustRequestItemRequest.UserGroupID,
                                boxTrustRequestItemRequest.Permissions)));
                }

                // If any AuthenticateBox task throws instead of returning an error result, this
                // await throws. The whole call then ends in the catch block, and the results of
                // the other requests are dropped.
                await Task.WhenAll(addTrustedBoxTasks.Select(t => t.Item2));

                // All tasks have completed at this point, so reading Result does not block.
                List<int> resolvedRequestIds = addTrustedBoxTasks.Where(t => !t.Item2.Result.HasErrors).Select(t => t.Item1).ToList();
                // Only the first entry of Errors is reported for each failed request.
                var unresolvedBoxResultPalceholders = addTrustedBoxTasks.Where(t => t.Item2.Result.HasErrors)
                    .Select(t => new { requestId = t.Item1, error = t.Item2.Result.Errors[0] }).ToList();

                return new ResponseResult<object>(data: new
                {
                    resolvedRequestIds,
                    unresolvedBoxResultPalceholders
                });
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult<object>(errors: new List<string> { ex.Message }, data: null);
            }
        }

        /// <summary>
        /// Does nothing by default. A derived service can override it to clear its own list cache.
        /// </summary>
        public virtual Task ClearListCacheAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Each flag is true only if the list contains its exact, case-sensitive name. Unknown
        /// strings are ignored, duplicates change nothing, and an empty list gives all flags false.
        /// Example: ["ReadData", "readdata"] sets only ReadData.
        /// </summary>
        public static BoxPermission CreateBoxPermission(List<string> permissions)
        {
            BoxPermission boxPermission = new BoxPermission
            {
                ManageUsers = permissions.Contains("ManageUsers"),
                ManageLogs = permissions.Contains("ManageLogs"),
                ManageApplications = permissions.Contains("ManageApplications"),
                ReadData = permissions.Contains("ReadData"),
                WriteData = permissions.Contains("WriteData"),
                SetProperties = permissions.Contains("SetProperties"),
                SetResources = permissions.Contains("SetResources"),
                TakeScreenshot = permissions.Contains("TakeScreenshot"),
                SystemSettings = permissions.Contains("SystemSettings"),
                AllowCloudCommunication = permissions.Contains("AllowCloudCommunication"),
            };
            return boxPermission;
        }

        /// <summary>
        /// Copies the whole upload into memory and opens it as a zip archive for a single Box. The
        /// response flag is true only when the variable list is neither null nor empty.
        /// </summary>
        public async Task<ResponseResult> GetUploadDefinedVariablesFromFile(int boxId, IFormFile file)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    file.CopyTo(ms);

                    using (System.IO.Compression.ZipArchive archive = new System.IO.Compression.ZipArchive(ms))
                    {
                        List<UploadDefinedVariable> variables = await GetUploadDefinedVariablesAsync(boxId, archive);
                        BoxUploadDefinedVariablesResponse response = new BoxUploadDefinedVariablesResponse();
                        response.HasUploadDefinedVariables = variables is not null && variables.Count > 0;
                        response.BoxId = boxId;
                        response.UploadDefinedVariables = variables;
                        return new ResponseResult<BoxUploadDefinedVariablesResponse>(null, null, response);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Unable to load upload defined variables");
            }
        }

        /// <summary>
        /// Same flow as the upload variant, except the package bytes come from storage. They are
        /// found through the blob head's UniqueNameOnDisk, looked up by headId.
        /// </summary>
        public async Task<ResponseResult> GetUploadDefinedVariablesFromHubStorageAsync(int boxId, long headId)
        {
            try
            {
                FileManagementBlobHead blob = await ObdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(headId);

                byte[] bytes = await _storage.LoadFileAsync(blob.UniqueNameOnDisk);

                using (MemoryStream ms = new MemoryStream(bytes))
                using (System.IO.Compression.ZipArchive archive = new System.IO.Compression.ZipArchive(ms))
                {
                    List<UploadDefinedVariable> variables = await GetUploadDefinedVariablesAsync(boxId, archive);
                    BoxUploadDefinedVariablesResponse response = new BoxUploadDefinedVariablesResponse();
                    response.HasUploadDefinedVariables = variables is not null && variables.Count > 0;
                    response.BoxId = boxId;
                    response.UploadDefinedVariables = variables;
                    return new ResponseResult<BoxUploadDefinedVariablesResponse>(null, null, response);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Error getting upload defined variables");
            }
        }

        /// <summary>
        /// A boxGroupId of 0 means no group filtering, and the client list is used as given,
        /// duplicates included. Any other id must name a group owned by the caller's user group, or
        /// the request ends with "Box group not found". skipBoxValues true returns the definitions
        /// only and opens no Box connection.
        /// </summary>
        public async Task<ResponseResult> GetUploadDefinedVariablesFromHubStorageAsync(List<int> boxIds, long headId, int boxGroupId = 0, bool skipBoxValues = false)
        {
            try
            {
                // Resolve the group's members server-side instead of trusting a client-supplied list.
                if (boxGroupId != 0)
                {
                    int userGroupId = await ObdenixDatabase.Users.GetUserGroupIDAsync(Session.UserID);
                    if (await ObdenixDatabase.BoxGroups.FirstOrDefaultAsync(group => group.BoxGroupId == boxGroupId && group.UserGroupId == userGroupId) is null)
                    {
                        return new ResponseResult("Box group not found");
                    }

                    // Keeps only ids that belong to the group and removes duplicates, in client
                    // order. Example: boxIds [3, 5, 5, 9] with members {3, 5} become [3, 5].
                    HashSet<int> groupMemberIds = (await ObdenixDatabase.BoxGroups.GetBoxGroupBoxesAsync(boxGroupId)).Select(member => member.BoxId).ToHashSet();
                    boxIds = boxIds.Where(groupMemberIds.Contains).Distinct().ToList();
                }

                UploadDefinedVariablesListResponse response = new UploadDefinedVariablesListResponse { UploadDefinedVariables = new Dictionary<int, BoxUploadDefinedVariablesResponse>() };

                FileManagementBlobHead blob = await ObdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(headId);

                byte[] bytes = await _storage.LoadFileAsync(blob.UniqueNameOnDisk);

                using (MemoryStream ms = new MemoryStream(bytes))
                using (System.IO.Compression.ZipArchive archive = new System.IO.Compression.ZipArchive(ms))
                {
                    ObdenixJson obdenixJson = PackageHelper.GetObdenixJson(archive);
                    PbmxManifest manifest = PackageHelper.GetPackageManifest(archive);

                    // When the client opted out of reading the values (e.g. upload confirmation off), we only
                    // need the variable definitions - skip all Box connections.
                    Dictionary<int, List<UploadDefinedVariable>> variablesByBox = new Dictionary<int, List<UploadDefinedVariable>>();
                    Dictionary<int, BoxConnectionInfo> connectionInfos = new Dictionary<int, BoxConnectionInfo>();

                    // First pass: collects definitions for every Box and the connection info for
                    // the Boxes whose values can be read. This runs one Box at a time, before any
                    // parallel work.
                    foreach (int boxId in boxIds)
                    {
                        // The package is parsed again for each Box rather than sharing one result
                        // across Boxes.
                        List<UploadDefinedVariable> variables = PackageHelper.GetUploadDefinedVariables(obdenixJson);
                        variablesByBox[boxId] = variables;

                        // Only connected boxes can provide current values.
                        if (!skipBoxValues
                            && variables.Count > 0
                            && ObdenixBoxesPool.Boxes.TryGetValue(boxId, out BoxRuntime runtime)
                            && runtime.State == EObdenixBoxState.Working)
                        {
                            // Only Boxes that are in the pool and in the Working state, and that
                            // have at least one variable, get connection info. Every other Box
                            // keeps its definitions without current values.
                            connectionInfos[boxId] = await GetBoxConnectionInfoAsync(boxId, boxGroupId);
                        }
                    }

                    // Every Box is its own, independent target - reading them in parallel is what brings the
                    // dialog up at roughly the speed of the slowest Box instead of the sum of all of them. The
                    // gate keeps that from opening one WebSocket per variable on every Box at once.
                    using (SemaphoreSlim gate = new SemaphoreSlim(MaxParallelBoxReads))
                    {
                        // MaxParallelBoxReads caps how many Box reads run at once. Example: with a
                        // cap of 4 and 10 connected Boxes, four reads start, and each further read
                        // waits until one of them releases the gate.
                        await Task.WhenAll(connectionInfos.Select(async pair =>
                        {
                            await gate.WaitAsync();
                            try
                            {
                                await ReadVariableBoxValuesAsync(pair.Value, manifest.Id, variablesByBox[pair.Key]);
                            }
                            finally
                            {
                                // Releasing in finally frees the slot even when a read throws. The
                                // exception still reaches WhenAll and sends the whole request to
                                // the catch block.
                                gate.Release();
                            }
                        }));
                    }

                    // Builds the response in boxIds order. Every listed Box gets an entry,
                    // including Boxes whose values were not read.
                    foreach (int boxId in boxIds)
                    {
                        List<UploadDefinedVariable> variables = variablesByBox[boxId];
                        response.UploadDefinedVariables[boxId] = new BoxUploadDefinedVariablesResponse
                        {
                            HasUploadDefinedVariables = variables is not null && variables.Count > 0,
                            BoxId = boxId,
                            UploadDefinedVariables = variables
                        };
                    }

                    // The top-level flag depends only on the package, not on the Boxes. It can be
                    // true even when boxIds is empty.
                    response.HasUploadDefinedVariables = PackageHelper.GetUploadDefinedVariables(obdenixJson).Count > 0;

                    return new ResponseResult<UploadDefinedVariablesListResponse>(null, null, response);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Error getting upload defined variables");
            }
        }

        /// <summary>
        /// A group with no application returns success with null data. An application whose file
        /// head is gone returns an error instead.
        /// </summary>
        public async Task<ResponseResult> GetCurrentBoxGroupApplicationAsync(int boxGroupId)
        {
            try
            {
                BoxGroupApplication boxGroupApplication = await ObdenixDatabase.BoxGroupApplicationRepository.GetByBoxGroupId(boxGroupId);
                if (boxGroupApplication is null)
                {
                    return new ResponseResult<FileManagementFileResponse>(data: null);
                }

                FileManagementBlobHead fileHead = await ObdenixDatabase.FileManagementBlobHeadRepository.GetByIdAsync(boxGroupApplication.FileManagementBlobHeadId);
                if (fileHead is null)
                {
                    return new ResponseResult("File referenced in group application is missing");
                }

                // File timestamps are formatted with the given pattern, in which Z is a literal
                // character.
                FileManagementFileResponse response = new FileManagementFileResponse(fileHead, "yyyy-MM-ddTHH:mm:ssZ");
                return new ResponseResult<FileManagementFileResponse>(null, null, response);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Error getting current group application");
            }
        }

        /// <summary>
        /// Removes the group's application and all of its scheduled uploads with a single
        /// SaveChangesAsync, so the schedules are saved away together with the application.
        /// </summary>
        public async Task<ResponseResult> DeleteBoxGroupApplicationAsync(int boxGroupId)
        {
            try
            {
                BoxGroupApplication groupApplication = await ObdenixDatabase.BoxGroupApplicationRepository.GetByBoxGroupId(boxGroupId);
                List<BoxScheduledAppUpload> schedules = await ObdenixDatabase.BoxScheduledAppUploadRepository.GetBoxGroupUploadSchedules(boxGroupId);

                ObdenixDatabase.BoxGroupApplicationRepository.Remove(groupApplication);
                ObdenixDatabase.BoxScheduledAppUploadRepository.RemoveRange(schedules);
                await ObdenixDatabase.SaveChangesAsync();
                return new ResponseResult<bool>(data: true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult("Error removing group application.");
            }
        }
    }
}
