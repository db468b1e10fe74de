/*
 * A trigger that names a function script. Validate checks that the name is set and, when
 * ObjectContext yields a package, that the package holds a script of that name. Script renames are
 * followed, and the trigger is written as a Function element with a Name attribute.
 */
using System.Xml;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
	public class FunctionFlowTriggerInfo : FlowTriggerInfo
	{
		private string _name;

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

		public FunctionFlowTriggerInfo()
		{
            SetUnchanged();
		}

		protected override object CloneOverride()
		{
			return new FunctionFlowTriggerInfo();
		}

		protected override object CloneProperties(object clone)
		{
			// The delegate copies Name onto the fresh instance from CloneOverride before the base
			// class copies its own state.
			return base.CloneProperties(clone.As(delegate(FunctionFlowTriggerInfo c)
			{
				c.Name = Name;
			}));
		}

		public override void Validate(ValidationResultCollection messages)
		{
			ObjectContext.Set(this);
			FlowInfo flowInfo = ObjectContext.Get<FlowInfo>();
			if (string.IsNullOrWhiteSpace(Name))
			{
				// A blank or whitespace name returns early, so the script lookup never runs with
				// an empty key. The message uses "?" when no FlowInfo is found.
				messages.AddError(ResourcesHelper.GetValue("FunctionFlowTriggerInfo_NameMustBeDefined_0_", flowInfo?.Name ?? "?"));
				return;
			}
			PackageInfo packageInfo = ObjectContext.Get<PackageInfo>();
			// With no PackageInfo in the context the existence check is skipped and no error is
			// added.
			if (packageInfo != null && packageInfo.FunctionScripts[Name] == null)
			{
				messages.AddError(ResourcesHelper.GetValue("FunctionFlowTriggerInfo_FunctionNotAvailable_0_", flowInfo?.Name ?? "?"));
			}
		}

		public override bool IsFunctionScriptUsed(FunctionScriptInfo function)
		{
			// Exact, case-sensitive string comparison, so "Main" does not match "main".
			return function.Name == Name;
		}

		public override void UpdateFunctionScriptReferences(string oldName, string newName)
		{
			// Only a trigger whose name equals oldName is renamed; others are left as they are.
			if (oldName == Name)
			{
				Name = newName;
			}
		}

		public override void ToXml(XmlTextWriter writer)
		{
			ObjectContext.Set(this);
			writer.WriteStartElement("Function");
			writer.WriteAttributeString("Name", Name);
			writer.WriteEndElement();
		}
	}
}
