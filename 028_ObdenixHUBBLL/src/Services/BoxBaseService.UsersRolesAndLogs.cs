/*
 * Exposes box administration operations: network (IPv4/DNS) settings, fetching or uploading the
 * box update file, managing box users and roles, and reading or clearing box logs. Most methods
 * look the box up in ObdenixDatabase.Boxes, load the current session user's group entry for that
 * box, wrap both in a BoxConnectionInfo and call ObdenixBoxConnection with it. The update-file
 * methods instead go through the shared BoxUpdateProcessor, whose IsDownloadingUpdateFile flag
 * blocks a second transfer. Every method catches any exception, logs it through Serilog and
 * returns a ResponseResult whose only error is the exception message.
 */
using Microsoft.AspNetCore.Http;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Helpers;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.BLL.DTO.Request.Box;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.BoxConnection.Models;
using Obdenix.HUB.BoxConnection.Shared.Models;
using Obdenix.HUB.BoxConnection.Shared.Models.BoxLogging;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.Helpers;

namespace Obdenix.HUB.BLL.Services
{
    public abstract partial class BoxBaseService
    {
        /// <summary>
        /// Validates the requested addresses, saves them to the box as one IPv4Connection, then
        /// re-reads all of the box's connections and returns them. Any validation failure returns a
        /// single localized error before the box is contacted.
        /// </summary>
        public async Task<ResponseResult> SaveBoxIpAddressAsync(BoxSaveIPAddressRequest boxSetPasswordParams)
        {
            try
            {
                // The connection starts with only its ID, and address fields are filled only for
                // the parts set to manual. With AutoIPAddress true, the IP, mask and gateway stay
                // unset on the object sent to the box.
                var connection = new IPv4Connection
                {
                    ID = boxSetPasswordParams.ID
                };


                // No matching box skips everything down to the localized "box not found" error at
                // the end of the try block.
                var databaseBox = await this.ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxSetPasswordParams.BoxID);

                if (databaseBox != null)
                {
                    // Manual IP settings are checked in a fixed order: IP, then subnet mask, then
                    // gateway. For each, the empty check comes before the parse check, and the
                    // first failure is the only one reported.
                    if (!boxSetPasswordParams.AutoIPAddress)
                    {
                        if (string.IsNullOrEmpty(boxSetPasswordParams.IPAddress))
                        {
                            return new ResponseResult(errors: new List<string> { ResourcesHelper.GetValue("BoxBaseControllerHandler_TheIPAddressMustBeDefined") });
                        }

                        // Each string only has to be accepted by IPAddress.TryParse, and the
                        // parsed value is never used; the out variable is scratch space that the
                        // next two checks overwrite.
                        if (!IPAddress.TryParse(boxSetPasswordParams.IPAddress, out IPAddress IPaddress))
                        {
                            return new ResponseResult(errors: new List<string> { ResourcesHelper.GetValue("BoxBaseControllerHandler_TheIPAddressIsNotValid") });
                        }

                        if (string.IsNullOrEmpty(boxSetPasswordParams.SubnetMask))
                        {
                            return new ResponseResult(errors: new List<string> { ResourcesHelper.GetValue("BoxBaseControllerHandler_TheSubnetMaskMustBeDefined") });
                        }

                        if (!IPAddress.TryParse(boxSetPasswordParams.SubnetMask, out IPaddress))
                        {
                            return new ResponseResult(errors: new List<string> { ResourcesHelper.GetValue("BoxBaseControllerHandler_TheSubnetMaskIsNotValid") });
                        }

                        if (string.IsNullOrEmpty(boxSetPasswordParams.DefaultGateway))
                        {
                            return new ResponseResult(errors: new List<string> { ResourcesHelper.GetValue("BoxBaseControllerHandler_TheDefaultGatewayMustBeDefined") });
                        }

                        if (!IPAddress.TryParse(boxSetPasswordParams.DefaultGateway, out IPaddress))
                        {
                            return new ResponseResult(errors: new List<string> { ResourcesHelper.GetValue("BoxBaseControllerHandler_TheDefaultGatewayIsNotValid") });
                        }

                        connection.IPAddress = boxSetPasswordParams.IPAddress;
                        connection.SubnetMask = boxSetPasswordParams.SubnetMask;
                        connection.GatewayAddress = boxSetPasswordParams.DefaultGateway;
                    }

                    // With manual DNS, the preferred server is required and must parse. The
                    // alternate server is optional: an empty value leaves AlternateDnsAddress
                    // unset and is not an error.
                    if (!boxSetPasswordParams.AutoDns)
                    {
                        if (string.IsNullOrEmpty(boxSetPasswordParams.PreferredDns))
                        {
                            return new ResponseResult(errors: new List<string> { ResourcesHelper.GetValue("BoxBaseControllerHandler_ThePreferedDnsMustBeDefined") });
                        }

                        // A new out variable is declared because the one from the IP block is
                        // scoped to that if-block.
                        if (!IPAddress.TryParse(boxSetPasswordParams.PreferredDns, out IPAddress IPaddress))
                        {
                            return new ResponseResult(errors: new List<string> { ResourcesHelper.GetValue("BoxBaseControllerHandler_ThePreferedDnsIsNotValid") });
                        }

                        connection.PreferredDnsAddress = boxSetPasswordParams.PreferredDns;

                        if (!string.IsNullOrEmpty(boxSetPasswordParams.AlternateDns))
                        {
                            if (!System.Net.IPAddress.TryParse(boxSetPasswordParams.AlternateDns, out IPaddress))
                            {
                                return new ResponseResult(errors: new List<string> { ResourcesHelper.GetValue("BoxBaseControllerHandler_TheAlternateDnsIsNotValid") });
                            }

                            connection.AlternateDnsAddress = boxSetPasswordParams.AlternateDns;
                        }
                    }

                    // The group entry is looked up for this box and the logged-in session user,
                    // and BoxConnectionInfo combines it with the database box.
                    var useGroupBox = await this.ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxSetPasswordParams.BoxID, this.Session.UserID);
                    var connectionResult = await this.ObdenixBoxConnection.SaveConnectionAsync(new BoxConnectionInfo(databaseBox, useGroupBox), connection);

                    // The response is built from a fresh read of the box's connections, not from
                    // the request. It therefore shows whatever the box reports after the save.
                    var connectionIPv4Result = await this.ObdenixBoxConnection.GetConnectionsAsync(new BoxConnectionInfo(databaseBox, useGroupBox));

                    var result = new BoxConnnectionResponse();
                    result.Connections = new List<BoxConnnectionItemResponse>();

                    // If the read returns null Data, the foreach throws, and the catch below turns
                    // that into an error result.
                    foreach (var connectionIpv4 in connectionIPv4Result.Data)
                    {
                        var connectionItemResponse = new BoxConnnectionItemResponse
                        {
                            AlternateDnsAddress = connectionIpv4.AlternateDnsAddress,
                            Description = connectionIpv4.Description,
                            GatewayAddress = connectionIpv4.GatewayAddress,
                            ID = connectionIpv4.ID,
                            IPAddress = connectionIpv4.IPAddress,
                            Name = connectionIpv4.Name,
                            PhysicalAddress = connectionIpv4.PhysicalAddress,
                            PreferredDnsAddress = connectionIpv4.PreferredDnsAddress,
                            SubnetMask = connectionIpv4.SubnetMask,
                            Type = connectionIpv4.Type,
                            UpdateStatus = connectionIpv4.UpdateStatus
                        };
                        result.Connections.Add(connectionItemResponse);
                    }

                    // On success the connection list is the data of a generic ResponseResult whose
                    // first two arguments are null.
                    return new ResponseResult<BoxConnnectionResponse>(null, null, result);
                }

                return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("_General_BoxDidNotFound") });
            }
            catch (Exception ex)
            {
                // The exception message is both logged and returned as the caller's only error
                // text.
                Log.Error(ex, ex.Message);
                return new ResponseResult(errors: new List<string>() { ex.Message });
            }
        }

        /// <summary>
        /// Starts the update-file download for the given branch, which may be null, and returns the
        /// processor's available-version display string once it finishes.
        /// </summary>
        public async Task<ResponseResult> DownloadUpdateFileAsync(string branch = null)
        {
            try
            {
                // The in-progress guard throws inside the try, so the caller receives the
                // localized "already in process" text as an ordinary error result.
                if (this.BoxUpdateProcessor.IsDownloadingUpdateFile)
                {
                    throw new Exception(ResourcesHelper.GetValue("_General_DownloadingOfUpdateFileIsAlreadyInProcess"));
                }

                await this.BoxUpdateProcessor.DownloadUpdateFileAsync(branch);

                return new ResponseResult<string>(null, null, this.BoxUpdateProcessor.AvailableBoxVersionDisplayString);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult(errors: new List<string>() { ex.Message });
            }
        }

        /// <summary>
        /// Accepts an update file streamed from the client. It shares the download's in-progress
        /// flag, so an upload is refused while a download is running.
        /// </summary>
        public async Task<ResponseResult> UploadUpdateFileFromClient(Stream updateFile)
        {
            try
            {
                if (this.BoxUpdateProcessor.IsDownloadingUpdateFile)
                {
                    throw new Exception(ResourcesHelper.GetValue("_General_DownloadingOfUpdateFileIsAlreadyInProcess"));
                }

                await this.BoxUpdateProcessor.UploadUpdateFileFromClient(updateFile);

                // The version string is read after the upload completes, so it reflects the file
                // that was just stored.
                return new ResponseResult<string>(null, null, this.BoxUpdateProcessor.AvailableBoxVersionDisplayString);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult(errors: new List<string>() { ex.Message });
            }
        }

        /// <summary>
        /// Asks the update processor for the upstream version of a branch without downloading
        /// anything.
        /// </summary>
        public async Task<ResponseResult> GetAvailableVersionForBranchAsync(string branch)
        {
            try
            {
                var result = await BoxUpdateProcessor.GetUpstreamVersionForBranchAsync(branch);
                // A null version gives a successful result with null data, not an error.
                return new ResponseResult<string>(null, null, result?.ToString());
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult(errors: new List<string>() { ex.Message });
            }
        }

        /// <summary>
        /// Returns all users and roles of a box. The result is marked NotAuthorized instead when
        /// the caller may not manage users.
        /// </summary>
        public async Task<ResponseResult> GetBoxUsersAndRolesAsync(int boxId)
        {
            try
            {
                var box = await this.ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId);

                if (box != null)
                {
                    var group = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxId, this.Session.UserID);
                    var boxInfo = new BoxConnectionInfo(box, group);

                    // This is the role of the logged-in user on the box, and it is what decides
                    // whether the user lists may be shown.
                    var loggedInUserBoxRole = await ObdenixBoxConnection.GetBoxUserRoleAsync(boxInfo);
                    var role = new BoxRoleResponse(loggedInUserBoxRole.Data);
                    var boxInformation = await ObdenixBoxConnection.GetBoxInfoAsync(boxInfo);

                    // Access is refused only when both conditions hold. A Windows admin user on
                    // the box may see users even if their box role lacks CanManageUsers.
                    if (!boxInformation.Data.IsWindowsAdminUser && role.CanManageUsers == false)
                    {
                        var noAuthorizationResult = new BoxManageUsersResponse();
                        noAuthorizationResult.NotAuthorized = true;

                        // Refusal is a successful result carrying NotAuthorized = true, not an
                        // error result, so callers must check the flag.
                        return new ResponseResult<BoxManageUsersResponse>(null, null, noAuthorizationResult);
                    }

                    // Users and roles are fetched in two separate calls; a null Data in either
                    // throws inside the try and becomes an error result.
                    var users = await this.ObdenixBoxConnection.GetBoxUsersAsync(new BoxConnectionInfo(box, group));
                    var roles = await this.ObdenixBoxConnection.GetBoxRolesAsync(new BoxConnectionInfo(box, group));

                    // set the role name for the user to have info in FE
                    foreach (var user in users.Data)
                    {
                        // The first role whose ID equals the user's RoleID supplies the name. A
                        // user whose RoleID matches no role gets a null RoleName.
                        user.RoleName = roles.Data
                            .Where(r => r.ID == user.RoleID)
                            .Select(r => r.Name)
                            .FirstOrDefault();
                    }

                    // The response carries both full lists, so the front end can offer every role
                    // for reassignment.
                    var usersAndRolesResult = new BoxManageUsersResponse(users.Data, roles.Data);

                    return new ResponseResult<BoxManageUsersResponse>(null, null, usersAndRolesResult);
                }

                return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("_General_BoxDidNotFound") });
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult(errors: new List<string>() { ex.Message });
            }
        }

        /// <summary>
        /// Applies one set of roles and users to every box listed in the request, one box at a
        /// time. Each box is sent its full role list first and then its full user list. IDs that
        /// start with "-" mark new entries and are replaced with GUIDs before sending.
        /// </summary>
        public async Task<ResponseResult> SaveBoxUsersAndRolesAsync(BoxRolesAndUsersSaveRequest boxRolesAndUsersSaveParams)
        {
            try
            {
                // Boxes are processed in order and nothing is rolled back. If a later box is
                // missing or a password fails validation, boxes earlier in the list have already
                // been updated when the error is returned.
                foreach (int boxId in boxRolesAndUsersSaveParams.Boxes)
                {
                    var box = await this.ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId);

                    if (box != null)
                    {
                        var boxRoles = new List<BoxRole>();
                        foreach (var role in boxRolesAndUsersSaveParams.Roles)
                        {
                            var boxRole = new BoxRole
                            {
                                CanManageLogs = role.CanManageLogs,
                                CanManageUsers = role.CanManageUsers,
                                CanManageVisualizations = role.CanManageVisualizations,
                                CanPairWithPBIO = role.CanPairWithPBIO,
                                CanReadData = role.CanReadData,
                                CanWriteData = role.CanWriteData,
                                CanSetProperties = role.CanSetProperties,
                                CanSetResolution = role.CanSetResolution,
                                CanSetResources = role.CanSetResources,
                                CanTakeScreenshot = role.CanTakeScreenshot,
                                CanSetSystemSettings = role.CanSetSystemSettings,
                                CanUseCloudCommunication = role.CanUseCloudCommunication,
                                ID = role.ID,
                                Name = role.Name
                            };

                            // Example: a new role "-1" is given GUID g; every request user with
                            // RoleID "-1" is switched to g; and the role DTO itself now holds g.
                            // Because the DTO is changed in place, later boxes in the loop no
                            // longer see a leading "-" and reuse the same g.
                            if (role.ID.StartsWith("-"))
                            {
                                // if the provided role id is a temp value with a leading minus, generate a new guid as id
                                var tempRoleId = role.ID;
                                // The GUID is assigned to the outgoing BoxRole first, then copied
                                // back into the request so that the user loop below and later
                                // boxes use it.
                                boxRole.ID = Guid.NewGuid().ToString();

                                // also change the provided role ID by generating a guid and storing it in the dto
                                role.ID = boxRole.ID;

                                // also change every input user that refers to the temp role
                                foreach (var user in boxRolesAndUsersSaveParams.Users)
                                {
                                    if (user.RoleID == tempRoleId)
                                    {
                                        user.RoleID = boxRole.ID;
                                    }
                                }
                            }

                            boxRoles.Add(boxRole);
                        }

                        // Users are built after all roles, so any RoleID that pointed at a
                        // temporary role already holds the role's new GUID.
                        var boxUsers = new List<BoxUser>();
                        foreach (var user in boxRolesAndUsersSaveParams.Users)
                        {
                            // Existing users are sent with the PasswordHash from the request
                            // unchanged; only new users get a hash computed here.
                            var boxUser = new BoxUser
                            {
                                ID = user.ID,
                                RoleID = user.RoleID,
                                Username = user.Username,
                                PasswordHash = user.PasswordHash
                            };

                            // A leading "-" marks a new user, and a new user must come with a
                            // plain password.
                            if (user.ID.StartsWith("-"))
                            {
                                // if the provided user id is a temp value with a leading minus, generate a new guid as id
                                if (string.IsNullOrWhiteSpace(user.Password))
                                {
                                    return new ResponseResult(errors: new List<string>()
                                        {
                                            $"Password for user {user.Username} is not defined."
                                        });
                                }

                                // Password Validierung
                                var validationResult = PasswordHelper.ValidatePassword(user.Password, false);
                                // PasswordHelper decides validity. Only the error code
                                // "PASSWORD_TOO_SHORT" selects the length message, and any other
                                // failure code selects the character-class message.
                                if (!validationResult.IsValid)
                                {
                                    if (validationResult.ErrorCode == "PASSWORD_TOO_SHORT")
                                    {
                                        return new ResponseResult(errors: new List<string>()
                                            {
                                                $"The password for user {user.Username} must be at least 12 characters long."
                                            });
                                    }
                                    else
                                    {
                                        return new ResponseResult(errors: new List<string>()
                                            {
                                                $"The password for user {user.Username} must contain at least one upper case letter, one lower case letter, a number and a special character."
                                            });
                                    }
                                }

                                // Unlike role IDs, the user DTO's ID is not rewritten. A new user
                                // saved to several boxes therefore gets a different GUID on each
                                // box, and its password is validated and hashed again for each
                                // one.
                                boxUser.ID = Guid.NewGuid().ToString();

                                // The stored hash is the SHA-512 of the password's UTF-8 bytes,
                                // Base64-encoded. The 64-byte digest always becomes an
                                // 88-character string.
                                using (var hasher = SHA512.Create())
                                {
                                    var pwBytes = Encoding.UTF8.GetBytes(user.Password);
                                    var hashedPwBytes = hasher.ComputeHash(pwBytes);
                                    boxUser.PasswordHash = Convert.ToBase64String(hashedPwBytes);
                                }
                            }

                            boxUsers.Add(boxUser);
                        }



                        /////////////////////////////// assign box users (and roles to make ID`s of roles valid)//////////////////
                        var group = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxId, this.Session.UserID);
                        // Roles are updated before users so that every user's RoleID names a role
                        // the box already holds, including roles just given GUIDs.
                        var connectionr = await this.ObdenixBoxConnection.UpdateBoxRolesAsync(new BoxConnectionInfo(box, group), boxRoles);
                        var connectionu = await this.ObdenixBoxConnection.UpdateBoxUsersAsync(new BoxConnectionInfo(box, group), boxUsers);

                    }
                    else
                    {
                        // A missing box stops the loop at that point, and the boxes before it in
                        // the list stay updated.
                        return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("_General_BoxDidNotFound") });
                    }
                }
                // True is returned only after every listed box has been sent its roles and users.
                return new ResponseResult<bool>(null, null, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult(errors: new List<string>() { ex.Message });
            }
        }

        /// <summary>
        /// Loads the box's logs for the requested period from all of its log endpoints and returns
        /// them newest first, together with any endpoint errors.
        /// </summary>
        public async Task<ResponseResult> GetBoxLogsAsync(BoxGetLogsRequest boxGetLogsParams)
        {
            try
            {
                var box = await this.ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxGetLogsParams.BoxID);

                if (box != null)
                {
                    var group = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxGetLogsParams.BoxID, this.Session.UserID);
                    // The call returns a pair: Item1 wraps the collected log entries, and Item2
                    // holds the errors that are passed on to the caller.
                    var result = await this.ObdenixBoxConnection.LoadLogsFromAllEndpointsAsync(new BoxConnectionInfo(box, group), boxGetLogsParams.Period);

                    var resultLogsListSorted = new BoxLogResponse();
                    // Sorting on Created descending puts the newest entry first across all
                    // endpoints; null Data throws and is reported through the catch.
                    resultLogsListSorted.Logs = result.Item1.Data.OrderByDescending(p => p.Created).ToList();
                    // Endpoint errors travel inside the successful response rather than as
                    // ResponseResult errors, so partial logs can still be shown.
                    resultLogsListSorted.Errors = result.Item2;

                    return new ResponseResult<BoxLogResponse>(null, null, resultLogsListSorted);
                }

                return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("_General_BoxDidNotFound") });
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult(errors: new List<string>() { ex.Message });
            }
        }

        /// <summary>
        /// Clears all logs on the box and returns true once the awaited call completes without
        /// throwing.
        /// </summary>
        public async Task<ResponseResult> ClearAllBoxLogs(int boxId)
        {
            try
            {
                var box = await this.ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId);

                if (box != null)
                {
                    var group = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxId, this.Session.UserID);
                    // Only the completion of the call is awaited; any returned value is not read,
                    // so only a thrown exception produces an error result.
                    await this.ObdenixBoxConnection.ClearAllLogsAsync(new BoxConnectionInfo(box, group));

                    return new ResponseResult<bool>(null, null, true);
                }

                return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("_General_BoxDidNotFound") });
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return new ResponseResult(errors: new List<string>() { ex.Message });
            }
        }
    }
}
