/*
 * Checks Windows credentials and group membership through
 * System.DirectoryServices.AccountManagement, against the local machine or a named domain.
 * Membership answers are cached per user and group in groupCaching, which
 * AddUserToWindowsUserGroup and IsUserInGroups share under a lock held only around dictionary
 * access, not across directory queries. Private helpers open a PrincipalContext per call through
 * CreateContext and look up users and groups by SAM account name.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using Obdenix.Common.Exceptions;

namespace Obdenix.Common.Helpers
{
    /// <summary>
    /// Group results are cached in a static dictionary keyed by the user name exactly as passed
    /// (case-sensitive), after its domain for a domain check. Entries are never removed, so a
    /// result holds for the life of the process.
    /// </summary>
    public static class WindowsUserHelper
    {
        /// <summary>
        /// Maps a user key to (group name, is member) pairs; IsUserInGroups adds a key before
        /// querying the directory, so its later writes can index the key directly.
        /// </summary>
        private static Dictionary<string, List<Tuple<string, bool>>> groupCaching = new Dictionary<string, List<Tuple<string, bool>>>();

        #region Public

        /// <summary>
        /// Validate Windows user credentials. Supports local users, or '.\UserName' and 'DomainName\UserName'.
        /// </summary>
        public static bool ValidateWindowsCredentials(string userNameAndDomain, string password, out string domainName, out string domainUserName)
        {
            domainName = null;
            domainUserName = null;

            if (!userNameAndDomain.IsNotNullOrWhiteSpace() || !password.IsNotNullOrWhiteSpace())
            {
                return false;
            }

            // Splits "DOMAIN\bob" into domain DOMAIN and user bob; a name without a backslash is a
            // local user, and segments past the second are ignored.
            var parts = userNameAndDomain.Split('\\');
            string userName;
            string domain = null;

            if (parts.Length > 1)
            {
                userName = parts[1];
                domain = parts[0];
            }
            else
            {
                userName = parts[0];
            }

            bool result;

            // A domain equal to this machine's name, compared case-insensitively, is checked
            // against the local account store like a name with no domain.
            if (domain == null || domain.ToUpperInvariant() == Environment.MachineName.ToUpperInvariant())
            {
                domainName = null;
                using (var principalContext = new PrincipalContext(ContextType.Machine))
                {
                    result = principalContext.ValidateCredentials(userName, password);
                }
            }
            else
            {
                // Only the domain branch reports the domain and bare user name back to the caller.
                domainName = domain;
                domainUserName = userName;
                using (var principalContext = new PrincipalContext(ContextType.Domain, domain))
                {
                    result = principalContext.ValidateCredentials(userName, password);
                }
            }

            return result;
        }

        /// <summary>
        /// Add a user to a Windows user group. Create group if not exist.
        /// </summary>
        public static void AddUserToWindowsUserGroup(string userName, string groupName)
        {
            // Group lookup and creation use the machine context, since no domain is passed.
            if (!IsWindowsGroupExists(groupName))
            {
                CreateWindowsGroup(groupName);
            }

            // GetWindowsUserByName throws UserNotFoundException for a missing account, before any
            // group change is made.
            using (var principalContext = new PrincipalContext(ContextType.Machine))
            using (var user = GetWindowsUserByName(userName, principalContext))
            {
                AddUserToWindowsGroup(user, groupName);

                // Records the membership as true under the user name as passed, without a domain
                // prefix, so a local IsUserInGroups check for it needs no query.
                lock (groupCaching)
                {
                    if (!groupCaching.ContainsKey(userName))
                    {
                        groupCaching.Add(userName, new List<Tuple<string, bool>>());
                    }

                    // An existing entry for the group is overwritten rather than a second one
                    // added.
                    if (groupCaching[userName].Any(g => g.Item1 == groupName))
                    {
                        var index = groupCaching[userName].IndexOf(g => g.Item1 == groupName);
                        groupCaching[userName][index] = new Tuple<string, bool>(groupName, true);
                    }
                    else
                    {
                        groupCaching[userName].Add(new Tuple<string, bool>(groupName, true));
                    }
                }
            }
        }

        /// <summary>
        /// Check if user is in group (local or remote).
        /// </summary>
        public static bool IsUserInGroups(string userName, string[] groupNames, string domainName = null)
        {
            // A domain user is cached apart from a local user of the same name.
            var cacheKey = domainName.IsNotNullOrWhiteSpace() ? domainName + "\\" + userName : userName;

            // A group cached as false ends the check with false at once, a group not cached marks
            // a miss, and if every group is cached as true the answer is true without a query;
            // empty groupNames on a cached key also give true.
            lock (groupCaching)
            {
                if (groupCaching.ContainsKey(cacheKey))
                {
                    var cacheMisss = false;

                    foreach (var group in groupNames)
                    {
                        if (!groupCaching[cacheKey].Any(g => g.Item1 == group))
                        {
                            cacheMisss = true;
                            continue;
                        }

                        // FirstOrDefault takes the earliest entry for the group, so when several
                        // entries exist the first one decides.
                        if (groupCaching[cacheKey].Any(g => g.Item1 == group)
                            && groupCaching[cacheKey].FirstOrDefault(g => g.Item1 == group).Item2 == false)
                        {
                            return false;
                        }
                    }

                    if (!cacheMisss)
                    {
                        return true;
                    }
                }
                else
                {
                    // Added here so the lookup below can append to this key.
                    groupCaching.Add(cacheKey, new List<Tuple<string, bool>>());
                }
            }

            // On a miss every requested group is queried again, including those already cached,
            // and each result is appended.
            using (var principalContext = CreateContext(domainName))
            using (var user = GetWindowsUserByName(userName, principalContext))
            {
                if (user == null)
                {
                    return false;
                }

                var result = false;

                foreach (var groupName in groupNames)
                {
                    // GetPrincipal returns null for an unknown group, which counts as not a
                    // member.
                    using (var group = GetPrincipal(groupName, false, principalContext) as GroupPrincipal)
                    {
                        if (group != null && IsUserInGroup(group, user))
                        {
                            lock (groupCaching)
                            {
                                groupCaching[cacheKey].Add(new Tuple<string, bool>(groupName, true));
                            }
                        }
                        else
                        {
                            lock (groupCaching)
                            {
                                groupCaching[cacheKey].Add(new Tuple<string, bool>(groupName, false));
                            }
                            // result marks that at least one group failed, so the method returns
                            // true only when the user is in all of them. Example: groups {A, B}
                            // with the user only in A caches (A, true) and (B, false) and returns
                            // false; the next call returns false from the cache.
                            result = true;
                        }
                    }
                }

                return !result;
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Looks the group up by name, or by SID for Administrators; a null result means it does
        /// not exist.
        /// </summary>
        private static bool IsWindowsGroupExists(string groupName, string domainName = null)
        {
            using (var principalContext = CreateContext(domainName))
            using (var group = GetPrincipal(groupName, false, principalContext) as GroupPrincipal)
            {
                return group != null;
            }
        }

        /// <summary>
        /// Unlike GetPrincipal, a missing user here is an exception, not null.
        /// </summary>
        private static UserPrincipal GetWindowsUserByName(string userName, PrincipalContext principalContext)
        {
            var user = (UserPrincipal)GetPrincipal(userName, true, principalContext);

            if (user == null)
            {
                throw new UserNotFoundException($"Windows user '{userName}' not found.");
            }

            return user;
        }

        /// <summary>
        /// Saves a new group with the given name in the machine store, or in the domain when one is
        /// passed.
        /// </summary>
        private static void CreateWindowsGroup(string groupName, string domainName = null)
        {
            using (var principalContext = CreateContext(domainName))
            using (GroupPrincipal group = new GroupPrincipal(principalContext, groupName))
            {
                group.Save();
            }
        }

        /// <summary>
        /// Opens its own context for the group, separate from the one the user was found in, and
        /// persists the change with Save.
        /// </summary>
        private static void AddUserToWindowsGroup(UserPrincipal user, string groupName, string domainName = null)
        {
            using (var principalContext = CreateContext(domainName))
            using (var group = (GroupPrincipal)GetPrincipal(groupName, false, principalContext))
            {
                group.Members.Add(user);
                group.Save();
            }
        }

        private static Principal GetPrincipal(string samAccountName, bool isUser, PrincipalContext principalContext)
        {
            // The built-in Administrators group is found by its well-known SID S-1-5-32-544, so
            // the lookup does not depend on the group's localized name.
            if (!isUser && samAccountName == "Administrators")
            {
                return Principal.FindByIdentity(principalContext, IdentityType.Sid, "S-1-5-32-544");
            }
            else
            {
                return Principal.FindByIdentity(principalContext, IdentityType.SamAccountName, samAccountName);
            }
        }

        /// <summary>
        /// A domain failing IsNotNullOrWhiteSpace selects the local machine store; anything else is
        /// bound as a domain name.
        /// </summary>
        private static PrincipalContext CreateContext(string domainName)
        {
            if (!domainName.IsNotNullOrWhiteSpace())
            {
                return new PrincipalContext(ContextType.Machine);
            }

            return new PrincipalContext(ContextType.Domain, domainName);
        }

        /// <summary>
        /// Walks the members by hand, matching SAM account names case-insensitively and skipping
        /// members that have none.
        /// </summary>
        private static bool IsUserInGroup(GroupPrincipal group, UserPrincipal user)
        {
            var enumerator = group.Members.GetEnumerator();

            bool isNext = false;
            do
            {
                // A PrincipalOperationException is swallowed and the walk goes on while the last
                // MoveNext had found a member; if the first MoveNext throws, isNext is still false
                // and the result is false.
                try
                {
                    isNext = enumerator.MoveNext();
                    if (isNext &&
                        enumerator.Current.SamAccountName != null &&
                        enumerator.Current.SamAccountName.Equals(user.SamAccountName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
                catch (PrincipalOperationException)
                {
                }
            } while (isNext);

            return false;
        }
        #endregion
    }
}
