/*
 * A flow trigger driven by a Schedule. LoadDataFromXml only stores the raw Format string.
 * SetupCore parses that string and looks up the named element in the runtime data as a
 * TimeElement. IsTriggered then compares that element's current time with the schedule's weekdays
 * and hour and minute times.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Obdenix.Runtime;

public class ScheduleFlowTrigger : FlowTrigger
{
    public string Format { get; set; }

    public Schedule Schedule { get; set; }

    public TimeElement TimeElement { get; set; }

    public new static ScheduleFlowTrigger FromXml(XElement element) => FromXml<ScheduleFlowTrigger>(new ScheduleFlowTrigger(), element, nameof(ScheduleFlowTrigger));

    protected override void LoadDataFromXml(XElement element)
    {
        base.LoadDataFromXml(element);
        Format = element.AttributeValueOrDefault(nameof(Format), string.Empty);
    }

    protected override void SetupCore()
    {
        base.SetupCore();
        Schedule = Schedule.FromDefintion(Format);
        // FromDefintion returns a schedule even for empty input, so the name is what decides
        // whether an element is looked up; without a name, TimeElement is not set here.
        if (Schedule != null && Schedule.TimeElementName.IsNotNullOrEmpty())
        {
            RuntimeApplication.Current.CheckAccess(RA.Data);
            var data = RuntimeApplication.Current.Data;
            // The as cast gives null when the element is not a TimeElement, and IsTriggered then
            // returns false.
            TimeElement = data.Elements[Schedule.TimeElementName] as TimeElement;
        }
    }

    public bool IsTriggered()
    {
        if (TimeElement != null)
        {
            var now = TimeElement.Time;
            if (IsDayDefined(now, Schedule.Days))
            {
                // Only the hour and minute are compared, so a listed 07:05 makes every check from
                // 07:05:00 through 07:05:59 on a scheduled day return true.
                if (Schedule.Times.Any(t => t.Hours == now.TimeOfDay.Hours && t.Minutes == now.TimeOfDay.Minutes))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Only sets Format; the schedule is parsed later, in SetupCore.
    /// </summary>
    public static ScheduleFlowTrigger CreateFromDefinition(string format) => new ScheduleFlowTrigger { Format = format };

    /// <summary>
    /// Maps the date's DayOfWeek to the matching ScheduleDays flag and tests it, so a Monday date
    /// with days Monday and Friday returns true, and a Tuesday date returns false.
    /// </summary>
    protected virtual bool IsDayDefined(DateTime dt, ScheduleDays days)
    {
        if ((dt.DayOfWeek == DayOfWeek.Monday && days.HasFlag(ScheduleDays.Monday)) 
            || (dt.DayOfWeek == DayOfWeek.Tuesday && days.HasFlag(ScheduleDays.Tuesday)) 
            || (dt.DayOfWeek == DayOfWeek.Wednesday && days.HasFlag(ScheduleDays.Wednesday))
            || (dt.DayOfWeek == DayOfWeek.Thursday && days.HasFlag(ScheduleDays.Thursday))
            || (dt.DayOfWeek == DayOfWeek.Friday && days.HasFlag(ScheduleDays.Friday))
            || (dt.DayOfWeek == DayOfWeek.Saturday && days.HasFlag(ScheduleDays.Saturday))
            || (dt.DayOfWeek == DayOfWeek.Sunday && days.HasFlag(ScheduleDays.Sunday)))
        {
            return true;
        }
        return false;
    }
}
