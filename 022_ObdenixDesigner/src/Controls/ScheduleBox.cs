/*
 * Provides a drop-down editor for a schedule text held in the Format property: the text is parsed
 * into a Schedule and shown in the popup as a time-source selector, weekday check boxes and
 * removable time chips, and each user edit is written back to the Schedule and serialized again
 * into Format. Template parts are fetched once in OnApplyTemplate, after which UpdateFormat and
 * UpdateTimeElements push the model's state into the controls. The UpdatesUnderway counter is
 * shared by all these paths: programmatic updates raise it, so the property-changed callbacks and
 * control handlers they trigger return early instead of feeding the change back in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    internal class ScheduleBox : ComboBox
    {
        /// <summary>
        /// Supplies the entries offered in the time-source combo box; changing it after the
        /// template is applied rebinds that combo box unless an update is already running.
        /// </summary>
        public static readonly DependencyProperty TimeElementNamesProperty =
            DependencyProperty.Register(nameof(TimeElementNames), typeof(IDictionary<string, string>), typeof(ScheduleBox),
                new PropertyMetadata(null, OnTimeElementNamesPropertyChanged));

        public IDictionary<string, string> TimeElementNames
        {
            get { return (IDictionary<string, string>)GetValue(TimeElementNamesProperty); }
            set { SetValue(TimeElementNamesProperty, value); }
        }

        private static void OnTimeElementNamesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ScheduleBox)d).OnTimeElementNamesChanged((IDictionary<string, string>)e.OldValue, (IDictionary<string, string>)e.NewValue);
        }

        protected virtual void OnTimeElementNamesChanged(IDictionary<string, string> oldValue, IDictionary<string, string> newValue)
        {
            // Before the template is applied the parts are still null, so the change is left to
            // OnApplyTemplate; while UpdatesUnderway is nonzero the change came from this
            // control's own update and is not replayed.
            if (TemplateApplied && UpdatesUnderway == 0)
            {
                UpdateTimeElements(newValue);
            }
        }

        /// <summary>
        /// Holds the schedule definition text; it is both the input parsed into Schedule and the
        /// output regenerated by CreateFormatFromSchedule.
        /// </summary>
        public static readonly DependencyProperty FormatProperty =
            DependencyProperty.Register(nameof(Format), typeof(string), typeof(ScheduleBox),
                new PropertyMetadata(null, OnFormatPropertyChanged));

        public string Format
        {
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        private static void OnFormatPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ScheduleBox)d).OnFormatChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnFormatChanged(string oldValue, string newValue)
        {
            // The same guard makes the SetCurrentValue call in CreateFormatFromSchedule harmless:
            // it runs with UpdatesUnderway raised, so the new text is not parsed again.
            if (TemplateApplied && UpdatesUnderway == 0)
            {
                UpdateFormat(newValue);
            }
        }

        public static readonly DependencyProperty PopupWidthProperty =
            DependencyProperty.Register(nameof(PopupWidth), typeof(double), typeof(ScheduleBox),
                new PropertyMetadata(160d));

        public double PopupWidth
        {
            get { return (double)GetValue(PopupWidthProperty); }
            set { SetValue(PopupWidthProperty, value); }
        }

        /// <summary>
        /// Template parts, looked up by their property names in OnApplyTemplate and null until
        /// then.
        /// </summary>
        protected TextBlock FormatInfo { get; set; }

        protected Popup Popup { get; set; }

        protected ComboBox TimeElementComboBox { get; set; }

        protected CheckBox DayMoCheckBox { get; set; }
        protected CheckBox DayTuCheckBox { get; set; }
        protected CheckBox DayWeCheckBox { get; set; }
        protected CheckBox DayThCheckBox { get; set; }
        protected CheckBox DayFrCheckBox { get; set; }
        protected CheckBox DaySaCheckBox { get; set; }
        protected CheckBox DaySuCheckBox { get; set; }

        protected WrapPanel TimesPanel { get; set; }

        protected TextBox HourBox { get; set; }

        protected TextBox MinuteBox { get; set; }

        protected Button AddButton { get; set; }

        /// <summary>
        /// Working model built from Format; it is replaced on each UpdateFormat, and the editing
        /// handlers change it in place before reserializing it.
        /// </summary>
        protected Schedule Schedule { get; set; }

        /// <summary>
        /// Set only at the end of OnApplyTemplate, once every part and the initial state are in
        /// place.
        /// </summary>
        protected bool TemplateApplied { get; set; }

        /// <summary>
        /// A nesting counter rather than a flag, because updates call each other (UpdateFormat
        /// calls CreateFormatFromSchedule) and the inner decrement must not clear the outer guard.
        /// </summary>
        protected uint UpdatesUnderway { get; set; }

        public ScheduleBox()
        {
            DefaultStyleKey = typeof(ScheduleBox);
        }

        /// <summary>
        /// Every named part must exist in the template with the expected type, because each is
        /// dereferenced right after its as-cast.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            FormatInfo = GetTemplateChild(nameof(FormatInfo)) as TextBlock;

            Popup = GetTemplateChild(nameof(Popup)) as Popup;
            Popup.CustomPopupPlacementCallback = PlacePopup;

            TimeElementComboBox = GetTemplateChild(nameof(TimeElementComboBox)) as ComboBox;
            TimeElementComboBox.SelectionChanged += OnTimeElementComboBoxSelectionChanged;

            DayMoCheckBox = GetTemplateChild(nameof(DayMoCheckBox)) as CheckBox;
            // Both Checked and Unchecked go to one handler, which reads IsChecked to tell them
            // apart.
            DayMoCheckBox.Checked += DayXXCheckBoxUnChecked;
            DayMoCheckBox.Unchecked += DayXXCheckBoxUnChecked;

            DayTuCheckBox = GetTemplateChild(nameof(DayTuCheckBox)) as CheckBox;
            DayTuCheckBox.Checked += DayXXCheckBoxUnChecked;
            DayTuCheckBox.Unchecked += DayXXCheckBoxUnChecked;

            DayWeCheckBox = GetTemplateChild(nameof(DayWeCheckBox)) as CheckBox;
            DayWeCheckBox.Checked += DayXXCheckBoxUnChecked;
            DayWeCheckBox.Unchecked += DayXXCheckBoxUnChecked;

            DayThCheckBox = GetTemplateChild(nameof(DayThCheckBox)) as CheckBox;
            DayThCheckBox.Checked += DayXXCheckBoxUnChecked;
            DayThCheckBox.Unchecked += DayXXCheckBoxUnChecked;

            DayFrCheckBox = GetTemplateChild(nameof(DayFrCheckBox)) as CheckBox;
            DayFrCheckBox.Checked += DayXXCheckBoxUnChecked;
            DayFrCheckBox.Unchecked += DayXXCheckBoxUnChecked;

            DaySaCheckBox = GetTemplateChild(nameof(DaySaCheckBox)) as CheckBox;
            DaySaCheckBox.Checked += DayXXCheckBoxUnChecked;
            DaySaCheckBox.Unchecked += DayXXCheckBoxUnChecked;

            DaySuCheckBox = GetTemplateChild(nameof(DaySuCheckBox)) as CheckBox;
            DaySuCheckBox.Checked += DayXXCheckBoxUnChecked;
            DaySuCheckBox.Unchecked += DayXXCheckBoxUnChecked;

            TimesPanel = GetTemplateChild(nameof(TimesPanel)) as WrapPanel;
            // A Preview handler on the whole panel catches clicks on any chip's delete button, so
            // AddTime needs no handler per button.
            TimesPanel.PreviewMouseLeftButtonDown += OnTimesPanelPreviewMouseLeftButtonDown;

            HourBox = GetTemplateChild(nameof(HourBox)) as TextBox;
            HourBox.TextChanged += OnHourBoxTextChanged;

            MinuteBox = GetTemplateChild(nameof(MinuteBox)) as TextBox;
            MinuteBox.TextChanged += OnMinuteBoxTextChanged;

            AddButton = GetTemplateChild(nameof(AddButton)) as Button;
            AddButton.Click += OnAddButtonClick;

            // Order matters: UpdateTimeElements reads Schedule, which exists only after UpdateFormat
            // has parsed the format; it then selects the parsed time source among the names.
            UpdateFormat(Format);
            UpdateTimeElements(TimeElementNames);

            // Caps the drop-down at half the primary screen height.
            MaxDropDownHeight = SystemParameters.PrimaryScreenHeight / 2;

            TemplateApplied = true;
        }

        /// <summary>
        /// Centres the popup horizontally on the box and places it below, 6 px higher so it
        /// overlaps the bottom edge. Both branches give X = (target − popup)/2 + offset.X: with a
        /// 160 px popup under a 100 px box, positionX is 30 and X is −30 + offset.X; under a 200 px
        /// box, X is 20 + offset.X.
        /// </summary>
        protected virtual CustomPopupPlacement[] PlacePopup(Size popupSize, Size targetSize, Point offset)
        {
            if (popupSize.Width > targetSize.Width)
            {
                var positionX = (popupSize.Width - targetSize.Width) / 2;
                var positionY = targetSize.Height + offset.Y - 6;
                return new[] { new CustomPopupPlacement(new Point(-positionX + offset.X, positionY), PopupPrimaryAxis.Vertical) };
            }

            var targetPositionX = (targetSize.Width - popupSize.Width) / 2;
            var targetPositionY = targetSize.Height + offset.Y - 6;
            return new[] { new CustomPopupPlacement(new Point(targetPositionX + offset.X, targetPositionY), PopupPrimaryAxis.Vertical) };

        }

        protected virtual void UpdateTimeElements(IDictionary<string, string> timeElementNames)
        {
            try
            {
                UpdatesUnderway++;
                // ItemsSource is set to null before Items.Clear, since WPF refuses direct changes
                // to Items while an ItemsSource is in use.
                if (timeElementNames == null || timeElementNames.Count == 0)
                {
                    TimeElementComboBox.ItemsSource = null;
                    TimeElementComboBox.Items.Clear();
                    return;
                }

                TimeElementComboBox.ItemsSource = timeElementNames;
                // Selecting by SelectedValue leaves SelectedIndex at -1 when the stored name is
                // not among the items; the next block then falls back to the first entry and
                // writes that choice into Schedule and Format.
                if (Schedule.TimeElementName.IsNotNullOrWhiteSpace())
                {
                    TimeElementComboBox.SelectedValue = Schedule.TimeElementName;
                }
                if (TimeElementComboBox.SelectedIndex < 0)
                {
                    TimeElementComboBox.SelectedIndex = 0;
                    Schedule.TimeElementName = TimeElementComboBox.SelectedValue as string;
                    CreateFormatFromSchedule();
                }
            }
            finally
            {
                UpdatesUnderway--;
            }
        }

        /// <summary>
        /// Rebuilds Schedule from the Format property, not from the format argument, then pushes it
        /// into every part. The raised UpdatesUnderway keeps the combo box and check box handlers
        /// fired by these assignments from editing the model.
        /// </summary>
        protected virtual void UpdateFormat(string format)
        {
            try
            {
                UpdatesUnderway++;
                Schedule = Schedule.FromDefintion(Format);
                // The combo box has items only after UpdateTimeElements has run with names; on the
                // first call from OnApplyTemplate it is empty and the selection is left to
                // UpdateTimeElements.
                if (TimeElementComboBox.Items.Count > 0)
                {
                    if (Schedule.TimeElementName.IsNotNullOrWhiteSpace())
                    {
                        TimeElementComboBox.SelectedValue = Schedule.TimeElementName;
                    }
                    if (TimeElementComboBox.SelectedIndex < 0)
                    {
                        TimeElementComboBox.SelectedIndex = 0;
                        Schedule.TimeElementName = TimeElementComboBox.SelectedValue as string;
                    }
                }

                DayMoCheckBox.IsChecked = Schedule.Days.HasFlag(ScheduleDays.Monday);
                DayTuCheckBox.IsChecked = Schedule.Days.HasFlag(ScheduleDays.Tuesday);
                DayWeCheckBox.IsChecked = Schedule.Days.HasFlag(ScheduleDays.Wednesday);
                DayThCheckBox.IsChecked = Schedule.Days.HasFlag(ScheduleDays.Thursday);
                DayFrCheckBox.IsChecked = Schedule.Days.HasFlag(ScheduleDays.Friday);
                DaySaCheckBox.IsChecked = Schedule.Days.HasFlag(ScheduleDays.Saturday);
                DaySuCheckBox.IsChecked = Schedule.Days.HasFlag(ScheduleDays.Sunday);

                // Chips are rebuilt from scratch, so times absent from the new schedule disappear.
                AddTimes();

                UpdateFormatInfo();
                // Writes the serialized schedule back only when it differs from Format, for
                // example after a default time source was chosen above.
                CreateFormatFromSchedule();
            }
            finally
            {
                UpdatesUnderway--;
            }
        }

        protected virtual void UpdateFormatInfo()
        {
            // A summary is shown only when a time source, at least one day flag and at least one
            // time are set; otherwise the default resource text is used.
            if (Schedule.TimeElementName.IsNotNullOrWhiteSpace()
                && Schedule.Days > ScheduleDays.None
                && Schedule.Times != null
                && Schedule.Times.Count > 0)
            {
                var timeBuilder = new StringBuilder();
                foreach (var time in Schedule.Times)
                {
                    // The quoted colon is a literal in the TimeSpan custom format, giving for
                    // example 08:05.
                    timeBuilder.Append(time.ToString("hh\':\'mm"));
                    timeBuilder.Append(" / ");
                }
                // Removes the trailing separator: times 08:00 and 17:30 build "08:00 / 17:30 / ",
                // which becomes "08:00 / 17:30".
                var times = timeBuilder.ToString().TrimEnd(' ', '/');
                FormatInfo.Text = times;
            }
            else
            {
                FormatInfo.Text = ResourcesHelper.GetValue("ScheduleBox_FormatInfo_Default");
            }
        }

        protected virtual void AddTimes()
        {
            // clear times panel from old items
            TimesPanel.Children.Clear();

            foreach (var time in Schedule.Times)
            {
                AddTime(time);
            }
        }

        /// <summary>
        /// Builds one chip: a rounded border holding the time label and a delete button. Both the
        /// button and the border carry the TimeSpan in Tag; the panel's preview handler reads the
        /// button's Tag to find the time and the border's Tag to find the chip to remove.
        /// </summary>
        protected virtual void AddTime(TimeSpan time)
        {
            var timeStack = new StackPanel { Orientation = Orientation.Horizontal };

            var timeLabel = new TextBlock
            {
                Text = time.ToString("hh\':\'mm"),
                Foreground = Brushes.White,
                FontSize = 14,
                Margin = new Thickness(10, 0, 0, 0)
            };
            timeStack.Children.Add(timeLabel);

            var deleteButton = new ValriMexButton
            {
                Icon = "pb_icon_window_close",
                Foreground = Brushes.White,
                Tag = time,
                Width = 20,
                Height = 20,
                Margin = new Thickness(2, 0, 0, 0)
            };
            timeStack.Children.Add(deleteButton);

            var border = new Border
            {
                Child = timeStack,
                Tag = time,
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4a4a4a")),
                CornerRadius = new CornerRadius(5),
                Margin = new Thickness(0, 0, 3, 3),
                Padding = new Thickness(3)
            };

            TimesPanel.Children.Add(border);
        }

        /// <summary>
        /// Serializes Schedule and stores it with SetCurrentValue, which changes the value without
        /// replacing a binding on Format. The raised counter makes the resulting OnFormatChanged
        /// skip reparsing; the summary is refreshed only when the text actually changed.
        /// </summary>
        protected virtual void CreateFormatFromSchedule()
        {
            try
            {
                UpdatesUnderway++;

                if (Schedule != null)
                {
                    var format = Schedule.ToString();
                    if (Format != format)
                    {
                        SetCurrentValue(FormatProperty, format);

                        UpdateFormatInfo();
                    }
                }
            }
            finally
            {
                UpdatesUnderway--;
            }
        }

        /// <summary>
        /// Clears the entry fields on each opening so a new time starts from empty boxes.
        /// </summary>
        protected override void OnDropDownOpened(System.EventArgs e)
        {
            HourBox.Text = string.Empty;
            MinuteBox.Text = string.Empty;
            base.OnDropDownOpened(e);
        }

        #region Event-Handler

        protected virtual void OnTimeElementComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selection changes caused by ItemsSource or SelectedValue assignments during
            // updates, and the -1 index seen when the list is cleared.
            if (UpdatesUnderway == 0
                && TimeElementComboBox.SelectedIndex > -1)
            {
                Schedule.TimeElementName = TimeElementComboBox.SelectedValue as string;
                CreateFormatFromSchedule();
            }
        }

        protected virtual void DayXXCheckBoxUnChecked(object sender, RoutedEventArgs e)
        {
            if (UpdatesUnderway == 0)
            {
                if (sender is CheckBox checkBox)
                {
                    // The weekday comes from the check box's Tag, which must parse as a
                    // ScheduleDays member name; boxes without such a tag are ignored.
                    if (checkBox.Tag is string tagContent
                        && System.Enum.TryParse<ScheduleDays>(tagContent, out var day))
                    {
                        if (checkBox.IsChecked.GetValueOrDefault())
                        {
                            Schedule.Days |= day;
                        }
                        else
                        {
                            // Unchecking the only remaining day is refused by re-checking the box,
                            // so this handler never leaves Schedule.Days empty. Re-checking raises
                            // Checked again, which ORs the same flag back in and changes nothing.
                            if (Schedule.Days == day)
                            {
                                checkBox.IsChecked = true;
                            }
                            else
                            {
                                Schedule.Days &= ~day;
                            }
                        }
                        CreateFormatFromSchedule();
                    }
                }
            }
        }

        /// <summary>
        /// Only a Button source with a TimeSpan Tag counts as a delete; clicks on labels or the
        /// chip background pass through.
        /// </summary>
        protected virtual void OnTimesPanelPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source is Button deleteButton)
            {
                if (deleteButton.Tag is TimeSpan timeSpan)
                {
                    Schedule.Times.Remove(timeSpan);

                    // Copied to an array before the loop; only the first chip with the same time
                    // is removed, and the loop stops there.
                    var toRemove = TimesPanel.Children.OfType<Border>().ToArray();
                    foreach (var item in toRemove)
                    {
                        if (item.Tag is TimeSpan ts)
                        {
                            if (ts == timeSpan)
                            {
                                TimesPanel.Children.Remove(item);
                                break;
                            }
                        }
                    }

                    CreateFormatFromSchedule();
                }
            }
        }

        /// <summary>
        /// Only colours the box: empty text is neutral, and text that is not an integer from 0 to
        /// 23 (for example "24" or "ab") turns it orange-red. The value itself is read later by
        /// OnAddButtonClick.
        /// </summary>
        protected virtual void OnHourBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                if (textBox.Text.Length > 0)
                {
                    if (!int.TryParse(textBox.Text, out var time) || time < 0 || time > 23)
                    {
                        textBox.Background = Brushes.OrangeRed;
                        return;
                    }
                }
                textBox.Background = null;
            }
        }

        /// <summary>
        /// Same check as the hour box, with a range of 0 to 59.
        /// </summary>
        protected virtual void OnMinuteBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                if (textBox.Text.Length > 0)
                {
                    if (!int.TryParse(textBox.Text, out var time) || time < 0 || time > 59)
                    {
                        textBox.Background = Brushes.OrangeRed;
                        return;
                    }
                }
                textBox.Background = null;
            }
        }

        protected virtual void OnAddButtonClick(object sender, RoutedEventArgs e)
        {
            // -1 marks a missing or out-of-range entry; a null Text fails the is-string test. With
            // "7" and "5", hour is 7, minute is 5, and AddTime(7, 5) is called.
            int hour = (HourBox.Text is string && int.TryParse(HourBox.Text, out hour) && hour >= 0 && hour <= 23) ? hour : -1;
            int minute = (MinuteBox.Text is string && int.TryParse(MinuteBox.Text, out minute) && minute >= 0 && minute <= 59) ? minute : -1;

            if (hour > -1 && minute > -1)
            {
                var time = Schedule.AddTime(hour, minute);
                // The chips and Format are refreshed only when AddTime returns a value above
                // TimeSpan.MinValue.
                if (time > TimeSpan.MinValue)
                {
                    AddTimes();
                    CreateFormatFromSchedule();
                }
            }
        }

        #endregion Event-Handler
    }
}
