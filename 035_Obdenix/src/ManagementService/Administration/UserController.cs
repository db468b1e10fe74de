/*
 * Changes the password of a local Windows account after checking that the user name and the new
 * password are not blank. The public method also stores the prompt-for-password-change flag in the
 * server configuration, then turns a false result from the private change into an
 * InvalidOperationException.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Globalization;
using System.Threading.Tasks;
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.ManagementService.Core;

namespace Obdenix.ManagementService.Administration
{
    public class UserController
    {
        private readonly ControllerModel _controllers;

        public UserController(ControllerModel controllers)
        {
            _controllers = controllers;
        }

        public async Task ProcessPasswordChangeRequestAsync(string newPassword, string oldPassword, string userName, bool changePasswordFlag)
        {
            if (string.IsNullOrWhiteSpace(userName))
                throw new ArgumentException(Messages.Get("Update_Service_Password_Username_Empty", CultureInfo.InvariantCulture));

            if (string.IsNullOrWhiteSpace(newPassword))
                throw new ArgumentException(Messages.Get("Update_Service_Password_newPass_Empty", CultureInfo.InvariantCulture));

            // The flag is set before the change is attempted, so it stays as given even when the
            // change then fails.
            ManagementServerConfig.PromptForPasswordChange = changePasswordFlag;

            // A failed change is reported to the caller as an exception.
            if (!await ChangePasswordAsync(userName, oldPassword, newPassword).ConfigureAwait(false))
                throw new InvalidOperationException("The password could not be changed.");
        }

        /// <summary>
        /// Runs synchronously and returns a completed task. Its checks repeat those of the caller.
        /// Every failure, including its own ArgumentExceptions such as an unknown user, is logged
        /// on a background task and becomes false.
        /// </summary>
        private Task<bool> ChangePasswordAsync(string username, string oldPassword, string newPassword)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(username))
                    throw new ArgumentException(Messages.Get("Update_Service_Password_Username_Empty", CultureInfo.InvariantCulture));

                if (string.IsNullOrWhiteSpace(newPassword))
                    throw new ArgumentException(Messages.Get("Update_Service_Password_newPass_Empty", CultureInfo.InvariantCulture));

                using (PrincipalContext pc = new PrincipalContext(ContextType.Machine))
                using (UserPrincipal user = UserPrincipal.FindByIdentity(pc, IdentityType.SamAccountName, username))
                {
                    if (user is null)
                        throw new ArgumentException(Messages.Get("Update_Service_Password_User_Not_Found", CultureInfo.InvariantCulture));

                    // ChangePassword takes the current password rather than resetting it. The
                    // machine context means only local accounts are found.
                    user.ChangePassword(oldPassword, newPassword);
                    user.Save();
                    return Task.FromResult(true);
                }
            }
            catch (PasswordException pEx)
            {
                Task.Run(async () => Log.Error(pEx.ToString()));
                return Task.FromResult(false);
            }
            catch (Exception ex)
            {
                Task.Run(async () => Log.Error(ex.ToString()));
                return Task.FromResult(false);
            }
        }
    }
}
