using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Resources;

namespace Obdenix.HUB.BLL.Helpers;

/// <summary>
/// Version rules for box updates by box model.
/// </summary>
public static class BoxVersionHelper
{
    /// <summary>The highest runtime the boxes numbered below 7000 can take.</summary>
    private static readonly BoxVersion MaximumVersionForBoxesBelow7000 = new("3.10.0.1.0");

    /// <summary>
    /// Refuses an update above 3.10.0.1 for a box whose id, after its two-letter prefix, is a
    /// number below 7000 (for example "PB6500"); other boxes and updates pass.
    /// </summary>
    public static void ValidatePB7000Version(string deviceId, string runtimeVersion, BoxVersion updateVersion)
    {
        if (updateVersion == null || string.IsNullOrEmpty(deviceId) || deviceId.Length <= 2
            || !int.TryParse(deviceId.Substring(2), out var number) || number >= 7000
            || updateVersion <= MaximumVersionForBoxesBelow7000)
        {
            return;
        }

        var boxBelowCeiling = runtimeVersion != null && new BoxVersion(runtimeVersion) < MaximumVersionForBoxesBelow7000;
        throw new InvalidOperationException(ResourcesHelper.GetValue(
            boxBelowCeiling ? "_General__0_PB7000_VersionCheckOnUpdateErrorUpTo310" : "_General__0_PB7000_VersionCheckOnUpdateError", deviceId));
    }
}
