/*
 * Base for gauge controls drawn in a Grid. Changes to Minimum, Maximum or Value each call Redraw
 * with the changed value and the other two current values. Redraw reaches the subclass's
 * UpdateValue only after the template has been applied, and it logs any exception instead of
 * letting it leave the property change. A TrailBrush change is forwarded to the abstract
 * UpdateTrailBrush under the same template check, and FormatValue turns a value into text with
 * ValueStringFormat.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime.Controls
{
    public abstract class ObdenixGauge : ObdenixControl<Grid>
    {
        #region Dependency Properties
        
        #region Minimum

        /// <summary>
        /// The default range is 0 to 100 with Value 0.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(ObdenixGauge), new PropertyMetadata(0.0, OnMinimumPropertyChanged));

        public double Minimum
        {
            get=> (double)GetValue(MinimumProperty);
            set=>SetValue(MinimumProperty, value);
        }

        /// <summary>
        /// Passes the new minimum with the current Value and Maximum. The other two callbacks
        /// follow the same pattern, e.g. Maximum going from 100 to 200 with Value 50 and Minimum 0
        /// calls Redraw(50, 0, 200).
        /// </summary>
        private static void OnMinimumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gauge = (ObdenixGauge) d;
            gauge.Redraw(gauge.Value, (double) e.NewValue, gauge.Maximum);
        }

        #endregion

        #region Maximum

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(ObdenixGauge), new PropertyMetadata(100.0, OnMaximumPropertyChanged));

        public double Maximum
        {
            get=> (double)GetValue(MaximumProperty);
            set=>SetValue(MaximumProperty, value);
        }

        private static void OnMaximumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gauge = (ObdenixGauge) d;
            gauge.Redraw(gauge.Value, gauge.Minimum, (double) e.NewValue);
        }

        #endregion

        #region Value

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double), typeof(ObdenixGauge), new PropertyMetadata(0.0, OnValuePropertyChanged));

        public double Value
        {
            get=> (double)GetValue(ValueProperty);
            set=>SetValue(ValueProperty, value);
        }

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gauge = (ObdenixGauge) d;
            gauge.Redraw((double) e.NewValue, gauge.Minimum, gauge.Maximum);
        }

        /// <summary>
        /// This method does not queue changes made before the template is applied; it simply skips
        /// them. Exceptions from the subclass drawing are logged and swallowed, so a bad value does
        /// not throw out of the property setter.
        /// </summary>
        protected virtual void Redraw(double val, double min, double max)
        {
            try
            {
                if (TemplateApplied)
                    UpdateValue(val, min, max);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        #endregion
        #region ValueStringFormat
        /// <summary>
        /// The default "N0" gives whole numbers with group separators under the invariant culture,
        /// e.g. 1234.56 becomes "1,235".
        /// </summary>
        public static readonly DependencyProperty ValueStringFormatProperty = DependencyProperty.Register(nameof(ValueStringFormat), typeof(string), typeof(ObdenixGauge), new PropertyMetadata("N0"));

        public string ValueStringFormat
        {
            get => (string)GetValue(ValueStringFormatProperty);
            set => SetValue(ValueStringFormatProperty, value);
        }

        #endregion

        #region ValueFont

        /// <summary>
        /// No default is registered, so ValueFont and UnitFont start as null.
        /// </summary>
        public static readonly DependencyProperty ValueFontProperty = DependencyProperty.Register(nameof(ValueFont), typeof(Style), typeof(ObdenixGauge));

        public Style ValueFont
        {
            get => (Style)GetValue(ValueFontProperty);
            set => SetValue(ValueFontProperty, value);
        }

        #endregion

        #region Unit

        public static readonly DependencyProperty UnitProperty = DependencyProperty.Register(nameof(Unit), typeof(string), typeof(ObdenixGauge), new PropertyMetadata(string.Empty));

        public string Unit
        {
            get => (string)GetValue(UnitProperty);
            set => SetValue(UnitProperty, value);
        }

        #endregion

        #region UnitFont

        public static readonly DependencyProperty UnitFontProperty = DependencyProperty.Register(nameof(UnitFont), typeof(Style), typeof(ObdenixGauge));

        public Style UnitFont
        {
            get => (Style)GetValue(UnitFontProperty);
            set => SetValue(UnitFontProperty, value);
        }

        #endregion

        #region ScaleWidth

        public static readonly DependencyProperty ScaleWidthProperty = DependencyProperty.Register(nameof(ScaleWidth), typeof(double), typeof(ObdenixGauge), new PropertyMetadata(26.0));

        public double ScaleWidth
        {
            get=> (double)GetValue(ScaleWidthProperty);
            set=>SetValue(ScaleWidthProperty, value);
        }

        #endregion

        #region ShowValue

        public static readonly DependencyProperty ShowValueProperty = DependencyProperty.Register(nameof(ShowValue), typeof(bool), typeof(ObdenixGauge), new PropertyMetadata(true));

        public bool ShowValue
        {
            get=> (bool)GetValue(ShowValueProperty);
            set=>SetValue(ShowValueProperty, value);
        }

        #endregion

        #region ScaleBrush

        /// <summary>
        /// A default brush in the metadata is a single instance shared by every gauge that does not
        /// set its own.
        /// </summary>
        public static readonly DependencyProperty ScaleBrushProperty = DependencyProperty.Register(nameof(ScaleBrush), typeof(Brush), typeof(ObdenixGauge), new PropertyMetadata(new SolidColorBrush(Colors.LightGray)));

        public Brush ScaleBrush
        {
            get => (Brush) GetValue(ScaleBrushProperty);
            set => SetValue(ScaleBrushProperty, value);
        }

        #endregion

        #region ScaleTickBrush

        public static readonly DependencyProperty ScaleTickBrushProperty = DependencyProperty.Register(nameof(ScaleTickBrush), typeof(Brush), typeof(ObdenixGauge), new PropertyMetadata(new SolidColorBrush(Colors.White)));

        public Brush ScaleTickBrush
        {
            get => (Brush) GetValue(ScaleTickBrushProperty);
            set => SetValue(ScaleTickBrushProperty, value);
        }

        #endregion

        #region TrailBrush

        public static readonly DependencyProperty TrailBrushProperty = DependencyProperty.Register(nameof(TrailBrush), typeof(Brush), typeof(ObdenixGauge), new PropertyMetadata(new SolidColorBrush(Colors.Orange), OnTrailBrushPropertyChanged));

        public Brush TrailBrush
        {
            get => (Brush) GetValue(TrailBrushProperty);
            set => SetValue(TrailBrushProperty, value);
        }

        /// <summary>
        /// Registered as the change callback in the TrailBrush metadata, so it is reached by
        /// property changes.
        /// </summary>
        private static void OnTrailBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixGauge) d).OnTrailBrushChanged((Brush) e.OldValue, (Brush) e.NewValue);
        }

        /// <summary>
        /// Ignored until the template is applied; the old brush is passed to overrides but not used
        /// by this base version.
        /// </summary>
        protected virtual void OnTrailBrushChanged(Brush oldValue, Brush newValue)
        {
            if (TemplateApplied)
                UpdateTrailBrush(newValue);
        }

        #endregion

        #region TickBrush

        public static readonly DependencyProperty TickBrushProperty = DependencyProperty.Register(nameof(TickBrush), typeof(Brush), typeof(ObdenixGauge), new PropertyMetadata(new SolidColorBrush(Colors.DimGray)));
        
        public Brush TickBrush
        {
            get => (Brush) GetValue(TickBrushProperty);
            set => SetValue(TickBrushProperty, value);
        }

        #endregion

        #region NeedleBrush

        public static readonly DependencyProperty NeedleBrushProperty = DependencyProperty.Register(nameof(NeedleBrush), typeof(Brush), typeof(ObdenixGauge), new PropertyMetadata(new SolidColorBrush(Colors.OrangeRed)));

        public Brush NeedleBrush
        {
            get => (Brush) GetValue(NeedleBrushProperty);
            set => SetValue(NeedleBrushProperty, value);
        }

        #endregion

        #region Ticks

        /// <summary>
        /// No default is registered, so Ticks is null until set.
        /// </summary>
        public static readonly DependencyProperty TicksProperty = DependencyProperty.Register(nameof(Ticks), typeof(IEnumerable<double>), typeof(ObdenixGauge));

        public IEnumerable<double> Ticks
        {
            get => (IEnumerable<double>) GetValue(TicksProperty);
            set => SetValue(TicksProperty, value);
        }

        #endregion

        #endregion

        protected abstract void UpdateUnit(string text);
        /// <summary>
        /// Called from OnTrailBrushChanged with the new brush once the template is applied.
        /// </summary>
        protected abstract void UpdateTrailBrush(Brush value);

        /// <summary>
        /// Empty in the base; Redraw calls it, so subclasses override it to draw the value between
        /// min and max.
        /// </summary>
        protected virtual void UpdateValue(double val, double min, double max)
        {
        }

        /// <summary>
        /// If the Value property is NaN, it is set to a third of the range, rounded, e.g. Minimum 0
        /// and Maximum 100 give 33. Setting it raises the Value callback and a Redraw. The argument
        /// itself is returned unchanged.
        /// </summary>
        protected virtual double ValidateAndAdjustIfRequired(double value)
        {
            if (double.IsNaN(Value))
                Value = Math.Round((Maximum - Minimum) / 3);
            return value;
        }

        /// <summary>
        /// A format string that .NET rejects throws FormatException, which is caught so the value
        /// falls back to its default ToString in the current culture. An empty or null format takes
        /// the same fallback.
        /// </summary>
        protected virtual string FormatValue(double value)
        {
            if (!ValueStringFormat.IsNullOrEmpty())
            {
                try
                {
                    return value.ToString(ValueStringFormat, CultureInfo.InvariantCulture);
                }
                catch
                {
                    //just ignore errors here.
                }
            }
            return value.ToString();
        }
    }
}
