/*
 * Exposes box operations for the current session user: deleting a box, reading and changing its
 * Wi-Fi, restarting it, taking screenshots, and reading or writing its properties and license.
 * Most methods follow the same path. They load the box from the database, load the user-group link
 * that ties it to the session user, and return a 404 result if either is missing. With both rows,
 * they build a BoxConnectionInfo and call ObdenixBoxConnection. Most methods catch every
 * exception, log it with Serilog and return it as an error result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.Box;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.BoxConnection.Models;
using Obdenix.HUB.Common.Helpers;
using Serilog;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.BLL.SignalR.Services.BoxOverview;

namespace Obdenix.HUB.BLL.Services;

public abstract partial class BoxBaseService
{
    /// <summary>
    /// Removes the session user's group link to the box inside one retriable database transaction.
    /// It then drops the box group if that group has no other boxes, and either purges the box or
    /// reconciles its cloud ids. Pool cleanup and the SignalR notification run only after the
    /// commit.
    /// </summary>
    public async Task<ResponseResult> DeleteBoxAsync(int boxId)
    {
        try
        {
            Box box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId);

            if (box != null)
            {
                // These two values are declared outside the lambda so that the code after the
                // execution strategy can read what the last attempt set.
                int userGroupId = 0;
                bool boxWasPurged = false;

                // An EF Core execution strategy may run the delegate again after a transient
                // failure, so the transaction is begun inside the delegate and each attempt gets a
                // fresh one.
                await ObdenixDatabase.Context.Database.CreateExecutionStrategy().ExecuteAsync(async () =>
                {
                    var transaction = await ObdenixDatabase.Context.Database.BeginTransactionAsync();

                    try
                    {
                        userGroupId = (await ObdenixDatabase.Users.GetUserGroupIDAsync(Session.UserID));

                        UserGroupBox userGroupBox =
                            await ObdenixDatabase.UserGroupBoxRepository.FirstOrDefaultAsync(p => p.BoxId == boxId && p.UserGroupId == userGroupId);

                        // This reads BoxGroupId from the link row before it is removed, because
                        // the group check below needs it. If the user's group has no link to this
                        // box, userGroupBox is null and this line throws into the outer catch.
                        int boxGroupId = userGroupBox.BoxGroupId;

                        ObdenixDatabase.UserGroupBoxRepository.Remove(userGroupBox);
                        // The removal is saved before the check below because that query runs
                        // against the database. An unsaved delete would still be found as a
                        // remaining link.
                        await ObdenixDatabase.SaveChangesAsync();

                        #region delete devicegroup if no other boxes are using this devicegroup

                        // The box group is dropped only when no other link in the same user group
                        // still uses it. Example: user group 7 has boxes 10 and 11, both in box
                        // group 3. Deleting 10 leaves 11's link, so group 3 stays. Deleting 11
                        // afterwards finds no link, so group 3 is removed.
                        if (await ObdenixDatabase.UserGroupBoxRepository.FirstOrDefaultAsync(p => p.BoxGroupId == boxGroupId && p.UserGroupId == userGroupId) == null)
                        {
                            BoxGroup dgroup = await ObdenixDatabase.BoxGroups.FirstOrDefaultAsync(p => p.BoxGroupId == boxGroupId);
                            ObdenixDatabase.BoxGroups.Remove(dgroup);
                            await ObdenixDatabase.SaveChangesAsync();
                        }

                        #endregion

                        // The boolean result decides two things. It decides whether cloud ids are
                        // reconciled for a box that still exists, and whether the box is removed
                        // from the in-memory pool after the commit.
                        var orphanCheckResult = await ObdenixDatabase.Boxes.PurgeBoxIfOrphanedAsync(boxId);
                        boxWasPurged = orphanCheckResult;

                        if (!boxWasPurged)
                        {
                            await ObdenixDatabase.Boxes.ReconcileOrgCloudIdsAsync(boxId);
                        }

                        await transaction.CommitAsync();
                    }
                    finally
                    {
                        // If any step throws before CommitAsync, the transaction is disposed
                        // without a commit, so EF Core rolls it back. The exception then leaves
                        // the strategy and reaches the outer catch.
                        await transaction.DisposeAsync();
                    }
                });

                if (boxWasPurged)
                {
                    // The pool entry is removed only for a purged box and only after the commit,
                    // so a rolled-back delete leaves the pool as it was.
                    ObdenixBoxesPool.RemoveBox(boxId);
                }

                // The notification goes to the user group whether or not the box row itself was
                // purged.
                await _signalrBoxOverviewNotificationService.SendBoxDeleteNotificationAsync(userGroupId, box.BoxId);

                return new ResponseResult();
            }
            else
            {
                return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("_General_BoxCouldNotBeFound") });
            }
        }
        catch (Exception ex)
        {
            // Any failure is logged with its stack trace and returned to the caller as an error
            // result that carries the exception message.
            Log.Error(ex, ex.Message);
            return new ResponseResult(errors: new List<string>() { ex.Message });
        }
    }

    /// <summary>
    /// Unlike most methods here, this one has no try/catch, so exceptions from the database or the
    /// box connection reach the caller. It maps each network the box reports into a response item.
    /// </summary>
    public async Task<ResponseResult> GetBoxWiFiAsync(int boxId)
    {
        // The returned group id is not used here.
        await ObdenixDatabase.Users.GetUserGroupIDAsync(Session.UserID);

        var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId);

        var userGroupBox = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxId, Session.UserID);

        // The box exists and belongs to the session user only when both rows are found; either
        // missing gives the same 404.
        if (box == null || userGroupBox == null)
        {
            return new ResponseResult(BoxNotFoundMessage, statusCode: 404);
        }

        var availableWifisResult = await ObdenixBoxConnection.GetBoxWiFiAsync(new BoxConnectionInfo(box, userGroupBox));

        BoxWiFiResponse boxWiFi = new BoxWiFiResponse();

        boxWiFi.AvailableNetworks = new List<BoxAvailableNetworkResponse>();

        // Every field is copied one-to-one from the connection model to the response model. If
        // Data or AvailableNetworks is null, this line throws.
        foreach (var item in availableWifisResult.Data.AvailableNetworks)
        {
            BoxAvailableNetworkResponse boxAvailableNetworkResponse = new BoxAvailableNetworkResponse()
            {
                Connected = item.Connected,
                Encryption = item.Encryption,
                KHz = item.KHz,
                Security = item.Security,
                Signal = item.Signal,
                Ssid = item.Ssid
            };

            boxWiFi.AvailableNetworks.Add(boxAvailableNetworkResponse);
        }

        return new ResponseResult<BoxWiFiResponse>(data: boxWiFi);
    }

    /// <summary>
    /// Get a box from the database
    /// </summary>
    /// <param name="boxId"></param>
    /// <returns></returns>
    public async Task<ResponseResult<Box>> GetBoxAsync(int boxId)
    {
        // An unknown id gives a result whose data is null, not an error result.
        var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId);

        return new ResponseResult<Box>(data: box);
    }

    /// <summary>
    /// Returns a bool result set to true when the box reports a successful Wi-Fi connection. An
    /// unknown box or a false reply gives a localized error. A box not linked to the user gives a
    /// 404.
    /// </summary>
    public async Task<ResponseResult> ConnectBoxWiFi(BoxConnectWiFiRequest boxConnectWiFiParams)
    {
        try
        {
            Box box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxConnectWiFiParams.BoxID);

            if (box != null)
            {
                var userGroupBox = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxConnectWiFiParams.BoxID, Session.UserID);

                if (userGroupBox == null)
                {
                    return new ResponseResult(BoxNotFoundMessage, statusCode: 404);
                }

                var result = await ObdenixBoxConnection.ConnectBoxWiFiAsync(new BoxConnectionInfo(box, userGroupBox), boxConnectWiFiParams.SSID, boxConnectWiFiParams.Password);

                // Data carries the box's own success flag. False becomes a localized error, not an
                // exception.
                if (!result.Data)
                {
                    return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("BoxBaseControllerHandler_BoxCouldNotBeConnectedToSelectedWifi") });
                }
            }
            else
            {
                return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("_General_BoxCouldNotBeFound") });
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult(errors: new List<string>() { ex.Message });
        }

        // This is reached only when the box was found, linked and reported success, because every
        // other path returned earlier.
        return new ResponseResult<bool>(data: true);
    }

    /// <summary>
    /// Works like ConnectBoxWiFi, but tells the box to drop its Wi-Fi connection and returns true
    /// when the box reports success.
    /// </summary>
    public async Task<ResponseResult> DisconnectBoxWiFi(int boxId)
    {
        try
        {
            Box box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId);

            if (box != null)
            {
                var userGroupBox = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxId, Session.UserID);

                if (userGroupBox == null)
                {
                    return new ResponseResult(BoxNotFoundMessage, statusCode: 404);
                }

                var result = await ObdenixBoxConnection.DisconnectBoxWiFiAsync(new BoxConnectionInfo(box, userGroupBox));

                if (!result.Data)
                {
                    return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("BoxBaseControllerHandler_BoxCouldNotBeDisconnectedFromWifi") });
                }
            }
            else
            {
                return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("_General_BoxCouldNotBeFound") });
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult(errors: new List<string>() { ex.Message });
        }

        return new ResponseResult<bool>(data: true);
    }

    public async Task<ResponseResult> Restart(int boxId)
    {
        try
        {
            Box box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId);

            if (box != null)
            {
                var userGroupBox = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxId, Session.UserID);

                if (userGroupBox == null)
                {
                    return new ResponseResult(BoxNotFoundMessage, statusCode: 404);
                }

                // The restart call's result is not inspected, so success here only means the call
                // returned without throwing.
                await ObdenixBoxConnection.RestartAsync(new BoxConnectionInfo(box, userGroupBox));
                     
                return new ResponseResult();
            }
            else
            {
                // An unknown box returns the restart-failure message, while an unlinked box
                // returns a 404.
                return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("BoxBaseControllerHandler_BoxCouldNotBeRestarted") });
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult(errors: new List<string>() { ex.Message });
        }
    }
    
    /// <summary>
    /// The box can be chosen by device id within a user group or by box id. Ownership is checked
    /// either against an explicit user group or against the session user's groups.
    /// </summary>
    public async Task<ResponseResult> GetBoxScreenshot(int? boxId = null, string deviceId = null, int? userGroupId = null)
    {
        try
        {
            Box box;
            
            // When deviceId is given it takes precedence, and boxId is ignored.
            if (deviceId != null)
            {
                box =  await ObdenixDatabase.Boxes.GetBoxByUserGroupAsync(deviceId, userGroupId);
            }
            else
            {
                box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId);
            }

            if (box == null)
            {
                return new ResponseResult(BoxNotFoundMessage, statusCode: 404);
            }

            UserGroupBox userGroupBox;
            
            // Without an explicit user group, the session user decides access. With one, the link
            // is looked up for that group directly.
            if (!userGroupId.HasValue)
            {
                userGroupBox = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(box.BoxId, Session.UserID);
            }
            else
            {
                userGroupBox = await this.ObdenixDatabase.UserGroupRepository.GetUserGroupBoxByUserGroupAsync(box.BoxId, userGroupId.Value);
            }
            
            if (userGroupBox == null)
            {
                return new ResponseResult(BoxNotFoundMessage, statusCode: 404);
            }

            var data = await ObdenixBoxConnection.TakeScreenshotAsync(new BoxConnectionInfo(box, userGroupBox));

            // A null or zero-length capture counts as failure, and nothing is stored.
            if (data != null && data.Length != 0)
            {
                string imageBase64String = Convert.ToBase64String(data);

                // The same Base64 string is saved on the box record and returned, so the stored
                // and returned screenshots match.
                await ObdenixDatabase.Boxes.SaveBoxScreenshotAsync(box.BoxId, imageBase64String);

                return new ResponseResult<string>(data: imageBase64String);
            }
            else
            {
                return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("_General_BoxDidNotFound") });
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult(errors: new List<string>() { ex.Message });
        }
    }

    /// <summary>
    /// Returns the properties, hardware key and license type of the box
    /// </summary>
    /// <param name="boxId"></param>
    /// <returns></returns>
    public async Task<ResponseResult> GetBoxProperties(int boxId)
    {
        try
        {
            // Builds the response from three box calls: the property list, the network connections
            // that give the hardware key, and the box info that decodes the license.
            Box box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxId);
            var userGroupBox = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxId, Session.UserID);

            if (box == null || userGroupBox == null)
            {
                return new ResponseResult(BoxNotFoundMessage, statusCode: 404);
            }

            var result = await ObdenixBoxConnection.GetBoxPropertiesAsync(new BoxConnectionInfo(box, userGroupBox));

            if (result != null)
            {
                BoxPropertyResponse boxPropertyResponse = new BoxPropertyResponse()
                {
                    Properties = new List<BoxPropertyItemResponse>()
                };

                var connections = await ObdenixBoxConnection.GetConnectionsAsync(new BoxConnectionInfo(box, userGroupBox));

                if (connections?.Data != null)
                {
                    // The hardware key comes from the physical addresses of all reported
                    // connections. If the connections call returns no data, HardwareKey stays
                    // unset.
                    var id = LicenseHelper.GetLicenseId(connections.Data.Select(a => a.PhysicalAddress).ToList());
                    boxPropertyResponse.HardwareKey = id;
                }

                // Each property keeps its Editable flag, so the caller can tell which values may
                // be changed.
                foreach (var item in result.Data)
                {
                    var boxPropertyItemResponse = new BoxPropertyItemResponse()
                    {
                        Editable = item.Editable,
                        Name = item.Name,
                        Value = item.Value
                    };

                    boxPropertyResponse.Properties.Add(boxPropertyItemResponse);
                }

                // get license information
                var licenseString = boxPropertyResponse.Properties.FirstOrDefault(r => r.Name == "License")?.Value;
                // License decoding runs only when a property named exactly "License" exists, since
                // this match is case-sensitive. The box info call is skipped otherwise.
                if (licenseString != null)
                {
                    var description = await ObdenixBoxConnection.GetBoxInfoAsync(new BoxConnectionInfo(box, userGroupBox));
                    if (description?.Data != null)
                    {
                        var license = LicenseHelper.GetLicense(description?.Data.PhysicalAddresses, description?.Data.RuntimeVersion, licenseString);
                        // LicenseType is the string form of whatever GetLicense returns, so a null
                        // license gives an empty string.
                        boxPropertyResponse.LicenseType = $"{license}";
                    }
                }

                return new ResponseResult<BoxPropertyResponse>(data: boxPropertyResponse);
            }
            else
            {
                return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("_General_BoxDidNotFound") });
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult(errors: new List<string>() { ex.Message });
        }
    }

    /// <summary>
    /// Writes the requested license and box id into the box's own property list, then saves the
    /// whole list back to the box as environment variables.
    /// </summary>
    public async Task<ResponseResult> SaveBoxIdAndLicenseAsync(BoxSaveBoxIdAndLicenseRequest boxSaveBoxIdAndLicenseRequest)
    {
        try
        {
            var box = await ObdenixDatabase.Boxes.FirstOrDefaultAsync(p => p.BoxId == boxSaveBoxIdAndLicenseRequest.BoxID);
            var userGroupBox = await ObdenixDatabase.UserGroupRepository.GetUserGroupBoxAsync(boxSaveBoxIdAndLicenseRequest.BoxID, Session.UserID);

            if (box == null || userGroupBox == null)
            {
                return new ResponseResult(BoxNotFoundMessage, statusCode: 404);
            }

            // Both values must have non-whitespace text. This check runs before any call to the
            // box, so a bad request never reaches the device.
            if (string.IsNullOrWhiteSpace(boxSaveBoxIdAndLicenseRequest.BoxIdValue) ||
                string.IsNullOrWhiteSpace(boxSaveBoxIdAndLicenseRequest.License))
            {
                return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("BoxBaseControllerHandler_ThePropertyNameMustNotBeEmpty") });
            }

            var result = await ObdenixBoxConnection.GetBoxPropertiesAsync(new BoxConnectionInfo(box, userGroupBox));

            if (result?.Data != null)
            {
                // Names are compared in lowercase, so "License" and "LICENSE" both match. The
                // variable boxIdProperty holds the "license" property and receives the request's
                // License. licenseProperty holds the "boxid" property and receives BoxIdValue.
                var boxIdProperty = result.Data.FirstOrDefault(r => r.Name.ToLowerInvariant() == "license");
                var licenseProperty = result.Data.FirstOrDefault(r => r.Name.ToLowerInvariant() == "boxid");

                // Both properties must exist before either one is changed, so the box is never
                // sent a half-updated pair.
                if (boxIdProperty == null || licenseProperty == null)
                {
                    return new ResponseResult(errors: new List<string> { "The BoxId or License property could not be found on the box" });
                }

                boxIdProperty.Value = boxSaveBoxIdAndLicenseRequest.License;
                licenseProperty.Value = boxSaveBoxIdAndLicenseRequest.BoxIdValue;
                
                // The full property list is sent back, including values that did not change, with
                // the two new values written into the fetched objects.
                await ObdenixBoxConnection.SavePropertiesAsEnvironmentVariableAsync(result.Data, new BoxConnectionInfo(box, userGroupBox));

                return new ResponseResult();
            }
            else
            {
                return new ResponseResult(errors: new List<string>() { ResourcesHelper.GetValue("_General_BoxDidNotFound") });
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, ex.Message);
            return new ResponseResult(errors: new List<string>() { ex.Message });
        }
    }
}
