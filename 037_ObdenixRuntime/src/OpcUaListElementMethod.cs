using System;
using System.Xml.Linq;

namespace Obdenix.Runtime;

/// <summary>
/// Describes one callable OPC UA method: the object node it is called on, the method node, and the
/// typed input and output parameters.
/// </summary>
public class OpcUAListElementMethod
{
    /// <summary>
    /// Name of the method
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Gets the NodeId of the Node the method is called on
    /// </summary>
    public string? ObjectIdentifier { get; set; }
    
    /// <summary>
    /// Gets the NamespaceUri of the Node the method is called on
    /// </summary>
    public string? ObjectNamespaceURI { get; set; }
    
    /// <summary>
    /// Gets the NodeId of the method that should be called
    /// </summary>
    public string? MethodIdentifier { get; set; }
    
    /// <summary>
    /// Gets the NamespaceUri of the method that should be called
    /// </summary>
    public string? MethodNamespaceURI { get; set; }

    /// <summary>
    /// Gets the list of the Input parameters
    /// </summary>
    public OpcUAListElementMethodParameterCollection? InputParameters { get; set; }
    
    /// <summary>
    /// Gets the list of the Output parameters
    /// </summary>
    public OpcUAListElementMethodParameterCollection? OutputParameters { get; set; }

    /// <summary>
    /// Throws unless the element is named "Method". Identifier attributes are read as given, and
    /// child element names are matched case-sensitively.
    /// </summary>
    public static OpcUAListElementMethod FromXml(XElement element)
    {
        element.ThrowIfNameAndTypeIsNotValid("Method");
        
        var result = new OpcUAListElementMethod();
        result.Name = element.AttributeValueOrDefault("Name")!;  
        result.ObjectIdentifier = element.AttributeValueOrDefault("ObjectIdentifier")!;  
        result.ObjectNamespaceURI = element.AttributeValueOrDefault("ObjectNamespaceURI")!;  
        result.MethodIdentifier = element.AttributeValueOrDefault("MethodIdentifier")!; 
        result.MethodNamespaceURI = element.AttributeValueOrDefault("MethodNamespaceURI")!; 
            
        foreach (var e in element.Elements())
        {
            if (e.Name.LocalName.Equals("InputParameters", StringComparison.Ordinal))
                result.InputParameters = OpcUAListElementMethodParameterCollection.FromXml(e, "InputParameters");
            else if (e.Name.LocalName.Equals("OutputParameters", StringComparison.Ordinal))
                result.OutputParameters = OpcUAListElementMethodParameterCollection.FromXml(e, "OutputParameters");
        }

        // Both parameter lists are filled in after loading, so a method without parameter elements
        // still has empty, non-null collections.
        if (result.InputParameters == null)
            result.InputParameters = new OpcUAListElementMethodParameterCollection();
        
        if (result.OutputParameters == null)
            result.OutputParameters = new OpcUAListElementMethodParameterCollection();

        return result;
    }
}
