/*
 * Describes one query parameter: a name, a type and an optional default value stored as text.
 * Changing the type clears the default value, so the order of assignments matters when values are
 * copied. Validate checks the name and checks that any default parses as the chosen type. It reads
 * the enclosing list element's name from ObjectContext for use in its messages. ToXml writes one
 * Parameter element.
 */
using System;
using System.Diagnostics;
using System.Xml;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.DataModels {
    [DebuggerDisplay("Name={Name}")]
    internal class QueryListElementParameterInfo : InfoObject {

        #region Field

        private string _name;
        private QueryListElementParameterInfoTypes _type;
        private string _defaultValue;

        #endregion

        #region Property

        public string Name {
            get => _name;
            set => SetProperty(value, ref _name, nameof(Name));
        }

        public QueryListElementParameterInfoTypes Type {
            get => _type;
            set {
                // DefaultValue is set to null after every assignment, even one that assigns the
                // same type again.
                SetProperty(value, ref _type, nameof(Type));
                DefaultValue = null;
            }
        }

        public string DefaultValue {
            get => _defaultValue;
            set => SetProperty(value, ref _defaultValue, nameof(DefaultValue));
        }

        #endregion

        #region InfoObject Members

        protected override object CloneOverride() {
            return new QueryListElementParameterInfo();
        }

        protected override object CloneProperties(object clone) {
            return base.CloneProperties(clone.As<QueryListElementParameterInfo>(c => {
                c.Name = Name;
                // Type must be copied before DefaultValue. The Type setter clears the default, so
                // swapping these two lines would leave the clone's default null.
                c.Type = Type;
                c.DefaultValue = DefaultValue;
            }));
        }

        public override void Validate(ValidationResultCollection messages) {
            // Registers this parameter in ObjectContext before the list element name is read from
            // it.
            ObjectContext.Set(this);

            // Null when no QueryListElementInfo is available; the messages then leave out the list
            // name.
            string listElementname = ObjectContext.Get<QueryListElementInfo>()?.Name;

            if (Name.IsNullOrWhiteSpace()) {
                messages.AddError(listElementname != null ? ResourcesHelper.GetValue("QueryListElementParameterInfo_NameMustBeDefined_0_", listElementname) : ResourcesHelper.GetValue("QueryListElementParameterInfo_NameMustBeDefined"));
            }

            // A null default is always accepted; only a default that is present is checked against
            // the type.
            if (DefaultValue != null) {

                double d;
                // Number defaults must parse with double.TryParse, which uses the current culture:
                // for example, 3.5 passes and abc adds an error.
                if (Type == QueryListElementParameterInfoTypes.Number && !double.TryParse(DefaultValue, out d)) {
                    messages.AddError(listElementname != null ? ResourcesHelper.GetValue("QueryListElementParameterInfo_DefaultValueIsNotValidNumber_0_1_", Name, listElementname) : ResourcesHelper.GetValue("QueryListElementParameterInfo_DefaultValueIsNotValidNumber_0_", Name));
                    // Returns after the first default-value error, so at most one such error is
                    // added.
                    return;
                }

                bool b;
                if (Type == QueryListElementParameterInfoTypes.Boolean && !bool.TryParse(DefaultValue, out b)) {
                    messages.AddError(listElementname != null ? ResourcesHelper.GetValue("QueryListElementParameterInfo_DefaultValueIsNotValidBoolean_0_1_", Name, listElementname) : ResourcesHelper.GetValue("QueryListElementParameterInfo_DefaultValueIsNotValidBoolean_0_", Name));
                    return;
                }

            }
        }

        #endregion

        /// <summary>
        /// The base version reports that no data element is used; subclasses can override it.
        /// </summary>
        public virtual bool IsDataElementUsed(DataElementInfo element) {
            return false;
        }

        public virtual void UpdateDataElementReferences(string oldName, string newName) {
        }

        public void ToXml(XmlTextWriter writer) {
            writer.WriteStartElement("Parameter");
            writer.WriteAttributeString("Name", Name);
            writer.WriteAttributeString("Type", Type.ToString());
            // The attribute is left out when there is no default, so XML keeps a null default
            // distinct from empty text.
            if (DefaultValue != null) {
                writer.WriteAttributeString("DefaultValue", DefaultValue);
            }
            writer.WriteEndElement();
        }
    }
}
