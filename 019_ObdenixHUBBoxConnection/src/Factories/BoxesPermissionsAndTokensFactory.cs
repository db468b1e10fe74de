/*
 * Issues signed JWT access tokens for a box and looks up a user group's permissions on that box.
 * GetAccessTokenWithPermissionsAsync first picks the user group: none for full access, otherwise
 * the one given or the one from the session cookie. It then reuses a cached token, or has
 * GenerateBoxToken decrypt the box's RSA key and sign a new one, and finally reads the group's
 * permissions from the database. Each database read opens and disposes its own context built from
 * the configured connection string.
 */
using System.Security.Cryptography;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Helpers;
using Obdenix.HUB.Common.Models;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Data.Repositories;

namespace Obdenix.HUB.BoxConnection.Factories;

internal class BoxesPermissionsAndTokensFactory : IBoxesPermissionsAndTokensFactory
{
    private readonly IMemoryCache _cache;
    private readonly JwtOptions? _jwtOptions;
    private readonly IHttpContextAccessor? _httpContextAccessor;
    private readonly string _connectionString;
    private const string JwtIssuer = "https://obdenix.com";
    private const string JwtAudience = "ObdenixHub";

    /// <summary>
    /// Builds a new SQL Server context with the shared retry policy on every access, so each caller
    /// must dispose it, as the methods below do with await using.
    /// </summary>
    private ObdenixHubDataBaseContext DbContext =>
        new (new DbContextOptionsBuilder<ObdenixHubDataBaseContext>().UseSqlServer(_connectionString, SqlServerRetryPolicy.Configure).Options);

    /// <summary>
    /// Resolves all dependencies from the given provider; IMemoryCache and
    /// IOptions&lt;JwtOptions&gt; must be registered, because the token methods dereference both
    /// fields directly.
    /// </summary>
    public BoxesPermissionsAndTokensFactory(IServiceProvider serviceProvider)
    {
        var configuration = serviceProvider.GetService<IConfiguration>();
        _connectionString = configuration["ConnectionStrings:ObdenixConnection"];
        _httpContextAccessor = (IHttpContextAccessor?)serviceProvider.GetService(typeof(IHttpContextAccessor));
        _jwtOptions = ((IOptions<JwtOptions>?) serviceProvider.GetService(typeof(IOptions<JwtOptions>)))?.Value;
    
        _cache = (IMemoryCache?)serviceProvider.GetService(typeof(IMemoryCache));
    }

    /// <summary>
    /// Maps the SessionKey cookie to a user group id. It returns null only when there is no request
    /// or no cookie; an unparsable key, no session with a null LogoutTime, or a user without a
    /// group is logged and throws InvalidOperationException.
    /// </summary>
    private async Task<int?> GetCurrentUserGroupId()
    {
        var currentSession = _httpContextAccessor?.HttpContext?.Request.Cookies["SessionKey"];
        if (currentSession == null)
            return null;
        if (Guid.TryParse(currentSession, out var sessionKey))
        {
            await using var dBContext = DbContext;
            var obdenixDatabase = new ObdenixHUBDatabase(dBContext);
            var session = await obdenixDatabase.Sessions.FirstOrDefaultAsync(p => p.SessionKey == sessionKey && p.LogoutTime == null);
            if (session != null)
            {
                var userGroup = await obdenixDatabase.UserGroupUserRepository.GetUserGroupByUserId(session.UserId);
                if (userGroup != null)
                    return userGroup.UserGroupId;
            }
        }
        Serilog.Log.Error($"[{nameof(BoxesPermissionsAndTokensFactory)}]: The user group has not been found!");
        throw new InvalidOperationException("The user group has not been found!");
    }

    /// <summary>
    /// Reads the group's BoxPermission for this box and projects it into an anonymous object whose
    /// two branches share property names and order, so serializing the result gives one shape
    /// either way.
    /// </summary>
    private async Task<object> GetCurrentUserGroupPermissions(int boxId, int userGroupId)
    {
        await using var dBContext = DbContext;
        var boxPermission = 
            await new ObdenixHUBDatabase(dBContext).UserGroupBoxRepository.FirstOrDefaultAsync(
                ugb => ugb.UserGroupId == userGroupId && ugb.Box.BoxId == boxId, ugb => ugb.BoxPermission);
        // When no row or no permission exists, every flag is false except TakeScreenshot, which is
        // true.
        return boxPermission?.BoxPermission != null
            ? new
            {
                boxPermission.BoxPermission.ManageUsers, boxPermission.BoxPermission.ManageLogs,
                boxPermission.BoxPermission.ManageApplications,
                boxPermission.BoxPermission.ReadData, boxPermission.BoxPermission.WriteData,
                boxPermission.BoxPermission.SetProperties, boxPermission.BoxPermission.SetResources,
                boxPermission.BoxPermission.TakeScreenshot, boxPermission.BoxPermission.SystemSettings,
                boxPermission.BoxPermission.AllowCloudCommunication
            }
            : new
            {
                ManageUsers = false, ManageLogs = false, ManageApplications = false, ReadData = false, WriteData = false,
                SetProperties = false, SetResources = false, TakeScreenshot = true, SystemSettings = false,
                AllowCloudCommunication = false
            };
    }

    /// <summary>
    /// Decrypts the stored private key with the shared box key encryption key and IV, imports it as
    /// a PKCS#1 RSA private key and signs with RS256.
    /// </summary>
    private (string token, DateTime expirationDate) GenerateBoxToken(byte[] jwtPrivateKey, int boxId, int? userGroupId = null)
    {
        var boxKeysEncryptionKeyBytes = Convert.FromBase64String(CryptoHelper.BoxKeysEncryptionKey);
        var boxKeysEncryptionIvBytes = Convert.FromBase64String(CryptoHelper.BoxKeysEncryptionIv);
        var key = CryptoHelper.DecryptBytes(jwtPrivateKey, boxKeysEncryptionKeyBytes, boxKeysEncryptionIvBytes);
        using var rsa = RSA.Create();
        rsa.ImportRSAPrivateKey(key, out _);
        var credentials = new SigningCredentials(new RsaSecurityKey(rsa.ExportParameters(true)), SecurityAlgorithms.RsaSha256);

        // Claims are comma separated name;value pairs: group 7 and box 12 give
        // UserGroupId;7,BoxId;12,HubFullAccessTrusted;False, while no group gives
        // BoxId;12,HubFullAccessTrusted;True.
        var claims = $"{(userGroupId.HasValue ? $"UserGroupId;{userGroupId}," : string.Empty)}" +
                     $"BoxId;{boxId}," +
                     $"HubFullAccessTrusted;{!userGroupId.HasValue}";
        // Token lifetime is BoxAccessTokenExpirationMinutes counted from now in UTC.
        return JwtHelper.GenerateToken(claims, _jwtOptions, DateTime.UtcNow.AddMinutes(_jwtOptions.BoxAccessTokenExpirationMinutes), credentials, JwtIssuer, JwtAudience);
    }

    public async Task<(string token, object boxPermissions)> GetAccessTokenWithPermissionsAsync(byte[] privateKey, int boxId, int? userGroupId = null, bool fullBoxAccess = false)
    {
        // fullBoxAccess overrides any userGroupId passed; without it, a missing group is taken
        // from the current session, which may itself yield null or throw.
        if (fullBoxAccess)
            userGroupId = null;
        else
            userGroupId ??= await GetCurrentUserGroupId();

        // The cache key hashes the key bytes, group and box together, so each key, group and box
        // combination gets its own token; a null group leaves an empty segment, as in key__12
        // versus key_7_12.
        using var sha256 = SHA256.Create();
        var tokenBytes = System.Text.Encoding.UTF8.GetBytes($"{Convert.ToBase64String(privateKey)}_{userGroupId}_{boxId}");
        var cacheKey = Convert.ToBase64String(sha256.ComputeHash(tokenBytes));
        if (!_cache.TryGetValue(cacheKey, out string? accessToken))
        {
            var tokenInformation = GenerateBoxToken(privateKey, boxId, userGroupId);
            var cacheDuration = tokenInformation.expirationDate - DateTime.UtcNow;
            var secondsToExpiration = cacheDuration.TotalSeconds;
            accessToken = tokenInformation.token;
            // The entry expires 30 seconds before the token does, so a token is not served from
            // cache in its last 30 seconds: a 60-minute token is reused for 59.5 minutes.
            _cache.Set(cacheKey, accessToken, DateTime.UtcNow.AddSeconds(secondsToExpiration - 30));
        }
        // Permissions are read from the database on every call, whether or not the token was
        // cached, and are null when no group was chosen.
        return (accessToken!, userGroupId.HasValue ? await GetCurrentUserGroupPermissions(boxId, userGroupId.Value) : null!);
    }
}
