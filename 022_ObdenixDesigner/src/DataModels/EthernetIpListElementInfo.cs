/*
 * Serves as the shared base for EtherNet/IP list elements. It adds a program name and a collection
 * of tag definitions to a reloadable list and narrows Connection to an EtherNet/IP connection
 * type. Cloning, validation and XML output each extend the base class step with ProgramName and
 * Tags.
 */
using Newtonsoft.Json;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using System.Net.Sockets;
using System.Xml;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{
    internal abstract class EthernetIpListElementInfo : ReloadableListElementInfo
    {
        private string _programName;
        private EthernetIpTagInfoCollection _tags;

        public string ProgramName
        {
            get => _programName;
            set => SetProperty(value, ref _programName, () => ProgramName);
        }

        public EthernetIpTagInfoCollection Tags
        {
            get => _tags;
            set => SetProperty(value, ref _tags, () => Tags);
        }


        [JsonIgnore]
        public new EthernetIpConnectionInfo Connection
        {
            // Returns null when the stored connection is not an EthernetIpConnectionInfo;
            // JsonIgnore keeps this typed view out of JSON output.
            get => base.Connection as EthernetIpConnectionInfo;
            set => base.Connection = value;
        }


        public EthernetIpListElementInfo()
            : this(null)
        {
        }

        public EthernetIpListElementInfo(string name)
            : base(name)
        {
            Licenses = new[] { License.Enterprise, License.Community };
            ProgramName = string.Empty;
            Tags = new EthernetIpTagInfoCollection();
            SetUnchanged();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<EthernetIpListElementInfo>(c =>
            {
                c.ProgramName = ProgramName;
                // Tags are cloned, so the copy gets its own tag objects.
                c.Tags = Tags.Clone() as EthernetIpTagInfoCollection;
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);
            this.Tags.Validate(messages);
        }

        protected override void WriteXmlElements(XmlTextWriter writer)
        {
            base.WriteXmlElements(writer);

            writer.WriteElementString("ProgramName", ProgramName);
            // Tags writes nothing when the collection is empty, so only ProgramName is certain to
            // appear.
            Tags.ToXml(writer);
        }
    }
}
