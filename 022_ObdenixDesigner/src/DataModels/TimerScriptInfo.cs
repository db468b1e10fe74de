using System;
using System.Linq;
using Obdenix.Common;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Stores all relevant information about a timer script.
    /// </summary>
    public class TimerScriptInfo : ScriptInfo
    {
        #region Private variables
        private int _interval;
        private TimerScriptInfoModes _mode;
        private bool _isEnabled;
        private string _scheduleDataJson;
        #endregion

        #region Public propeties

        /// <summary>
        /// Gets or sets the interval the timer has to fire. Minimum is 100ms.
        /// </summary>
        public int Interval
        {
            get => this._interval;
            set
            {
                // Values below 100 are raised to 100, so the stored interval is always at least
                // 100 ms; setting 50 stores 100.
                this.SetProperty(value < 100 ? 100 : value, ref this._interval, nameof(this.Interval));
                this.RaisePropertyChanged(nameof(this.Interval));
            }
        }

        /// <summary>
        /// Gets or sets the timer mode.
        /// </summary>
        public TimerScriptInfoModes Mode
        {
            get => this._mode;
            set
            {
                this.SetProperty(value, ref this._mode, nameof(this.Mode));
                this.RaisePropertyChanged(nameof(this.Mode));
            }
        }

        /// <summary>
        /// Gets or sets whether the timer should be enabled or disabled.
        /// </summary>
        public bool IsEnabled
        {
            get => this._isEnabled;
            set
            {
                this.SetProperty(value, ref this._isEnabled, nameof(this.IsEnabled));
                this.RaisePropertyChanged(nameof(this.IsEnabled));
            }
        }
        public string ScheduleDataJson
        {
            get => this._scheduleDataJson;
            set
            {
                this.SetProperty(value, ref this._scheduleDataJson, nameof(this.ScheduleDataJson));
                this.RaisePropertyChanged(nameof(this.ScheduleDataJson));
            }
        }
        #endregion Public propeties

        #region Construction

        /// <summary>
        /// Creates a new instance of the <see cref="TimerScriptInfo"/> class.
        /// </summary>
        public TimerScriptInfo()
        {
            // Interval is not set here, so it stays at its default of 0 until assigned.
            this.Mode = TimerScriptInfoModes.Endless;
            this.IsEnabled = true;

            // This is a hack to avoid the package that is saved after the package got imported
            // from showing up in Publish History.
            SetUnchanged();
        }

        /// <summary>
        /// Creates a new instance of the <see cref="TimerScriptInfo"/> class.
        /// </summary>
        /// <param name="mode">The mode of the timer to create.</param>
        public TimerScriptInfo(TimerScriptInfoModes mode)
        {
            this.Mode = mode;
            this.IsEnabled = true;

            // This is a hack to avoid the package that is saved after the package got imported
            // from showing up in Publish History.
            SetUnchanged();
        }
        #endregion Construction

        #region ICloneable members

        /// <summary>
        /// Clones the overrided inherited properties.
        /// </summary>
        protected override object CloneOverride()
        {
            return new TimerScriptInfo();
        }

        /// <summary>
        /// Clones all properties of the current instance.
        /// </summary>
        /// <param name="clone">The clone, where all properties do have to be copied to.</param>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<TimerScriptInfo>(c =>
            {
                c.Interval = this.Interval;
                c.Mode = this.Mode;
                c.IsEnabled = this.IsEnabled;
                c.ScheduleDataJson = this.ScheduleDataJson;
            }));
        }
        #endregion ICloneable members

        #region Public methods

        /// <summary>
        /// Validates a timer.
        /// </summary>
        /// <param name="messages">The message collection add warning and errors to.</param>
        public override void Validate(global::Obdenix.Designer.Core.ValidationResultCollection messages)
        {
            var packageInfo = ObjectContext.Get<PackageInfo>();
            var screen = ObjectContext.Get<ScreenInfo>();

            if (this.Name != null)
            {
                // Check name
                if (this.Name.IsValidName() == false)
                {
                    messages.AddError(ResourcesHelper.GetValue("TimerScriptInfo_TimerNameIsNotValid_"));
                }
                else if (packageInfo != null && packageInfo.Timers.Any(t => ReferenceEquals(t, this) == false && t.Name.IsNullOrEmpty() == false && t.Name.Equals(this.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    messages.AddError(ResourcesHelper.GetValue("TimerScriptInfo_TimerName_0_IsAlreadyDefined_", this.Name));
                }
            }

            // Only reachable while the field still holds its default of 0, because the setter
            // never stores less than 100.
            if (this.Interval < 100)
            {
                messages.AddError(ResourcesHelper.GetValue("TimerScriptInfo_TimerInterval_0_MustBeAtLeast100ms_", this.Name));
            }

            if (this.Script.IsNullOrWhiteSpace())
            {
                messages.AddError(ResourcesHelper.GetValue("TimerScriptInfo_TimerScript_0_MustBeDefined_", this.Name));
            }
        }

        /// <summary>
        /// Creates and writes the Xml element of the current timer.
        /// </summary>
        /// <param name="writer">The <see cref="System.Xml.XmlTextWriter"/> to write to.</param>
        public void ToXml(System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("Timer");

            // Name
            if (this.Name.IsNullOrWhiteSpace() == false)
            {
                writer.WriteAttributeString("Name", this.Name);
            }

            // Interval
            int interval = this.Interval < 0 ? 100 : this.Interval;
            writer.WriteAttributeString("Interval", interval.ToString());

            // Mode
            if (this.Mode != TimerScriptInfoModes.Endless)
            {
                writer.WriteAttributeString("Mode", this.Mode.ToString());
            }

            // IsEnabled
            writer.WriteAttributeString("IsEnabled", this.IsEnabled.ToString());

            // ScheduleDataJson
            if (this.Mode == TimerScriptInfoModes.OnSchedule)
            {
                writer.WriteAttributeString("ScheduleDataJson", this.ScheduleDataJson);
            }

            // Script
            writer.WriteAttributeString("Script", this.Script);

            writer.WriteEndElement(); // Timer
        }
        #endregion
    }
}
