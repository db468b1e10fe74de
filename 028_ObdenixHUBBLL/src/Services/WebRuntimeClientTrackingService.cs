/*
 * Tracks the web runtime's devices, users and client connections by turning presented keys and
 * tokens into state objects read from the hub database. Every database-backed method opens its own
 * DI scope, resolves the hub database, and maps a missing database or any exception to a null,
 * false or error result, logging the exception. Device keys come from EnrollDeviceAsync, and user
 * tokens come from LoginUserAsync, which also updates the in-memory token set held by the
 * management hosted service. The other shared state is an in-memory map of refused devices:
 * RecordDeniedAsync adds to it, RecordConnectAsync clears it, and IsWaitingForLicense reads it.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.BLL.HostedServices;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.Services
{
    /// <inheritdoc cref="IWebRuntimeClientTrackingService" />
    internal sealed class WebRuntimeClientTrackingService : IWebRuntimeClientTrackingService
    {
        /// <summary>
        /// Used instead of injected repositories so each call resolves the database in a fresh
        /// scope and disposes it when the call ends.
        /// </summary>
        private readonly IServiceScopeFactory _scopeFactory;

        /// <summary>
        /// Device ids whose last connect attempt was refused by the license gate, with the time of refusal.
        /// An entry reads as "still waiting for a license" within the waiting window and is
        /// removed once a connect succeeds.
        /// </summary>
        private readonly ConcurrentDictionary<int, DateTime> _lastDeniedUtc;

        /// <summary>
        /// How long after a refused connect a device still counts as waiting for a license.
        /// </summary>
        private static readonly TimeSpan WaitingWindow = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Initializes a new instance of the <see cref="WebRuntimeClientTrackingService"/> class.
        /// </summary>
        /// <param name="scopeFactory">The service scope factory.</param>
        public WebRuntimeClientTrackingService(IServiceScopeFactory scopeFactory)
        {
            _scopeFactory = scopeFactory;
            // Starts empty and is never saved, so waiting-for-license state lasts only as long as
            // this instance.
            _lastDeniedUtc = new ConcurrentDictionary<int, DateTime>();
        }

        /// <inheritdoc/>
        public bool IsWaitingForLicense(int deviceId)
        {
            // Stale entries are not pruned here; they simply stop counting. Example: refused at
            // 12:00:00, this returns true at 12:00:25 and at exactly 12:00:30 (the comparison is
            // <=), and false at 12:00:31.
            return _lastDeniedUtc.TryGetValue(deviceId, out var deniedAtUtc)
                && DateTime.UtcNow - deniedAtUtc <= WaitingWindow;
        }

        /// <inheritdoc/>
        public async Task<WebRuntimeDeviceState> ResolveDeviceAsync(string presentedDeviceKey, string ipAddress, string userAgent)
        {
            // Rejecting a malformed key before opening a scope avoids a database lookup for input
            // that no generated key could match.
            if (!IsValidKey(presentedDeviceKey))
            {
                return null;
            }

            try
            {
                using (var scope = _scopeFactory.CreateScope())
                {
                    var hubDatabase = scope.ServiceProvider.GetService<IObdenixHUBDatabase>();

                    if (hubDatabase == null)
                    {
                        return null;
                    }

                    // An unknown key gives null, the same result as a malformed key or a failure,
                    // so callers cannot tell the three cases apart.
                    var device = await hubDatabase.WebRuntimeDeviceRepository.FindByKeyAsync(presentedDeviceKey).ConfigureAwait(false);

                    if (device == null)
                    {
                        return null;
                    }

                    // The touch runs only for a device that was found, and it finishes before the
                    // state is built.
                    await hubDatabase.WebRuntimeDeviceRepository.TouchAsync(device.ObdenixLinkDeviceId, ipAddress, userAgent).ConfigureAwait(false);

                    return ToState(device);
                }
            }
            catch (Exception e)
            {
                // The presented key is not logged; the exception is swallowed and the caller gets
                // null.
                Log.Error(e, "Failed to resolve the web runtime device for the presented key.");

                return null;
            }
        }

        /// <inheritdoc/>
        public async Task<WebRuntimeDeviceState> EnrollDeviceAsync(string candidateDeviceKey, string ipAddress, string userAgent)
        {
            try
            {
                using (var scope = _scopeFactory.CreateScope())
                {
                    var hubDatabase = scope.ServiceProvider.GetService<IObdenixHUBDatabase>();

                    if (hubDatabase == null)
                    {
                        return null;
                    }

                    // A candidate key that is malformed or unknown is not stored; it only decides
                    // whether an existing device is reused.
                    if (IsValidKey(candidateDeviceKey))
                    {
                        var existing = await hubDatabase.WebRuntimeDeviceRepository.FindByKeyAsync(candidateDeviceKey).ConfigureAwait(false);

                        if (existing != null)
                        {
                            // A known key returns the existing device unchanged, so re-enrolling
                            // with a valid stored key creates no duplicate and records no touch.
                            return ToState(existing);
                        }
                    }

                    // The "N" format gives 32 hex digits with no hyphens, which is exactly what
                    // IsValidKey accepts, so the new key can be resolved later.
                    var enrolled = await hubDatabase.WebRuntimeDeviceRepository.EnrollAsync(Guid.NewGuid().ToString("N"), ipAddress, userAgent).ConfigureAwait(false);

                    return ToState(enrolled);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to register a new web runtime device.");

                return null;
            }
        }

        private static WebRuntimeDeviceState ToState(ObdenixLinkDevice device)
        {
            // Copies id, key, license flag, pairing code and name into the state object the
            // callers of this service receive.
            return new WebRuntimeDeviceState(device.ObdenixLinkDeviceId, device.DeviceKey, device.IsLicensed, device.PairingCode, device.Name);
        }

        /// <inheritdoc/>
        public async Task<WebRuntimeUserState> ResolveUserAsync(string presentedTokenKey, string instanceId, string ipAddress, string userAgent)
        {
            if (!IsValidKey(presentedTokenKey))
            {
                return null;
            }

            try
            {
                using (var scope = _scopeFactory.CreateScope())
                {
                    var hubDatabase = scope.ServiceProvider.GetService<IObdenixHUBDatabase>();

                    if (hubDatabase == null)
                    {
                        return null;
                    }

                    // The instance id is passed with the token so the entitlement can report
                    // whether the user is mapped to that instance.
                    var entitlement = await hubDatabase.WebRuntimeUserTokenRepository
                        .FindEntitlementAsync(presentedTokenKey, instanceId).ConfigureAwait(false);

                    if (entitlement == null)
                    {
                        return null;
                    }

                    await hubDatabase.WebRuntimeUserTokenRepository.TouchAsync(entitlement.TokenId, ipAddress, userAgent).ConfigureAwait(false);

                    // The token returned is the one the caller presented, since a resolve never
                    // issues a new token.
                    return new WebRuntimeUserState(entitlement.UserId, entitlement.UserName, presentedTokenKey,
                        entitlement.IsLicensed, entitlement.IsMappedToInstance);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to resolve the web runtime user for the presented token.");

                return null;
            }
        }

        /// <inheritdoc/>
        public async Task<WebRuntimeUserLoginResult> LoginUserAsync(string userName, string password, string instanceId,
            string ipAddress, string userAgent)
        {
            // Whitespace-only input counts as missing, so no scope is opened and no credential
            // check is made.
            if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(password))
            {
                return new WebRuntimeUserLoginResult { Error = WebRuntimeUserLoginError.MissingCredentials };
            }

            // The trimmed name is used for the credential check, the user lookup and the error
            // log; the password is used as given.
            var enteredUserName = userName.Trim();

            try
            {
                using (var scope = _scopeFactory.CreateScope())
                {
                    var hubDatabase = scope.ServiceProvider.GetService<IObdenixHUBDatabase>();
                    var configuration = scope.ServiceProvider.GetService<IConfiguration>();

                    if (hubDatabase == null)
                    {
                        return new WebRuntimeUserLoginResult { Error = WebRuntimeUserLoginError.Unavailable };
                    }

                    // A missing setting or missing configuration yields false, because
                    // Convert.ToBoolean returns false for a null string; text that is not a
                    // boolean throws and ends in the Unavailable result.
                    var isPrincipalContextTypeMachine = Convert.ToBoolean(configuration?["SiteSettings:IsPrincipalContextTypeMachine"]);

                    // Credentials are checked before any user lookup, so a wrong password returns
                    // InvalidCredentials even for a name with no user record.
                    if (!WindowsCredentialValidator.Validate(enteredUserName, password, isPrincipalContextTypeMachine).IsValid)
                    {
                        return new WebRuntimeUserLoginResult { Error = WebRuntimeUserLoginError.InvalidCredentials };
                    }

                    // Lowercasing both sides makes the match case-insensitive, e.g. "Domain\JDoe"
                    // matches a stored "domain\jdoe".
                    var user = await hubDatabase.Users.FirstOrDefaultAsync(u => u.DomainUserName.ToLower() == enteredUserName.ToLower()).ConfigureAwait(false);

                    // A user with no record and a user without a license get the same NotLicensed
                    // result.
                    if (user == null || !user.IsObdenixLinkUserLicensed)
                    {
                        return new WebRuntimeUserLoginResult { Error = WebRuntimeUserLoginError.NotLicensed };
                    }

                    // The token is created before the old ones are deleted, so its id can be
                    // excluded from the deletion.
                    var createdToken = await hubDatabase.WebRuntimeUserTokenRepository
                        .CreateAsync(user.UserId, Guid.NewGuid().ToString("N"), ipAddress, userAgent).ConfigureAwait(false);

                    // Signing in supersedes the user's other sessions, so only the freshly
                    // issued token stays valid. Each superseded token is dropped from the
                    // in-memory validation set as well.
                    var supersededTokenKeys = await hubDatabase.WebRuntimeUserTokenRepository
                        .DeleteOtherTokensOfUserAsync(user.UserId, createdToken.ObdenixLinkUserTokenId).ConfigureAwait(false);

                    // If the hosted service is not registered, the in-memory steps are skipped and
                    // only the database changes apply.
                    var management = scope.ServiceProvider.GetService<WebRuntimeManagementHostedService>();
                    // The superseded keys are passed to the hosted service before the new key is
                    // added.
                    management?.SupersedeUserTokens(supersededTokenKeys, user.UserName);
                    management?.AddUserToken(createdToken.TokenKey, user.UserId);

                    // The entitlement is read only for the mapping flag; licensing was already
                    // checked through the user record above.
                    var entitlement = await hubDatabase.WebRuntimeUserTokenRepository
                        .FindEntitlementAsync(createdToken.TokenKey, instanceId).ConfigureAwait(false);

                    // isLicensed is fixed to true because the earlier check returned for any
                    // unlicensed user; a null entitlement makes isMappedToInstance false.
                    return new WebRuntimeUserLoginResult
                    {
                        Error = WebRuntimeUserLoginError.None,
                        User = new WebRuntimeUserState(user.UserId, user.UserName, createdToken.TokenKey,
                            isLicensed: true, isMappedToInstance: entitlement?.IsMappedToInstance ?? false)
                    };
                }
            }
            catch (Exception e)
            {
                // Any failure, including in token creation or deletion, ends as Unavailable; the
                // log holds the entered name but never the password.
                Log.Error(e, "Obdenix LINK sign-in failed for user {UserName}.", enteredUserName);

                return new WebRuntimeUserLoginResult { Error = WebRuntimeUserLoginError.Unavailable };
            }
        }

        /// <inheritdoc/>
        public async Task RevokeUserTokenAsync(string presentedTokenKey)
        {
            // A malformed token returns silently, with no database call and no log entry.
            if (!IsValidKey(presentedTokenKey))
            {
                return;
            }

            try
            {
                using (var scope = _scopeFactory.CreateScope())
                {
                    var hubDatabase = scope.ServiceProvider.GetService<IObdenixHUBDatabase>();

                    if (hubDatabase == null)
                    {
                        return;
                    }

                    // The database row is deleted first, and the key is then removed from the
                    // hosted service's set, if that service is registered.
                    await hubDatabase.WebRuntimeUserTokenRepository.DeleteByKeyAsync(presentedTokenKey).ConfigureAwait(false);

                    var management = scope.ServiceProvider.GetService<WebRuntimeManagementHostedService>();
                    management?.RemoveUserToken(presentedTokenKey);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to revoke a Obdenix LINK user token.");
            }
        }

        /// <inheritdoc/>
        public async Task<long?> RecordConnectAsync(string instanceId, int deviceId, int? userId = null)
        {
            // The waiting entry is removed before the database write, so a successful connect
            // clears the waiting state even if recording it fails.
            _lastDeniedUtc.TryRemove(deviceId, out _);

            try
            {
                using (var scope = _scopeFactory.CreateScope())
                {
                    var hubDatabase = scope.ServiceProvider.GetService<IObdenixHUBDatabase>();

                    if (hubDatabase == null)
                    {
                        return null;
                    }

                    // The returned id is the value RecordDisconnectAsync expects; null means the
                    // connect was not recorded.
                    return await hubDatabase.WebRuntimeClientConnectionRepository.RecordConnectAsync(instanceId, deviceId, userId).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to record web runtime client connect for instance {InstanceId}.", instanceId);

                return null;
            }
        }

        /// <inheritdoc/>
        public async Task<bool> RecordDeniedAsync(string instanceId, int deviceId)
        {
            // The indexer overwrites any earlier time, so each refusal restarts the waiting
            // window, and the entry is set even if the database write below fails.
            _lastDeniedUtc[deviceId] = DateTime.UtcNow;

            try
            {
                using (var scope = _scopeFactory.CreateScope())
                {
                    var hubDatabase = scope.ServiceProvider.GetService<IObdenixHUBDatabase>();

                    if (hubDatabase == null)
                    {
                        return false;
                    }

                    // The boolean comes straight from the repository; false is also returned when
                    // the database is missing or an error occurs.
                    return await hubDatabase.WebRuntimeClientConnectionRepository.RecordDeniedAsync(instanceId, deviceId).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to record a refused web runtime client for instance {InstanceId}.", instanceId);

                return false;
            }
        }

        /// <inheritdoc/>
        public async Task RecordDisconnectAsync(long connectionId)
        {
            // Failures are logged and swallowed, so a disconnect never throws to the caller.
            try
            {
                using (var scope = _scopeFactory.CreateScope())
                {
                    var hubDatabase = scope.ServiceProvider.GetService<IObdenixHUBDatabase>();

                    if (hubDatabase == null)
                    {
                        return;
                    }

                    await hubDatabase.WebRuntimeClientConnectionRepository.CloseConnectionAsync(connectionId).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to record web runtime client disconnect for connection {ConnectionId}.", connectionId);
            }
        }

        /// <summary>
        /// True for a device key or access token as generated here: a 32 character hex string.
        /// </summary>
        private static bool IsValidKey(string value)
        {
            // Uri.IsHexDigit accepts both cases, so "0123456789abcdef0123456789ABCDEF" passes,
            // while a hyphenated 36 character GUID fails the length check.
            return !string.IsNullOrEmpty(value) && value.Length == 32 && value.All(Uri.IsHexDigit);
        }
    }
}
