namespace Obdenix.Designer.Helpers;

/// <summary>
/// Looks a resource key up in the localized texts: <c>"Key".GetValue()</c>.
/// </summary>
internal static class ResourceKeyExtensions
{
    /// <summary>The text of the resource key in the current culture (English when missing there).</summary>
    public static string GetValue(this string resourceKey) => ResourcesHelper.GetValue(resourceKey);

    /// <summary>The text of the resource key with its placeholder {0} filled in.</summary>
    public static string GetValue(this string resourceKey, object arg) => ResourcesHelper.GetValue(resourceKey, arg);
}
