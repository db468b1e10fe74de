/*
 * Reads one method parameter from a "Parameter" element and resolves its Type attribute to a
 * runtime type. A Name attribute that is absent becomes an empty string.
 */
using System;
using System.Diagnostics;
using System.Xml.Linq;

namespace Obdenix.Runtime;

[DebuggerDisplay("{Type} {Name}")]
public class OpcUAListElementMethodParameter
{
    public string Name { get; set; }
    public Type? Type { get; set; }

    public static OpcUAListElementMethodParameter FromXml(XElement element)
    {
        element.ThrowIfNameAndTypeIsNotValid("Parameter");
        var result = new OpcUAListElementMethodParameter
        {
            Name = element.AttributeValueOrDefault("Name", String.Empty)!
        };
           
        var typeValue = element.AttributeValueOrDefault("Type")!;
            
        //Hotfix to support Opc.Ua types
        if (typeValue.StartsWith("Opc.Ua."))
            typeValue = typeof(Opc.Ua.Variant).AssemblyQualifiedName!.Replace("Opc.Ua.Variant", typeValue);

        result.Type = Type.GetType(typeValue);
            
        // An unresolved type only logs a warning, and the parameter is returned with a null Type.
        if (result.Type == null)
            Common.Logging.Log.Warning($"Unable to create type for '{typeValue}'.");
            
            
        return result;
    }
}
