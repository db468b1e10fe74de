/*
 * A trigger that fires on a timer, set by a start delay and a repeat interval held as unsigned
 * integers, with defaults of 0 and 10. The trigger is written as a Periodic element carrying both
 * values.
 */
using System.Xml;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
	public class PeriodicFlowTriggerInfo : FlowTriggerInfo
	{
		/// <summary>
		/// Unsigned, so a negative delay cannot be stored.
		/// </summary>
		private uint _delay;

		private uint _interval;

		public uint Delay
		{
			get
			{
				return _delay;
			}
			set
			{
				SetProperty(value, ref _delay, "Delay");
			}
		}

		public uint Interval
		{
			get
			{
				return _interval;
			}
			set
			{
				SetProperty(value, ref _interval, "Interval");
			}
		}

		public PeriodicFlowTriggerInfo()
		{
			Delay = 0u;
			// The default interval of 10 is set together with Delay before SetUnchanged marks the
			// object unchanged.
			Interval = 10u;
            SetUnchanged();
		}

		protected override object CloneOverride()
		{
			return new PeriodicFlowTriggerInfo();
		}

		protected override object CloneProperties(object clone)
		{
			return base.CloneProperties(clone.As(delegate(PeriodicFlowTriggerInfo c)
			{
				// Copies both timer values onto the fresh instance before the base copy runs.
				c.Delay = Delay;
				c.Interval = Interval;
			}));
		}

		public override void Validate(ValidationResultCollection messages)
		{
			// Registers this trigger with ObjectContext before the owning FlowInfo is looked up
			// for the message text.
			ObjectContext.Set(this);
			FlowInfo flowInfo = ObjectContext.Get<FlowInfo>();
			if (Delay < 0)
			{
				messages.AddError(ResourcesHelper.GetValue("PeriodicFlowTriggerInfo_DelayMustBeNonNegative_0_", flowInfo?.Name ?? "?"));
			}
		}

		public override void ToXml(XmlTextWriter writer)
		{
            ObjectContext.Set(this);

			writer.WriteStartElement("Periodic");
			// Both attributes are always written, even when they hold their defaults, as decimal
			// digits such as Delay="0" Interval="10".
			writer.WriteAttributeString("Delay", Delay.ToString());
			writer.WriteAttributeString("Interval", Interval.ToString());
			writer.WriteEndElement();
		}
	}
}
