/*
 * Describes a feed list element that stores one Uri and narrows Connection to a URL resource
 * connection. Cloning copies the Uri, and XML output adds a Uri element after the base class's
 * elements.
 */
using Newtonsoft.Json;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using System.Xml;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{
    [DisplayIcon("pb_datasource_rss_feed")]
    internal class FeedListElementInfo : ReloadableListElementInfo
    {
        private string _uri;

        public string Uri
        {
            get => _uri;
            // Unlike the spreadsheet elements, null is stored as is and not turned into an empty
            // string.
            set => SetProperty(value, ref _uri, () => Uri);
        }

        [JsonIgnore]
        public new UrlResourceConnectionInfo Connection
        {
            // Returns null when the stored connection is of another type; JsonIgnore keeps this
            // typed view out of JSON output.
            get => base.Connection as UrlResourceConnectionInfo;
            set => base.Connection = value;
        }

        public FeedListElementInfo()
            : this(null)
        {
        }

        public FeedListElementInfo(string name)
            : base(name)
        {

            // Available at all four license levels.
            Licenses = new[] { License.Basic, License.Professional, License.Enterprise, License.Community };

        }

        protected override object CloneOverride()
        {
            return new FeedListElementInfo();
        }

        protected override object CloneProperties(object clone)
        {

            return base.CloneProperties(clone.As<FeedListElementInfo>(c =>
            {
                c.Uri = Uri;
            }));

        }

        protected override void WriteXmlElements(XmlTextWriter writer)
        {
            base.WriteXmlElements(writer);

            writer.WriteElementString("Uri", Uri);
        }


    }
}
