/*
 * Reads version and build facts from the executing assembly's file version info and attributes,
 * and caches each one in a static field on first access. These values are exposed to the UI and to
 * branch checks.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using Obdenix.Common.Core.Versioning;

namespace Obdenix.Designer.Core.Versioning
{
    public static class CurrentVersion
    {
        private static ProductVersion _sCurrentVersion;

        public static ProductVersion Version
        {
            get
            {
                if (_sCurrentVersion == null)
                {
                    FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                    int debugBuild = versionInfo.FilePrivatePart;
                    _sCurrentVersion = new ProductVersion(versionInfo.ProductMajorPart, versionInfo.ProductMinorPart, versionInfo.ProductBuildPart, versionInfo.ProductPrivatePart, debugBuild);
                }
                return _sCurrentVersion;
            }
        }

        public static int? DebugBuildCount => Version?.DebugBuild;

        private static bool? _sIsCurrentDebug;

        public static bool? IsCurrentDebug
        {
            get
            {
                if (!_sIsCurrentDebug.HasValue)
                {
                    // When the configuration attribute is missing, the result is null, and since
                    // HasValue stays false it is looked up again on every access.
                    _sIsCurrentDebug = (Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyConfigurationAttribute)).SingleOrDefault() as AssemblyConfigurationAttribute)?.Configuration.Equals("Debug", StringComparison.InvariantCultureIgnoreCase);
                }
                return _sIsCurrentDebug;
            }
        }

        /// <summary>
        /// Exact, case-sensitive comparison with the branch name.
        /// </summary>
        public static bool IsCurrentDevMaster => BranchName.Equals("dev_master");

        /// <summary>
        /// A null debug flag counts as not debug, so the element is collapsed.
        /// </summary>
        public static Visibility ShowOnlyWhenDebug => (IsCurrentDebug.GetValueOrDefault() ? Visibility.Visible : Visibility.Collapsed);

        private static string _sBranchName;

        public static string BranchName {
            get
            {
                if (_sBranchName == null)
                {
                    // The branch is whatever follows "Obdenix Designer" in the assembly title,
                    // for example "Obdenix Designer dev_master" gives "dev_master".
                    string assemblyName = (Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute)).SingleOrDefault() as AssemblyTitleAttribute)?.Title ?? "Obdenix Designer";
                    // A title of exactly "Obdenix Designer", a missing title, or one without that
                    // prefix yields "master".
                    if (assemblyName.Length > "Obdenix Designer".Length && assemblyName.StartsWith("Obdenix Designer"))
                    {
                        _sBranchName = assemblyName.Substring("Obdenix Designer".Length).Trim();
                    }
                    else
                    {
                        _sBranchName = "master";
                    }
                }
                return _sBranchName;
            }
        }

        /// <summary>
        /// Any name other than "master" counts, including "dev_master" and an empty name left by a
        /// title that ends in spaces.
        /// </summary>
        public static bool IsBranchBuild => BranchName != "master";
    }
}
