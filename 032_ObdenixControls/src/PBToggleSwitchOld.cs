/*
 * A WPF toggle switch that finds named parts in its template and shows either an "on" or an "off"
 * grid and caption to match IsOn. It also rearranges a layout grid depending on whether a header
 * and captions are set. Each dependency property change goes through a static callback into a
 * virtual OnXChanged method, which touches template parts only once TemplateApplied is true.
 * UpdateVisual pushes every current value at once. Mouse release over the switch grid and certain
 * keys set IsOn, and UpdateIsOn then raises Checked or Unchecked followed by Toggled. The Update
 * methods expect InitializeTemplate to have filled the part properties first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Obdenix.Controls
{
    /// <summary>
    /// Implements IIsTabable through GetTabControl. All visual updates go through the protected
    /// Update methods, which write directly to the template parts.
    /// </summary>
    public class PBToggleSwitchOld : TemplateControl, IIsTabable
    {
        /// <summary>
        /// One-shot flag: while true, the next UpdateIsOn raises none of Checked, Unchecked or
        /// Toggled and then sets it back to false. Because only UpdateIsOn clears it, it stays set
        /// until IsOn actually changes or UpdateVisual runs.
        /// </summary>
        public static readonly DependencyProperty IgnoreEventTriggerNextTimeProperty =
    DependencyProperty.Register(nameof(IgnoreEventTriggerNextTime), typeof(bool), typeof(PBToggleSwitchOld),
        new PropertyMetadata(false));

        public bool IgnoreEventTriggerNextTime
        {
            get => (bool)GetValue(IgnoreEventTriggerNextTimeProperty);
            set => SetValue(IgnoreEventTriggerNextTimeProperty, value);
        }

        /// <summary>
        /// Defaults to true. The change callback fires only when the value really changes, so
        /// assigning the current value raises no events.
        /// </summary>
        public static readonly DependencyProperty IsOnProperty =
            DependencyProperty.Register(nameof(IsOn), typeof(bool), typeof(PBToggleSwitchOld),
                new PropertyMetadata(true, OnIsOnPropertyChanged));

        public bool IsOn
        {
            get => (bool)GetValue(IsOnProperty);
            set => SetValue(IsOnProperty, value);
        }

        private static void OnIsOnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var toggleSwitch = (PBToggleSwitchOld)d;
            toggleSwitch.OnIsOnChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Before the template is applied, the new value is only stored. UpdateVisual applies it
        /// later through UpdateIsOn.
        /// </summary>
        protected virtual void OnIsOnChanged(bool oldValue, bool newValue)
        {
            if (TemplateApplied)
            {
                UpdateIsOn(newValue);
            }
        }

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(string), typeof(PBToggleSwitchOld),
                new PropertyMetadata(string.Empty, OnHeaderPropertyChanged));

        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        private static void OnHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var toggleSwitch = (PBToggleSwitchOld)d;
            toggleSwitch.OnHeaderChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// The layout grid is recomputed as well, because its row heights depend on whether Header
        /// is empty.
        /// </summary>
        protected virtual void OnHeaderChanged(string oldValue, string newValue)
        {
            if (TemplateApplied)
            {
                UpdateHeader(newValue);
                UpdateLayoutGrid();
            }
        }

        public static readonly DependencyProperty OnContentProperty =
    DependencyProperty.Register(nameof(OnContent), typeof(string), typeof(PBToggleSwitchOld),
        new PropertyMetadata(string.Empty, OnOnContentPropertyChanged));

        public string OnContent
        {
            get => (string)GetValue(OnContentProperty);
            set => SetValue(OnContentProperty, value);
        }

        private static void OnOnContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var toggleSwitch = (PBToggleSwitchOld)d;
            toggleSwitch.OnOnContentChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Captions affect the column widths in UpdateLayoutGrid, so that method runs after the
        /// text is set.
        /// </summary>
        protected virtual void OnOnContentChanged(string oldValue, string newValue)
        {
            if (TemplateApplied)
            {
                UpdateOnContent(newValue);
                UpdateLayoutGrid();
            }
        }

        public static readonly DependencyProperty OffContentProperty =
    DependencyProperty.Register(nameof(OffContent), typeof(string), typeof(PBToggleSwitchOld),
        new PropertyMetadata(string.Empty, OnOffContentPropertyChanged));

        public string OffContent
        {
            get => (string)GetValue(OffContentProperty);
            set => SetValue(OffContentProperty, value);
        }

        private static void OnOffContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var toggleSwitch = (PBToggleSwitchOld)d;
            toggleSwitch.OnOffContentChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Mirrors OnOnContentChanged for the off caption, with the same layout refresh.
        /// </summary>
        protected virtual void OnOffContentChanged(string oldValue, string newValue)
        {
            if (TemplateApplied)
            {
                UpdateOffContent(newValue);
                UpdateLayoutGrid();
            }
        }

        public static readonly DependencyProperty RadiusProperty =
            DependencyProperty.Register(nameof(Radius), typeof(double), typeof(PBToggleSwitchOld), new PropertyMetadata(10.0d));

        public double Radius
        {
            get => (double)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }

        public static readonly DependencyProperty OnBackgroundBrushProperty =
            DependencyProperty.Register(nameof(OnBackgroundBrush), typeof(Brush), typeof(PBToggleSwitchOld), new PropertyMetadata(Constants.SystemAccentColorBrush));

        public Brush OnBackgroundBrush
        {
            get => (Brush)GetValue(OnBackgroundBrushProperty);
            set => SetValue(OnBackgroundBrushProperty, value);
        }

        public static readonly DependencyProperty OffBackgroundBrushProperty =
            DependencyProperty.Register(nameof(OffBackgroundBrush), typeof(Brush), typeof(PBToggleSwitchOld), new PropertyMetadata(Brushes.White));

        public Brush OffBackgroundBrush
        {
            get => (Brush)GetValue(OffBackgroundBrushProperty);
            set => SetValue(OffBackgroundBrushProperty, value);
        }

        public static readonly DependencyProperty OnBorderBrushProperty =
            DependencyProperty.Register(nameof(OnBorderBrush), typeof(Brush), typeof(PBToggleSwitchOld), new PropertyMetadata(Constants.SystemAccentColorBrush));

        public Brush OnBorderBrush
        {
            get => (Brush)GetValue(OnBorderBrushProperty);
            set => SetValue(OnBorderBrushProperty, value);
        }

        public static readonly DependencyProperty OffBorderBrushProperty =
            DependencyProperty.Register(nameof(OffBorderBrush), typeof(Brush), typeof(PBToggleSwitchOld), new PropertyMetadata(Brushes.Black));

        public Brush OffBorderBrush
        {
            get => (Brush)GetValue(OffBorderBrushProperty);
            set => SetValue(OffBorderBrushProperty, value);
        }

        public static readonly DependencyProperty OnDotColorProperty =
            DependencyProperty.Register(nameof(OnDotColor), typeof(Brush), typeof(PBToggleSwitchOld), new PropertyMetadata(Brushes.White));

        public Brush OnDotColor
        {
            get => (Brush)GetValue(OnDotColorProperty);
            set => SetValue(OnDotColorProperty, value);
        }

        public static readonly DependencyProperty OffDotColorProperty =
            DependencyProperty.Register(nameof(OffDotColor), typeof(Brush), typeof(PBToggleSwitchOld), new PropertyMetadata(Brushes.Black));

        public Brush OffDotColor
        {
            get => (Brush)GetValue(OffDotColorProperty);
            set => SetValue(OffDotColorProperty, value);
        }

        /// <summary>
        /// Checked, Unchecked and Toggled all bubble, so handlers on an ancestor element also
        /// receive them.
        /// </summary>
        public static readonly RoutedEvent CheckedEvent =
            EventManager.RegisterRoutedEvent(nameof(Checked), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PBToggleSwitchOld));

        public event RoutedEventHandler Checked
        {
            add => AddHandler(CheckedEvent, value);
            remove => RemoveHandler(CheckedEvent, value);
        }

        /// <summary>
        /// Called only from UpdateIsOn when the new value is true and IgnoreEventTriggerNextTime is
        /// false.
        /// </summary>
        protected void RaiseChecked()
        {
            RaiseEvent(new RoutedEventArgs(CheckedEvent, this));
        }

        public static readonly RoutedEvent UncheckedEvent =
            EventManager.RegisterRoutedEvent(nameof(Unchecked), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PBToggleSwitchOld));

        public event RoutedEventHandler Unchecked
        {
            add => AddHandler(UncheckedEvent, value);
            remove => RemoveHandler(UncheckedEvent, value);
        }

        protected void RaiseUnchecked()
        {
            RaiseEvent(new RoutedEventArgs(UncheckedEvent, this));
        }

        public static readonly RoutedEvent ToggledEvent =
            EventManager.RegisterRoutedEvent(nameof(Toggled), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PBToggleSwitchOld));

        public event RoutedEventHandler Toggled
        {
            add => AddHandler(ToggledEvent, value);
            remove => RemoveHandler(ToggledEvent, value);
        }

        protected void RaiseToggled()
        {
            RaiseEvent(new RoutedEventArgs(ToggledEvent, this));
        }

        /// <summary>
        /// Filled by InitializeTemplate with an "as" cast, so each one is null if the template
        /// lacks that named part or it has another type.
        /// </summary>
        protected TextBlock HeaderControl { get; set; }
        protected TextBlock OnContentControl { get; set; }
        protected TextBlock OffContentControl { get; set; }
        protected Grid OnGrid { get; set; }
        protected Grid OffGrid { get; set; }
        protected Viewbox OnOffBox { get; set; }
        protected Grid OnOffGrid { get; set; }
        protected Rectangle OnRect { get; set; }
        protected Grid OnGridInside { get; set; }
        protected Rectangle OffRect { get; set; }
        protected Grid OffGridInside { get; set; }
        protected Grid LayoutGrid { get; set; }

        /// <summary>
        /// Starts true, so the first UpdateIsOn skips Toggled and then clears this for good. After
        /// that, every change raises Toggled unless IgnoreEventTriggerNextTime is set. The flag is
        /// used up on that first call even when IgnoreEventTriggerNextTime is true.
        /// </summary>
        private bool _avoidToggleEvent = true;

        public PBToggleSwitchOld()
        {
            // Makes WPF look up the default style, and with it the template holding the named
            // parts, under this type.
            DefaultStyleKey = typeof(PBToggleSwitchOld);
        }

        /// <summary>
        /// Looks up the template parts by name and wires input. The part names here must match
        /// those in the control template.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            HeaderControl = GetTemplateChild("HeaderControl") as TextBlock;
            OnContentControl = GetTemplateChild("OnContentControl") as TextBlock;
            OffContentControl = GetTemplateChild("OffContentControl") as TextBlock;
            OnGrid = GetTemplateChild("OnGrid") as Grid;
            OffGrid = GetTemplateChild("OffGrid") as Grid;
            OnOffBox = GetTemplateChild("OnOffBox") as Viewbox;
            OnOffGrid = GetTemplateChild("OnOffGrid") as Grid;

            OnRect = GetTemplateChild("OnRect") as Rectangle;
            OnGridInside = GetTemplateChild("OnGridInside") as Grid;
            OffRect = GetTemplateChild("OffRect") as Rectangle;
            OffGridInside = GetTemplateChild("OffGridInside") as Grid;
            LayoutGrid = GetTemplateChild("LayoutGrid") as Grid;

            // Mouse toggling depends on OnOffGrid existing. Press and release are split so that
            // UpMouse can check that the press started on this grid.
            OnOffGrid.MouseDown += OnOnOffGridMouseDown;
            OnOffGrid.MouseUp += OnOnOffGridMouseUp;

            // PreviewKeyDown tunnels, so the control handles arrow, plus, minus and Enter keys
            // before any focused child sees them.
            PreviewKeyDown += PBToggleSwitchOld_PreviewKeyDown;
        }

        /// <summary>
        /// Pushes every property into the parts in one pass. UpdateLayoutGrid goes last because it
        /// reads Header, OnContent and OffContent rather than the parts.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            UpdateIsOn(IsOn);
            UpdateHeader(Header);
            UpdateOnContent(OnContent);
            UpdateOffContent(OffContent);
            UpdateLayoutGrid();
        }

        /// <summary>
        /// Swaps the on/off grids and captions, then raises events in this order: Checked or
        /// Unchecked, then Toggled. For example, after the first update, turning IsOn from true to
        /// false with the flag false shows OffGrid and OffContentControl, then raises Unchecked and
        /// then Toggled.
        /// </summary>
        protected void UpdateIsOn(bool value)
        {
            if (value)
            {
                OnGrid.Visibility = Visibility.Visible;
                OffGrid.Visibility = Visibility.Collapsed;
                OnContentControl.Visibility = Visibility.Visible;
                OffContentControl.Visibility = Visibility.Collapsed;
                if (!IgnoreEventTriggerNextTime)
                {
                    RaiseChecked();
                }
            }
            else
            {
                OnGrid.Visibility = Visibility.Collapsed;
                OffGrid.Visibility = Visibility.Visible;
                OnContentControl.Visibility = Visibility.Collapsed;
                OffContentControl.Visibility = Visibility.Visible;
                if (!IgnoreEventTriggerNextTime)
                {
                    RaiseUnchecked();
                }
            }
            // Toggled is held back on the first call, which normally comes from UpdateVisual
            // setting up the initial state rather than from a user change.
            if (!_avoidToggleEvent)
            {
                if (!IgnoreEventTriggerNextTime)
                {
                    RaiseToggled();
                }
            }
            else _avoidToggleEvent = false;

            // The one-shot flag is cleared only after all events for this change have been
            // decided. Its property has no change callback, so clearing it triggers nothing else.
            if (IgnoreEventTriggerNextTime)
            {
                IgnoreEventTriggerNextTime = false;
            }
        }

        /// <summary>
        /// A null or empty header collapses the header block, so it takes no space in its row.
        /// </summary>
        protected void UpdateHeader(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                HeaderControl.Text = string.Empty;
                HeaderControl.Visibility = Visibility.Collapsed;
            }
            else
            {
                HeaderControl.Text = value;
                HeaderControl.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Null is turned into an empty string before it reaches the TextBlock.
        /// </summary>
        protected void UpdateOnContent(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                OnContentControl.Text = string.Empty;
            }
            else OnContentControl.Text = value;
        }

        /// <summary>
        /// Same handling as UpdateOnContent, applied to the off caption.
        /// </summary>
        protected void UpdateOffContent(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                OffContentControl.Text = string.Empty;
            }
            else OffContentControl.Text = value;
        }

        /// <summary>
        /// Chooses one of four layouts from two tests: header empty or not, and both captions empty
        /// or not. Setting only one caption counts as having captions. The layout grid needs at
        /// least three rows and two columns. Example: Header "Wi-Fi", OnContent "", OffContent
        /// "Off" gives rows star/12/star, columns Auto/star, and the box aligned left.
        /// </summary>
        protected void UpdateLayoutGrid()
        {
            // Without a header, rows 0 and 1 get zero height and row 2 takes all the space.
            if (string.IsNullOrEmpty(Header))
            {
                // With no captions, column 0 takes the full width and column 1 collapses. Only
                // this case centres the switch and keeps a 10-unit left margin on the rectangles.
                if (string.IsNullOrEmpty(OnContent) && string.IsNullOrEmpty(OffContent))
                {
                    LayoutGrid.RowDefinitions[0].Height = new GridLength(0);
                    LayoutGrid.RowDefinitions[1].Height = new GridLength(0);
                    LayoutGrid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);

                    LayoutGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                    LayoutGrid.ColumnDefinitions[1].Width = new GridLength(0);

                    OnOffBox.HorizontalAlignment = HorizontalAlignment.Center;
                    OnRect.Margin = new Thickness(10d, 10d, 10d, 10d);
                    OnGridInside.Margin = new Thickness(10d, 0d, 10d, 0d);
                    OffRect.Margin = new Thickness(10d, 10d, 10d, 10d);
                    OffGridInside.Margin = new Thickness(10d, 0d, 0d, 0d);
                }
                else
                {
                    LayoutGrid.RowDefinitions[0].Height = new GridLength(0);
                    LayoutGrid.RowDefinitions[1].Height = new GridLength(0);
                    LayoutGrid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);

                    // Captions present: column 0 sizes to the switch and column 1 takes the
                    // remaining width.
                    LayoutGrid.ColumnDefinitions[0].Width = GridLength.Auto;
                    LayoutGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);

                    OnOffBox.HorizontalAlignment = HorizontalAlignment.Left;
                    OnRect.Margin = new Thickness(0d, 10d, 10d, 10d);
                    OnGridInside.Margin = new Thickness(0, 0d, 10, 0d);
                    OffRect.Margin = new Thickness(0, 10, 10, 10);
                    OffGridInside.Margin = new Thickness(0d, 0d, 0d, 0d);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(OnContent) && string.IsNullOrEmpty(OffContent))
                {
                    // With a header, rows 0 and 2 share the height equally with a fixed 12-unit
                    // row between them.
                    LayoutGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                    LayoutGrid.RowDefinitions[1].Height = new GridLength(12);
                    LayoutGrid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);

                    LayoutGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                    LayoutGrid.ColumnDefinitions[1].Width = new GridLength(0);

                    // This and the next branch set the same alignment and margins as the
                    // no-header-with-captions case. Only the row and column sizes differ.
                    OnOffBox.HorizontalAlignment = HorizontalAlignment.Left;
                    OnRect.Margin = new Thickness(0d, 10d, 10d, 10d);
                    OnGridInside.Margin = new Thickness(0, 0d, 10, 0d);
                    OffRect.Margin = new Thickness(0, 10, 10, 10);
                    OffGridInside.Margin = new Thickness(0d, 0d, 0d, 0d);
                }
                else
                {
                    LayoutGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                    LayoutGrid.RowDefinitions[1].Height = new GridLength(12);
                    LayoutGrid.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);

                    LayoutGrid.ColumnDefinitions[0].Width = GridLength.Auto;
                    LayoutGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);

                    OnOffBox.HorizontalAlignment = HorizontalAlignment.Left;
                    OnRect.Margin = new Thickness(0d, 10d, 10d, 10d);
                    OnGridInside.Margin = new Thickness(0, 0d, 10d, 0d);
                    OffRect.Margin = new Thickness(0, 10, 10, 10);
                    OffGridInside.Margin = new Thickness(0d, 0d, 0d, 0d);
                }
            }
        }

        /// <summary>
        /// These getters expose template parts to outside code and return null before
        /// InitializeTemplate has run.
        /// </summary>
        public virtual TextBlock GetHeaderControl()
        {
            return HeaderControl;
        }
        public virtual TextBlock GetOnContentControl()
        {
            return OnContentControl;
        }
        public virtual TextBlock GetOffContentControl()
        {
            return OffContentControl;
        }
        public virtual Viewbox GetOnOffBox()
        {
            return OnOffBox;
        }

        /// <summary>
        /// Marks the press as handled and captures the mouse, so the matching MouseUp reaches
        /// OnOffGrid even if the pointer has moved off it.
        /// </summary>
        private void OnOnOffGridMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            if (e.ButtonState == MouseButtonState.Pressed)
            {
                OnOffGrid.CaptureMouse();

                if (OnOffGrid.IsMouseCaptured && e.ButtonState != MouseButtonState.Pressed)
                {
                    OnOffGrid.ReleaseMouseCapture();
                }
            }
        }
        /// <summary>
        /// Always marks the release as handled. It toggles IsOn only when this grid held the
        /// capture from a press and the pointer is still inside its bounds.
        /// </summary>
        private void OnOnOffGridMouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            // The capture state is read before release because ReleaseMouseCapture clears
            // IsMouseCaptured.
            bool wasCaptured = OnOffGrid.IsMouseCaptured;
            if (wasCaptured)
            {
                OnOffGrid.ReleaseMouseCapture();
            }

            // Toggles only when a press on the grid is released over it.
            if (!wasCaptured || !new Rect(OnOffGrid.RenderSize).Contains(e.GetPosition(OnOffGrid)))
            {
                return;
            }

            // Flipping IsOn runs the property callback, which updates the visuals and raises the
            // events once the template is applied.
            IsOn = !IsOn;
        }

        /// <summary>
        /// Left, Down and minus turn the switch off, Right, Up and plus turn it on, and Enter flips
        /// it. Pressing a key that matches the current state changes nothing and raises no event,
        /// but the key is still marked handled. Other keys, such as Tab, pass through.
        /// </summary>
        private void PBToggleSwitchOld_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left || e.Key == Key.Down || e.Key == Key.Subtract)
            {
                IsOn = false;
                e.Handled = true;
            }
            else if (e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Add)
            {
                IsOn = true;
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
            {
                IsOn = !IsOn;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns the control whose template contains this switch, or null if the switch is not
        /// inside a template or its templated parent is not a Control.
        /// </summary>
        public Control GetTabControl()
        {
            return TemplatedParent as Control;
        }
    }
}
