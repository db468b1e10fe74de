namespace Obdenix.Runtime.Controls
{
    using Obdenix;
    using Obdenix.Common.Logging;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;




    /// <summary>
    /// Represents the linear gauge control of Obdenix.
    /// </summary>
    public class ObdenixLinearGauge : ObdenixGauge
    {
        /// <summary>
        /// Identifies the <see cref="Layout"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty LayoutProperty =
            DependencyProperty.Register("Layout", typeof(ObdenixLinearGaugeLayouts), typeof(ObdenixLinearGauge),
                new PropertyMetadata(ObdenixLinearGaugeLayouts.Legacy, OnLayoutPropertyChanged));


        /// <summary>
        /// Identifies the <see cref="Orientation"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(ObdenixLinearGaugeOrientation), typeof(ObdenixLinearGauge),
                new PropertyMetadata(ObdenixLinearGaugeOrientation.Horizontal, OnOrientationPropertyChanged));


        /// <summary>
        /// Initializes a new instance of the <see cref="ObdenixLinearGauge"/> class.
        /// </summary>
        public ObdenixLinearGauge() : base()
        {
            // The ticks are built once, when the control is created, on a fixed 0 to 400 scale
            // that does not depend on Minimum or Maximum.
            this.DefaultStyleKey = typeof(ObdenixLinearGauge);
            // The tick positions are the same pixel scale that UpdateValue maps values onto, which
            // is why both use the constant 400.
            this.Ticks = CreateTicks();
        }


        /// <summary>
        /// Gets or sets the layout used to display the linear gauge.
        /// </summary>
        public ObdenixLinearGaugeLayouts Layout
        {
            get { return (ObdenixLinearGaugeLayouts)GetValue(LayoutProperty); }
            set { SetValue(LayoutProperty, value); }
        }


        private static void OnLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixLinearGauge)d).OnLayoutChanged((ObdenixLinearGaugeLayouts)e.OldValue, (ObdenixLinearGaugeLayouts)e.NewValue);
        }


        /// <summary>
        /// Occurs when the value of the <see cref="Layout"/> property changes.
        /// </summary>
        /// <param name="oldValue">The old value of the <see cref="Layout"/> property.</param>
        /// <param name="newValue">The new value of the <see cref="Layout"/> property.</param>
        protected virtual void OnLayoutChanged(ObdenixLinearGaugeLayouts oldValue, ObdenixLinearGaugeLayouts newValue)
        {
            // Before the template is applied the named parts are still null; UpdateVisual later
            // applies the current layout anyway, so a change made early is not lost.
            if (this.TemplateApplied)
            {
                this.UpdateLayout(newValue);
                // The active layout is switched first and then the value is redrawn, so the trail
                // and needle of the newly shown layout match the current value.
                this.Redraw(this.Value, this.Minimum, this.Maximum);
            }
        }


        /// <summary>
        /// Gets or sets a value specifying the visualization orientation of the gauge.
        /// </summary>
        public ObdenixLinearGaugeOrientation Orientation
        {
            get { return (ObdenixLinearGaugeOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }


        private static void OnOrientationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixLinearGauge)d).OnOrientationChanged((ObdenixLinearGaugeOrientation)e.OldValue, (ObdenixLinearGaugeOrientation)e.NewValue);
        }


        /// <summary>
        /// Occurs when the value of the <see cref="Orientation"/> property changes.
        /// </summary>
        /// <param name="oldValue">The old value of the <see cref="Orientation"/> property.</param>
        /// <param name="newValue">The new value of the <see cref="Orientation"/> property.</param>
        protected virtual void OnOrientationChanged(ObdenixLinearGaugeOrientation oldValue, ObdenixLinearGaugeOrientation newValue)
        {
            if (this.TemplateApplied)
            {
                // Only the visibility of the four layout grids changes here; the value does not
                // need redrawing because every layout is kept up to date on each value update.
                this.UpdateOrientation(newValue);
            }
        }


        /// <summary>
        /// Gets or sets the new layout part.
        /// </summary>
        protected Grid NewLayoutPart { get; set; }


        /// <summary>
        /// Gets or sets the gauge part of the new layout.
        /// </summary>
        protected Grid NLGaugePart { get; set; }


        /// <summary>
        /// Gets or sets the trail part of the new layout.
        /// </summary>
        protected Rectangle NLTrailPart { get; set; }


        /// <summary>
        /// Gets or sets the needle part of the new layout.
        /// </summary>
        protected Rectangle NLNeedlePart { get; set; }


        /// <summary>
        /// Gets or sets the unit text part of the new layout.
        /// </summary>
        protected TextBlock NLUnitTextPart { get; set; }


        /// <summary>
        /// Gets or sets the value text part of the new layout.
        /// </summary>
        protected TextBlock NLValueTextPart { get; set; }


        /// <summary>
        /// Gets or sets the scale ticks proxy part of the new layout.
        /// </summary>
        protected Line NLScaleTicksProxyPart { get; set; }




        /// <summary>
        /// Gets or sets the legacy layout part.
        /// </summary>
        protected Grid LegacyLayoutPart { get; set; }


        /// <summary>
        /// Gets or sets the gauge part of the legacy layout.
        /// </summary>
        protected Grid LLGaugePart { get; set; }


        /// <summary>
        /// Gets or sets the trail part of the legacy layout.
        /// </summary>
        protected Rectangle LLTrailPart { get; set; }


        /// <summary>
        /// Gets or sets the needle part of the legacy layout.
        /// </summary>
        protected Rectangle LLNeedlePart { get; set; }


        /// <summary>
        /// Gets or sets the unit text part of the legacy layout.
        /// </summary>
        protected TextBlock LLUnitTextPart { get; set; }


        /// <summary>
        /// Gets or sets the value text part of the legacy layout.
        /// </summary>
        protected TextBlock LLValueTextPart { get; set; }


        /// <summary>
        /// Gets or sets the scale ticks proxy part of the legacy layout.
        /// </summary>
        protected Line LLScaleTicksProxyPart { get; set; }




        /// <summary>
        /// Gets or sets the new vertical layout part.
        /// </summary>
        protected Grid VerticalLayoutPart { get; set; }


        /// <summary>
        /// Gets or sets the gauge part of the new vertical layout.
        /// </summary>
        protected Grid VLGaugePart { get; set; }


        /// <summary>
        /// Gets or sets the trail part of the new vertical layout.
        /// </summary>
        protected Rectangle VLTrailPart { get; set; }


        /// <summary>
        /// Gets or sets the needle part of the new vertical layout.
        /// </summary>
        protected Rectangle VLNeedlePart { get; set; }


        /// <summary>
        /// Gets or sets the unit text part of the new vertical layout.
        /// </summary>
        protected TextBlock VLUnitTextPart { get; set; }


        /// <summary>
        /// Gets or sets the value text part of the new vertical layout.
        /// </summary>
        protected TextBlock VLValueTextPart { get; set; }


        /// <summary>
        /// Gets or sets the scale ticks proxy part of the new vertical layout.
        /// </summary>
        protected Line VLScaleTicksProxyPart { get; set; }




        /// <summary>
        /// Gets or sets the legacy vertical layout part.
        /// </summary>
        protected Grid LegacyVerticalLayoutPart { get; set; }


        /// <summary>
        /// Gets or sets the gauge part of the legacy vertical layout.
        /// </summary>
        protected Grid LVLGaugePart { get; set; }


        /// <summary>
        /// Gets or sets the trail part of the legacy vertical layout.
        /// </summary>
        protected Rectangle LVLTrailPart { get; set; }


        /// <summary>
        /// Gets or sets the needle part of the legacy vertical layout.
        /// </summary>
        protected Rectangle LVLNeedlePart { get; set; }


        /// <summary>
        /// Gets or sets the unit text part of the legacy vertical layout.
        /// </summary>
        protected TextBlock LVLUnitTextPart { get; set; }


        /// <summary>
        /// Gets or sets the value text part of the legacy vertical layout.
        /// </summary>
        protected TextBlock LVLValueTextPart { get; set; }


        /// <summary>
        /// Gets or sets the scale ticks proxy part of the legacy vertical layout.
        /// </summary>
        protected Line LVLScaleTicksProxyPart { get; set; }


        /// <summary>
        /// Initializes the template.
        /// </summary>
        protected override void InitializeTemplate()
        {
            // The base call runs first so that any parts it resolves are ready before this
            // control's parts are looked up.
            base.InitializeTemplate();

            // Every part is looked up with "as", so a missing or wrongly typed template part
            // becomes null. The update methods use these parts without null checks, so the
            // template must provide all 28 of them.
            this.NewLayoutPart = this.GetTemplateChild("NewLayoutPart") as Grid;
            this.NLGaugePart = this.GetTemplateChild("NLGaugePart") as Grid;
            this.NLTrailPart = this.GetTemplateChild("NLTrailPart") as Rectangle;
            this.NLNeedlePart = this.GetTemplateChild("NLNeedlePart") as Rectangle;
            this.NLUnitTextPart = this.GetTemplateChild("NLUnitTextPart") as TextBlock;
            this.NLValueTextPart = this.GetTemplateChild("NLValueTextPart") as TextBlock;
            this.NLScaleTicksProxyPart = this.GetTemplateChild("NLScaleTicksProxyPart") as Line;

            this.LegacyLayoutPart = this.GetTemplateChild("LegacyLayoutPart") as Grid;
            this.LLGaugePart = this.GetTemplateChild("LLGaugePart") as Grid;
            this.LLTrailPart = this.GetTemplateChild("LLTrailPart") as Rectangle;
            this.LLNeedlePart = this.GetTemplateChild("LLNeedlePart") as Rectangle;
            this.LLUnitTextPart = this.GetTemplateChild("LLUnitTextPart") as TextBlock;
            this.LLValueTextPart = this.GetTemplateChild("LLValueTextPart") as TextBlock;
            this.LLScaleTicksProxyPart = this.GetTemplateChild("LLScaleTicksProxyPart") as Line;

            this.VerticalLayoutPart = this.GetTemplateChild("VerticalLayoutPart") as Grid;
            this.VLGaugePart = this.GetTemplateChild("VLGaugePart") as Grid;
            this.VLTrailPart = this.GetTemplateChild("VLTrailPart") as Rectangle;
            this.VLNeedlePart = this.GetTemplateChild("VLNeedlePart") as Rectangle;
            this.VLUnitTextPart = this.GetTemplateChild("VLUnitTextPart") as TextBlock;
            this.VLValueTextPart = this.GetTemplateChild("VLValueTextPart") as TextBlock;
            this.VLScaleTicksProxyPart = this.GetTemplateChild("VLScaleTicksProxyPart") as Line;

            this.LegacyVerticalLayoutPart = this.GetTemplateChild("LegacyVerticalLayoutPart") as Grid;
            this.LVLGaugePart = this.GetTemplateChild("LVLGaugePart") as Grid;
            this.LVLTrailPart = this.GetTemplateChild("LVLTrailPart") as Rectangle;
            this.LVLNeedlePart = this.GetTemplateChild("LVLNeedlePart") as Rectangle;
            this.LVLUnitTextPart = this.GetTemplateChild("LVLUnitTextPart") as TextBlock;
            this.LVLValueTextPart = this.GetTemplateChild("LVLValueTextPart") as TextBlock;
            this.LVLScaleTicksProxyPart = this.GetTemplateChild("LVLScaleTicksProxyPart") as Line;
        }


        /// <summary>
        /// Updates the control's visual.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            // The layout is chosen before the unit, value and background are applied, and the
            // background margin also depends on Orientation.
            this.UpdateLayouts(this.Layout, this.Orientation);
            this.UpdateUnit(this.Unit);
            this.UpdateValue(this.Value, this.Minimum, this.Maximum);
            this.UpdateBackground(this.Background);
            // One ShowValue flag applies to all four layouts, whichever one is visible.
            this.NLValueTextPart.Visibility = this.LLValueTextPart.Visibility = this.VLValueTextPart.Visibility = this.LVLValueTextPart.Visibility = this.ShowValue ? Visibility.Visible : Visibility.Collapsed;
        }


        /// <summary>
        /// Updates the background visual.
        /// </summary>
        /// <param name="background">The <see cref="ObdenixControl.Background"/> value.</param>
        protected virtual void UpdateBackground(Brush background)
        {
            // Any brush other than a SolidColorBrush counts as a visible background. A fully
            // transparent color is handled the same as no background at all.
            if (background != null && !(background is SolidColorBrush && ((SolidColorBrush)background).Color.A == 0))
            {
                if (this.Orientation == ObdenixLinearGaugeOrientation.Horizontal)
                {
                    // When there is a visible background, the horizontal layouts are inset 10 on
                    // each side and 20 at the bottom.
                    this.LegacyLayoutPart.Margin = this.NewLayoutPart.Margin = new Thickness(10.0D, 0.0D, 10.0D, 20.0D);
                }
                else
                {
                    // In the vertical orientation the vertical layout grids get the margin, with
                    // 20 on the left and 10 at the top and bottom.
                    this.LegacyVerticalLayoutPart.Margin = this.VerticalLayoutPart.Margin = new Thickness(20.0D, 10.0D, 0.0D, 10.0D);
                }
            }
            else
            {
                this.LegacyLayoutPart.Margin = this.NewLayoutPart.Margin = new Thickness(0.0D, 0.0D, 0.0D, 0.0D);
                this.LegacyVerticalLayoutPart.Margin = this.VerticalLayoutPart.Margin = new Thickness(0.0D, 0.0D, 0.0D, 0.0D);
            }
        }


        /// <summary>
        /// Updates gauge layouts according to the given layout and orientation values.
        /// </summary>
        /// <param name="layout">The <see cref="Layout"/> value.</param>
        /// <param name="orientation">The <see cref="Orientation"/> value.</param>
        private void UpdateLayouts(ObdenixLinearGaugeLayouts layout, ObdenixLinearGaugeOrientation orientation)
        {
            // Exactly one of the four layout grids ends up visible. Any orientation value other
            // than Horizontal or Vertical leaves the visibilities unchanged.
            switch (orientation)
            {
                case ObdenixLinearGaugeOrientation.Horizontal:

                    this.VerticalLayoutPart.Visibility = Visibility.Collapsed;
                    this.LegacyVerticalLayoutPart.Visibility = Visibility.Collapsed;

                    // Only New picks the new layout; Legacy and any other value fall back to
                    // the legacy layout.
                    switch (layout)
                    {
                        case ObdenixLinearGaugeLayouts.New:

                            this.NewLayoutPart.Visibility = Visibility.Visible;
                            this.LegacyLayoutPart.Visibility = Visibility.Collapsed;

                            break;


                        default:

                            this.NewLayoutPart.Visibility = Visibility.Collapsed;
                            this.LegacyLayoutPart.Visibility = Visibility.Visible;

                            break;
                    }

                    break;


                case ObdenixLinearGaugeOrientation.Vertical:

                    this.NewLayoutPart.Visibility = Visibility.Collapsed;
                    this.LegacyLayoutPart.Visibility = Visibility.Collapsed;

                    switch (layout)
                    {
                        case ObdenixLinearGaugeLayouts.New:

                            this.VerticalLayoutPart.Visibility = Visibility.Visible;
                            this.LegacyVerticalLayoutPart.Visibility = Visibility.Collapsed;

                            break;


                        default:

                            this.VerticalLayoutPart.Visibility = Visibility.Collapsed;
                            this.LegacyVerticalLayoutPart.Visibility = Visibility.Visible;

                            break;
                    }

                    break;
            }
        }


        /// <summary>
        /// Updates the visible linear gauge orientation according to a given value.
        /// </summary>
        /// <param name="orientation">The orientation value.</param>
        protected virtual void UpdateOrientation(ObdenixLinearGaugeOrientation orientation)
        {
            this.UpdateLayouts(this.Layout, orientation);
        }


        /// <summary>
        /// Updates the visible layout of the gauge according to a given value.
        /// </summary>
        /// <param name="layout">The layout value.</param>
        protected virtual void UpdateLayout(ObdenixLinearGaugeLayouts layout)
        {
            this.UpdateLayouts(layout, this.Orientation);
        }


        /// <summary>
        /// Updates the unit text visual according to a given value.
        /// </summary>
        /// <param name="text">The unit text value.</param>
        protected override void UpdateUnit(string text)
        {
            // The unit text is hidden whenever the text is null, empty or whitespace. This method
            // only toggles visibility; it does not set the unit text itself.
            this.NLUnitTextPart.Visibility = this.LLUnitTextPart.Visibility = this.VLUnitTextPart.Visibility = this.LVLUnitTextPart.Visibility = text.IsNullOrWhiteSpace() ? Visibility.Collapsed : Visibility.Visible;
        }


        /// <summary>
        /// Updates the value text visual and the value bar visual according to a given value.
        /// </summary>
        /// <param name="val">The value.</param>
        /// <param name="min">The minimum value.</param>
        /// <param name="max">The maximum value.</param>
        protected override void UpdateValue(double val, double min, double max)
        {
            try
            {
                // Avoid a division by zero.
                if (max <= min)
                {
                    // When max is not greater than min, nothing is updated, not even the value
                    // text, but the base UpdateValue below still runs.
                    return;
                }


                // Validate value and adjust if required.
                val = this.ValidateAndAdjustIfRequired(val);


                // Update new display text according the new value.
                this.NLValueTextPart.Text = this.LLValueTextPart.Text = this.VLValueTextPart.Text = this.LVLValueTextPart.Text = this.FormatValue(val);


                // Keep val between min and max
                if (val >= max)
                {
                    // The value is clamped only after the text is formatted, so the text can show
                    // a value outside the range while the bar stops at the end of the scale.
                    val = max;
                }
                else if (val <= min)
                {
                    val = min;
                }


                // Calculate position of the pointer
                double length = max - min;
                // The value range is mapped onto a fixed 400 pixel scale. For example, with min 0,
                // max 200 and val 50, scale is 2 and width is 100.
                double scale = 400 / length;
                // Rounding to whole pixels keeps the trail and needle edges sharp. After clamping,
                // width is always between 0 and 400.
                double width = Math.Round((val - min) * scale);


                // Update new movement of the trail according the new value.
                this.NLTrailPart.Width = this.LLTrailPart.Width = width;


                // Update height of surrounding grid rectangle by the set ScaleWidth
                this.NLGaugePart.Height = this.LLGaugePart.Height = this.ScaleWidth;
                this.NLScaleTicksProxyPart.Y1 = this.LLScaleTicksProxyPart.Y1 = this.ScaleWidth + 10;
                this.NLNeedlePart.Height = this.LLNeedlePart.Height = this.ScaleWidth + 10;
                // The needle is about 4 units wide and is offset 2 to the left so that it sits
                // centered on the end of the trail, and it overhangs the gauge by 5 above and
                // below. Assigning Y1 twice gives the same result.
                this.NLNeedlePart.Margin = this.LLNeedlePart.Margin = new Thickness(width - 2, -5, 0, -5);
                this.NLScaleTicksProxyPart.Y1 = this.LLScaleTicksProxyPart.Y1 = this.ScaleWidth + 10;


                // Update trail, needle and scale of the vertical gauges according the new value.
                this.VLTrailPart.Height = width;
                this.VLNeedlePart.Width = this.ScaleWidth + 10;
                this.VLNeedlePart.Margin = new Thickness(-5, -2, -5, width);
                this.VLGaugePart.Width = this.ScaleWidth;
                this.VLScaleTicksProxyPart.X1 = this.ScaleWidth + 10;
                this.LVLTrailPart.Height = width;
                this.LVLNeedlePart.Width = this.ScaleWidth + 10;
                this.LVLNeedlePart.Margin = new Thickness(-5, -2, -5, width);
                this.LVLGaugePart.Width = this.ScaleWidth;
                this.LVLScaleTicksProxyPart.X1 = this.ScaleWidth + 10;
            }
            catch (Exception e)
            {
                // Any failure, such as a missing template part, is logged rather than thrown, so a
                // broken template does not crash value updates.
                Obdenix.Common.Logging.Log.Error(e);
            }

            // The base update runs even after an early return or an exception, and it receives the
            // clamped value when clamping was reached.
            base.UpdateValue(val, min, max);
        }


        /// <summary>
        /// Updates the gauge trail brush visual.
        /// </summary>
        /// <param name="value">The brush value.</param>
        protected override void UpdateTrailBrush(Brush value)
        {
            // The trail brush is applied to all four layouts so that switching layouts keeps the
            // same color.
            this.NLTrailPart.Fill = this.LLTrailPart.Fill = this.VLTrailPart.Fill = this.LVLTrailPart.Fill = value;
        }


        /// <summary>
        /// Creates and returns the gauge ticks.
        /// </summary>
        /// <returns>The gauge ticks.</returns>
        private IEnumerable<double> CreateTicks()
        {
            // This produces ticks 0, 20, ..., 380, 398: 21 ticks in all.
            for (int tick = 0; tick <= 400; tick += 20)
            {
                if (tick == 400)
                {
                    // The last tick is pulled back from 400 to 398, probably so that it stays
                    // inside the 400 pixel scale. The loop then adds 20, reaching 418, and exits.
                    tick -= 2;
                }

                yield return tick;
            }
        }
    }
}
