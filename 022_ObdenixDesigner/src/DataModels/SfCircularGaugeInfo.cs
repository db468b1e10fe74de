/*
 * Holds the designer-side settings of a circular gauge: start and sweep angles, needle visibility,
 * size and colour, and rounded bar caps, on top of the shared gauge settings of SfGaugeInfo. The
 * constructor fills defaults from the package theme. Cloning, the property grid, validation and
 * XAML output each handle these six values first or last and leave the inherited ones to the base
 * class. Every property setter goes through SetProperty, so a change here takes the same route as
 * the other designer properties.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Globalization;
using System.Xml;
using Obdenix.Designer.Core;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Scripting.Mocks;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Designer.Views;
using Obdenix.Localization;

namespace Obdenix.Designer.DataModels
{
    [DebuggerDisplay("CircularGauge")]
    [DisplayIcon("pb_control_circular_gauge")]
    [AssociatedMock(typeof(SfCircularGaugeMock))]
    [AssociatedVisual(typeof(SfCircularGaugeItem))]
    [AssociatedDialog(typeof(ControlPropertiesDialog))]
    [LocalizedDisplayName("_General_CircularGauge")]
    [PbControlEditor(typeof(SfCircularGaugeInfoEditor), typeof(MultipleSfCircularGaugeInfoEditor))]
    class SfCircularGaugeInfo : SfGaugeInfo
    {
        #region Fields

        private double _needleSize;
        private double _startGaugeAngle;
        private double _sweepGaugeAngle;
        private bool _showNeedle;
        private string _needleBrush;
        private bool _roundedCap;
        #endregion

        #region Properties
        [Display(Name = "SfCircularGaugeInfo_StartAngle", GroupName = "_General_Appearance", Order = 26, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        [CopyableStyle]
        public double StartGaugeAngle
        {
            get => _startGaugeAngle;
            set => SetProperty(value, ref _startGaugeAngle);
        }

        [Display(Name = "SfCircularGaugeInfo_SweepAngle", GroupName = "_General_Appearance", Order = 27, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        [CopyableStyle]
        public double SweepGaugeAngle
        {
            get => _sweepGaugeAngle;
            set => SetProperty(value, ref _sweepGaugeAngle);
        }

        [Display(Name = "SfCircularGaugeInfo_ShowNeedle", GroupName = "_General_Appearance", Order = 28, ResourceType = typeof(Resources))]
        [Category("App")]
        [CopyableStyle]
        public bool ShowNeedle
        {
            get => _showNeedle;
            set => SetProperty(value, ref _showNeedle);
        }

        [Display(Name = "SfCircularGaugeInfo_NeedleSize", GroupName = "_General_Appearance", Order = 30, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NonNegativeDoubleUpDownEditor), typeof(NonNegativeDoubleUpDownEditor))]
        [CopyableStyle]
        public double NeedleSize
        {
            get => _needleSize;
            set => SetProperty(value, ref _needleSize, nameof(NeedleSize), value >= 0 || double.IsNaN(value), () => new ArgumentOutOfRangeException(nameof(value)));
        }

        [Display(Name = "_General_NeedleColor", GroupName = "_General_Appearance", Order = 29, ResourceType = typeof(Resources))]
        [Category("App")]
        [Editor(typeof(NullableColorEditor), typeof(NullableColorEditor))]
        [ConditionalFormattingProperty(typeof(ConditionColorEditor))]
        [ProjectColor]
        [CopyableStyle]
        public string NeedleBrush
        {
            get => _needleBrush;
            set => SetProperty(value, ref _needleBrush);
        }

        [Display(Name = "SfCircularGaugeInfo_RoundedCap", GroupName = "_General_Appearance", Order = 30, ResourceType = typeof(Resources))]
        [Category("App")]
        [CopyableStyle]
        public bool RoundedCap
        {
            get => _roundedCap;
            set => SetProperty(value, ref _roundedCap);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gives a new gauge a 310-degree arc that starts at 115 degrees, takes the needle, bar and
        /// background colours and sizes from the package theme, and turns rounded caps on.
        /// </summary>
        public SfCircularGaugeInfo()
        {
            StartGaugeAngle = 115;
            SweepGaugeAngle = 310;
            ShowNeedle = PackageThemeService.CircularGauge.ShowNeedle;
            NeedleSize = PackageThemeService.CircularGauge.NeedleSize;
            NeedleBrush = PackageThemeService.CircularGauge.NeedleColor;
            EmptyBarBrush = PackageThemeService.CircularGauge.EmptyBarColor;
            FilledBarBrush = PackageThemeService.CircularGauge.FilledBarColor;
            // Runs after EmptyBarBrush has been assigned, so the border takes the theme's
            // empty-bar colour and not a leftover value.
            BarBorderBrush = EmptyBarBrush;
            HeaderAlignment = PackageThemeService.CircularGauge.ValueAlignment;
            BarWidth = PackageThemeService.CircularGauge.BarWidth;
            Background = PackageThemeService.CircularGauge.BackgroundColor;
            RoundedCap = true;
            // Called last, after every default above has been assigned.
            SetUnchanged();
        }

        /// <summary>
        /// Returns a fresh instance carrying constructor defaults; CloneProperties then overwrites
        /// them with this gauge's values.
        /// </summary>
        protected override object CloneOverride()
        {
            return new SfCircularGaugeInfo();
        }

        /// <summary>
        /// Copies the six gauge-specific values onto the clone inside the As callback, then lets
        /// the base class copy the inherited properties.
        /// </summary>
        protected override object CloneProperties(object clone)
        {
            return base.CloneProperties(clone.As<SfCircularGaugeInfo>(c =>
            {
                c.StartGaugeAngle = StartGaugeAngle;
                c.SweepGaugeAngle = SweepGaugeAngle;
                c.ShowNeedle = ShowNeedle;
                c.NeedleSize = this.NeedleSize;
                c.NeedleBrush = NeedleBrush;
                c.RoundedCap = RoundedCap;
            }));
        }

        /// <summary>
        /// Appends the six gauge properties after the base entries, so they appear in the grid
        /// below the inherited ones.
        /// </summary>
        public override IList GetPropertiesForGrid(bool isDragging = false)
        {
            var list = base.GetPropertiesForGrid(isDragging);
            list.Add(nameof(StartGaugeAngle));
            list.Add(nameof(SweepGaugeAngle));
            list.Add(nameof(ShowNeedle));
            list.Add(nameof(NeedleSize));
            list.Add(nameof(NeedleBrush));
            list.Add(nameof(RoundedCap));
            return list;
        }

        /// <summary>
        /// Adds an error for each bad value after the base checks have run. The rules differ at
        /// zero: a start angle of 0 passes, but a sweep of 0 or a needle size of 0 is reported. A
        /// needle size of 0 is accepted by the setter and still fails here.
        /// </summary>
        public override void Validate(ValidationResultCollection messages)
        {
            base.Validate(messages);
            if (NeedleSize <= 0)
                messages.AddError(ResourcesHelper.GetValue(nameof(Resources.SfCircularGaugeInfo_NeedleSizeMustNotBeNegative_)));
            if (StartGaugeAngle < 0)
                messages.AddError(ResourcesHelper.GetValue(nameof(Resources.SfCircularGaugeInfo_StartAngleMustNotBeNegative_)));
            if (SweepGaugeAngle <= 0)
                messages.AddError(ResourcesHelper.GetValue(nameof(Resources.SfCircularGaugeInfo_SweepAngleMustNotBeNegative_)));
        }

        /// <summary>
        /// Writes the gauge attributes on the element the caller has already opened, then lets the
        /// base class add its own. The doubles use the invariant culture, so a needle size of 12.5
        /// is written as "12.5" even on a machine that would format it as "12,5". The booleans are
        /// written as "True" or "False".
        /// </summary>
        public override void ToXaml(XmlTextWriter writer, ScriptBinder scriptBinder)
        {
            writer.WriteAttributeString(nameof(StartGaugeAngle), StartGaugeAngle.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString(nameof(SweepGaugeAngle), SweepGaugeAngle.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString(nameof(ShowNeedle), ShowNeedle.ToString());
            writer.WriteAttributeString(nameof(NeedleSize), this.NeedleSize.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString(nameof(NeedleBrush), NeedleBrush);
            writer.WriteAttributeString(nameof(RoundedCap), RoundedCap.ToString());
            base.ToXaml(writer, scriptBinder);
        }

        #endregion
    }
}
