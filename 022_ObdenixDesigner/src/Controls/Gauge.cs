using Obdenix.Controls;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Base class for gauges showing a value on a scale.
    /// </summary>
    internal abstract class Gauge : TemplateControl
    {


        /// <summary>
        /// Update unit.
        /// </summary>
        protected abstract void UpdateUnit();

        /// <summary>
        /// Update value.
        /// </summary>
        protected abstract void UpdateValue();

        /// <summary>
        /// Update Scale width.
        /// </summary>
        protected abstract void UpdateScaleWidth();

        /// <summary>
        /// Update format for value.
        /// </summary>
        protected abstract void UpdateFormattedValue();

        #region Dependency Properties

        /// <summary>
        /// Gets or sets the minimum value of the gauge.
        /// </summary>
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="Minimum"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(Gauge), new PropertyMetadata(0.0, OnMinimumPropertyChanged));

        /// <summary>
        /// Changes to the minimum, maximum and value all lead to the same update, since each of
        /// them moves the needle position on the scale.
        /// </summary>
        private static void OnMinimumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Gauge)d).OnValueChanged();
        }

        /// <summary>
        /// Gets or sets the maximum value of the gauge.
        /// </summary>
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="Maximum"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(Gauge), new PropertyMetadata(100.0, OnMaximumPropertyChanged));

        private static void OnMaximumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Gauge)d).OnValueChanged();
        }

        /// <summary>
        /// Gets or sets the value of the gauge.
        /// </summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="Value"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(double), typeof(Gauge), new PropertyMetadata(0.0, OnValuePropertyChanged));

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Gauge)d).OnValueChanged();
        }

        /// <summary>
        /// Notification called when the value has changed.
        /// </summary>
        protected virtual void OnValueChanged()
        {
            if (TemplateApplied)
            {
                UpdateValue();
            }
        }

        /// <summary>
        /// Gets or sets the font of the value.
        /// </summary>
        public Style? ValueFont
        {
            get { return (Style?)GetValue(ValueFontProperty); }
            set { SetValue(ValueFontProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="ValueFont"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueFontProperty =
            DependencyProperty.Register(nameof(ValueFont), typeof(Style), typeof(Gauge), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the format of the value.
        /// </summary>
        public string? ValueStringFormat
        {
            get { return (string?)GetValue(ValueStringFormatProperty); }
            set { SetValue(ValueStringFormatProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="ValueStringFormat"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueStringFormatProperty =
            DependencyProperty.Register(nameof(ValueStringFormat), typeof(string), typeof(Gauge), new PropertyMetadata("N0", OnValueStringFormatPropertyChanged));

        private static void OnValueStringFormatPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Gauge)d).OnValueStringFormatChanged();
        }

        /// <summary>
        /// Notification called when the value string format has changed.
        /// </summary>
        protected virtual void OnValueStringFormatChanged()
        {
            if (TemplateApplied)
            {
                UpdateFormattedValue();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the value will be shown or not.
        /// </summary>
        public Visibility ShowValue
        {
            get { return (Visibility)GetValue(ShowValueProperty); }
            set { SetValue(ShowValueProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="ShowValue"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowValueProperty =
            DependencyProperty.Register(nameof(ShowValue), typeof(Visibility), typeof(Gauge), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        public string? Unit
        {
            get { return (string?)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="Unit"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty UnitProperty =
            DependencyProperty.Register(nameof(Unit), typeof(string), typeof(Gauge), new PropertyMetadata(string.Empty, OnUnitPropertyChanged));

        private static void OnUnitPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Gauge)d).OnUnitChanged();
        }

        /// <summary>
        /// Notification called when the unit has changed.
        /// </summary>
        protected virtual void OnUnitChanged()
        {
            if (TemplateApplied)
            {
                UpdateUnit();
            }
        }

        /// <summary>
        /// Gets or sets the font of the unit.
        /// </summary>
        public Style? UnitFont
        {
            get { return (Style?)GetValue(UnitFontProperty); }
            set { SetValue(UnitFontProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="UnitFont"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty UnitFontProperty =
            DependencyProperty.Register(nameof(UnitFont), typeof(Style), typeof(Gauge), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the width of the scale in px.
        /// </summary>
        public double ScaleWidth
        {
            get { return (double)GetValue(ScaleWidthProperty); }
            set { SetValue(ScaleWidthProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="ScaleWidth"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ScaleWidthProperty =
            DependencyProperty.Register(nameof(ScaleWidth), typeof(double), typeof(Gauge), new PropertyMetadata(26.0, OnScaleWidthPropertyChanged));

        private static void OnScaleWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Gauge)d).OnScaleWidthChanged();
        }

        /// <summary>
        /// Notification called when the scale width has changed.
        /// </summary>
        protected virtual void OnScaleWidthChanged()
        {
            if (TemplateApplied)
            {
                UpdateScaleWidth();
            }
        }

        /// <summary>
        /// Gets or sets the scale's brush.
        /// </summary>
        public Brush? ScaleBrush
        {
            get { return (Brush?)GetValue(ScaleBrushProperty); }
            set { SetValue(ScaleBrushProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="ScaleBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ScaleBrushProperty =
            DependencyProperty.Register(nameof(ScaleBrush), typeof(Brush), typeof(Gauge), new PropertyMetadata(new SolidColorBrush(Colors.LightGray)));

        /// <summary>
        /// Gets or sets the scale's tick brush.
        /// </summary>
        public Brush? ScaleTickBrush
        {
            get { return (Brush?)GetValue(ScaleTickBrushProperty); }
            set { SetValue(ScaleTickBrushProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="ScaleTickBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ScaleTickBrushProperty =
            DependencyProperty.Register(nameof(ScaleTickBrush), typeof(Brush), typeof(Gauge), new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

        /// <summary>
        /// Gets or sets the trail's brush.
        /// </summary>
        public Brush? TrailBrush
        {
            get { return (Brush?)GetValue(TrailBrushProperty); }
            set { SetValue(TrailBrushProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="TrailBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TrailBrushProperty =
            DependencyProperty.Register(nameof(TrailBrush), typeof(Brush), typeof(Gauge), new PropertyMetadata(new SolidColorBrush(Colors.SkyBlue)));

        /// <summary>
        /// Gets or sets the tick's brush.
        /// </summary>
        public Brush? TickBrush
        {
            get { return (Brush?)GetValue(TickBrushProperty); }
            set { SetValue(TickBrushProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="TickBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TickBrushProperty =
            DependencyProperty.Register(nameof(TickBrush), typeof(Brush), typeof(Gauge), new PropertyMetadata(new SolidColorBrush(Colors.DimGray)));

        /// <summary>
        /// Gets or sets the needle's brush.
        /// </summary>
        public Brush? NeedleBrush
        {
            get { return (Brush?)GetValue(NeedleBrushProperty); }
            set { SetValue(NeedleBrushProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="NeedleBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty NeedleBrushProperty =
            DependencyProperty.Register(nameof(NeedleBrush), typeof(Brush), typeof(Gauge), new PropertyMetadata(new SolidColorBrush(Colors.Navy)));

        /// <summary>
        /// Gets or sets the ticks.
        /// </summary>
        public IEnumerable<double>? Ticks
        {
            get { return (IEnumerable<double>?)GetValue(TicksProperty); }
            set { SetValue(TicksProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="Ticks"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty TicksProperty =
            DependencyProperty.Register(nameof(Ticks), typeof(IEnumerable<double>), typeof(Gauge), new PropertyMetadata(null));

        #endregion

        #region Protected Methods

        /// <summary>
        /// Formats with the invariant culture when a format is set; an invalid format string is
        /// swallowed and the value falls back to ToString() in the current culture, as does an
        /// empty or null format.
        /// </summary>
        protected virtual string FormatValue()
        {
            if (!string.IsNullOrEmpty(ValueStringFormat))
            {
                try
                {
                    return Value.ToString(ValueStringFormat, CultureInfo.InvariantCulture);
                }
                catch { }
            }
            return Value.ToString();
        }

        #endregion
    }
}
