#nullable enable

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Xml;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Obdenix.Designer.DataModels
{
    /// <summary>
    /// Numeric value axis; every limit is nullable, and null means the value is left to the chart
    /// control.
    /// </summary>
    [DebuggerDisplay("Numerical Axis")]
    [PbChartEditor(typeof(NumericalAxisInfoEditor))]
    internal class SfChartNumericalAxisInfo: SfChartAxisInfo
    {
        private double? _minimum;
        private double? _maximum;
        private double? _interval;
        private bool _startRangeFromZero;
        
        /// <summary>
        /// Gets or sets the minimum.
        /// </summary>
        /// <value>
        /// The minimum.
        /// </value>
        [Display(Name = "_General_Minimum", GroupName = "ChartEditor_NumericalAxisSettings", Order = 21, ResourceType = typeof(Resources))]
        [PropertyOrder(21)]
        public double? Minimum
        {
            get { return _minimum; }
            set { SetProperty(value, ref _minimum, nameof(Minimum)); }
        }

        /// <summary>
        /// Gets or sets the maximum.
        /// </summary>
        /// <value>
        /// The maximum.
        /// </value>
        [Display(Name = "_General_Maximum", Order = 22, ResourceType = typeof(Resources))]
        public double? Maximum
        {
            get { return _maximum; }
            set { SetProperty(value, ref _maximum, nameof(Maximum)); }
        }

        /// <summary>
        /// Gets or sets the interval.
        /// </summary>
        /// <value>
        /// The interval.
        /// </value>
        [Display(Name = "_General_Interval", Order = 23, ResourceType = typeof(Resources))]
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        public double? Interval
        {
            get { return _interval; }
            set { SetProperty(value, ref _interval, nameof(Interval)); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [start range from zero].
        /// </summary>
        /// <value>
        /// <c>true</c> if [start range from zero]; otherwise, <c>false</c>.
        /// </value>
        [Display(Name = "_General_StartRangeFromZero", Order = 24, ResourceType = typeof(Resources))]
        public bool StartRangeFromZero
        {
            get { return _startRangeFromZero; }
            set { SetProperty(value, ref _startRangeFromZero, nameof(StartRangeFromZero)); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SfChartNumericalAxisInfo" /> class.
        /// </summary>
        public SfChartNumericalAxisInfo()
        {
            // No limits are set, so a new axis has null minimum, maximum and interval and
            // StartRangeFromZero false.
            SetUnchanged();
        }

        /// <summary>
        /// Displays the value.
        /// </summary>
        /// <returns>The value</returns>
        public override string ToString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Creates a clear and new copy of this class.
        /// </summary>
        /// <returns>The InfoObject.</returns>
        protected override object CloneOverride()
        {
            return new SfChartNumericalAxisInfo();
        }

        /// <summary>
        /// Clones the properties.
        /// </summary>
        /// <param name="clone">The clone.</param>
        /// <returns>The InfoObject</returns>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<SfChartNumericalAxisInfo>(c =>
            {
                c.Minimum = this.Minimum;
                c.Maximum = this.Maximum;
                c.Interval = this.Interval;
                c.StartRangeFromZero = this.StartRangeFromZero;
            }));
        }

        #region Validation

        /// <summary>
        /// Validates the specified messages.
        /// </summary>
        /// <param name="messages">The messages.</param>
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);
            // NaN marks that no valid range exists; the interval is checked only when both limits
            // are set and minimum is below maximum.
            double range = double.NaN;

            if (Minimum.HasValue)
            {
                if (Maximum.HasValue)
                {
                    if (Minimum.Value >= Maximum.Value)
                    {
                        messages.AddError(ResourcesHelper.GetValue("SfChartNumericalAxisInfo_MinimumAndMaximumValuesAreNotValid_"));
                    }
                    else
                    {
                        range = Maximum.Value - Minimum.Value;
                    }
                }
            }
            
            if (!double.IsNaN(range))
            {
                if (Interval.HasValue)
                {
                    // The interval must be positive and strictly smaller than the range: with
                    // minimum 0 and maximum 100, an interval of 100 is rejected and 50 is
                    // accepted.
                    if (Interval.Value <= 0 || Interval.Value >= range)
                    {
                        messages.AddError(ResourcesHelper.GetValue("SfChartNumericalAxisInfo_IntervalValueIsNotValid_"));
                    }
                }
            }
        }

        #endregion

        #region Method Overrides

        /// <summary>
        /// Writes the xml attributes for start element.
        /// </summary>
        /// <param name="writer">The XML text writer.</param>
        protected override void WriteXmlAttributesForStartElement(XmlTextWriter writer)
        {
            base.WriteXmlAttributesForStartElement(writer);
            
            // Only set values are written, in invariant culture so the markup parses the same in
            // every locale.
            if (Minimum.HasValue)
                writer.WriteAttributeString("Minimum", Minimum.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (Maximum.HasValue)
                writer.WriteAttributeString("Maximum", Maximum.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (Interval.HasValue)
                writer.WriteAttributeString("Interval", Interval.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // False is never written, leaving the control's default in place.
            if (StartRangeFromZero)
                writer.WriteAttributeString("StartRangeFromZero", "True");
        }

        /// <summary>
        /// Gets the name of the axis element.
        /// </summary>
        /// <returns>The element name</returns>
        protected override string GetAxisElementName()
        {
            // The element uses the controls prefix with the custom axis type name, not the SfChart
            // prefix.
            return "controls:" + GetAxisTypeName();
        }

        /// <summary>
        /// Gets the name of the axis type.
        /// </summary>
        /// <returns>The type name</returns>
        protected override string GetAxisTypeName()
        {
            return "ObdenixNumericalAxis";
        }

        #endregion
    }
}
