/*
 * A flow step that writes to a named data element, with an Action and a Continuation defaulting to
 * Append and Always. Validate checks the name and its existence in the context package. For
 * enabled flows in a Data package, it also warns when the target is a reloadable list that no
 * enabled flow loads. The step is written as an OutputToList element.
 */
using System;
using System.Linq;
using System.Xml;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
	public class OutputToListFlowStepInfo : FlowStepInfo
	{
		private string _name;

		private OutputToListFlowStepInfoAction _action;

		private OutputToListFlowStepInfoContinuation _continuation;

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

		public OutputToListFlowStepInfoAction Action
		{
			get
			{
				return _action;
			}
			set
			{
				SetProperty(value, ref _action, "Action");
			}
		}

		public OutputToListFlowStepInfoContinuation Continuation
		{
			get
			{
				return _continuation;
			}
			set
			{
				SetProperty(value, ref _continuation, "Continuation");
			}
		}

		public OutputToListFlowStepInfo()
		{
			// Both defaults are set before SetUnchanged, so they count as the unchanged state.
			Action = OutputToListFlowStepInfoAction.Append;
			Continuation = OutputToListFlowStepInfoContinuation.Always;
            SetUnchanged();
		}

		protected override object CloneOverride()
		{
			return new OutputToListFlowStepInfo();
		}

		protected override object CloneProperties(object clone)
		{
			return base.CloneProperties(clone.As(delegate(OutputToListFlowStepInfo c)
			{
				c.Name = Name;
				c.Action = Action;
				c.Continuation = Continuation;
			}));
		}

		public override void Validate(ValidationResultCollection messages)
		{
			ObjectContext.Set(this);
			FlowInfo flowInfo = ObjectContext.Get<FlowInfo>();
			if (string.IsNullOrWhiteSpace(Name))
			{
				// There is no early return here, unlike the sibling models, so the reloadable-list
				// warning below is still checked with a blank name.
				messages.AddError(ResourcesHelper.GetValue("OutputToListFlowStepInfo_NameMustBeDefined_0_", flowInfo?.Name ?? "?"));
			}
			else
			{
				PackageInfo packageInfo = ObjectContext.Get<PackageInfo>();
				// Skipped when ObjectContext holds no PackageInfo.
				if (packageInfo != null && packageInfo.Data.Elements[Name] == null)
				{
					messages.AddError(ResourcesHelper.GetValue("OutputToListFlowStepInfo_ListNotAvailable_0_", flowInfo?.Name ?? "?"));
				}
			}
			// A missing FlowInfo counts as enabled. The warning is checked only for a Data-type
			// package held by ObdenixProject, not the one in ObjectContext.
			if (!(flowInfo?.IsEnabled ?? true) || ObdenixProject.Package?.Type != PackageInfoTypes.Data)
			{
				return;
			}
			// Gives null when the package, its data or a matching element is missing, and then the
			// check below adds nothing.
			DataElementInfo dataElementInfo = ObdenixProject.Package?.Data?.Elements.FirstOrDefault((DataElementInfo x) => x.Name == Name);
			// Warns when the target is a ReloadableListElementInfo and no enabled flow has a
			// LoadList step with the same name. For example, output to "Orders" with LoadList
			// "Orders" only in a disabled flow still warns. A null Flows collection also counts as
			// not loaded.
			if (dataElementInfo is ReloadableListElementInfo && !(ObdenixProject.Package?.Flows?.Any((FlowInfo f) => f.IsEnabled && f.Steps.OfType<LoadListFlowStepInfo>().Any((LoadListFlowStepInfo s) => s.Name == Name)) ?? false))
			{
				messages.AddWarning(ResourcesHelper.GetValue("_General_TheOutputStep_0_IsBasedOnAnUnloadedDatasource_1_", Name, dataElementInfo.Name));
			}
		}

		public override bool IsDataElementUsed(DataElementInfo element)
		{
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
            var flow = ObjectContext.Get<FlowInfo>();

			writer.WriteStartElement("OutputToList");
			writer.WriteAttributeString("Name", Name);
			// Only non-zero enum values are written; the member with value 0 produces no
			// attribute.
			if (Action != 0)
			{
				writer.WriteAttributeString("Action", Action.ToString());
			}
			// Same rule as Action: a zero value is left out of the XML.
			if (Continuation != 0)
			{
				writer.WriteAttributeString("Continuation", Continuation.ToString());
			}
			writer.WriteEndElement();
		}
	}
}
