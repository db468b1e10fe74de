// Stand-in for the OPC UA .NET stack's security policy and transport profile names (assembly
// Opc.Ua.Core, namespace Opc.Ua): the Designer labels a server's endpoints with them.
using System;

namespace Opc.Ua
{
    public static class SecurityPolicies
    {
        /// <summary>
        /// The short name of a security policy URI: the part after '#'
        /// ("http://opcfoundation.org/UA/SecurityPolicy#Basic256Sha256" gives "Basic256Sha256");
        /// a URI without '#' is returned as it is, null gives null.
        /// </summary>
        public static string GetDisplayName(string policyUri)
        {
            if (policyUri == null)
            {
                return null;
            }

            int mark = policyUri.LastIndexOf('#');
            return mark >= 0 ? policyUri.Substring(mark + 1) : policyUri;
        }
    }

    public static class Profiles
    {
        /// <summary>
        /// The transport profile URI without surrounding blanks or a trailing '/'; null gives "".
        /// </summary>
        public static string NormalizeUri(string profileUri)
        {
            return (profileUri ?? string.Empty).Trim().TrimEnd('/');
        }
    }
}
