/*
 * Turns a pending box trust request into a trusted box linked to a user group, then probes the box
 * over the network to fill in its details. Database work runs first: the box row is found or
 * created, its keys are taken from the request, and the user-group link and permission flags are
 * created or overwritten. Network calls follow, using the request's address or name: the channel
 * encryption is probed, the hostname is looked up if needed, and the box info is read. The trust
 * request is removed and saved last, new boxes are added to the pool, and the list cache is
 * cleared. Every exception type is turned into a ResponseResult that carries an error message
 * rather than being rethrown.
 */
using System.Net;
using System.Security.Cryptography;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.BoxConnection.Exceptions;
using Obdenix.HUB.BoxConnection.Helpers;
using Obdenix.HUB.BoxConnection.Models;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Data.Repositories;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;

namespace Obdenix.HUB.BLL.Services;

public abstract partial class BoxBaseService
{
    #region AuthenticateBox

    /// <summary>
    /// Returns an empty ResponseResult on success, and an error result otherwise. A null or empty
    /// permission list is rejected before any database or network access.
    /// </summary>
    protected async Task<ResponseResult> AuthenticateBox(int boxTrustRequestId, int userGroupId, List<string> permissions)
    {
        try
        {
            if (permissions is null || permissions.Count == 0)
                return new ResponseResult("At least one permission is required");
            // The scope supplies a database service for this call only and is disposed when the
            // method returns.
            using var scope = _serviceProvider.CreateScope();
            var obdenixHUBDatabase = scope.ServiceProvider.GetService<IObdenixHUBDatabase>();
            var isTrustRequestRemoved = false;
            var isBoxRegistered = false;

            var boxTrustRequest = await obdenixHUBDatabase.BoxTrustRequestRepository.FirstOrDefaultAsync(r => r.BoxTrustRequestsId == boxTrustRequestId);

            // Device IDs are compared in lower case, so "ABC" and "abc" find the same box.
            var box = await obdenixHUBDatabase.Boxes.FirstOrDefaultAsync(p => p.DeviceID.ToLower() == boxTrustRequest.DeviceId.ToLower());
            // A new box takes its keys from the request; an existing box has its keys replaced and
            // is marked trusted again.
            if (box is null)
            {
                box = new Box
                {
                    DeviceID = boxTrustRequest.DeviceId,
                    IsHubAuthTrusted = true,
                    JwtPrivateKey = boxTrustRequest.JwtPrivateKey,
                    JwtPublicKey = boxTrustRequest.JwtPublicKey,
                };
                await obdenixHUBDatabase.Boxes.AddAsync(box);
                // This flag decides three later steps: how the group link is attached, whether
                // name and screenshot are stored, and whether the box joins the pool.
                isBoxRegistered = true;
            }
            else
            {
                box.JwtPrivateKey = boxTrustRequest.JwtPrivateKey;
                box.JwtPublicKey = boxTrustRequest.JwtPublicKey;
                box.IsHubAuthTrusted = true;
            }

            // Create new usergroupbox
            UserGroupBox? existingUserGroupBox = await obdenixHUBDatabase.UserGroupBoxRepository.FirstOrDefaultAsync(p => p.BoxId == box.BoxId && p.UserGroupId == userGroupId);
            if (existingUserGroupBox is null)
            {
                // The link's BoxGroupId comes from the group returned by
                // GetOrCreateUserDefaultGroupAsync for this user group.
                UserGroupBox? userGroupBox = new UserGroupBox()
                {
                    UserGroupId = userGroupId,
                    BoxGroupId = (await obdenixHUBDatabase.UserGroupRepository.GetOrCreateUserDefaultGroupAsync(userGroupId)).BoxGroupId,
                };

                // A box added in this call has no BoxId until it is saved, so it is linked through
                // the navigation property. An existing box is linked by its key.
                if (isBoxRegistered)
                    userGroupBox.Box = box;
                else
                    userGroupBox.BoxId = box.BoxId;

                var boxPermissionNew = CreateBoxPermission(permissions);
                // The new permission is tied to the unsaved link through navigation, so both rows
                // are saved together.
                boxPermissionNew.UserGroupBox = userGroupBox;
                await obdenixHUBDatabase.BoxPermissionRepository.AddAsync(boxPermissionNew);
                await obdenixHUBDatabase.UserGroupBoxRepository.AddAsync(userGroupBox);
            }
            else
            {
                // get existing UserGroupBoxPermission
                BoxPermission? boxPermission = await obdenixHUBDatabase.BoxPermissionRepository.FirstOrDefaultAsync(p => p.UserGroupBoxId == existingUserGroupBox.UserGroupBoxId);
                // If a link exists but has no permission row, one is created from the requested
                // list.
                if (boxPermission is null)
                {
                    // it should not happen, but overcome errors
                    boxPermission = CreateBoxPermission(permissions);
                    boxPermission.UserGroupBoxId = existingUserGroupBox.UserGroupBoxId;
                    await obdenixHUBDatabase.BoxPermissionRepository.AddAsync(boxPermission);
                }
                else
                {
                    // Flags are rebuilt from the list and copied one by one onto the tracked row,
                    // so the existing permission is updated in place rather than replaced.
                    var boxPermissionTracking = CreateBoxPermission(permissions);
                    boxPermission.ManageUsers = boxPermissionTracking.ManageUsers;
                    boxPermission.ManageLogs = boxPermissionTracking.ManageLogs;
                    boxPermission.ManageApplications = boxPermissionTracking.ManageApplications;
                    boxPermission.ReadData = boxPermissionTracking.ReadData;
                    boxPermission.WriteData = boxPermissionTracking.WriteData;
                    boxPermission.SetProperties = boxPermissionTracking.SetProperties;
                    boxPermission.SetResources = boxPermissionTracking.SetResources;
                    boxPermission.TakeScreenshot = boxPermissionTracking.TakeScreenshot;
                    boxPermission.SystemSettings = boxPermissionTracking.SystemSettings;
                    boxPermission.AllowCloudCommunication = boxPermissionTracking.AllowCloudCommunication;
                }
            }

            // Retrieve Box Info
#nullable enable
            string? boxId = boxTrustRequest.IpAddress ?? boxTrustRequest.Name;
            // The request's IP address is used if present, otherwise its name. The value must
            // parse as a hostname or IP address, or the call ends with a validation error.
            if (!BoxHelper.IsHostnameOrIpAddress(boxId, out IPAddress? ipAddress))
                return new ResponseResult(null, new List<string>(1) { ResourcesHelper.GetValue("BoxControllerHandler_TheDeviceNameOrIPAddressIsNotValid") });

            var boxHostname = ipAddress is null ? boxId : null;
            var boxIPAddress = ipAddress?.ToString();
            if (!string.IsNullOrWhiteSpace(boxHostname) &&
                string.IsNullOrWhiteSpace(boxIPAddress))
                boxIPAddress = await BoxHelper.GetIpAddressAsync(boxHostname);

            // This first connection assumes no encryption, because it is only used to ask whether
            // the channel is encrypted.
            var boxConnectionInfo = new BoxConnectionInfo(boxHostname, boxIPAddress, connectionEncrypted: false, boxTrustRequest.JwtPrivateKey, isHubAuthTrusted: true, boxId: box.BoxId);

            var connectionEncryted = await ObdenixBoxConnection.GetChannelEncryptionInfoAsync(boxConnectionInfo);

            // if no hostname is known, attempt to get name by found IP Address
            if ((string.IsNullOrWhiteSpace(boxHostname) || boxHostname.Equals(boxIPAddress, StringComparison.InvariantCulture)) && !string.IsNullOrWhiteSpace(boxIPAddress))
            {
                // When only an IP is known, or the hostname equals the IP, the box is asked for
                // its own name. The IP is passed as both host and address.
                var sbsHost = await ObdenixBoxConnection.GetHostnameAsyncAsync(new BoxConnectionInfo(boxIPAddress, boxIPAddress, connectionEncrypted: connectionEncryted, boxTrustRequest.JwtPrivateKey, isHubAuthTrusted: true, boxId: box.BoxId));
                string? name = sbsHost.Data;
                if (name is not null)
                    boxHostname = name;
            }

            // The connection is rebuilt with the real encryption flag and any hostname discovered
            // above.
            boxConnectionInfo = new BoxConnectionInfo(boxHostname, boxIPAddress, connectionEncrypted: connectionEncryted, boxTrustRequest.JwtPrivateKey, isHubAuthTrusted: true, boxId: box.BoxId);
            var boxInfoResult = await ObdenixBoxConnection.GetBoxInfoAsync(boxConnectionInfo);

            // Only new boxes get their name and physical addresses stored. Existing boxes have
            // just their version, branch, IP and encryption flag refreshed.
            if (isBoxRegistered)
            {
                box.Name = boxHostname;
                box.RuntimeVersion = boxInfoResult.Data!.RuntimeVersion;
                box.RuntimeBranch = boxInfoResult.Data!.BranchName;
                box.ConnectionEncrypted = connectionEncryted;
                box.IPAddress = boxIPAddress;
                box.PhysicalAddresses = boxInfoResult.Data!.PhysicalAddresses;
                // The screenshot is best-effort: any failure inside this block is swallowed, and
                // registration still succeeds.
                try
                {
                    boxConnectionInfo = new BoxConnectionInfo(boxHostname, boxIPAddress, connectionEncryted, boxTrustRequest.JwtPrivateKey, true, boxId: box.BoxId);
                    var screenShot = await ObdenixBoxConnection.TakeScreenshotAsync(boxConnectionInfo);
                    if (screenShot != null && screenShot.Length > 0)
                    {
                        string base64Image = Convert.ToBase64String(screenShot);
                        // No save happens before this point, so this SaveChangesAsync call also
                        // carries the box and permission edits. The flag stops the request from
                        // being removed a second time below.
                        obdenixHUBDatabase.BoxTrustRequestRepository.Remove(boxTrustRequest);
                        await obdenixHUBDatabase.SaveChangesAsync();
                        isTrustRequestRemoved = true;
                        await obdenixHUBDatabase.Boxes.SaveBoxScreenshotAsync(box.BoxId, base64Image);
                    }
                }
                catch { }
            }
            else
            {
                box.RuntimeVersion = boxInfoResult.Data!.RuntimeVersion;
                box.RuntimeBranch = boxInfoResult.Data!.BranchName;
                box.IPAddress = boxIPAddress;
                box.ConnectionEncrypted = connectionEncryted;
            }

            // This covers existing boxes and new boxes whose screenshot was empty or failed.
            if (!isTrustRequestRemoved)
            {
                obdenixHUBDatabase.BoxTrustRequestRepository.Remove(boxTrustRequest);
                await obdenixHUBDatabase.SaveChangesAsync();
            }

            // Only boxes created in this call are added to the pool.
            if (isBoxRegistered)
                ObdenixBoxesPool.AddNewBox(box);

            await ClearListCacheAsync();

            return new ResponseResult();
#nullable disable
        }
        catch (BoxUnauthorizedException)
        {
            // An authorization failure from the box is reported as an invalid token.
            return new ResponseResult(null, new List<string>(1) { "Invalid access token!" });
        }
        catch (System.Net.Sockets.SocketException e)
        {
            Log.Error(e, e.Message);
            // A DNS miss gets a localized message; any other socket error returns its raw message.
            if (e.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound)
                return new ResponseResult(null, new List<string>(1) { ResourcesHelper.GetValue("BoxControllerHandler_HostNotFound") });

            return new ResponseResult(null, new List<string>(1) { e.Message });
        }
        catch (HttpRequestException httpEx)
        {
            Log.Error(httpEx, httpEx.Message);
            // Any HTTP failure is reported as a failure to connect to the hostname or IP.
            return new ResponseResult(null, new List<string>(1) { ResourcesHelper.GetValue("BoxControllerHandler_CannotConnectToHostnameOrIPAddress") });
        }
        catch (Exception e)
        {
            // Any other error is logged and its message returned.
            Log.Error(e, e.Message);
            return new ResponseResult(null, new List<string>(1) { e.Message });
        }
    }

    #endregion AuthenticateBox
}
