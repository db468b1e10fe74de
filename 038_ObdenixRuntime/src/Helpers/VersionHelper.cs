/*
 * Reads version and branch information for the running assembly: the version comes from its file
 * version info, and the branch from its title attribute, cached after the first call.
 */
using Obdenix.Common.Core.Versioning;
using System.Reflection;

namespace Obdenix.Runtime.Helpers
{
    public static class VersionHelper
    {
        private static string _sBranchName;

        public static ProductVersion GetCurrentVersion()
        {
            var info = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

            // The four product version parts are combined with the private part of the file
            // version.
            return new ProductVersion(info.ProductMajorPart, info.ProductMinorPart, info.ProductBuildPart, info.ProductPrivatePart, info.FilePrivatePart);
        }

        public static string GetBranchName()
        {
            // The branch is worked out once, and later calls return the cached value, including
            // the "master" fallback.
            if (_sBranchName != null)
            {
                return _sBranchName;
            }

            // A missing title attribute falls back to the bare product name, which then yields
            // "master".
            var branchName = (Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute)).SingleOrDefault() as AssemblyTitleAttribute)?.Title ?? "Obdenix Runtime Desktop";
            // The title must be strictly longer than the product name, so "Obdenix Runtime
            // Desktop X" gives branch "X" and a bare title falls back to "master".
            if (branchName.Length > "Obdenix Runtime Desktop".Length &&
                branchName.StartsWith("Obdenix Runtime Desktop"))
            {
                _sBranchName = branchName.Substring("Obdenix Runtime Desktop".Length).Trim();
            }
            else
            {
                _sBranchName = "master";
            }

            return _sBranchName;
        }
    }
}
