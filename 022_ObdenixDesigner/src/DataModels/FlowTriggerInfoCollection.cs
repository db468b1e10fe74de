/*
 * Holds a flow's triggers and passes each operation on to them. Cloning clones every item into a
 * new collection. The usage checks stop at the first trigger that reports a match. XML output
 * wraps all triggers in one Triggers element.
 */
using System.Xml;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
	public class FlowTriggerInfoCollection : InfoObjectCollection<FlowTriggerInfo>
	{
		protected override object CloneOverride()
		{
			FlowTriggerInfoCollection flowTriggerInfoCollection = new FlowTriggerInfoCollection();
			foreach (FlowTriggerInfo item in this)
			{
				flowTriggerInfoCollection.Add(item.Clone() as FlowTriggerInfo);
			}
			return flowTriggerInfoCollection;
		}

		public override void Validate(ValidationResultCollection messages)
		{
			base.Validate(messages);
		}

		public virtual bool IsDataElementUsed(DataElementInfo element)
		{
			foreach (FlowTriggerInfo item in this)
			{
				// Each trigger is registered with ObjectContext before it is asked, in the same
				// way the triggers' own Validate and ToXml do.
				ObjectContext.Set(item);
				if (item.IsDataElementUsed(element))
				{
					return true;
				}
			}
			return false;
		}

		public virtual bool IsFunctionScriptUsed(FunctionScriptInfo function)
		{
			foreach (FlowTriggerInfo item in this)
			{
				ObjectContext.Set(item);
				if (item.IsFunctionScriptUsed(function))
				{
					return true;
				}
			}
			return false;
		}

		public virtual void ToXml(XmlTextWriter writer)
		{
			// An empty collection writes nothing at all, not even an empty Triggers element.
			if (Count <= 0)
			{
				return;
			}
			writer.WriteStartElement("Triggers");
			foreach (FlowTriggerInfo item in this)
			{
				item.ToXml(writer);
			}
			writer.WriteEndElement();
		}
	}
}
