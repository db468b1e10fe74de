using System;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;

using Obdenix.Common.Logging;

namespace Obdenix.Runtime
{
    public static class UserHelper
    {
        public static bool ValidateWindowsCredentials(string userNameAndDomain, string password)
        {
            // A blank name or password returns false without querying any account store.
            if (userNameAndDomain.IsNullOrWhiteSpace() || password.IsNullOrWhiteSpace()) return false;
            try
            {
                // For "CORP\jdoe", CORP is the domain and jdoe the user; for "a\b\c" the user is
                // "b" and "c" is ignored. "\jdoe" gives an empty domain, so the local machine is
                // used.
                string[] nameParts = userNameAndDomain.Split('\\');
                string userName;
                string domainName = null;

                if (nameParts.Length > 1)
                {
                    userName = nameParts[1];
                    domainName = nameParts[0];
                }
                else
                {
                    userName = nameParts[0];
                }

                if (domainName.IsNullOrWhiteSpace())
                {
                    using (PrincipalContext pc = new PrincipalContext(ContextType.Machine))
                    {
                        return pc.ValidateCredentials(userName, password);
                    }
                }
                else
                {
                    using (PrincipalContext pc = new PrincipalContext(ContextType.Domain, domainName))
                    {
                        return pc.ValidateCredentials(userName, password);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as an unreachable domain, is logged and gives false.
                Log.Error(ex);
            }

            return false;
        }

        /// <summary>
        /// Tries the get user name and domain from a account name.
        /// </summary>
        /// <param name="userNameAndDomain">The joint account name.</param>
        /// <param name="userName">The separated user name.</param>
        /// <param name="domain">The separated domain name.</param>
        /// <returns></returns>
        public static bool TryGetUserNameAndDomain(string userNameAndDomain, out string userName, out string domain)
        {
            if (userNameAndDomain == null)
                userNameAndDomain = String.Empty;

            // Splits at the first backslash, so "a\b\c" gives domain "a" and user "b\c", unlike
            // ValidateWindowsCredentials. Without a backslash the whole input is the user name,
            // the domain is empty and the result is false; null input counts as empty.
            int index = userNameAndDomain.IndexOf(@"\");
            // If next line evaluates to null; the string has no domain name.
            domain = (index > -1) ? userNameAndDomain.Substring(0, index) : null;
            userName = (index > -1) ? userNameAndDomain.Substring(index + 1) : userNameAndDomain;

            bool foundSomething = userName != null && domain != null;

            if (domain == null)
                domain = String.Empty;

            return foundSomething;
        }
    }
}
