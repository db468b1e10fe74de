/*
 * Signs users in against Windows accounts, either by user name and password or by the Windows
 * identity on the current request, and hands out sessions or JWT tokens. LoginAsync checks the
 * database connection and the credentials, then finds or creates a local User row. The very first
 * user created is put into the admin group. For admins and holders of the box trust right, it
 * attaches box trust requests to the response. It then opens a session and starts a background
 * cleanup that uses its own database context. The token methods issue an access token from an API
 * key, an access and refresh token pair from a user name and password, and a new pair from a valid
 * refresh token. Most failures are logged and returned as a ResponseResult carrying an error
 * message rather than thrown.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BLL.DTO.Response.Auth;
using Obdenix.HUB.BLL.DTO.Response.BoxTrustRequest;
using Obdenix.HUB.BLL.DTO.Response.ExternalAPI;
using Obdenix.HUB.BLL.DTO.Response.UserGroups;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Helpers;
using Obdenix.HUB.Common.Models;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Data.Repositories;
using Obdenix.HUB.Web.Common.DTO;
using Serilog;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using DTO = Obdenix.HUB.BLL.DTO.Request.Auth;

namespace Obdenix.HUB.BLL.Services;

/// <summary>
/// Holds no per-call state of its own; everything a call needs comes from the injected services,
/// and the session's UserID is read after a login opens the session.
/// </summary>
public class AuthService : IAuthService
{
    private readonly IAuthSessionService _session;
    private readonly IObdenixHUBDatabase _obdenixDatabase;
    private readonly ISecurityService _securityService;
    private readonly IConfiguration _configuration;
    private readonly IJwtService _jwtService;
    private readonly IOptions<JwtOptions> _jwtOptions;
    private readonly IHttpContextAccessor _httpContextAccessor;

    public AuthService(IAuthSessionService session, IObdenixHUBDatabase obdenixDatabase, ISecurityService securityService, IConfiguration configuration, IJwtService jwtService, IOptions<JwtOptions> jwtOptions, IHttpContextAccessor httpContextAccessor)
    {
        _session = session;
        _obdenixDatabase = obdenixDatabase;
        _securityService = securityService;
        _configuration = configuration;
        _jwtService = jwtService;
        _jwtOptions = jwtOptions;
        _httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// With this function you can login.
    /// </summary>
    /// <param name="loginRequest">Credentials to login.</param>
    /// <returns>A result statement.</returns>
    public async Task<ResponseResult<LoginResponse>> LoginAsync(DTO.Request.Auth.LoginRequest loginRequest, bool useSso = false)
    {
        // Without a current request, httpContext and windowsIdentity are null, so an SSO login
        // then fails the identity check below with 419.
        var httpContext = _httpContextAccessor?.HttpContext;
        var windowsIdentity = httpContext?.User.Identity;
        string userName;
        // The discarded first element only gives the tuple a shape. authenticated starts false and
        // is set only on the SSO path; the password path reads the config switch instead.
        var (_, authenticated) = ("nop", false);

        if (!useSso)
        {
            if (string.IsNullOrWhiteSpace(loginRequest.UserName) || string.IsNullOrWhiteSpace(loginRequest.UserPassword))
            {
                return new ResponseResult<LoginResponse>(statusCode: 400, error: ResourcesHelper.GetValue("_General_CredentialAreMissing"));
            }

            userName = loginRequest.UserName;
        }
        else
        {
            // The identity must be a WindowsIdentity and must be authenticated. Anonymous or
            // non-Windows authentication both end here with 419.
            if (!(windowsIdentity is WindowsIdentity identity && identity.IsAuthenticated))
            {
                return new ResponseResult<LoginResponse>(statusCode: 419, error: "The authentication via SSO failed.");
            }

            (userName, authenticated) = WindowsUserHelper.GetUser(windowsIdentity.Name);
        }

        var response = new LoginResponse
        {
            IsFirstTimeAdminLoginAfterUserGroupChanges = false
        };

        string dbConnectionString;

        try
        {
            // On the password path, a missing setting reads as false, because Convert.ToBoolean of
            // a null string returns false; text that is not a boolean throws and reaches the outer
            // catch. On SSO, machine context is used only when WindowsUserHelper reported
            // authenticated as false.
            var useMachineContext = !useSso
                ? Convert.ToBoolean(_configuration["SiteSettings:IsPrincipalContextTypeMachine"])
                : !authenticated;

            // The connection is checked before any credential work. Its error text is thrown so
            // the outer catch returns it as the response error.
            if (!_obdenixDatabase.CheckConnection(out var connectionError))
            {
                throw new InvalidOperationException(connectionError);
            }

            // For SSO no password is passed and checkPassword is false, so only the principal
            // lookup decides the outcome.
            var credentialResult = WindowsCredentialValidator.Validate(
                userName,
                useSso ? null : loginRequest.UserPassword,
                useMachineContext,
                checkPassword: !useSso);

            // Invalid credentials are reported before a missing principal, so a wrong password
            // never reveals whether the account exists.
            if (!credentialResult.CredentialsValid)
            {
                return new ResponseResult<LoginResponse>(statusCode: 419, error: ResourcesHelper.GetValue("_General_InvalidCredentials"));
            }

            if (!credentialResult.PrincipalFound)
            {
                return new ResponseResult<LoginResponse>(statusCode: 419, error: ResourcesHelper.GetValue("_General_UserNotFound"));
            }

            // Both sides are lower-cased, so the match ignores case; for example, DOMAIN\Alice
            // finds a stored domain\alice.
            var user = await _obdenixDatabase.Users.FirstOrDefaultAsync(p => p.DomainUserName.ToLower() == userName.ToLower());

            // Unknown users are provisioned on their first successful login, named after the
            // domain account and given the directory names.
            if (user == null)
            {
                try
                {
                    user = new User
                    {
                        DomainUserName = userName,
                        UserName = userName,
                        FirstName = credentialResult.GivenName,
                        LastName = credentialResult.Surname
                    };

                    await _obdenixDatabase.Users.AddAsync(user);
                    // Saved before counting so the new row is included in the count below.
                    _ = await _obdenixDatabase.SaveChangesAsync();

                    // A count of one means the user just added is the only user, so the first
                    // account ever created becomes an admin.
                    if (await _obdenixDatabase.Users.CountAsync() == 1)
                    {
                        var adminGroupId = await _obdenixDatabase.UserGroupRepository.GetOrCreateAdminGroup(user.UserId);
                        await _obdenixDatabase.UserGroupRepository.SaveUserGroupUserAsync(adminGroupId, user.UserId);
                    }
                }
                catch (Exception e)
                {
                    // The resource text and the original message are concatenated, and the outer
                    // catch returns that text as the error.
                    throw new InvalidOperationException($"{ResourcesHelper.GetValue("AuthControllerHandler_UnexpectedError")}{e.Message}");
                }
            }
            else
            {
                // Reached only for existing users; a user created in this same call skips the box
                // trust and first-admin-login checks.
                var isAdmin = await _obdenixDatabase.UserGroupAccessRightRepository.IsUserInAdminGroup(user.UserId);

                if (isAdmin
                    || await _obdenixDatabase.UserGroupAccessRightRepository.HasUserAccessRight(user.UserId, AccessRightEnum.AP_BoxTrust.ToString()))
                {
                    // Every row the repository returns is included, with no filtering here.
                    var hasOpenRequests = await _obdenixDatabase.BoxTrustRequestRepository.GetAllAsync();
                    if (hasOpenRequests.Any())
                    {
                        response.TrustBoxRequestResult = new BoxTrustRequestResponse();
                        response.TrustBoxRequestResult.BoxTrustRequests.AddRange(hasOpenRequests.Select(r => new BoxTrustRequestItemResponse
                        {
                            Id = r.BoxTrustRequestsId,
                            DeviceId = r.DeviceId,
                            Name = r.Name
                        }).ToList());

                        // The user groups are attached only when there are requests, so the caller
                        // has groups to choose from while handling them.
                        var userGroups = await _obdenixDatabase.UserGroupRepository.GetUserGroupsAsync();
                        response.TrustBoxRequestResult.UserGroups = userGroups.Select(g => new UserGroupResponse(g)).ToList();
                    }
                }

                if (isAdmin)
                {
                    var isFirstLogin = false;
                    try
                    {
                        // First login means there is no AdminUserLogin row for this user.
                        isFirstLogin = !await _obdenixDatabase.AdminUserLoginRepository
                            .AnyAsync(userLogin => userLogin.UserID == user.UserId);
                    }
                    catch (SqlException e) when (e.Number == 208)
                    {
                        // ignored
                    }

                    if (isFirstLogin)
                    {
                        response.IsFirstTimeAdminLoginAfterUserGroupChanges = true;
                    }
                }
            }

            // The session is opened before the authorization check, so a failed check below still
            // follows a NewAsync call.
            await _session.NewAsync(user.UserId, user.UserName);

            if (!_securityService.IsAuthorized)
            {
                // Unlike the other early exits, this result carries no explicit status code.
                return new ResponseResult<LoginResponse>(error: ResourcesHelper.GetValue("_General_LoginFailed"));
            }

            // The connection string is captured here because the background task builds its own
            // context and does not touch the request's _obdenixDatabase.
            dbConnectionString = _obdenixDatabase.Context.Database.GetConnectionString()!;

            // Fire-and-forget: login returns without waiting. Any exception inside is reduced to a
            // warning, and _session.UserID is read when the task runs.
            _ = Task.Run(async () =>
            {
                try
                {
                    var optionsBuilder = new DbContextOptionsBuilder<ObdenixHubDataBaseContext>();
                    // The retry policy makes the fresh context retry transient SQL Server
                    // failures.
                    _ = optionsBuilder.UseSqlServer(dbConnectionString, SqlServerRetryPolicy.Configure);

                    await using var dbContext = new ObdenixHubDataBaseContext(optionsBuilder.Options);
                    var database = new ObdenixHUBDatabase(dbContext);
                    await database.SharedVariableListColumnUserSettingRepository.CleanRepositoryForUserAsync(_session.UserID, user.UserName)
                        .ConfigureAwait(false);
                }
                catch
                {
                    // This one message is logged for any exception type, not only connection
                    // failures.
                    Log.Warning("Could not clean list column user settings due to invalid database connection.");
                }
            });

            return new ResponseResult<LoginResponse>(data: response);
        }
        catch (Exception e)
        {
            // The exception message goes back to the caller with no explicit status code.
            Log.Error(e, e.Message);
            return new ResponseResult<LoginResponse>(error: e.Message);
        }

    }

    /// <summary>
    /// The session is ended only when authorized; either way an empty, successful result is
    /// returned.
    /// </summary>
    public async Task<ResponseResult> LogoutAsync()
    {
        if (_securityService.IsAuthorized)
        {
            await _session.LogoutAsync();
        }

        return new ResponseResult();
    }

    public async Task<ResponseResult> GetUsersAsync()
    {
        try
        {
            // All users are loaded and then filtered in memory to leave out the caller's own
            // session user.
            var users = (await _obdenixDatabase.Users.GetAllAsync())
                .Where(p => p.UserId != _session.UserID)
                .Select(p => new AvailableUserResponse
                {
                    Name = p.UserName,
                    UserID = p.UserId
                })
                .ToList();

            return new ResponseResult<List<AvailableUserResponse>>(data: users);
        }
        catch (Exception e)
        {
            Log.Error(e, e.Message);
            return new ResponseResult(error: ResourcesHelper.GetValue("AuthControllerHandler_ErrorOnGettingUsers"));
        }
    }

    /// <summary>
    /// With this function you can authenticate via api key and issue an jwt token.
    /// </summary>
    /// <param name="apiKey">The api key.</param>
    /// <returns>A result statement.</returns>
    public async Task<ResponseResult> AuthenticateByApiKeyAndIssueToken(string apiKey)
    {
        // A blank key is rejected with 401 before any database access.
        if (string.IsNullOrWhiteSpace(apiKey))
        {
            return new ResponseResult(error: "The api key required for this operation are missing. Please provide the necessary api key and try again.", statusCode: 401);
        }

        // A key qualifies only on an exact match that is active and not revoked, with no expiry or
        // an expiry later than now in UTC.
        var key = await _obdenixDatabase
            .ApiKeyRepository
            .FirstOrDefaultAsync(a => a.Key == apiKey && a.IsActive && !a.Revoked && (a.ExpiryDate == null || a.ExpiryDate > DateTime.UtcNow));

        if (key == null)
        {
            return new ResponseResult(error: "The api key provided is incorrect. Please double-check your api key and try again.", statusCode: 401);
        }

        // The claim string joins the key's scopes with its group. Scopes "A" and group 5 give
        // "A,UserGroupId;5". No expiry argument is passed, unlike the user tokens.
        var jwt = _jwtService.GenerateToken($"{key.Scopes},UserGroupId;{key.UserGroupID}");

        return new ResponseResult<object>(data: new
            {
                AccessToken = jwt.token,
                AccessTokenValidUntil = jwt.validUntil.ToString("yyyy-MM-ddTHH:mm:ss.ff") ?? "NoExpiration"
            });
    }

    /// <summary>
    /// With this function you can authenticate via user and issue an jwt token.
    /// </summary>
    /// <param name="username">The username.</param>
    /// <param name="password">The password.</param>
    /// <returns>A result statement.</returns>
    public async Task<ResponseResult<TokenResponse>> AuthenticateByUserAndIssueToken(string username, string password)
    {
        // Missing credentials give 400 here, where the API key path uses 401.
        if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
        {
            return new ResponseResult<TokenResponse>(error: ResourcesHelper.GetValue("_General_CredentialAreMissing"), statusCode: 400);
        }

        try
        {
            // The context type follows the same configuration switch as LoginAsync; the check is
            // the one LoginAsync makes.
            var credentials = WindowsCredentialValidator.Validate(username, password,
                Convert.ToBoolean(_configuration["SiteSettings:IsPrincipalContextTypeMachine"]));
            if (credentials.CredentialsValid)
            {
                if (credentials.PrincipalFound)
                {
                    // There is no auto-provisioning here, unlike LoginAsync. A valid Windows
                    // account without a User row gets 400.
                    var user = await _obdenixDatabase.Users.FirstOrDefaultAsync(p => p.DomainUserName.ToLower() == username.ToLower());

                    if (user == null)
                    {
                        return new ResponseResult<TokenResponse>(error: ResourcesHelper.GetValue("_General_UserNotFound"), statusCode: 400);
                    }

                    // The lifetime comes from options; with UserAccessTokenExpirationMinutes of
                    // 30, the token is valid until now plus 30 minutes.
                    var accessToken = _jwtService.GenerateToken($"UserId;{user.UserId}", DateTime.UtcNow.AddMinutes(_jwtOptions.Value.UserAccessTokenExpirationMinutes));
                    // The refresh token lives six months; the same span is used by RefreshToken.
                    var refreshTokenValidUntil = DateTime.UtcNow.AddMonths(6);
                    var refreshToken = await _jwtService.AddRefreshToken(refreshTokenValidUntil, userId: user.UserId);
                    // UserGroup is loaded with each link so its Key can be put into the response.
                    var userGroups = await _obdenixDatabase.UserGroupUserRepository.GetAllAsync(g => g.UserId == user.UserId, ug => ug.UserGroup);

                    // Times use 24-hour clock with hundredths of a second, e.g. 14:05:09.37, and
                    // carry no zone marker although they are UTC.
                    return new ResponseResult<TokenResponse>(data: new TokenResponse(accessToken.token, accessToken.validUntil.ToString("yyyy-MM-ddTHH:mm:ss.ff"), refreshToken, refreshTokenValidUntil
                            .ToString("yyyy-MM-ddTHH:mm:ss.ff"), userGroups.Select(g => new TokenUserGroupsResponse(string.Empty, null, g.UserGroup.Key))
                            .ToList()));
                }

                // Valid credentials but no directory principal.
                return new ResponseResult<TokenResponse>(error: ResourcesHelper.GetValue("_General_UserNotFound"), statusCode: 400);
            }

            return new ResponseResult<TokenResponse>(error: ResourcesHelper.GetValue("_General_InvalidCredentials"), statusCode: 400);
        }
        catch (Exception e)
        {
            Log.Error(e, e.Message);
            // Any exception, including from the credential check, becomes an error result with its
            // message.
            return new ResponseResult<TokenResponse>(error: e.Message);
        }
    }


    /// <summary>
    /// With this function you can refresh jwt tokens.
    /// </summary>
    /// <param name="token">The refresh token.</param>
    /// <returns>A result statement.</returns>
    public async Task<ResponseResult> RefreshToken(string token)
    {
        try
        {
            // User is loaded too, because the checks below and the new tokens need it.
            var refreshToken = await _obdenixDatabase.RefreshTokenRepository
                .FirstOrDefaultAsync(t => t.Token == token, t => t.User);

            // The comparison is strict, so a token whose expiry equals the current instant still
            // passes.
            if (refreshToken == null || refreshToken.IsRevoked ||
                refreshToken.ExpiryDate < DateTime.UtcNow ||
                refreshToken.User == null)
            {
                return new ResponseResult<bool>(error: "Invalid or expired refresh token", statusCode: 400);
            }

            // The new access token carries the same "UserId;{id}" claim and lifetime rule as
            // AuthenticateByUserAndIssueToken.
            var accessToken = _jwtService.GenerateToken($"UserId;{refreshToken.User.UserId}", DateTime.UtcNow.AddMinutes(_jwtOptions.Value.UserAccessTokenExpirationMinutes));
            var refreshTokenValidUntil = DateTime.UtcNow.AddMonths(6);

            // The old token's Id is passed with the new expiry and user, so AddRefreshToken
            // receives which token this one follows.
            var rfToken = await _jwtService.AddRefreshToken(refreshTokenValidUntil, refreshToken.User.UserId, oldRefreshTokenId: refreshToken.Id);

            return new ResponseResult<object>(data: new
                {
                    AccessToken = accessToken.token,
                    AccessTokenValidUntil = accessToken.validUntil.ToString("yyyy-MM-ddTHH:mm:ss.ff"),
                    RefreshToken = rfToken,
                    RefreshTokenValidUntil = refreshTokenValidUntil.ToString("yyyy-MM-ddTHH:mm:ss.ff")
                });
        }
        catch (Exception e)
        {
            Log.Error(e, e.Message);
            // Errors here are logged and returned with the exception message and no explicit
            // status code.
            return new ResponseResult<TokenResponse>(error: e.Message);
        }
    }
}
