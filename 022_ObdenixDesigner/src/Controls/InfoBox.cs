/*
 * A ComboBox restyled as an info balloon that opens on hover. Hovering the template's toggle
 * button switches the icon to its hover brush and starts a delay timer, whose tick opens the
 * drop-down. Opening starts a second timer whose tick closes the drop-down, and closing stops both
 * timers. OnApplyTemplate must run first, because it fetches the template parts that the mouse
 * handlers and PlacePopup use. PlacePopup centers the popup horizontally on the button, above or
 * below it according to PopupPlacement.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace Obdenix.Designer.Controls
{
    #region Types and enums

    /// <summary>
    /// Chooses where PlacePopup puts the balloon: BottomCenter places it below the toggle button,
    /// and every other value places it above.
    /// </summary>
    internal enum InfoBoxPopupPlacement
    {
        BottomCenter,
        TopCenter
    }

    #endregion

    internal class InfoBox : ComboBox
	{
        #region Members - Public (static)

		public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(InfoBox),
        new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(string), typeof(InfoBox),
        new PropertyMetadata("pb_icon_info"));

        public static readonly DependencyProperty IconColorProperty = DependencyProperty.Register("IconColor", typeof(Brush), typeof(InfoBox),
        new PropertyMetadata(Brushes.Black));

        public static readonly DependencyProperty IconColorHoverProperty = DependencyProperty.Register("IconColorHover", typeof(Brush), typeof(InfoBox),
        new PropertyMetadata(Brushes.Black));

        public static readonly DependencyProperty IconWidthProperty = DependencyProperty.Register("IconWidth", typeof(double), typeof(InfoBox),
        new PropertyMetadata(24.0));

        public static readonly DependencyProperty IconHeightProperty = DependencyProperty.Register("IconHeight", typeof(double), typeof(InfoBox),
        new PropertyMetadata(24.0));

        public static readonly DependencyProperty PopupBackgroundProperty = DependencyProperty.Register("PopupBackground", typeof(Brush), typeof(InfoBox),
        new PropertyMetadata(Brushes.White));

        public static readonly DependencyProperty PopupWidthProperty = DependencyProperty.Register("PopupWidth", typeof(double), typeof(InfoBox),
        new PropertyMetadata(200.0));

        public static readonly DependencyProperty PopupPlacementProperty = DependencyProperty.Register("PopupPlacement", typeof(InfoBoxPopupPlacement), typeof(InfoBox),
        new PropertyMetadata(InfoBoxPopupPlacement.BottomCenter));

        /// <summary>
        /// Delay in milliseconds before hovering opens the balloon; values under 50 are replaced by
        /// 1000 when the timer starts.
        /// </summary>
        public static readonly DependencyProperty PopupInitialShowDelayProperty = DependencyProperty.Register("PopupInitialShowDelay", typeof(int), typeof(InfoBox),
        new PropertyMetadata(700));

        /// <summary>
        /// Time in milliseconds the balloon stays open; values under 1000 are replaced by 5000.
        /// </summary>
        public static readonly DependencyProperty PopupShowDurationProperty = DependencyProperty.Register("PopupShowDuration", typeof(int), typeof(InfoBox),
        new PropertyMetadata(4000));

        #endregion

        #region Members - Protected (properties)

        /// <summary>
        /// Holds a timer only while a hover delay is running; both its tick and
        /// StopPopupPendingTimer set it back to null.
        /// </summary>
        protected DispatcherTimer PendingPopupTimer { get; set; }

        /// <summary>
        /// Holds a timer only while the open balloon counts down to closing, and is cleared the
        /// same way.
        /// </summary>
        protected DispatcherTimer ClosingPopupTimer { get; set; }

        protected ToggleButton ToggleButton { get; set; }

        protected Popup Popup { get; set; }

        protected PopupBalloon Balloon { get; set; }

        protected ScrollViewer DropDownScrollViewer { get; set; }

        /// <summary>
        /// Icon brush from before the pointer entered, put back on leave.
        /// </summary>
        protected Brush SavedIconColor { get; set; }

        protected bool TemplateApplied { get; set; }

        #endregion

        #region Constructor

		public InfoBox()
		{
			// Makes style lookup use the theme style keyed by InfoBox instead of the ComboBox
			// style.
			DefaultStyleKey = typeof(InfoBox);
        }

        #endregion

        #region Methods - Public (properties)

        public object Content 
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }
        
        public string Icon 
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }
        
        public Brush IconColor 
        {
            get => (Brush)GetValue(IconColorProperty);
            set => SetValue(IconColorProperty, value);
        }

        public Brush IconColorHover 
        {
            get => (Brush)GetValue(IconColorHoverProperty);
            set => SetValue(IconColorHoverProperty, value);
        }

        public double IconWidth 
        {
            get => (double)GetValue(IconWidthProperty);
            set => SetValue(IconWidthProperty, value);
        }
        
        public double IconHeight 
        {
            get => (double)GetValue(IconHeightProperty);
            set => SetValue(IconHeightProperty, value);
        }
        
        public Brush PopupBackground 
        {
            get => (Brush)GetValue(PopupBackgroundProperty);
            set => SetValue(PopupBackgroundProperty, value);
        }

        public double PopupWidth 
        {
            get => (double)GetValue(PopupWidthProperty);
            set => SetValue(PopupWidthProperty, value);
        }

        public InfoBoxPopupPlacement PopupPlacement
        {
            get => (InfoBoxPopupPlacement)GetValue(PopupPlacementProperty);
            set => SetValue(PopupPlacementProperty, value);
        }

        public int PopupInitialShowDelay
        {
            get => (int)GetValue(PopupInitialShowDelayProperty);
            set => SetValue(PopupInitialShowDelayProperty, value);
        }

        public int PopupShowDuration
        {
            get => (int)GetValue(PopupShowDurationProperty);
            set => SetValue(PopupShowDurationProperty, value);
        }

        #endregion

        #region Methods - Public (ComboBox overrides)

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            
            // The template must contain parts named ToggleButton and Popup of these types, because
            // the casts give null otherwise and the next lines dereference them. Balloon and
            // DropDownScrollViewer are needed once PlacePopup runs.
            ToggleButton = GetTemplateChild("ToggleButton") as ToggleButton;
            ToggleButton.MouseEnter += OnToggleButtonMouseEnter;
            ToggleButton.MouseLeave += OnToggleButtonMouseLeave;

            Popup = GetTemplateChild("Popup") as Popup;
            // WPF uses this callback when the popup's Placement is Custom.
            Popup.CustomPopupPlacementCallback = PlacePopup;

            Balloon = GetTemplateChild("Balloon") as PopupBalloon;

            DropDownScrollViewer = GetTemplateChild("DropDownScrollViewer") as ScrollViewer;
            // Limits the drop-down to half the primary screen height, for example 540 on a screen
            // 1080 pixels high.
            MaxDropDownHeight = SystemParameters.PrimaryScreenHeight / 2;

            TemplateApplied = true;
        }

        #endregion

        #region Methods - Protected 

        /// <summary>
        /// Returns one offset relative to the toggle button, with the popup centered horizontally.
        /// In both width cases x = (targetWidth - popupWidth) / 2 + offset.X, so a 200-wide popup
        /// over a 24-wide button gets x = -88 + offset.X.
        /// </summary>
        protected virtual CustomPopupPlacement[] PlacePopup(Size popupSize, Size targetSize, Point offset)
        {
            if (PopupPlacement != InfoBoxPopupPlacement.BottomCenter)
            {
                // When the balloon sits above the button its tail points down, and the larger
                // bottom margin of 19 on the scroll viewer leaves room for the tail.
                Balloon.TailPlacement = PopupBalloonTailPlacement.BottomCenter;

                DropDownScrollViewer.Margin = new Thickness(6, 5, 6, 19);

                if (popupSize.Width > targetSize.Width)
                {
                    double popupWidenessOnOneSide = (popupSize.Width - targetSize.Width) / 2;

                    // Moves the popup up by its full height plus one pixel, so the bottom of the
                    // balloon sits just above the button.
                    var popupOffset = new Point(-popupWidenessOnOneSide + offset.X, -popupSize.Height - offset.Y - 1);

                    return new[] { new CustomPopupPlacement(popupOffset, PopupPrimaryAxis.Vertical) };
                }
                else
                {
                    double popupOffsetValue = (targetSize.Width - popupSize.Width) / 2;

                    var popupOffset = new Point(popupOffsetValue + offset.X, -popupSize.Height - offset.Y - 1);

                    return new[] { new CustomPopupPlacement(popupOffset, PopupPrimaryAxis.Vertical) };
                }
            }

            if (popupSize.Width > targetSize.Width)
            {
                double popupWidenessOnOneSide = (popupSize.Width - targetSize.Width) / 2;

                // Below the button, the popup starts 6 pixels above the button's bottom edge and
                // so overlaps it.
                var popupOffset = new Point(-popupWidenessOnOneSide + offset.X, targetSize.Height + offset.Y - 6);

                return new[] { new CustomPopupPlacement(popupOffset, PopupPrimaryAxis.Vertical) };
            }
            else
            {
                double popupOffsetValue = (targetSize.Width - popupSize.Width) / 2;

                var popupOffset = new Point(popupOffsetValue + offset.X, targetSize.Height + offset.Y - 6);

                return new[] { new CustomPopupPlacement(popupOffset, PopupPrimaryAxis.Vertical) };
            }
        }

        protected virtual void OnToggleButtonMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Saves the current brush so that leaving can restore it; the hover brush shows in the
            // meantime.
            SavedIconColor = IconColor;
            IconColor = IconColorHover;

            // An already open balloon is left to its closing timer, and no new delay is started.
            if (!IsDropDownOpen)
            {
                StartPopupPendingTimer();
            }
        }

        protected virtual void OnToggleButtonMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            IconColor = SavedIconColor;

            // While the balloon is open, leaving does not close it; the closing timer or the user
            // closes it.
            if (!IsDropDownOpen)
            {
                StopPopupPendingTimer();
            }
        }

        protected override void OnDropDownOpened(System.EventArgs e)
        {
            // Both a click and the delay tick open the drop-down through here: any pending delay
            // is dropped and the automatic closing countdown starts.
            StopPopupPendingTimer();
            StartPopupClosingTimer();

            base.OnDropDownOpened(e);
        }

        protected override void OnDropDownClosed(System.EventArgs e)
        {
            // Stopping both timers keeps a late tick from acting after the drop-down has already
            // been closed by hand.
            StopPopupPendingTimer();
            StopPopupClosingTimer();

            base.OnDropDownClosed(e);
        }

        protected virtual void StartPopupPendingTimer()
        {
            int initialShowDelay = PopupInitialShowDelay;

            // For example, 0 or 30 becomes 1000, while the default of 700 is kept.
            if (initialShowDelay < 50)
            {
                initialShowDelay = 1000;
            }

            // A new timer is made for each hover. Its one tick opens the drop-down, which runs
            // OnDropDownOpened and clears this property there, so the cleanup that follows uses
            // null-conditional calls.
            PendingPopupTimer = new DispatcherTimer(DispatcherPriority.Normal);
            PendingPopupTimer.Interval = TimeSpan.FromMilliseconds(initialShowDelay);
            PendingPopupTimer.Tick += (a, b) =>
            {
                IsDropDownOpen = true;

                PendingPopupTimer?.Stop();
                PendingPopupTimer = null;
            };
            PendingPopupTimer.Start();
        }

        protected virtual void StopPopupPendingTimer()
        {
            // When no timer is running this only sets the property to null again.
            PendingPopupTimer?.Stop();
            PendingPopupTimer = null;
        }

        protected virtual void StartPopupClosingTimer()
        {
            int pupShowDuration = PopupShowDuration;

            // For example, 500 becomes 5000, while the default of 4000 is kept.
            if (pupShowDuration < 1000)
            {
                pupShowDuration = 5000;
            }

            ClosingPopupTimer = new DispatcherTimer(DispatcherPriority.Normal);
            ClosingPopupTimer.Interval = TimeSpan.FromMilliseconds(pupShowDuration);
            // The tick closes the drop-down, which runs OnDropDownClosed and clears this property
            // before the tick's own null-safe cleanup.
            ClosingPopupTimer.Tick += (a, b) =>
            {
                IsDropDownOpen = false;

                ClosingPopupTimer?.Stop();
                ClosingPopupTimer = null;
            };
            ClosingPopupTimer.Start();
        }

        protected virtual void StopPopupClosingTimer()
        {
            ClosingPopupTimer?.Stop();
            ClosingPopupTimer = null;
        }

        #endregion
    }
}
