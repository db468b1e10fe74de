/*
 * A horizontally scrolling text ticker: a TextBlock inside a template canvas is moved by the first
 * DoubleAnimation of a template storyboard. The text comes from Text, or, when Source is bound,
 * from the binding path looked up in the runtime page's screen data context, either as one value
 * or as a list column joined with separators. Changes to Source, Column, Text, Rate or Direction,
 * and resizes of the canvas, all go through UpdateAnimationDetails, which sets From, To and
 * Duration again and restarts a running storyboard at the same point in its cycle.
 * InitializeTemplate must run before any of this, because it fetches the storyboard and canvas;
 * OnLoaded then sizes the canvas, aligns the text and calls Start.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Obdenix.Common.Logging;
using Obdenix.Controls.Helpers;

namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// The generic argument makes BaseControl a TextBlock; its Text is the scrolling string and its
    /// font properties drive the width measurement.
    /// </summary>
    public class ObdenixTextTicker : ObdenixFontBasedControl<TextBlock>
    {
        #region Dependency properties

        /// <summary>
        /// The value of Source is never read; only the path of its binding expression is used by
        /// GetTextOrCreateFromBinding, so a binding, not a plain value, is what selects the text.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source", typeof(object), typeof(ObdenixTextTicker), new PropertyMetadata(null, OnSourcePropertyChanged));

        public object Source
        {
            get { return GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixTextTicker)d).OnSourceChanged(e.OldValue, e.NewValue);
        }

        protected virtual void OnSourceChanged(object oldValue, object newValue)
        {
            // Changes made before the template is applied are skipped here; InitializeTemplate
            // reads the current values when it runs.
            if (TemplateApplied)
            {
                UpdateText(GetTextOrCreateFromBinding());
            }
        }

        #endregion Dependency properties

        #region Dependency properties

        /// <summary>
        /// When Column is empty and the bound list has columns, GetTextOrCreateFromBinding writes
        /// the first column's name back into this property, which raises OnColumnChanged once more
        /// with a non-empty value.
        /// </summary>
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.Register(
            "Column", typeof(object), typeof(ObdenixTextTicker), new PropertyMetadata(null, OnColumnPropertyChanged));

        public object Column
        {
            get { return GetValue(ColumnProperty); }
            set { SetValue(ColumnProperty, value); }
        }

        private static void OnColumnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixTextTicker)d).OnColumnChanged(e.OldValue, e.NewValue);
        }

        protected virtual void OnColumnChanged(object oldValue, object newValue)
        {
            if (TemplateApplied)
            {
                UpdateText(GetTextOrCreateFromBinding());
            }
        }
        #endregion Dependency properties

        #region Dependency properties

        /// <summary>
        /// Text is used only when Source has no binding, but OnTextChanged passes the new value
        /// straight to UpdateText either way.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(ObdenixTextTicker), new PropertyMetadata("Add your headlines here!", OnTextPropertyChanged));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixTextTicker)d).OnTextChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnTextChanged(string oldValue, string newValue)
        {
            if (TemplateApplied)
            {
                UpdateText(newValue);
            }
        }

        #endregion Dependency properties
        #region Dependency properties

        /// <summary>
        /// Font names one of the parent ScreenView's styles; it has no change callback and is read
        /// only in InitializeTemplate.
        /// </summary>
        public static readonly DependencyProperty FontProperty = DependencyProperty.Register(
           "Font", typeof(string), typeof(ObdenixTextTicker), new PropertyMetadata(null));

        public string Font
        {
            get { return (string)GetValue(FontProperty); }
            set { SetValue(FontProperty, value); }
        }

        #endregion Dependency properties

        #region Dependency properties

        /// <summary>
        /// Rate is the scroll speed in layout units per second; the default of 60 is used in the
        /// duration formula of UpdateAnimationDetails.
        /// </summary>
        public static readonly DependencyProperty RateProperty = DependencyProperty.Register(
            "Rate", typeof(double), typeof(ObdenixTextTicker), new PropertyMetadata(60d, OnRatePropertyChanged));

        public double Rate
        {
            get { return (double)GetValue(RateProperty); }
            set { SetValue(RateProperty, value); }
        }

        private static void OnRatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixTextTicker)d).OnRateChanged((double)e.OldValue, (double)e.NewValue);
        }

        protected virtual void OnRateChanged(double oldValue, double newValue)
        {
            if (TemplateApplied)
            {
                UpdateRate(newValue);
            }
        }

        #endregion Dependency properties

        #region Dependency properties

        /// <summary>
        /// This field registers the property named Direction; Left is the default.
        /// </summary>
        public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register(
            "Direction", typeof(ObdenixTextTickerDirections), typeof(ObdenixTextTicker), new PropertyMetadata(ObdenixTextTickerDirections.Left, OnDirectionPropertyChanged));

        public ObdenixTextTickerDirections Direction
        {
            get { return (ObdenixTextTickerDirections)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }

        private static void OnDirectionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixTextTicker)d).OnDirectionChanged((ObdenixTextTickerDirections)e.OldValue, (ObdenixTextTickerDirections)e.NewValue);
        }

        protected virtual void OnDirectionChanged(ObdenixTextTickerDirections oldValue, ObdenixTextTickerDirections newValue)
        {
            if (TemplateApplied)
            {
                UpdateDirection(newValue);
            }
        }

        #endregion Dependency properties

        #region Properties

        public bool IsStarted { get; private set; }

        public bool IsPaused { get; private set; }

        #endregion Properties

        #region Private properties

        /// <summary>
        /// Both parts are used without null checks in UpdateText, UpdateRate, UpdateDirection and
        /// UpdateAnimationDetails, so the template has to supply them, with a DoubleAnimation as
        /// the storyboard's first child.
        /// </summary>
        protected Storyboard ContentStoryboard { get; set; }

        protected Canvas ContentCanvas { get; set; }

        #endregion Private properties

        #region Constructors

        public ObdenixTextTicker()
        {
            DefaultStyleKey = typeof(ObdenixTextTicker);
        }

        #endregion Constructors

        #region Public methods

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            // The as-casts yield null when a part is missing or has another type.
            ContentStoryboard = GetTemplateChild("ContentStoryboard") as Storyboard;
            ContentCanvas = GetTemplateChild("ContentCanvas") as Canvas;

            // Set the style of the base control.
            ScreenView screen = this.GetParent<ScreenView>();
            // Uses the style named by Font when the screen has one, otherwise the one named
            // "default"; First throws if neither exists. For example, a Font of "Headline" with no
            // such style falls back to "default".
            BaseControl.Style = screen.Styles.First(f => f.Name == (screen.Styles.Any(i => i.Name == this.Font) ? this.Font : "default")).Style;

            // Try to make it smoother.
            BaseControl.CacheMode = new BitmapCache();

            // The handler is added here rather than in the constructor, so Start runs only after
            // the template parts are known.
            Loaded += OnLoaded;

            UpdateText(GetTextOrCreateFromBinding());
        }

        protected virtual void UpdateText(string text)
        {
            // The travel distance and duration depend on the measured text width, so every text
            // change recomputes the animation.
            BaseControl.Text = text;

            UpdateAnimationDetails(ContentCanvas.ActualWidth);
        }

        /// <summary>
        /// The argument is not used; UpdateAnimationDetails reads Rate, which already holds the new
        /// value when this callback runs.
        /// </summary>
        protected virtual void UpdateRate(double rate)
        {
            UpdateAnimationDetails(ContentCanvas.ActualWidth);
        }

        /// <summary>
        /// As with UpdateRate, the new Direction is read from the property inside
        /// UpdateAnimationDetails.
        /// </summary>
        protected virtual void UpdateDirection(ObdenixTextTickerDirections direction)
        {
            UpdateAnimationDetails(ContentCanvas.ActualWidth);
        }

        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Subscribing only after loading means the first alignment and sizing happen here;
            // later resizes go through OnContentCanvasSizeChanged.
            ContentCanvas.SizeChanged += OnContentCanvasSizeChanged;

            // If no fixed width is set, adjust it to the width of the base control.
            if (ContentCanvas.ActualWidth == 0 && double.IsNaN(ContentCanvas.Width))
            {
                // Only a canvas with no laid-out width and an auto (NaN) Width takes the text's
                // width, so an explicit or already measured width is kept.
                ContentCanvas.Width = BaseControl.ActualWidth;
            }

            // If no fixed height is set, adjust it to the height of the base control.
            if (ContentCanvas.ActualHeight == 0 && double.IsNaN(ContentCanvas.Height))
            {
                ContentCanvas.Height = BaseControl.ActualHeight;
            }

            // The canvas shows the control's Background behind the moving text.
            ContentCanvas.Background = Background;

            // Adjust the top to make it vertically aligned in the content canvas.
            VerticallyAlignContent(ContentCanvas.ActualHeight);

            Start();
        }

        /// <summary>
        /// The new size from the event is used directly, so the recalculation does not depend on
        /// whether ActualWidth has been updated yet.
        /// </summary>
        protected virtual void OnContentCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Adjust the top to make it vertically aligned in the content canvas.
            VerticallyAlignContent(e.NewSize.Height);

            // Animation has to be restarted.
            UpdateAnimationDetails(e.NewSize.Width);
        }

        public void Start()
        {
            // Without a storyboard, or when already running, Start does nothing. It recomputes the
            // details first; at that point IsStarted is false, so UpdateAnimationDetails does not
            // stop and restart it again.
            if (ContentStoryboard != null && !IsStarted)
            {
                UpdateAnimationDetails(ContentCanvas.ActualWidth);

                ContentStoryboard.Begin();
                IsStarted = true;
            }
        }

        public void Pause()
        {
            // Pausing only applies to a started, unpaused ticker.
            if (IsStarted && !IsPaused && ContentStoryboard != null)
            {
                ContentStoryboard.Pause();
                IsPaused = true;
            }
        }

        public void Resume()
        {
            // Resume checks only IsPaused, not IsStarted.
            if (IsPaused && ContentStoryboard != null)
            {
                ContentStoryboard.Resume();
                IsPaused = false;
            }
        }

        public void Stop()
        {
            // Stop clears IsStarted but leaves IsPaused as it was.
            if (ContentStoryboard != null && IsStarted)
            {
                ContentStoryboard.Stop();
                IsStarted = false;
            }
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Returns Text (or an empty string) when Source is unbound. Otherwise it reads the bound
        /// path from the data context and returns "BINDING ERROR" when the lookup throws, when the
        /// list lacks the column, or when a single value is null or whitespace.
        /// </summary>
        private string GetTextOrCreateFromBinding()
        {
            var bindingExpression = GetBindingExpression(SourceProperty);
            if (bindingExpression != null)
            {
                try
                {
                    var sourceBindingPath = bindingExpression.ParentBinding.Path.Path;
                    // The data context is indexed by the binding's path string; any exception from
                    // here on is logged and ends in the error text.
                    var value = RuntimePage.Current.GetScreensDataContext()[sourceBindingPath];

                    var le = value as ListElement;
                    if (le != null)
                    {
                        var text = new System.Text.StringBuilder();

                        // For example, a list with columns Title and Date and an empty Column sets
                        // Column to "Title".
                        if (string.IsNullOrEmpty(Column as string) && le.Columns.Count > 0)
                        {
                            Column = le.Columns.First().Name;
                        }

                        if (le.Columns.Any(c => c.Name.Equals(Column)))
                        {
                            // Cast throws if an item is not an ObjectElement; the catch below
                            // turns that into the error text.
                            foreach (ObjectElement oe in le.Items.Cast<ObjectElement>())
                            {
                                // When an item has no property with the column's name,
                                // FirstOrDefault gives null and reading Value throws, which also
                                // ends in the error text.
                                var t = oe.Properties.FirstOrDefault(p => p.Name.Equals(Column)).Value?.ToString();
                                // Blank values are skipped, so no empty segment appears between
                                // separators.
                                if (!t.IsNullOrWhiteSpace())
                                {
                                    text.Append(t);
                                    text.Append("  ***  ");
                                }
                            }

                            // TrimEnd with a char array removes every trailing space and asterisk,
                            // so "A  ***  B  ***  " becomes "A  ***  B"; an empty list gives an
                            // empty string.
                            return text.ToString().TrimEnd("  ***  ".ToCharArray());
                        }
                    }
                    else
                    {
                        // Any non-list element is read through its Value; a null result falls
                        // through to the error text.
                        var text = value.Value?.ToString();
                        if (!text.IsNullOrWhiteSpace())
                        {
                            return text;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }

                return "BINDING ERROR";
            }
            else
            {
                return Text ?? string.Empty;
            }
        }

        /// <summary>
        /// Sets the text's Canvas.Top from its VerticalAlignment, with Stretch treated as Center.
        /// For a canvas 100 high and text 40 high, Center gives 30 and Bottom gives 60; when the
        /// text is taller than the canvas, Center and Bottom leave Top unchanged.
        /// </summary>
        private void VerticallyAlignContent(double height)
        {
            var baseHeight = BaseControl.ActualHeight;
            switch (BaseControl.VerticalAlignment)
            {
                case VerticalAlignment.Stretch:
                case VerticalAlignment.Center:
                    if (height > baseHeight)
                    {
                        Canvas.SetTop(BaseControl, (height - baseHeight) / 2);
                    }
                    break;
                case VerticalAlignment.Top:
                    Canvas.SetTop(BaseControl, 0);
                    break;
                case VerticalAlignment.Bottom:
                    if (height > baseHeight)
                    {
                        Canvas.SetTop(BaseControl, height - baseHeight);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// holderLength is the canvas width. If the storyboard's first child is not a
        /// DoubleAnimation nothing is changed, and an empty Children collection makes First throw.
        /// </summary>
        private void UpdateAnimationDetails(double holderLength)
        {
            // Could be that measuring the size while something is locking the UI leads to wrong values.
            var size = TextSizeHelper.Calculate(BaseControl.Text, BaseControl.FontFamily, BaseControl.FontStyle, BaseControl.FontWeight, BaseControl.FontSize);
            double textLength = size.Width;

            if (ContentStoryboard.Children.First() is DoubleAnimation textPositionAnimation)
            {
                // Remember if it should restart or not.
                bool isStarted = false;
                TimeSpan? currentTime = null;
                if (IsStarted)
                {
                    // The elapsed time is read before Stop, because stopping resets the
                    // storyboard's clock.
                    currentTime = ContentStoryboard.GetCurrentTime();
                    Stop();
                    isStarted = true;
                }

                double from = 0;
                double to = 0;
                double seconds = 0;

                // A Direction other than Left or Right leaves From, To and the duration at zero.
                switch (Direction)
                {
                    case ObdenixTextTickerDirections.Left:
                        from = holderLength;
                        to = (-1) * textLength;
                        // The text travels the full canvas width plus its own width at Rate units
                        // per second. For example, a 600 wide canvas, 400 wide text and Rate 60
                        // give (600 + 400) / 60, about 16.7 seconds per pass. A Rate of zero makes
                        // this infinite, and the duration then becomes Forever so the text stays still.
                        seconds = (double)(holderLength + textLength) / Rate;
                        break;

                    case ObdenixTextTickerDirections.Right:
                        // Moving right, the text starts fully hidden left of the canvas at minus
                        // its width and ends just past the right edge.
                        from = (-1) * textLength;
                        to = holderLength;
                        seconds = (holderLength + textLength) / Rate;
                        break;

                    default:
                        break;
                }

                // A Rate of zero gives an infinite or NaN number of seconds (NaN when both lengths
                // are also zero), which is mapped to TimeSpan.MaxValue and then to
                // Duration.Forever.
                var timespan = double.IsInfinity(seconds) || double.IsNaN(seconds) ? TimeSpan.MaxValue : TimeSpan.FromSeconds(seconds);
                textPositionAnimation.From = from;
                textPositionAnimation.To = to;
                textPositionAnimation.Duration = timespan == TimeSpan.MaxValue ? Duration.Forever : new Duration(timespan);

                if (isStarted)
                {
                    var durationTimeSpan = textPositionAnimation.Duration.HasTimeSpan ? (TimeSpan?)textPositionAnimation.Duration.TimeSpan : null;
                    // The old elapsed time is wrapped into the new duration to keep the text
                    // roughly in place. For example, 20 seconds elapsed with a new duration of
                    // 16.7 seeks to about 3.3 seconds; with a Forever duration the divisor is 1.
                    TimeSpan? currentTimeInMillisecondsWithRemainder = TimeSpan.FromSeconds(currentTime?.TotalSeconds % (durationTimeSpan?.TotalSeconds ?? 1) ?? 0);
                    // Start calls UpdateAnimationDetails again while IsStarted is false, so it
                    // recomputes the same values and begins the storyboard without recursing
                    // further.
                    Start();
                    if (currentTimeInMillisecondsWithRemainder != null &&
                        currentTimeInMillisecondsWithRemainder != TimeSpan.Zero &&
                        currentTimeInMillisecondsWithRemainder < timespan)
                    {
                        // A zero offset is skipped, and the seek happens only after Begin so it
                        // applies to the new run.
                        ContentStoryboard.SeekAlignedToLastTick(currentTimeInMillisecondsWithRemainder.Value);
                    }
                }
            }
        }

        #endregion Private methods
    }
}
