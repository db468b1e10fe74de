/*
 * Designer element for a data source list bound to a device. It holds the device, the selected
 * data sources and whether they are list or variable data. It copies these when cloned, writes
 * them to XML and offers the controls that can be placed for it. The constructor ties the element
 * to three license levels.
 */
using System.Collections.Generic;
using System.Xml;
using Obdenix.Common;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using License = Obdenix.Runtime.License;

#nullable enable
namespace Obdenix.Designer.DataModels
{
    [DisplayIcon("pb_icon_product_box")]
    internal class ObdenixDsListElementInfo : ReloadableListElementInfo
    {
        public ObdenixDevice Device { get; set; }

        public ObdenixDataSourceType DataSourceType { get; set; }

        public ObdenixApiDataSourceCollection? DataSources
        {
            get
            {
                return this._dataSources;
            }
            set
            {
                // Passes the backing field by ref so the base class does the assignment, with
                // "DataSources" as the property name.
                base.SetProperty<ObdenixApiDataSourceCollection>(value, ref this._dataSources, "DataSources");
            }
        }

        /// <summary>
        /// Chains to the named constructor with a null name, so the license list is set on this
        /// path too.
        /// </summary>
        public ObdenixDsListElementInfo() : this(null)
        {
        }

        internal ObdenixDsListElementInfo(string? name) : base(name)
        {
            // Set on every construction, including the blank instance that CloneOverride creates.
            this.Licenses = new License[]
            {
                License.Professional,
                License.Enterprise,
                License.Community
            };
        }

        protected override object CloneOverride()
        {
            // Returns a blank element; the values of this class are set in CloneProperties.
            return new ObdenixDsListElementInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // Device is assigned as it is, while DataSources is rebuilt item by item through the
            // collection's Clone. A null DataSources throws here.
            return base.CloneProperties(clone.As<ObdenixDsListElementInfo>(delegate(ObdenixDsListElementInfo c)
            {
                c.Device = this.Device;
                c.DataSources = this.DataSources.Clone();
                c.DataSourceType = this.DataSourceType;
            }));
        }

        protected override void WriteXmlElements(XmlTextWriter writer)
        {
            base.WriteXmlElements(writer);
            // Only Username and Password go through CryptoBase.EncryptText; the other device
            // fields are written as they are.
            writer.WriteElementString("DeviceName", this.Device.Name);
            writer.WriteElementString("IpAddress", this.Device.IPAddress);
            writer.WriteElementString("UserName", CryptoBase.EncryptText(this.Device.Username));
            writer.WriteElementString("Password", CryptoBase.EncryptText(this.Device.Password));
            writer.WriteElementString("BoxId", this.Device.BoxId);
            writer.WriteElementString("UnsecureChannelDenied", this.Device.UnsecureChannelDenied);
            // List is written as "0" and any other type as "1".
            writer.WriteElementString("DataSourceType", (this.DataSourceType == ObdenixDataSourceType.List) ? "0" : "1");
            // Each selected source is written by name only, as a DataSourceName child inside one
            // DataSources element. Its Type is not written.
            writer.WriteStartElement("DataSources");
            foreach (ObdenixApiDataSource obdenixApiDataSource in this.DataSources)
            {
                writer.WriteElementString("DataSourceName", obdenixApiDataSource.Name);
            }

            writer.WriteEndElement();
        }

        public override List<ControlMenuItem> GetControlMenuItems()
        {
            // List sources offer a text block and a table grid, with names from resources. Any
            // other type falls back to the base menu.
            if (this.DataSourceType == ObdenixDataSourceType.List)
            {
                return new List<ControlMenuItem>
                {
                    new ControlMenuItem
                    {
                        Name = ResourcesHelper.GetValue("_General_Text_1"),
                        IconName = "pb_control_text",
                        TypeName = "TextBlockItem"
                    },
                    new ControlMenuItem
                    {
                        Name = ResourcesHelper.GetValue("MainWindow_TableGrid"),
                        IconName = "pb_control_table_grid",
                        TypeName = "TableGridItem"
                    }
                };
            }

            return base.GetControlMenuItems();
        }

        private ObdenixApiDataSourceCollection? _dataSources;
    }
}
