/*
 * Represents one named text property with change-tracked Name and Value, a check that the name is
 * not blank, and XML output as a Property element that carries Name as an attribute and Value as
 * text.
 */
using Obdenix.Designer.Core;
using System;
using System.ComponentModel.DataAnnotations;
using System.Xml;

namespace Obdenix.Designer.DataModels
{
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    public class PropertyInfo : InfoObject
    {
        string _name;
        /// <summary>
        /// Name of this property
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { SetProperty(value, ref _name, nameof(Name)); }
        }

        /// <summary>
        /// Returns true when the name can be edited, i.e. the BoxID is not editable.
        /// </summary>
        public bool Editable
        {
            // String.Equals compares ordinally and case-sensitively, so only a property named
            // exactly "BoxID" is locked, while "boxid" stays editable.
            get { return _name.Equals("BoxID") == false; }
        }

        string _value;
        /// <summary>
        /// Value of this property
        /// </summary>
        public string Value
        {
            get { return _value; }
            set { SetProperty(value, ref _value, nameof(Value)); }
        }

        protected override object CloneOverride()
        {
            // The clone gets the same Name and Value strings; nothing else is copied.
            return new PropertyInfo() { Name = Name, Value = Value };
        }

        public override void Validate(ValidationResultCollection messages)
        {
            if (Name.IsNullOrWhiteSpace())
                messages.AddError(ResourcesHelper.GetValue("PropertyInfo_NameIsNotValidAsPropertyName_"));
        }

        public void ToXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("Property");
            writer.WriteAttributeString("Name", Name);
            // A null Value is written as empty text.
            writer.WriteString(Value ?? string.Empty);
            writer.WriteEndElement();
        }


    }
}
