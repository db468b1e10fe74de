using System.ComponentModel;
using System.Linq;
using Obdenix.Designer.DataModels;
using Obdenix.Localization;

namespace Obdenix.Designer;

/// <summary>
/// The name a model type is shown under in the property editors' header.
/// </summary>
internal static class InfoObjectExtensions
{
    /// <summary>
    /// The resource key of the type's <see cref="LocalizedDisplayNameAttribute"/>; null when the
    /// type has none.
    /// </summary>
    public static string GetLocalizedResourceKey(this InfoObject value)
    {
        return value?.GetType().GetCustomAttributes(typeof(LocalizedDisplayNameAttribute), true)
            .Cast<LocalizedDisplayNameAttribute>().FirstOrDefault()?.ResourceKey;
    }

    /// <summary>
    /// A control's display name; for other models the type's DisplayName attribute or its type
    /// name without "Info".
    /// </summary>
    public static string GetDisplayName(this InfoObject value)
    {
        if (value is ControlInfo control)
        {
            return control.GetDisplayName();
        }

        return value.GetType().GetCustomAttributes(typeof(DisplayNameAttribute), true).Cast<DisplayNameAttribute>().FirstOrDefault()?.DisplayName
               ?? value.GetType().Name.Replace("Info", string.Empty);
    }
}
