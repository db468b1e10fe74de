/*
 * Holds a boolean value that can be copied and loaded from a Boolean XML element whose text must
 * parse as true or false.
 */
using System.Xml;
using System.Xml.Linq;

namespace Obdenix.Runtime;

/// <summary>
/// Element representing a boolean.
/// </summary>
public class BooleanElement : VariableDataElement<bool>
{
    public override DataElement Copy()
    {
        // The copy carries only Name and Value.
        var clone = new BooleanElement();

        clone.Name = Name;
        clone.Value = Value;

        return clone;
    }

    public override void LoadDataFromXml(XElement element)
    {
        base.LoadDataFromXml(element);

        // bool.TryParse accepts True or False in any letter case, with surrounding whitespace;
        // anything else, including empty text, throws XmlException.
        if (!bool.TryParse(element.Value, out bool value))
        {
            throw new XmlException("Unable to cast string value '{0}' to a boolean type.".ReplaceWith(element.Value));
        }

        Value = value;
    }

    public static new BooleanElement? FromXml(XElement element)
    {
        return FromXml<BooleanElement>(new BooleanElement(), element, "Boolean");
    }
}
