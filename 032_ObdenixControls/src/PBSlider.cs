/*
 * Slider that adds a header, an optional value label beside the track, configurable bar, tick and
 * knob brushes, and a knob size set by an integer level. OnApplyTemplate looks up the named
 * template parts, then sizes the thumb and the value column. Property callbacks and the Minimum
 * and Maximum overrides repeat those steps later, and each step returns or skips while its parts
 * are still null. Size changes of the slider itself and of the RootBox grid both run
 * UpdateMainboxSize, which stretches MainBox along the slider's orientation in proportion to
 * RootBox.
 */
using Obdenix.Controls.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Obdenix.Controls
{
    public class PBSlider : Slider, IIsTabable
    {
        #region Public Properties

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set
            {
                SetValue(HeaderProperty, value);
            }
        }

        /// <summary>
        /// Null by default, so no header text is set unless a value is given.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            "Header",
            typeof(string),
            typeof(PBSlider),
            new PropertyMetadata(null));

        public ElementPlacement ValuePosition
        {
            get { return (ElementPlacement)GetValue(ValuePositionProperty); }
            set
            {
                SetValue(ValuePositionProperty, value);
            }
        }

        /// <summary>
        /// None by default, which leaves both side columns on Auto; every change re-runs
        /// UpdateValueStyle.
        /// </summary>
        public static readonly DependencyProperty ValuePositionProperty = DependencyProperty.Register(
            "ValuePosition",
            typeof(ElementPlacement),
            typeof(PBSlider),
            new PropertyMetadata(ElementPlacement.None, OnValuePositionPropertyChanged));

        private static void OnValuePositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PBSlider)d).OnValuePositionChanged((ElementPlacement)e.OldValue, (ElementPlacement)e.NewValue);
        }

        protected virtual void OnValuePositionChanged(ElementPlacement oldValue, ElementPlacement newValue)
        {
            UpdateValueStyle();
        }

        public Style ValueStyle
        {
            get { return (Style)GetValue(ValueStyleProperty); }
            set
            {
                SetValue(ValueStyleProperty, value);
            }
        }

        /// <summary>
        /// Any change, including clearing it, re-runs UpdateValueStyle, because the style decides
        /// which font is used to measure the value text.
        /// </summary>
        public static readonly DependencyProperty ValueStyleProperty = DependencyProperty.Register(
            "ValueStyle",
            typeof(Style),
            typeof(PBSlider),
            new PropertyMetadata(null, (d, e) => ((PBSlider)d).UpdateValueStyle()));

        /// <summary>
        /// The value column is sized from the text of Minimum and Maximum, so a new bound can
        /// change its width.
        /// </summary>
        protected override void OnMinimumChanged(double oldMinimum, double newMinimum)
        {
            base.OnMinimumChanged(oldMinimum, newMinimum);
            UpdateValueStyle();
        }

        protected override void OnMaximumChanged(double oldMaximum, double newMaximum)
        {
            base.OnMaximumChanged(oldMaximum, newMaximum);
            UpdateValueStyle();
        }


        public Brush KnobColor
        {
            get { return (Brush)GetValue(KnobColorProperty); }
            set
            {
                SetValue(KnobColorProperty, value);
            }
        }

        public static readonly DependencyProperty KnobColorProperty = DependencyProperty.Register(
            "KnobColor",
            typeof(Brush),
            typeof(PBSlider),
            new PropertyMetadata(SystemColors.HighlightBrush));

        public int KnobLevel
        {
            get { return (int)GetValue(KnobLevelProperty); }
            set
            {
                SetValue(KnobLevelProperty, value);
            }
        }

        /// <summary>
        /// Starts at 1, the smallest knob; levels of zero or below are ignored by UpdateThumb and
        /// keep the current size.
        /// </summary>
        public static readonly DependencyProperty KnobLevelProperty = DependencyProperty.Register(
            "KnobLevel",
            typeof(int),
            typeof(PBSlider),
            new PropertyMetadata(1, OnKnobLevelPropertyChanged));

        private static void OnKnobLevelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PBSlider)d).OnKnobLevelChanged((int)e.OldValue, (int)e.NewValue);
        }

        protected virtual void OnKnobLevelChanged(int oldValue, int newValue)
        {
            UpdateThumb(newValue);
        }


        public Brush EmptyBarColor
        {
            get { return (Brush)GetValue(EmptyBarColorProperty); }
            set
            {
                SetValue(EmptyBarColorProperty, value);
            }
        }

        public static readonly DependencyProperty EmptyBarColorProperty = DependencyProperty.Register(
            "EmptyBarColor",
            typeof(Brush),
            typeof(PBSlider),
            new PropertyMetadata(SystemColors.ControlDarkBrush));

        public Brush FilledBarColor
        {
            get { return (Brush)GetValue(FilledBarColorProperty); }
            set
            {
                SetValue(FilledBarColorProperty, value);
            }
        }

        public static readonly DependencyProperty FilledBarColorProperty = DependencyProperty.Register(
            "FilledBarColor",
            typeof(Brush),
            typeof(PBSlider),
            new PropertyMetadata(SystemColors.HighlightBrush));

        public Brush TicksColor
        {
            get { return (Brush)GetValue(TicksColorProperty); }
            set
            {
                SetValue(TicksColorProperty, value);
            }
        }

        public static readonly DependencyProperty TicksColorProperty = DependencyProperty.Register(
            "TicksColor",
            typeof(Brush),
            typeof(PBSlider),
            new PropertyMetadata(SystemColors.ControlLightBrush));

        protected Grid LayoutRoot { get; set; }

        protected Grid Mainbox { get; set; }

        protected Grid Rootbox { get; set; }

        protected Thumb Thumb { get; set; }

        protected TickBar TopTick { get; set; }

        protected TickBar BottomTick { get; set; }

        protected TextBlock LeftValueBox { get; set; }

        #endregion

        #region Constructors

        public PBSlider()
        {
            DefaultStyleKey = typeof(PBSlider);

            // Attached in the constructor for the life of the control; the RootBox handler is
            // instead moved on every template application.
            SizeChanged += OnSizeChanged;
        }

        #endregion

        #region Public Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Detaches from the previous RootBox before the parts are looked up again, so a
            // replaced template no longer drives the size update.
            if (Rootbox != null)
            {
                Rootbox.SizeChanged -= OnRootboxSizeChanged;
            }

            LayoutRoot = GetTemplateChild("LayoutRoot") as Grid;
            Mainbox = GetTemplateChild("MainBox") as Grid;
            Rootbox = GetTemplateChild("RootBox") as Grid;
            Thumb = GetTemplateChild("Thumb") as Thumb;
            TopTick = GetTemplateChild("TopTick") as TickBar;
            BottomTick = GetTemplateChild("BottomTick") as TickBar;
            LeftValueBox = GetTemplateChild("LeftValueBox") as TextBlock;

            if (Rootbox != null)
            {
                Rootbox.SizeChanged += OnRootboxSizeChanged;
            }

            // Both calls are needed here because property changes made before the template existed
            // found no parts to update.
            UpdateThumb(KnobLevel);
            UpdateValueStyle();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The knob is kept square and grows by 4 per level from 10 at level 1; for example level 3
        /// gives 10 + 2 * 4 = 18 for both width and height.
        /// </summary>
        protected virtual void UpdateThumb(int knobLevel)
        {
            if (Thumb != null && knobLevel > 0)
            {
                if (knobLevel > 1)
                {
                    Thumb.Height = Thumb.Width = 10 + ((knobLevel - 1) * 4);
                }
                else
                {
                    Thumb.Height = Thumb.Width = 10;
                }
            }
        }

        /// <summary>
        /// Returns until LeftValueBox exists; after that it uses LayoutRoot's columns 0 and 2,
        /// column 0 holding the value for Left and column 2 for Right.
        /// </summary>
        protected virtual void UpdateValueStyle()
        {
            if (LeftValueBox == null)
            {
                return;
            }

            // The width is taken from the wider of the Minimum and Maximum texts, so the column
            // stays the same size while the value moves between them.
            if (ValuePosition == ElementPlacement.Left || ValuePosition == ElementPlacement.Right)
            {
                //  Determine the max width by comparing the max input and min input values
                string minWidth = Minimum.ToString();
                string maxWidth = Maximum.ToString();
                double widht = 0;

                // With a ValueStyle set the text is measured in LeftValueBox's own font, which
                // that style may change; otherwise the slider's font is used.
                if (ValueStyle != null)
                {
                    var minSize = TextSizeHelper.Calculate(minWidth, LeftValueBox.FontFamily, LeftValueBox.FontStyle, LeftValueBox.FontWeight, LeftValueBox.FontSize);
                    var maxSize = TextSizeHelper.Calculate(maxWidth, LeftValueBox.FontFamily, LeftValueBox.FontStyle, LeftValueBox.FontWeight, LeftValueBox.FontSize);
                    widht = Math.Max(minSize.Width, maxSize.Width);
                }
                else
                {
                    var minSize = TextSizeHelper.Calculate(minWidth, this.FontFamily, this.FontStyle, this.FontWeight, this.FontSize);
                    var maxSize = TextSizeHelper.Calculate(maxWidth, this.FontFamily, this.FontStyle, this.FontWeight, this.FontSize);
                    widht = Math.Max(minSize.Width, maxSize.Width);
                }

                // Adds 2 percent and rounds up; a measured 49.3 becomes 50.286 and then 51.
                widht = Math.Ceiling(widht * 1.02);

                // The chosen side gets the fixed width and the other side goes back to Auto.
                if (ValuePosition == ElementPlacement.Left)
                {
                    LayoutRoot.ColumnDefinitions[0].Width = new GridLength(widht);
                    LayoutRoot.ColumnDefinitions[2].Width = GridLength.Auto;
                }
                else
                {
                    LayoutRoot.ColumnDefinitions[0].Width = GridLength.Auto;
                    LayoutRoot.ColumnDefinitions[2].Width = new GridLength(widht);
                }
            }
            else
            {
                // For None or any other placement both side columns are sized to their content.
                LayoutRoot.ColumnDefinitions[0].Width = GridLength.Auto;
                LayoutRoot.ColumnDefinitions[2].Width = GridLength.Auto;
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateMainboxSize();
        }

        private void OnRootboxSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateMainboxSize();
        }

        /// <summary>
        /// Requires both RootBox and MainBox. The length of MainBox along the orientation is scaled
        /// by the ratio of RootBox's length to its thickness.
        /// </summary>
        protected virtual void UpdateMainboxSize()
        {
            if (Rootbox == null || Mainbox == null)
            {
                return;
            }

            if (Orientation == Orientation.Horizontal)
            {
                // A third of the slider's height, rounded, is the smallest RootBox height
                // accepted; a RootBox height that is zero, lower, infinite or not a number is
                // replaced by MinHeight, which is first set to that third if it is still zero.
                double minHeight = Math.Round(ActualHeight / 3.0);
                double height = 0.0;

                if (Rootbox.ActualHeight == 0.0 || Rootbox.ActualHeight < minHeight || Double.IsInfinity(Rootbox.ActualHeight) || Double.IsNaN(Rootbox.ActualHeight))
                {
                    if (this.MinHeight == 0.0)
                    {
                        this.MinHeight = minHeight;
                    }

                    height = this.MinHeight;
                }
                else
                {
                    height = Rootbox.ActualHeight;
                }

                // A zero MinHeight from a slider that has no height yet would divide by zero
                // below, so the update stops here.
                if (height <= 0.0)
                {
                    return;
                }

                // Keeps MainBox in RootBox's proportion: with RootBox at 300 by 45 and MainBox 30
                // high, the width becomes round(300 / 45 * 30) = 200.
                double width = Math.Round(Rootbox.ActualWidth / height * Mainbox.ActualHeight);

                // Only a different value is assigned, since each assignment can resize the layout
                // and bring this method back through a SizeChanged handler.
                if (Mainbox.Width != width)
                {
                    Mainbox.Width = width;
                }
            }
            else
            {
                // Vertical sliders use the same rules with width and height swapped, a third of
                // ActualWidth being the smallest RootBox width accepted.
                double minWidth = Math.Round(ActualWidth / 3.0);
                double width = 0.0;

                if (Rootbox.ActualWidth == 0.0 || Rootbox.ActualWidth < minWidth || Double.IsInfinity(Rootbox.ActualWidth) || Double.IsNaN(Rootbox.ActualWidth))
                {
                    if (this.MinWidth == 0.0)
                    {
                        this.MinWidth = minWidth;
                    }

                    width = this.MinWidth;
                }
                else
                {
                    width = Rootbox.ActualWidth;
                }

                if (width <= 0.0)
                {
                    return;
                }

                double height = Math.Round(Rootbox.ActualHeight / width * Mainbox.ActualWidth);

                if (Mainbox.Height != height)
                {
                    Mainbox.Height = height;
                }
            }
        }
        #endregion

        #region IIsTabable Implementaion

        /// <summary>
        /// Returns the control whose template contains this slider, or null when there is none or
        /// it is not a Control.
        /// </summary>
        public Control GetTabControl()
        {
            return TemplatedParent as Control;
        }

        #endregion
    }
}
