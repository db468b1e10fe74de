/*
 * Models a designer list element that lists files under a HUB path, filtered by document type and
 * optionally including subfolders. It adds these three settings to the reloadable list base,
 * copies them on clone and writes them as XML elements after those of the base class.
 */
using Obdenix.Designer.Core;
using System.Xml;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{
    [DisplayIcon("pb_icon_hub_files")]
    internal class ObdenixHUBFilesListElementInfo : ReloadableListElementInfo
    {
        private DocumentType _documentType;
        private string? _hubPath;
        private bool _checkSubfolders;
        public DocumentType DocumentType { get => _documentType; set => SetProperty(value, ref _documentType); }
        public string? HubPath { get => _hubPath; set => SetProperty(value, ref _hubPath); }
        public bool CheckSubfolders { get => _checkSubfolders; set => SetProperty(value, ref _checkSubfolders); }

        public ObdenixHUBFilesListElementInfo()
            : this(null)
        {
        }

        internal ObdenixHUBFilesListElementInfo(string? name)
            : base(name)
        {
            // The element is offered under the Professional, Enterprise and Community licenses.
            Licenses = [License.Professional, License.Enterprise, License.Community];
        }

        protected override object CloneOverride()
        {
            return new ObdenixHUBFilesListElementInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<ObdenixHUBFilesListElementInfo>(c =>
            {
                c.DocumentType = this.DocumentType;
                c.HubPath = HubPath;
                c.CheckSubfolders = CheckSubfolders;
            }));
        }

        protected override void WriteXmlElements(XmlTextWriter writer)
        {
            base.WriteXmlElements(writer);

            // DocumentType is written as its enum name and CheckSubfolders as "True" or "False".
            writer.WriteElementString(nameof(DocumentType), this.DocumentType.ToString());
            writer.WriteElementString(nameof(HubPath), HubPath);
            writer.WriteElementString(nameof(CheckSubfolders), CheckSubfolders.ToString());
        }
    }
}
