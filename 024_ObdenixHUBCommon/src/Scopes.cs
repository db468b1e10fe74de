namespace Obdenix.HUB.Common;

/// <summary>
/// The scopes an API key or OAuth token can be given: read and write for each area of the public API,
/// as its policies map them.
/// </summary>
public static class Scopes
{
    public static List<string> AllScopes =>
    [
        "read:lists", "write:lists",
        "read:alerts", "write:alerts",
        "read:box", "write:box",
        "read:hubflows", "write:hubflows",
        "read:files", "write:files"
    ];
}
