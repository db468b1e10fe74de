/*
 * Wraps a Syncfusion linear gauge and scale that it finds as template parts in its own template,
 * and drives them from two settings: GaugeOrientation and the header placement inherited from
 * SfGauge. The orientation sets the scale direction. When the value is shown, the header alignment
 * pushes the inner gauge to the side away from the header. UpdateVisual and Refresh both apply
 * position and then direction. Refresh also passes on to a RoundedLinearScale part, which in turn
 * refreshes its pointers.
 */
using Obdenix.Designer.DataModels;
using Syncfusion.UI.Xaml.Gauges;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Declares the two named parts that InitializeTemplate looks up with GetTemplateChild.
    /// </summary>
    [TemplatePart(Name = PART_GaugeName, Type = typeof(Syncfusion.UI.Xaml.Gauges.SfLinearGauge))]
    [TemplatePart(Name = PART_ScaleName, Type = typeof(Syncfusion.UI.Xaml.Gauges.LinearScale))]
    internal class SfLinearGauge : SfGauge
    {
        #region Properties

        /// <summary>
        /// Horizontal by default. It maps to a Forward scale direction, and Vertical maps to
        /// Backward.
        /// </summary>
        public Orientation GaugeOrientation
        {
            get
            {
                return (Orientation)GetValue(GaugeOrientationProperty);
            }
            set
            {
                SetValue(GaugeOrientationProperty, value);
            }
        }

        public static readonly DependencyProperty GaugeOrientationProperty =
            DependencyProperty.Register("GaugeOrientation", typeof(Orientation), typeof(SfLinearGauge),
                                            new PropertyMetadata(Orientation.Horizontal, OnGaugeOrientationChanged));

        private static void OnGaugeOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SfLinearGauge)d).OnGaugeOrientationChanged();
        }

        /// <summary>
        /// Before the template is applied, a change only stores the value. UpdateVisual reads it
        /// again later.
        /// </summary>
        protected virtual void OnGaugeOrientationChanged()
        {
            if (this.TemplateApplied)
            {
                this.UpdateGaugePosition();
                UpdateGaugeOrientation();
            }
        }

        public double ScaleBarLength
        {
            get
            {
                return (double)GetValue(ScaleBarLengthProperty);
            }
            set
            {
                SetValue(ScaleBarLengthProperty, value);
            }
        }

        /// <summary>
        /// Stores a bar length with a default of 26 and no change callback.
        /// </summary>
        public static readonly DependencyProperty ScaleBarLengthProperty =
            DependencyProperty.Register("ScaleBarLength", typeof(double), typeof(SfLinearGauge),
                                            new PropertyMetadata(26d));
        #endregion

        #region Parts

        protected const string PART_GaugeName = "PART_LinearGauge";
        protected Syncfusion.UI.Xaml.Gauges.SfLinearGauge GaugePart { get; set; }

        protected const string PART_ScaleName = "PART_LinearScale";
        protected Syncfusion.UI.Xaml.Gauges.LinearScale ScalePart { get; set; }
        #endregion

        public SfLinearGauge() : base()
        {
            this.DefaultStyleKey = typeof(SfLinearGauge);
        }

        /// <summary>
        /// Both lookups use as, so a part that is missing or of another type gives null.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
            GaugePart = this.GetTemplateChild(PART_GaugeName) as Syncfusion.UI.Xaml.Gauges.SfLinearGauge;
            ScalePart = this.GetTemplateChild(PART_ScaleName) as Syncfusion.UI.Xaml.Gauges.LinearScale;
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            this.UpdateGaugePosition();
            UpdateGaugeOrientation();
        }

        /// <summary>
        /// Any value other than the two defined orientations leaves the current direction
        /// unchanged.
        /// </summary>
        protected virtual void UpdateGaugeOrientation()
        {
            ScalePart.ScaleDirection = this.GaugeOrientation switch
            {
                Orientation.Horizontal => LinearScaleDirection.Forward,
                Orientation.Vertical => LinearScaleDirection.Backward,
                _ => ScalePart.ScaleDirection
            };
        }

        /// <summary>
        /// Centres the gauge, then moves it away from the header. For example, a vertical gauge
        /// with the header at TopLeft aligns to the Right, and a horizontal gauge with the header
        /// at Bottom aligns to the Top. Header positions that do not face the gauge's side, such as
        /// Top on a vertical gauge, keep it centred.
        /// </summary>
        public void UpdateGaugePosition()
        {
            if (this.TemplateApplied)
            {
                var h = HorizontalAlignment.Center;
                var v = VerticalAlignment.Center;

                // When the value is hidden, the gauge stays centred in both directions.
                if (this.ShowValue == Visibility.Visible)
                {
                    if (this.GaugeOrientation == Orientation.Vertical)
                    {
                        switch (this.HeaderAlignment)
                        {
                            case SfGaugeHeaderAlignment.Left:
                            case SfGaugeHeaderAlignment.TopLeft:
                            case SfGaugeHeaderAlignment.BottomLeft:
                                h = HorizontalAlignment.Right;
                                break;
                            case SfGaugeHeaderAlignment.Right:
                            case SfGaugeHeaderAlignment.TopRight:
                            case SfGaugeHeaderAlignment.BottomRight:
                                h = HorizontalAlignment.Left;
                                break;
                        }
                    }

                    if (this.GaugeOrientation == Orientation.Horizontal)
                    {
                        switch (this.HeaderAlignment)
                        {
                            case SfGaugeHeaderAlignment.Top:
                            case SfGaugeHeaderAlignment.TopLeft:
                            case SfGaugeHeaderAlignment.TopRight:
                                v = VerticalAlignment.Bottom;
                                break;
                            case SfGaugeHeaderAlignment.Bottom:
                            case SfGaugeHeaderAlignment.BottomLeft:
                            case SfGaugeHeaderAlignment.BottomRight:
                                v = VerticalAlignment.Top;
                                break;
                        }
                    }
                }

                this.GaugePart.HorizontalAlignment = h;
                this.GaugePart.VerticalAlignment = v;
            }
        }

        /// <summary>
        /// Entry point that refreshes the whole chain: this control's position and direction, then
        /// the rounded scale, then that scale's rounded pointers.
        /// </summary>
        public void Refresh()
        {
            if (this.TemplateApplied)
            {
                this.UpdateGaugePosition();
                UpdateGaugeOrientation();

                if (this.ScalePart is RoundedLinearScale scale)
                {
                    scale.Refresh();
                }
            }
        }
    }
}
