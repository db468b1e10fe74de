/*
 * Describes one style setter as a property name and a value, each stored as empty instead of null.
 * The setter can be cloned and written out as a Setter XML element. A new setter starts as
 * unchanged, so building one does not count as an edit.
 */
using System.Diagnostics;
using System.Xml;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
    [DebuggerDisplay("{Property} = {Value}")]
    public class StyleSetterInfo : InfoObject
    {
        private string _property;
        private string _value;

        public string Property
        {
            get => _property;
            set => SetProperty(value ?? string.Empty, ref _property, "Property");
        }

        public string Value
        {
            get => _value;
            set => SetProperty(value ?? string.Empty, ref _value, "Value");
        }

        public StyleSetterInfo()
        {
            Property = string.Empty;
            Value = string.Empty;
            SetUnchanged();
        }

        protected override object CloneOverride()
        {
            return new StyleSetterInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<StyleSetterInfo>(c =>
            {
                c.Property = Property;
                c.Value = Value;
            }));
        }

        /// <summary>
        /// Virtual, so derived setters can write a different element.
        /// </summary>
        public virtual void ToXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("Setter");
            // Both attributes are always written, even when empty, because the properties never
            // hold null.
            writer.WriteAttributeString("Property", Property);
            writer.WriteAttributeString("Value", Value);
            writer.WriteEndElement();
        }
    }
}
