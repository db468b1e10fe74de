using System.Globalization;

namespace Obdenix.HUB.Common;

/// <summary>
/// A box runtime version, "major.minor.build.revision.appVersion" as a box or an update package's
/// version.txt gives it. The plain operators order the first four numbers (the release); the
/// fifth, <see cref="AppVersion"/>, is the build number that <see cref="Compare"/> adds on request.
/// Missing or unreadable numbers count as 0.
/// </summary>
public class BoxVersion : IComparable<BoxVersion>
{
    public BoxVersion(string version)
    {
        var parts = new int[5];
        var texts = (version ?? string.Empty).Trim().Split('.');
        for (var i = 0; i < texts.Length && i < parts.Length; i++)
        {
            int.TryParse(texts[i], NumberStyles.None, CultureInfo.InvariantCulture, out parts[i]);
        }

        Major = parts[0];
        Minor = parts[1];
        Build = parts[2];
        Revision = parts[3];
        AppVersion = parts[4];
    }

    public int Major { get; }

    public int Minor { get; }

    public int Build { get; }

    public int Revision { get; }

    public int AppVersion { get; }

    public static int Compare(BoxVersion versionA, BoxVersion versionB, bool compareAppVersion)
    {
        if (versionA is null || versionB is null)
        {
            return versionA is null ? (versionB is null ? 0 : -1) : 1;
        }

        var result = versionA.Major.CompareTo(versionB.Major);
        if (result == 0) result = versionA.Minor.CompareTo(versionB.Minor);
        if (result == 0) result = versionA.Build.CompareTo(versionB.Build);
        if (result == 0) result = versionA.Revision.CompareTo(versionB.Revision);
        if (result == 0 && compareAppVersion) result = versionA.AppVersion.CompareTo(versionB.AppVersion);
        return result;
    }

    public int CompareTo(BoxVersion other) => Compare(this, other, false);

    /// <summary>The release, four numbers.</summary>
    public override string ToString() => $"{Major}.{Minor}.{Build}.{Revision}";

    /// <summary>The release with the build number.</summary>
    public string ToFullString() => $"{this}.{AppVersion}";

    public static bool operator <(BoxVersion versionA, BoxVersion versionB) => Compare(versionA, versionB, false) < 0;

    public static bool operator >(BoxVersion versionA, BoxVersion versionB) => Compare(versionA, versionB, false) > 0;

    public static bool operator <=(BoxVersion versionA, BoxVersion versionB) => Compare(versionA, versionB, false) <= 0;

    public static bool operator >=(BoxVersion versionA, BoxVersion versionB) => Compare(versionA, versionB, false) >= 0;
}
