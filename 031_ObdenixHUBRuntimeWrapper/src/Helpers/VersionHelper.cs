/*
 * Builds a five-part ProductVersion for the running assembly from its file version info: the
 * product major, minor, build and private parts, followed by the file private part. The database
 * migration stamps this value as the last accessed version.
 */
using System.Diagnostics;
using System.Reflection;
using Obdenix.Common.Core.Versioning;

namespace Obdenix.HUB.RuntimeWrapper.Helpers
{
    public static class VersionHelper
    {
        public static ProductVersion GetCurrentVersion()
        {
            var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            return new ProductVersion(
                        versionInfo.ProductMajorPart,
                        versionInfo.ProductMinorPart,
                        versionInfo.ProductBuildPart,
                        versionInfo.ProductPrivatePart,
                        versionInfo.FilePrivatePart
                    );
        }
    }
}
