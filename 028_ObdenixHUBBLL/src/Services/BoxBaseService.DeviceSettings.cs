/*
 * These methods handle per-box device settings: updating the boxes of a group, resetting a box,
 * changing its password, reading and writing its proxy, renaming its hostname and listing its
 * network connections. Most of them follow one path: load the Box by id, load the current session
 * user's UserGroupBox for it, combine both into a BoxConnectionInfo, call ObdenixBoxConnection and
 * turn the reply into a ResponseResult. Password and hostname changes are also copied into the
 * in-memory ObdenixBoxesPool entry before SaveChangesAsync persists the database rows. Each public
 * method catches exceptions, logs them and returns an error ResponseResult.
 */
using Microsoft.AspNetCore.Http;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.Box;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BLL.Helpers;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.BoxConnection.Models;
using Obdenix.HUB.BoxConnection.Shared.Enum;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Helpers;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.Services
{
    public abstract partial class BoxBaseService
    {
        /// <summary>
        /// Starts an update on every box of the group that is currently usable, lets all updates
        /// run at the same time, then sums up the outcome in a single response.
        /// </summary>
        public async Task<ResponseResult> UpdateBoxGroupBoxesAsync(int boxGroupId)
        {
            try
            {
                // Throwing here sends control to the catch block, so the caller gets the generic
                // "Unable to update" message and the resource text only reaches the log.
                if (BoxUpdateProcessor.IsDownloadingUpdateFile)
                {
                    throw new Exception(ResourcesHelper.GetValue("_General_DownloadingOfUpdateFileIsAlreadyInProcess"));
                }
                else if (BoxUpdateProcessor.AvailableBoxVersion == null)
                {
                    // Returned as data, not as an error, so the caller can tell that the update
                    // file has to be downloaded before any box can be updated.
                    return new ResponseResult<string>(data: "DownloadNeeded");
                }

                var boxes = await ObdenixDatabase.BoxGroups.GetBoxGroupBoxesAsync(boxGroupId);

                // Each update task is mapped back to its UserGroupBox so that a failed task can be
                // logged under the name of its box.
                var updateTaskDict = new Dictionary<Task<string>, UserGroupBox>();
                // Cleared by any box that is skipped or whose update task faults, and never set
                // back to true.
                var allBoxesAreAvailable = true;
                // Set only when at least one update task completes without a fault.
                var atLeastOneBoxIsAvailable = false;
                foreach (var box in boxes)
                {
                    // A box needs both an entry in the pool and the Working state; any other box
                    // is logged and counted as a failure without being contacted.
                    if (ObdenixBoxesPool.Boxes.ContainsKey(box.BoxId) && ObdenixBoxesPool.Boxes[box.BoxId].State == EObdenixBoxState.Working)
                    {
                        updateTaskDict.Add(BoxUpdateProcessor.UpdateBoxAsync(box.BoxId, new BoxConnectionInfo(box.Box, box)), box);
                    }
                    else
                    {
                        Log.Warning($"Updating Obdenix Box '{box.Box.Name}' failed, due to the Box being not available.");
                        allBoxesAreAvailable = false;
                        continue;
                    }
                }

                // The empty continuation finishes even when some tasks fault, so this await does
                // not rethrow the first failure and every task can be checked one by one below.
                await Task.WhenAll(updateTaskDict.Keys.ToArray()).ContinueWith(_ => { });
                foreach (var updateTask in updateTaskDict)
                {
                    // A faulted task is logged with its exception, marks the run as not fully
                    // successful and is not counted as a success.
                    if (updateTask.Key.IsFaulted)
                    {
                        Log.Warning(updateTask.Key.Exception, $"Updating Obdenix Box '{updateTask.Value.Box.Name}' failed.");
                        allBoxesAreAvailable = false;
                        continue;
                    }

                    Log.Verbose($"Obdenix Box '{updateTask.Value.Box.Name}' updated successfully to version '{BoxUpdateProcessor.AvailableBoxVersion}'.");
                    atLeastOneBoxIsAvailable = true;
                }

                // Example: three working boxes that all update succeed and return the string
                // result of the first task in the dictionary; if one box is offline and two
                // succeed, the partial-failure branch runs; an empty group leaves the dictionary
                // empty and falls through to the last branch.
                if (allBoxesAreAvailable && updateTaskDict.Any())
                {
                    return new ResponseResult<string>(data: updateTaskDict.First().Key.Result);
                }
                else if (!allBoxesAreAvailable && atLeastOneBoxIsAvailable)
                {
                    return new ResponseResult<string>("At least one Obdenix Box could not be updated. Look into the log to get more information.");
                }
                else
                {
                    return new ResponseResult<string>("Update failed. No Obdenix Box available. Look into the log to get more information.");
                }
            }
            catch (Exception exc)
            {
                // Also catches the in-progress download exception thrown above.
                Log.Error(exc, exc.Message);

                return new ResponseResult("Unable to update Obdenix Boxes.");
            }
        }

        /// <summary>
        /// Resets one box, connecting with the box record and the current user's link to it; a
        /// false result from the box becomes a localized reset error.
        /// </summary>
        public async Task<ResponseResult> ResetBoxAsync(int boxId)
        {
            try
            {
                var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId);
                if (box != null)
                {
                    var userGroupBox = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxId, Session.UserID);
                    var response = await ObdenixBoxConnection.ResetBoxAsync(new BoxConnectionInfo(box, userGroupBox));
                    if (!response.Data)
                    {
                        return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("BoxBaseControllerHandler_ThereWasAnErrorOnResetBox") });
                    }
                    return new ResponseResult<bool>(data: true);
                }
                // Reached when no Box row has the requested id.
                return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("_General_BoxDidNotFound") });
            }
            catch (Exception exc)
            {
                Log.Error(exc, exc.Message);
                return new ResponseResult(errors: new List<string>() { exc.Message });
            }
        }

        /// <summary>
        /// Changes the password the current user holds for a box, checking in this order: old
        /// password present, old password equal to the stored one, new password present,
        /// complexity, confirmation present, confirmation equal, and new password different from
        /// old. The first failed check returns its message.
        /// </summary>
        public async Task<ResponseResult> SetPasswordAsync(BoxSetPasswordRequest boxSetPasswordParams)
        {
            try
            {
                // The lookup starts from the user's UserGroupBox, so a user without a link to the
                // box gets the "box not found" message even if the box exists.
                var userGroupBox = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxSetPasswordParams.BoxID, Session.UserID);
                if (userGroupBox != null)
                {
                    // A null password field would throw here instead, and the catch block would
                    // return that exception's message.
                    if (boxSetPasswordParams.Password.Length == 0)
                    {
                        return new ResponseResult(errors: new List<string> { ResourcesHelper.GetValue("BoxBaseControllerHandler_OldPasswordPsNotDefined") });
                    }
                    if (!userGroupBox.Password.Equals(boxSetPasswordParams.Password))
                    {
                        return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("BoxBaseControllerHandler_OldPasswordIsIncorrect") });
                    }
                    if (boxSetPasswordParams.NewPassword.Length == 0)
                    {
                        return new ResponseResult(errors: new List<string> { ResourcesHelper.GetValue("BoxBaseControllerHandler_NewPasswordIsNotDefined") });
                    }

                    var validationResult = PasswordHelper.ValidatePassword(boxSetPasswordParams.NewPassword, false);
                    if (!validationResult.IsValid)
                    {
                        // Only this error code gets the length message; any other failed
                        // validation is reported with the character-class message.
                        if (validationResult.ErrorCode == "PASSWORD_TOO_SHORT")
                        {
                            return new ResponseResult(errors: new List<string> { "The password must be at least 12 characters long." });
                        }
                        return new ResponseResult(errors: new List<string> { "The password must contain at least one upper case letter, one lower case letter, a number and a special character." });
                    }

                    if (boxSetPasswordParams.NewConfirmPassword.Length == 0)
                    {
                        return new ResponseResult(errors: new List<string> { ResourcesHelper.GetValue("BoxBaseControllerHandler_TheConfirmationOfTheNewPasswordIsNotDefined") });
                    }
                    if (!boxSetPasswordParams.NewPassword.Equals(boxSetPasswordParams.NewConfirmPassword))
                    {
                        return new ResponseResult(errors: new List<string> { ResourcesHelper.GetValue("BoxBaseControllerHandler_NewPasswordAndTheConfirmationOfTheNewPasswordDoNotMatch") });
                    }
                    if (boxSetPasswordParams.NewPassword.Equals(boxSetPasswordParams.Password))
                    {
                        return new ResponseResult(errors: new List<string> { ResourcesHelper.GetValue("BoxBaseControllerHandler_NewAndOldPasswordAreTheSame") });
                    }


                    var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxSetPasswordParams.BoxID);
                    // The initializer sets Password to the old password supplied in the request,
                    // so the box is contacted with that credential while it is asked to accept the
                    // new one.
                    var response = await ObdenixBoxConnection.SetPasswordAsync(new BoxConnectionInfo(box, userGroupBox) { Password = boxSetPasswordParams.Password }, boxSetPasswordParams.NewPassword);
                    if (!response.Data)
                    {
                        return new ResponseResult(errors: new List<string>() { "Unable to set the password of the Obdenix Box." });
                    }

                    // The stored password is changed only after the box reports success, so a
                    // refused change leaves the database untouched.
                    userGroupBox.Password = boxSetPasswordParams.NewPassword;

                    // The box's own credentials and its pool entry are replaced only when this
                    // user's username matches the box username, ignoring case; other users change
                    // only their own UserGroupBox password.
                    if (userGroupBox.Username.Equals(box.Username, StringComparison.OrdinalIgnoreCase))
                    {
                        if (ObdenixBoxesPool.Boxes.ContainsKey(box.BoxId))
                        {
                            ObdenixBoxesPool.Boxes[box.BoxId].Password = boxSetPasswordParams.NewPassword;
                        }

                        box.Password = boxSetPasswordParams.NewPassword;
                    }

                    // One save writes both the UserGroupBox and, where it was changed, the Box
                    // password.
                    await ObdenixDatabase.SaveChangesAsync();
                    return new ResponseResult<bool>(data: true);
                }
                return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("_General_BoxDidNotFound") });
            }
            catch (Exception exc)
            {
                Log.Error(exc, exc.Message);
                return new ResponseResult(errors: new List<string>() { exc.Message });
            }
        }

        /// <summary>
        /// Reads the box's proxy settings; an empty or null address from the box leaves the
        /// response with its default values, that is, a disabled proxy.
        /// </summary>
        public async Task<ResponseResult> GetProxyAsync(int boxId)
        {
            try
            {
                var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId);
                if (box != null)
                {
                    var userGroupBox = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxId, Session.UserID);
                    var response = await ObdenixBoxConnection.GetProxyAsync(new BoxConnectionInfo(box, userGroupBox));
                    var proxy = new BoxProxyResponse();
                    if (!string.IsNullOrEmpty(response.Data.Address))
                    {
                        proxy.Enabled = true;
                        proxy.Address = response.Data.Address;
                        proxy.BypassProxyOnLocal = response.Data.BypassProxyOnLocal;
                        proxy.BypassList = string.Join(";", response.Data.BypassList);
                    }
                    return new ResponseResult<BoxProxyResponse>(data: proxy);
                }
                return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("_General_BoxDidNotFound") });
            }
            catch (Exception exc)
            {
                Log.Error(exc, exc.Message);
                return new ResponseResult(errors: new List<string>() { exc.Message });
            }
        }

        /// <summary>
        /// Sends proxy settings to the box; the address is validated only when the proxy is being
        /// enabled.
        /// </summary>
        public async Task<ResponseResult> SetProxyAsync(BoxSetProxyRequest boxSetProxyParams)
        {
            try
            {
                var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxSetProxyParams.BoxID);
                if (box != null)
                {
                    if (boxSetProxyParams.Enabled)
                    {
                        if (string.IsNullOrEmpty(boxSetProxyParams.Address))
                        {
                            return new ResponseResult(ResourcesHelper.GetValue("BoxBaseControllerHandler_TheProxyServerAddressMustBeDefined"));
                        }

                        // RelativeOrAbsolute accepts strings that parse as an absolute URI or as a
                        // relative reference, so this check rejects only text that fails both
                        // forms.
                        if (!Uri.TryCreate(boxSetProxyParams.Address, UriKind.RelativeOrAbsolute, out _))
                        {
                            return new ResponseResult(ResourcesHelper.GetValue("BoxBaseControllerHandler_TheProxyServerAddressIsNotValid"));
                        }
                    }

                    // Cleanup the bypass list
                    var proxy = boxSetProxyParams;
                    // The request object itself is changed here, because proxy refers to the same
                    // instance; for example "a;;b;" becomes "a;b".
                    if (!string.IsNullOrEmpty(proxy.BypassList))
                    {
                        proxy.BypassList = string.Join(";", proxy.BypassList.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                    }

                    var userGroupBox = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxSetProxyParams.BoxID, Session.UserID);
                    var response = await ObdenixBoxConnection.SetProxyAsync(new BoxConnectionInfo(box, userGroupBox), proxy.Enabled, proxy.Address, proxy.BypassProxyOnLocal, proxy.BypassList);
                    // This call signals failure with null data rather than with a false value.
                    if (response.Data == null)
                    {
                        return new ResponseResult(errors: new List<string>() { "Unable to set the proxy of the Obdenix Box." });
                    }

                    return new ResponseResult<bool>(data: true);
                }

                return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("_General_BoxDidNotFound") });
            }
            catch (Exception exc)
            {
                Log.Error(exc, exc.Message);
                return new ResponseResult(errors: new List<string>() { exc.Message });
            }
        }

        /// <summary>
        /// Renames a box after checking that the name is not blank, is a valid hostname and differs
        /// from the current name; the box, the pool entry and the database are updated only after
        /// the box accepts the new name.
        /// </summary>
        public async Task<ResponseResult> SetHostnameAsync(BoxSetHostnameRequest boxSetHostnameParams)
        {
            try
            {
                var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxSetHostnameParams.BoxID);
                if (box != null)
                {
                    if (string.IsNullOrWhiteSpace(boxSetHostnameParams.Hostname))
                    {
                        return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("BoxBaseControllerHandler_TheNewDeviceMustNotBeEmpty") });
                    }

                    // Dot-separated labels, each starting with a letter or digit, containing
                    // letters, digits, hyphens or underscores, and ending in a letter, digit or
                    // underscore; for example "box-01.lab" matches, while "-box" and "box." do
                    // not. No length limit is checked.
                    var regex = new Regex(@"^(([a-zA-Z0-9]|[a-zA-Z0-9][a-zA-Z0-9\-_]*[a-zA-Z0-9_])\.)*([A-Za-z0-9]|[A-Za-z0-9][A-Za-z0-9\-_]*[A-Za-z0-9_])$");
                    if (!regex.IsMatch(boxSetHostnameParams.Hostname ?? string.Empty))
                    {
                        return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("BoxBaseControllerHandler_TheNewDeviceNameIsNotAValidHostname") });
                    }

                    // Ordinal and case-sensitive, so changing only the letter case, such as "BOX"
                    // to "box", counts as a new name.
                    if (boxSetHostnameParams.Hostname.Equals(box.Name))
                    {
                        return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("BoxBaseControllerHandler_TheNewDeviceNameIsTheSameAsTheCurrentDeviceName") });
                    }

                    var userGroupBox = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxSetHostnameParams.BoxID, Session.UserID);
                    var response = await ObdenixBoxConnection.SetHostnameAsync(new BoxConnectionInfo(box, userGroupBox), boxSetHostnameParams.Hostname);
                    if (!response.Data)
                    {
                        return new ResponseResult(errors: new List<string>() { "Unable to set the hostname of the Obdenix Box." });
                    }

                    // A box that is not in the pool has only its database row renamed.
                    if (ObdenixBoxesPool.Boxes.ContainsKey(box.BoxId))
                    {
                        ObdenixBoxesPool.Boxes[box.BoxId].Name = boxSetHostnameParams.Hostname;
                    }
                    box.Name = boxSetHostnameParams.Hostname;

                    await ObdenixDatabase.SaveChangesAsync();

                    return new ResponseResult<bool>(data: true);
                }
                return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("_General_BoxDidNotFound") });
            }
            catch (Exception exc)
            {
                Log.Error(exc, exc.Message);
                return new ResponseResult(errors: new List<string>() { exc.Message });
            }
        }

        /// <summary>
        /// Lists the box's network interfaces by copying each connection returned by the box, field
        /// by field and in the same order, into a response item.
        /// </summary>
        public async Task<ResponseResult> GetBoxConnectionsAsync(BoxBaseRequest boxBaseParams)
        {
            try
            {
                var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxBaseParams.BoxID);
                if (box != null)
                {
                    var userGroupBox = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxBaseParams.BoxID, Session.UserID);
                    var response = await ObdenixBoxConnection.GetConnectionsAsync(new BoxConnectionInfo(box, userGroupBox));

                    var result = new BoxConnnectionResponse();
                    result.Connections = new List<BoxConnnectionItemResponse>();
                    // If the box returns no connection list, iterating it throws, and the catch
                    // block returns the exception message.
                    foreach (var connection in response.Data)
                    {
                        var connectionResult = new BoxConnnectionItemResponse()
                        {
                            AlternateDnsAddress = connection.AlternateDnsAddress,
                            Description = connection.Description,
                            GatewayAddress = connection.GatewayAddress,
                            ID = connection.ID,
                            IPAddress = connection.IPAddress,
                            Name = connection.Name,
                            PhysicalAddress = connection.PhysicalAddress,
                            PreferredDnsAddress = connection.PreferredDnsAddress,
                            SubnetMask = connection.SubnetMask,
                            Type = connection.Type,
                            UpdateStatus = connection.UpdateStatus
                        };
                        result.Connections.Add(connectionResult);
                    }

                    return new ResponseResult<BoxConnnectionResponse>(data: result);
                }
                // Reached when no Box row has the requested id.
                return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("_General_BoxDidNotFound") });
            }
            catch (Exception exc)
            {
                Log.Error(exc, exc.Message);
                return new ResponseResult(errors: new List<string>() { exc.Message });
            }
        }
    }
}
