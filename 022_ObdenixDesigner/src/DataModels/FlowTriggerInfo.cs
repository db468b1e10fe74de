/*
 * Abstract base for flow triggers. Each subclass must write itself as XML, and may override the
 * reference checks and rename hooks, which by default report no use and change nothing.
 */
using System.Xml;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
	public abstract class FlowTriggerInfo : InfoObject
	{
		/// <summary>
		/// Taken from the runtime subclass, so renaming a subclass changes this value.
		/// </summary>
		public string FlowTriggerTypeName => GetType().Name;

		public abstract void ToXml(XmlTextWriter writer);

		public virtual bool IsDataElementUsed(DataElementInfo element)
		{
			return false;
		}

		public virtual void UpdateDataElementReferences(string oldName, string newName)
		{
		}

		public virtual bool IsFunctionScriptUsed(FunctionScriptInfo function)
		{
			return false;
		}

		public virtual void UpdateFunctionScriptReferences(string oldName, string newName)
		{
		}

		protected FlowTriggerInfo()
		{
		}
	}
}
