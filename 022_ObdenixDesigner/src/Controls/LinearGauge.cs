/*
 * Draws a linear gauge whose template holds four complete layouts: horizontal and vertical, each
 * in a new and a legacy form. All four layouts are updated together. UpdateLayouts only chooses
 * which one is visible, based on Layout and Orientation. InitializeTemplate finds the parts of
 * every layout by name, and UpdateVisual then selects the layout and refreshes unit and value.
 * UpdateValue maps the value onto a 400-pixel track to size the trails and place the needles. A
 * ScaleWidth change reruns the whole visual update, because part sizes depend on it.
 */
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Obdenix.Designer.Controls
{
    internal class LinearGauge : Gauge
    {
        /// <summary>
        /// Defaults to Legacy; once the template is applied, a change only switches visibility
        /// between the layout grids.
        /// </summary>
        public static readonly DependencyProperty LayoutProperty = DependencyProperty.Register("Layout", typeof(LinearGaugeLayouts), typeof(LinearGauge), new PropertyMetadata(LinearGaugeLayouts.Legacy, OnLayoutPropertyChanged));

        private static void OnLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LinearGauge)d).OnLayoutChanged((LinearGaugeLayouts)e.OldValue, (LinearGaugeLayouts)e.NewValue);
        }
        
        protected virtual void OnLayoutChanged(LinearGaugeLayouts oldValue, LinearGaugeLayouts newValue)
        {
            // While TemplateApplied is false the change is not applied here; UpdateVisual reads
            // Layout and Orientation when it runs.
            if (TemplateApplied)
            {
                UpdateLayout(newValue);
            }
        }

        public LinearGaugeLayouts Layout 
        { 
            get { return (LinearGaugeLayouts)GetValue(LayoutProperty); }
            set { SetValue(LayoutProperty, value); }
        }

        /// <summary>
        /// Defaults to Horizontal and is handled the same way as Layout.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(LinearGaugeOrientation), typeof(LinearGauge), new PropertyMetadata(LinearGaugeOrientation.Horizontal, OnOrientationPropertyChanged));

        private static void OnOrientationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LinearGauge)d).OnOrientationChanged((LinearGaugeOrientation)e.OldValue, (LinearGaugeOrientation)e.NewValue);
        }

        protected virtual void OnOrientationChanged(LinearGaugeOrientation oldValue, LinearGaugeOrientation newValue)
        {
            if (TemplateApplied)
            {
                UpdateOrientation(newValue);
            }
        }

        public LinearGaugeOrientation Orientation 
        {
            get { return (LinearGaugeOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Properties are grouped by prefix, each group of six following one layout grid. Each
        /// group holds that layout's gauge grid, trail, needle, unit text, value text and tick
        /// line, read from template parts with the matching upper-case prefix.
        /// </summary>
        protected Grid NewLayoutPart { get; set; }
        protected Grid NlGaugePart { get; set; }
        protected Rectangle NlTrailPart { get; set; }
        protected Rectangle NlNeedlePart { get; set; }
        protected TextBlock NlUnitTextPart { get; set; }
        protected TextBlock NlValueTextPart { get; set; }
        protected Line NlScaleTicksProxyPart { get; set; }
        protected Grid LegacyLayoutPart { get; set; }
        protected Grid LlGaugePart { get; set; }
        protected Rectangle LlTrailPart { get; set; }
        protected Rectangle LlNeedlePart { get; set; }
        protected TextBlock LlUnitTextPart { get; set; }
        protected TextBlock LlValueTextPart { get; set; }
        protected Line LlScaleTicksProxyPart { get; set; }
        protected Grid VerticalLayoutPart { get; set; }
        protected Grid VlGaugePart { get; set; }
        protected Rectangle VlTrailPart { get; set; }
        protected Rectangle VlNeedlePart { get; set; }
        protected TextBlock VlUnitTextPart { get; set; }
        protected TextBlock VlValueTextPart { get; set; }
        protected Line VlScaleTicksProxyPart { get; set; }
        protected Grid LegacyVerticalLayoutPart { get; set; }
        protected Grid LvlGaugePart { get; set; }
        protected Rectangle LvlTrailPart { get; set; }
        protected Rectangle LvlNeedlePart { get; set; }
        protected TextBlock LvlUnitTextPart { get; set; }
        protected TextBlock LvlValueTextPart { get; set; }
        protected Line LvlScaleTicksProxyPart { get; set; }

        public LinearGauge()
        {
            // Pointing DefaultStyleKey at this type lets the implicit style for LinearGauge supply
            // the template.
            DefaultStyleKey = typeof(LinearGauge);

            // Ticks are fixed track positions in pixels computed once by CreateTicks, so they do
            // not depend on Minimum or Maximum.
            Ticks = CreateTicks();
        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            // Every lookup uses an as-cast, so a part that is missing or of another type leaves
            // its property null; the later updates use all 28 parts without null checks, so the
            // template must provide each of them.
            NewLayoutPart = GetTemplateChild("NewLayoutPart") as Grid;
            NlGaugePart = GetTemplateChild("NLGaugePart") as Grid;
            NlTrailPart = GetTemplateChild("NLTrailPart") as Rectangle;
            NlNeedlePart = GetTemplateChild("NLNeedlePart") as Rectangle;
            NlUnitTextPart = GetTemplateChild("NLUnitTextPart") as TextBlock;
            NlValueTextPart = GetTemplateChild("NLValueTextPart") as TextBlock;
            NlScaleTicksProxyPart = GetTemplateChild("NLScaleTicksProxyPart") as Line;

            LegacyLayoutPart = GetTemplateChild("LegacyLayoutPart") as Grid;
            LlGaugePart = GetTemplateChild("LLGaugePart") as Grid;
            LlTrailPart = GetTemplateChild("LLTrailPart") as Rectangle;
            LlNeedlePart = GetTemplateChild("LLNeedlePart") as Rectangle;
            LlUnitTextPart = GetTemplateChild("LLUnitTextPart") as TextBlock;
            LlValueTextPart = GetTemplateChild("LLValueTextPart") as TextBlock;
            LlScaleTicksProxyPart = GetTemplateChild("LLScaleTicksProxyPart") as Line;

            VerticalLayoutPart = GetTemplateChild("VerticalLayoutPart") as Grid;
            VlGaugePart = GetTemplateChild("VLGaugePart") as Grid;
            VlTrailPart = GetTemplateChild("VLTrailPart") as Rectangle;
            VlNeedlePart = GetTemplateChild("VLNeedlePart") as Rectangle;
            VlUnitTextPart = GetTemplateChild("VLUnitTextPart") as TextBlock;
            VlValueTextPart = GetTemplateChild("VLValueTextPart") as TextBlock;
            VlScaleTicksProxyPart = GetTemplateChild("VLScaleTicksProxyPart") as Line;

            LegacyVerticalLayoutPart = GetTemplateChild("LegacyVerticalLayoutPart") as Grid;
            LvlGaugePart = GetTemplateChild("LVLGaugePart") as Grid;
            LvlTrailPart = GetTemplateChild("LVLTrailPart") as Rectangle;
            LvlNeedlePart = GetTemplateChild("LVLNeedlePart") as Rectangle;
            LvlUnitTextPart = GetTemplateChild("LVLUnitTextPart") as TextBlock;
            LvlValueTextPart = GetTemplateChild("LVLValueTextPart") as TextBlock;
            LvlScaleTicksProxyPart = GetTemplateChild("LVLScaleTicksProxyPart") as Line;
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            // UpdateValue below may return early without touching the parts, but layout and unit
            // visibility are still refreshed.
            UpdateLayouts(Layout, Orientation);
            UpdateUnit();
            UpdateValue();
        }

        protected override void UpdateScaleWidth()
        {
            // ScaleWidth sets strip thickness, needle length and tick line position inside
            // UpdateValue, so a full refresh is run.
            UpdateVisual();
        }

        protected override void UpdateFormattedValue()
        {
            var formattedValue = FormatValue();

            // The same text goes into all four layouts, visible or not.
            NlValueTextPart.Text = formattedValue;
            LlValueTextPart.Text = formattedValue;
            VlValueTextPart.Text = formattedValue;
            LvlValueTextPart.Text = formattedValue;
        }

        /// <summary>
        /// Collapses both grids of the other orientation, then shows the new grid only for
        /// LinearGaugeLayouts.New, with every other layout value falling to the legacy grid. An
        /// orientation outside the two cases leaves all visibilities as they were.
        /// </summary>
        private void UpdateLayouts(LinearGaugeLayouts layout, LinearGaugeOrientation orientation)
        {
            switch (orientation)
            {
                case LinearGaugeOrientation.Horizontal:
                    VerticalLayoutPart.Visibility = Visibility.Collapsed;
                    LegacyVerticalLayoutPart.Visibility = Visibility.Collapsed;

                    switch (layout)
                    {
                        case LinearGaugeLayouts.New:
                            NewLayoutPart.Visibility = Visibility.Visible;
                            LegacyLayoutPart.Visibility = Visibility.Collapsed;
                            break;

                        default:
                            NewLayoutPart.Visibility = Visibility.Collapsed;
                            LegacyLayoutPart.Visibility = Visibility.Visible;
                            break;
                    }

                    break;

                case LinearGaugeOrientation.Vertical:
                    NewLayoutPart.Visibility = Visibility.Collapsed;
                    LegacyLayoutPart.Visibility = Visibility.Collapsed;

                    switch (layout)
                    {
                        case LinearGaugeLayouts.New:
                            VerticalLayoutPart.Visibility = Visibility.Visible;
                            LegacyVerticalLayoutPart.Visibility = Visibility.Collapsed;
                            break;

                        default:
                            VerticalLayoutPart.Visibility = Visibility.Collapsed;
                            LegacyVerticalLayoutPart.Visibility = Visibility.Visible;
                            break;
                    }

                    break;
            }
        }

        protected virtual void UpdateOrientation(LinearGaugeOrientation orientation)
        {
            // Each hook takes the changed value from its callback and reads the other setting from
            // its property, so either change reruns the same selection.
            UpdateLayouts(Layout, orientation);
        }

        protected virtual void UpdateLayout(LinearGaugeLayouts layout)
        {
            UpdateLayouts(layout, Orientation);
        }

        protected override void UpdateUnit()
        {
            // Unit text is hidden in all four layouts when StringExtensions.IsNullOrWhiteSpace
            // reports the unit as blank, and shown otherwise; the text itself is not set here.
            Visibility visibility = StringExtensions.IsNullOrWhiteSpace(Unit) ? Visibility.Collapsed : Visibility.Visible;

            LlUnitTextPart.Visibility = NlUnitTextPart.Visibility = visibility;
            LvlUnitTextPart.Visibility = VlUnitTextPart.Visibility = visibility;
        }

        protected override void UpdateValue()
        {
            // Any exception thrown while updating the parts is caught and shown in an error dialog
            // over MainWindow.Current instead of propagating.
            try
            {
                // An empty or inverted range would give an infinite or negative pixel scale, so
                // nothing is updated.
                if (Maximum <= Minimum)
                {
                    return;
                }

                double value = Value;

                // Clamps to the range; for example, Minimum 0, Maximum 100 and Value 130 draw at
                // 100.
                if (Value >= Maximum)
                {
                    value = Maximum;
                }
                else if (Value <= Minimum)
                {
                    value = Minimum;
                }

                double rangeInValues = Maximum - Minimum;
                // The track is always 400 pixels long, whatever the control's size. For example,
                // Minimum 20, Maximum 220 and Value 70 give 400 / 200 = 2 pixels per unit and
                // valuePixel = round(50 × 2) = 100. Math.Round rounds halves to even, so 12.5
                // becomes 12.
                double valueByPixel = 400 / rangeInValues;
                double valuePixel = Math.Round((value - Minimum) * valueByPixel);

                // In the horizontal layouts the trail's width reaches the value position, and the
                // gauge strip is ScaleWidth tall.
                NlTrailPart.Width = LlTrailPart.Width = valuePixel;
                NlGaugePart.Height = LlGaugePart.Height = ScaleWidth;
                NlScaleTicksProxyPart.Y1 = LlScaleTicksProxyPart.Y1 = ScaleWidth + 10;
                // The needle is 10 pixels longer than the strip, and its -5 top and bottom margins
                // let it overhang 5 pixels on each side. Its left margin of valuePixel - 2 puts it
                // 2 pixels before the value position, for example 98 when valuePixel is 100.
                NlNeedlePart.Height = LlNeedlePart.Height = ScaleWidth + 10;
                NlNeedlePart.Margin = LlNeedlePart.Margin = new Thickness(valuePixel - 2, -5.0, 0.0, -5.0);
                NlScaleTicksProxyPart.Y1 = LlScaleTicksProxyPart.Y1 = ScaleWidth + 10;

                var formattedValue = FormatValue();

                NlValueTextPart.Text = LlValueTextPart.Text = formattedValue;

                // The vertical layouts use the other axis: trail height instead of width, strip
                // width from ScaleWidth, and the needle offset by valuePixel through its bottom
                // margin.
                VlTrailPart.Height = valuePixel;
                VlNeedlePart.Width = ScaleWidth + 10;
                VlNeedlePart.Margin = new Thickness(-5.0, -2, -5.0, valuePixel);
                VlGaugePart.Width = ScaleWidth;
                VlScaleTicksProxyPart.X1 = ScaleWidth + 10;

                LvlTrailPart.Height = valuePixel;
                LvlNeedlePart.Width = ScaleWidth + 10;
                LvlNeedlePart.Margin = new Thickness(-5.0, -2.0, -5.0, valuePixel);
                LvlGaugePart.Width = ScaleWidth;
                LvlScaleTicksProxyPart.X1 = ScaleWidth + 10;
                VlValueTextPart.Text = LvlValueTextPart.Text = formattedValue;
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(MainWindow.Current, ResourcesHelper.GetValue("_General_ErrorInLinearGaugeHappened_"), ex, false, false);
            }
        }

        private IEnumerable<double> CreateTicks()
        {
            // Steps by 20 pixels, but on reaching 200 the counter itself is moved back to 198, so
            // every later tick is 2 pixels earlier as well. This yields 0, 20, ... 180, 198, 218,
            // ... 398: 21 values in all, and 400 is never produced.
            for (int tick = 0; tick <= 400; tick += 20)
            {
                if (tick == 200)
                {
                    tick -= 2;
                }
                yield return tick;
            }
        }
    }
}
