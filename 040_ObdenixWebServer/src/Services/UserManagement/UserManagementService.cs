/*
 * Keeps the web server's users and roles as two static in-memory lists, each loaded lazily from a
 * JSON file in Constants.ObdenixUserLocalStateDir the first time an operation needs it. Logins are
 * checked first against stored users by comparing a Base64 SHA-512 hash, then against Windows
 * credentials plus group membership. All reads and writes of the lists go through the
 * Execute…OperationAsync helpers. Update methods validate a whole new list and swap it in memory,
 * and changes reach disk only through UserPushChangesAsync or RolePushChangesAsync. The default
 * user and default role both use the Guid.Empty ID, and the update checks stop them from being
 * removed or weakened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Common.Helpers;
using Obdenix.Common.Logging;
using Obdenix.WebServer.Core;
using System.Security.Claims;
using Constants = Obdenix.WebServer.Core.Constants;

namespace Obdenix.WebServer.Services.UserManagement;

/// <summary>
/// All state is static, so every caller in the process shares the same lists, files and semaphores.
/// </summary>
public static class UserManagementService
{
    #region User Management
        /// <summary>
        /// Single-slot semaphore that serializes InitializeUsersAsync; it is held only while the
        /// file is loaded, not while the operations passed to ExecuteUserOperationAsync run.
        /// </summary>
        private static readonly SemaphoreSlim _userSemaphore = new SemaphoreSlim(1, 1);
        private static readonly string _usersFileName = "users.json";
        /// <summary>
        /// Null until first loaded; UsersUpdateAsync and every FetchUsersAsync replace the whole
        /// list, so wrappers handed out earlier keep pointing at the older list.
        /// </summary>
        private static List<User> _users;
        /// <summary>
        /// ExecuteUserOperationAsync starts initialization when this or _users is null.
        /// </summary>
        private static FileInfo _usersFile;

        /// <summary>
        /// Returns the user with a null error on success, or null with an error text; callers learn
        /// the reason only from that text, because failures are not thrown.
        /// </summary>
        public static async Task<(User user, string errorMessage)> AuthenticateAsync(string username, string password)
        {
            string message = string.Empty;
            // Only the Windows credential check fills dation; it stays empty after a store match
            // and is reused in the messages and the exception text.
            string dation = string.Empty;
            try
            {
                User user = null;
                try
                {
                    // Any exception from the store lookup counts as no match, so the Windows check
                    // still gets its turn.
                    user = await ValidateUserCredentialsInUsersStoreAsync(username, password)
                        .ConfigureAwait(false);
                }
                catch
                {
                    user = null;
                }

                string authMailAdresse = null;
                // The Windows check runs only when the store had no match; the else branch
                // therefore also runs after a store match, but that message is never returned
                // because user is non-null.
                if (user == null && WindowsUserHelper.ValidateWindowsCredentials(username, password, out dation,
                        out authMailAdresse))
                {
                    // With an empty dation, membership of "Administrators" is checked, otherwise
                    // membership of "ObdenixAdmins"; dation is also passed on to the group check.
                    var userGroupsToCheck = dation.IsNullOrWhiteSpace()
                        ? new[] { "Administrators" }
                        : new[] { "ObdenixAdmins" };

                    // When the Windows check reports a mail address, it replaces the username for
                    // both the group check and the resulting User.
                    username = authMailAdresse.IsNotNullOrWhiteSpace() ? authMailAdresse : username;
                    
                    // Additional Membership checks
                    var isUserInGroup = WindowsUserHelper.IsUserInGroups(username, userGroupsToCheck, dation);
                    // Windows-authenticated users are not stored; a new User flagged
                    // IsWindowsAdmin is built on each successful login.
                    user = isUserInGroup
                        ? new User(username) { IsWindowsAdmin = true }
                        : null;
                    if (!isUserInGroup)
                    {
                        message = "The specified user is not a member of the appropriate " + (dation.IsNotNullOrWhiteSpace() ? $"domain ({dation})" : "local") + " group";
                    }
                }
                else
                {
                    message = $"Your {(dation.IsNotNullOrWhiteSpace() ? $"domain ({dation})" : "windows")} credentials are incorrect";
                }

                // On failure the specific message is logged, then returned to the caller as the
                // error text.
                if (user == null)
                {
                    await Log.Error(Messages.Get("AuthenticationError_WrongCredentials"), message).ConfigureAwait(false);
                }
                else
                {
                    return (user, null);
                }
            }
            catch (Exception ex)
            {
                // The returned text joins the exception message, the inner message and dation; for
                // example, "Access denied" with inner "Logon failure" and dation "CORP" gives
                // "Access denied Logon failure domain name: CORP".
                await Log.Error(Messages.Get("AuthenticationError_ExceptionThrown") + ex)
                    .ConfigureAwait(false);

                return (null,
                    $"{ex.Message}" +
                    $"{(ex.InnerException == null ? string.Empty : " " + ex.InnerException.Message)}" +
                    $"{(dation.IsNotNullOrWhiteSpace() ? " domain name: " + dation : string.Empty)}");
            }

            return (null, message);
        }

        /// <summary>
        /// The password is hashed as SHA-512 of its UTF-8 bytes in Base64: the 64-byte digest
        /// becomes an 88-character string ending in "==". A null or empty password is not hashed,
        /// and the empty string is compared instead.
        /// </summary>
        private static async Task<User> ValidateUserCredentialsInUsersStoreAsync(string userName, string password)
        {
            var sha512Provider = SHA512.Create();

            try
            {
                var passwordHash = "";

                if (!(string.IsNullOrEmpty(password)))
                {
                    var byteArray = Encoding.UTF8.GetBytes(password);
                    var bytes = sha512Provider.ComputeHash(byteArray);
                    passwordHash = Convert.ToBase64String(bytes);
                }

                var user = await UserGetByCredentialsAsync(userName, passwordHash).ConfigureAwait(false);
                return user;
            }
            finally
            {
                sha512Provider?.Dispose();
            }
        }


        /// <summary>
        /// Adds role claims to the principal's first identity; the set of names depends on whether
        /// the user is a Windows admin or a stored user.
        /// </summary>
        public static async Task AddUserRolesToIdentityAsync(bool isUserWindowsAdmin, ClaimsPrincipal claimsPrincipal)
        {
            try
            {
                var identity = claimsPrincipal.Identities.FirstOrDefault();

                if (isUserWindowsAdmin)
                {
                    // Windows admins get every name that GetAvailableRoleNames(true) returns on a
                    // fresh Role, without reading the role store.
                    var availableRoles = new Role().GetAvailableRoleNames(true);
                    foreach (var role in availableRoles)
                        identity.AddClaim(new Claim(ClaimTypes.Role, role));
                }
                else
                {
                    // Stored users are found through the NameIdentifier claim value, and their
                    // role's GetAvailableRoleNames(false) decides which names are added.
                    var userId = claimsPrincipal.Claims.FirstOrDefault(claim => claim.Type == ClaimTypes.NameIdentifier)?.Value;
                    var user = await UserGetAsync(userId).ConfigureAwait(false);
                    var roles = await RoleGetAsync(user.RoleID).ConfigureAwait(false);
                    var availableRoles = roles.GetAvailableRoleNames(false);

                    foreach (var role in availableRoles)
                        identity.AddClaim(new Claim(ClaimTypes.Role, role));
                }
            }
            catch (Exception e)
            {
                // Any failure is logged as critical and swallowed; claims added before the failure
                // stay on the identity, and the caller sees no error.
                await Log.Critical(e.ToString()).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Loads the users file under the semaphore, creating an empty file first if none exists.
        /// </summary>
        private static async Task InitializeUsersAsync()
        {
            await _userSemaphore.WaitAsync().ConfigureAwait(false);

            // Any exception while creating or reading is swallowed, which leaves _users unset, so
            // the next operation tries initialization again.
            try
            {
                var path = Path.Combine(Constants.ObdenixUserLocalStateDir, _usersFileName);
                var fileInformation = new FileInfo(path);

                // Disposing the stream returned by File.Create closes the handle before the read;
                // a fresh FileInfo is taken so its cached state reflects the new file.
                if (!fileInformation.Exists)
                    await using (File.Create(path))
                        fileInformation = new FileInfo(path);

                _usersFile = fileInformation;
                // Reads the file while the semaphore is still held; an empty file yields an empty
                // list.
                await FetchUsersAsync().ConfigureAwait(false);
            }
            catch
            {
            }
            finally
            {
                _userSemaphore.Release();
            }
        }

        /// <summary>
        ///     Updates the <see cref="User" /> information. If the PasswordHash in the <see cref="User" /> is null or empty, the
        ///     PasswordHash calculated from the existing User will be used.
        /// </summary>
        /// <param name="newUsers"></param>
        /// <returns></returns>
        public static async Task UsersUpdateWithPasswordValidationAsync(List<User> newUsers)
        {
            // Fills in password hashes for an incoming full list of users, then hands the list to
            // UsersUpdateAsync, which does the remaining validation and the swap.
            var sha512Provider = SHA512.Create();

            try
            {
                var existingUsers = await UsersGetAllAsync().ConfigureAwait(false);
                // Duplicates are rejected here before any user object is changed; for example, IDs
                // "a1" and "A1" throw, because the comparison ignores case.
                var duplicateIdsNew = newUsers.GroupBy(u => u.ID, StringComparer.InvariantCultureIgnoreCase)
                    .Where(g => g.Count() > 1)
                    .Select(g => g.Key).ToList();

                if (duplicateIdsNew.Count > 0)
                    throw new UserManagementException($"Duplicate user ID(s) found: {string.Join(", ", duplicateIdsNew)}");

                var duplicateUsernamesNew = newUsers.GroupBy(u => u.Username, StringComparer.InvariantCultureIgnoreCase)
                    .Where(g => g.Count() > 1)
                    .Select(g => g.Key).ToList();

                if (duplicateUsernamesNew.Count > 0)
                    throw new UserManagementException(
                        $"Duplicate username(s) found: {string.Join(", ", duplicateUsernamesNew)}");

                
                // Per user: an existing ID without a hash keeps its stored hash; a new ID with a
                // cleartext password is checked against the policy and hashed; the cleartext is
                // then cleared in every case.
                foreach (var user in newUsers)
                {
                    // Update Password Hash
                    var existingUser = existingUsers.FirstOrDefault(u => u.ID.Equals(user.ID, StringComparison.InvariantCultureIgnoreCase));
                    // An entry sent without a hash for an ID that is already stored keeps the
                    // stored hash.
                    if (string.IsNullOrEmpty(user.PasswordHash) && existingUser != null)
                    {
                        user.PasswordHash = existingUser.PasswordHash;
                    }
                    
                    // Use cleartext password, if PasswordHash isn't already set.
                    if (user.Password.IsNotNullOrWhiteSpace() && existingUser == null)
                    {
                        ValidateUserPassword(user.Password);
                        
                        var byteArray = Encoding.UTF8.GetBytes(user.Password);
                        var bytes = sha512Provider.ComputeHash(byteArray);
                        user.PasswordHash = Convert.ToBase64String(bytes);
                    }
                    // Clearing Password on every user keeps cleartext out of the list that becomes
                    // the store.
                    user.Password = null;
                }

                // A new user with neither a hash nor a password gets past this loop but is
                // rejected by the hash check in UsersUpdateAsync.
                await UsersUpdateAsync(newUsers).ConfigureAwait(false);
            }
            finally
            {
                sha512Provider?.Dispose();
            }
        }

        /// <summary>
        /// Returns normally when the password passes BoxPasswordValidator; otherwise throws
        /// UserManagementException with a text chosen from the validator's ErrorCode.
        /// </summary>
        public static void ValidateUserPassword(string password)
        {
            var validationResult = BoxPasswordValidator.Validate(password, false);
            if (!validationResult.IsValid)
            {
                // Any code not listed here falls through to the generic "Password validation
                // failed." text.
                var errorMessage = validationResult.ErrorCode switch
                {
                    "PASSWORD_EMPTY"      => "Password is not defined.",
                    "PASSWORD_TOO_SHORT"  => "Password must be at least 12 characters long.",
                    "MISSING_LOWERCASE"   => "Password must include at least one lowercase letter.",
                    "MISSING_UPPERCASE"   => "Password must include at least one uppercase letter.",
                    "MISSING_DIGIT"       => "Password must include at least one number.",
                    "MISSING_SPECIAL"     => "Password must include at least one special character.",
                    _                     => "Password validation failed."
                };
                throw new UserManagementException(errorMessage);
            }
        }
        
        /// <summary>
        /// Checks the whole list, then makes it the store; nothing is written to disk here, so
        /// UserPushChangesAsync must follow to persist it. A failing check throws and leaves _users
        /// unchanged.
        /// </summary>
        public static async Task UsersUpdateAsync(List<User> newUsers)
        {
            await ExecuteUserOperationAsync(async () =>
            {
                if (newUsers.Any(u => string.IsNullOrEmpty(u.ID)))
                    throw new UserManagementException("ID for one or more users not defined");

                if (newUsers.Any(u => string.IsNullOrEmpty(u.Username)))
                    throw new UserManagementException("Username for one or more users not defined");

                if (newUsers.Any(u => string.IsNullOrEmpty(u.PasswordHash)))
                {  // Check if there are users without password hash and show the corresponding error message
                    // The special hint appears only when every user without a hash is named
                    // exactly "ObdenixAdmin" (case-sensitive).
                    if (newUsers.Where(u => string.IsNullOrEmpty(u.PasswordHash)).All(u => u.Username.Equals("ObdenixAdmin")))
                    {
                        throw new UserManagementException("Before adding a new user first set a password for ObdenixAdmin by adding the Obdenix Box with this user.");
                    }
                    else
                    {
                        throw new UserManagementException("Password hash for one or more users not defined");
                    }
                }

                if (newUsers.Any(u => string.IsNullOrEmpty(u.RoleID)))
                    throw new UserManagementException("Role ID for one or more users not defined");

                // Duplicate usernames and IDs are checked again, this time with ordinal
                // ignore-case comparison.
                if (newUsers.GroupBy(u => u.Username, StringComparer.OrdinalIgnoreCase).Any(g => g.Count() > 1))
                    throw new UserManagementException("One or more users have duplicate usernames");

                if (newUsers.GroupBy(u => u.ID, StringComparer.OrdinalIgnoreCase).Any(g => g.Count() > 1))
                    throw new UserManagementException("One or more users have duplicate IDs");

                // Ensure the default user is not deleted
                var defaultUserOld = _users.FirstOrDefault(u => !string.IsNullOrEmpty(u.ID) && u.ID.Equals(Guid.Empty.ToString(), StringComparison.InvariantCultureIgnoreCase));
                if (defaultUserOld != null)
                {
                    var defaultUserNew = newUsers.Any(u => !string.IsNullOrEmpty(u.ID) &&
                                                                   u.ID.Equals(Guid.Empty.ToString(), StringComparison.InvariantCultureIgnoreCase));

                    if (!defaultUserNew)
                        throw new UserManagementException($"Deleting the default user '{defaultUserOld.Name}' is not possible");
                }

                // Check if default user role is changed
                var defaultUserNewList = newUsers.FirstOrDefault(u => !string.IsNullOrEmpty(u.ID) && u.ID.Equals(Guid.Empty.ToString()));
                if (defaultUserNewList != null && !defaultUserNewList.RoleID.Equals(Guid.Empty.ToString(),
                        StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new UserManagementException(
                        $"Changing the role of the default user '{defaultUserNewList}' is not allowed.");
                }

                // The caller's list object itself becomes the store, so later changes the caller
                // makes to it show up in _users.
                _users = newUsers;
            });
        }

        /// <summary>
        /// Returns the user whose ID is Guid.Empty, or null if the store has none.
        /// </summary>
        public static async Task<User> GetDefaultAdminUserAsync()
        {
            var user = await UserGetAsync(Guid.Empty.ToString()).ConfigureAwait(false);
            return user;
        }

        public static async Task<User> UserGetAsync(string id)
        {
            id.ThrowIfNullOrEmpty(nameof(id));

            var user = await ExecuteUserOperationAsync(() =>
            {
                // The ID match ignores case; the result is null when nothing matches.
                var user = _users.Where(u => u.ID.Equals(id, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                return Task.FromResult(user);
            });

            return user;
        }

        /// <summary>
        /// Both the username and the hash must match, each compared with ordinal ignore-case;
        /// otherwise the result is null.
        /// </summary>
        public static async Task<User> UserGetByCredentialsAsync(string userName, string passwordHash)
        {
            userName.ThrowIfNullOrEmpty(nameof(userName));

            var user = await ExecuteUserOperationAsync(() =>
            {
                var user = _users.Where(u =>
                        u.Username.Equals(userName, StringComparison.OrdinalIgnoreCase) &&
                        u.PasswordHash.Equals(passwordHash, StringComparison.OrdinalIgnoreCase))
                    .FirstOrDefault();
                return Task.FromResult(user);
            });

            return user;
        }

        public static async Task<IList<User>> UsersGetAllAsync()
        {
            var users = await ExecuteUserOperationAsync(() =>
            {
                // The read-only wrapper blocks adding and removing, but it holds the same User
                // instances, so setting their properties changes the store; a later replacement of
                // _users is not reflected in the wrapper.
                return Task.FromResult<IList<User>> (_users.AsReadOnly());
            });

            return users;
        }

        /// <summary>
        ///     Changes the stored PasswordHash for a specified user
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="passwordHash"></param>
        /// <param name="newPassword"></param>
        /// <returns></returns>
        public static async Task UserChangePasswordAsync(string userName, string passwordHash, string newPassword = null)
        {
            // newPassword is used only for the policy check; the stored value comes from
            // passwordHash.
            if (newPassword.IsNotNullOrWhiteSpace())
            {
                ValidateUserPassword(newPassword);
            }

            if (passwordHash.IsNullOrEmpty())
            {
                throw new Exception("passwordHash missing");
            }

            // passwordHash is Base64-decoded and the bytes are read as UTF-8 text, which is what
            // gets stored. For example, "YWJj" stores "abc". Invalid Base64 throws
            // FormatException.
            var passwordHashBytes = Convert.FromBase64String(passwordHash);
            var passwordHashString = Encoding.UTF8.GetString(passwordHashBytes);

            var users = await UsersGetAllAsync();

            // The username match ignores case; First throws InvalidOperationException when no user
            // matches.
            var user = users
                .Where(u => u.Username.Equals(userName, StringComparison.OrdinalIgnoreCase))
                .First();
            // This user is the same object that _users holds, so the assignment changes the store
            // before the push writes it out.
            user.PasswordHash = passwordHashString;

            await UserPushChangesAsync();
        }

        /// <summary>
        /// Writes the whole current list as indented JSON, then re-reads the file, so _users
        /// afterwards holds freshly deserialized objects.
        /// </summary>
        public static async Task UserPushChangesAsync()
        {
            await ExecuteUserOperationAsync(async () =>
            {
                await File.WriteAllTextAsync(_usersFile.FullName, JsonConvert.SerializeObject(_users, Formatting.Indented));
                await FetchUsersAsync();
            });
        }

        /// <summary>
        /// Loads the users file on first use and then runs the operation; a null operation does
        /// nothing and does not load.
        /// </summary>
        private static async Task ExecuteUserOperationAsync(Func<Task> operation)
        {
            if (operation == null)
                return;

            if (_usersFile == null || _users == null)
                await InitializeUsersAsync();

            await operation.Invoke();
        }

        /// <summary>
        /// Same as the non-generic variant, but returns default(T) for a null operation and
        /// otherwise passes the operation's result through.
        /// </summary>
        private static async Task<T> ExecuteUserOperationAsync<T>(Func<Task<T>> operation)
        {
            if (operation == null)
                return default(T);

            if (_usersFile == null || _users == null)
                await InitializeUsersAsync().ConfigureAwait(false);

            var result = await operation.Invoke();
            return result;
        }

        /// <summary>
        /// An empty file, such as the one InitializeUsersAsync creates, gives an empty list instead
        /// of a deserialized one.
        /// </summary>
        private static async Task FetchUsersAsync()
        {
            var rawJson = await File.ReadAllTextAsync(_usersFile.FullName).ConfigureAwait(false); ;

            if (string.IsNullOrEmpty(rawJson))
            {
                _users = new List<User>();
            }
            else
            {
                _users = JsonConvert.DeserializeObject<List<User>>(rawJson);
            }
        }

        /// <summary>
        /// Builds one UserModel per stored user with its matching RoleModel attached, and adds a
        /// synthetic entry for a logged-in Windows admin.
        /// </summary>
        public static async Task<List<UserModel>> GetUsersWithRoleAsync(bool isWindowsAdmin, string loggedInUserName)
        {
            var usersList = await UsersGetAllAsync().ConfigureAwait(false);
            var roles = await RoleGetAllAsync().ConfigureAwait(false);

            var usersWithRoleList = new List<UserModel>();

            foreach (var user in usersList)
            {
                var oUser = new UserModel(user);

                if (roles != null && roles.Any())
                {
                    // Roles are matched by case-sensitive ID equality, and role is null for a user
                    // whose RoleID matches no role; when there are no roles at all, Role is left
                    // unset.
                    var role = roles.FirstOrDefault(p => p.ID == user.RoleID);
                    var oRole = new RoleModel(role);
                    oUser.Role = oRole;
                }

                usersWithRoleList.Add(oUser);
            }

            // The Windows admin entry is not stored; its role is named and identified by the
            // username and has all eleven permission flags set to true.
            if (isWindowsAdmin)
            {
                var windowsUser = new UserModel()
                {
                    Username = loggedInUserName, IsWindowsAdmin = true,
                    Role = new RoleModel
                    {
                        Name = loggedInUserName,
                        ID = loggedInUserName,
                        CanManageLogs = true,
                        CanManageUsers = true,
                        CanManageVisualizations = true,
                        CanReadData = true,
                        CanWriteData = true,
                        CanSetProperties = true,
                        CanSetResolution = true,
                        CanSetResources = true,
                        CanTakeScreenshot = true,
                        CanSetSystemSettings = true,
                        CanUseCloudCommunication = true
                    }
                };

                usersWithRoleList.Add(windowsUser);
            }

            return usersWithRoleList;
        }

        #endregion User Management

        #region Role Management

        /// <summary>
        /// Serializes InitializeRolesAsync in the same way _userSemaphore does for users.
        /// </summary>
        private static readonly SemaphoreSlim _roleSemaphore = new SemaphoreSlim(1, 1);
        private static readonly string _rolesFileName = "roles.json";
        private static List<Role> _roles;
        private static FileInfo _rolesFile;

        /// <summary>
        /// Mirrors InitializeUsersAsync except that exceptions propagate to the caller after the
        /// semaphore is released.
        /// </summary>
        private static async Task InitializeRolesAsync()
        {
            await _roleSemaphore.WaitAsync().ConfigureAwait(false);

            try
            {
                var path = Path.Combine(Constants.ObdenixUserLocalStateDir, _rolesFileName);
                var fileInformation = new FileInfo(path);

                if (!fileInformation.Exists)
                    await using (File.Create(path))
                        fileInformation = new FileInfo(path);

                _rolesFile = fileInformation;
                await FetchRolesAsync();
            }
            finally
            {
                _roleSemaphore.Release();
            }
        }

        /// <summary>
        /// Validates the whole role list and swaps it in memory; RolePushChangesAsync must follow
        /// to persist it. A failing check throws and leaves _roles unchanged.
        /// </summary>
        public static async Task RolesUpdateAsync(List<Role> newRoles)
        {
            await ExecuteRoleOperationAsync(async () =>
            {
                if (newRoles.Any(r => string.IsNullOrEmpty(r.ID)))
                    throw new UserManagementException("ID for one or more roles missing");

                if (newRoles.Any(r => string.IsNullOrEmpty(r.Name)))
                    throw new UserManagementException("Name for one or more roles missing");

                if (newRoles.GroupBy(r => r.Name, StringComparer.OrdinalIgnoreCase).Any(g => g.Count() > 1))
                    throw new UserManagementException("One or more roles have duplicate names");

                if (newRoles.GroupBy(r => r.ID, StringComparer.OrdinalIgnoreCase).Any(g => g.Count() > 1))
                    throw new UserManagementException("One or more roles have duplicate IDs");

                // Ensure the default role is not deleted
                var defaultRoleOld =
                    _roles.FirstOrDefault(r =>
                        !string.IsNullOrEmpty(r.ID) && r.ID.Equals(Guid.Empty.ToString()));
                if (defaultRoleOld != null)
                {
                    var defaultRoleNew = newRoles.Any(r =>
                        !string.IsNullOrEmpty(r.ID) && r.ID.Equals(Guid.Empty.ToString()));

                    if (!defaultRoleNew)
                        throw new UserManagementException($"Deleting the default role '{defaultRoleOld.Name}' is not possible");
                }

                var defaultRoleNewRole = newRoles.FirstOrDefault(r =>
                    !string.IsNullOrEmpty(r.ID) && r.ID.Equals(Guid.Empty.ToString()));
                // The default role must keep all eleven permission flags true; for example,
                // sending it with CanTakeScreenshot false throws.
                if (defaultRoleNewRole != null)
                {
                    // Ensure the permissions of the default role are not changed
                    if (!(defaultRoleNewRole.CanManageLogs && 
                          defaultRoleNewRole.CanManageUsers &&
                          defaultRoleNewRole.CanManageVisualizations &&
                          defaultRoleNewRole.CanReadData &&
                          defaultRoleNewRole.CanSetProperties &&
                          defaultRoleNewRole.CanSetResolution &&
                          defaultRoleNewRole.CanSetResources &&
                          defaultRoleNewRole.CanSetSystemSettings &&
                          defaultRoleNewRole.CanTakeScreenshot &&
                          defaultRoleNewRole.CanUseCloudCommunication &&
                          defaultRoleNewRole.CanWriteData))
                    {
                        throw new UserManagementException($"Changing the permissions of the default role '{defaultRoleNewRole.Name}' is not possible");
                    }
                }
                // As with users, the caller's list object becomes the store.
                _roles = newRoles;
            });
        }

        public static async Task<Role> RoleGetAsync(string id)
        {
            id.ThrowIfNullOrEmpty(nameof(id));

            // The ID match ignores case; the result is null when nothing matches.
            var role = await ExecuteRoleOperationAsync(async () => { return _roles.Where(r => r.ID.Equals(id, StringComparison.OrdinalIgnoreCase)).FirstOrDefault(); });

            return role;
        }
        
        public static async Task<Role> RoleGetAsync(User user)
        {
            user.ThrowIfNull(nameof(user));

            // Unlike the ID overload, this compares the user's RoleID with exact string equality.
            var role = await ExecuteRoleOperationAsync(async () => { return _roles.Where(r => r.ID.Equals(user.RoleID)).FirstOrDefault(); });

            return role;
        }

        /// <summary>
        /// Windows admins get a synthetic role, built without reading the store, that has every
        /// flag true except CanUseCloudCommunication.
        /// </summary>
        public static async Task<Role> RoleGetByUsernameAsync(bool isWindowsAdminUser, string username)
        {
            if (isWindowsAdminUser)
            {
                return new Role
                {
                    Name = username,
                    ID = username,
                    CanManageLogs = true,
                    CanManageUsers = true,
                    CanManageVisualizations = true,
                    CanWriteData = true,
                    CanReadData = true,
                    CanSetProperties = true,
                    CanSetResolution = true,
                    CanSetResources = true,
                    CanTakeScreenshot = true,
                    CanSetSystemSettings = true,
                    CanUseCloudCommunication = false
                };
            }

            var users = await UsersGetAllAsync().ConfigureAwait(false);

            // The username match ignores case; when nothing matches, null is passed on to
            // RoleGetAsync(User), which checks its argument with ThrowIfNull.
            var userObject = users.FirstOrDefault(p => p.Username.Equals(username, StringComparison.OrdinalIgnoreCase));
            var role = await RoleGetAsync(userObject);
            return role;
        }

        public static async Task<IList<Role>> RoleGetAllAsync()
        {
            return await ExecuteRoleOperationAsync(() => { return Task.FromResult<IList<Role>>(_roles.AsReadOnly());});
        }

        /// <summary>
        /// Unlike UserPushChangesAsync, this does not re-read the file, so _roles keeps the same
        /// instances.
        /// </summary>
        public static async Task RolePushChangesAsync()
        {
            await ExecuteRoleOperationAsync(async () =>
            {
                await File.WriteAllTextAsync(_rolesFile.FullName, JsonConvert.SerializeObject(_roles, Formatting.Indented));
            });
        }

        /// <summary>
        /// Loads the roles file on first use, then runs the operation; a null operation does
        /// nothing.
        /// </summary>
        private static async Task ExecuteRoleOperationAsync(Func<Task> operation)
        {
            if (operation == null)
                return;

            if (_rolesFile == null || _roles == null)
                await InitializeRolesAsync();

            await operation.Invoke();
        }

        /// <summary>
        /// Generic variant that returns default(T) for a null operation.
        /// </summary>
        private static async Task<T> ExecuteRoleOperationAsync<T>(Func<Task<T>> operation)
        {
            if (operation == null)
                return default(T);

            if (_rolesFile == null || _roles == null)
                await InitializeRolesAsync();

            var result = await operation.Invoke();
            return result;
        }

        /// <summary>
        /// An empty roles file gives an empty list.
        /// </summary>
        private static async Task FetchRolesAsync()
        {
            var rawJson = await File.ReadAllTextAsync(_rolesFile.FullName).ConfigureAwait(false);

            if (string.IsNullOrEmpty(rawJson))
            {
                _roles = new List<Role>();
            }
            else
            {
                _roles = JsonConvert.DeserializeObject<List<Role>>(rawJson);
            }
        }

        #endregion Role Management

        /// <summary>
        /// Creates the Administrator role and the ObdenixAdmin user with the Guid.Empty ID, in that
        /// order, and writes both files only after both steps succeed, roles first.
        /// </summary>
        public static async Task AddDefaultUserAndRoleAsync(string passwordHash)
        {
            var adminUserName = "ObdenixAdmin";

            try
            {
                await ExecuteRoleOperationAsync(async () =>
                {
                    var adminRoleName = "Administrator";

                    // First check whether the admin role already exists, if not then check whether a custom role with the same name already exists
                    var defaultRole = _roles.FirstOrDefault(r =>
                        r.ID.Equals(Guid.Empty.ToString(), StringComparison.InvariantCultureIgnoreCase));

                    if (defaultRole == null)
                    {
                        // A role named Administrator (ignoring case) with a different ID blocks
                        // creation of the default role.
                        if (_roles.Any(r => r.Name.Equals(adminRoleName, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            throw new Exception(
                                $"A custom role with the name {adminRoleName} already exists. Please change the name of this role.");
                        }

                        var adminRole = new Role(adminRoleName)
                        {
                            ID = Guid.Empty.ToString(),
                            CanManageLogs = true,
                            CanManageVisualizations = true,
                            CanManageUsers = true,
                            CanReadData = true,
                            CanWriteData = true,
                            CanSetProperties = true,
                            CanSetResolution = true,
                            CanSetResources = true,
                            CanSetSystemSettings = true,
                            CanTakeScreenshot = true,
                            CanUseCloudCommunication = true
                        };

                        // The role is added only in memory; if the user step then throws, it stays
                        // in _roles but this call does not write it to disk.
                        _roles.Add(adminRole);
                    }
                }).ConfigureAwait(false);


                await ExecuteUserOperationAsync(async () =>
                {
                    var defaultUser = _users.FirstOrDefault(u =>
                        u.ID.Equals(Guid.Empty.ToString(), StringComparison.InvariantCultureIgnoreCase));

                    // An existing default user makes the call fail, so it succeeds at most once
                    // per store.
                    if (defaultUser != null)
                    {
                        throw new Exception($"The default '{adminUserName}' is already present.");
                    }

                    // This compares the Name property, not Username, with "ObdenixAdmin", ignoring
                    // case.
                    if (_users.Any(u => u.Name.Equals(adminUserName, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        throw new Exception(
                            $"A custom user with the name '{adminUserName}' already exists. Please change the name of this user.");
                    }

                    // passwordHash is stored as given, without hashing; AuthenticateAsync accepts
                    // it only if it is the Base64 SHA-512 form that
                    // ValidateUserCredentialsInUsersStoreAsync computes.
                    var user = new User(adminUserName)
                    { PasswordHash = passwordHash, ID = Guid.Empty.ToString(), RoleID = Guid.Empty.ToString() };
                    _users.Add(user);
                }).ConfigureAwait(false);

                await RolePushChangesAsync().ConfigureAwait(false);
                await UserPushChangesAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Every failure, including the checks above, is rethrown under one message with
                // the original exception as InnerException.
                throw new Exception($"Could not create default '{adminUserName}' user.", e);
            }
        }
}
