/*
 * Holds a named PLC program and its variables, built from a Program XML element whose Variables
 * children are parsed and appended to one collection.
 */
using System;
using System.Xml.Linq;
using Obdenix.Common;

namespace Obdenix.Runtime;

public class BeckhoffProgram : DataElement
{
    private string? _name;
    public string? Name 
    {
        get => _name;
        set => SetProperty(value, ref _name, nameof(Name));
    }

    private BeckhoffVariableCollection? _beckhoffVariableCollection;

    public BeckhoffVariableCollection? BeckhoffVariableCollection
    {
        get => _beckhoffVariableCollection;
        set => SetProperty(value, ref _beckhoffVariableCollection, nameof(BeckhoffVariableCollection));
    }

    public BeckhoffProgram()
    {
       // Created up front so FromXml can append through the null-forgiving access without a check.
       _beckhoffVariableCollection = new BeckhoffVariableCollection();
    }

    public static BeckhoffProgram FromXml(XElement element)
    {
        element.ThrowIfNameAndTypeIsNotValid("Program");

        var item = new BeckhoffProgram
        {
            // Attributes
            Name = element.AttributeValueOrDefault("Name", string.Empty),
        };

        foreach (var property in element.Elements())
        {
            if (property.Name.LocalName.Equals("Variables", StringComparison.Ordinal))
            {
                 // Several Variables elements are merged in document order rather than replacing
                 // each other.
                 item.BeckhoffVariableCollection!.AddRange(BeckhoffVariableCollection.FromXml(property));
            }
        }

        return item;
    }

}
