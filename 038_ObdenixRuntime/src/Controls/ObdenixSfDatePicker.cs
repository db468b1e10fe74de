/*
 * Wraps a PbDatePicker so that its date is exposed as a string Value formatted with InputFormat,
 * with changes flowing both ways. Setting Value parses the text into the base control's DateTime
 * while a flag keeps the resulting ValueChanged from writing back. A pick in the base control
 * formats the date, pushes it into Value or its binding, and raises a bubbling TextChanged.
 * MinDate and MaxDate accept either a literal date in InputFormat or the name of a time element on
 * the current runtime page. Property changes that arrive before the template is applied are
 * ignored, and UpdateVisual applies them all later.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.Controls;
using Obdenix.Runtime.Helpers;

namespace Obdenix.Runtime.Controls;

public class ObdenixSfDatePicker : ObdenixFontBasedControl<PbDatePicker>
{
    /// <summary>
    /// True only while UpdateControlValue writes into the base control, so
    /// BaseControlOnValueChanged does not write the same date back into Value.
    /// </summary>
    private bool _updatingValueFromSource;

    /// <summary>
    /// The date as text in InputFormat. Every change re-parses it into the base control once the
    /// template exists.
    /// </summary>
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register("Value", typeof(string), typeof(ObdenixSfDatePicker),
            new PropertyMetadata(string.Empty, OnValuePropertyChanged));

    public string Value
    {
        get => (string) GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixSfDatePicker) d).UpdateValueOfControl();
    }

    private void UpdateValueOfControl()
    {
        UpdateControlValue();
    }

    #region TextChanged

    /// <summary>
    /// Bubbles, so parent elements can handle date changes as text changes.
    /// </summary>
    public static readonly RoutedEvent TextChangedEvent =
        EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Bubble, typeof(TextChangedEventHandler),
            typeof(ObdenixSfDatePicker));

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
    /// Re-targets the arguments to this control's TextChangedEvent, keeping their undo action and
    /// changes.
    /// </summary>
    protected void RaiseTextChanged(TextChangedEventArgs e)
    {
        OnTextChanged(new TextChangedEventArgs(TextChangedEvent, e.UndoAction, e.Changes));
    }

    #endregion

    /// <summary>
    /// The format used both to parse Value, MinDate and MaxDate, and to write picked dates back
    /// into Value, always with the invariant culture.
    /// </summary>
    public static readonly DependencyProperty InputFormatProperty =
        DependencyProperty.Register("InputFormat", typeof(string), typeof(ObdenixSfDatePicker),
            new PropertyMetadata());

    public string InputFormat
    {
        get => (string) GetValue(InputFormatProperty);
        set => SetValue(InputFormatProperty, value);
    }

    public static readonly DependencyProperty OutputFormatProperty =
        DependencyProperty.Register("OutputFormat", typeof(string), typeof(ObdenixSfDatePicker),
            new PropertyMetadata());

    public string OutputFormat
    {
        get => (string) GetValue(OutputFormatProperty);
        set => SetValue(OutputFormatProperty, value);
    }

    public static readonly DependencyProperty OutputLanguageProperty =
        DependencyProperty.Register("OutputLanguage", typeof(string), typeof(ObdenixSfDatePicker),
            new PropertyMetadata());

    public string OutputLanguage
    {
        get => (string) GetValue(OutputLanguageProperty);
        set => SetValue(OutputLanguageProperty, value);
    }

    /// <summary>
    /// Either a date string in InputFormat or the name of a time element whose value becomes the
    /// lower limit.
    /// </summary>
    public static readonly DependencyProperty MinDateProperty =
        DependencyProperty.Register("MinDate", typeof(string), typeof(ObdenixSfDatePicker),
            new PropertyMetadata(OnMinDatePropertyChanged));

    public string MinDate
    {
        get => (string) GetValue(MinDateProperty);
        set => SetValue(MinDateProperty, value);
    }

    private static void OnMinDatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixSfDatePicker) d).UpdateMinimum();
    }

    /// <summary>
    /// An empty MinDate clears the limit. Text that fails as a literal date is looked up as an
    /// element name. If neither gives a date, the previous limit stays in place.
    /// </summary>
    private void UpdateMinimum()
    {
        if (!TemplateApplied)
            return;

        if (!MinDate.IsNullOrEmpty())
        {
            if (DateTime.TryParseExact(MinDate, this.InputFormat, CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out DateTime minDateTime))
            {
                this.BaseControl.MinDate = minDateTime;
            }
            else
            {
                // Looks for the first element on the current page with exactly this name; it is
                // used only if it is a TimeElement.
                TimeElement minDateElement =
                    RuntimePage.Current.ViewerEngine.Obdenix.Data.Elements.Where(element =>
                        element.Name == MinDate).FirstOrDefault() as TimeElement;
                if (minDateElement?.Value is not null)
                {
                    // The element's value is parsed with the element's own TimeFormat, not with
                    // InputFormat.
                    if (DateTime.TryParseExact(minDateElement.Value.ToString(), minDateElement?.TimeFormat,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None, out DateTime minDate))
                    {
                        this.BaseControl.MinDate = minDate;
                    }
                }
            }
        }
        else
        {
            this.BaseControl.MinDate = null;
        }
    }

    public static readonly DependencyProperty MaxDateProperty =
        DependencyProperty.Register("MaxDate", typeof(string), typeof(ObdenixSfDatePicker),
            new PropertyMetadata(OnMaxDatePropertyChanged));

    public string MaxDate
    {
        get => (string) GetValue(MaxDateProperty);
        set => SetValue(MaxDateProperty, value);
    }

    private static void OnMaxDatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixSfDatePicker) d).UpdateMaximum();
    }

    /// <summary>
    /// Mirrors UpdateMinimum for the upper limit: a literal date in InputFormat first, then a named
    /// time element, and an empty text clears the limit.
    /// </summary>
    private void UpdateMaximum()
    {
        if (!TemplateApplied)
            return;

        if (!MaxDate.IsNullOrEmpty())
        {
            if (DateTime.TryParseExact(MaxDate, this.InputFormat, CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out DateTime maxDateTime))
            {
                this.BaseControl.MaxDate = maxDateTime;
            }
            else
            {
                TimeElement maxDateElement =
                    RuntimePage.Current.ViewerEngine.Obdenix.Data.Elements.Where(element =>
                        element.Name == MaxDate).FirstOrDefault() as TimeElement;
                if (maxDateElement?.Value is not null)
                {
                    if (DateTime.TryParseExact(maxDateElement.Value.ToString(),
                            maxDateElement?.TimeFormat,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.None, out DateTime maxDate))
                    {
                        this.BaseControl.MaxDate = maxDate;
                    }
                }
            }
        }
        else
        {
            this.BaseControl.MaxDate = null;
        }
    }

    /// <summary>
    /// Font name handed to UpdateStyleForControl; "default" is used until another is set.
    /// </summary>
    public static readonly DependencyProperty FontProperty =
        DependencyProperty.Register("Font", typeof(string), typeof(ObdenixSfDatePicker),
            new PropertyMetadata("default", OnFontPropertyChanged));

    public string Font
    {
        get => (string) GetValue(FontProperty);
        set => SetValue(FontProperty, value);
    }

    private static void OnFontPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixSfDatePicker) d).OnFontChanged((string) e.OldValue, (string) e.NewValue);
    }

    /// <summary>
    /// Before the template exists the change is ignored; UpdateVisual applies the current Font
    /// later.
    /// </summary>
    protected virtual void OnFontChanged(string oldValue, string newValue)
    {
        if (TemplateApplied)
            UpdateFont(newValue);
    }

    public static readonly DependencyProperty CornerRadiusProperty =
        DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(ObdenixSfDatePicker),
            new PropertyMetadata(new CornerRadius(2d)));

    public CornerRadius CornerRadius
    {
        get => (CornerRadius) GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }

    public static readonly DependencyProperty IconColorProperty =
        DependencyProperty.Register("IconColor", typeof(Brush), typeof(ObdenixSfDatePicker),
            new PropertyMetadata(null, OnIconColorPropertyChanged));

    public Brush IconColor
    {
        get => (Brush) GetValue(IconColorProperty);
        set => SetValue(IconColorProperty, value);
    }

    private static void OnIconColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixSfDatePicker) d).UpdateIconColor();
    }

    /// <summary>
    /// Pushes the brush as is, so null also reaches the base control.
    /// </summary>
    private void UpdateIconColor()
    {
        if (TemplateApplied)
            this.BaseControl.IconColor = IconColor;
    }

    public static readonly DependencyProperty PopupBackgroundFallbackProperty =
        DependencyProperty.Register("PopupBackgroundFallback", typeof(Brush), typeof(ObdenixSfDatePicker),
            new PropertyMetadata(null, OnPopupBackgroundFallbackPropertyChanged));

    public Brush PopupBackgroundFallback
    {
        get => (Brush) GetValue(PopupBackgroundFallbackProperty);
        set => SetValue(PopupBackgroundFallbackProperty, value);
    }

    private static void OnPopupBackgroundFallbackPropertyChanged(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        ((ObdenixSfDatePicker) d).UpdatePopupBackgroundFallback();
    }

    /// <summary>
    /// A null brush is not pushed, so clearing this property leaves the base control with its last
    /// fallback.
    /// </summary>
    private void UpdatePopupBackgroundFallback()
    {
        if (TemplateApplied && (PopupBackgroundFallback != null))
            this.BaseControl.PopupBackgroundFallback = PopupBackgroundFallback;
    }

    /// <summary>
    /// Makes WPF look up the default style keyed by this type.
    /// </summary>
    public ObdenixSfDatePicker()
    {
        DefaultStyleKey = typeof(ObdenixSfDatePicker);
    }

    /// <summary>
    /// Hooks the base control's ValueChanged so that picks in the drop-down reach Value.
    /// </summary>
    protected override void InitializeTemplate()
    {
        base.InitializeTemplate();

        this.BaseControl.ValueChanged +=
            new RoutedPropertyChangedEventHandler<DateTime?>(BaseControlOnValueChanged);
    }

    /// <summary>
    /// Runs once the template is in place. It subscribes to Background and BorderBrush changes,
    /// then replays font, style, limits and value, because their change handlers did nothing before
    /// this point.
    /// </summary>
    protected override void UpdateVisual()
    {
        base.UpdateVisual();
        this.RegisterPropertyChangedCallback(BackgroundProperty, OnBackgroundPropertyChanged);
        this.RegisterPropertyChangedCallback(BorderBrushProperty, OnBorderBrushPropertyChanged);
        UpdateFont(Font);
        UpdateControlStyle();
        UpdateMinimum();
        UpdateMaximum();
        UpdateControlValue();
    }

    /// <summary>
    /// Removes the two callbacks added in UpdateVisual so the unloaded control no longer reacts to
    /// brush changes.
    /// </summary>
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
            this.BaseControl.Background = Background;
        }
    }

    private void OnBorderBrushPropertyChanged(object sender, EventArgs e)
    {
        if (TemplateApplied)
        {
            this.BaseControl.BorderBrush = BorderBrush;
        }
    }

    /// <summary>
    /// Formats the picked date with InputFormat, or uses an empty string when the date is cleared.
    /// Updates that came from Value itself are not written back, but TextChanged is raised in both
    /// cases.
    /// </summary>
    private void BaseControlOnValueChanged(object sender, RoutedPropertyChangedEventArgs<DateTime?> e)
    {
        if (!this._updatingValueFromSource)
        {
            var val = this.BaseControl.Value.HasValue
                ? this.BaseControl.Value.Value.ToString(this.InputFormat, CultureInfo.InvariantCulture)
                : string.Empty;

            // If the helper reports no update and Value has no binding, the string is set locally.
            // When a binding exists, Value is left to the binding.
            if (!BindingHelper.TryUpdateBindingSourceForStringOrNumber(this, ValueProperty, val) &&
                BindingOperations.GetBindingExpression(this, ValueProperty) == null)
            {
                Value = val;
            }
        }

        RaiseTextChanged(new TextChangedEventArgs(TextChangedEvent, UndoAction.None));
    }

    /// <summary>
    /// Pushes Value into the base control; whitespace or empty text clears the date.
    /// </summary>
    private void UpdateControlValue()
    {
        if (!TemplateApplied)
            return;

        // Set before any write so that the ValueChanged raised by the assignments below is ignored
        // by BaseControlOnValueChanged.
        this._updatingValueFromSource = true;
        try
        {
            if (string.IsNullOrWhiteSpace(Value))
            {
                this.BaseControl.Value = null;
                return;
            }

            // Tries InputFormat exactly, then the current culture, then the invariant culture.
            // Text saved under another culture's format can therefore still load.
            if (DateTime.TryParseExact(Value, InputFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value) ||
                DateTime.TryParse(Value, CultureInfo.CurrentCulture, DateTimeStyles.None, out value) ||
                DateTime.TryParse(Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
            {
                this.BaseControl.Value = value;
            }
            else
            {
                // Unparsable text clears the picker and logs a warning instead of keeping the
                // previous date.
                this.BaseControl.Value = null;
                Log.Warning("Current value '" + Value + "' is not match selected in designer data format.");
            }
        }
        finally
        {
            // Reset in finally so the flag also clears after the early return for empty text or
            // after an exception.
            this._updatingValueFromSource = false;
        }
    }

    protected virtual void UpdateFont(string font)
    {
        UpdateStyleForControl(this.BaseControl, font);
    }

    /// <summary>
    /// Copies background, border and icon brush from this control onto the base control; the popup
    /// fallback is copied only when it is set.
    /// </summary>
    protected void UpdateControlStyle()
    {
        this.BaseControl.Background = Background;
        this.BaseControl.BorderBrush = BorderBrush;
        this.BaseControl.BorderThickness = BorderThickness;

        this.BaseControl.IconColor = IconColor;

        UpdatePopupBackgroundFallback();
    }

    /// <summary>
    /// Closes the drop-down if it is open. BaseControl is checked because it may not exist yet when
    /// this is called.
    /// </summary>
    protected override void SignalEndOverride()
    {
        if (this.BaseControl != null)
        {
            this.BaseControl.IsDropDownOpen = false;
        }
    }
}
