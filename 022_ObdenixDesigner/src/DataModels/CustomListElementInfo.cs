/*
 * Describes a list data element backed by an extension. It keeps an extension ID, a version, a
 * list ID, a parameter text and a collection of named property values, and adds them to the
 * behavior of its reloadable-list base class. The parameter and every property value are
 * parameterized text, so the data element lookup, reference listing and rename methods all scan
 * the same two places: each property value first, then Parameter. Cloning copies every field and
 * gives the copy its own property collection. XML output puts the two IDs on the start element and
 * writes the parameter and properties as child elements.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using System.Collections.Generic;
using System.Xml;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{
    [DisplayIcon("pb_icon_extension")]
    internal class CustomListElementInfo : ReloadableListElementInfo
    {
        private string _extensionId;
        private string _extensionVersion;
        private string _customListId;
        private string _parameter;
        private PropertyInfoCollection _properties;

        public string ExtensionID
        {
            get => _extensionId;
            set => SetProperty(value, ref _extensionId, () => ExtensionID);
        }


        public string ExtensionVersion
        {
            get => _extensionVersion;
            set => SetProperty(value, ref _extensionVersion, () => ExtensionVersion);
        }


        public string CustomListID
        {
            get => _customListId;
            set => SetProperty(value, ref _customListId, () => CustomListID);
        }


        public string Parameter
        {
            get => _parameter;
            set => SetProperty(value, ref _parameter, () => Parameter);
        }


        /// <summary>
        /// Values in this collection are parameterized text that may name data elements; the
        /// reference methods below read and rewrite them.
        /// </summary>
        public PropertyInfoCollection Properties
        {
            get => _properties;
            set => SetProperty(value, ref _properties, () => Properties, true);
        }


        public CustomListElementInfo()
            : this(null)
        {
        }

        public CustomListElementInfo(string name)
            : base(name)
        {
            // Basic is not in this list, unlike the Excel, feed and spreadsheet elements.
            Licenses = new[] { License.Professional, License.Enterprise, License.Community };
            // Starts with an empty collection, so the null checks below only matter if a caller
            // later sets Properties to null.
            this.Properties = new PropertyInfoCollection();
            // Called last, after all defaults have been assigned.
            SetUnchanged();
        }

        /// <summary>
        /// Returns a blank instance; the field values are copied into it by CloneProperties.
        /// </summary>
        protected override object CloneOverride()
        {
            return new CustomListElementInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<CustomListElementInfo>(c =>
            {
                c.ExtensionID = ExtensionID;
                c.ExtensionVersion = ExtensionVersion;
                c.CustomListID = CustomListID;
                c.Parameter = Parameter;
                // The collection is cloned, so edits to the copy's properties do not reach this
                // element; a null collection stays null.
                c.Properties = this.Properties?.Clone() as PropertyInfoCollection;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            // Whitespace-only IDs count as missing, so "  " produces the same error as null.
            if (StringExtensions.IsNullOrWhiteSpace(ExtensionID))
            {
                messages.AddError(ResourcesHelper.GetValue("CustomListElementInfo_TheExtensionIDForTheCustomListMustBeDefined_"));
            }

            if (StringExtensions.IsNullOrWhiteSpace(CustomListID))
            {
                messages.AddError(ResourcesHelper.GetValue("CustomListElementInfo_TheListIDForTheCustomListMustBeDefined_"));
            }
        }

        /// <summary>
        /// Returns true at the first property value or Parameter text that names the element;
        /// property values are checked before Parameter.
        /// </summary>
        public override bool IsDataElementUsed(DataElementInfo element)
        {
            if (this.Properties != null)
            {
                foreach (PropertyInfo property in this.Properties)
                {
                    if (BindingHelper.ContainsElementNameInParameterizedText(property.Value, element.Name))
                    {
                        return true;
                    }
                }
            }
            if (Parameter != null && BindingHelper.ContainsElementNameInParameterizedText(Parameter, element.Name))
            {
                return true;
            }

            return false;
        }

        public override IList<string> GetDataElementReferences()
        {
            // Starts from the base class's references, then adds the ones found in each property
            // value and in Parameter.
            IList<string> refs = base.GetDataElementReferences();

            if (this.Properties != null)
            {
                foreach (PropertyInfo property in this.Properties)
                {
                    IList<string> list = BindingHelper.GetDataElementReferencesInParameterizedText(property.Value);
                    if ((list != null) && (list.Count > 0))
                    {
                        refs.AddRange(list, true);
                    }
                }
            }
            if (Parameter != null)
            {
                IList<string> list = BindingHelper.GetDataElementReferencesInParameterizedText(Parameter);
                if ((list != null) && (list.Count > 0))
                {
                    refs.AddRange(list, true);
                }
            }

            return refs;
        }

        public override void UpdateDataElementReferences(string oldName, string newName)
        {
            if (this.Properties != null)
            {
                foreach (PropertyInfo property in this.Properties)
                {
                    // A value is only assigned when the helper reports a rewrite, so values that
                    // do not mention oldName are left untouched.
                    if (BindingHelper.TryUpdateElementNameInParameterizedText(property.Value, oldName, newName, out string result))
                    {
                        property.Value = result;
                    }
                }
            }
            // The same rename is applied to Parameter after all property values.
            if (Parameter != null && BindingHelper.TryUpdateElementNameInParameterizedText(Parameter, oldName, newName, out string nresult))
            {
                Parameter = nresult;
            }
        }

        /// <summary>
        /// Only the two IDs become attributes; Parameter and Properties are written as child
        /// elements in WriteXmlElements.
        /// </summary>
        protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer)
        {
            base.WriteXmlAttributesForStartElement(writer);

            writer.WriteAttributeString("ExtensionID", ExtensionID);
            writer.WriteAttributeString("CustomListID", CustomListID);
        }

        protected override void WriteXmlElements(XmlTextWriter writer)
        {
            // Parameter is written as CDATA, so characters such as < or & in the parameterized
            // text appear without escaping; a null or empty Parameter writes no element.
            if (StringExtensions.IsNotNullOrEmpty(Parameter))
            {
                writer.WriteStartElement("Parameter");
                writer.WriteCData(Parameter);
                writer.WriteEndElement();
            }

            // An empty or null collection writes nothing.
            if (this.Properties != null && this.Properties.Count > 0)
            {
                this.Properties.ToXml(writer);
            }

            // The base class's child elements come after this element's own, not before them as in
            // the other list element types here.
            base.WriteXmlElements(writer);
        }

    }
}
