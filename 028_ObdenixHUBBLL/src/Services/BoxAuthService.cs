/*
 * Manages the trust relationship between the hub and boxes, and issues tokens that let a box act
 * for a user group. JoinHub checks its input and connects to the live box with the given
 * credentials to learn the channel encryption, the user's role and the box description. It then
 * matches the box against stored boxes with the same device id by comparing physical addresses. A
 * matched box is marked trusted with newly generated RSA keys and permission rows; an unmatched
 * box gets a pending trust request instead. LeaveHub follows the same path in reverse, and token
 * issuance and refresh both pair a box-signed access token with a six-month refresh token.
 */
using HttpCodes = System.Net.HttpStatusCode;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Data;
using Obdenix.HUB.Web.Common.DTO;
using System;
using System.Threading.Tasks;
using System.Linq;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.BoxConnection.Models;
using System.Net;
using Obdenix.HUB.BoxConnection.Helpers;
using Obdenix.HUB.BoxConnection.Shared.Models;
using System.Collections.Generic;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.BLL.DTO.Request.ExternalApi;
using Obdenix.HUB.BLL.DTO.Response.ExternalAPI;
using Obdenix.HUB.Data.Repositories;
using Obdenix.HUB.Data.Common.Helpers;

namespace Obdenix.HUB.BLL.Services
{
    /// <summary>
    /// The request methods run their work inside a try block that logs any exception with Serilog
    /// and returns its message in a ResponseResult, so callers read failures from the result
    /// instead of catching exceptions.
    /// </summary>
    public class BoxAuthService : BaseService, IBoxAuthService
    {
        #region Services
        private readonly IObdenixHUBDatabase _obdenixDatabase;
        /// <summary>
        /// Supplies the current caller's UserId, which is used to attach trust requests,
        /// permissions and refresh tokens to that user. It also generates and validates box tokens.
        /// </summary>
        private readonly IJwtService _jwtService;
        /// <summary>
        /// Client for every live call to a box: encryption probing, role lookup and box
        /// description.
        /// </summary>
        private readonly ObdenixBoxConnection _obdenixBoxConnection;
        #endregion
        public BoxAuthService(IObdenixHUBDatabase obdenixDatabase,
            IJwtService jwtService,
            ObdenixBoxConnection obdenixBoxConnection)
        {
            _obdenixDatabase = obdenixDatabase;
            _jwtService = jwtService;
            _obdenixBoxConnection = obdenixBoxConnection;
        }
        #region RequestMethods
        /// <summary>
        /// Trust is only established after the live box confirms that the credentials can manage
        /// users, so a stored record alone is never enough to trust a box.
        /// </summary>
        public async Task<ResponseResult<object>> JoinHub(string boxId, string userName, string password, string hostnameOrIPAddress)
        {
            #region Parameter validation
            // Later steps treat a null out value as meaning the input was a host name rather than
            // an address, and that choice decides how the box is reached.
            if(!BoxHelper.IsHostnameOrIpAddress(hostnameOrIPAddress, out var hostnameAsIpAddress))
            {
                return new ResponseResult<object>(null, new List<string> { "The hostname and IP address cannot be empty." }, null, (int)HttpCodes.BadRequest);
            }
            if(string.IsNullOrWhiteSpace(boxId))
            {
                return new ResponseResult<object>("The boxId cannot be empty.");
            }
            if(string.IsNullOrWhiteSpace(userName))
            {
                return new ResponseResult<object>(null, new List<string> { ResourcesHelper.GetValue("_General_TheUsernameMustBeDefined") }, null, (int)HttpCodes.BadRequest); ;
            }
            if(string.IsNullOrWhiteSpace(password))
            {
                return new ResponseResult<object>(null, new List<string> { ResourcesHelper.GetValue("_General_ThePasswordMustBeDefined") }, null, (int)HttpCodes.BadRequest); ;
            }
            #endregion
            try
            {
                // Loaded before any box contact. The ToLower comparison makes the match
                // case-insensitive, so "Box-A" and "box-a" both match, and several rows may come
                // back.
                var boxesWithSameDeviceId = await _obdenixDatabase.Boxes.FindAsync(b => b.DeviceID.ToLower() == boxId.ToLower());
                string boxDeviceId = null;
                Box existingBox = null;
                ConnectionResult<BoxRole> roleResult;
                BoxDescription boxDesc;
                try
                {
                    boxDeviceId = hostnameAsIpAddress is null ? hostnameOrIPAddress : null;
                    string hostnameOrIpAddressAsString = hostnameAsIpAddress?.ToString();
                    if(!string.IsNullOrWhiteSpace(boxDeviceId) && string.IsNullOrWhiteSpace(hostnameOrIpAddressAsString))
                    {
                        hostnameOrIpAddressAsString = await BoxHelper.GetIpAddressAsync(boxDeviceId);
                    }
                    var encryptionBoxConnectionInfo = new BoxConnectionInfo(boxDeviceId, hostnameOrIpAddressAsString, userName, password);
                    // This first connection info has no encryption flag and serves only to ask
                    // whether the channel is encrypted. The second is built with that answer so
                    // the role and description calls use the right channel.
                    bool? isEncrypted = await _obdenixBoxConnection.GetChannelEncryptionInfoAsync(encryptionBoxConnectionInfo);
                    var connectionInfo = new BoxConnectionInfo(boxDeviceId, hostnameOrIpAddressAsString, userName, password, isEncrypted);
                    roleResult = await _obdenixBoxConnection.GetBoxUserRoleAsync(connectionInfo);
                    boxDesc = (await _obdenixBoxConnection.GetBoxInfoAsync(connectionInfo)).Data;
                    // Replaces the caller's input with the host name the box reports about itself,
                    // so a new trust request is named after the box's own view of itself.
                    boxDeviceId = boxDesc.HostName;
                    // Checked only after both box calls succeed. The early return sits inside the
                    // try block, so it is not turned into the "unreachable" result below.
                    if(!roleResult.Data.CanManageUsers)
                    {
                        return new ResponseResult<object>("The box's credentials lack the necessary permissions to establish trust", null, null, (int)HttpCodes.Forbidden);
                    }
                }
                catch(Exception)
                {
                    // Any failure in probing, role lookup or description, including a missing Data
                    // payload, is reported as an unreachable box with status 400.
                    return new ResponseResult<object>("The box you are trying to trust is unreachable", null, null, (int)HttpCodes.BadRequest);
                }
                #region check whether a known box with the same device id is the same physical box
                // Each stored box with this device id is contacted with its own stored
                // credentials, and the first one whose physical addresses equal the live box's
                // becomes existingBox. Boxes that fail to answer are skipped by the empty catch.
                if(boxesWithSameDeviceId.Count > 0)
                {
                    foreach(var b in boxesWithSameDeviceId)
                    {
                        var conInfo = new BoxConnectionInfo(b.Name, b.IPAddress, b.Username, b.Password, b.ConnectionEncrypted, b.JwtPrivateKey, b.IsHubAuthTrusted, b.BoxId, null, true, b.IsWindowsAdminUser.GetValueOrDefault());
                        try
                        {
                            var res = await _obdenixBoxConnection.GetBoxInfoAsync(conInfo);
                            var boxInfo = res.Data;
                            if(boxDesc.PhysicalAddresses == boxInfo.PhysicalAddresses)
                            {
                                existingBox = b;
                                break;
                            }
                        }
                        catch
                        {

                        }
                    }
                    // A device id that exists in the hub but cannot be verified blocks both
                    // trusting the box and creating a request, so the same id cannot be claimed by
                    // a different device.
                    if(existingBox is null)
                    {
                        string boxIdentifierName = "BoxId";
                        return new ResponseResult<object>("In the hub, there is a box with the provided " + boxIdentifierName + " that you are trying to trust. However, the hub could not connect to the box to verify if it is the same one. Please check the box's connection from the hub!", null, null, (int)HttpCodes.BadRequest);
                    }
                }
                #endregion
                //regenerate keys
                var boxSecretKey = Convert.FromBase64String(CryptoHelper.BoxKeysEncryptionKey);
                // The key and IV are base64-decoded from CryptoHelper, and a fresh RSA pair is
                // made on every call. Both halves are encrypted with the same key and IV before
                // storage, and the pair is discarded if an early return follows.
                var boxSecretInitVector = Convert.FromBase64String(CryptoHelper.BoxKeysEncryptionIv);
                var keys = CryptoHelper.GenerateRsaKeys();
                var privateKey = CryptoHelper.EncryptBytes(keys.private_key, boxSecretKey, boxSecretInitVector);
                var publicKey = CryptoHelper.EncryptBytes(keys.public_key, boxSecretKey, boxSecretInitVector);
                if(existingBox != null)
                {
                    // Rejected before any change is made, so nothing is saved for a box that is
                    // already trusted.
                    if(existingBox.IsHubAuthTrusted)
                    {
                        return new ResponseResult<object>("The box has already been trusted. You can add it to your user group and manage permissions.", null, null, (int)HttpCodes.BadRequest);
                    }
                    existingBox.IsHubAuthTrusted = true;
                    existingBox.JwtPrivateKey = privateKey;
                    existingBox.JwtPublicKey = publicKey;
                    // Only links between a user group and this box that have no permission row yet
                    // are given one. Links that already have permissions keep them.
                    var boxesAttachedToUserGroup = (await _obdenixDatabase.UserGroupBoxRepository.GetAllAsync(b => b.BoxId == existingBox.BoxId && b.BoxPermission == null)).ToList();
                    // Only the first group membership found for the current caller is used to
                    // decide which link gets the box role flags.
                    var userGroup = (await _obdenixDatabase.UserGroupUserRepository.FirstOrDefaultAsync(u => u.UserId == _jwtService.UserId));
                    foreach(var boxAttachedToUserGroup in boxesAttachedToUserGroup)
                    {
                        // By default a link gets only TakeScreenshot. The link matching the
                        // joining username in the caller's group instead copies every flag from
                        // the box role, so TakeScreenshot can become false there, and
                        // ManageApplications comes from CanManageVisualizations.
                        var boxPermission = new BoxPermission { UserGroupBoxId = boxAttachedToUserGroup.UserGroupBoxId, TakeScreenshot = true };
                        if(boxAttachedToUserGroup.Username == userName && boxAttachedToUserGroup.UserGroupId == userGroup.UserGroupId)
                        {
                            boxPermission.ManageUsers = roleResult.Data.CanManageUsers;
                            boxPermission.ManageLogs = roleResult.Data.CanManageLogs;
                            boxPermission.ManageApplications = roleResult.Data.CanManageVisualizations;
                            boxPermission.ReadData = roleResult.Data.CanReadData;
                            boxPermission.WriteData = roleResult.Data.CanWriteData;
                            boxPermission.SetProperties = roleResult.Data.CanSetProperties;
                            boxPermission.SetResources = roleResult.Data.CanSetResources;
                            boxPermission.TakeScreenshot = roleResult.Data.CanTakeScreenshot;
                            boxPermission.SystemSettings = roleResult.Data.CanSetSystemSettings;
                            boxPermission.AllowCloudCommunication = roleResult.Data.CanUseCloudCommunication;
                        }
                        await _obdenixDatabase.BoxPermissionRepository.AddAsync(boxPermission);
                    }
                }
                else
                {
                    
                    // Pending requests are matched by device id, case-insensitively, so a second
                    // request for the same box is refused instead of creating a duplicate.
                    var boxTrustRequestFromLatestBox = await _obdenixDatabase.BoxTrustRequestRepository.FirstOrDefaultAsync(b => b.DeviceId.ToLower() == boxId.ToLower());
                    if(boxTrustRequestFromLatestBox != null)
                    {
                        return new ResponseResult<object>("This box has already been requested to become hub trusted and is currently in the waiting process.", null, null, (int)HttpCodes.BadRequest);
                    }
                    // IpAddress is stored only when the caller passed an address. For host name
                    // input it stays null even though a resolved address was used to connect. Name
                    // is the host name the box reported.
                    BoxTrustRequest box = new BoxTrustRequest
                    {
                        Name = boxDeviceId,
                        IpAddress = hostnameAsIpAddress?.ToString(),
                        DeviceId = boxId,
                        JwtPrivateKey = privateKey,
                        JwtPublicKey = publicKey,
                        UserId = _jwtService.UserId
                    };
                    await _obdenixDatabase.BoxTrustRequestRepository.AddAsync(box);
                }


                // One save commits either the trusted-box update with its new permission rows or
                // the new trust request.
                await _obdenixDatabase.SaveChangesAsync();
                // The public key is returned as base64 of the raw key bytes, while the stored
                // copies stay encrypted.
                return new ResponseResult<object>(null, null, new {publicKey = Convert.ToBase64String(keys.public_key)});
            }
            catch(Exception e)
            {
                Serilog.Log.Error(e, e.Message);
                return new ResponseResult<object>(e.Message);
            }
        }
        /// <summary>
        /// The caller proves rights either with a box access token or with box credentials. In both
        /// modes the live box must answer before the trust record is changed.
        /// </summary>
        public async Task<ResponseResult<object>> LeaveHub(string boxId, string userName, string password, string hostnameOrIPAddress, string boxAccessToken)
        {
            #region Parameter validation
            if(!BoxHelper.IsHostnameOrIpAddress(hostnameOrIPAddress, out var hostnameAsIpAddress))
            {
                return new ResponseResult<object>(null, new List<string> { "The hostname and IP address cannot be empty." }, null, (int)HttpCodes.BadRequest);
            }
            if(string.IsNullOrWhiteSpace(boxId))
            {
                return new ResponseResult<object>("The boxId cannot be empty.");
            }
            // Filled only from token validation. Later use reads Item1 as the validity flag, Item2
            // as the user group id and Item3 as the box id.
            var validateResult = default((bool, int, int)?);
            #endregion
            try
            {
                // With a token present, username and password are not required. Without one, both
                // must be given for the credential path.
                if(!string.IsNullOrEmpty(boxAccessToken))
                {
                    validateResult = (await _jwtService.ValidateBoxJwtToken(boxAccessToken));
                }
                else
                {
                    if(string.IsNullOrWhiteSpace(userName))
                    {
                        return new ResponseResult<object>(null, new List<string> { ResourcesHelper.GetValue("_General_TheUsernameMustBeDefined") }, null, (int)HttpCodes.BadRequest); ;
                    }
                    if(string.IsNullOrWhiteSpace(password))
                    {
                        return new ResponseResult<object>(null, new List<string> { ResourcesHelper.GetValue("_General_ThePasswordMustBeDefined") }, null, (int)HttpCodes.BadRequest); ;
                    }
                }
                var boxes = await _obdenixDatabase.Boxes.FindAsync(b => b.DeviceID.ToLower() == boxId.ToLower());
                Box existingBox = null;
                BoxDescription boxDesc;
                try
                {
                    string boxDeviceId = hostnameAsIpAddress is null ? hostnameOrIPAddress : null;
                    string hostnameOrIpAddressAsString = hostnameAsIpAddress?.ToString();
                    BoxConnectionInfo connectionInfo = null;
                    if(!string.IsNullOrWhiteSpace(boxDeviceId) && string.IsNullOrWhiteSpace(hostnameOrIpAddressAsString))
                    {
                        hostnameOrIpAddressAsString = await BoxHelper.GetIpAddressAsync(boxDeviceId);
                    }
                    // A token that is absent or fails validation sends the request down the
                    // credential branch below.
                    if(validateResult.HasValue && validateResult.Value.Item1)
                    {
                        // The token's group must hold a permission row for the token's box that
                        // includes ManageUsers. A missing row counts as a refusal.
                        var userGroupPermission = (await _obdenixDatabase.BoxPermissionRepository.FirstOrDefaultAsync(b => b.UserGroupBox.UserGroupId == validateResult.Value.Item2 && b.UserGroupBox.BoxId == validateResult.Value.Item3));
                        if(userGroupPermission is null || !userGroupPermission.ManageUsers)
                        {
                            return new ResponseResult<object>("The box's user group permissions lack the necessary 'ManageUsers' permission to leave the hub.", null, null, (int)HttpCodes.BadRequest);
                        }
                        var box = (await _obdenixDatabase.Boxes.FirstOrDefaultAsync(b => b.BoxId == validateResult.Value.Item3));
                        if(box is null)
                        {
                            return new ResponseResult<object>("The box corresponding to the ID provided in the access token could not be found in the hub.", null, null, (int)HttpCodes.BadRequest);
                        }
                        // Connects with the box's stored private key instead of a username and
                        // password. As in the credential path, it probes encryption with an
                        // unencrypted flag first and then rebuilds the connection info with the
                        // result.
                        var boxConnectionInfo = new BoxConnectionInfo(boxDeviceId, hostnameOrIpAddressAsString, false, box.JwtPrivateKey, true, box.BoxId, null, true);
                        bool? isEncrypted = await _obdenixBoxConnection.GetChannelEncryptionInfoAsync(boxConnectionInfo);
                        connectionInfo = new BoxConnectionInfo(boxDeviceId, hostnameOrIpAddressAsString, isEncrypted, box.JwtPrivateKey, true, box.BoxId, null, true);
                    }
                    else
                    {
                        var userEncryptionBoxConnectionInfo = new BoxConnectionInfo(boxDeviceId, hostnameOrIpAddressAsString, userName, password);
                        bool? isEncrypted = await _obdenixBoxConnection.GetChannelEncryptionInfoAsync(userEncryptionBoxConnectionInfo);
                        connectionInfo = new BoxConnectionInfo(boxDeviceId, hostnameOrIpAddressAsString, userName, password, isEncrypted);
                        // The credential path requires the same manage-users role that JoinHub
                        // requires.
                        var roleResult = await _obdenixBoxConnection.GetBoxUserRoleAsync(connectionInfo);
                        if(!roleResult.Data.CanManageUsers)
                        {
                            return new ResponseResult<object>("The box's credentials lack the necessary permissions to leave the hub.", null, null, (int)HttpCodes.Forbidden);
                        }
                    }
                    // The description is fetched through whichever connection info was built
                    // above. It supplies the physical addresses used for matching.
                    boxDesc = (await _obdenixBoxConnection.GetBoxInfoAsync(connectionInfo)).Data;
                }
                catch(Exception)
                {
                    return new ResponseResult<object>("The box you are trying to remove from the Hub Trusted is unreachable.", null, null, (int)HttpCodes.BadRequest);
                }
                // The same physical-address matching as in JoinHub, with an extra null check on
                // the stored box's description. An unverifiable match blocks the removal.
                if(boxes.Count > 0)
                {
                    foreach(var b in boxes)
                    {
                        var conInfo = new BoxConnectionInfo(b.Name, b.IPAddress, b.Username, b.Password, b.ConnectionEncrypted, b.JwtPrivateKey, b.IsHubAuthTrusted, b.BoxId, null, true, b.IsWindowsAdminUser.GetValueOrDefault());

                        try
                        {
                            var boxResult = await _obdenixBoxConnection.GetBoxInfoAsync(conInfo);
                            var boxInfo = boxResult.Data;

                            if (boxInfo != null && boxDesc.PhysicalAddresses == boxInfo.PhysicalAddresses)
                            {
                                existingBox = b;
                                break;
                            }
                        }
                        catch
                        {
                        }
                    }
                    if(existingBox is null)
                    {
                        string boxIdentifierName = "BoxId";
                        return new ResponseResult<object>("In the hub, there is a box with the provided " + boxIdentifierName + " that you are trying to remove from the Hub Trusted Auth."
                            + "However, the hub could not connect to the box to verify if it is the same one. "
                            + "Please check the box's connection from the hub!", null, null, (int)HttpCodes.BadRequest);
                    }
                }
                if(existingBox != null)
                {
                    // Only a trusted box can leave the hub. Clearing the flag and both keys stops
                    // further tokens from being issued for it, since issuance checks
                    // IsHubAuthTrusted, while its permission rows are left in place.
                    if(!existingBox.IsHubAuthTrusted)
                    {
                        return new ResponseResult<object>("The box is not trusted.", null, null, (int)HttpCodes.BadRequest);
                    }
                    existingBox.IsHubAuthTrusted = false;
                    existingBox.JwtPrivateKey = null;
                    existingBox.JwtPublicKey = null;
                }
                else
                {
                    // When no stored box matched, leaving means withdrawing any pending request.
                    // Every request with this device id is removed, not only the first one found.
                    var boxTrustRequestFromLatestBox = await _obdenixDatabase.BoxTrustRequestRepository.FirstOrDefaultAsync(b => b.DeviceId.ToLower() == boxId.ToLower());
                    if(boxTrustRequestFromLatestBox == null)
                        return new ResponseResult<object>("The box could not be found.", null, null, (int)HttpCodes.BadRequest);
                    //Remove all pending trust requests of that box.
                    await _obdenixDatabase.BoxTrustRequestRepository.RemoveRangeAsync(b => b.DeviceId.ToLower() == boxId.ToLower());
                }
                await _obdenixDatabase.SaveChangesAsync();
                // The Data payload is true on success. Each failure above returns before the save,
                // so nothing is saved on those paths.
                return new ResponseResult<object>(null, null, true);
            }
            catch(Exception e)
            {
                Serilog.Log.Error(e, e.Message);
                return new ResponseResult<object>(e.Message);
            }
        }
        /// <summary>
        /// Reads the database only and never contacts the box. It returns state 1 for trusted, 2
        /// for a pending request and 3 otherwise, and checks trust first, so a box with both a
        /// trusted row and a request reports 1.
        /// </summary>
        public async Task<ResponseResult<object>> CheckJoinHub(string boxId)
        {
            #region Parameter validation
            if (string.IsNullOrWhiteSpace(boxId))
            {
                return new ResponseResult<object>("The boxId cannot be empty.");
            }          
            #endregion
            try
            {
                var existingBox = (await _obdenixDatabase.Boxes.FirstOrDefaultAsync(b => b.DeviceID.ToLower() == boxId.ToLower() && b.IsHubAuthTrusted));

                if(existingBox != null)
                {
                    return new ResponseResult<object>(null, null, new { message = "The box is already trusted.", state = 1});
                }    
                var existingBoxTrustRequest = (await _obdenixDatabase.BoxTrustRequestRepository.FirstOrDefaultAsync(b => b.DeviceId.ToLower() == boxId.ToLower()));

                if(existingBoxTrustRequest != null)
                {
                    return new ResponseResult<object>(null, null, new { message = "The box is waiting to be trusted", state = 2 });
                }
                return new ResponseResult<object>(null, null, new { message = "The box is not trusted", state = 3 });
            }
            catch(Exception e)
            {
                Serilog.Log.Error(e, e.Message);
                return new ResponseResult<object>(e.Message);
            }
        }
        /// <summary>
        /// Access is proven in three steps. The caller must belong to the group named by the key,
        /// that group must be linked to the box, and the box must be hub trusted. The include loads
        /// Box so that its trust flag and private key can be read.
        /// </summary>
        public async Task<ResponseResult<BoxTokenResponse>> AuthenticateBoxAndIssueToken(int boxId, string userGroupKey)
        {
            #region Parameter validation
            if (string.IsNullOrWhiteSpace(userGroupKey))
            {
                return new ResponseResult<BoxTokenResponse>("The user group key cannot be empty.");
            }
            #endregion
            try
            {
                var userGroup = await _obdenixDatabase.UserGroupUserRepository.FirstOrDefaultAsync(u => u.UserGroup.Key == userGroupKey && u.UserId == _jwtService.UserId);
                if(userGroup == null)
                    return new ResponseResult<BoxTokenResponse>("The current user does not belong to the specified user group.", null, null, (int)HttpCodes.Forbidden);
                var boxUserGroupPair = await _obdenixDatabase.UserGroupBoxRepository.FirstOrDefaultAsync(b=>b.Box.BoxId == boxId && b.UserGroupId == userGroup.UserGroupId,i=>i.Box);
                if(boxUserGroupPair == null)
                    return new ResponseResult<BoxTokenResponse>("The box does not exist, or you do not have access to it within the specified user group.", null, null, (int)HttpCodes.Forbidden);
                if (!boxUserGroupPair.Box.IsHubAuthTrusted)
                {
                    return new ResponseResult<BoxTokenResponse>("The box is not trusted for Hub authentication!");
                }
                // Signs the access token with the box's stored private key for this group and box.
                BoxTokenResponse token = await GetBoxToken(boxUserGroupPair.Box.JwtPrivateKey, boxUserGroupPair.UserGroupId, boxId);
                return new ResponseResult<BoxTokenResponse>(null, null, token);
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, e.Message);
                return new ResponseResult<BoxTokenResponse>(e.Message);
            }
        }
        /// <summary>
        /// Exchanges a stored refresh token for a new access and refresh token pair.
        /// </summary>
        public async Task<ResponseResult> RefreshToken(string token)
        {
            #region Parameter validation
            if (string.IsNullOrWhiteSpace(token))
            {
                return new ResponseResult<BoxTokenResponse>("The token cannot be empty.");
            }
            #endregion
            try
            {
                var refreshTokenItem = await _obdenixDatabase.RefreshTokenRepository.FirstOrDefaultAsync(t => t.Token == token, t => t.User);
                // Tokens that are missing, revoked, past their UTC expiry or not tied to a box are
                // all rejected the same way.
                if(refreshTokenItem is null || refreshTokenItem.IsRevoked || refreshTokenItem.ExpiryDate < DateTime.UtcNow || refreshTokenItem.BoxId is null)
                    return new ResponseResult<bool>("Invalid or expired refresh token", null, false, (int)HttpCodes.BadRequest);

                // The box must still be linked to the group the token was issued for, and still be
                // trusted, so removing the link or leaving the hub stops refreshes.
                var box = await _obdenixDatabase.UserGroupRepository.GetUserGroupBoxByIdAsync(refreshTokenItem.BoxId.Value, refreshTokenItem.UserGroupId);
                if(box is null)
                    return new ResponseResult<BoxTokenResponse>("The refresh token is invalid because the box does not exist in the user group for which this refresh token was created", null, null, (int)HttpCodes.Forbidden);
                if (!box.Box.IsHubAuthTrusted)
                {
                    return new ResponseResult<BoxTokenResponse>("The box is not trusted for Hub authentication!");
                }
                var accessToken = _jwtService.GenerateBoxToken(box.Box.JwtPrivateKey, box.UserGroupId, refreshTokenItem.BoxId.Value);
                var refreshTokenValidUntil = DateTime.UtcNow.AddMonths(6);
                // The new refresh token is recorded for the user stored on the old token rather
                // than the current caller, and the old token's id is passed along.
                var refreshTokenRandomString = await _jwtService.AddRefreshToken(refreshTokenValidUntil, refreshTokenItem.UserId, refreshTokenItem.BoxId, refreshTokenItem.UserGroupId, refreshTokenItem.Id);
                // Carries the same four fields and timestamp format that GetBoxToken puts into
                // BoxTokenResponse.
                var newMultimediaMenuObject = new
                {
                    accessToken = accessToken.token,
                    accessTokenValidUntil = accessToken.validUntil.ToString("yyyy-MM-ddTHH:mm:ss.ff"),
                    refreshToken = refreshTokenRandomString,
                    refreshTokenValidUntil = refreshTokenValidUntil.ToString("yyyy-MM-ddTHH:mm:ss.ff")
                };
                return new ResponseResult<object>(null, null, newMultimediaMenuObject);
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, e.Message);
                return new ResponseResult<TokenResponse>(e.Message);
            }
        }
        #endregion
        #region ResponseMethods       
        /// <summary>
        /// Shared token builder. The refresh token is recorded for the current caller's UserId, and
        /// oldRefreshTokenId is passed through unchanged.
        /// </summary>
        public async Task<BoxTokenResponse> GetBoxToken(byte[] jwtPrivateKey, int userGroupId, int boxId, int? oldRefreshTokenId = null)
        {
            var accessToken = _jwtService.GenerateBoxToken(jwtPrivateKey, userGroupId, boxId);
            // AddMonths clamps the day to the end of a shorter month, so a token created on August
            // 31 expires on the last day of February.
            var refreshTokenValidUntil = DateTime.UtcNow.AddMonths(6);
            var refreshTokenRandomString = await _jwtService.AddRefreshToken(refreshTokenValidUntil, _jwtService.UserId, boxId, userGroupId, oldRefreshTokenId);
            // Both timestamps are written with hundredths of a second and no zone designator, even
            // though the refresh expiry is computed in UTC.
            return new BoxTokenResponse(accessToken.token, accessToken.validUntil.ToString("yyyy-MM-ddTHH:mm:ss.ff"), refreshTokenRandomString, refreshTokenValidUntil.ToString("yyyy-MM-ddTHH:mm:ss.ff"));
        }
        #endregion
    }
}
