/*
 * Describes a Mitsubishi data source made of an IP address, a port and a collection of variables,
 * reloadable like other list elements. The constructor always creates an empty variable
 * collection, which Validate then requires to hold at least one entry. Cloning copies the
 * variables through their own Clone(). WriteXmlElements appends the address, the port and the
 * variables' XML after the base's elements.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Xml;
using Newtonsoft.Json;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels.Data;
using Obdenix.Designer.Utility.JSON;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{
    [DisplayIcon("pb_datasource_mitsubishi")]
    internal class MitsubishiListElementInfo : ReloadableListElementInfo
    {
        /// <summary>
        /// Read and written in JSON through IpAddressJsonConverter, and stays null until set.
        /// </summary>
        [JsonConverter(typeof(IpAddressJsonConverter))]
        public IPAddress IpAddress { get; set; }

        /// <summary>
        /// A ushort, so it ranges from 0 to 65535, and it is written with the invariant culture, so
        /// 502 becomes "502".
        /// </summary>
        public ushort Port { get; set; }
        public MitsubishiVariableInfoCollection Variables { get; set; }

        public MitsubishiListElementInfo()
          : this(null)
        {
        }

        public MitsubishiListElementInfo(string name)
          : base(name)
        {
            // Only Enterprise and Community are listed, unlike the Microsoft Graph sources.
            Licenses = new[]
                       {
                           License.Enterprise,
                           License.Community
                       };
            Variables = new MitsubishiVariableInfoCollection();
            this.SetUnchanged();
        }

        /// <summary>
        ///   Creates a clone of this instance.
        /// </summary>
        protected override object CloneOverride()
        {
            return new MitsubishiListElementInfo();
        }

        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<MitsubishiListElementInfo>(c =>
            {
                c.Port = Port;
                c.IpAddress = IpAddress;
                // Clone, Validate and WriteXmlElements all dereference Variables, so it must not
                // be set to null. The copy gets the result of Clone() cast back to
                // MitsubishiVariableInfoCollection.
                c.Variables = (MitsubishiVariableInfoCollection)Variables.Clone();
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);
            if (Variables.Count == 0)
            {
                messages.AddError("You have to add at least one variable to the mitsubishi data source.");
            }
        }

        protected override void WriteXmlElements(XmlTextWriter writer)
        {
            base.WriteXmlElements(writer);
            // An unset IpAddress is left out, as the runtime cannot parse an empty address.
            if (IpAddress != null)
            {
                writer.WriteElementString("IpAddress", IpAddress.ToString());
            }
            writer.WriteElementString("Port", Port.ToString(CultureInfo.InvariantCulture));
            Variables.ToXml(writer);
        }

        public override List<ControlMenuItem> GetControlMenuItems()
        {
            // Builds a new list on each call with two entries, a text block and a table grid,
            // whose names are read from resources.
            return new List<ControlMenuItem>
            {
                new ControlMenuItem { Name = ResourcesHelper.GetValue("_General_Text_1"), IconName = "pb_control_text", TypeName = "TextBlockItem"},
                new ControlMenuItem { Name = ResourcesHelper.GetValue("MainWindow_TableGrid"), IconName = "pb_control_table_grid", TypeName = "TableGridItem"}
            };
        }
    }
}
