/*
 * Exposes a time picker whose value is a string and mirrors it into an inner PbTimePicker held as
 * BaseControl. Value flows in through UpdateValue, which parses it with InputFormat under the
 * invariant culture and sets BaseControl.Value. Picks made in the inner control flow back through
 * BaseControlOnValueChanged, which formats the DateTime with the same InputFormat, writes it to
 * the binding source or to Value, and raises TextChanged. The _updatingValueFromSource flag is the
 * shared state that stops a value pushed in from being written straight back. Appearance settings
 * reach the inner control only once TemplateApplied is true, and UpdateVisual pushes all of them
 * in one pass.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Obdenix.Runtime.Helpers;
using System.Windows.Media;

namespace Obdenix.Runtime.Controls
{
    public class ObdenixSfTimePicker : ObdenixFontBasedControl<Obdenix.Controls.PbTimePicker>
    {
        /// <summary>
        /// True only while UpdateValue is assigning BaseControl.Value, so BaseControlOnValueChanged
        /// can skip the write-back for changes that came from Value itself. A finally block clears
        /// it, so a failed parse or a logging call cannot leave it stuck at true.
        /// </summary>
        private bool _updatingValueFromSource;

        /// <summary>
        /// String form of the selected time, empty when nothing is selected; every change, whether
        /// local or from a binding, reaches UpdateControlValue through OnValuePropertyChanged.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value",
            typeof(string),
            typeof(ObdenixSfTimePicker),
            new PropertyMetadata(string.Empty, OnValuePropertyChanged));

        public string Value
        {
            get => (string)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixSfTimePicker)d).UpdateValueOfControl();
        }

        private void UpdateValueOfControl()
        {
            UpdateControlValue();
        }

        /// <summary>
        /// Direct routing means the event is raised only on this control and does not bubble to
        /// ancestors.
        /// </summary>
        public static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent(
            "TextChanged", RoutingStrategy.Direct, typeof(TextChangedEventHandler), typeof(ObdenixSfTimePicker));

        public event TextChangedEventHandler TextChanged
        {
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }

        protected virtual void OnTextChanged(TextChangedEventArgs e)
        {
            RaiseEvent(e);
        }

        /// <summary>
        /// Re-wraps the incoming args so the event carries this control's TextChangedEvent as its
        /// routed event, keeping the undo action and change list.
        /// </summary>
        protected void RaiseTextChanged(TextChangedEventArgs e)
        {
            OnTextChanged(new TextChangedEventArgs(TextChangedEvent, e.UndoAction, e.Changes));
        }

        /// <summary>
        /// Format string used in both directions: TryParseExact reads Value with it, and ToString
        /// writes the inner control's DateTime back with it, so a string the picker writes can be
        /// parsed again by the same format.
        /// </summary>
        public static readonly DependencyProperty InputFormatProperty = DependencyProperty.Register(
            nameof(InputFormat),
            typeof(string),
            typeof(ObdenixSfTimePicker),
            new PropertyMetadata());

        public string InputFormat
        {
            get => (string)GetValue(InputFormatProperty);
            set => SetValue(InputFormatProperty, value);
        }

        public static readonly DependencyProperty OutputFormatProperty = DependencyProperty.Register(
            nameof(OutputFormat),
            typeof(string),
            typeof(ObdenixSfTimePicker),
            new PropertyMetadata());

        public string OutputFormat
        {
            get => (string)GetValue(OutputFormatProperty);
            set => SetValue(OutputFormatProperty, value);
        }

        public static readonly DependencyProperty OutputLanguageProperty = DependencyProperty.Register(
            nameof(OutputLanguage),
            typeof(string),
            typeof(ObdenixSfTimePicker),
            new PropertyMetadata());

        public string OutputLanguage
        {
            get => (string)GetValue(OutputLanguageProperty);
            set => SetValue(OutputLanguageProperty, value);
        }

        /// <summary>
        /// Name of the style applied to the inner control through UpdateStyleForControl; the
        /// default is the literal "default".
        /// </summary>
        public static readonly DependencyProperty FontProperty = DependencyProperty.Register(
            nameof(Font),
            typeof(string),
            typeof(ObdenixSfTimePicker),
            new PropertyMetadata(
                "default",
                OnFontPropertyChanged));

        public string Font
        {
            get => (string)GetValue(FontProperty);
            set => SetValue(FontProperty, value);
        }

        private static void OnFontPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixSfTimePicker)d).OnFontChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Before the template is applied there is no inner control to style; UpdateVisual applies
        /// the current Font once it is.
        /// </summary>
        protected virtual void OnFontChanged(string oldValue, string newValue)
        {
            if (TemplateApplied)
            {
                UpdateFont(newValue);
            }
        }

        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
            nameof(CornerRadius),
            typeof(CornerRadius),
            typeof(ObdenixSfTimePicker),
            new PropertyMetadata(
                new CornerRadius(2.0)));

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public static readonly DependencyProperty IconColorProperty = DependencyProperty.Register(
            nameof(IconColor),
            typeof(Brush),
            typeof(ObdenixSfTimePicker),
            new PropertyMetadata(null, OnIconColorPropertyChanged));

        public Brush IconColor
        {
            get => (Brush)GetValue(IconColorProperty);
            set => SetValue(IconColorProperty, value);
        }

        private static void OnIconColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixSfTimePicker)d).UpdateIconColor();
        }

        private void UpdateIconColor()
        {
            if (TemplateApplied)
            {
                BaseControl.IconColor = IconColor;
            }
        }

        public static readonly DependencyProperty PopupBackgroundFallbackProperty = DependencyProperty.Register(
            nameof(PopupBackgroundFallback),
            typeof(Brush),
            typeof(ObdenixSfTimePicker),
            new PropertyMetadata(default(Brush), OnPopupBackgroundFallbackPropertyChanged));

        public Brush PopupBackgroundFallback
        {
            get => (Brush)GetValue(PopupBackgroundFallbackProperty);
            set => SetValue(PopupBackgroundFallbackProperty, value);
        }

        private static void OnPopupBackgroundFallbackPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixSfTimePicker)d).UpdatePopupBackgroundFallback();
        }

        /// <summary>
        /// A null fallback is not forwarded, so clearing this property leaves whatever brush the
        /// inner control already has.
        /// </summary>
        private void UpdatePopupBackgroundFallback()
        {
            if (TemplateApplied && PopupBackgroundFallback != null)
            {
                BaseControl.PopupBackgroundFallback = PopupBackgroundFallback;
            }
        }

        public ObdenixSfTimePicker()
        {
            DefaultStyleKey = typeof(ObdenixSfTimePicker);
        }

        /// <summary>
        /// Runs once the template parts exist and pushes every mirrored setting to the inner
        /// control, so values set earlier are not lost.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();

            // Background and BorderBrush have no metadata callback here, so their changes are
            // observed through registered callbacks that OnUnloaded removes again.
            this.RegisterPropertyChangedCallback(BackgroundProperty, OnBackgroundPropertyChanged);
            this.RegisterPropertyChangedCallback(BorderBrushProperty, OnBorderBrushPropertyChanged);

            // Detaching before the initial UpdateValue keeps that push from raising TextChanged.
            // The -=/+= pair leaves exactly one subscription even if UpdateVisual runs more than
            // once.
            BaseControl.ValueChanged -= BaseControlOnValueChanged;
            UpdateValue(Value);
            BaseControl.ValueChanged += BaseControlOnValueChanged;

            UpdateFont(Font);

            UpdateControlStyle();
        }

        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            base.OnUnloaded(sender, e);

            this.UnregisterPropertyChangedCallback(BackgroundProperty, OnBackgroundPropertyChanged);
            this.UnregisterPropertyChangedCallback(BorderBrushProperty, OnBorderBrushPropertyChanged);
        }

        private void OnBackgroundPropertyChanged(object sender, EventArgs e)
        {
            if (TemplateApplied)
            {
                BaseControl.Background = Background;
            }
        }

        private void OnBorderBrushPropertyChanged(object sender, EventArgs e)
        {
            if (TemplateApplied)
            {
                BaseControl.BorderBrush = BorderBrush;
            }
        }

        /// <summary>
        /// Reacts to a time chosen in the inner control. Example: with InputFormat "HH:mm",
        /// choosing 9:05 gives formattedValue "09:05", and clearing the picker gives an empty
        /// string.
        /// </summary>
        private void BaseControlOnValueChanged(object sender, RoutedPropertyChangedEventArgs<DateTime?> e)
        {
            if (TemplateApplied)
            {
                if (!_updatingValueFromSource)
                {
                    var formattedValue = BaseControl.Value == null ? string.Empty: BaseControl.Value.Value.ToString(InputFormat, CultureInfo.InvariantCulture);
                    
                    // Update the Value property with the new value, using one way to source binding without overriding it with a constant value if there is no data binding.
                    if (!BindingHelper.TryUpdateBindingSourceForStringOrNumber(
                            this,
                            ValueProperty,
                            formattedValue,
                            null)
                        && BindingOperations.GetBindingExpression(this, ValueProperty) == null)
                    {
                        // Assigning Value re-enters OnValuePropertyChanged and UpdateValue, where
                        // the flag stops any resulting ValueChanged from being written back a
                        // second time.
                        Value = formattedValue;
                    }
                }
                
                // Raised outside the flag check, so listeners hear about every inner change,
                // including those caused by setting Value after the template was applied.
                RaiseTextChanged(new TextChangedEventArgs(TextChangedEvent, UndoAction.None));
            }
        }

        private void UpdateControlValue()
        {
            if (TemplateApplied)
            {
                UpdateValue(Value);
            }
        }

        /// <summary>
        /// Maps a string onto the inner control. Blank or whitespace clears it, a string that
        /// matches InputFormat exactly selects that time, and anything else clears it and logs a
        /// warning. Example: with InputFormat "HH:mm", "14:30" parses and, since the format has no
        /// date part, takes the current date; "2:30 PM" fails and leaves the picker empty.
        /// </summary>
        protected virtual void UpdateValue(string value)
        {
            _updatingValueFromSource = true;
            try
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    BaseControl.Value = null;
                    return;
                }

                if (DateTime.TryParseExact(value, InputFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
                {
                    BaseControl.Value = result;
                    return;
                }

                BaseControl.Value = null;
                Common.Logging.Log.Warning($"Current value '{value}' is not match selected in designer data format.");
            }
            finally
            {
                _updatingValueFromSource = false;
            }
        }

        protected virtual void UpdateFont(string font)
        {
            UpdateStyleForControl(BaseControl, font);
        }

        protected void UpdateControlStyle()
        {
            BaseControl.Background = Background;
            BaseControl.BorderBrush = BorderBrush;
            BaseControl.BorderThickness = BorderThickness;
            BaseControl.IconColor = IconColor;
            UpdatePopupBackgroundFallback();
        }

        /// <summary>
        /// Closes the inner control's drop-down; the null check covers calls made before the inner
        /// control exists.
        /// </summary>
        protected override void SignalEndOverride()
        {
            if (BaseControl != null)
            {
                BaseControl.IsDropDownOpen = false;
            }
        }
    }
}
