/*
 * Replaces the bar of a Syncfusion linear scale with rounded layers that it builds itself. Two
 * Borders are added to the template's layout grid: a clipping frame behind everything and a border
 * overlay on top. Both are kept at the same size, margin, corners and grid cell as the template
 * bar. When the bar's background is opaque, the grid is masked by a VisualBrush of the frame, so
 * only the rounded shape shows. Refresh updates these parts and then every RoundedLinearPointer on
 * the scale, because each pointer's layout depends on the bar width and stroke.
 */
using Obdenix.Controls.Helpers;
using Syncfusion.UI.Xaml.Gauges;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Obdenix.Designer.Controls
{
    internal class RoundedLinearScale : LinearScale
    {
        /// <summary>
        /// Reflection handles to the base scale's non-public bar size and margin. They are resolved
        /// once and read on every UpdateParts.
        /// </summary>
        private static PropertyInfo _piScaleBarWidth;
        private static PropertyInfo _piScaleBarHeight;
        private static PropertyInfo _piScaleBarMargin;

        /// <summary>
        /// Per-corner radius applied to the template bar, the overlay border and the clipping
        /// frame, so all three keep the same outline.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(RoundedLinearScale),
                                            new PropertyMetadata(new CornerRadius(0d), OnCornerRadiusPropertyChanged));

        public CornerRadius CornerRadius
        {
            get
            {
                return (CornerRadius)GetValue(CornerRadiusProperty);
            }
            set
            {
                SetValue(CornerRadiusProperty, value);
            }
        }

        private static void OnCornerRadiusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RoundedLinearScale)d).OnCornerRadiusChanged((CornerRadius)e.OldValue, (CornerRadius)e.NewValue);
        }

        protected virtual void OnCornerRadiusChanged(CornerRadius oldValue, CornerRadius newValue)
        {
            this.Refresh();
        }

        /// <summary>
        /// Set at the end of OnApplyTemplate. Before that, Refresh does nothing, because the extra
        /// Borders and the grid do not exist yet.
        /// </summary>
        protected bool TemplateApplied { get; set; }

        /// <summary>
        /// The grid that holds PART_LinearScaleBar. It receives the two added Borders and the
        /// opacity mask.
        /// </summary>
        protected System.Windows.Controls.Grid LayoutGrid { get; set; }

        protected Border LinearScaleBar { get; set; }

        protected Border LinearScaleBarBorder { get; set; }

        protected Border LinearScaleBarClippingFrame { get; set; }

        static RoundedLinearScale()
        {
            _piScaleBarWidth = typeof(LinearScale).GetProperty("ScaleBarWidth", BindingFlags.NonPublic | BindingFlags.Instance);
            _piScaleBarHeight = typeof(LinearScale).GetProperty("ScaleBarHeight", BindingFlags.NonPublic | BindingFlags.Instance);
            _piScaleBarMargin = typeof(LinearScale).GetProperty("ScaleBarMargin", BindingFlags.NonPublic | BindingFlags.Instance);
        }

        /// <summary>
        /// There is no Loaded handler here. The watches are registered in OnApplyTemplate and
        /// removed in OnUnloaded.
        /// </summary>
        public RoundedLinearScale() : base()
        {
            this.Unloaded += OnUnloaded;
            this.SizeChanged += OnSizeChanged;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.LinearScaleBar = this.GetTemplateChild("PART_LinearScaleBar") as Border;

            // PART_LinearScaleBar renders terrible in Nvidia surface-backed HwndHost
            // Instead, we clip LinearScaleBarBorder by LinearScaleBarClippingFrame using VisualBrush
            LinearScaleBar.BorderThickness = new Thickness(0d);

            // Overlay that draws the bar's border above the other grid children, since it is
            // appended last.
            LinearScaleBarBorder = new Border();
            LinearScaleBarBorder.BorderThickness = new Thickness(0d);

            // Inserted at index 0 so it sits beneath the other children. It serves as the visual
            // source of the opacity mask.
            LinearScaleBarClippingFrame = new Border();
            LinearScaleBarClippingFrame.BorderThickness = new Thickness(0d);

            LayoutGrid = LinearScaleBar.GetParent<Grid>();
            LayoutGrid.Children.Add(LinearScaleBarBorder);
            LayoutGrid.Children.Insert(0, LinearScaleBarClippingFrame);

            // Applies the current brush, thickness and corner radius before the watches are
            // registered.
            UpdateParts(this.ScaleBarBorderBrush, this.ScaleBarBorderThickness, this.CornerRadius);
            DependencyObjectHelper.RegisterPropertyChangedCallback(this, MinimumProperty, OnObservedPropertyChanged);
            DependencyObjectHelper.RegisterPropertyChangedCallback(this, MaximumProperty, OnObservedPropertyChanged);
            DependencyObjectHelper.RegisterPropertyChangedCallback(this, ScaleBarSizeProperty, OnObservedPropertyChanged);
            DependencyObjectHelper.RegisterPropertyChangedCallback(this, ScaleBarLengthProperty, OnObservedPropertyChanged);
            DependencyObjectHelper.RegisterPropertyChangedCallback(this, ScaleBarStrokeProperty, OnObservedPropertyChanged);
            DependencyObjectHelper.RegisterPropertyChangedCallback(this, ScaleBarBorderBrushProperty, OnObservedPropertyChanged);
            DependencyObjectHelper.RegisterPropertyChangedCallback(this, ScaleBarBorderThicknessProperty, OnObservedPropertyChanged);
            // The unqualified SfLinearGauge here resolves to the designer's own class in this
            // namespace. A change to its EmptyBarBrush refreshes the clipping frame colour.
            DependencyObjectHelper.RegisterPropertyChangedCallback(UIHelpers.TryFindParent<SfLinearGauge>(this), SfGauge.EmptyBarBrushProperty, OnObservedPropertyChanged);
            this.TemplateApplied = true;
        }

        /// <summary>
        /// Copies the bar's geometry onto both added Borders, puts them in the bar's grid cell, and
        /// then decides whether the grid needs a mask.
        /// </summary>
        protected virtual void UpdateParts(Brush brush, Thickness thickness, CornerRadius cornerRadius)
        {
            // The Syncfusion gauge ancestor's Orientation decides how the base scale's width and
            // height map onto screen axes.
            var isHorizontal = UIHelpers.TryFindParent<Syncfusion.UI.Xaml.Gauges.SfLinearGauge>(this).Orientation == System.Windows.Controls.Orientation.Horizontal;

            if (this.LinearScaleBar != null)
            {
                this.LinearScaleBar.CornerRadius = cornerRadius;
                this.LinearScaleBar.BorderThickness = thickness;
            }

            // When the gauge is vertical the two sizes are swapped. For example, a bar width of
            // 300 and height of 20 give a Border 20 wide and 300 tall.
            var w = (double)(isHorizontal ? _piScaleBarWidth : _piScaleBarHeight).GetValue(this);
            var h = (double)(isHorizontal ? _piScaleBarHeight : _piScaleBarWidth).GetValue(this);
            var m = (Thickness)_piScaleBarMargin.GetValue(this);

            if (this.LinearScaleBarBorder != null)
            {
                // A partly transparent border brush is replaced by an opaque one with the same
                // RGB, so the overlay border is drawn at full strength.
                if (brush is System.Windows.Media.SolidColorBrush scaleBarBrush)
                {
                    if (scaleBarBrush.Color.A < 255)
                    {
                        brush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(scaleBarBrush.Color.R, scaleBarBrush.Color.G, scaleBarBrush.Color.B));
                    }
                }

                this.LinearScaleBarBorder.CornerRadius = cornerRadius;
                this.LinearScaleBarBorder.BorderBrush = brush;
                this.LinearScaleBarBorder.BorderThickness = thickness;
                this.LinearScaleBarBorder.Width = w;
                this.LinearScaleBarBorder.Height = h;
                this.LinearScaleBarBorder.Margin = m;
            }

            if (this.LinearScaleBarClippingFrame != null)
            {
                var g = UIHelpers.TryFindParent<SfLinearGauge>(this);

                // EmptyBarBrush is parsed from its string form into a colour and fills the frame
                // that shapes the mask.
                LinearScaleBarClippingFrame.Background = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(g.EmptyBarBrush));
                LinearScaleBarClippingFrame.CornerRadius = cornerRadius;
                // Uses the same brush for the border so the border ring is solid too, and the mask
                // covers the full outline up to the outer edge.
                LinearScaleBarClippingFrame.BorderBrush = LinearScaleBarClippingFrame.Background;
                LinearScaleBarClippingFrame.BorderThickness = thickness;
                LinearScaleBarClippingFrame.Width = w;
                LinearScaleBarClippingFrame.Height = h;
                LinearScaleBarClippingFrame.Margin = m;
            }

            if (this.LinearScaleBar != null)
            {
                // Both Borders take the bar's row and column so they line up exactly with it in
                // the grid.
                var r = Grid.GetRow(this.LinearScaleBar);
                var c = Grid.GetColumn(this.LinearScaleBar);

                if (this.LinearScaleBarBorder != null)
                {
                    Grid.SetRow(this.LinearScaleBarBorder, r);
                    Grid.SetColumn(this.LinearScaleBarBorder, c);
                }

                if (this.LinearScaleBarClippingFrame != null)
                {
                    Grid.SetRow(this.LinearScaleBarClippingFrame, r);
                    Grid.SetColumn(this.LinearScaleBarClippingFrame, c);

                    /*
                     * Workaround to badly rendering PART_LinearScaleBar in Nvidia surface-backed HwndHost:
                     *
                     * When the scale bar background is transparent, no opacity mask is set.
                     * Otherwise the layout grid is masked by a VisualBrush with LinearScaleBarClippingFrame as source,
                     * whose background is the gauge's EmptyBarBrush.
                     */

                    bool isTransparent;

                    // Same transparency test as in RoundedLinearPointer: a missing brush, a solid
                    // colour with alpha below 255, or #00 alpha in the text form.
                    if (this.LinearScaleBar.Background == null)
                    {
                        isTransparent = true;
                    }
                    else if (this.LinearScaleBar.Background is SolidColorBrush bac)
                    {
                        isTransparent = bac.Color.A < 255;
                    }
                    else
                    {
                        var text = this.LinearScaleBar.Background.ToString().ToLowerInvariant();
                        isTransparent = (text.Length > 7) && text.StartsWith("#00");
                    }

                    if (isTransparent)
                    {
                        this.LayoutGrid.OpacityMask = null;
                        return;
                    }

                    // The grid is now visible only where the frame's visual has alpha, which trims
                    // everything to the rounded shape.
                    this.LayoutGrid.OpacityMask = new VisualBrush { Visual = this.LinearScaleBarClippingFrame };
                }
            }
        }

        /// <summary>
        /// After the bar is updated, each RoundedLinearPointer is refreshed, because its length and
        /// clip depend on this scale's bar width and stroke.
        /// </summary>
        public void Refresh()
        {
            if (this.TemplateApplied)
            {
                UpdateParts(this.ScaleBarBorderBrush, this.ScaleBarBorderThickness, this.CornerRadius);
                // ToArray takes a snapshot, so the loop does not walk the Pointers collection
                // while refreshes run.
                var pointers = this.Pointers.OfType<RoundedLinearPointer>().ToArray();
                Array.ForEach(pointers, p =>
                {
                    p.Refresh();
                });
            }
        }

        /// <summary>
        /// Removes the same eight watches that OnApplyTemplate registered, including the one on the
        /// ancestor gauge's EmptyBarBrush.
        /// </summary>
        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            DependencyObjectHelper.UnregisterPropertyChangedCallback(this, MinimumProperty, OnObservedPropertyChanged);
            DependencyObjectHelper.UnregisterPropertyChangedCallback(this, MaximumProperty, OnObservedPropertyChanged);
            DependencyObjectHelper.UnregisterPropertyChangedCallback(this, ScaleBarSizeProperty, OnObservedPropertyChanged);
            DependencyObjectHelper.UnregisterPropertyChangedCallback(this, ScaleBarLengthProperty, OnObservedPropertyChanged);
            DependencyObjectHelper.UnregisterPropertyChangedCallback(this, ScaleBarStrokeProperty, OnObservedPropertyChanged);
            DependencyObjectHelper.UnregisterPropertyChangedCallback(this, ScaleBarBorderBrushProperty, OnObservedPropertyChanged);
            DependencyObjectHelper.UnregisterPropertyChangedCallback(this, ScaleBarBorderThicknessProperty, OnObservedPropertyChanged);
            DependencyObjectHelper.UnregisterPropertyChangedCallback(UIHelpers.TryFindParent<SfLinearGauge>(this), SfGauge.EmptyBarBrushProperty, OnObservedPropertyChanged);
        }

        /// <summary>
        /// A new size changes the base scale's bar width and height, which the added Borders and
        /// the pointers copy.
        /// </summary>
        protected virtual void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Refresh();
        }

        protected virtual void OnObservedPropertyChanged(object sender, EventArgs e)
        {
            this.Refresh();
        }
    }
}
