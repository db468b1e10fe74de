/*
 * Wraps a Gauge control for the designer and keeps it in step with a GaugeInfo model. UpdateVisual
 * copies the model's settings onto BaseControl on a full refresh. UpdateVisualOnModelChanged
 * copies only the property whose name it receives, and both methods end by calling UpdateBinding.
 * UpdateBinding turns the model's Value, Minimum and Maximum text into either a binding from the
 * containing designer or a literal number on this item's own dependency properties. The change
 * callbacks of those properties then pass the numbers to BaseControl once the template is applied.
 * Value and unit fonts are registered for font-change notices, answered in UpdateFont and
 * unregistered on unload.
 */
using Obdenix.Designer.DataModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Base for designer items whose visual is a Gauge subclass and whose model is a GaugeInfo
    /// subclass; subclasses layer their own model properties on top of the shared scale, brush,
    /// text and font handling.
    /// </summary>
    internal abstract class GaugeItem<TBaseControl, TModel> : FontBasedDesignerControl<TBaseControl, TModel>
        where TBaseControl : Gauge
        where TModel : GaugeInfo
    {
        /// <summary>
        /// Value, Minimum and Maximum all default to 0.0 and follow one pattern: a static callback
        /// casts the sender to this item and calls a virtual hook that subclasses may override.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(GaugeItem<TBaseControl, TModel>), new PropertyMetadata(0.0, OnValuePropertyChanged));

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GaugeItem<TBaseControl, TModel>)d).OnValueProperty((double)e.OldValue, (double)e.NewValue);
        }
        
        protected virtual void OnValueProperty(double oldValue, double newValue)
        {
            // Changes arriving while TemplateApplied is false are not passed to BaseControl here;
            // the same holds for Minimum and Maximum.
            if (TemplateApplied)
            {
                UpdateValue(newValue);
            }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(GaugeItem<TBaseControl, TModel>), new PropertyMetadata(0.0, OnMinimumPropertyChanged));

        private static void OnMinimumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GaugeItem<TBaseControl, TModel>)d).OnMinimumProperty((double)e.OldValue, (double)e.NewValue);
        }

        protected virtual void OnMinimumProperty(double oldValue, double newValue)
        {
            if (TemplateApplied)
            {
                UpdateMinimum(newValue);
            }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(GaugeItem<TBaseControl, TModel>), new PropertyMetadata(0.0, OnMaximumPropertyChanged));

        private static void OnMaximumPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GaugeItem<TBaseControl, TModel>)d).OnMaximumProperty((double)e.OldValue, (double)e.NewValue);
        }

        protected virtual void OnMaximumProperty(double oldValue, double newValue)
        {
            if (TemplateApplied)
            {
                UpdateMaximum(newValue);
            }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        protected GaugeItem(TModel model) : base(model) { }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            BaseControl.ScaleWidth = Model.ScaleWidth;
            // Unit and ValueStringFormat fall back to an empty string when the model holds null.
            BaseControl.Unit = Model.Unit ?? string.Empty;
            BaseControl.ValueStringFormat = Model.ValueStringFormat ?? string.Empty;

            // Each brush is a colour string parsed by ColorConverter into a new SolidColorBrush; a
            // null entry leaves the control's current brush in place, and a string the converter
            // cannot parse makes it throw.
            if (Model.Background != null)
            {
                BaseControl.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.Background));
            }

            if (Model.ScaleBrush != null)
            {
                BaseControl.ScaleBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.ScaleBrush));
            }

            if (Model.ScaleTickBrush != null)
            {
                BaseControl.ScaleTickBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.ScaleTickBrush));
            }

            if (Model.TickBrush != null)
            {
                BaseControl.TickBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.TickBrush));
            }

            if (Model.TrailBrush != null)
            {
                BaseControl.TrailBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.TrailBrush));
            }

            if (Model.NeedleBrush != null)
            {
                BaseControl.NeedleBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.NeedleBrush));
            }

            if (Model.ShowValue)
            {
                BaseControl.ShowValue = Model.ShowValue ? Visibility.Visible : Visibility.Collapsed;
            }

            // A font is registered only when the model names one.
            if (Model.ValueFont != null)
            {
                UpdateValueFont();
            }

            if (Model.UnitFont != null)
            {
                UpdateUnitFont();
            }

            // Value, Minimum and Maximum are rebuilt from the model text on every full refresh.
            UpdateBinding();
        }

        /// <summary>
        /// Compares the reported name with each model property in turn, so at most one branch runs;
        /// a name not listed here only triggers the rebinding at the end.
        /// </summary>
        protected override void UpdateVisualOnModelChanged(string propertyName)
        {
            base.UpdateVisualOnModelChanged(propertyName);

            // nameof yields just "Background", so the comparison is against the bare property name
            // the model reports.
            if (propertyName == nameof(Model.Background))
            {
                if (Model.Background != null)
                {
                    BaseControl.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.Background));
                }
            }
            else if (propertyName == nameof(Model.ScaleWidth))
            {
                BaseControl.ScaleWidth = Model.ScaleWidth;
            }
            else if (propertyName == nameof(Model.ScaleBrush))
            {
                if (Model.ScaleBrush != null)
                {
                    BaseControl.ScaleBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.ScaleBrush));
                }
            }
            else if (propertyName == nameof(Model.ScaleTickBrush))
            {
                if (Model.ScaleTickBrush != null)
                {
                    BaseControl.ScaleTickBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.ScaleTickBrush));
                }
            }
            else if (propertyName == nameof(Model.TickBrush))
            {
                if (Model.TickBrush != null)
                {
                    BaseControl.TickBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.TickBrush));
                }
            }
            else if (propertyName == nameof(Model.TrailBrush))
            {
                if (Model.TrailBrush != null)
                {
                    BaseControl.TrailBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.TrailBrush));
                }
            }
            else if (propertyName == nameof(Model.NeedleBrush))
            {
                if (Model.NeedleBrush != null)
                {
                    BaseControl.NeedleBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.NeedleBrush));
                }
            }
            else if (propertyName == nameof(Model.Unit))
            {
                BaseControl.Unit = Model.Unit;
            }
            else if (propertyName == nameof(Model.ValueStringFormat))
            {
                BaseControl.ValueStringFormat = Model.ValueStringFormat;
            }
            else if (propertyName == nameof(Model.ShowValue))
            {
                BaseControl.ShowValue = Model.ShowValue ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (propertyName == nameof(Model.ValueFont))
            {
                UpdateValueFont();
            }
            else if (propertyName == nameof(Model.UnitFont))
            {
                UpdateUnitFont();
            }

            // Runs for every property name, including ones unrelated to the numbers, so each model
            // change also clears and recreates the three bindings.
            UpdateBinding();
        }

        protected void UpdateBinding()
        {
            string value = Model.Value;
            string minimum = Model.Minimum;
            string maximum = Model.Maximum;

            // The old binding is removed first, so an entry that became a literal or null stops
            // following its previous source.
            if (BindingOperations.IsDataBound(this, ValueProperty))
            {
                BindingOperations.ClearBinding(this, ValueProperty);
            }

            // A null entry leaves the property unbound and sets nothing.
            if (value != null)
            {
                var binding = ContainingDesigner.GetBinding(value, false, false, UpdateItemIndexAndParametersForTemplateGeneration);

                if (binding != null)
                {
                    SetBinding(ValueProperty, binding);
                }
                else
                {
                    Value = value.ToDouble();
                }
            }

            if (BindingOperations.IsDataBound(this, MinimumProperty))
            {
                BindingOperations.ClearBinding(this, MinimumProperty);
            }

            if (minimum != null)
            {
                var binding = ContainingDesigner.GetBinding(minimum, false, false, UpdateItemIndexAndParametersForTemplateGeneration);

                if (binding != null)
                {
                    SetBinding(MinimumProperty, binding);
                }
                else
                {
                    Minimum = minimum.ToDouble();
                }
            }

            if (BindingOperations.IsDataBound(this, MaximumProperty))
            {
                BindingOperations.ClearBinding(this, MaximumProperty);
            }

            if (maximum != null)
            {
                var binding = ContainingDesigner.GetBinding(maximum, false, false, UpdateItemIndexAndParametersForTemplateGeneration);

                if (binding != null)
                {
                    SetBinding(MaximumProperty, binding);
                }
                else
                {
                    Maximum = maximum.ToDouble();
                }
            }
        }

        /// <summary>
        /// Called from the property-change hooks; these write straight through to the hosted
        /// control.
        /// </summary>
        protected void UpdateValue(double value)
        {
            BaseControl.Value = value;
        }

        protected void UpdateMinimum(double minimum)
        {
            BaseControl.Minimum = minimum;
        }

        protected void UpdateMaximum(double maximum)
        {
            BaseControl.Maximum = maximum;
        }

        /// <summary>
        /// Passes the model's font name and a setter that assigns the resolved style to
        /// BaseControl.ValueFont; UpdateUnitFont does the same for the unit font.
        /// </summary>
        protected void UpdateValueFont()
        {
            RegisterControlWithFontChanges(nameof(Model.ValueFont), Model.ValueFont, style => BaseControl.ValueFont = style);
        }

        protected void UpdateUnitFont()
        {
            RegisterControlWithFontChanges(nameof(Model.UnitFont), Model.UnitFont, style => BaseControl.UnitFont = style);
        }

        /// <summary>
        /// Both font registrations are dropped before the base unload handling runs.
        /// </summary>
        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            UnregisterControlWithFontChanges(Model.ValueFont);
            UnregisterControlWithFontChanges(Model.UnitFont);

            base.OnUnloaded(sender, e);
        }

        /// <summary>
        /// Matches the changed style's Name against both model font names; if both fonts use that
        /// style, both are refreshed through GetFontStyle.
        /// </summary>
        public override void UpdateFont(StyleInfo style)
        {
            if (style.Name == Model.ValueFont)
            {
                BaseControl.ValueFont = GetFontStyle(Model.ValueFont);
            }

            if (style.Name == Model.UnitFont)
            {
                BaseControl.UnitFont = GetFontStyle(Model.UnitFont);
            }
        }
    }
}
