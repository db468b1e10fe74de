/*
 * Models a list read from a table on a web page: the URI, which table to use, and whether the
 * first row holds headers. Cloning copies those three settings. XML output appends them as child
 * elements after the base elements.
 */
using Obdenix.Designer.Controls;
using Newtonsoft.Json;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ConnectionManager;
using System.Xml;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{
    [DisplayIcon("pb_datasource_webpage_table")]
    class WebpageListElementInfo : ReloadableListElementInfo
    {
        #region Properties
        private int _tableNumber;
        private bool _firstRowAsHeader;
        private string _uri;

        public string Uri
        {
            get => _uri;
            // Unlike the XML list's ElementName, null is stored as is here.
            set => SetProperty(value, ref _uri, nameof(Uri));
        }

        public int TableNumber
        {
            get => _tableNumber;
            set => SetProperty(value, ref _tableNumber, nameof(TableNumber));
        }

        public bool FirstRowAsHeader
        {
            get => _firstRowAsHeader;
            set => SetProperty(value, ref _firstRowAsHeader, nameof(FirstRowAsHeader));
        }


        [JsonIgnore]
        public UrlResourceConnectionInfo Connection
        {
            // Typed alias of base.Connection. It is null when the stored connection is of another
            // type, and JsonIgnore keeps it out of JSON.
            get => base.Connection as UrlResourceConnectionInfo;
            set => base.Connection = value;
        }

        #endregion
        
        public WebpageListElementInfo() : this(null) { }

        public WebpageListElementInfo(string name) : base(name)
        {
            // Licenses includes Basic along with the other three.
            Licenses = new[] { License.Basic, License.Professional, License.Enterprise, License.Community };
        }

        #region ICloneable
        protected override object CloneOverride()
        {
            return new WebpageListElementInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<WebpageListElementInfo>(c =>
            {
                c.TableNumber = TableNumber;
                c.FirstRowAsHeader = FirstRowAsHeader;
                c.Uri = Uri;
            }));
        }
        #endregion

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);
        }

        protected override void WriteXmlElements(XmlTextWriter writer)
        {
            base.WriteXmlElements(writer);

            writer.WriteElementString("Uri", Uri);
            writer.WriteElementString("TableNumber", TableNumber.ToString());
            // The flag is written as the literal text True or False, and TableNumber as its
            // decimal string, for example 2 becomes 2.
            writer.WriteElementString("FirstRowAsHeader", FirstRowAsHeader ? "True" : "False");
        }
    }
}
