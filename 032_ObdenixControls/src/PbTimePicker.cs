/*
 * Implements a WPF time picker: a text box shows Value formatted with the effective format and
 * output culture, and a popup edits the time of day through spinner columns. The popup works on
 * separate draft hour, minute and second fields that are copied from Value when it opens. They are
 * written back to Value on Set or on any close unless Cancel flagged the close. Typed text is
 * parsed into Value on Enter, on focus loss and when the popup opens. The format string decides
 * which spinner columns are shown, their order, the separator text and whether hours run as
 * 12-hour with an AM/PM column.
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
    /// <summary>
    /// Zeitpicker mit Eingabefeld und Aufklapp-Popup: freies
    /// <see cref="OutputFormat"/> und <see cref="OutputLanguage"/>, aus dem
    /// Format abgeleitete Trennzeichen und Spalten, Spinner-Pfeile fuer
    /// Stunde, Minute und Sekunde, AM/PM-Umschalter im 12 h-Modus sowie
    /// Uebernehmen/Abbrechen. Das Popup erscheint unterhalb des Feldes
    /// (sonst darueber). Tastaturfokus auf dem Control wird an die Eingabe
    /// weitergereicht.
    /// </summary>
    [TemplatePart(Name = "PART_DropDownButton", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "PART_Popup", Type = typeof(Popup))]
    [TemplatePart(Name = "PART_HourText", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_MinuteText", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_SecondText", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_HourUp", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_HourDown", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_MinuteUp", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_MinuteDown", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_SecondUp", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_SecondDown", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_AmButton", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "PART_PmButton", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "PART_SetButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_CancelButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_HourColumn", Type = typeof(UIElement))]
    [TemplatePart(Name = "PART_HourMinuteSeparator", Type = typeof(UIElement))]
    [TemplatePart(Name = "PART_MinuteColumn", Type = typeof(UIElement))]
    [TemplatePart(Name = "PART_SecondColumn", Type = typeof(UIElement))]
    [TemplatePart(Name = "PART_SecondSeparator", Type = typeof(UIElement))]
    [TemplatePart(Name = "PART_AmPmColumn", Type = typeof(UIElement))]
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_Watermark", Type = typeof(UIElement))]
    [TemplatePart(Name = "PART_HourLabel", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_MinuteLabel", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_SecondLabel", Type = typeof(TextBlock))]
    public class PbTimePicker : Control, IIsTabable
    {
        // Template part names; every lookup uses an as-cast and each use checks for null, so a
        // template may leave any part out.
        private const string PartDropDownButton = "PART_DropDownButton";
        private const string PartPopup = "PART_Popup";
        private const string PartHourText = "PART_HourText";
        private const string PartMinuteText = "PART_MinuteText";
        private const string PartSecondText = "PART_SecondText";
        private const string PartHourLabel = "PART_HourLabel";
        private const string PartMinuteLabel = "PART_MinuteLabel";
        private const string PartSecondLabel = "PART_SecondLabel";
        private const string PartHourUp = "PART_HourUp";
        private const string PartHourDown = "PART_HourDown";
        private const string PartMinuteUp = "PART_MinuteUp";
        private const string PartMinuteDown = "PART_MinuteDown";
        private const string PartSecondUp = "PART_SecondUp";
        private const string PartSecondDown = "PART_SecondDown";
        private const string PartAmButton = "PART_AmButton";
        private const string PartPmButton = "PART_PmButton";
        private const string PartSetButton = "PART_SetButton";
        private const string PartCancelButton = "PART_CancelButton";
        private const string PartHourColumn = "PART_HourColumn";
        private const string PartHourMinuteSeparator = "PART_HourMinuteSeparator";
        private const string PartMinuteColumn = "PART_MinuteColumn";
        private const string PartSecondColumn = "PART_SecondColumn";
        private const string PartSecondSeparator = "PART_SecondSeparator";
        private const string PartHourMinuteSeparatorText = "PART_HourMinuteSeparatorText";
        private const string PartSecondSeparatorText = "PART_SecondSeparatorText";
        private const string PartAmPmColumn = "PART_AmPmColumn";
        private const string PartTextBox = "PART_TextBox";
        private const string PartWatermark = "PART_Watermark";
        // Fallback format, used when OutputFormat is empty, fails the time-component check, or
        // makes formatting throw FormatException.
        private const string DefaultFormat = "HH:mm:ss";

        private TextBlock _hourText;
        private TextBlock _minuteText;
        private TextBlock _secondText;
        private TextBlock _hourLabel;
        private TextBlock _minuteLabel;
        private TextBlock _secondLabel;
        private ButtonBase _hourUp;
        private ButtonBase _hourDown;
        private ButtonBase _minuteUp;
        private ButtonBase _minuteDown;
        private ButtonBase _secondUp;
        private ButtonBase _secondDown;
        private ToggleButton _amButton;
        private ToggleButton _pmButton;
        private ButtonBase _setButton;
        private ButtonBase _cancelButton;
        private UIElement _hourColumn;
        private UIElement _hourMinuteSeparator;
        private UIElement _minuteColumn;
        private UIElement _secondColumn;
        private UIElement _secondSeparator;
        private TextBlock _hourMinuteSeparatorText;
        private TextBlock _secondSeparatorText;
        private UIElement _amPmColumn;
        private TextBox _textBox;
        private UIElement _watermark;
        private Popup _popup;
        // Pixels between the field and the popup, both below and above, in PlacePopupBelow.
        private const double PopupGap = 5.0;
        // Draft time of the popup, kept apart from Value until committed: hour 0..23 (12..23
        // counts as PM), minute and second 0..59.
        private int _draftHour;
        private int _draftMinute;
        private int _draftSecond;
        // True only while RefreshDraftDisplay writes IsChecked on the AM/PM buttons; the AM/PM
        // click handlers return at once while it is set.
        private bool _updatingAmPm;
        // Set by Cancel just before the popup closes so the close callback skips CommitDraft; the
        // callback resets it after every change.
        private bool _cancelDraft;
        // True only around the Focus() call in OnWindowPreviewMouseDown, so OnGotKeyboardFocus
        // does not send focus straight back into the text box.
        private bool _suppressFocusForward;
        // Window whose PreviewMouseDown is hooked while the text box has focus; null means no hook
        // is active.
        private Window _focusWatchWindow;

        // Two-way by default; every change runs OnValueChanged, including changes made by
        // CommitDraft and CommitTypedText.
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(DateTime?), typeof(PbTimePicker),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnValueChanged));

        /// <summary>Der gewaehlte Zeitpunkt; das Popup bearbeitet nur den Uhrzeitanteil, der Datumsanteil bleibt erhalten.</summary>
        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        // Reformats DisplayText and the text box before raising the bubbling ValueChanged event,
        // so handlers already see the new text.
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = (PbTimePicker)d;
            self.UpdateDisplayText();
            self.RaiseValueChanged((DateTime?)e.OldValue, (DateTime?)e.NewValue);
        }

        /// <summary>Freies Ausgabeformat des Eingabefeldes (Standard <c>HH:mm:ss</c>).</summary>
        public static readonly DependencyProperty OutputFormatProperty =
            DependencyProperty.Register("OutputFormat", typeof(string), typeof(PbTimePicker),
                new PropertyMetadata(DefaultFormat, OnOutputFormatChanged));

        /// <summary>Ausgabeformat des Eingabefeldes (Standard <c>HH:mm:ss</c>).</summary>
        public string OutputFormat
        {
            get { return (string)GetValue(OutputFormatProperty); }
            set { SetValue(OutputFormatProperty, value); }
        }

        // A new format can add or drop columns, change the separator and switch between 12- and
        // 24-hour display. So it lays out columns, refreshes the separator text, reformats the
        // value and redraws the draft hours.
        private static void OnOutputFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = (PbTimePicker)d;
            self.UpdateColumnVisibility();
            self.UpdateSeparators();
            self.UpdateDisplayText();
            self.RefreshDraftDisplay();
        }

        // Culture name for formatting, parsing and the localized texts; empty, whitespace or
        // unknown names fall back to the invariant culture in GetOutputCulture.
        public static readonly DependencyProperty OutputLanguageProperty =
            DependencyProperty.Register("OutputLanguage", typeof(string), typeof(PbTimePicker),
                new PropertyMetadata(string.Empty, OnOutputLanguageChanged));

        public string OutputLanguage
        {
            get { return (string)GetValue(OutputLanguageProperty); }
            set { SetValue(OutputLanguageProperty, value); }
        }

        // The culture affects both the formatted value and the labels and tooltips, so both are
        // refreshed.
        private static void OnOutputLanguageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = (PbTimePicker)d;
            self.UpdateDisplayText();
            self.UpdateLocalizedTexts();
        }

        /// <summary>Wasserzeichen-Text im Eingabefeld.</summary>
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(string), typeof(PbTimePicker),
                new PropertyMetadata(string.Empty, OnWatermarkChanged));

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        // Calls UpdateDisplayText, which ends in SyncTextBoxFromValue and so rechecks the
        // watermark visibility.
        private static void OnWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PbTimePicker)d).UpdateDisplayText();
        }

        /// <summary>Eckenradius des Eingabefeldes (aeusserste Ecken).</summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(PbTimePicker),
                new PropertyMetadata(new CornerRadius(8)));

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>Einheitliche Farbe des Piktogramms.</summary>
        public static readonly DependencyProperty IconColorProperty =
            DependencyProperty.Register("IconColor", typeof(Brush), typeof(PbTimePicker),
                new PropertyMetadata(null));

        public Brush IconColor
        {
            get { return (Brush)GetValue(IconColorProperty); }
            set { SetValue(IconColorProperty, value); }
        }

        /// <summary>Fallback-Hintergrund des Uhrzeit-Popups (default dunkel #2E3344).</summary>
        public static readonly DependencyProperty PopupBackgroundFallbackProperty =
            DependencyProperty.Register("PopupBackgroundFallback", typeof(Brush), typeof(PbTimePicker),
                new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 46, 51, 68))));
        public Brush PopupBackgroundFallback
        {
            get { return (Brush)GetValue(PopupBackgroundFallbackProperty); }
            set { SetValue(PopupBackgroundFallbackProperty, value); }
        }

        // Two-way by default; the change callback, not the Set or Cancel handlers, decides whether
        // the draft is committed.
        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(PbTimePicker),
                new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnIsDropDownOpenChanged));

        /// <summary>Uhrzeit-Popup geoeffnet?</summary>
        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        // Opening loads the draft, and closing commits it unless Cancel set _cancelDraft.
        private static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = (PbTimePicker)d;
            if ((bool)e.NewValue)
            {
                // Commits pending typed text first, so the draft starts from what the user typed
                // rather than from the older Value.
                self.CommitTypedText();
                self.InitDraftFromValue();
                // Columns are laid out again on open in case the format changed while the popup
                // was closed and no template parts existed yet.
                self.UpdateColumnVisibility();
                self.RefreshDraftDisplay();
            }
            else if (!self._cancelDraft)
            {
                self.CommitDraft();
            }
            // Reset on both open and close so a cancel flag never carries over to a later close.
            self._cancelDraft = false;
        }

        // Read-only: only UpdateDisplayText sets it, through this key.
        private static readonly DependencyPropertyKey DisplayTextPropertyKey =
            DependencyProperty.RegisterReadOnly("DisplayText", typeof(string), typeof(PbTimePicker),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty DisplayTextProperty =
            DisplayTextPropertyKey.DependencyProperty;

        /// <summary>Aktueller Uhrzeit-Text gemaess <see cref="OutputFormat"/> und <see cref="OutputLanguage"/>.</summary>
        public string DisplayText
        {
            get { return (string)GetValue(DisplayTextProperty); }
        }

        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<DateTime?>), typeof(PbTimePicker));

        public event RoutedPropertyChangedEventHandler<DateTime?> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        // Old and new values come straight from the property change arguments.
        private void RaiseValueChanged(DateTime? oldValue, DateTime? newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<DateTime?>(oldValue, newValue, ValueChangedEvent));
        }

        // Makes the control use the default style keyed by its own type.
        static PbTimePicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PbTimePicker),
                new FrameworkPropertyMetadata(typeof(PbTimePicker)));
        }

        // Reads all parts, wires their handlers, then brings columns, separators, texts and draft
        // up to date with the current property values.
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Unhooks the handlers of the previous template's parts before the fields are
            // overwritten; otherwise those parts would keep calling into this control.
            DetachHandlers();

            _hourText = GetTemplateChild(PartHourText) as TextBlock;
            _minuteText = GetTemplateChild(PartMinuteText) as TextBlock;
            _secondText = GetTemplateChild(PartSecondText) as TextBlock;
            _hourLabel = GetTemplateChild(PartHourLabel) as TextBlock;
            _minuteLabel = GetTemplateChild(PartMinuteLabel) as TextBlock;
            _secondLabel = GetTemplateChild(PartSecondLabel) as TextBlock;
            _hourColumn = GetTemplateChild(PartHourColumn) as UIElement;
            _hourMinuteSeparator = GetTemplateChild(PartHourMinuteSeparator) as UIElement;
            _minuteColumn = GetTemplateChild(PartMinuteColumn) as UIElement;
            _secondColumn = GetTemplateChild(PartSecondColumn) as UIElement;
            _secondSeparator = GetTemplateChild(PartSecondSeparator) as UIElement;
            _hourMinuteSeparatorText = GetTemplateChild(PartHourMinuteSeparatorText) as TextBlock;
            _secondSeparatorText = GetTemplateChild(PartSecondSeparatorText) as TextBlock;
            _amPmColumn = GetTemplateChild(PartAmPmColumn) as UIElement;
            _textBox = GetTemplateChild(PartTextBox) as TextBox;
            _watermark = GetTemplateChild(PartWatermark) as UIElement;
            _popup = GetTemplateChild(PartPopup) as Popup;
            // Custom placement lets PlacePopupBelow choose the offsets.
            if (_popup != null)
            {
                _popup.Placement = PlacementMode.Custom;
                _popup.CustomPopupPlacementCallback = PlacePopupBelow;
            }
            _hourUp = GetTemplateChild(PartHourUp) as ButtonBase;
            _hourDown = GetTemplateChild(PartHourDown) as ButtonBase;
            _minuteUp = GetTemplateChild(PartMinuteUp) as ButtonBase;
            _minuteDown = GetTemplateChild(PartMinuteDown) as ButtonBase;
            _secondUp = GetTemplateChild(PartSecondUp) as ButtonBase;
            _secondDown = GetTemplateChild(PartSecondDown) as ButtonBase;
            _amButton = GetTemplateChild(PartAmButton) as ToggleButton;
            _pmButton = GetTemplateChild(PartPmButton) as ToggleButton;
            _setButton = GetTemplateChild(PartSetButton) as ButtonBase;
            _cancelButton = GetTemplateChild(PartCancelButton) as ButtonBase;

            if (_hourUp != null) _hourUp.Click += OnHourUp;
            if (_hourDown != null) _hourDown.Click += OnHourDown;
            if (_minuteUp != null) _minuteUp.Click += OnMinuteUp;
            if (_minuteDown != null) _minuteDown.Click += OnMinuteDown;
            if (_secondUp != null) _secondUp.Click += OnSecondUp;
            if (_secondDown != null) _secondDown.Click += OnSecondDown;
            if (_amButton != null) _amButton.Click += OnAmClick;
            if (_pmButton != null) _pmButton.Click += OnPmClick;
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
            UpdateLocalizedTexts();
            // The draft is loaded here too, so the spinner texts show a time even before the popup
            // is first opened.
            InitDraftFromValue();
            RefreshDraftDisplay();
        }

        // Forwards focus only when the control itself receives it, not one of its children.
        // Without this check, focus given to the text box would be moved again.
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (!_suppressFocusForward && _textBox != null && ReferenceEquals(e.NewFocus, this))
            {
                _textBox.Focus();
            }
        }

        // Mirrors the subscriptions in OnApplyTemplate, for the parts currently held in the
        // fields.
        private void DetachHandlers()
        {
            if (_hourUp != null) _hourUp.Click -= OnHourUp;
            if (_hourDown != null) _hourDown.Click -= OnHourDown;
            if (_minuteUp != null) _minuteUp.Click -= OnMinuteUp;
            if (_minuteDown != null) _minuteDown.Click -= OnMinuteDown;
            if (_secondUp != null) _secondUp.Click -= OnSecondUp;
            if (_secondDown != null) _secondDown.Click -= OnSecondDown;
            if (_amButton != null) _amButton.Click -= OnAmClick;
            if (_pmButton != null) _pmButton.Click -= OnPmClick;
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

        // Each spinner arrow moves its draft field by one step with wrap-around; Value is not
        // touched until commit.
        private void OnHourUp(object sender, RoutedEventArgs e) { SpinHour(1); }
        private void OnHourDown(object sender, RoutedEventArgs e) { SpinHour(-1); }
        private void OnMinuteUp(object sender, RoutedEventArgs e) { SpinMinute(1); }
        private void OnMinuteDown(object sender, RoutedEventArgs e) { SpinMinute(-1); }
        private void OnSecondUp(object sender, RoutedEventArgs e) { SpinSecond(1); }
        private void OnSecondDown(object sender, RoutedEventArgs e) { SpinSecond(-1); }

        // AM maps a PM draft hour back into the morning half. For example, 15 becomes 3, while 3
        // stays 3.
        private void OnAmClick(object sender, RoutedEventArgs e)
        {
            if (_updatingAmPm)
            {
                return;
            }
            if (_draftHour >= 12)
            {
                _draftHour -= 12;
            }
            RefreshDraftDisplay();
        }

        // PM moves a morning draft hour into the afternoon. For example, 0 becomes 12 (shown as 12
        // PM), and 20 stays 20.
        private void OnPmClick(object sender, RoutedEventArgs e)
        {
            if (_updatingAmPm)
            {
                return;
            }
            if (_draftHour < 12)
            {
                _draftHour += 12;
            }
            RefreshDraftDisplay();
        }

        // Commits, then closes. The close callback commits the same draft once more onto the date
        // just set, which gives the same Value.
        private void OnSetClick(object sender, RoutedEventArgs e)
        {
            CommitDraft();
            IsDropDownOpen = false;
        }

        // The flag makes the close callback skip CommitDraft, so Value stays as it was and the
        // draft is dropped.
        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            _cancelDraft = true;
            IsDropDownOpen = false;
        }

        // Keeps the date part of Value, or today's date when Value is null, and replaces only the
        // time. Example: Value at 08:15:00 and draft 14:30:05 give the same day at 14:30:05.
        private void CommitDraft()
        {
            DateTime baseDate = (Value ?? DateTime.Today).Date;
            Value = baseDate.AddHours(_draftHour).AddMinutes(_draftMinute).AddSeconds(_draftSecond);
        }

        /// <summary>Dreht die Stunde ringfoermig um eins vor/zurueck (12h-/24h-Bereich).</summary>
        private void SpinHour(int delta)
        {
            // In 12-hour mode the hour wraps within its own half of the day. Example: draft 13 (1
            // PM) with -1 gives 12, shown as 12 PM. A further -1 gives 23, so the half never
            // changes; only AM/PM switches it.
            if (Uses12HourClock())
            {
                int hour = _draftHour % 12;
                hour = (hour + delta + 12) % 12;
                _draftHour = hour + (_draftHour >= 12 ? 12 : 0);
            }
            else
            {
                // 24-hour wrap; adding 24 keeps the value non-negative before the modulo, so 0
                // with -1 gives 23.
                _draftHour = (_draftHour + delta + 24) % 24;
            }
            RefreshDraftDisplay();
        }

        private void SpinMinute(int delta)
        {
            // Same wrap for 0..59: 59 with +1 gives 120 % 60 = 0, and 0 with -1 gives 59.
            _draftMinute = (_draftMinute + delta + 60) % 60;
            RefreshDraftDisplay();
        }

        private void SpinSecond(int delta)
        {
            _draftSecond = (_draftSecond + delta + 60) % 60;
            RefreshDraftDisplay();
        }

        /// <summary>Startet den Entwurfszustand aus dem bestehenden Uhrzeitwert.</summary>
        private void InitDraftFromValue()
        {
            // A null Value starts the draft at the current time, while CommitDraft then uses
            // today's date.
            DateTime current = Value ?? DateTime.Now;
            _draftHour = current.Hour;
            _draftMinute = current.Minute;
            _draftSecond = current.Second;
        }

        // Writes the draft to the spinner texts as two digits in the invariant culture and sets
        // the AM/PM toggles to match.
        private void RefreshDraftDisplay()
        {
            if (_hourText != null)
            {
                int displayHour = _draftHour;
                // The 12-hour display maps 0 to 12 and 13..23 to 1..11. Example: draft 0 shows
                // "12" with AM checked, and draft 13 shows "01" with PM checked.
                if (Uses12HourClock())
                {
                    displayHour = _draftHour % 12;
                    if (displayHour == 0)
                    {
                        displayHour = 12;
                    }
                }
                _hourText.Text = displayHour.ToString("D2", CultureInfo.InvariantCulture);
            }
            if (_minuteText != null)
            {
                _minuteText.Text = _draftMinute.ToString("D2", CultureInfo.InvariantCulture);
            }
            if (_secondText != null)
            {
                _secondText.Text = _draftSecond.ToString("D2", CultureInfo.InvariantCulture);
            }
            // Raised around the IsChecked writes so the AM/PM click handlers return while the
            // display is being refreshed.
            _updatingAmPm = true;
            if (_amButton != null)
            {
                _amButton.IsChecked = _draftHour < 12;
            }
            if (_pmButton != null)
            {
                _pmButton.IsChecked = _draftHour >= 12;
            }
            _updatingAmPm = false;
        }

        // Formats Value with the effective format and output culture into DisplayText, then
        // mirrors it into the text box. A null Value gives an empty text.
        private void UpdateDisplayText()
        {
            string text;
            if (Value.HasValue)
            {
                string format = GetEffectiveFormat();
                CultureInfo culture = GetOutputCulture();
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

        // Returns the invariant culture for an empty or whitespace name and for a name the
        // framework cannot resolve.
        private CultureInfo GetOutputCulture()
        {
            string language = OutputLanguage;
            if (string.IsNullOrWhiteSpace(language))
            {
                return CultureInfo.InvariantCulture;
            }
            try
            {
                return CultureInfo.GetCultureInfo(language);
            }
            catch (CultureNotFoundException)
            {
                return CultureInfo.InvariantCulture;
            }
        }

        // Button tooltips and column labels come from PickerLocalizationHelper for the output
        // culture; missing parts are skipped.
        private void UpdateLocalizedTexts()
        {
            CultureInfo culture = GetOutputCulture();
            if (_setButton != null)
            {
                _setButton.ToolTip = PickerLocalizationHelper.GetSetText(culture);
            }
            if (_cancelButton != null)
            {
                _cancelButton.ToolTip = PickerLocalizationHelper.GetCancelText(culture);
            }
            if (_hourLabel != null)
            {
                _hourLabel.Text = PickerLocalizationHelper.GetHourLabel(culture);
            }
            if (_minuteLabel != null)
            {
                _minuteLabel.Text = PickerLocalizationHelper.GetMinuteLabel(culture);
            }
            if (_secondLabel != null)
            {
                _secondLabel.Text = PickerLocalizationHelper.GetSecondLabel(culture);
            }
        }

        /// <summary>Richtet das Uhrzeit-Popup rechtsbuendig unter dem Feld aus, hilfsweise darueber.</summary>
        private CustomPopupPlacement[] PlacePopupBelow(Size popupSize, Size targetSize, Point offset)
        {
            // Aligns the popup's right edge with the field's right edge. Example: a 200-wide field
            // and a 260-wide popup give x = -60. The second entry, 5 px above the field, is the
            // alternative WPF uses when the first does not fit on screen.
            double x = targetSize.Width - popupSize.Width;
            double below = targetSize.Height + PopupGap;
            double above = -popupSize.Height - PopupGap;
            return new[]
            {
                new CustomPopupPlacement(new Point(x, below), PopupPrimaryAxis.Vertical),
                new CustomPopupPlacement(new Point(x, above), PopupPrimaryAxis.Vertical)
            };
        }

        // Selects all text on focus and starts watching for clicks elsewhere in the window.
        private void OnTextBoxGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _textBox?.SelectAll();
            HookOutsideClickWatch();
        }

        // When the box is not yet focused, marking the click handled keeps the text box from
        // placing the caret at the click point. The SelectAll run when focus arrives therefore
        // stays in place.
        private void OnTextBoxPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_textBox != null && !_textBox.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                _textBox.Focus();
            }
        }

        // Subscribes at most once; Window.GetWindow returns null when the control is not inside a
        // Window, and then no watch is set up.
        private void HookOutsideClickWatch()
        {
            if (_focusWatchWindow != null)
            {
                return;
            }
            _focusWatchWindow = Window.GetWindow(this);
            if (_focusWatchWindow != null)
            {
                _focusWatchWindow.PreviewMouseDown += OnWindowPreviewMouseDown;
            }
        }

        // Called on focus loss, so each focus period hooks and unhooks the window exactly once.
        private void UnhookOutsideClickWatch()
        {
            if (_focusWatchWindow != null)
            {
                _focusWatchWindow.PreviewMouseDown -= OnWindowPreviewMouseDown;
                _focusWatchWindow = null;
            }
        }

        // A mouse press anywhere in the window outside the focused text box moves focus to the
        // control. The text box then raises LostFocus, which commits the typed text.
        private void OnWindowPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_textBox != null && _textBox.IsKeyboardFocusWithin && !_textBox.IsMouseOver)
            {
                // Without this flag, OnGotKeyboardFocus would see the control itself gain focus
                // and push it straight back into the text box.
                _suppressFocusForward = true;
                Focus();
                _suppressFocusForward = false;
            }
        }

        private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateWatermarkVisibility();
        }

        // Enter commits the typed text but keeps focus in the box; marking the key handled stops
        // it from reaching other handlers.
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
                // Escape leaves the value unchanged and restores the text of the current Value at
                // once, so a later focus loss has nothing new to commit.
                _textBox.Text = DisplayText;
                SyncTextBoxFromValue();
            }
        }

        // Unhooks first, then commits; a click outside or a Tab both end here.
        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            UnhookOutsideClickWatch();
            CommitTypedText();
        }

        /// <summary>Uebernimmt getippten Text als Zeitwert: leer setzt keinen Wert, sonst nur bei gueltigem Parse, andernfalls bleibt der alte Wert.</summary>
        private void CommitTypedText()
        {
            // Three outcomes: unchanged text keeps Value, empty text clears it, and parseable text
            // replaces its time. Text that cannot be parsed leaves Value as it was.
            if (_textBox == null)
            {
                return;
            }
            string text = _textBox.Text;
            // Text still equal to DisplayText is not reparsed, so an unedited box keeps Value.
            if (text == DisplayText)
            {
                SyncTextBoxFromValue();
                return;
            }
            // Whitespace counts as empty, so clearing the box sets Value to null.
            if (string.IsNullOrWhiteSpace(text))
            {
                Value = null;
                return;
            }
            DateTime parsed;
            if (TryParseTypedTime(text, out parsed))
            {
                DateTime baseDate;
                // A date is taken from the text only when the format passes
                // PickerFormatHelper.HasDateComponent. It must also not parse to
                // DateTime.MinValue's day, which is what NoCurrentDateDefault gives for text
                // without a date. Otherwise the old date or today's date is kept.
                if (PickerFormatHelper.HasDateComponent(GetEffectiveFormat()) && parsed.Date != DateTime.MinValue.Date)
                {
                    baseDate = parsed.Date;
                }
                else
                {
                    baseDate = (Value ?? DateTime.Today).Date;
                }
                Value = baseDate.Add(parsed.TimeOfDay);
            }
            // While the box still has focus, as after Enter, this leaves the typed text in place
            // and only rechecks the watermark.
            SyncTextBoxFromValue();
        }

        // Tries the effective format exactly first, then any form the output culture accepts.
        private bool TryParseTypedTime(string text, out DateTime result)
        {
            string format = GetEffectiveFormat();
            CultureInfo culture = GetOutputCulture();
            if (DateTime.TryParseExact(text, format, culture, DateTimeStyles.None, out result))
            {
                return true;
            }
            // NoCurrentDateDefault stops the lenient parse from adding today's date, so the date
            // check in CommitTypedText can tell whether the text contained a date.
            return DateTime.TryParse(text, culture, DateTimeStyles.NoCurrentDateDefault, out result);
        }

        // Overwrites the text only while the user is not typing in it, so a Value change never
        // replaces text under the caret.
        private void SyncTextBoxFromValue()
        {
            if (_textBox == null)
            {
                return;
            }
            if (!_textBox.IsKeyboardFocusWithin)
            {
                _textBox.Text = DisplayText;
            }
            UpdateWatermarkVisibility();
        }

        // The watermark shows only while the text box is empty, checked on every text change and
        // every sync.
        private void UpdateWatermarkVisibility()
        {
            if (_watermark != null && _textBox != null)
            {
                _watermark.Visibility = string.IsNullOrEmpty(_textBox.Text) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        // Orders the hour, minute and second columns as their tokens appear in the format, then
        // lays them out in grid columns 0, 2 and 4 with separators in between. Columns whose token
        // is missing stay collapsed.
        private void UpdateColumnVisibility()
        {
            string format = GetEffectiveFormat();
            // 'H' is looked up first and 'h' only when no 'H' exists, so either hour style places
            // the hour column.
            int hourIndex = format.IndexOf('H');
            if (hourIndex < 0)
            {
                hourIndex = format.IndexOf('h');
            }

            var ordered = new List<KeyValuePair<int, UIElement>>();
            AddOrderedColumn(ordered, hourIndex, _hourColumn);
            AddOrderedColumn(ordered, format.IndexOf('m'), _minuteColumn);
            AddOrderedColumn(ordered, format.IndexOf('s'), _secondColumn);
            // Sorting by token position makes a format like "mm:HH" show minutes before hours.
            ordered.Sort(delegate(KeyValuePair<int, UIElement> a, KeyValuePair<int, UIElement> b)
            {
                return a.Key.CompareTo(b.Key);
            });

            // Everything is collapsed first so columns from a previous format do not stay visible.
            CollapseElement(_hourColumn);
            CollapseElement(_minuteColumn);
            CollapseElement(_secondColumn);
            CollapseElement(_hourMinuteSeparator);
            CollapseElement(_secondSeparator);
            UIElement[] separators = new[] { _hourMinuteSeparator, _secondSeparator };
            // The first separator part goes between the first and second visible columns and the
            // second between the second and third, whatever columns those are. Example: "HH:mm:ss"
            // puts hour at 0, separator at 1, minute at 2, separator at 3, second at 4.
            for (int index = 0; index < ordered.Count; index++)
            {
                UIElement column = ordered[index].Value;
                Grid.SetColumn(column, index * 2);
                column.Visibility = Visibility.Visible;
                if (index > 0 && index - 1 < separators.Length && separators[index - 1] != null)
                {
                    Grid.SetColumn(separators[index - 1], index * 2 - 1);
                    separators[index - 1].Visibility = Visibility.Visible;
                }
            }
            if (_amPmColumn != null)
            {
                // The AM/PM column gets grid column count*2-1 and is shown only for a 't' token.
                // Example: "hh:mm tt" places it at 3.
                Grid.SetColumn(_amPmColumn, ordered.Count > 0 ? ordered.Count * 2 - 1 : 0);
                _amPmColumn.Visibility = ShowsAmPm() ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        // One separator text serves both separator parts.
        private void UpdateSeparators()
        {
            string separatorText = GetFormatSeparator(GetEffectiveFormat(), ":");
            if (_hourMinuteSeparatorText != null)
            {
                _hourMinuteSeparatorText.Text = separatorText;
            }
            if (_secondSeparatorText != null)
            {
                _secondSeparatorText.Text = separatorText;
            }
        }

        /// <summary>Erstes Zeichen eines Formats, das weder Buchstabe noch Anfuehrungszeichen oder Backslash ist.</summary>
        private static string GetFormatSeparator(string format, string fallback)
        {
            // Scans the format in order. Example: "HH.mm" gives ".", "HH mm" gives a space, and a
            // format made only of letters gives the fallback.
            if (!string.IsNullOrEmpty(format))
            {
                foreach (char symbol in format)
                {
                    if (!char.IsLetter(symbol) && symbol != '\'' && symbol != '"' && symbol != '\\')
                    {
                        return symbol.ToString();
                    }
                }
            }
            return fallback;
        }

        // A 't' alone also selects 12-hour spinning and display, even when the hour token is 'H'.
        private bool Uses12HourClock()
        {
            return ContainsToken('h') || ContainsToken('t');
        }

        // AM/PM toggles are shown only for a 't' token; the 12-hour wrap can still be active
        // through 'h' alone.
        private bool ShowsAmPm()
        {
            return ContainsToken('t');
        }

        private static void AddOrderedColumn(List<KeyValuePair<int, UIElement>> columns, int tokenIndex, UIElement column)
        {
            if (column != null && tokenIndex >= 0)
            {
                columns.Add(new KeyValuePair<int, UIElement>(tokenIndex, column));
            }
        }

        private static void CollapseElement(UIElement element)
        {
            if (element != null)
            {
                element.Visibility = Visibility.Collapsed;
            }
        }

        // Plain character search over the whole effective format.
        private bool ContainsToken(char token)
        {
            return GetEffectiveFormat().IndexOf(token) >= 0;
        }

        /// <summary>Format fuer Ausgabe und Aufklapptext: <see cref="OutputFormat"/>, hilfsweise <see cref="DefaultFormat"/>.</summary>
        private string GetEffectiveFormat()
        {
            // Uses OutputFormat only when it is non-empty and passes
            // PickerFormatHelper.HasTimeComponent; everything else falls back to HH:mm:ss.
            string format = OutputFormat;
            if (!string.IsNullOrEmpty(format) && PickerFormatHelper.HasTimeComponent(format))
            {
                return format;
            }
            return DefaultFormat;
        }

        // Returns the templated parent when it is a Control, otherwise null.
        public Control GetTabControl()
        {
            return TemplatedParent as Control;
        }
    }
}
