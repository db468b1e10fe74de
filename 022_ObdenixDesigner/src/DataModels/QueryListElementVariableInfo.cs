/*
 * Describes one query variable with a name, a type and a text value; the type defaults to Script.
 * Validate checks only the name. ToXml writes one Variable element whose three attributes are
 * always present.
 */
using System;
using System.Diagnostics;
using System.Xml;
using Obdenix.Designer.Core;
using Obdenix.Designer.Properties;

namespace Obdenix.Designer.DataModels {

    [DebuggerDisplay("{Name}")]
    internal class QueryListElementVariableInfo : InfoObject {

        #region Field

        private string _name;
        private QueryListElementVariableInfoTypes _type;
        private string _value;

        #endregion

        #region Constructor

        public QueryListElementVariableInfo() {
            // Script is the default type; SetUnchanged follows this assignment.
            Type = QueryListElementVariableInfoTypes.Script;
            SetUnchanged();
        }


        #endregion

        #region Property

        public string Name {
            get => _name;
            set => SetProperty(value, ref _name, nameof(Name));
        }

        public QueryListElementVariableInfoTypes Type {
            get => _type;
            set => SetProperty(value, ref _type, nameof(Type));
        }

        public string Value {
            get => _value;
            set => SetProperty(value, ref _value, nameof(Value));
        }

        #endregion

        #region InfoObject Members

        protected override object CloneOverride() {
            return new QueryListElementVariableInfo {Name = Name, Type = Type, Value = Value};
        }

        /// <summary>
        /// Does not call base.Validate; the only error reported is a blank name.
        /// </summary>
        public override void Validate(ValidationResultCollection messages) {
            if (Name.IsNullOrWhiteSpace()) {
                messages.AddError(ResourcesHelper.GetValue("QueryListElementVariableInfo_NameIsNotValidAsVariableName_"));
            }
        }

        #endregion

        public void ToXml(XmlTextWriter writer) {
            writer.WriteStartElement("Variable");
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("Type", Type.ToString());
            // A null value is written as an empty attribute, so the Value attribute is always
            // present.
            writer.WriteAttributeString("Value", Value ?? string.Empty);
            writer.WriteEndElement();
        }
    }
}
