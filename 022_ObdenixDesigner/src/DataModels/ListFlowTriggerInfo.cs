/*
 * A trigger tied to a named data element, plus a flag for firing only on data change, which
 * defaults to true. Validate requires the name and, when a package is in the context, a matching
 * entry in its data elements. Data element renames are followed, and the trigger is written as a
 * List element.
 */
using System.Xml;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
	public class ListFlowTriggerInfo : FlowTriggerInfo
	{
		private string _name;

		/// <summary>
		/// Defaults to true in the constructor, before SetUnchanged is called.
		/// </summary>
		private bool _triggerOnlyOnDataChange;

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				SetProperty(value, ref _name, "Name");
			}
		}

		public bool TriggerOnlyOnDataChange
		{
			get
			{
				return _triggerOnlyOnDataChange;
			}
			set
			{
				SetProperty(value, ref _triggerOnlyOnDataChange, "TriggerOnlyOnDataChange");
			}
		}

		public ListFlowTriggerInfo()
		{
			// Set before SetUnchanged, so the default is in place when the object is marked
			// unchanged.
			TriggerOnlyOnDataChange = true;
            SetUnchanged();
		}

		protected override object CloneOverride()
		{
			return new ListFlowTriggerInfo();
		}

		protected override object CloneProperties(object clone)
		{
			return base.CloneProperties(clone.As(delegate(ListFlowTriggerInfo c)
			{
				// Both fields are copied onto the new instance; the base call then handles
				// inherited state.
				c.Name = Name;
				c.TriggerOnlyOnDataChange = TriggerOnlyOnDataChange;
			}));
		}

		public override void Validate(ValidationResultCollection messages)
		{
			ObjectContext.Set(this);
			FlowInfo flowInfo = ObjectContext.Get<FlowInfo>();
			if (string.IsNullOrWhiteSpace(Name))
			{
				// A blank name stops validation here, so the element lookup below is never tried.
				messages.AddError(ResourcesHelper.GetValue("ListFlowTriggerInfo_NameMustBeDefined_0_", flowInfo?.Name ?? "?"));
				return;
			}
			PackageInfo packageInfo = ObjectContext.Get<PackageInfo>();
			// The element lookup runs only when a PackageInfo is found; without one, a missing
			// list is not reported.
			if (packageInfo != null && packageInfo.Data.Elements[Name] == null)
			{
				messages.AddError(ResourcesHelper.GetValue("ListFlowTriggerInfo_ListNotAvailable_0_", flowInfo?.Name ?? "?"));
			}
		}

		public override bool IsDataElementUsed(DataElementInfo element)
		{
			// Matches by element name alone, whatever kind of data element is passed.
			return element.Name == Name;
		}

		public override void UpdateDataElementReferences(string oldName, string newName)
		{
			if (oldName == Name)
			{
				Name = newName;
			}
		}

		public override void ToXml(XmlTextWriter writer)
		{
            ObjectContext.Set(this);

			writer.WriteStartElement("List");
			writer.WriteAttributeString("Name", Name);
			// Only false is written. The default true produces no attribute, so a default trigger
			// yields just List Name="...".
			if (!TriggerOnlyOnDataChange)
			{
				writer.WriteAttributeString("TriggerOnlyOnDataChange", "False");
			}
			writer.WriteEndElement();
		}
	}
}
