/*
 * Two abstract WPF control bases live here. The non-generic base turns left and right mouse
 * press/release pairs into bubbling Tapped and RightTapped routed events, and it tracks
 * screen-view activation through Signal and SignalEnd. The generic base wraps a templated inner
 * element of type TBaseControl inside a "Shadow" frame part. InitializeTemplate locates both parts
 * and applies the stored ID and padding; UpdateVisual then copies title, subtitle, background,
 * width and shadow depth onto the frame and registers callbacks that keep background and width in
 * step until Unloaded unregisters them. Values set before the template exists are held in fields
 * or dependency properties and pushed to the parts once they are found.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix;
using Obdenix.Controls;
using MoonSharp.Interpreter.Interop;
using Obdenix.Common.Logging;
using Size = System.Windows.Size;

namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// Adds a shadow frame and an inner control of type TBaseControl to the tap and activation
    /// support of the non-generic base. The template must expose an element named "BaseControl" and
    /// an ObdenixShadowFrame named "Shadow"; if a part is missing or has the wrong type, that part
    /// stays null and the steps that use it are skipped.
    /// </summary>
    public abstract class ObdenixControl<TBaseControl> : ObdenixControl
            where TBaseControl : FrameworkElement
    {
        /// <summary>
        /// Last title handed to OnTitleChanged. UpdateVisual copies it onto the frame as-is.
        /// </summary>
        private string _title;
        /// <summary>
        /// Last subtitle handed to OnSubtitleChanged. OnTitleChanged uses it to restore the frame
        /// subtitle when the title becomes non-empty again.
        /// </summary>
        private string _subtitle;
        /// <summary>
        /// The four padding sides are kept in separate fields so that a side set before ShadowFrame
        /// exists is not lost. Every setter and InitializeTemplate rebuild the full Thickness from
        /// all four fields.
        /// </summary>
        private double _baseControlTop;
        private double _baseControlBottom;
        private double _baseControlRight;
        private double _baseControlLeft;

        /// <summary>
        /// Automation identifier. Changing it reassigns the id to the wrapper at once and, once the
        /// template is applied, to the inner parts as well.
        /// </summary>
        public string ID
        {
            get { return (string)GetValue(IDProperty); }
            set { SetValue(IDProperty, value); }
        }

        private static void OnIDPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixControl<TBaseControl>)d;
            control.ApplyAutomationId((string)e.NewValue);
        }

        /// <summary>
        /// The wrapper always receives the id. The inner BaseControl and AutomationTarget receive
        /// it only after the template is applied; before that, InitializeTemplate and UpdateVisual
        /// assign the current ID when they run. With the default AutomationTarget, BaseControl is
        /// assigned twice here.
        /// </summary>
        private void ApplyAutomationId(string id)
        {
            RuntimeAutomationHelper.AssignControlId(this, id);

            if (TemplateApplied)
            {
                if (this.BaseControl != null)
                {
                    RuntimeAutomationHelper.AssignControlId(this.BaseControl, id);
                }

                var automationTarget = this.AutomationTarget;
                if (automationTarget != null)
                {
                    RuntimeAutomationHelper.AssignControlId(automationTarget, id);
                }
            }
        }

        /// <summary>
        /// Gets the element that should receive the runtime automation identifier instead of the wrapper itself.
        /// </summary>
        protected virtual System.Windows.FrameworkElement AutomationTarget => this.BaseControl;

        /// <summary>
        /// Setting Left rebuilds Margin from the current Top and zeroes Right and Bottom. For
        /// example, a Margin of (5,10,3,4) becomes (20,10,0,0) after Left = 20.
        /// </summary>
        public double Left
        {
            get
            {
                return this.Margin.Left;
            }
            set
            {
                this.Margin = new Thickness(value, this.Margin.Top, 0, 0);
            }
        }

        /// <summary>
        /// Mirrors Left: keeps the current Left, replaces Top, and zeroes Right and Bottom.
        /// </summary>
        public double Top
        {
            get
            {
                return this.Margin.Top;
            }

            set
            {
                this.Margin = new Thickness(this.Margin.Left, value, 0, 0);
            }
        }

        /// <summary>
        /// The getter reports the frame's current padding, while the setter records the side in its
        /// field and only applies all four sides when the frame already exists.
        /// </summary>
        public double PaddingTop
        {
            get { return ShadowFrame.Padding.Top; }
            set
            {
                this._baseControlTop = value;
                if (this.ShadowFrame != null)
                    this.ShadowFrame.Padding = new Thickness(this._baseControlLeft, this._baseControlTop, this._baseControlRight, this._baseControlBottom);
            }
        }

        public double PaddingRight
        {
            get { return ShadowFrame.Padding.Right; }
            set
            {
                this._baseControlRight = value;
                if (this.ShadowFrame != null)
                    this.ShadowFrame.Padding = new Thickness(this._baseControlLeft, this._baseControlTop, this._baseControlRight, this._baseControlBottom);
            }
        }

        public double PaddingBottom
        {
            get { return ShadowFrame.Padding.Bottom; }
            set
            {
                this._baseControlBottom = value;
                if (this.ShadowFrame != null)
                    this.ShadowFrame.Padding = new Thickness(this._baseControlLeft, this._baseControlTop, this._baseControlRight, this._baseControlBottom);
            }
        }

        public double PaddingLeft
        {
            get { return ShadowFrame.Padding.Left; }
            set
            {
                this._baseControlLeft = value;
                if (this.ShadowFrame != null)
                    this.ShadowFrame.Padding = new Thickness(this._baseControlLeft, this._baseControlTop, this._baseControlRight, this._baseControlBottom);
            }
        }

        /// <summary>
        /// Built from the stored fields rather than from the frame, so it reflects every padding
        /// setter call even before the template is applied.
        /// </summary>
        public Thickness PaddingValue
        {
            get
            {
                return new Thickness(this._baseControlLeft, this._baseControlTop, this._baseControlRight, this._baseControlBottom);
            }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        private static void OnTitlePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixControl<TBaseControl>)d).OnTitleChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Caches the title and, once the template is applied, updates the frame. An empty new
        /// title also blanks the frame subtitle; a non-empty one restores the cached _subtitle. For
        /// example, Title "" then "A" with _subtitle "B" shows subtitle "" then "B".
        /// </summary>
        public override void OnTitleChanged(string oldValue, string newValue)
        {
            this._title = newValue;
            if (this.TemplateApplied)
            {
                ShadowFrame.Title = newValue;
                ShadowFrame.Subtitle = newValue.IsNullOrEmpty() ? string.Empty : this._subtitle;
            }
        }

        /// <summary>
        /// Reading Subtitle yields an empty string whenever Title is empty, even though the setter
        /// still stores the value given.
        /// </summary>
        public string Subtitle
        {
            get => this.Title.IsNullOrEmpty() == false ? (string)GetValue(SubtitleProperty) : string.Empty;
            set { SetValue(SubtitleProperty, value); }
        }

        private static void OnSubtitlePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixControl<TBaseControl>)d).OnSubtitleChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Decides by the frame's current Title, not by the Title property, whether to show the new
        /// subtitle or an empty string.
        /// </summary>
        public override void OnSubtitleChanged(string oldValue, string newValue)
        {
            this._subtitle = newValue;
            if (this.TemplateApplied)
            {
                ShadowFrame.Subtitle = ShadowFrame.Title.IsNullOrEmpty() ? string.Empty : newValue;
            }
        }

        public int ShadowDepth
        {
            get { return (int)GetValue(ShadowDepthProperty); }
            set { SetValue(ShadowDepthProperty, value); }
        }

        private static void OnShadowDepthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixControl<TBaseControl>)d).OnShadowDepthChanged((int)e.OldValue, (int)e.NewValue);
        }

        /// <summary>
        /// Pushes the current ShadowDepth property value, which equals newValue, to the frame.
        /// Before the template is applied, UpdateVisual supplies the value instead.
        /// </summary>
        protected virtual void OnShadowDepthChanged(int oldValue, int newValue)
        {
            if (this.TemplateApplied && this.ShadowFrame != null)
            {
                this.ShadowFrame.ShadowDepth = this.ShadowDepth;
            }
        }

        /// <summary>
        /// Inner element found by the template part name "BaseControl". It stays null until
        /// InitializeTemplate runs and finds it.
        /// </summary>
        protected TBaseControl BaseControl { get; set; }

        /// <summary>
        /// Frame found by the template part name "Shadow". Every step that touches the frame
        /// depends on it being non-null.
        /// </summary>
        protected ObdenixShadowFrame ShadowFrame { get; set; }

        /// <summary>
        /// Subscribes to Unloaded so that OnUnloaded can remove the callbacks registered in
        /// UpdateVisual.
        /// </summary>
        public ObdenixControl()
        {
            Unloaded += this.OnUnloaded;
        }

        /// <summary>
        /// Runs the base setup first, so CachedDataContext is set. It then resolves both parts with
        /// "as" casts, which yield null when the type does not match, gives the inner control the
        /// current ID, and applies any padding stored before the frame existed.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            this.BaseControl = this.GetTemplateChild(nameof(this.BaseControl)) as TBaseControl;
            this.ShadowFrame = this.GetTemplateChild("Shadow") as ObdenixShadowFrame;

            if (this.BaseControl != null)
            {
                RuntimeAutomationHelper.AssignControlId(this.BaseControl, this.ID);
            }

            if (this.ShadowFrame != null)
                this.ShadowFrame.Padding = new Thickness(this._baseControlLeft, this._baseControlTop, this._baseControlRight, this._baseControlBottom);
        }

        /// <summary>
        /// Assigns the ID to the automation target and copies the cached title and subtitle,
        /// Background, Width and ShadowDepth to the frame. The callbacks that keep Background and
        /// Width in sync are registered only when the frame exists, which matches the condition
        /// OnUnloaded checks before unregistering them.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            var automationTarget = this.AutomationTarget;
            if (automationTarget != null)
            {
                RuntimeAutomationHelper.AssignControlId(automationTarget, this.ID);
            }

            if (this.ShadowFrame != null)
            {
                this.ShadowFrame.Title = this._title;
                this.ShadowFrame.Subtitle = this._subtitle;
                this.ShadowFrame.Background = this.Background;
                this.ShadowFrame.Width = this.Width;
                this.ShadowFrame.ShadowDepth = this.ShadowDepth;

                this.RegisterPropertyChangedCallback(BackgroundProperty, this.OnBackgroundPropertyChanged);
                this.RegisterPropertyChangedCallback(WidthProperty, this.OnWidthPropertyChanged);
            }
        }

        /// <summary>
        /// Keeps the frame background equal to the control background after the template has been
        /// applied.
        /// </summary>
        private void OnBackgroundPropertyChanged(object sender, EventArgs e)
        {
            if (this.TemplateApplied)
            {
                this.ShadowFrame.Background = this.Background;
            }
        }

        /// <summary>
        /// Keeps the frame width equal to the control width after the template has been applied.
        /// </summary>
        private void OnWidthPropertyChanged(object sender, EventArgs e)
        {
            if (this.TemplateApplied)
            {
                this.ShadowFrame.Width = this.Width;
            }
        }

        /// <summary>
        /// Removes the same handler methods that UpdateVisual registered. This only happens when a
        /// frame was found, because only then were they registered.
        /// </summary>
        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.ShadowFrame != null)
            {
                this.UnregisterPropertyChangedCallback(BackgroundProperty, this.OnBackgroundPropertyChanged);
                this.UnregisterPropertyChangedCallback(WidthProperty, this.OnWidthPropertyChanged);
            }
        }

        /// <summary>
        /// The Animate overloads are marked visible to MoonSharp scripts and forward to
        /// FrameworkElementExtensions.Animate on this control.
        /// </summary>
        [MoonSharpVisible(true)]
        public void Animate()
        {
            FrameworkElementExtensions.Animate(this);
        }

        [MoonSharpVisible(true)]
        public void Animate(int repeat)
        {
            FrameworkElementExtensions.Animate(this, repeat);
        }

        /// <summary>
        /// Runs the named animation a single time by passing a repeat count of 1.
        /// </summary>
        [MoonSharpVisible(true)]
        public void Animate(string animationStringDefinition)
        {
            this.Animate(animationStringDefinition, 1);
        }

        [MoonSharpVisible(true)]
        public void Animate(string animationStringDefinition, int repeat)
        {
            FrameworkElementExtensions.Animate(this, animationStringDefinition, repeat);
        }

        /// <summary>
        /// The identifying property for the <see cref="ID"/> property.
        /// </summary>
        public static readonly DependencyProperty IDProperty =
                DependencyProperty.Register(nameof(ID), typeof(string), typeof(ObdenixControl<TBaseControl>),
                        new PropertyMetadata(string.Empty, OnIDPropertyChanged));

        /// <summary>
        /// The identifying property for the <see cref="Title"/> property.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
                DependencyProperty.Register(nameof(Title), typeof(string), typeof(ObdenixControl<TBaseControl>),
                        new PropertyMetadata(string.Empty, OnTitlePropertyChanged));

        /// <summary>
        /// The identifying property for the <see cref="Subtitle"/> property.
        /// </summary>
        public static readonly DependencyProperty SubtitleProperty =
                DependencyProperty.Register(nameof(Subtitle), typeof(string), typeof(ObdenixControl<TBaseControl>),
                        new PropertyMetadata(string.Empty, OnSubtitlePropertyChanged));

        /// <summary>
        /// The identifying property for the <see cref="ShadowDepth"/> property.
        /// </summary>
        public static readonly DependencyProperty ShadowDepthProperty =
                DependencyProperty.Register(nameof(ShadowDepth), typeof(int), typeof(ObdenixControl<TBaseControl>),
                        new PropertyMetadata(0, OnShadowDepthPropertyChanged));

    }

    /// <summary>
    /// Base for runtime controls. It converts mouse button press/release pairs into routed tap
    /// events and records whether the containing screen view has signalled activation.
    /// </summary>
    public abstract class ObdenixControl : TemplateControl, IScreenViewActivationSupport
    {
        /// <summary>
        /// Backing field for ContainingScreenView.
        /// </summary>
        private ScreenView _screenView;

        /// <summary>
        /// Snapshot of DataContext taken in InitializeTemplate; later DataContext changes do not
        /// update it.
        /// </summary>
        public object CachedDataContext { get; set; }

        /// <summary>
        /// True from the start of Signal until the end of SignalEnd.
        /// </summary>
        internal bool IsSignaled { get; private set; }

        /// <summary>
        /// Looks up the ancestor ScreenView on first access and caches it. A null result is not
        /// cached, so the lookup repeats on every access until a parent is found.
        /// </summary>
        internal ScreenView ContainingScreenView => this._screenView ?? (this._screenView = this.GetParent<ScreenView>());

        #region Tap support

        /// <summary>
        /// Determines whether the control recognizes and raises tap events.
        /// </summary>
        public bool IsTapEnabled
        {
            get => (bool)GetValue(IsTapEnabledProperty);
            set => SetValue(IsTapEnabledProperty, value);
        }

        /// <summary>
        /// The identifying property for the <see cref="IsTapEnabled"/> property.
        /// </summary>
        public static readonly DependencyProperty IsTapEnabledProperty =
                DependencyProperty.Register(nameof(IsTapEnabled), typeof(bool), typeof(ObdenixControl),
                        new PropertyMetadata(true, OnIsTapEnabledPropertyChanged));

        /// <summary>
        /// Forwards to the virtual hook. The mouse handlers read IsTapEnabled on every event, so a
        /// change applies from the next press.
        /// </summary>
        private static void OnIsTapEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixControl)d).OnIsTapEnabledChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Empty in the base; subclasses may react to tap support being switched on or off.
        /// </summary>
        protected virtual void OnIsTapEnabledChanged(bool oldValue, bool newValue)
        {
        }

        /// <summary>
        /// Tapped, DoubleTapped and RightTapped all use TappedEventHandler and bubble from this
        /// control up the element tree.
        /// </summary>
        public static readonly RoutedEvent TappedEvent =
                EventManager.RegisterRoutedEvent(nameof(Tapped), RoutingStrategy.Bubble, typeof(TappedEventHandler),
                                                 typeof(ObdenixControl));

        public event TappedEventHandler Tapped
        {
            add => this.AddHandler(TappedEvent, value);
            remove => this.RemoveHandler(TappedEvent, value);
        }

        /// <summary>
        /// Raising happens here, so an override that does not call the base suppresses the event.
        /// </summary>
        protected virtual void OnTapped(TappedRoutedEventArgs e)
        {
            this.RaiseEvent(e);
        }

        protected void RaiseTapped()
        {
            this.OnTapped(new TappedRoutedEventArgs(TappedEvent, this));
        }

        /// <summary>
        /// Carries the mouse device and input timestamp of the release that completed the tap.
        /// </summary>
        protected void RaiseTapped(MouseDevice mouse, int timestamp)
        {
            this.OnTapped(new TappedRoutedEventArgs(TappedEvent, this, mouse, timestamp));
        }

        /// <summary>
        /// DoubleTapped is raised through the RaiseDoubleTapped overloads.
        /// </summary>
        public static readonly RoutedEvent DoubleTappedEvent =
                EventManager.RegisterRoutedEvent(nameof(DoubleTapped), RoutingStrategy.Bubble, typeof(TappedEventHandler),
                                                 typeof(ObdenixControl));

        public event TappedEventHandler DoubleTapped
        {
            add => this.AddHandler(DoubleTappedEvent, value);
            remove => this.RemoveHandler(DoubleTappedEvent, value);
        }

        protected virtual void OnDoubleTapped(TappedRoutedEventArgs e)
        {
            this.RaiseEvent(e);
        }

        protected void RaiseDoubleTapped()
        {
            this.OnDoubleTapped(new TappedRoutedEventArgs(DoubleTappedEvent, this));
        }

        protected void RaiseDoubleTapped(MouseDevice mouse, int timestamp)
        {
            this.OnDoubleTapped(new TappedRoutedEventArgs(DoubleTappedEvent, this, mouse, timestamp));
        }

        public static readonly RoutedEvent RightTappedEvent =
                EventManager.RegisterRoutedEvent(nameof(RightTapped), RoutingStrategy.Bubble, typeof(TappedEventHandler),
                                                 typeof(ObdenixControl));

        public event TappedEventHandler RightTapped
        {
            add => this.AddHandler(RightTappedEvent, value);
            remove => this.RemoveHandler(RightTappedEvent, value);
        }

        protected virtual void OnRightTapped(TappedRoutedEventArgs e)
        {
            this.RaiseEvent(e);
        }

        protected void RaiseRightTapped()
        {
            this.OnRightTapped(new TappedRoutedEventArgs(RightTappedEvent, this));
        }

        protected void RaiseRightTapped(MouseDevice mouse, int timestamp)
        {
            this.OnRightTapped(new TappedRoutedEventArgs(RightTappedEvent, this, mouse, timestamp));
        }

        #endregion

        #region Supporting methods

        /// <summary>
        /// Captures DataContext at the moment the template is initialized.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            this.CachedDataContext = this.DataContext;
        }

        #endregion

        /// <summary>
        /// Keeps tab navigation from stopping on the wrapper.
        /// </summary>
        public ObdenixControl()
        {
            this.IsTabStop = false;
        }

        /// <summary>
        /// Empty hooks in the base; the generic subclass overrides them to update the shadow frame.
        /// </summary>
        public virtual void OnTitleChanged(string oldValue, string newValue)
        {
        }

        public virtual void OnSubtitleChanged(string oldValue, string newValue)
        {
        }

        /// <summary>
        ///     This virtual method is called by UIElement.CreateAutomationPeer() to
        ///     get the AutomationPeer representation of this control
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Exposes the control to UI automation through the generic framework element peer.
            return new FrameworkElementAutomationPeer(this);
        }

        /// <summary>
        /// A single left press on a tap-enabled control, not already handled, focuses the control
        /// and captures the mouse. A press with ClickCount 2 or more is not captured, so it cannot
        /// complete a tap.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (this.IsTapEnabled && !e.Handled)
            {
                this.Focus();
                if (e.ButtonState == MouseButtonState.Pressed && e.ClickCount == 1)
                {
                    this.CaptureMouse();
                    // CaptureMouse can fail, so the event is marked handled only when capture was
                    // actually taken.
                    if (this.IsMouseCaptured)
                    {
                        if (e.ButtonState != MouseButtonState.Pressed || e.ClickCount != 1)
                        {
                            this.ReleaseMouseCapture();
                        }
                        else
                        {
                            // Marks the press handled so that later class and instance handlers
                            // see it as consumed.
                            e.Handled = true;
                        }
                    }
                }
            }

            // The base handler runs in every case, including after Handled was set above.
            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// A tap completes only when this control still holds the capture taken by the matching
        /// single press, and the release is an unhandled single click.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (this.IsTapEnabled)
            {
                if (e.Handled == false)
                {
                    if (this.IsMouseCaptured)
                    {
                        if (e.Handled == false &&
                            this.IsMouseCaptured &&
                            e.ButtonState == MouseButtonState.Released &&
                            e.ClickCount == 1)
                        {
                            // Capture is released before the hit test and before raising Tapped,
                            // so Tapped handlers run without the mouse captured.
                            this.ReleaseMouseCapture();

                            // Hit-tests the original source at the release point. Pressing on the
                            // control, dragging off it and releasing gives a null hit, so no tap
                            // is raised.
                            if (e.OriginalSource is UIElement originalSource
                                && originalSource.InputHitTest(e.GetPosition(originalSource)) != null)
                            {
                                this.RaiseTapped(e.MouseDevice, e.Timestamp);
                            }
                        }
                    }
                }
            }

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Same capture logic as the left button, used to produce RightTapped.
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            if (this.IsTapEnabled && !e.Handled)
            {
                this.Focus();
                if (e.ButtonState == MouseButtonState.Pressed && e.ClickCount == 1)
                {
                    this.CaptureMouse();
                    if (this.IsMouseCaptured)
                    {
                        if (e.ButtonState != MouseButtonState.Pressed || e.ClickCount != 1)
                        {
                            this.ReleaseMouseCapture();
                        }
                        else
                        {
                            e.Handled = true;
                        }
                    }
                }
            }

            base.OnMouseRightButtonDown(e);
        }

        /// <summary>
        /// Same completion rules as the left-button release, but raises RightTapped.
        /// </summary>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            if (this.IsTapEnabled)
            {
                if (e.Handled == false)
                {
                    if (this.IsMouseCaptured)
                    {
                        if (e.Handled == false &&
                            this.IsMouseCaptured &&
                            e.ButtonState == MouseButtonState.Released &&
                            e.ClickCount == 1)
                        {
                            this.ReleaseMouseCapture();

                            if (e.OriginalSource is UIElement originalSource
                                && originalSource.InputHitTest(e.GetPosition(originalSource)) != null)
                            {
                                this.RaiseRightTapped(e.MouseDevice, e.Timestamp);
                            }
                        }
                    }
                }
            }

            base.OnMouseRightButtonUp(e);
        }

        /// <summary>
        /// Adds nothing to the base double-click handling.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
        }

        #region IScreenViewActivationSupport implementation

        /// <summary>
        /// IsSignaled is set before the override runs, so it stays true even if SignalOverride
        /// throws. Any exception is logged and not rethrown.
        /// </summary>
        public void Signal()
        {
            try
            {
                this.IsSignaled = true;

                this.SignalOverride();
            }
            catch (Exception e)
            {
                Log.Error(e, "Unable to signal activation.");
            }
        }

        /// <summary>
        /// Hook for subclass work when activation is signalled; empty in the base.
        /// </summary>
        protected virtual void SignalOverride()
        {
        }

        /// <summary>
        /// Exceptions from the override are logged and swallowed, and the finally block clears
        /// IsSignaled whether or not the override succeeded.
        /// </summary>
        public void SignalEnd()
        {
            try
            {
                this.SignalEndOverride();
            }
            catch (Exception e)
            {
                Log.Error(e, "Unable to signal deactivation.");
            }
            finally
            {
                this.IsSignaled = false;
            }
        }

        /// <summary>
        /// Hook for subclass work when deactivation is signalled; empty in the base.
        /// </summary>
        protected virtual void SignalEndOverride()
        {
        }

        #endregion
    }
}
