using RuntimeConvertHelper = Obdenix.Runtime.ConvertHelper;

namespace Obdenix.Designer.Helpers;

/// <summary>
/// The Designer's name and settings-text conversions; name cleaning is the runtime's.
/// </summary>
public static class ConvertHelper
{
    public static string ConvertToValidName(string text) => RuntimeConvertHelper.ConvertToValidName(text);

    public static string RemoveSpecialCharacters(string text) => RuntimeConvertHelper.RemoveSpecialCharacters(text);

    /// <summary>
    /// True when the name can stand in script code: a letter or '_' first, then letters, digits
    /// and '_'.
    /// </summary>
    public static bool IsElementNameValid(string name) => name.IsValidName();

    /// <summary>
    /// Trims the data source name; true when the trimmed name is a valid element name.
    /// </summary>
    public static bool ValidateAndCleanDataSourceName(string name, out string cleanName)
    {
        cleanName = name?.Trim();
        return IsElementNameValid(cleanName);
    }

    /// <summary>
    /// Joins the values with the separator; a separator inside a value is written as the escape.
    /// </summary>
    public static string Join(string separator, string escape, string[] values)
    {
        return string.Join(separator, values.Select(v => v?.Replace(separator, escape)));
    }

    /// <summary>
    /// Splits what <see cref="Join"/> wrote back into its values.
    /// </summary>
    public static string[] Split(string separator, string escape, string text)
    {
        return text.Split(separator).Select(v => v.Replace(escape, separator)).ToArray();
    }
}
