namespace Obdenix.Designer.Helpers;

/// <summary>
/// Canonicalises slash-separated data paths so that every form of the same
/// path collapses to one key: leading and trailing slashes are trimmed.
/// </summary>
internal static class TreePathHelper
{
  /// <summary>Returns the slash-trimmed, canonical form of a path (never null).</summary>
  public static string Normalize(string? path)
  {
    // Whitespace-only and null input both become empty; inner slashes are kept, e.g. "/a/b/" gives
    // "a/b".
    return path.IsNullOrWhiteSpace() ? string.Empty : path!.Trim('/');
  }
}
