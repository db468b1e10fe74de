/*
 * Holds one voltage-to-value point of an edge port mapping, with both numbers optional until
 * validation. Entries are ordered by voltage alone, report problems to a validation collection,
 * and write themselves as a MappingEntry XML element.
 */
using System;
using System.Globalization;
using System.Xml;
using Newtonsoft.Json;

namespace Obdenix.Designer.DataModels.Core.Edge
{
    public class EdgePortMappingEntry : InfoObject, IComparable<EdgePortMappingEntry>
    {
        public double? Voltage
        {
            get => _voltage;
            set => SetProperty(value, ref _voltage);
        }

        public double? Value
        {
            get => _value;
            set => SetProperty(value, ref _value);
        }

        public EdgePortMappingEntry()
        {
            Voltage = null;
            Value = null;
        }

        protected override object CloneOverride() {
            return new EdgePortMappingEntry {Voltage = Voltage, Value = Value};
        }

        /// <summary>
        /// Only Voltage is compared, so entries with equal voltages compare equal whatever their
        /// values; 3.3 against 5 gives -1.
        /// </summary>
        public int CompareTo(EdgePortMappingEntry other)
        {
            if (other == null)
            {
                return 1;
            }

            if (Voltage == other.Voltage)
            {
                return 0;
            }

            return Voltage > other.Voltage ? 1 : -1;
        }

        /// <summary>
        /// The two checks are independent, and the range 0 to 24 is inclusive. A voltage of 25 adds
        /// one error, while a null voltage adds only the first error because comparisons with null
        /// are false.
        /// </summary>
        public override void Validate(Obdenix.Designer.Core.ValidationResultCollection messages)
        {
            if (Voltage == null || Value == null)
            {
                messages.AddError("Voltage and Value must be defined for each entry.");
            }

            if (Voltage < 0 || Voltage > 24)
            {
                messages.AddError("Sensor voltage can only be between 0 and 24.");
            }
        }

        public void ToXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("MappingEntry");
            // A null is written as an empty string and numbers are formatted with the invariant
            // culture.
            writer.WriteAttributeString("Voltage", Voltage?.ToString(CultureInfo.InvariantCulture) ?? string.Empty);
            // Voltage is written as an attribute and Value as the element's text content.
            writer.WriteString(Value?.ToString(CultureInfo.InvariantCulture) ?? string.Empty);      
            writer.WriteEndElement();
        }
        private double? _voltage;
        private double? _value;
    }
}
