/*
 * A flow step that runs a named function script, with a Continuation defaulting to Always.
 * Validate requires a name and, when a package is in the context, a script with that name. Script
 * renames are followed, and the step is written as a RunFunction element.
 */
using System.Xml;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
	public class RunFunctionFlowStepInfo : FlowStepInfo
	{
		private string _name;

		private RunFunctionFlowStepInfoContinuation _continuation;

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

		public RunFunctionFlowStepInfoContinuation Continuation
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

		public RunFunctionFlowStepInfo()
		{
			// Set before SetUnchanged so the Always default is part of the unchanged state.
			Continuation = RunFunctionFlowStepInfoContinuation.Always;
            SetUnchanged();
		}

		protected override object CloneOverride()
		{
			return new RunFunctionFlowStepInfo();
		}

		protected override object CloneProperties(object clone)
		{
			return base.CloneProperties(clone.As(delegate(RunFunctionFlowStepInfo c)
			{
				// Name and Continuation are copied onto the instance from CloneOverride; the base
				// call copies inherited state.
				c.Name = Name;
				c.Continuation = Continuation;
			}));
		}

		public override void Validate(ValidationResultCollection messages)
		{
			ObjectContext.Set(this);
			FlowInfo flowInfo = ObjectContext.Get<FlowInfo>();
			if (string.IsNullOrWhiteSpace(Name))
			{
				// A blank name stops here, so the function lookup below never sees an empty key.
				messages.AddError(ResourcesHelper.GetValue("RunFunctionFlowStepInfo_NameMustBeDefined_0_", flowInfo?.Name ?? "?"));
				return;
			}
			PackageInfo packageInfo = ObjectContext.Get<PackageInfo>();
			// Without a PackageInfo in the context this check is skipped and no error is added.
			if (packageInfo != null && packageInfo.FunctionScripts[Name] == null)
			{
				messages.AddError(ResourcesHelper.GetValue("RunFunctionFlowStepInfo_FunctionNotAvailable_0_", flowInfo?.Name ?? "?"));
			}
		}

		public override bool IsFunctionScriptUsed(FunctionScriptInfo function)
		{
			// Exact string comparison against the script name.
			return function.Name == Name;
		}

		public override void UpdateFunctionScriptReferences(string oldName, string newName)
		{
			// Only a step that points at oldName takes the new name.
			if (oldName == Name)
			{
				Name = newName;
			}
		}

		public override void ToXml(XmlTextWriter writer)
		{
            ObjectContext.Set(this);

			writer.WriteStartElement("RunFunction");
			writer.WriteAttributeString("Name", Name);
			// Only a non-zero Continuation is written; the zero member produces no attribute.
			if (Continuation != 0)
			{
				writer.WriteAttributeString("Continuation", Continuation.ToString());
			}
			writer.WriteEndElement();
		}
	}
}
