using System;
using System.DirectoryServices.AccountManagement;

namespace Obdenix.Designer.Helpers;

internal static class UserHelper
{

    public static bool ValidateWindowsCredentials(string userNameAndDomain, string password)
    {
        if (userNameAndDomain.IsNullOrWhiteSpace() || password.IsNullOrWhiteSpace())
        {
            return false;
        }

        try
        {
            var splittedUserNameAndDomain = userNameAndDomain.Split('\\');
            string userToValidate;
            string domain = null;

            if (splittedUserNameAndDomain.Length > 1)
            {
                // Domain is defined.
                userToValidate = splittedUserNameAndDomain[1];
                domain = splittedUserNameAndDomain[0];
            }
            else
            {
                userToValidate = splittedUserNameAndDomain[0];
            }

            // Without a domain the local user is checked, otherwise the specific domain.
            if (domain.IsNullOrWhiteSpace())
            {
                using (var machineContext = new PrincipalContext(ContextType.Machine))
                {
                    return machineContext.ValidateCredentials(userToValidate, password);
                }
            }

            using (var userContext = new PrincipalContext(ContextType.Domain, domain))
            {
                return userContext.ValidateCredentials(userToValidate, password);
            }
        }
        catch (Exception ex)
        {
            // Any failure, for example a domain context that cannot be created, is logged and
            // reported as invalid credentials.
            LogHelper.Error(ex);
        }

        return false;
    }

    public static bool TryGetUserNameAndDomain(string userNameAndDomain, out string userName, out string domain)
    {
        if (userNameAndDomain == null)
        {
            userNameAndDomain = string.Empty;
        }

        var dashIndex = userNameAndDomain.IndexOf("\\");

        domain = dashIndex > -1 ? userNameAndDomain.Substring(0, dashIndex) : null;
        userName = dashIndex > -1 ? userNameAndDomain.Substring(dashIndex + 1) : userNameAndDomain;

        var result = userName != null && domain != null;

        if (domain == null)
        {
            domain = string.Empty;
        }

        return result;
    }
}
