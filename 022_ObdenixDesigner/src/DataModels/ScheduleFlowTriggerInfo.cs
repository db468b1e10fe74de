/*
 * A trigger driven by a schedule stored as one definition string in Format. Each method parses it
 * again with Schedule.FromDefintion. Validation reports each missing part and duplicate times, the
 * data element check matches the schedule's time element, and a rename rewrites Format from the
 * edited schedule.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.DataModels
{
	public class ScheduleFlowTriggerInfo : FlowTriggerInfo
	{
		private string _format;

		public string Format
		{
			get
			{
				return _format;
			}
			set
			{
				// Null is stored as an empty string, so Format is never null after assignment.
				SetProperty(value ?? string.Empty, ref _format, "Format");
			}
		}

		public ScheduleFlowTriggerInfo()
		{
			Format = string.Empty;
            SetUnchanged();
		}

		protected override object CloneOverride()
		{
			return new ScheduleFlowTriggerInfo();
		}

		protected override object CloneProperties(object clone)
		{
			return base.CloneProperties(clone.As(delegate(ScheduleFlowTriggerInfo c)
			{
				c.Format = Format;
			}));
		}

		public override void Validate(ValidationResultCollection messages)
		{
			ObjectContext.Set(this);
			FlowInfo flowInfo = ObjectContext.Get<FlowInfo>();
			Schedule schedule = Schedule.FromDefintion(Format);
			// A valid schedule adds no messages; otherwise each failing part below adds its own
			// error.
			if (schedule.IsValid())
			{
				return;
			}
			if (string.IsNullOrWhiteSpace(schedule.TimeElementName))
			{
				messages.AddError(ResourcesHelper.GetValue("ScheduleFlowTriggerInfo_NoTimeElementSelectedForFlow_0_", flowInfo?.Name ?? "?"));
			}
			if (schedule.Days == ScheduleDays.None)
			{
				messages.AddError(ResourcesHelper.GetValue("ScheduleFlowTriggerInfo_NoDaysSelectedForFlow_0_", flowInfo?.Name ?? "?"));
			}
			if (schedule.Times == null || schedule.Times.Count == 0)
			{
				messages.AddError(ResourcesHelper.GetValue("ScheduleFlowTriggerInfo_NoTimesSelectedForFlow_0_", flowInfo?.Name ?? "?"));
				// Returns here because there are no times to check for duplicates.
				return;
			}
			// A List lookup is enough for a short list of times, and it keeps the checks in order.
			List<TimeSpan> seenTimes = new List<TimeSpan>();
			foreach (TimeSpan time in schedule.Times)
			{
				if (seenTimes.Contains(time))
				{
					// Each repeat after the first adds an error, so 08:00 listed three times gives
					// two errors, each formatted like "08:00".
					messages.AddError(ResourcesHelper.GetValue("ScheduleFlowTriggerInfo_Time_0_ExistsMoreThanOnceForFlow_0_", time.ToString("hh':'mm"), flowInfo?.Name ?? "?"));
				}
				else
				{
					seenTimes.Add(time);
				}
			}
		}

		public override bool IsDataElementUsed(DataElementInfo element)
		{
			Schedule schedule = Schedule.FromDefintion(Format);
			// Only a TimeElementInfo can match; another element kind with the same name does not.
			return element is TimeElementInfo && element.Name == schedule.TimeElementName;
		}

		public override void UpdateDataElementReferences(string oldName, string newName)
		{
			Schedule schedule = Schedule.FromDefintion(Format);
			// Renames only when the parsed schedule refers to oldName.
			if (schedule != null && oldName == schedule.TimeElementName)
			{
				schedule.TimeElementName = newName;
				// Writes back through the setter, so the change goes through SetProperty like any
				// other edit.
				Format = schedule.ToString();
			}
		}

		public override void ToXml(XmlTextWriter writer)
		{
			ObjectContext.Set(this);
			writer.WriteStartElement("Schedule");
			// Format is written even when empty, giving Format="".
			writer.WriteAttributeString("Format", Format ?? string.Empty);
			writer.WriteEndElement();
		}
	}
}
