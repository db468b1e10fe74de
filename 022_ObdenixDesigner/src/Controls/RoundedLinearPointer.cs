/*
 * Renders a Syncfusion linear gauge pointer as a filled rectangle with rounded corners, and sizes
 * and positions it by hand inside the scale bar. It writes the base pointer's non-public layout
 * values through reflection handles that the static constructor resolves once. UpdateParts does
 * all the work. Refresh calls it only after OnApplyTemplate has run, and it is reached from size
 * changes, from changes to its own properties, from four watched base properties and from
 * RoundedLinearScale.Refresh. The Loaded and Unloaded handlers remove those four watches and add
 * them back, using _callbacksRemoved to avoid adding them twice.
 */
using Obdenix.Controls.Helpers;
using Syncfusion.UI.Xaml.Gauges;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    internal class RoundedLinearPointer : LinearPointer
    {
        /// <summary>
        /// Reflection handles to non-public members of LinearPointer and LinearScale, shared by all
        /// instances. UpdateParts reads the scale bar width and orientation through them and writes
        /// the pointer's length, offsets and margin.
        /// </summary>
        private static PropertyInfo _piSymbol;
        private static PropertyInfo _piOrientation;
        private static PropertyInfo _piPointerTop;
        private static PropertyInfo _piPointerLeft;
        private static PropertyInfo _piPointerMargin;
        private static PropertyInfo _piScaleBarWidth;
        private static PropertyInfo _piBarPointerWidth;
        /// <summary>
        /// True only between an Unloaded and the next Loaded. The first Loaded after
        /// OnApplyTemplate finds it false, so the callbacks that method registered are not added a
        /// second time.
        /// </summary>
        private bool _callbacksRemoved;

        /// <summary>
        /// Radius in pixels, used as both RadiusX and RadiusY of the pointer rectangle. It also
        /// feeds into the clip radius, and every change triggers Refresh.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(double), typeof(RoundedLinearPointer),
                                            new PropertyMetadata(0d, OnCornerRadiusPropertyChanged));

        public double CornerRadius
        {
            get
            {
                return (double)GetValue(CornerRadiusProperty);
            }
            set
            {
                SetValue(CornerRadiusProperty, value);
            }
        }

        private static void OnCornerRadiusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RoundedLinearPointer)d).OnCornerRadiusChanged((double)e.OldValue, (double)e.NewValue);
        }


        protected virtual void OnCornerRadiusChanged(double oldValue, double newValue)
        {
            this.Refresh();
        }

        public double BarBorderThickness
        {
            get
            {
                return (double)GetValue(BarBorderThicknessProperty);
            }
            set
            {
                SetValue(BarBorderThicknessProperty, value);
            }
        }

        /// <summary>
        /// Thickness of the scale bar's border that the pointer must stay inside. It shortens the
        /// usable bar length twice, once for each end, and sets the pointer's offset along the bar.
        /// Half of it is added to the clip radius.
        /// </summary>
        public static readonly DependencyProperty BarBorderThicknessProperty =
            DependencyProperty.Register("BarBorderThickness", typeof(double), typeof(RoundedLinearPointer),
                                            new PropertyMetadata(0d, OnBarBorderThicknessPropertyChanged));

        private static void OnBarBorderThicknessPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RoundedLinearPointer)d).OnBarBorderThicknessChanged((double)e.OldValue, (double)e.NewValue);
        }

        protected virtual void OnBarBorderThicknessChanged(double oldValue, double newValue)
        {
            this.Refresh();
        }

        /// <summary>
        /// Set at the end of OnApplyTemplate. Property changes made before that only store their
        /// values, and the first UpdateParts call in OnApplyTemplate picks them up.
        /// </summary>
        protected bool TemplateApplied { get; set; }

        static RoundedLinearPointer()
        {
            _piSymbol = typeof(LinearPointer).GetProperty("Symbol", BindingFlags.NonPublic | BindingFlags.Instance);
            _piOrientation = typeof(LinearPointer).GetProperty("Orientation", BindingFlags.NonPublic | BindingFlags.Instance);
            _piPointerTop = typeof(LinearPointer).GetProperty("PointerTop", BindingFlags.NonPublic | BindingFlags.Instance);
            _piPointerLeft = typeof(LinearPointer).GetProperty("PointerLeft", BindingFlags.NonPublic | BindingFlags.Instance);
            _piPointerMargin = typeof(LinearPointer).GetProperty("PointerMargin", BindingFlags.NonPublic | BindingFlags.Instance);
            _piBarPointerWidth = typeof(LinearPointer).GetProperty("BarPointerWidth", BindingFlags.NonPublic | BindingFlags.Instance);
            _piScaleBarWidth = typeof(LinearScale).GetProperty("ScaleBarWidth", BindingFlags.NonPublic | BindingFlags.Instance);
        }

        /// <summary>
        /// Size changes refresh the layout directly. Load and unload add and remove the property
        /// watches.
        /// </summary>
        public RoundedLinearPointer() : base()
        {
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
            this.SizeChanged += OnSizeChanged;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            UpdateParts(this.CornerRadius, this.BarBorderThickness);
            // These callbacks are removed again in OnUnloaded. A pointer that is unloaded and then
            // reloaded gets them back in OnLoaded.
            _callbacksRemoved = false;
            // Value and PointerPositionFactor change the pointer's length or position, and the two
            // stroke properties change its fill, so each one leads to Refresh.
            DependencyObjectHelper.RegisterPropertyChangedCallback(this, PointerPositionFactorProperty, OnObservedPropertyChanged);
            DependencyObjectHelper.RegisterPropertyChangedCallback(this, ValueProperty, OnObservedPropertyChanged);
            DependencyObjectHelper.RegisterPropertyChangedCallback(this, BarPointerStrokeProperty, OnObservedPropertyChanged);
            DependencyObjectHelper.RegisterPropertyChangedCallback(this, BarPointerStrokeThicknessProperty, OnObservedPropertyChanged);
            this.TemplateApplied = true;
        }

        /// <summary>
        /// Styles the template's rectangle and then, once the ancestor LinearScale has a real size,
        /// clips it to the scale's rounded outline and sets its length from the clamped value
        /// range. If the symbol is not a Rectangle, or no LinearScale ancestor is found, the
        /// pointer is left as it is.
        /// </summary>
        protected virtual void UpdateParts(double cornerRadius, double barBorderThickness)
        {
            var symbol = GetRectangle();

            if (symbol != null)
            {
                symbol.RadiusX = cornerRadius;
                symbol.RadiusY = cornerRadius;
                // The rectangle has no outline. It is filled with BarPointerStroke, so that brush
                // sets the colour of the whole bar.
                symbol.StrokeThickness = 0;
                symbol.Fill = this.BarPointerStroke;

                var scale = UIHelpers.TryFindParent<LinearScale>(this);

                if (scale != null)
                {
                    // Before layout the scale measures 0x0. The work is skipped then, and the
                    // SizeChanged refresh that follows layout completes it.
                    if (scale.ActualWidth > 0d && scale.ActualHeight > 0d)
                    {
                        bool isTransparent;

                        // A missing stroke, or a solid colour with alpha below 255, counts as
                        // see-through, and only then is the rounded clip needed.
                        if (scale.ScaleBarStroke == null)
                        {
                            isTransparent = true;
                        }
                        else if (scale.ScaleBarStroke is System.Windows.Media.SolidColorBrush scaleBarStroke)
                        {
                            isTransparent = scaleBarStroke.Color.A < 255;
                        }
                        else
                        {
                            var text = scale.ScaleBarStroke.ToString().ToLowerInvariant();
                            // For other brush types, an #AARRGGBB text form whose alpha byte is 00
                            // counts as transparent.
                            isTransparent = (text.Length > 7) && text.StartsWith("#00");
                        }

                        if (isTransparent)
                        {
                            // The clip covers the whole scale, with corners rounded to the inner
                            // edge of the border. For example, radius 4 and border 2 give corner
                            // radii of 5.
                            var r = new Rect(0d, 0d, scale.ActualWidth, scale.ActualHeight);
                            var i = cornerRadius + barBorderThickness * 0.5;
                            symbol.Clip = new System.Windows.Media.RectangleGeometry(r, i, i);
                        }
                        else
                        {
                            symbol.Clip = null;
                        }

                        // Value and start are clamped to the scale range. For example, with
                        // Minimum 0 and Maximum 100, a Value of 130 becomes 100 and a start of -10
                        // becomes 0.
                        var v = this.Value;
                        var s = this.BarPointerStart;

                        if (this.Value < scale.Minimum)
                        {
                            v = scale.Minimum;
                        }
                        else if (this.Value > scale.Maximum)
                        {
                            v = scale.Maximum;
                        }

                        if (this.BarPointerStart < scale.Minimum)
                        {
                            s = scale.Minimum;
                        }
                        else if (this.BarPointerStart > scale.Maximum)
                        {
                            s = scale.Maximum;
                        }

                        // A bar pointer whose value is below its start is drawn from value to
                        // start, so the length computed below stays positive.
                        if (this.Value < this.BarPointerStart && this.PointerType == LinearPointerType.BarPointer)
                        {
                            var tmp = v;
                            v = s;
                            s = tmp;
                        }

                        var w = (double)_piScaleBarWidth.GetValue(scale);
                        // The border takes space at both ends. For example, a bar width of 200
                        // with border 5 leaves 190.
                        w -= barBorderThickness * 2;

                        // Converts the value span to pixels. For example, v=50, s=0, range 0..100
                        // and w=190 give a pointer length of 95.
                        var bpw = ((v - s) * w) / (scale.Maximum - scale.Minimum);

                        _piBarPointerWidth.SetValue(this, bpw);

                        var orientation = (Orientation)_piOrientation.GetValue(this);

                        // The pointer is moved in by the border thickness along the bar's axis
                        // only: left when horizontal, top when vertical.
                        _piPointerTop.SetValue(this, orientation == Orientation.Horizontal ? (double)0 : barBorderThickness);
                        _piPointerLeft.SetValue(this, orientation == Orientation.Horizontal ? barBorderThickness : (double)0);
                        // The margin is zeroed so that the offsets above alone decide where the
                        // pointer sits.
                        _piPointerMargin.SetValue(this, new Thickness(0));
                    }
                }
            }
        }

        public void Refresh()
        {
            if (this.TemplateApplied)
            {
                UpdateParts(this.CornerRadius, this.BarBorderThickness);
            }
        }

        /// <summary>
        /// Removes the four watches so that an unloaded pointer no longer reacts to value or stroke
        /// changes, and marks them for OnLoaded to restore.
        /// </summary>
        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            DependencyObjectHelper.UnregisterPropertyChangedCallback(this, PointerPositionFactorProperty, OnObservedPropertyChanged);
            DependencyObjectHelper.UnregisterPropertyChangedCallback(this, ValueProperty, OnObservedPropertyChanged);
            DependencyObjectHelper.UnregisterPropertyChangedCallback(this, BarPointerStrokeProperty, OnObservedPropertyChanged);
            DependencyObjectHelper.UnregisterPropertyChangedCallback(this, BarPointerStrokeThicknessProperty, OnObservedPropertyChanged);
            _callbacksRemoved = true;
        }

        /// <summary>
        /// Restores the watches only after an unload. It then refreshes, because the values may
        /// have changed while the pointer was unloaded.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_callbacksRemoved)
            {
                DependencyObjectHelper.RegisterPropertyChangedCallback(this, PointerPositionFactorProperty, OnObservedPropertyChanged);
                DependencyObjectHelper.RegisterPropertyChangedCallback(this, ValueProperty, OnObservedPropertyChanged);
                DependencyObjectHelper.RegisterPropertyChangedCallback(this, BarPointerStrokeProperty, OnObservedPropertyChanged);
                DependencyObjectHelper.RegisterPropertyChangedCallback(this, BarPointerStrokeThicknessProperty, OnObservedPropertyChanged);
                _callbacksRemoved = false;
                this.Refresh();
            }
        }

        protected virtual void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Refresh();
        }

        protected virtual void OnObservedPropertyChanged(object sender, EventArgs e)
        {
            this.Refresh();
        }

        /// <summary>
        /// Returns null when the base pointer's symbol is missing or is some other shape.
        /// </summary>
        private System.Windows.Shapes.Rectangle GetRectangle()
        {
            return _piSymbol.GetValue(this) as System.Windows.Shapes.Rectangle;
        }
    }
}
