/*
 * Describes one variable by name, memory location and numeric address. Cloning runs in two steps:
 * CloneOverride makes an empty instance, then CloneProperties copies the three values onto it and
 * passes the result to the base CloneProperties. ToXml writes the variable as a single Variable
 * element with three attributes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;
using Obdenix.Slmp;

namespace Obdenix.Designer.DataModels.Data
{
    public class MitsubishiVariableInfo : InfoObject
    {
        public string Name { get; set; }

        public MemLocation MemLocation { get; set; }

        public UInt32 Address { get; set; }

        /// <summary>
        /// SetUnchanged is called before any property is set. The three properties are plain
        /// auto-properties, so later assignments do not go through SetProperty.
        /// </summary>
        public MitsubishiVariableInfo()
        {
            SetUnchanged();
        }

        protected override object CloneOverride()
        {
            return new MitsubishiVariableInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(
                ((MitsubishiVariableInfo) clone).As<MitsubishiVariableInfo>(
                    c =>
                    {
                        c.Name = Name;
                        c.MemLocation = MemLocation;
                        c.Address = Address;
                    }));
        }

        public void ToXml(XmlTextWriter writer)
        {
            if (writer == null) { throw new ArgumentNullException("writer"); }

            writer.WriteStartElement("Variable");
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("MemLocation", MemLocation.ToString());
            // Address is formatted with the invariant culture, so the digits do not depend on the
            // current culture's number format.
            writer.WriteAttributeString("Address", Address.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }
    }
}
