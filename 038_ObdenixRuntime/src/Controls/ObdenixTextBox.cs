/*
 * Wraps the inner text box held in BaseControl (a PBUniversalTextBox) as a control whose Text is
 * committed from the inner box only on Enter or when the inner box loses focus, not on each
 * keystroke. Property change callbacks reach the inner control only once TemplateApplied is true;
 * before that, InitializeTemplate and UpdateVisual apply the current values. When the Text binding
 * resolves to a number element, or the inner input type is Numeric, the committed value goes
 * through KeyboardHelper's numeric conversion while the inner box keeps showing what the user
 * typed. The _keyPressed flag decides whether a change of the inner text raises this control's
 * routed TextChanged, and optional regex validation keeps IsValid up to date.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Obdenix.Controls;
using Obdenix.Runtime.Helpers;

namespace Obdenix.Runtime.Controls;

public class ObdenixTextBox : ObdenixFontBasedControl<PBUniversalTextBox>
{
        /// <summary>
        /// Set by any key press and cleared by key release, focus loss, an Enter that commits a
        /// changed value, or the next inner TextChanged. While it is true, an inner text change is
        /// taken as typing and does not raise this control's TextChanged.
        /// </summary>
        bool _keyPressed = false;
        #region Dependency Properties
        /// <summary>
        /// Defaults to an empty string. Every change, including the commits from Enter and focus
        /// loss, revalidates through OnTextChanged once the template is applied.
        /// </summary>
        public static readonly DependencyProperty TextProperty
            = DependencyProperty.Register(nameof(Text), typeof(string), typeof(ObdenixTextBox),
                new PropertyMetadata(string.Empty, OnTextPropertyChanged));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixTextBox)d;
            control.OnTextChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Before the template is applied, validation is skipped here; UpdateVisual later calls
        /// UpdateIsValid(Text).
        /// </summary>
        protected virtual void OnTextChanged(string oldValue, string newValue)
        {
            if (TemplateApplied)
            {
                UpdateIsValid(newValue);
            }
        }

        /// <summary>
        /// The string is passed unchanged to UpdateStyleForControl as the style for BaseControl;
        /// its default is "default".
        /// </summary>
        public static readonly DependencyProperty FontProperty
            = DependencyProperty.Register(nameof(Font), typeof(string), typeof(ObdenixTextBox),
                new PropertyMetadata("default", OnFontPropertyChanged));

        public string Font
        {
            get => (string)GetValue(FontProperty);
            set => SetValue(FontProperty, value);
        }
        private static void OnFontPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixTextBox)d;
            control.OnFontChanged((string)e.OldValue, (string)e.NewValue);
        }
        protected virtual void OnFontChanged(string oldValue, string newValue)
        {
            if (TemplateApplied)
            {
                UpdateFont(newValue);
            }
        }

        /// <summary>
        /// Align, VAlign and Multiline have no change callback in this class.
        /// </summary>
        public static readonly DependencyProperty AlignProperty
            = DependencyProperty.Register(nameof(Align), typeof(HorizontalAlignment), typeof(ObdenixTextBox),
                new PropertyMetadata(HorizontalAlignment.Left));

        public HorizontalAlignment Align
        {
            get => (HorizontalAlignment)GetValue(AlignProperty);
            set => SetValue(AlignProperty, value);
        }

        public static readonly DependencyProperty VAlignProperty
            = DependencyProperty.Register(nameof(VAlign), typeof(VerticalAlignment), typeof(ObdenixTextBox),
                new PropertyMetadata(VerticalAlignment.Top));

        public VerticalAlignment VAlign
        {
            get => (VerticalAlignment)GetValue(VAlignProperty);
            set => SetValue(VAlignProperty, value);
        }

        public static readonly DependencyProperty MultilineProperty
            = DependencyProperty.Register(nameof(Multiline), typeof(bool), typeof(ObdenixTextBox),
                new PropertyMetadata(false));

        public bool Multiline
        {
            get => (bool)GetValue(MultilineProperty);
            set => SetValue(MultilineProperty, value);
        }

        /// <summary>
        /// True gives both scroll bars of the inner box Auto visibility; false hides both.
        /// </summary>
        public static readonly DependencyProperty ScrollableProperty
            = DependencyProperty.Register(nameof(Scrollable), typeof(bool), typeof(ObdenixTextBox),
                new PropertyMetadata(false, OnScrollablePropertyChanged));

        public bool Scrollable
        {
            get => (bool)GetValue(ScrollableProperty);
            set => SetValue(ScrollableProperty, value);
        }
        private static void OnScrollablePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixTextBox)d;
            control.OnScrollableChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        protected virtual void OnScrollableChanged(bool oldValue, bool newValue)
        {
            if (TemplateApplied)
            {
                UpdateVerticalScrollBarVisibility();
            }
        }

        /// <summary>
        /// The numeric checks in this class read BaseControl.InputType, not this property.
        /// </summary>
        public static readonly DependencyProperty InputTypeProperty
            = DependencyProperty.Register(nameof(InputType), typeof(PBTextBoxInputType), typeof(ObdenixTextBox),
                new PropertyMetadata(PBTextBoxInputType.Text));

        public PBTextBoxInputType InputType
        {
            get => (PBTextBoxInputType)GetValue(InputTypeProperty);
            set => SetValue(InputTypeProperty, value);
        }

        /// <summary>
        /// Toggling this revalidates the current Text at once; turning it off forces IsValid back
        /// to true.
        /// </summary>
        public static readonly DependencyProperty DataValidationProperty =
            DependencyProperty.Register(nameof(DataValidation), typeof(bool), typeof(ObdenixTextBox),
                new PropertyMetadata(false, OnDataValidationPropertyChanged));

        public bool DataValidation
        {
            get => (bool)GetValue(DataValidationProperty);
            set => SetValue(DataValidationProperty, value);
        }
        private static void OnDataValidationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixTextBox)d;
            control.OnDataValidationChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        protected virtual void OnDataValidationChanged(bool oldValue, bool newValue)
        {
            if (TemplateApplied)
            {
                UpdateIsValid(Text);
            }
        }

        /// <summary>
        /// Written only by UpdateIsValid. It defaults to true, so a box without validation counts
        /// as valid.
        /// </summary>
        public static readonly DependencyProperty IsValidProperty =
            DependencyProperty.Register(nameof(IsValid), typeof(bool), typeof(ObdenixTextBox),
                new PropertyMetadata(true));
        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            set => SetValue(IsValidProperty, value);
        }

        /// <summary>
        /// Callers pass either Text or the live BaseControl.InnerText. Regex.IsMatch succeeds on a
        /// match anywhere in the text unless the pattern is anchored: pattern \d+ accepts "ab1",
        /// while ^\d+$ rejects it. A malformed pattern makes Regex.IsMatch throw ArgumentException.
        /// </summary>
        protected virtual void UpdateIsValid(string text)
        {
            if (DataValidation && !RegexPattern.IsNullOrWhiteSpace())
            {
                IsValid = Regex.IsMatch(text, RegexPattern);
            }
            else
            {
                IsValid = true;
            }
        }

        public static readonly DependencyProperty RegexPatternProperty =
            DependencyProperty.Register(nameof(RegexPattern), typeof(string), typeof(ObdenixTextBox),
                new PropertyMetadata(string.Empty));

        public string RegexPattern
        {
            get => (string)GetValue(RegexPatternProperty);
            set => SetValue(RegexPatternProperty, value);
        }

        public static readonly DependencyProperty InvalidColorProperty =
            DependencyProperty.Register(nameof(InvalidColor), typeof(Brush), typeof(ObdenixTextBox),
                new PropertyMetadata(Brushes.Black));
        public Brush InvalidColor
        {
            get => (Brush)GetValue(InvalidColorProperty);
            set => SetValue(InvalidColorProperty, value);
        }

        public static readonly DependencyProperty InnerBackgroundProperty =
            DependencyProperty.Register(nameof(InnerBackground), typeof(Brush), typeof(ObdenixTextBox), 
                new PropertyMetadata(Brushes.White, OnInnerBackgroundPropertyChanged));
        public Brush InnerBackground
        {
            get => (Brush)GetValue(InnerBackgroundProperty);
            set => SetValue(InnerBackgroundProperty, value);
        }
        private static void OnInnerBackgroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixTextBox)d;
            control.OnInnerBackgroundChanged((Brush)e.OldValue, (Brush)e.NewValue);
        }
        protected virtual void OnInnerBackgroundChanged(Brush oldValue, Brush newValue)
        {
            if (TemplateApplied)
            {
                UpdateInnerBackground(newValue);
            }
        }

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(ObdenixTextBox),
                new PropertyMetadata(new CornerRadius()));

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// Attached to the inherited Padding property through the metadata override in the static
        /// constructor.
        /// </summary>
        private static void OnPaddingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixTextBox)d;
            control.OnPaddingChanged((Thickness)e.OldValue, (Thickness)e.NewValue);
        }
        protected virtual void OnPaddingChanged(Thickness oldValue, Thickness newValue)
        {
            if (TemplateApplied)
            {
                UpdateOverridePadding(newValue);
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// A bubbling routed event raised by this control itself, separate from the inner box's own
        /// TextChanged.
        /// </summary>
        public static readonly RoutedEvent TextChangedEvent =
            EventManager.RegisterRoutedEvent("TextChanged",
                RoutingStrategy.Bubble, typeof(TextChangedEventHandler), typeof(ObdenixTextBox));
        
        public event TextChangedEventHandler TextChanged
        {
            add => AddHandler(TextChangedEvent, value);
            remove => RemoveHandler(TextChangedEvent, value);
        }
        protected virtual void OnTextChanged(TextChangedEventArgs e)
        {
            RaiseEvent(e);
        }


        /// <summary>
        /// The UndoAction and Changes are copied into new arguments tied to TextChangedEvent, so
        /// handlers receive this control's event. Validation then uses the live inner text, which
        /// can differ from Text until the next commit.
        /// </summary>
        protected void RaiseTextChanged(TextChangedEventArgs e)
        {
            OnTextChanged(new TextChangedEventArgs(TextChangedEvent, e.UndoAction, e.Changes));
            if (TemplateApplied)
            {
                UpdateIsValid(BaseControl.InnerText);
            }
        }
        #endregion

        /// <summary>
        /// Gives Padding a default of zero for this type and hooks the change callback, so a
        /// Padding value set on this control is moved onto the inner box.
        /// </summary>
        static ObdenixTextBox()
        {
            PaddingProperty.OverrideMetadata(typeof(ObdenixTextBox),
                new FrameworkPropertyMetadata(new Thickness(0D), OnPaddingPropertyChanged));
        }
        /// <summary>
        /// The handler listens to the preview event so that a tap is seen before child elements
        /// handle the click.
        /// </summary>
        public ObdenixTextBox()
        {
            DefaultStyleKey = typeof(ObdenixTextBox);
            PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
        }
        /// <summary>
        /// The handlers are attached to BaseControl after the base initialization. NormalizeText
        /// runs last, so a numeric value is shown with a normalized decimal separator from the
        /// start.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
            BaseControl.PreviewKeyDown += BaseControl_PreviewKeyDown;
            BaseControl.KeyUp += BaseControl_KeyUp;
            BaseControl.LostFocus += BaseControl_LostFocus;
            BaseControl.TextChanged += BaseControl_TextChanged;
            UpdateVerticalScrollBarVisibility();
            NormalizeText();
        }

    /// <summary>
    /// Trace: typing a character sets _keyPressed in PreviewKeyDown, so the resulting change is not
    /// raised here and the flag is cleared. A change made by code with no key pending finds the
    /// flag false, so TextChanged is raised and the text is revalidated.
    /// </summary>
    private void BaseControl_TextChanged(object sender, TextChangedEventArgs e)
    {
        if(!_keyPressed)
            RaiseTextChanged(new TextChangedEventArgs(TextChangedEvent,UndoAction.None));
        _keyPressed = false;
    }


    /// <summary>
    /// Reapplies font, padding, background and validity, which the property callbacks skip while
    /// the template is not applied.
    /// </summary>
    protected override void UpdateVisual()
        {
            base.UpdateVisual();
            UpdateFont(Font);
            UpdatePadding(PaddingValue);
            UpdateInnerBackground(InnerBackground);
            UpdateIsValid(Text);
        }

        protected virtual void UpdateFont(string font)
        {
            UpdateStyleForControl(BaseControl, font);
        }

        /// <summary>
        /// The outer PaddingTop, PaddingLeft, PaddingRight and PaddingBottom are zeroed and the
        /// whole thickness is given to BaseControl, so the padding applies inside the inner box
        /// only.
        /// </summary>
        protected virtual void UpdatePadding(Thickness padding)
        {
            if (TemplateApplied)
            {
                PaddingTop = 0;
                PaddingLeft = 0;
                PaddingRight = 0;
                PaddingBottom = 0;
                BaseControl.Padding = padding;
            }
        }

        /// <summary>
        /// Only Title is checked. When Title is null or empty (the negation of IsNotNullOrEmpty),
        /// the outer Background becomes transparent; otherwise Background is left as it is.
        /// </summary>
        protected virtual void UpdateInnerBackground(Brush background)
        {
            if (!Title.IsNotNullOrEmpty())
            {
                Background = Brushes.Transparent;
            }
        }

        protected virtual void UpdateOverridePadding(Thickness padding)
        {
            UpdatePadding(padding);
        }

        #region EventHandler
        /// <summary>
        /// Only a single click raises a tap: the second press of a double click has ClickCount 2
        /// and is ignored, and so is a click that another handler has already marked as handled.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsTapEnabled
                && !e.Handled
                && e.ButtonState == MouseButtonState.Pressed
                && e.ClickCount == 1)
            {
                RaiseTapped();
            }
        }
        /// <summary>
        /// These empty overrides replace the base handling of left-button down and up without
        /// calling it.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
        }
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// hasChanged is taken before the commit, because afterwards Text already equals the inner
        /// text. A null Text makes the comparison null, so no TextChanged is raised. On the numeric
        /// path the converted string goes to the binding source, or to Text if no source is
        /// updated. InnerText is then restored to the user's original string so the display keeps
        /// its format.
        /// </summary>
        private void BaseControl_LostFocus(object sender, RoutedEventArgs e)
        {
            var hasChanged = Text?.Equals(BaseControl.InnerText) == false;
            if (IsNumberElement() || BaseControl.InputType == PBTextBoxInputType.Numeric)
            {
                var originalInnerText = BaseControl.InnerText;
                var convertedText = KeyboardHelper.ConvertToCSharpNumericFormat(originalInnerText);
                // Only the focus-loss path passes the callback that syncs focus with an enclosing
                // ObdenixItemsControl; the Enter path leaves the focused item alone.
                if (!BindingHelper.TryUpdateBindingSourceForStringOrNumber(this, TextProperty, convertedText, () => SetFocusedItem(this)))
                {
                    Text = convertedText;
                }
                BaseControl.InnerText = originalInnerText;
            }
            else
            {
                if (!BindingHelper.TryUpdateBindingSourceForStringOrNumber(this, TextProperty, BaseControl.InnerText))
                {
                    Text = BaseControl.InnerText;
                }
            }
            if (hasChanged)
            {
                RaiseTextChanged(new TextChangedEventArgs(TextChangedEvent, UndoAction.None));
            }
            _keyPressed = false;
        }

        /// <summary>
        /// Only Enter commits the text; other keys just set the flag. The flag is cleared here only
        /// when the value changed, so an Enter that changes nothing leaves it set until key release
        /// or the next inner TextChanged. The caret position is captured before Text and InnerText
        /// are written and restored afterwards.
        /// </summary>
        private void BaseControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            _keyPressed = true;
            switch (e.Key)
            {
                case Key.Enter:
                    {
                        var hasChanged = Text?.Equals(BaseControl.InnerText) == false;
                        var caretPos = BaseControl.GetCaretPosition();
                        if (IsNumberElement() || BaseControl.InputType == PBTextBoxInputType.Numeric)
                        {
                            var originalInnerText = BaseControl.InnerText;
                            var convertedText = KeyboardHelper.ConvertToCSharpNumericFormat(originalInnerText);
                            if (!BindingHelper.TryUpdateBindingSourceForStringOrNumber(this, TextProperty, convertedText))
                            {
                                Text = convertedText;
                            }
                            BaseControl.InnerText = originalInnerText;
                        }
                        else
                        {
                            if (!BindingHelper.TryUpdateBindingSourceForStringOrNumber(this, TextProperty, BaseControl.InnerText))
                            {
                                Text = BaseControl.InnerText;
                            }
                        }
                        if (hasChanged)
                        {
                            RaiseTextChanged(new TextChangedEventArgs(TextChangedEvent, UndoAction.None));
                            _keyPressed = false;
                        }
                        BaseControl.SetCaretPosition(caretPos);
                        break;
                    }
            }
        }
        private void BaseControl_KeyUp(object sender, KeyEventArgs e)
        {
            // A key that did not edit the text leaves the flag set; it is cleared on release.
            _keyPressed = false;
            // Validating on each key release uses the live inner text, so IsValid follows the
            // typing before the value is committed.
            if (DataValidation)
            {
                UpdateIsValid(BaseControl.InnerText);
            }
        }
        #endregion

        /// <summary>
        /// Only numeric values are touched, and only when normalization changes the string. The
        /// normalized text is written to InnerText; Text itself is not written here.
        /// </summary>
        protected virtual void NormalizeText()
        {
            if (IsNumberElement() || BaseControl.InputType == PBTextBoxInputType.Numeric)
            {
                var normalized = KeyboardHelper.NormalizeDecimalSeparator(Text);
                if (normalized != Text)
                {
                    BaseControl.InnerText = normalized;
                }
            }
        }

        protected virtual void UpdateVerticalScrollBarVisibility()
        {
            var visibility = Scrollable ? ScrollBarVisibility.Auto : ScrollBarVisibility.Hidden;
            BaseControl.VerticalScrollBarVisibility = visibility;
            BaseControl.HorizontalScrollBarVisibility = visibility;
        }

        /// <summary>
        /// Used as the callback for the focus-loss commit. When Keyboard.FocusedElement is null or
        /// is not a DependencyObject, neither branch runs.
        /// </summary>
        private static void SetFocusedItem(DependencyObject target)
        {
            // If focus has moved inside a ObdenixItemsControl, that control marks its focused
            // item. Otherwise the items control that holds this text box clears its focused item.
            if (Keyboard.FocusedElement is DependencyObject dependencyObject)
            {
                if (dependencyObject.GetParent<ObdenixItemsControl>() is ObdenixItemsControl itemsControl)
                {
                    itemsControl.SetFocusedItem();
                }
                else
                {
                    target.GetParent<ObdenixItemsControl>()?.ClearFocusedItem();
                }
            }
        }

        /// <summary>
        /// Returns false when Text has no binding or the binding has not resolved a source property
        /// yet. Otherwise the resolved property name is looked up in Data.Elements or
        /// ObjectElement.Properties. Any other source type, or a null collection, yields null and
        /// so counts as non-numeric.
        /// </summary>
        private bool IsNumberElement()
        {
            if (System.Windows.Data.BindingOperations.GetBindingExpression (this, TextProperty) is not System.Windows.Data.BindingExpression bindingExpression
                || bindingExpression.ResolvedSourcePropertyName is not string propertyName)
            {
                return false;
            }
            else
            {
                var resolvedSource = bindingExpression.ResolvedSource;
                var element = resolvedSource switch
                {
                    Obdenix.Runtime.Data data => data.Elements?[propertyName],
                    Obdenix.Runtime.ObjectElement objectElement => objectElement.Properties?[propertyName],
                    _ => null
                };
                return element is Obdenix.Runtime.ObdenixNumberElement || element is Obdenix.Runtime.NumberElement;
            }
        }

        /// <summary>
        /// Exposed to MoonSharp scripts. BeginInvoke queues the call on the dispatcher, so the
        /// method returns before focus moves, and focus goes to the inner box rather than to this
        /// wrapper.
        /// </summary>
        [MoonSharp.Interpreter.Interop.MoonSharpVisible(true)]
        public void Focus()
        {
            Dispatcher.BeginInvoke(() => BaseControl.Focus());
        }
}
