namespace Obdenix.HUB.Common.Extensions;

/// <summary>
/// Null-safe comparison helpers for <see cref="BoxVersion"/>. <see cref="SmallerThan"/> and
/// <see cref="GreaterThan"/> use the plain <c>&lt;</c>/<c>&gt;</c> operators provided by
/// <see cref="BoxVersion"/> itself; the runtime variants also compare the <see cref="BoxVersion.AppVersion"/>.
/// </summary>
public static class BoxVersionExtensions
{
    /// <summary>
    /// <c>true</c> only when both versions exist and <paramref name="versionA"/> is lower than
    /// <paramref name="versionB"/> (null-safe <c>&lt;</c>).
    /// </summary>
    public static bool SmallerThan(this BoxVersion versionA, BoxVersion versionB)
    {
        // A null on either side gives false instead of throwing, so SmallerThan and GreaterThan
        // can both be false for the same pair.
        if (versionA == null || versionB == null)
            return false;

        return versionA < versionB;
    }

    /// <summary>
    /// Like <see cref="SmallerThan"/>, but also compares the <see cref="BoxVersion.AppVersion"/>
    /// (runtime/patch), so a smaller patch counts as smaller too.
    /// </summary>
    public static bool RuntimeSmallerThan(this BoxVersion versionA, BoxVersion versionB)
    {
        if (versionA == null || versionB == null)
            return false;

        // With compareAppVersion the AppVersion part joins the ordering; a negative result means
        // versionA sorts first.
        return BoxVersion.Compare(versionA, versionB, compareAppVersion: true) < 0;
    }

    /// <summary>
    /// <c>true</c> only when both versions exist and <paramref name="versionA"/> is greater than
    /// <paramref name="versionB"/> (null-safe <c>&gt;</c>).
    /// </summary>
    public static bool GreaterThan(this BoxVersion versionA, BoxVersion versionB)
    {
        if (versionA == null || versionB == null)
            return false;

        return versionA > versionB;
    }

    /// <summary>
    /// Like <see cref="GreaterThan"/>, but also compares the <see cref="BoxVersion.AppVersion"/>
    /// (runtime/patch), so a greater patch counts as greater too.
    /// </summary>
    public static bool RuntimeGreaterThan(this BoxVersion versionA, BoxVersion versionB)
    {
        if (versionA == null || versionB == null)
            return false;

        return BoxVersion.Compare(versionA, versionB, compareAppVersion: true) > 0;
    }
}
