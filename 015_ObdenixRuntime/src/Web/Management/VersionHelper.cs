using System.Reflection;

namespace Obdenix.Runtime.Web.Management;

/// <summary>
/// The release channel of the web runtime, which the management API reports. The version itself comes from
/// Obdenix.Runtime.VersionHelper.
/// </summary>
internal static class VersionHelper
{
    private const string ProductName = "Obdenix Runtime Web";

    /// <summary>
    /// The part of the assembly title after the product name ("Obdenix Runtime Web beta" gives "beta"); a bare
    /// title gives "master".
    /// </summary>
    public static string GetBranchName()
    {
        var title = typeof(VersionHelper).Assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? ProductName;
        return title.Length > ProductName.Length && title.StartsWith(ProductName, StringComparison.Ordinal)
            ? title[ProductName.Length..].Trim()
            : "master";
    }
}
