/*
 * Models a list element that reads variables from a Siemens S7 controller through an S7
 * connection. The variables are held in a primitives collection that Validate requires to be
 * non-empty, that each variable validates in turn, and that is written to XML after the base
 * settings.
 */
using Newtonsoft.Json;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels.Data;
using Obdenix.S7;
using System.Xml;
using License = Obdenix.Runtime.License;

namespace Obdenix.Designer.DataModels
{
	[DisplayIcon("pb_datasource_siemens_s7")]
	internal class S7ListElementInfo : ReloadableListElementInfo
	{
		private S7ListElementPrimitiveVariableInfoCollection? _primitives;
		public S7ListElementPrimitiveVariableInfoCollection? Primitives { get => _primitives; set => SetProperty(value, ref _primitives); }
		/// <summary>
		/// Shadows the base connection with a typed view that is null when the base connection is
		/// not an S7ConnectionInfo, and leaves it out of JSON.
		/// </summary>
		[JsonIgnore]
		public global::Obdenix.Designer.ConnectionManager.S7ConnectionInfo? Connection { get => base.Connection as global::Obdenix.Designer.ConnectionManager.S7ConnectionInfo; set => base.Connection = value; }

		public S7ListElementInfo()
			: this(null)
		{
		}

		public S7ListElementInfo(string? name)
			: base(name)
		{
			// The element is offered only under the Enterprise and Community licenses.
			Licenses = new[] { License.Enterprise, License.Community };
			Primitives = new S7ListElementPrimitiveVariableInfoCollection();
			// Runs after the default empty collection is assigned, once all constructor settings
			// are in place.
			SetUnchanged();
		}

		protected override object CloneOverride()
		{
			return new S7ListElementInfo();
		}

		protected override object CloneProperties(object clone)
		{
			return base.CloneProperties(clone.As<S7ListElementInfo>(c =>
			{
				// The collection reference is shared, not copied, so changes to the clone's
				// variables also show on this element.
				c.Primitives = Primitives;
            }));
		}

		public override void Validate(ValidationResultCollection messages)
		{
			base.Validate(messages);
			if (Primitives == null || Primitives.Count == 0)
			{
				messages.AddError(ResourcesHelper.GetValue("S7ListElementInfo_PleaseSpecifyAtLeastOneVariable_"));
			}
			else
			{
				Primitives.Validate(messages);
			}
		}

		protected override void WriteXmlElements(XmlTextWriter writer)
		{
			base.WriteXmlElements(writer);

			// Primitives must be non-null here; the constructor always assigns a collection.
			Primitives!.ToXml(writer);
		}

        public override List<ControlMenuItem> GetControlMenuItems()
        {
			// Offers text block and table grid controls for this element.
			return new List<ControlMenuItem>
			{
				new ControlMenuItem { Name = ResourcesHelper.GetValue("_General_Text_1"), IconName = "pb_control_text", TypeName = "TextBlockItem" },
				new ControlMenuItem { Name = ResourcesHelper.GetValue("MainWindow_TableGrid"), IconName ="pb_control_table_grid", TypeName ="TableGridItem"}
			};
        }
    }
}
