/*
 * Models a resource-based list read from XML that adds only an element name setting. Validation
 * requires that name, and XML output writes it after the base elements.
 */
using Newtonsoft.Json;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using System.Xml;
using Obdenix.Designer.DataModels.Core;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{
    [DisplayIcon("pb_datasource_xml")]
    class XmlListElementInfo : ResourceBasedReloadableListElementInfo, ISpecifyXml
    {

        private string _elementName;

        public string ElementName
        {
            get => _elementName;
            // null is stored as empty, so the name is never null after an assignment.
            set => SetProperty(value ?? string.Empty, ref _elementName, nameof(ElementName));
        }

        public XmlListElementInfo() : this(null) { }

        public XmlListElementInfo(string name) : base(name)
        {
            // No Basic license, as with the SQL Server list.
            Licenses = new[] { License.Professional, License.Enterprise, License.Community };
        }

        protected override object CloneOverride()
        {
            return new XmlListElementInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<XmlListElementInfo>(c =>
            {
                c.ElementName = ElementName;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);

            // Runs after base validation, so a blank or whitespace-only name adds its error after
            // any base messages.
            if (string.IsNullOrWhiteSpace(ElementName))
            {
                messages.AddError(ResourcesHelper.GetValue("XmlListElementInfo_ElementNameMustBeDefinedForXMLList_"));
            }
        }

        protected override void WriteXmlElements(XmlTextWriter writer)
        {
            base.WriteXmlElements(writer);
            // Written even when empty.
            writer.WriteElementString("ElementName", ElementName);
        }
    }
}
