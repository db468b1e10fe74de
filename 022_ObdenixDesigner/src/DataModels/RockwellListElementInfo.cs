/*
 * Specializes the EtherNet/IP list element for Rockwell connections. Program name, tags, cloning,
 * validation and XML all come from EthernetIpListElementInfo. This class adds a narrower
 * Connection type, the concrete instance used for cloning, and the controls offered for the
 * element. Its own Validate and WriteXmlElements overrides only call the base versions.
 */
using Newtonsoft.Json;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using static Obdenix.Designer.Controls.TextBlockItem;
using Obdenix.Designer.Core;
using System.Collections.Generic;
using System.Xml;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{
    [DisplayIcon("pb_datasource_rockwell")]
    internal class RockwellListElementInfo : EthernetIpListElementInfo
    {
        [JsonIgnore]
        public new RockwellConnectionInfo Connection
        {
            // Returns null when the stored connection is not a RockwellConnectionInfo; JsonIgnore
            // keeps it out of JSON output.
            get => base.Connection as RockwellConnectionInfo;
            set => base.Connection = value;
        }

        public RockwellListElementInfo()
            : this(null)
        {
        }

        public RockwellListElementInfo(string name)
            : base(name)
        {
            // Sets the same license levels the base constructor already assigned.
            Licenses = new[] { License.Enterprise, License.Community };
            SetUnchanged();
        }

        protected override object CloneOverride()
        {
            return new RockwellListElementInfo();
        }

        protected override object CloneProperties(object clone)
        {
            // Nothing to add here, because ProgramName and Tags are copied by the base class.
            return base.CloneProperties(clone.As<RockwellListElementInfo>(c =>
            {
            }));
        }

        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);
        }

        protected override void WriteXmlElements(XmlTextWriter writer)
        {
            base.WriteXmlElements(writer);
        }

        /// <summary>
        /// Offers two controls for this element, a text block and a table grid, each with a
        /// localized name, an icon name and the control type's name.
        /// </summary>
        public override List<ControlMenuItem> GetControlMenuItems()
        {
            return new()
            {
                new ControlMenuItem
                {
                    Name = ResourcesHelper.GetValue("_General_Text_1"),
                    IconName = "pb_control_text",
                    TypeName = nameof(TextBlockItem)
                },
                new ControlMenuItem
                {
                    Name = ResourcesHelper.GetValue("MainWindow_TableGrid"),
                    IconName = "pb_control_table_grid",
                    TypeName = nameof(TableGridItem)
                }
            };
        }
    }
}
