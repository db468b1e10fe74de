/*
 * A flow step that loads a named data element, with a flag for continuing only on data change,
 * which defaults to false. Validation, rename handling and element matching follow the same
 * pattern as the list trigger. The step is written as a LoadList element.
 */
using System.Xml;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
	public class LoadListFlowStepInfo : FlowStepInfo
	{
		private string _name;

		/// <summary>
		/// Defaults to false in the constructor, unlike the list trigger's flag, which defaults to
		/// true.
		/// </summary>
		private bool _continueOnlyOnDataChange;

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

		public bool ContinueOnlyOnDataChange
		{
			get
			{
				return _continueOnlyOnDataChange;
			}
			set
			{
				SetProperty(value, ref _continueOnlyOnDataChange, "ContinueOnlyOnDataChange");
			}
		}

		public LoadListFlowStepInfo()
		{
			// Assigned before SetUnchanged so the default is part of the unchanged state.
			ContinueOnlyOnDataChange = false;
            SetUnchanged();
		}

		protected override object CloneOverride()
		{
			return new LoadListFlowStepInfo();
		}

		protected override object CloneProperties(object clone)
		{
			return base.CloneProperties(clone.As(delegate(LoadListFlowStepInfo c)
			{
				// Copies the name and flag; inherited state is copied by the base call.
				c.Name = Name;
				c.ContinueOnlyOnDataChange = ContinueOnlyOnDataChange;
			}));
		}

		public override void Validate(ValidationResultCollection messages)
		{
			ObjectContext.Set(this);
			FlowInfo flowInfo = ObjectContext.Get<FlowInfo>();
			if (string.IsNullOrWhiteSpace(Name))
			{
				// Blank or whitespace names stop validation here, so no lookup is made with an
				// empty key.
				messages.AddError(ResourcesHelper.GetValue("LoadListFlowStepInfo_NameMustBeDefined_0_", flowInfo?.Name ?? "?"));
				return;
			}
			PackageInfo packageInfo = ObjectContext.Get<PackageInfo>();
			// Without a PackageInfo in the context this check is skipped.
			if (packageInfo != null && packageInfo.Data.Elements[Name] == null)
			{
				messages.AddError(ResourcesHelper.GetValue("LoadListFlowStepInfo_ListNotAvailable_0_", flowInfo?.Name ?? "?"));
			}
		}

		public override bool IsDataElementUsed(DataElementInfo element)
		{
			// Same name rule as the other list-based models: exact string equality.
			return element.Name == Name;
		}

		public override void UpdateDataElementReferences(string oldName, string newName)
		{
			// Renames only when this step points at oldName.
			if (oldName == Name)
			{
				Name = newName;
			}
		}

		public override void ToXml(XmlTextWriter writer)
		{
			ObjectContext.Set(this);
			writer.WriteStartElement("LoadList");
			writer.WriteAttributeString("Name", Name);
			// The attribute is written only when the flag is false, which is also the constructor
			// default; true leaves it out.
			if (!ContinueOnlyOnDataChange)
			{
				writer.WriteAttributeString("ContinueOnlyOnDataChange", "False");
			}
			writer.WriteEndElement();
		}
	}
}
