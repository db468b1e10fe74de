/*
 * Holds a floating-point value loaded from XML; text that fails to parse throws XmlException, and
 * a parsed value is stored only when ValidateConstrains accepts it.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace Obdenix.Runtime
{
    public class NumberElement : VariableDataElement<double>
    {
        public override DataElement Copy()
        {
            return new NumberElement { Name = Name, Value = Value };
        }

        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            // Invariant culture makes '1234.5' parse the same on every machine locale.
            if (!double.TryParse(element.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out double value))
            {
                throw new XmlException($"Unable to cast string value '{element.Value}' to an double type.");
            }

            if (ValidateConstrains(value)) Value = value;
        }

        public static NumberElement FromXml(XElement element)
        {
            // Number, Integer and Double tags all produce this type.
            return FromXml<NumberElement>(new NumberElement(), element, "Number", "Number", "Integer", "Double");
        }
    }
}
