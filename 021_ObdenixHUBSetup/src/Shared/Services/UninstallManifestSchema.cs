namespace Obdenix.HUB.Setup.Shared.Services;

/// <summary>
/// The version of the uninstall-manifest <em>format</em>, kept deliberately separate from the
/// Setup release number (appVersion). It bumps only when the format itself gains a task type or
/// changes substantially, so a routine release changes no behaviour.
/// </summary>
public static class UninstallManifestSchema
{
    /// <summary>The schema this build writes and understands.</summary>
    public const int Current = 2;

    /// <summary>
    /// The schema assigned to a manifest with no top-level <c>version</c> — a build from before
    /// the field was introduced. These remain fully understood and are never treated as newer.
    /// </summary>
    public const int Unversioned = 1;

    /// <summary>
    /// The first released uninstaller that understands each schema. Extended only when a
    /// future build raises <see cref="Current"/>.
    /// </summary>
    private static readonly IReadOnlyDictionary<int, string> FirstUnderstoodBy =
        new Dictionary<int, string> { [Unversioned] = "2.2.3.1", [Current] = "2.2.3.1288" };

    /// <summary>
    /// True when the manifest uses a format newer than this uninstaller understands — the
    /// "newer uninstaller required" signal, independent of the release number.
    /// </summary>
    public static bool IsNewerThanThisBuild(int manifestSchema) => manifestSchema > Current;

    /// <summary>
    /// The released uninstaller version that first understood the given schema, or an empty
    /// string when the schema is one this uninstaller lacks (so the message can omit a version
    /// it does not know rather than invent one).
    /// </summary>
    public static string FirstUnderstoodByVersion(int schema)
        => FirstUnderstoodBy.TryGetValue(schema, out var version) ? version : string.Empty;

    /// <summary>
    /// Builds the user-facing explanation for a manifest that is newer than this build, naming
    /// both versions: the Setup that wrote the installation and this uninstaller. Returns an
    /// empty string when the manifest is not from a newer Setup, so callers can append it
    /// unconditionally.
    /// </summary>
    public static string DescribeMismatch(int manifestSchema, string? writtenBySetupVersion, string? thisUninstallerVersion)
    {
        // Schemas up to Current, including Unversioned, give no message.
        if (!IsNewerThanThisBuild(manifestSchema))
            return string.Empty;

        // A missing version gives a generic wording instead of an empty version slot.
        string writtenBy = string.IsNullOrWhiteSpace(writtenBySetupVersion)
            ? "a newer setup"
            : $"Obdenix Hub Setup {writtenBySetupVersion.Trim()}";

        string thisUninstaller = string.IsNullOrWhiteSpace(thisUninstallerVersion)
            ? "this uninstaller"
            : $"this uninstaller ({thisUninstallerVersion.Trim()})";

        // Prefer naming the uninstaller version that actually understands this schema, so the
        // user is pointed at the minimum version rather than a vague "a newer uninstaller".
        string fix = FirstUnderstoodBy.TryGetValue(manifestSchema, out var needed)
            ? $" Use the uninstaller from {needed} or newer."
            : " Use the uninstaller that came with that setup.";

        // Example for schema 3 written by 3.0 and read by 2.2: "This installation was created by
        // Obdenix Hub Setup 3.0 (uninstall manifest schema 3); this uninstaller (2.2) understands
        // schema 2. Use the uninstaller that came with that setup."
        return $"This installation was created by {writtenBy} (uninstall manifest schema {manifestSchema}); "
               + $"{thisUninstaller} understands schema {Current}.{fix}";
    }
}
