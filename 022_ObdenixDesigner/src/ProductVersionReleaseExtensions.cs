using Obdenix.Common.Core.Versioning;

namespace Obdenix.Designer
{
    /// <summary>
    /// Provides the version text the Designer shows its users.
    /// </summary>
    public static class ProductVersionReleaseExtensions
    {
        /// <summary>
        /// The released version, "major.minor.build.revision", without the debug build number
        /// (which the about dialog shows apart, with the branch, for debug builds).
        /// </summary>
        public static string ToReleaseString(this ProductVersion version)
        {
            return version == null ? string.Empty : $"{version.Major}.{version.Minor}.{version.Build}.{version.Revision}";
        }
    }
}
