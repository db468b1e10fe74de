/*
 * Presents a PBToggleSwitchOld part as a styled switch whose state, on and off brushes, label and
 * font are dependency properties. Once TemplateApplied is true, the change callbacks push IsOn and
 * Font to the part and the style, and UpdateVisual pushes them again whenever it runs. The part's
 * Checked and Unchecked events copy its state back into IsOn, using the binding source when the
 * helper can, and then surface as this control's own bubbling events. Toggled is forwarded
 * unchanged. The border colour is chosen per state from two brushes, and BorderBrush sets both at
 * once.
 */
using System.Windows;
using System.Windows.Media;
using Obdenix.Runtime.Helpers;
using Obdenix.Controls;

namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// Older switch with separate on and off border brushes and no BorderThickness. Apart from
    /// those, it keeps IsOn and its template part in step exactly as ObdenixToggleSwitch does.
    /// </summary>
    public class ObdenixToggleSwitchOld : ObdenixFontBasedControl<PBToggleSwitchOld>
    {
        /// <summary>
        /// Starts on by default. A value set before the template exists is kept and handed to the
        /// part by UpdateVisual.
        /// </summary>
        public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register("IsOn", typeof(bool), typeof(ObdenixToggleSwitchOld), new PropertyMetadata(true, OnIsOnPropertyChanged));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(ObdenixToggleSwitchOld), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty OnContentProperty = DependencyProperty.Register("OnContent", typeof(string), typeof(ObdenixToggleSwitchOld), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty OffContentProperty = DependencyProperty.Register("OffContent", typeof(string), typeof(ObdenixToggleSwitchOld), new PropertyMetadata(string.Empty));
        /// <summary>
        /// Font names default to "default", and the callback sends changes through the virtual
        /// UpdateFont.
        /// </summary>
        public static readonly DependencyProperty FontProperty = DependencyProperty.Register("Font", typeof(string), typeof(ObdenixToggleSwitchOld), new PropertyMetadata("default", OnFontPropertyChanged));
        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register("Radius", typeof(double), typeof(ObdenixToggleSwitchOld), new PropertyMetadata(10D));
        /// <summary>
        /// Border and background brushes come in on and off pairs. The on border and on background
        /// both default to the accent brush, the off border to black and the off background to
        /// white. None of these brushes has a change callback in this class.
        /// </summary>
        public static readonly DependencyProperty OnBorderBrushProperty = DependencyProperty.Register("OnBorderBrush", typeof(Brush), typeof(ObdenixToggleSwitchOld), new PropertyMetadata(Constants.SystemAccentColorBrush));
        public static readonly DependencyProperty OffBorderBrushProperty = DependencyProperty.Register("OffBorderBrush", typeof(Brush), typeof(ObdenixToggleSwitchOld), new PropertyMetadata(Brushes.Black));
        public static readonly DependencyProperty OnBackgroundBrushProperty = DependencyProperty.Register("OnBackgroundBrush", typeof(Brush), typeof(ObdenixToggleSwitchOld), new PropertyMetadata(Constants.SystemAccentColorBrush));
        public static readonly DependencyProperty OffBackgroundBrushProperty = DependencyProperty.Register("OffBackgroundBrush", typeof(Brush), typeof(ObdenixToggleSwitchOld), new PropertyMetadata(Brushes.White));
        public static readonly DependencyProperty OnDotColorProperty = DependencyProperty.Register("OnDotColor", typeof(Brush), typeof(ObdenixToggleSwitchOld), new PropertyMetadata(Brushes.White));
        public static readonly DependencyProperty OffDotColorProperty = DependencyProperty.Register("OffDotColor", typeof(Brush), typeof(ObdenixToggleSwitchOld), new PropertyMetadata(Brushes.Black));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ObdenixToggleSwitchOld), new PropertyMetadata(string.Empty));
        /// <summary>
        /// By default the label has 10 units of padding on the left only and is placed to the
        /// right.
        /// </summary>
        public static readonly DependencyProperty LabelPaddingProperty = DependencyProperty.Register("LabelPadding", typeof(Thickness), typeof(ObdenixToggleSwitchOld), new PropertyMetadata(new Thickness(10, 0, 0, 0)));
        public static readonly DependencyProperty LabelPositionProperty = DependencyProperty.Register("LabelPosition", typeof(ControlLabelPlacement), typeof(ObdenixToggleSwitchOld), new PropertyMetadata(ControlLabelPlacement.Right));
        /// <summary>
        /// Bubbling routing lets an ancestor listen for any switch inside it.
        /// </summary>
        public static readonly RoutedEvent CheckedEvent = EventManager.RegisterRoutedEvent("Checked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObdenixToggleSwitchOld));
        public static readonly RoutedEvent UncheckedEvent = EventManager.RegisterRoutedEvent("Unchecked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObdenixToggleSwitchOld));
        public static readonly RoutedEvent ToggledEvent = EventManager.RegisterRoutedEvent("Toggled", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObdenixToggleSwitchOld));

        public bool IsOn
        {
            get { return (bool)GetValue(IsOnProperty); }
            set { SetValue(IsOnProperty, value); }
        }

        /// <summary>
        /// Forwards from the static metadata callback to an instance method that a subclass can
        /// override.
        /// </summary>
        private static void OnIsOnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixToggleSwitchOld)d).OnIsOnChanged(
                (bool)e.OldValue,
                (bool)e.NewValue);
        }

        /// <summary>
        /// Nothing reaches the part until TemplateApplied is true. Until then the value only sits
        /// in IsOnProperty.
        /// </summary>
        protected virtual void OnIsOnChanged(bool oldValue, bool newValue)
        {
            if (TemplateApplied)
                UpdateIsOn(newValue);
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public string OnContent
        {
            get { return (string)GetValue(OnContentProperty); }
            set { SetValue(OnContentProperty, value); }
        }

        public string OffContent
        {
            get { return (string)GetValue(OffContentProperty); }
            set { SetValue(OffContentProperty, value); }
        }

        public string Font
        {
            get { return (string)GetValue(FontProperty); }
            set { SetValue(FontProperty, value); }
        }

        private static void OnFontPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixToggleSwitchOld)d).OnFontChanged(
                (string)e.OldValue,
                (string)e.NewValue);
        }

        /// <summary>
        /// Mirrors OnIsOnChanged: an early font change is held in the property and applied by
        /// UpdateVisual.
        /// </summary>
        protected virtual void OnFontChanged(string oldValue, string newValue)
        {
            if (TemplateApplied)
                UpdateFont(newValue);
        }

        public double Radius
        {
            get { return (double)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }

        public Brush OnBorderBrush
        {
            get { return (Brush)GetValue(OnBorderBrushProperty); }
            set { SetValue(OnBorderBrushProperty, value); }
        }

        public Brush OffBorderBrush
        {
            get { return (Brush)GetValue(OffBorderBrushProperty); }
            set { SetValue(OffBorderBrushProperty, value); }
        }

        public Brush OnBackgroundBrush
        {
            get { return (Brush)GetValue(OnBackgroundBrushProperty); }
            set { SetValue(OnBackgroundBrushProperty, value); }
        }

        public Brush OffBackgroundBrush
        {
            get { return (Brush)GetValue(OffBackgroundBrushProperty); }
            set { SetValue(OffBackgroundBrushProperty, value); }
        }

        public Brush OnDotColor
        {
            get { return (Brush)GetValue(OnDotColorProperty); }
            set { SetValue(OnDotColorProperty, value); }
        }

        public Brush OffDotColor
        {
            get { return (Brush)GetValue(OffDotColorProperty); }
            set { SetValue(OffDotColorProperty, value); }
        }

        /// <summary>
        /// Not a dependency property, so it has no default or callback of its own. It writes both
        /// dot brushes but reads back only the on brush.
        /// </summary>
        public Brush DotColor
        {
            set { OnDotColor = value; OffDotColor = value; }
            get { return OnDotColor; }
        }

        /// <summary>
        /// Follows the DotColor pattern for the border pair. Assigning Gray sets both OnBorderBrush
        /// and OffBorderBrush to Gray, but if OffBorderBrush is later set to Black, BorderBrush
        /// still returns Gray.
        /// </summary>
        public Brush BorderBrush
        {
            set { OnBorderBrush = value; OffBorderBrush = value; }
            get { return OnBorderBrush; }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Thickness LabelPadding
        {
            get { return (Thickness)GetValue(LabelPaddingProperty); }
            set { SetValue(LabelPaddingProperty, value); }
        }

        public ControlLabelPlacement LabelPosition
        {
            get { return (ControlLabelPlacement)GetValue(LabelPositionProperty); }
            set { SetValue(LabelPositionProperty, value); }
        }

        public event RoutedEventHandler Checked
        {
            add { AddHandler(CheckedEvent, value); }
            remove { RemoveHandler(CheckedEvent, value); }
        }

        /// <summary>
        /// The routed args name this control as the source, not the inner part whose event
        /// triggered it.
        /// </summary>
        protected void RaiseChecked()
        {
            RaiseEvent(new RoutedEventArgs(CheckedEvent, this));
        }

        public event RoutedEventHandler Unchecked
        {
            add { AddHandler(UncheckedEvent, value); }
            remove { RemoveHandler(UncheckedEvent, value); }
        }

        protected void RaiseUnchecked()
        {
            RaiseEvent(new RoutedEventArgs(UncheckedEvent, this));
        }

        public event RoutedEventHandler Toggled
        {
            add { AddHandler(ToggledEvent, value); }
            remove { RemoveHandler(ToggledEvent, value); }
        }

        protected void RaiseToggled()
        {
            RaiseEvent(new RoutedEventArgs(ToggledEvent, this));
        }

        public ObdenixToggleSwitchOld()
        {
            // Makes the theme style keyed to this type the one applied to it.
            DefaultStyleKey = typeof(ObdenixToggleSwitchOld);

            // turn off tap handling
            IsTapEnabled = false;
        }

        /// <summary>
        /// Hooks the part's three events after the base template setup. Without these handlers,
        /// changes made on the part would never reach IsOn or raise this control's events.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            BaseControl.Checked += OnBaseControlChecked;
            BaseControl.Unchecked += OnBaseControlUnchecked;
            BaseControl.Toggled += OnBaseControlToggled;
        }

        /// <summary>
        /// Re-sends IsOn and Font after the base refresh, so values set while the template guards
        /// were closed are not lost.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            UpdateIsOn(IsOn);
            UpdateFont(Font);
        }

        /// <summary>
        /// Writing the part's state may bring a Checked or Unchecked event back from the part. The
        /// equality test in UpdateBindingIfDefined ends that loop.
        /// </summary>
        protected void UpdateIsOn(bool value)
        {
            BaseControl.IsOn = value;
        }

        /// <summary>
        /// Overridable font hook. By default it passes this control and the font name to
        /// UpdateStyleForControl.
        /// </summary>
        protected virtual void UpdateFont(string font)
        {
            UpdateStyleForControl(this, font);
        }

        private void OnBaseControlChecked(object sender, RoutedEventArgs e)
        {
            UpdateBindingIfDefined();
            RaiseChecked();
        }

        /// <summary>
        /// Updates IsOn before raising Unchecked, so that after a fallback assignment, handlers
        /// that read IsOn see it off.
        /// </summary>
        private void OnBaseControlUnchecked(object sender, RoutedEventArgs e)
        {
            UpdateBindingIfDefined();
            RaiseUnchecked();
        }

        /// <summary>
        /// Only forwards the event; the Checked and Unchecked handlers bring IsOn in line.
        /// </summary>
        private void OnBaseControlToggled(object sender, RoutedEventArgs e)
        {
            RaiseToggled();
        }

        /// <summary>
        /// Returns at once when IsOn already matches the part, as it does when the change began
        /// with IsOn. Otherwise the part's value goes to the binding source if the helper can write
        /// it, or to IsOn directly if the helper returns false. That direct set calls UpdateIsOn
        /// with a value the part already holds.
        /// </summary>
        private void UpdateBindingIfDefined()
        {
            if (IsOn == BaseControl.IsOn) return;
            if (!BindingHelper.TryUpdateBindingSourceForBoolean(this, IsOnProperty, BaseControl.IsOn))
                IsOn = BaseControl.IsOn;
        }
    }
}
