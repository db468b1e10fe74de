/*
 * Wraps a PBToggleSwitch template part, reached through the inherited BaseControl, in a styled
 * switch whose state, colours, label and font are dependency properties. State moves in both
 * directions. Once TemplateApplied is true, a change to IsOn or Font is copied to the part or the
 * style, and UpdateVisual copies the current values whenever it runs. In the other direction, the
 * part's Checked and Unchecked events write the part's state back into IsOn, through the binding
 * source when the helper can do so, and then surface as this control's own bubbling events. The
 * equality check in UpdateBindingIfDefined stops the two directions from feeding each other.
 */
using System.Windows;
using System.Windows.Media;
using Obdenix.Runtime.Helpers;
using Obdenix.Controls;

namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// The generic argument fixes the type of BaseControl, so every BaseControl access in this
    /// class works on a PBToggleSwitch.
    /// </summary>
    public class ObdenixToggleSwitch : ObdenixFontBasedControl<PBToggleSwitch>
    {
        /// <summary>
        /// IsOn defaults to true, so a switch with no value set starts on. Besides UpdateVisual,
        /// its change callback is the only path by which an IsOn change reaches the part.
        /// </summary>
        public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register("IsOn", typeof(bool), typeof(ObdenixToggleSwitch), new PropertyMetadata(true, OnIsOnPropertyChanged));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(ObdenixToggleSwitch), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty OnContentProperty = DependencyProperty.Register("OnContent", typeof(string), typeof(ObdenixToggleSwitch), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty OffContentProperty = DependencyProperty.Register("OffContent", typeof(string), typeof(ObdenixToggleSwitch), new PropertyMetadata(string.Empty));
        /// <summary>
        /// Font defaults to the string "default", and its callback sends changes to the virtual
        /// UpdateFont.
        /// </summary>
        public static readonly DependencyProperty FontProperty = DependencyProperty.Register("Font", typeof(string), typeof(ObdenixToggleSwitch), new PropertyMetadata("default", OnFontPropertyChanged));
        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register("Radius", typeof(double), typeof(ObdenixToggleSwitch), new PropertyMetadata(10D));
        /// <summary>
        /// BorderBrush and OnBackgroundBrush both default to Constants.SystemAccentColorBrush, and
        /// the off background defaults to white. These appearance properties, like the others
        /// registered without a callback, get no handling in this class when they change.
        /// </summary>
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(ObdenixToggleSwitch), new PropertyMetadata(Constants.SystemAccentColorBrush));
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(ObdenixToggleSwitch), new PropertyMetadata(new Thickness(0)));
        public static readonly DependencyProperty OnBackgroundBrushProperty = DependencyProperty.Register("OnBackgroundBrush", typeof(Brush), typeof(ObdenixToggleSwitch), new PropertyMetadata(Constants.SystemAccentColorBrush));
        public static readonly DependencyProperty OffBackgroundBrushProperty = DependencyProperty.Register("OffBackgroundBrush", typeof(Brush), typeof(ObdenixToggleSwitch), new PropertyMetadata(Brushes.White));
        public static readonly DependencyProperty OnDotColorProperty = DependencyProperty.Register("OnDotColor", typeof(Brush), typeof(ObdenixToggleSwitch), new PropertyMetadata(Brushes.White));
        public static readonly DependencyProperty OffDotColorProperty = DependencyProperty.Register("OffDotColor", typeof(Brush), typeof(ObdenixToggleSwitch), new PropertyMetadata(Brushes.Black));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ObdenixToggleSwitch), new PropertyMetadata(string.Empty));
        /// <summary>
        /// The default padding is 10 on the left only, used with the default Right label placement.
        /// </summary>
        public static readonly DependencyProperty LabelPaddingProperty = DependencyProperty.Register("LabelPadding", typeof(Thickness), typeof(ObdenixToggleSwitch), new PropertyMetadata(new Thickness(10, 0, 0, 0)));
        public static readonly DependencyProperty LabelPositionProperty = DependencyProperty.Register("LabelPosition", typeof(ControlLabelPlacement), typeof(ObdenixToggleSwitch), new PropertyMetadata(ControlLabelPlacement.Right));
        /// <summary>
        /// All three events bubble, so a container can handle every switch inside it with one
        /// handler.
        /// </summary>
        public static readonly RoutedEvent CheckedEvent = EventManager.RegisterRoutedEvent("Checked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObdenixToggleSwitch));
        public static readonly RoutedEvent UncheckedEvent = EventManager.RegisterRoutedEvent("Unchecked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObdenixToggleSwitch));
        public static readonly RoutedEvent ToggledEvent = EventManager.RegisterRoutedEvent("Toggled", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObdenixToggleSwitch));
        public bool IsNewControl { get; set; }

        public bool IsOn
        {
            get { return (bool)GetValue(IsOnProperty); }
            set { SetValue(IsOnProperty, value); }
        }

        /// <summary>
        /// PropertyMetadata needs a static callback, so this one casts the owner and forwards to
        /// the virtual instance method, which a subclass can override.
        /// </summary>
        private static void OnIsOnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixToggleSwitch)d).OnIsOnChanged(
                (bool)e.OldValue,
                (bool)e.NewValue);
        }

        /// <summary>
        /// Before the template is applied, the new value is only stored in the property. It reaches
        /// the part when UpdateVisual runs and reads IsOn.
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
            ((ObdenixToggleSwitch)d).OnFontChanged(
                (string)e.OldValue,
                (string)e.NewValue);
        }

        /// <summary>
        /// Uses the same guard as OnIsOnChanged: an early font name waits in the property until
        /// UpdateVisual passes it on.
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

        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        public Thickness BorderThickness
        {
            get { return (Thickness)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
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
        /// A plain CLR shortcut with no dependency property behind it. Setting it writes both dot
        /// brushes, but reading it returns only OnDotColor. For example, after DotColor = Red and
        /// then OffDotColor = Blue, DotColor still reads Red.
        /// </summary>
        public Brush DotColor
        {
            set { OnDotColor = value; OffDotColor = value; }
            get { return OnDotColor; }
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
        /// Makes this control the event source, so handlers further up see the switch rather than
        /// its inner part.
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

        public ObdenixToggleSwitch()
        {
            // Points default style lookup at this type, so the theme style keyed to it supplies
            // the template.
            DefaultStyleKey = typeof(ObdenixToggleSwitch);

            // turn off tap handling
            IsTapEnabled = false;
        }

        /// <summary>
        /// The base setup runs first. The handlers attached here are the only route by which
        /// changes made on the part reach IsOn and this control's events.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            BaseControl.Checked += OnBaseControlChecked;
            BaseControl.Unchecked += OnBaseControlUnchecked;
            BaseControl.Toggled += OnBaseControlToggled;
        }

        /// <summary>
        /// After the base refresh, copies the full current state to the part, covering any IsOn or
        /// Font change that the TemplateApplied guards held back.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            UpdateIsOn(IsOn);
            UpdateFont(Font);
        }

        /// <summary>
        /// Setting the part's IsOn can bring a Checked or Unchecked event back into the handlers
        /// below. UpdateBindingIfDefined then finds both values equal and returns, so the round
        /// trip stops there.
        /// </summary>
        protected void UpdateIsOn(bool value)
        {
            BaseControl.IsOn = value;
        }

        /// <summary>
        /// Virtual so that a subclass can change how a font name becomes styling. By default it
        /// hands this control and the name to the inherited UpdateStyleForControl.
        /// </summary>
        protected virtual void UpdateFont(string font)
        {
            UpdateStyleForControl(this, font);
        }

        /// <summary>
        /// Syncs IsOn before raising Checked, so that when the fallback assignment runs, handlers
        /// already read the new state from IsOn.
        /// </summary>
        private void OnBaseControlChecked(object sender, RoutedEventArgs e)
        {
            UpdateBindingIfDefined();
            RaiseChecked();
        }

        private void OnBaseControlUnchecked(object sender, RoutedEventArgs e)
        {
            UpdateBindingIfDefined();
            RaiseUnchecked();
        }

        /// <summary>
        /// Toggled is passed through without syncing IsOn, because the state copy happens only in
        /// the Checked and Unchecked paths.
        /// </summary>
        private void OnBaseControlToggled(object sender, RoutedEventArgs e)
        {
            RaiseToggled();
        }

        /// <summary>
        /// Trace: IsOn is true and the user turns the part off. The values differ, so the helper is
        /// asked to write false to the binding source. If it returns false, IsOn is set to false
        /// directly, which calls UpdateIsOn(false) and sets the part to the value it already holds.
        /// When the change started from IsOn instead, both values already match and nothing is
        /// written.
        /// </summary>
        private void UpdateBindingIfDefined()
        {
            if (IsOn == BaseControl.IsOn) return;
            if (!BindingHelper.TryUpdateBindingSourceForBoolean(this, IsOnProperty, BaseControl.IsOn))
                IsOn = BaseControl.IsOn;
        }
    }
}
