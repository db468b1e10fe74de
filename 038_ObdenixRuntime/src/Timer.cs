/*
 * Describes a screen timer read from XML: name, script, interval, mode, enabled flag and, for
 * scheduled timers, schedule settings parsed from JSON. Validate decides whether the timer has
 * what it needs to run.
 */
using System.Xml.Linq;
using Newtonsoft.Json;

namespace Obdenix.Runtime
{
	internal class Timer
	{
		public string Name { get; set; }

		public string Script { get; set; }

		public int Interval { get; set; }

		public TimerModes Mode { get; set; }

		public bool IsEnabled { get; set; }
		public TimerScriptScheduleSettingsModel Schedule { get; private set; }

		public int CurrentRunCount { get; set; }

		public string ScriptFuncName { get; set; }

		public Timer()
		{
			Interval = 0;
			Mode = TimerModes.Once;
			IsEnabled = true;
		}

		public bool Validate()
		{
			if (Mode == TimerModes.OnSchedule)
			{
				// A scheduled timer needs a schedule with a time source, a script and at least one
				// week day. Reload times fail only when the list exists and is empty, because a
				// null list makes the count comparison false.
				if (Schedule == null || Script.IsNullOrWhiteSpace() ||
				    (Schedule.TimeDataSource == null || Schedule.ReloadTimes?.Count == 0 || Schedule.WeekDays.Count == 0))
				{
					return false;
				}
			}
			else
			{
				// Every other mode needs a positive interval and a nonblank script, so the default
				// interval of 0 fails.
				return Interval > 0 && !Script.IsNullOrWhiteSpace();
			}

			return true;
		}

		public void SetTimerScheduleFromJson(string json)
		{
			Schedule = TimerScriptScheduleSettingsModel.FromJson(json);
		}

		#region XML (De)Serialization

		public static Timer FromXml(XElement element)
		{
			element.ThrowIfNameAndTypeIsNotValid("Timer");

			Timer timer = new Timer();
			timer.Name = element.AttributeValueOrDefault("Name", string.Empty);
			timer.Interval = element.AttributeValueOrDefault("Interval", 0);
			timer.Mode = element.AttributeValueOrDefault("Mode", TimerModes.Once);
			timer.Script = element.AttributeValueOrDefault("Script", string.Empty);
			timer.IsEnabled = element.AttributeValueOrDefault("IsEnabled", true);

			var timerScheduleString = element.AttributeValueOrDefault("ScheduleDataJson", (string)null);
			// Schedule JSON is ignored unless the mode is OnSchedule. A scheduled timer without
			// JSON keeps a null Schedule and fails Validate.
			if (timerScheduleString != null && timer.Mode == TimerModes.OnSchedule)
			{
				timer.Schedule = TimerScriptScheduleSettingsModel.FromJson(timerScheduleString);
			}

			return timer;
		}

		#endregion
	}
}
