/*
 * Reads and changes data on a remote box through the box connection client, after finding the box
 * and its user-group link in the database. SaveBoxProperty reads the box's full property list,
 * edits it in memory, writes the whole list back, and returns the saved list with a license type
 * when a "License" property is present. GetBoxGlobalFunctionsAsync and GetBoxSharedDataAsync
 * follow the same path: find the box, find the user-group link, build a connection, ask the box
 * whether the channel is encrypted, then fetch the data. GetBoxListsAsync and GetBoxVariablesAsync
 * call GetBoxSharedDataAsync with the type "list" or "variable" and keep one part of its result.
 * Exceptions caught in the three methods with try blocks are returned as ResponseResult errors.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.Box;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.Data;
using Obdenix.HUB.Web.Common.DTO;
using Obdenix.HUB.BoxConnection.Models;
using Obdenix.HUB.Common.Helpers;
using Newtonsoft.Json;
using Obdenix.HUB.BoxConnection.Shared.Models;
using Obdenix.HUB.Common;
using System.Collections.Generic;
using Obdenix.HUB.Common.Resources;
namespace Obdenix.HUB.BLL.Services
{
    public abstract partial class BoxBaseService
    {
        #region Methods

        /// <summary>
        /// Save, rename or delete a box property as described by the specified <see cref="BoxNewPropertyRequest"/>
        /// </summary>
        /// <param name="boxNewPropertyParams">
        /// Instance of <see cref="BoxNewPropertyRequest"/> containing box Id and environment variable details
        /// </param>
        /// <returns>
        /// Box properties response object of type <see cref="ResponseResult"/> with status code and list of errors if any  
        /// </returns>
        public async Task<ResponseResult> SaveBoxProperty(BoxNewPropertyRequest boxNewPropertyParams)
        {
            // Any exception from the database or box calls ends here and comes back as an error
            // carrying its message.
            try
            {
                Data.Models.Box box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxNewPropertyParams.BoxID);
                // The user-group link is always resolved for the session user; this method takes
                // no user group ID.
                var userGroupBox = await this.ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxNewPropertyParams.BoxID, Session.UserID);
                // The whole current list is read first because saving sends the complete list back
                // to the box, not a single entry.
                ConnectionResult<List<BoxProperty>> environmentVariableResult = 
                    await ObdenixBoxConnection.GetBoxPropertiesAsync(new BoxConnectionInfo(box, userGroupBox));
                // A null result is reported as box not found, and the name checks below run only
                // after the box has answered.
                if (environmentVariableResult != null)
                {
                    // A name is required in every case, including deletion.
                    if (string.IsNullOrWhiteSpace(boxNewPropertyParams.Name))
                    {
                        return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("BoxBaseControllerHandler_ThePropertyNameMustNotBeEmpty") });
                    }
                    else if (!boxNewPropertyParams.Name.IsValidName())
                    {
                        return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("BoxBaseControllerHandler_ThePropertyNameIsNotAValidName") });
                    }

                    // Deletion removes every entry whose name matches ignoring case, so deleting
                    // "Port" also removes "PORT".
                    if (boxNewPropertyParams.IsDeleting)
                    {
                        environmentVariableResult.Data.RemoveAll(p => p.Name.Equals(boxNewPropertyParams.Name, StringComparison.OrdinalIgnoreCase));
                    }
                    else
                    {
                        // The entry under OriginalName is removed first so that saving a property
                        // under its own name passes the duplicate check below. When OriginalName
                        // is null, Equals returns false and nothing is removed, so the property is
                        // simply added.
                        environmentVariableResult.Data.RemoveAll(p => p.Name.Equals(boxNewPropertyParams.OriginalName, StringComparison.OrdinalIgnoreCase));

                        // Any entry still left under the new name belongs to another property, so
                        // the request is rejected before anything is written. For example,
                        // renaming "a" to "b" fails while "B" exists.
                        if (environmentVariableResult != null && environmentVariableResult.Data.Count > 0 && environmentVariableResult.Data.Any(p => p.Name.Equals(boxNewPropertyParams.Name, StringComparison.OrdinalIgnoreCase)))
                        {
                            return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("BoxBaseControllerHandler_ThePropertyNameIsAlreadyDefined") });
                        }

                        // The new or renamed entry goes to the end of the list, and only Name and
                        // Value are set on it.
                        environmentVariableResult.Data.Add(new BoxProperty()
                        {
                            Name = boxNewPropertyParams.Name,
                            Value = boxNewPropertyParams.Value
                        });
                    }

                    // The saved list returned by the box replaces the local one, so the response
                    // shows what the box holds after saving.
                    environmentVariableResult =
                        await ObdenixBoxConnection.SavePropertiesAsEnvironmentVariableAsync(environmentVariableResult.Data, 
                            new BoxConnectionInfo(box, userGroupBox));
                    // The response copies Editable, Name and Value of each saved entry, keeping
                    // the box's order.
                    var boxProperties = new BoxPropertyResponse();
                    boxProperties.Properties = new List<BoxPropertyItemResponse>();
                    foreach (var boxEnvVariable in environmentVariableResult.Data)
                    {
                        var boxProperty = new BoxPropertyItemResponse() { Editable = boxEnvVariable.Editable, Name = boxEnvVariable.Name, Value = boxEnvVariable.Value };
                        boxProperties.Properties.Add(boxProperty);
                    }


                    // Here "License" is matched with exact case, unlike the case-insensitive name
                    // checks above.
                    var licenseString = boxProperties.Properties.FirstOrDefault(r => r.Name == "License")?.Value;
                    if (licenseString != null)
                    {
                        // Box info is fetched only when a license value exists; if that call
                        // returns no data, LicenseType stays unset.
                        var boxInfoResult = await ObdenixBoxConnection.GetBoxInfoAsync(new BoxConnectionInfo(box, userGroupBox));
                        if (boxInfoResult?.Data != null)
                        {
                            // The license is worked out from the box's physical addresses, runtime
                            // version and the license string, and its string form is reported.
                            var license = LicenseHelper.GetLicense(boxInfoResult?.Data.PhysicalAddresses, boxInfoResult?.Data.RuntimeVersion, licenseString);
                            boxProperties.LicenseType = $"{license}";
                        }
                    }

                    return new ResponseResult<BoxPropertyResponse>(data: boxProperties);
                }
                else
                {
                    return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("_General_BoxDidNotFound") });
                }
            }
            catch (Exception exception)
            {
                // The error is logged, and the caller receives its message with no status code
                // set.
                Serilog.Log.Error(exception, exception.Message);
                return new ResponseResult(errors: new List<string>() { exception.Message });
            }
        }


        /// <summary>
        /// Get Box Global Functions
        /// </summary>
        /// <param name="boxId">The box Id</param>
        /// <returns>
        /// The Global Functions response object of type <see cref="GlobalFunctionResponse"/> with list of Global Function
        /// </returns>
        public async Task<ResponseResult<List<GlobalFunctionResponse>>> GetBoxGlobalFunctionsAsync(int? boxId = default, string deviceId = default, int? userGroupId = default)
        {
            try
            {
                Data.Models.Box box;
                // A device ID takes precedence, and boxId is ignored whenever deviceId is given.
                if (deviceId != null)
                {
                    box = await ObdenixDatabase.Boxes.GetBoxByUserGroupAsync(deviceId, userGroupId);
                }
                else
                {
                    box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId);
                }

                // A missing box gives a 404 with the shared not-found message.
                if (box == null)
                {
                    return new ResponseResult<List<GlobalFunctionResponse>>(BoxNotFoundMessage, statusCode: (int)HttpStatusCode.NotFound);
                }

                Data.Models.UserGroupBox userGroupBox;

                // With no user group given, the link is the session user's; otherwise it is the
                // given group's.
                if (!userGroupId.HasValue)
                {
                    userGroupBox = await this.ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(box.BoxId, Session.UserID);
                }
                else
                {
                    userGroupBox = await this.ObdenixDatabase.UserGroupRepository.GetUserGroupBoxByUserGroupAsync(box.BoxId, userGroupId.Value);
                }

                // A box with no matching link also gives a 404 with the same message, so callers
                // cannot tell the two cases apart.
                if (userGroupBox == null)
                {
                    return new ResponseResult<List<GlobalFunctionResponse>>(BoxNotFoundMessage, statusCode: (int)HttpStatusCode.NotFound);
                }

                // Connection details combine the box record with the group link's credentials; a
                // null IsWindowsAdminUser counts as false.
                var boxConnectionInfo = new BoxConnectionInfo(box.Name, box.IPAddress, userGroupBox.Username, userGroupBox.Password, false,
                    box.JwtPrivateKey, box.IsHubAuthTrusted, box.BoxId, box.DeviceID, false, userGroupBox.IsWindowsAdminUser.GetValueOrDefault());
                // The box is asked about channel encryption before the data call, so that call
                // uses the reported setting.
                boxConnectionInfo.ConnectionEncrypted = await ObdenixBoxConnection.GetChannelEncryptionInfoAsync(boxConnectionInfo);

                // If the box returns no data, the result is a success whose data is null, not an
                // error.
                List<GlobalFunctionResponse> globalFunctionsResult = null;
                var globalFunctionsApiResult = await ObdenixBoxConnection.GetGlobalFunctionsAsync(boxConnectionInfo);
                if (globalFunctionsApiResult?.Data != null)
                {
                    globalFunctionsResult = globalFunctionsApiResult.Data
                        .Select(gf => new GlobalFunctionResponse(gf)).ToList();
                }

                return new ResponseResult<List<GlobalFunctionResponse>>(data: globalFunctionsResult);
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                return new ResponseResult<List<GlobalFunctionResponse>>(errors: new List<string>() { "Timeout while trying to connect to box" });
            }
            catch (AggregateException aggregateException) when (aggregateException.InnerException is TaskCanceledException)
            {
                return new ResponseResult<List<GlobalFunctionResponse>>(errors: new List<string>() { "Timeout while trying to connect to box" });
            }
            catch (Obdenix.HUB.BoxConnection.Exceptions.BoxForbiddenException boxForbiddenException)
            {
                Serilog.Log.Error(boxForbiddenException, boxForbiddenException.Message);
                return new ResponseResult<List<GlobalFunctionResponse>>(errors: new List<string>() { boxForbiddenException.Message }, statusCode: (int)HttpStatusCode.Forbidden);
            }
            catch (Exception exception)
            {
                // Any other failure is logged and returned with its message and no explicit status
                // code.
                Serilog.Log.Error(exception, exception.Message);
                return new ResponseResult<List<GlobalFunctionResponse>>(errors: new List<string>() { exception.Message });
            }
        }

        /// <summary>
        /// Get Box Lists
        /// </summary>
        /// <param name="userGroupId">The user group Id</param>
        /// <param name="deviceId">The device Id</param>
        /// <returns>
        /// The response object with list of <see cref="BoxListVariableResponse"/>
        /// </returns>
        public async Task<ResponseResult<List<BoxListVariableResponse>>> GetBoxListsAsync(int userGroupId, string deviceId)
        {
            // No box ID is passed, so the box is found from the device ID within the given user
            // group.
            var response = await GetBoxSharedDataAsync(null, userGroupId, "list", deviceId);
            // Only the list part of the shared data is kept, while errors and status code pass
            // through unchanged; on failure Data is null and so is the list.
            var globalVariablesResult = response.Data?.ListData;
            return new ResponseResult<List<BoxListVariableResponse>>(null, response?.Errors, globalVariablesResult, response?.StatusCode);
        }

        /// <summary>
        /// Get Box Variables
        /// </summary>
        /// <param name="userGroupId">The user group Id</param>
        /// <param name="deviceId">The device Id</param>
        /// <returns>
        /// The response object with list of <see cref="BoxVariableResponse"/>
        /// </returns>
        public async Task<ResponseResult<List<BoxVariableResponse>>> GetBoxVariablesAsync(int userGroupId, string deviceId)
        {
            // The same lookup with type "variable", keeping only the scalar part of the shared
            // data.
            var response = await GetBoxSharedDataAsync(null, userGroupId, "variable", deviceId);
            var globalVariablesResult = response.Data?.ScalarData;
            return new ResponseResult<List<BoxVariableResponse>>(null, response?.Errors, globalVariablesResult, response?.StatusCode);
        }

        /// <summary>
        /// Get Shared Data
        /// </summary>
        /// <param name="boxId">The box Id</param>
        /// <returns>
        /// The shared data response object of type <see cref="BoxVariablesRootResponse"/>
        /// </returns>
        public async Task<ResponseResult<BoxVariablesRootResponse>> GetBoxSharedDataAsync(int? boxId = default, int? userGroupId = default, string type = default, string deviceId = default)
        {
            try
            {
                Data.Models.Box box;
                // Box and link lookup match GetBoxGlobalFunctionsAsync: device ID first, then box
                // ID, then the session user or the given group.
                if (deviceId != null)
                {
                    box = await ObdenixDatabase.Boxes.GetBoxByUserGroupAsync(deviceId, userGroupId);
                }
                else
                {
                    box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId);
                }

                if (box == null)
                {
                    return new ResponseResult<BoxVariablesRootResponse>(BoxNotFoundMessage, statusCode: (int)HttpStatusCode.NotFound);
                }

                Data.Models.UserGroupBox userGroupBox;
                if (!userGroupId.HasValue)
                {
                    userGroupBox = await this.ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(box.BoxId, Session.UserID);
                }
                else
                {
                    userGroupBox = await this.ObdenixDatabase.UserGroupRepository.GetUserGroupBoxByUserGroupAsync(box.BoxId, userGroupId.Value);
                }

                // A box with no link to the user or group is reported as not found, like a missing
                // box.
                if (userGroupBox == null)
                {
                    return new ResponseResult<BoxVariablesRootResponse>(BoxNotFoundMessage, statusCode: (int)HttpStatusCode.NotFound);
                }

                var boxConnectionInfo = new BoxConnectionInfo(box.Name, box.IPAddress, userGroupBox.Username, userGroupBox.Password, false,
                        box.JwtPrivateKey, box.IsHubAuthTrusted, box.BoxId, box.DeviceID, false, userGroupBox.IsWindowsAdminUser.GetValueOrDefault());
                // Encryption is resolved before the data call, as in the global functions path.
                boxConnectionInfo.ConnectionEncrypted = await ObdenixBoxConnection.GetChannelEncryptionInfoAsync(boxConnectionInfo);

                BoxVariablesRootResponse variablesResult = null;
                // The type string is passed straight to the box and selects which shared data
                // comes back; the wrappers use "list" and "variable".
                var globalVariablesApiResult = await ObdenixBoxConnection.GetBoxVariablesAsync(boxConnectionInfo, type);

                if (globalVariablesApiResult?.Data != null)
                {
                    // The raw data is wrapped in a BoxVariablesRootResponse, which exposes the
                    // ListData and ScalarData that the wrappers read.
                    variablesResult = new BoxVariablesRootResponse(globalVariablesApiResult.Data);
                }

                return new ResponseResult<BoxVariablesRootResponse>(data: variablesResult);
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                // Timeouts, direct or wrapped in an AggregateException, return a fixed message
                // with no status code.
                return new ResponseResult<BoxVariablesRootResponse>(errors: new List<string>(1) { "Timeout while trying to connect to box" });
            }
            catch (AggregateException aggregateException) when (aggregateException.InnerException is TaskCanceledException)
            {
                return new ResponseResult<BoxVariablesRootResponse>(errors: new List<string>(1) { "Timeout while trying to connect to box" });
            }
            catch (Obdenix.HUB.BoxConnection.Exceptions.BoxForbiddenException boxForbiddenException)
            {
                // Forbidden returns 403 with the exception's message; unlike the global functions
                // path, it is not logged here.
                return new ResponseResult<BoxVariablesRootResponse>(errors: new List<string>(1) { boxForbiddenException.Message }, statusCode: (int)HttpStatusCode.Forbidden);
            }
            catch (Exception exception)
            {
                Serilog.Log.Error(exception, exception.Message);
                // Other failures are logged and returned with their message only.
                return new ResponseResult<BoxVariablesRootResponse>(errors: new List<string>(1) { exception.Message });
            }
        }
        #endregion
    }
}
