/*
 * Splits a Windows identity name into the user name to use and whether it belongs to a domain.
 */
using System;
using System.Linq;

namespace Obdenix.HUB.Common.Helpers
{
    public static class WindowsUserHelper
    {
        public static (string UserName, bool IsDomainUser) GetUser(string identityName)
        {
            if (string.IsNullOrWhiteSpace(identityName))
            {
                return (string.Empty, false);
            }

            identityName = identityName.Trim();

            if (identityName.Contains('\\'))
            {
                // Only the first backslash separates; a prefix equal to the local machine name
                // yields the bare user name, e.g. "PC01\bob" on PC01 gives ("bob", false), while
                // any other prefix keeps the full name as a domain user.
                var split = identityName.Split('\\', 2);
                var domainName = split[0];
                var userName = split.Last();

                if (domainName.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                {
                    return (userName, false);
                }

                return (identityName, true);
            }

            if (identityName.Contains('@'))
            {
                return (identityName, true);
            }

            return (identityName, false);
        }
    }
}
