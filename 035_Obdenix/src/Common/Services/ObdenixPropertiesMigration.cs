using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Obdenix.Common.Services;

/// <summary>
/// Moves the properties from the legacy OBDENIX variable, which holds them as Base64 of UTF-8
/// JSON, into the "Properties" variable as plain JSON. Runs once: a set "Properties" value is
/// left as it is.
/// </summary>
public static class ObdenixPropertiesMigration
{
    public const string LegacyVariableName = "OBDENIX";
    public const string PropertiesVariableName = "Properties";

    public static void Migrate(AsyncFileManager fileManager)
    {
        Migrate(fileManager.GetVariable, fileManager.SetVariable);
    }

    public static void Migrate(Func<string, string> readVariable, Action<string, string> writeVariable)
    {
        if (!string.IsNullOrWhiteSpace(readVariable(PropertiesVariableName)))
        {
            return;
        }

        var properties = DecodeLegacyValues(readVariable(LegacyVariableName));
        if (properties != null)
        {
            writeVariable(PropertiesVariableName, properties);
        }
    }

    /// <summary>
    /// The JSON object held in a legacy value; null when the value is empty or is no Base64 of a
    /// JSON object.
    /// </summary>
    public static string DecodeLegacyValues(string legacyValue)
    {
        if (string.IsNullOrWhiteSpace(legacyValue))
        {
            return null;
        }

        try
        {
            var decoded = Encoding.UTF8.GetString(Convert.FromBase64String(legacyValue));
            return JsonConvert.DeserializeObject(decoded) is JObject json ? json.ToString(Formatting.None) : null;
        }
        catch (Exception e) when (e is FormatException or JsonException)
        {
            return null;
        }
    }
}
