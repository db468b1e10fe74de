using System.Diagnostics;
using System.Reflection;
using Obdenix.Common.Core.Versioning;

namespace Obdenix.ManagementService.Helpers;

public static class VersionHelper
{
    /// <summary>
    /// The product version of the management service's own file.
    /// </summary>
    public static ProductVersion GetCurrentVersion()
    {
        var info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
        return new ProductVersion(info.ProductMajorPart, info.ProductMinorPart, info.ProductBuildPart, info.ProductPrivatePart, info.FilePrivatePart);
    }
}
