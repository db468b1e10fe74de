/*
 * Writes designer data as XML attributes: script strings from a ScriptBinder, filtered by
 * ScriptTypes, and arrays in a braced, comma-joined form.
 */
using Obdenix.Designer.Scripting;
using System.Xml;

namespace Obdenix.Designer;

internal static class XmlWriterExtensions
{
    public static void WriteAttributeString(this XmlWriter value, ScriptBinder scriptBinder)
    {
        value.WriteAttributeString(scriptBinder, ScriptTypes.All);
    }

    public static void WriteAttributeString(this XmlWriter value, ScriptBinder scriptBinder, ScriptTypes typeToWrite)
    {
        if (value != null && scriptBinder != null)
        {
            var eventScriptsString = scriptBinder.ToEventScripts();
            var propertyScriptsString = scriptBinder.ToPropertyScripts();

            // Each script string is written only when it is not null and the requested type is All
            // or matches it.
            if (eventScriptsString != null && ((typeToWrite == ScriptTypes.All) || (typeToWrite == ScriptTypes.Events)))
            {
                value.WriteAttributeString("controls:ObdenixXaml.EventScripts", eventScriptsString);
            }
            if (propertyScriptsString != null && ((typeToWrite == ScriptTypes.All) || (typeToWrite == ScriptTypes.Properties)))
            {
                value.WriteAttributeString("controls:ObdenixXaml.PropertyScripts", propertyScriptsString);
            }
        }
    }

    public static void WriteArrayAttribute<T>(this XmlWriter writer, string localName, T[] arrayValue)
    {
        // Builds "{1,2,3}" for [1,2,3]; an empty array gives "{}".
        string combinedValue = "{";
        for (int i = 0; i < arrayValue.Length; i++)
        {
            combinedValue = combinedValue + arrayValue[i].ToString() + ",";
        }
        combinedValue = combinedValue.TrimEnd(',');
        combinedValue += "}";

        writer.WriteAttributeString(localName, combinedValue);
    }
}
