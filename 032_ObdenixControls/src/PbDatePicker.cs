/*
 * Implements a WPF date picker control whose Value can be set in two ways: by typing into a text
 * box, or by stepping day, month and year counters in a drop-down popup before confirming. The
 * popup edits draft fields that start from Value, or from the current date when Value is null, and
 * Value changes only when the draft is committed. OutputFormat and OutputLanguage select the
 * format string and culture. Those two settings decide the text shown, the order and separators of
 * the popup columns, and how typed text is parsed. Every new Value is coerced into MinDate and
 * MaxDate, and then refreshes DisplayText, syncs the text box and raises ValueChanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Obdenix.Controls.Helpers;

namespace Obdenix.Controls
{
    // The control looks up each named part when the template is applied and tolerates any part
    // being absent. Every use of a part field is guarded by a null check.
    [TemplatePart(Name = PartDropDownButton, Type = typeof(ToggleButton))]
    [TemplatePart(Name = PartPopup, Type = typeof(Popup))]
    [TemplatePart(Name = PartDayText, Type = typeof(TextBlock))]
    [TemplatePart(Name = PartMonthText, Type = typeof(TextBlock))]
    [TemplatePart(Name = PartYearText, Type = typeof(TextBlock))]
    [TemplatePart(Name = PartDayLabel, Type = typeof(TextBlock))]
    [TemplatePart(Name = PartMonthLabel, Type = typeof(TextBlock))]
    [TemplatePart(Name = PartDayUp, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PartDayDown, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PartMonthUp, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PartMonthDown, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PartYearUp, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PartYearDown, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PartSetButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PartCancelButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PartTextBox, Type = typeof(TextBox))]
    [TemplatePart(Name = PartWatermark, Type = typeof(UIElement))]
    [TemplatePart(Name = PartDayColumn, Type = typeof(UIElement))]
    [TemplatePart(Name = PartDayMonthSeparator, Type = typeof(UIElement))]
    [TemplatePart(Name = PartMonthColumn, Type = typeof(UIElement))]
    [TemplatePart(Name = PartMonthYearSeparator, Type = typeof(UIElement))]
    [TemplatePart(Name = PartYearColumn, Type = typeof(UIElement))]
    public class PbDatePicker : Control, IIsTabable
    {
        // Template part names, matched by GetTemplateChild in OnApplyTemplate. The two separator
        // text names are looked up but have no TemplatePart attribute.
        private const string PartDropDownButton = "PART_DropDownButton";
        private const string PartPopup = "PART_Popup";
        private const string PartDayText = "PART_DayText";
        private const string PartMonthText = "PART_MonthText";
        private const string PartYearText = "PART_YearText";
        private const string PartDayLabel = "PART_DayLabel";
        private const string PartMonthLabel = "PART_MonthLabel";
        private const string PartDayUp = "PART_DayUp";
        private const string PartDayDown = "PART_DayDown";
        private const string PartMonthUp = "PART_MonthUp";
        private const string PartMonthDown = "PART_MonthDown";
        private const string PartYearUp = "PART_YearUp";
        private const string PartYearDown = "PART_YearDown";
        private const string PartSetButton = "PART_SetButton";
        private const string PartCancelButton = "PART_CancelButton";
        private const string PartTextBox = "PART_TextBox";
        private const string PartWatermark = "PART_Watermark";
        private const string PartDayColumn = "PART_DayColumn";
        private const string PartDayMonthSeparator = "PART_DayMonthSeparator";
        private const string PartMonthColumn = "PART_MonthColumn";
        private const string PartMonthYearSeparator = "PART_MonthYearSeparator";
        private const string PartDayMonthSeparatorText = "PART_DayMonthSeparatorText";
        private const string PartMonthYearSeparatorText = "PART_MonthYearSeparatorText";
        private const string PartYearColumn = "PART_YearColumn";

        // Used when OutputFormat is empty or has no date component, and when formatting with the
        // chosen format throws a FormatException.
        private const string DefaultFormat = "dd.MM.yyyy";
        // Bounds for SpinYear; they match the year range DateTime accepts, so a draft built from
        // them never throws.
        private const int MinYear = 1;
        private const int MaxYearValue = 9999;

        private TextBlock _dayText;
        private TextBlock _monthText;
        private TextBlock _yearText;
        private TextBlock _dayLabel;
        private TextBlock _monthLabel;
        private ButtonBase _dayUp;
        private ButtonBase _dayDown;
        private ButtonBase _monthUp;
        private ButtonBase _monthDown;
        private ButtonBase _yearUp;
        private ButtonBase _yearDown;
        private ButtonBase _setButton;
        private ButtonBase _cancelButton;
        private TextBox _textBox;
        private UIElement _watermark;
        private UIElement _dayColumn;
        private UIElement _dayMonthSeparator;
        private UIElement _monthColumn;
        private UIElement _monthYearSeparator;
        private TextBlock _dayMonthSeparatorText;
        private TextBlock _monthYearSeparatorText;
        private UIElement _yearColumn;
        private Popup _popup;
        // Vertical space in device-independent units between the picker and the popup, used both
        // above and below.
        private const double PopupGap = 5;

        // Draft date edited by the popup counters. It is kept apart from Value so that Cancel can
        // discard it, and it is seeded from Value each time the popup opens.
        private int _draftDay = 1;
        private int _draftMonth = 1;
        private int _draftYear = 2000;
        // Set by Cancel just before closing so that the close handler skips CommitDraft. The
        // handler then resets it on every change of IsDropDownOpen.
        private bool _cancelDraft;
        // Set while the picker takes focus itself on an outside click, so that OnGotKeyboardFocus
        // does not send focus straight back to the text box.
        private bool _suppressFocusForward;
        // Window whose PreviewMouseDown is watched while the text box has focus. A non-null value
        // also marks the hook as already attached.
        private Window _focusWatchWindow;

        #region Value Property

        // Two-way bindable by default. CoerceValueWithinRange runs on every set and also when
        // MinDate or MaxDate change.
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                "Value",
                typeof(DateTime?),
                typeof(PbDatePicker),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnValueChanged,
                    CoerceValueWithinRange));

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        // Runs after coercion, so both the display and the routed event see the clamped date.
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (PbDatePicker)d;
            picker.UpdateDisplayText();
            picker.RaiseValueChanged((DateTime?)e.OldValue, (DateTime?)e.NewValue);
        }

        // Clamps into the optional bounds; null passes through unchanged. With MinDate 2024-01-01
        // and an input of 2023-12-31, the result is MinDate itself, time of day included. If
        // MinDate is later than MaxDate, the Max check runs second, so MaxDate wins.
        private static object CoerceValueWithinRange(DependencyObject d, object baseValue)
        {
            var picker = (PbDatePicker)d;
            var date = (DateTime?)baseValue;
            if (!date.HasValue)
                return date;

            if (picker.MinDate.HasValue && date.Value < picker.MinDate.Value)
                date = picker.MinDate;
            if (picker.MaxDate.HasValue && date.Value > picker.MaxDate.Value)
                date = picker.MaxDate;
            return date;
        }

        #endregion

        #region OutputFormat Property

        public static readonly DependencyProperty OutputFormatProperty =
            DependencyProperty.Register(
                "OutputFormat",
                typeof(string),
                typeof(PbDatePicker),
                new PropertyMetadata(DefaultFormat, OnOutputFormatChanged));

        public string OutputFormat
        {
            get { return (string)GetValue(OutputFormatProperty); }
            set { SetValue(OutputFormatProperty, value); }
        }

        // Order matters: columns are placed and the separator text is set first, then the closed
        // text and the popup counters are redrawn with the new format.
        private static void OnOutputFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (PbDatePicker)d;
            picker.UpdateColumnVisibility();
            picker.UpdateSeparators();
            picker.UpdateDisplayText();
            picker.RefreshDraftDisplay();
        }

        #endregion

        #region OutputLanguage Property

        public static readonly DependencyProperty OutputLanguageProperty =
            DependencyProperty.Register(
                "OutputLanguage",
                typeof(string),
                typeof(PbDatePicker),
                new PropertyMetadata(string.Empty, OnOutputLanguageChanged));

        public string OutputLanguage
        {
            get { return (string)GetValue(OutputLanguageProperty); }
            set { SetValue(OutputLanguageProperty, value); }
        }

        // Culture affects the formatted text, the weekday and month names in the popup, and the
        // Set and Cancel tooltips, so all three are refreshed.
        private static void OnOutputLanguageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (PbDatePicker)d;
            picker.UpdateDisplayText();
            picker.RefreshDraftDisplay();
            picker.UpdateButtonTexts();
        }

        #endregion

        #region Watermark Property

        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register(
                "Watermark",
                typeof(string),
                typeof(PbDatePicker),
                new PropertyMetadata(string.Empty, OnWatermarkChanged));

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        // An empty Value shows blank DisplayText, so the text is refreshed here.
        private static void OnWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PbDatePicker)d).UpdateDisplayText();
        }

        #endregion

        #region MinDate / MaxDate Properties

        public static readonly DependencyProperty MinDateProperty =
            DependencyProperty.Register(
                "MinDate",
                typeof(DateTime?),
                typeof(PbDatePicker),
                new PropertyMetadata(null, OnDateBoundChanged));

        public static readonly DependencyProperty MaxDateProperty =
            DependencyProperty.Register(
                "MaxDate",
                typeof(DateTime?),
                typeof(PbDatePicker),
                new PropertyMetadata(null, OnDateBoundChanged));

        public DateTime? MinDate
        {
            get { return (DateTime?)GetValue(MinDateProperty); }
            set { SetValue(MinDateProperty, value); }
        }

        public DateTime? MaxDate
        {
            get { return (DateTime?)GetValue(MaxDateProperty); }
            set { SetValue(MaxDateProperty, value); }
        }

        // Changing either bound re-runs CoerceValueWithinRange on the current Value. A Value
        // outside the new range is clamped, which fires OnValueChanged.
        private static void OnDateBoundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        #endregion

        #region CornerRadius Property

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(
                "CornerRadius",
                typeof(CornerRadius),
                typeof(PbDatePicker),
                new PropertyMetadata(new CornerRadius(8)));

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        #endregion

        #region IconColor Property

        public static readonly DependencyProperty IconColorProperty =
            DependencyProperty.Register(
                "IconColor",
                typeof(Brush),
                typeof(PbDatePicker),
                new PropertyMetadata(null));

        public Brush IconColor
        {
            get { return (Brush)GetValue(IconColorProperty); }
            set { SetValue(IconColorProperty, value); }
        }

        #endregion

        #region PopupBackgroundFallback Property

        public static readonly DependencyProperty PopupBackgroundFallbackProperty =
            DependencyProperty.Register(
                "PopupBackgroundFallback",
                typeof(Brush),
                typeof(PbDatePicker),
                new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 46, 51, 68))));

        public Brush PopupBackgroundFallback
        {
            get { return (Brush)GetValue(PopupBackgroundFallbackProperty); }
            set { SetValue(PopupBackgroundFallbackProperty, value); }
        }

        #endregion

        #region IsDropDownOpen Property

        // Two-way by default, so a binding can open or close the popup. Each change runs the draft
        // open and commit logic below.
        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register(
                "IsDropDownOpen",
                typeof(bool),
                typeof(PbDatePicker),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnIsDropDownOpenChanged));

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        // On open, pending typed text is committed before the draft is seeded from Value, so the
        // popup starts from what the user typed. On close, the draft becomes Value unless Cancel
        // set _cancelDraft.
        private static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (PbDatePicker)d;
            if ((bool)e.NewValue)
            {
                picker.CommitTypedText();
                picker.InitDraftFromValue();
                picker.UpdateColumnVisibility();
                picker.RefreshDraftDisplay();
            }
            else if (!picker._cancelDraft)
            {
                picker.CommitDraft();
            }
            picker._cancelDraft = false;
        }

        #endregion

        #region DisplayText Property

        // Read-only to callers. Only UpdateDisplayText writes it, through the private key.
        private static readonly DependencyPropertyKey DisplayTextPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "DisplayText",
                typeof(string),
                typeof(PbDatePicker),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty DisplayTextProperty = DisplayTextPropertyKey.DependencyProperty;

        public string DisplayText
        {
            get { return (string)GetValue(DisplayTextProperty); }
        }

        #endregion

        #region Events

        // Bubbling event carrying the old and new Value, raised from OnValueChanged.
        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent(
                "ValueChanged",
                RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<DateTime?>),
                typeof(PbDatePicker));

        public event RoutedPropertyChangedEventHandler<DateTime?> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private void RaiseValueChanged(DateTime? oldValue, DateTime? newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<DateTime?>(oldValue, newValue, ValueChangedEvent));
        }

        #endregion

        #region Constructor

        // Points the default style key at this type so the theme style for PbDatePicker supplies
        // the template.
        static PbDatePicker()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(PbDatePicker),
                new FrameworkPropertyMetadata(typeof(PbDatePicker)));
        }

        #endregion

        #region Template Application

        // The template can be applied more than once. Handlers are therefore removed from the old
        // parts while the fields still reference them, before the fields are replaced; otherwise
        // old parts would keep firing into this control. After wiring, all derived text and layout
        // is rebuilt from the current properties.
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            DetachHandlers();

            _dayText = GetTemplateChild(PartDayText) as TextBlock;
            _monthText = GetTemplateChild(PartMonthText) as TextBlock;
            _yearText = GetTemplateChild(PartYearText) as TextBlock;
            _dayLabel = GetTemplateChild(PartDayLabel) as TextBlock;
            _monthLabel = GetTemplateChild(PartMonthLabel) as TextBlock;
            _textBox = GetTemplateChild(PartTextBox) as TextBox;
            _watermark = GetTemplateChild(PartWatermark) as UIElement;
            _dayColumn = GetTemplateChild(PartDayColumn) as UIElement;
            _dayMonthSeparator = GetTemplateChild(PartDayMonthSeparator) as UIElement;
            _monthColumn = GetTemplateChild(PartMonthColumn) as UIElement;
            _monthYearSeparator = GetTemplateChild(PartMonthYearSeparator) as UIElement;
            _dayMonthSeparatorText = GetTemplateChild(PartDayMonthSeparatorText) as TextBlock;
            _monthYearSeparatorText = GetTemplateChild(PartMonthYearSeparatorText) as TextBlock;
            _yearColumn = GetTemplateChild(PartYearColumn) as UIElement;
            _popup = GetTemplateChild(PartPopup) as Popup;
            if (_popup != null)
            {
                // Custom placement lets PlacePopupBelow choose the position and flip above when
                // needed.
                _popup.Placement = PlacementMode.Custom;
                _popup.CustomPopupPlacementCallback = PlacePopupBelow;
            }

            _dayUp = GetTemplateChild(PartDayUp) as ButtonBase;
            _dayDown = GetTemplateChild(PartDayDown) as ButtonBase;
            _monthUp = GetTemplateChild(PartMonthUp) as ButtonBase;
            _monthDown = GetTemplateChild(PartMonthDown) as ButtonBase;
            _yearUp = GetTemplateChild(PartYearUp) as ButtonBase;
            _yearDown = GetTemplateChild(PartYearDown) as ButtonBase;
            _setButton = GetTemplateChild(PartSetButton) as ButtonBase;
            _cancelButton = GetTemplateChild(PartCancelButton) as ButtonBase;

            if (_dayUp != null) _dayUp.Click += OnDayUp;
            if (_dayDown != null) _dayDown.Click += OnDayDown;
            if (_monthUp != null) _monthUp.Click += OnMonthUp;
            if (_monthDown != null) _monthDown.Click += OnMonthDown;
            if (_yearUp != null) _yearUp.Click += OnYearUp;
            if (_yearDown != null) _yearDown.Click += OnYearDown;
            if (_setButton != null) _setButton.Click += OnSetClick;
            if (_cancelButton != null) _cancelButton.Click += OnCancelClick;

            if (_textBox != null)
            {
                _textBox.PreviewKeyDown += OnTextBoxPreviewKeyDown;
                _textBox.PreviewMouseLeftButtonDown += OnTextBoxPreviewMouseLeftButtonDown;
                _textBox.LostFocus += OnTextBoxLostFocus;
                _textBox.GotKeyboardFocus += OnTextBoxGotKeyboardFocus;
                _textBox.TextChanged += OnTextBoxTextChanged;
            }

            UpdateColumnVisibility();
            UpdateSeparators();
            UpdateDisplayText();
            UpdateButtonTexts();
            InitDraftFromValue();
            RefreshDraftDisplay();
        }

        // When the control itself receives keyboard focus, for example by tabbing, focus moves on
        // to the text box. The NewFocus check skips the case where a child already holds focus.
        // The suppress flag skips the case where the outside-click handler deliberately parks
        // focus here.
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (_suppressFocusForward)
                return;
            if (_textBox != null && e.NewFocus == this)
            {
                _textBox.Focus();
            }
        }

        // Unsubscribes exactly the handlers added in OnApplyTemplate, using the part fields as
        // they stand before they are reassigned.
        private void DetachHandlers()
        {
            if (_dayUp != null) _dayUp.Click -= OnDayUp;
            if (_dayDown != null) _dayDown.Click -= OnDayDown;
            if (_monthUp != null) _monthUp.Click -= OnMonthUp;
            if (_monthDown != null) _monthDown.Click -= OnMonthDown;
            if (_yearUp != null) _yearUp.Click -= OnYearUp;
            if (_yearDown != null) _yearDown.Click -= OnYearDown;
            if (_setButton != null) _setButton.Click -= OnSetClick;
            if (_cancelButton != null) _cancelButton.Click -= OnCancelClick;
            if (_textBox != null)
            {
                _textBox.PreviewKeyDown -= OnTextBoxPreviewKeyDown;
                _textBox.PreviewMouseLeftButtonDown -= OnTextBoxPreviewMouseLeftButtonDown;
                _textBox.LostFocus -= OnTextBoxLostFocus;
                _textBox.GotKeyboardFocus -= OnTextBoxGotKeyboardFocus;
                _textBox.TextChanged -= OnTextBoxTextChanged;
            }
        }

        #endregion

        #region Step Buttons

        private void OnDayUp(object sender, RoutedEventArgs e) { SpinDay(1); }
        private void OnDayDown(object sender, RoutedEventArgs e) { SpinDay(-1); }
        private void OnMonthUp(object sender, RoutedEventArgs e) { SpinMonth(1); }
        private void OnMonthDown(object sender, RoutedEventArgs e) { SpinMonth(-1); }
        private void OnYearUp(object sender, RoutedEventArgs e) { SpinYear(1); }
        private void OnYearDown(object sender, RoutedEventArgs e) { SpinYear(-1); }

        // Commits explicitly, then closes. The close handler commits the same draft again, which
        // yields the same date.
        private void OnSetClick(object sender, RoutedEventArgs e)
        {
            CommitDraft();
            IsDropDownOpen = false;
        }

        // Sets the flag before closing because the close handler reads it synchronously when
        // IsDropDownOpen changes.
        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            _cancelDraft = true;
            IsDropDownOpen = false;
        }

        // Builds the date from the draft and keeps the time of day of the current Value, or the
        // current time when Value is null. The Value setter then clamps it into MinDate and
        // MaxDate.
        private void CommitDraft()
        {
            ClampDayToMonth();
            var time = Value.HasValue ? Value.Value.TimeOfDay : DateTime.Now.TimeOfDay;
            Value = new DateTime(_draftYear, _draftMonth, _draftDay).Add(time);
        }

        // Wraps within the current month. With 31 days and day 31 going up: (31-1+1+31)%31+1 = 1.
        // With day 1 going down: (0-1+31)%31+1 = 31. Adding daysInMonth keeps the left operand
        // non-negative for a delta of -1.
        private void SpinDay(int delta)
        {
            var daysInMonth = DateTime.DaysInMonth(_draftYear, _draftMonth);
            _draftDay = (_draftDay - 1 + delta + daysInMonth) % daysInMonth + 1;
            RefreshDraftDisplay();
        }

        // Wraps December to January and back without changing the year: (12-1+1+12)%12+1 = 1. The
        // day is then clamped, so 31 January stepped up becomes 28 or 29 February.
        private void SpinMonth(int delta)
        {
            _draftMonth = (_draftMonth - 1 + delta + 12) % 12 + 1;
            ClampDayToMonth();
            RefreshDraftDisplay();
        }

        // Years saturate at 1 and 9999 rather than wrapping. Clamping the day handles leap years:
        // 29 February 2024 stepped up gives 28 February 2025.
        private void SpinYear(int delta)
        {
            _draftYear = Math.Max(MinYear, Math.Min(MaxYearValue, _draftYear + delta));
            ClampDayToMonth();
            RefreshDraftDisplay();
        }

        // Keeps the draft day between 1 and the length of the draft month, so the DateTime
        // constructors that follow cannot throw.
        private void ClampDayToMonth()
        {
            var daysInMonth = DateTime.DaysInMonth(_draftYear, _draftMonth);
            if (_draftDay > daysInMonth)
                _draftDay = daysInMonth;
            if (_draftDay < 1)
                _draftDay = 1;
        }

        #endregion

        #region Draft / Display

        // Seeds the counters from Value, or from today when Value is null. Time of day is ignored
        // here and restored by CommitDraft.
        private void InitDraftFromValue()
        {
            var date = Value.HasValue ? Value.Value : DateTime.Now;
            _draftDay = date.Day;
            _draftMonth = date.Month;
            _draftYear = date.Year;
        }

        // The format decides which column shows text and which shows a number. A run of three or
        // more 'd' or 'M' puts the uppercased weekday or month name in the main text and the
        // two-digit number in the label. Shorter runs swap these roles. With "dd.MM.yyyy" the day
        // text is "05" and its label is the abbreviated weekday.
        private void RefreshDraftDisplay()
        {
            ClampDayToMonth();
            var date = new DateTime(_draftYear, _draftMonth, _draftDay);
            var culture = GetOutputCulture();
            var format = GetEffectiveFormat();
            var dayNumber = _draftDay.ToString("D2", CultureInfo.InvariantCulture);
            var monthNumber = _draftMonth.ToString("D2", CultureInfo.InvariantCulture);

            // The length of the longest 'd' run picks the name style: four or more gives the full
            // weekday name and exactly three gives the abbreviation.
            var dayRun = MaxRunLength(format, 'd');
            if (dayRun >= 3)
            {
                if (_dayText != null) _dayText.Text = date.ToString(dayRun >= 4 ? "dddd" : "ddd", culture).ToUpperInvariant();
                if (_dayLabel != null) _dayLabel.Text = dayNumber;
            }
            else
            {
                if (_dayText != null) _dayText.Text = dayNumber;
                if (_dayLabel != null) _dayLabel.Text = date.ToString("ddd", culture).ToUpperInvariant();
            }

            var monthRun = MaxRunLength(format, 'M');
            if (monthRun >= 3)
            {
                if (_monthText != null) _monthText.Text = date.ToString(monthRun >= 4 ? "MMMM" : "MMM", culture).ToUpperInvariant();
                if (_monthLabel != null) _monthLabel.Text = monthNumber;
            }
            else
            {
                if (_monthText != null) _monthText.Text = monthNumber;
                if (_monthLabel != null) _monthLabel.Text = date.ToString("MMM", culture).ToUpperInvariant();
            }

            // Year text is always four digits in invariant digits, whatever the culture.
            if (_yearText != null) _yearText.Text = _draftYear.ToString("D4", CultureInfo.InvariantCulture);
        }

        // Returns the longest run of consecutive token characters, compared case-sensitively. For
        // "dd.MM.yyyy" and 'M' it returns 2, and lower-case 'm' runs are not counted.
        private static int MaxRunLength(string format, char token)
        {
            var max = 0;
            var run = 0;
            foreach (var c in format)
            {
                if (c == token)
                {
                    run++;
                    if (run > max) max = run;
                }
                else
                {
                    run = 0;
                }
            }
            return max;
        }

        // Formats Value with the effective format and output culture and stores the result as
        // DisplayText. Null gives an empty string. If the format throws FormatException,
        // DefaultFormat is used instead. The text box is then brought in line.
        private void UpdateDisplayText()
        {
            string text;
            if (Value.HasValue)
            {
                var format = GetEffectiveFormat();
                var culture = GetOutputCulture();
                try
                {
                    text = Value.Value.ToString(format, culture);
                }
                catch (FormatException)
                {
                    text = Value.Value.ToString(DefaultFormat, culture);
                }
            }
            else
            {
                text = string.Empty;
            }
            SetValue(DisplayTextPropertyKey, text);
            SyncTextBoxFromValue();
        }

        // A blank OutputLanguage or an unknown culture name both fall back to the invariant
        // culture, so callers always receive a usable culture.
        private CultureInfo GetOutputCulture()
        {
            var language = OutputLanguage;
            if (string.IsNullOrWhiteSpace(language))
                return CultureInfo.InvariantCulture;
            try
            {
                return CultureInfo.GetCultureInfo(language);
            }
            catch (CultureNotFoundException)
            {
                return CultureInfo.InvariantCulture;
            }
        }

        // Tooltip text for Set and Cancel comes from PickerLocalizationHelper for the current
        // output culture.
        private void UpdateButtonTexts()
        {
            var culture = GetOutputCulture();
            if (_setButton != null)
                _setButton.ToolTip = PickerLocalizationHelper.GetSetText(culture);
            if (_cancelButton != null)
                _cancelButton.ToolTip = PickerLocalizationHelper.GetCancelText(culture);
        }

        // The popup's right edge is aligned with the picker's right edge. With a target 200 wide
        // and a popup 260 wide, x is -60. WPF tries the placements in order, so the popup opens
        // PopupGap below the picker when there is room and PopupGap above it otherwise.
        private CustomPopupPlacement[] PlacePopupBelow(Size popupSize, Size targetSize, Point offset)
        {
            var x = targetSize.Width - popupSize.Width;
            var below = targetSize.Height + PopupGap;
            var above = -popupSize.Height - PopupGap;
            return new[]
            {
                new CustomPopupPlacement(new Point(x, below), PopupPrimaryAxis.Vertical),
                new CustomPopupPlacement(new Point(x, above), PopupPrimaryAxis.Vertical)
            };
        }

        #endregion

        #region TextBox Input

        // Selecting all lets typing replace the whole date. The window hook is attached so that a
        // click elsewhere can end editing.
        private void OnTextBoxGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _textBox?.SelectAll();
            HookOutsideClickWatch();
        }

        // On the first click into an unfocused box, the click is swallowed and focus is given
        // directly. This keeps the select-all from the focus handler, which the click would
        // otherwise replace with a caret.
        private void OnTextBoxPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_textBox != null && !_textBox.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                _textBox.Focus();
            }
        }

        // Subscribes at most once. Nothing is hooked if the control is not inside a Window.
        private void HookOutsideClickWatch()
        {
            if (_focusWatchWindow != null)
                return;
            _focusWatchWindow = Window.GetWindow(this);
            if (_focusWatchWindow != null)
                _focusWatchWindow.PreviewMouseDown += OnWindowPreviewMouseDown;
        }

        // Called on focus loss so that the window does not keep a handler on this control after
        // editing ends.
        private void UnhookOutsideClickWatch()
        {
            if (_focusWatchWindow != null)
            {
                _focusWatchWindow.PreviewMouseDown -= OnWindowPreviewMouseDown;
                _focusWatchWindow = null;
            }
        }

        // A click anywhere in the window outside the focused text box moves focus to the picker,
        // with forwarding suppressed. The text box then loses focus, which commits its text
        // through OnTextBoxLostFocus.
        private void OnWindowPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_textBox != null && _textBox.IsKeyboardFocusWithin && !_textBox.IsMouseOver)
            {
                _suppressFocusForward = true;
                Focus();
                _suppressFocusForward = false;
            }
        }

        // Keeps the watermark in step with the box while the user types.
        private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateWatermarkVisibility();
        }

        // Enter commits without leaving the box. Both keys are marked handled so that they do not
        // reach other handlers.
        private void OnTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                CommitTypedText();
            }
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;
                // Escape discards the typed text and restores the text of the current Value at
                // once, so a later focus loss has nothing new to commit.
                _textBox.Text = DisplayText;
                SyncTextBoxFromValue();
            }
        }

        // Unhooks the window watch first, then commits whatever was typed. This is the common
        // commit path for tabbing away and for outside clicks.
        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            UnhookOutsideClickWatch();
            CommitTypedText();
        }

        // Also runs when the popup opens, so that typed text is applied before the draft is taken
        // from Value.
        private void CommitTypedText()
        {
            if (_textBox == null)
                return;
            var text = _textBox.Text;
            // Blank text clears Value. Text that does not parse leaves Value unchanged, and the
            // sync below reverts the box. Text still equal to DisplayText is not reparsed.
            if (text == DisplayText)
            {
                SyncTextBoxFromValue();
                return;
            }
            if (string.IsNullOrWhiteSpace(text))
            {
                Value = null;
            }
            else if (TryParseTypedDate(text, out var parsed))
            {
                // When PickerFormatHelper.HasTimeComponent reports a time part in the effective
                // format, the parsed time is used. Otherwise the previous time of day, or the
                // current time, is kept, as CommitDraft does.
                var time = PickerFormatHelper.HasTimeComponent(GetEffectiveFormat())
                    ? parsed.TimeOfDay
                    : (Value.HasValue ? Value.Value.TimeOfDay : DateTime.Now.TimeOfDay);
                Value = parsed.Date.Add(time);
            }
            SyncTextBoxFromValue();
        }

        // Tries an exact match with the effective format first, then a general parse in the same
        // culture. With "dd.MM.yyyy" and the invariant culture, "05.03.2024" matches exactly, and
        // "2024-03-05" is accepted by the fallback.
        private bool TryParseTypedDate(string text, out DateTime result)
        {
            var format = GetEffectiveFormat();
            var culture = GetOutputCulture();
            return DateTime.TryParseExact(text, format, culture, DateTimeStyles.None, out result)
                || DateTime.TryParse(text, culture, DateTimeStyles.None, out result);
        }

        // Overwrites the box with DisplayText only when keyboard focus is outside it, so that
        // typing is never replaced. While the box has focus, only the watermark is refreshed.
        private void SyncTextBoxFromValue()
        {
            if (_textBox == null)
                return;
            if (!_textBox.IsKeyboardFocusWithin)
                _textBox.Text = DisplayText;
            UpdateWatermarkVisibility();
        }

        // The watermark is visible only while the box text is empty, whatever the Value is.
        private void UpdateWatermarkVisibility()
        {
            if (_watermark != null && _textBox != null)
                _watermark.Visibility = string.IsNullOrEmpty(_textBox.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region Column / Separator Layout

        // Orders the day, month and year columns by where 'd', 'M' and 'y' first appear in the
        // effective format, and places them in grid columns 0, 2 and 4. The separators take
        // columns 1 and 3 by slot, not by name. For "yyyy-MM-dd", the year goes in column 0 and
        // the day in column 4, and _dayMonthSeparator sits in column 1. A format without 'd' shows
        // two columns and one separator.
        private void UpdateColumnVisibility()
        {
            var format = GetEffectiveFormat();
            var columns = new List<KeyValuePair<int, UIElement>>();
            AddOrderedColumn(columns, format.IndexOf('d'), _dayColumn);
            AddOrderedColumn(columns, format.IndexOf('M'), _monthColumn);
            AddOrderedColumn(columns, format.IndexOf('y'), _yearColumn);
            columns.Sort((a, b) => a.Key.CompareTo(b.Key));

            // Every column and separator is collapsed first, so that only those placed in the loop
            // below end up visible.
            CollapseElement(_dayColumn);
            CollapseElement(_monthColumn);
            CollapseElement(_yearColumn);
            CollapseElement(_dayMonthSeparator);
            CollapseElement(_monthYearSeparator);

            var separators = new[] { _dayMonthSeparator, _monthYearSeparator };
            for (var i = 0; i < columns.Count; i++)
            {
                var column = columns[i].Value;
                Grid.SetColumn(column, i * 2);
                column.Visibility = Visibility.Visible;
                // The separator before column i is the (i-1)th slot. It is shown only when that
                // part exists in the template.
                if (i > 0 && i - 1 < separators.Length && separators[i - 1] != null)
                {
                    Grid.SetColumn(separators[i - 1], i * 2 - 1);
                    separators[i - 1].Visibility = Visibility.Visible;
                }
            }
        }

        // Both separator slots show the same character, taken from the first separator in the
        // format and defaulting to ".".
        private void UpdateSeparators()
        {
            var format = GetEffectiveFormat();
            var separator = GetFormatSeparator(format, ".");
            if (_dayMonthSeparatorText != null) _dayMonthSeparatorText.Text = separator;
            if (_monthYearSeparatorText != null) _monthYearSeparatorText.Text = separator;
        }

        // Returns the first character that is not a letter, quote or backslash. "dd.MM.yyyy" gives
        // ".", "yyyy-MM-dd" gives "-", "dd MMMM yyyy" gives a space, and an all-letter format
        // gives the fallback.
        private static string GetFormatSeparator(string format, string fallback)
        {
            if (!string.IsNullOrEmpty(format))
            {
                foreach (var c in format)
                {
                    if (!char.IsLetter(c) && c != '\'' && c != '"' && c != '\\')
                        return c.ToString();
                }
            }
            return fallback;
        }

        // Skips parts missing from the template and tokens absent from the format (index -1), so
        // the caller only places columns that can be shown.
        private static void AddOrderedColumn(List<KeyValuePair<int, UIElement>> columns, int tokenIndex, UIElement column)
        {
            if (column != null && tokenIndex >= 0)
                columns.Add(new KeyValuePair<int, UIElement>(tokenIndex, column));
        }

        private static void CollapseElement(UIElement element)
        {
            if (element != null)
                element.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region Helpers

        // Returns OutputFormat when it is non-empty and PickerFormatHelper.HasDateComponent
        // accepts it, and DefaultFormat otherwise. All formatting, parsing and layout go through
        // this method.
        private string GetEffectiveFormat()
        {
            var raw = OutputFormat;
            if (!string.IsNullOrEmpty(raw) && PickerFormatHelper.HasDateComponent(raw))
                return raw;
            return DefaultFormat;
        }

        // Returns the templated parent when it is a Control, and null otherwise.
        public Control GetTabControl()
        {
            return TemplatedParent as Control;
        }

        #endregion
    }
}
