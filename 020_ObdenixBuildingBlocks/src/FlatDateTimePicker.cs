/*
 * A drop-down date-and-time picker that keeps its value in the string `Date` property, formatted
 * as `OutputFormat` with the invariant culture. Each change to `Date` goes through `UpdateDate`,
 * which parses the text into `_date` and raises the bubbling `DateChanged` event.
 * `OnApplyTemplate` finds the named template parts and wires their clicks. When the popup opens,
 * the month grid is rebuilt from `_date` and the hour, minute, second and AM/PM/24 boxes are
 * filled from it. Picking a day, Today or a time arrow merges the day with the time boxes and
 * writes the result back to `Date`, so the popup's text boxes hold time state that
 * `UpdateDateFromTimeBoxes` reads on every change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Obdenix.BuildingBlocks
{
    public class FlatDateTimePicker : ComboBox
    {
        /// <summary>
        /// Used both to write and to read `Date`, so any text stored through `CreateDateFormat`
        /// parses back with the invariant culture in `UpdateDate`.
        /// </summary>
        public const string OutputFormat = "yyyy-MM-dd HH:mm:ss";

        public static readonly DependencyProperty DateProperty = DependencyProperty.Register(
            "Date", typeof(string), typeof(FlatDateTimePicker),
            new FrameworkPropertyMetadata(null, OnDatePropertyChanged));

        /// <summary>
        /// Last text passed to `DateChanged` as the new value; it is null for the first raise, so
        /// the first event reports a null old date.
        /// </summary>
        private string _oldDate;
        /// <summary>
        /// Parsed form of the current `Date`, and the base whose day part is kept when the time
        /// arrows change only the time.
        /// </summary>
        private DateTime _date;
        /// <summary>
        /// First day of the month shown in the popup grid; only the month navigation links move it,
        /// independently of `_date`.
        /// </summary>
        private DateTime _dateCurrent;

        /// <summary>
        /// Text value of the picker; an unparsable value is replaced by the current time rather
        /// than stored.
        /// </summary>
        public string Date
        {
            get { return (string)GetValue(DateProperty); }
            set { SetValue(DateProperty, value); }
        }

        private static void OnDatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FlatDateTimePicker)d).OnDateChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnDateChanged(string oldValue, string newValue)
        {
            UpdateDate(newValue);
        }

        /// <summary>
        /// Bubbles, so a container can handle date changes from any picker inside it.
        /// </summary>
        public static readonly RoutedEvent DateChangedEvent = EventManager.RegisterRoutedEvent(
            "DateChanged", RoutingStrategy.Bubble, typeof(DateChangedEventHandler), typeof(FlatDateTimePicker));

        public event DateChangedEventHandler DateChanged
        {
            add { AddHandler(DateChangedEvent, value); }
            remove { RemoveHandler(DateChangedEvent, value); }
        }

        protected void RaiseDateChanged(string oldDate, string newDate)
        {
            OnDateChanged(new DateChangedRoutedEventArgs(DateChangedEvent, this, oldDate, newDate));
        }

        protected virtual void OnDateChanged(DateChangedRoutedEventArgs e)
        {
            RaiseEvent(e);
        }

        protected Border Highlight { get; set; } = null!;
        protected Popup Popup { get; set; } = null!;
        protected Grid CalendarGrid { get; set; } = null!;
        protected FlatLinkButton PrevMonthLink { get; set; } = null!;
        protected TextBlock NameMonthText { get; set; } = null!;
        protected FlatLinkButton NextMonthLink { get; set; } = null!;
        protected FlatLinkButton TodayLink { get; set; } = null!;
        protected FlatLinkButton HourUpLink { get; set; } = null!;
        protected FlatLinkButton MinuteUpLink { get; set; } = null!;
        protected FlatLinkButton SecondUpLink { get; set; } = null!;
        protected FlatLinkButton AmPm24UpLink { get; set; } = null!;
        protected TextBlock HourBox { get; set; } = null!;
        protected TextBlock MinuteBox { get; set; } = null!;
        protected TextBlock SecondBox { get; set; } = null!;
        protected TextBlock AmPm24Box { get; set; } = null!;
        protected FlatLinkButton HourDownLink { get; set; } = null!;
        protected FlatLinkButton MinuteDownLink { get; set; } = null!;
        protected FlatLinkButton SecondDownLink { get; set; } = null!;
        protected FlatLinkButton AmPm24DownLink { get; set; } = null!;
        protected FlatLinkButton NowLink { get; set; } = null!;

        public FlatDateTimePicker()
        {
            // Makes the theme style for this type apply, which supplies the template whose named
            // parts `OnApplyTemplate` looks up.
            DefaultStyleKey = typeof (FlatDateTimePicker);
            Foreground = Brushes.Black;
            Background = Brushes.White;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each part is fetched with `as`, so a missing or wrongly typed part leaves a null
            // that makes the wiring below throw; the template must provide all of these names.
            Highlight = GetTemplateChild("Highlight") as Border;
            Popup = GetTemplateChild("Popup") as Popup;
            CalendarGrid = GetTemplateChild("CalendarGrid") as Grid;
            PrevMonthLink = GetTemplateChild("PrevMonthLink") as FlatLinkButton;
            NameMonthText = GetTemplateChild("NameMonthText") as TextBlock;
            NextMonthLink = GetTemplateChild("NextMonthLink") as FlatLinkButton;
            TodayLink = GetTemplateChild("TodayLink") as FlatLinkButton;
            HourUpLink = GetTemplateChild("HourUpLink") as FlatLinkButton;
            MinuteUpLink = GetTemplateChild("MinuteUpLink") as FlatLinkButton;
            SecondUpLink = GetTemplateChild("SecondUpLink") as FlatLinkButton;
            AmPm24UpLink = GetTemplateChild("AmPm24UpLink") as FlatLinkButton;
            HourBox = GetTemplateChild("HourBox") as TextBlock;
            MinuteBox = GetTemplateChild("MinuteBox") as TextBlock;
            SecondBox = GetTemplateChild("SecondBox") as TextBlock;
            AmPm24Box = GetTemplateChild("AmPm24Box") as TextBlock;
            HourDownLink = GetTemplateChild("HourDownLink") as FlatLinkButton;
            MinuteDownLink = GetTemplateChild("MinuteDownLink") as FlatLinkButton;
            SecondDownLink = GetTemplateChild("SecondDownLink") as FlatLinkButton;
            AmPm24DownLink = GetTemplateChild("AmPm24DownLink") as FlatLinkButton;
            NowLink = GetTemplateChild("NowLink") as FlatLinkButton;

            Popup.CustomPopupPlacementCallback = PlacePopup;
            Popup.Opened += OnPopupOpened;
            PrevMonthLink.Click += OnPrevMonthLinkClick;
            NextMonthLink.Click += OnNextMonthLinkClick;
            TodayLink.Click += OnTodayLinkClick;
            HourUpLink.Click += OnHourUpLinkClick;
            MinuteUpLink.Click += OnMinuteUpLinkClick;
            SecondUpLink.Click += OnSecondUpLinkClick;
            AmPm24UpLink.Click += OnAmPm24UpLinkClick;
            HourDownLink.Click += OnHourDownLinkClick;
            MinuteDownLink.Click += OnMinuteDownLinkClick;
            SecondDownLink.Click += OnSecondDownLinkClick;
            AmPm24DownLink.Click += OnAmPm24DownLinkClick;
            NowLink.Click += OnNowLinkClick;

            // Caps the drop-down at half the primary screen height.
            MaxDropDownHeight = SystemParameters.PrimaryScreenHeight / 2;
            // A picker with no bound value starts at the current time; the assignment runs through
            // `UpdateDate` and raises `DateChanged`.
            if (Date == null)
            {
                Date = CreateDateFormat(DateTime.Now);
            }
        }

        protected virtual void UpdateDate(string date)
        {
            // On success the text is stored and announced; a value equal to the previous one does
            // not reach here, because the dependency property calls back only on a real change.
            if (DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out var datetime))
            {
                _date = datetime;
            }
            else
            {
                // Replaces bad text with the current time; this assignment re-enters `UpdateDate`
                // with parsable text, which then raises the event, so the `return` prevents a
                // second raise for the rejected text.
                Date = CreateDateFormat(DateTime.Now);
                return;
            }

            RaiseDateChanged(_oldDate, date);
            _oldDate = date;
        }

        /// <summary>
        /// Centers the popup horizontally under the control. Both branches place its left edge at
        /// (target width − popup width) / 2: a 300-wide popup under a 200-wide box gets x = −50,
        /// and a 100-wide popup gets x = +50.
        /// </summary>
        protected virtual CustomPopupPlacement[] PlacePopup(Size popupSize, Size targetSize, Point offset)
        {
            if (popupSize.Width > targetSize.Width)
            {
                var off = ((popupSize.Width - targetSize.Width)/2);
                var point = new Point(-off + offset.X, targetSize.Height + offset.Y);
                return new[] 
                    { 
                        new CustomPopupPlacement(point, PopupPrimaryAxis.Vertical)
                    };
            }
            else
            {
                var off = ((targetSize.Width - popupSize.Width)/2);
                var point = new Point(off + offset.X, targetSize.Height + offset.Y);
                return new[] 
                    { 
                        new CustomPopupPlacement(point, PopupPrimaryAxis.Vertical)
                    };
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Lets the helper veto keys before the `ComboBox` default handling; the helper's rule
            // is decided outside this class.
            if (DropDownKeyboardHelper.ShouldIgnoreKey(this, e))
            {
                return;
            }

            base.OnKeyDown(e);
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            if (DropDownKeyboardHelper.ShouldIgnoreTextInput(this))
            {
                return;
            }

            base.OnTextInput(e);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // Hover highlight; `Hidden` keeps the border's layout space when it is not shown.
            Highlight.Visibility = Visibility.Visible;

            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            Highlight.Visibility = Visibility.Hidden;

            base.OnMouseLeave(e);
        }

        protected virtual void OnPopupOpened(object sender, EventArgs e)
        {
            // Each opening resets the shown month to the selected date's month, discarding earlier
            // navigation.
            _dateCurrent = new DateTime(_date.Year, _date.Month, 1);
            UpdateCalendarMonthButtons(_date);
            UpdateTimeBoxesFromDate(_date);
        }

        protected virtual void OnPrevMonthLinkClick(object sender, RoutedEventArgs e)
        {
            // `AddMonths` keeps day 1, so stepping always lands on the first of the adjacent
            // month.
            _dateCurrent = _dateCurrent.AddMonths(-1);
            UpdateCalendarMonthButtons(_dateCurrent);
        }

        protected virtual void OnNextMonthLinkClick(object sender, RoutedEventArgs e)
        {
            _dateCurrent = _dateCurrent.AddMonths(1);
            UpdateCalendarMonthButtons(_dateCurrent);
        }

        protected virtual void OnTodayLinkClick(object sender, RoutedEventArgs e)
        {
            // Closes first, then combines today's date with the times in the boxes, so the chosen
            // time survives the jump to today.
            IsDropDownOpen = false;
            var date = UpdateDateFromTimeBoxes(DateTime.Now);
            Date = CreateDateFormat(date);
        }

        protected virtual void OnHourUpLinkClick(object sender, RoutedEventArgs e)
        {
            if (Int32.TryParse(HourBox.Text, out var value))
            {
                value++;

                // The 24-hour cycle runs 0–23 and wraps 23 to 0; the 12-hour cycle runs 1–12 and
                // wraps 12 to 1. AM and PM do not swap at the wrap, so 11 AM steps to 12 AM.
                if (AmPm24Box.Text == "24")
                {
                    value %= 24;
                }
                else
                {
                    if (value > 12)
                    {
                        value = 1;
                    }
                }

                HourBox.Text = value.ToString();
                // Each arrow writes the box first and then rebuilds `_date` from every box, so all
                // four boxes must hold the shown time.
                _date = UpdateDateFromTimeBoxes(_date);
                Date = CreateDateFormat(_date);
            }
        }

        protected virtual void OnHourDownLinkClick(object sender, RoutedEventArgs e)
        {
            if (Int32.TryParse(HourBox.Text, out var value))
            {
                value--;

                // Downward wraps mirror the upward ones: 0 goes to 23 in 24-hour mode, and 1 goes
                // to 12 in 12-hour mode.
                if (AmPm24Box.Text == "24")
                {
                    if (value < 0)
                    {
                        value = 23;
                    }
                }
                else
                {
                    if (value < 1)
                    {
                        value = 12;
                    }
                }

                HourBox.Text = value.ToString();
                _date = UpdateDateFromTimeBoxes(_date);
                Date = CreateDateFormat(_date);
            }
        }

        protected virtual void OnMinuteUpLinkClick(object sender, RoutedEventArgs e)
        {
            if (Int32.TryParse(MinuteBox.Text, out var value))
            {
                value++;

                // 59 wraps to 0 with no carry into the hour, so only the minute changes; the
                // second arrows below work the same way.
                if (value > 59)
                {
                    value = 0;
                }

                MinuteBox.Text = value.ToString();
                _date = UpdateDateFromTimeBoxes(_date);
                Date = CreateDateFormat(_date);
            }
        }

        protected virtual void OnMinuteDownLinkClick(object sender, RoutedEventArgs e)
        {
            if (Int32.TryParse(MinuteBox.Text, out var value))
            {
                value--;

                if (value < 0)
                {
                    value = 59;
                }

                MinuteBox.Text = value.ToString();
                _date = UpdateDateFromTimeBoxes(_date);
                Date = CreateDateFormat(_date);
            }
        }

        protected virtual void OnSecondUpLinkClick(object sender, RoutedEventArgs e)
        {
            if (Int32.TryParse(SecondBox.Text, out var value))
            {
                value++;

                if (value > 59)
                {
                    value = 0;
                }

                SecondBox.Text = value.ToString();
                _date = UpdateDateFromTimeBoxes(_date);
                Date = CreateDateFormat(_date);
            }
        }

        protected virtual void OnSecondDownLinkClick(object sender, RoutedEventArgs e)
        {
            if (Int32.TryParse(SecondBox.Text, out var value))
            {
                value--;

                if (value < 0)
                {
                    value = 59;
                }

                SecondBox.Text = value.ToString();
                _date = UpdateDateFromTimeBoxes(_date);
                Date = CreateDateFormat(_date);
            }
        }

        /// <summary>
        /// Cycles the mode box 24 → PM → AM → 24. Switching between AM and PM keeps the hour
        /// digits, so 3 AM becomes 3 PM and the stored time moves by twelve hours.
        /// </summary>
        protected virtual void OnAmPm24UpLinkClick(object sender, RoutedEventArgs e)
        {
            if (AmPm24Box.Text == "24")
            {
                // Leaving 24-hour mode first rewrites the boxes in 12-hour form. Today's date only
                // carries the time through this conversion, and the suffix it computes is then
                // overwritten with PM.
                var date = UpdateDateFromTimeBoxes(DateTime.Now);
                UpdateTimeBoxesFromDate(date, true);

                AmPm24Box.Text = "PM";
                _date = UpdateDateFromTimeBoxes(_date);
                Date = CreateDateFormat(_date);
            }
            else if (AmPm24Box.Text == "PM")
            {
                AmPm24Box.Text = "AM";
                _date = UpdateDateFromTimeBoxes(_date);
                Date = CreateDateFormat(_date);
            }
            else if (AmPm24Box.Text == "AM")
            {
                AmPm24Box.Text = "24";
                // Returning to 24-hour mode only redisplays `_date`; `Date` is not reassigned
                // because the stored time does not change.
                UpdateTimeBoxesFromDate(_date, false);
            }
        }

        /// <summary>
        /// Same conversions as the up arrow, but the cycle runs in the other direction: 24 → AM →
        /// PM → 24.
        /// </summary>
        protected virtual void OnAmPm24DownLinkClick(object sender, RoutedEventArgs e)
        {
            if (AmPm24Box.Text == "24")
            {
                var date = UpdateDateFromTimeBoxes(DateTime.Now);
                UpdateTimeBoxesFromDate(date, true);

                AmPm24Box.Text = "AM";
                _date = UpdateDateFromTimeBoxes(_date);
                Date = CreateDateFormat(_date);
            }
            else if (AmPm24Box.Text == "AM")
            {
                AmPm24Box.Text = "PM";
                _date = UpdateDateFromTimeBoxes(_date);
                Date = CreateDateFormat(_date);
            }
            else if (AmPm24Box.Text == "PM")
            {
                AmPm24Box.Text = "24";
                UpdateTimeBoxesFromDate(_date, false);
            }
        }

        protected virtual void OnNowLinkClick(object sender, RoutedEventArgs e)
        {
            // Shows the current time in the mode chosen by the UI culture, then applies it to the
            // selected day, keeping `_date`'s date part.
            UpdateTimeBoxesFromDate(DateTime.Now);
            _date = UpdateDateFromTimeBoxes(_date);
            Date = CreateDateFormat(_date);
        }

        private void OnNumberButtonClick(object sender, RoutedEventArgs e)
        {
            IsDropDownOpen = false;
            if (sender is FlatNumberButton button)
            {
                // Each day button's `Tag` holds its full date, so a day from the neighboring month
                // shown in the grid's first or last row selects that month directly.
                if (button.Tag is DateTime dt)
                {
                    var date = UpdateDateFromTimeBoxes(dt);
                    Date = CreateDateFormat(date);
                }
            }
        }

        private void UpdateCalendarMonthButtons(DateTime date)
        {
            try
            {
                // Old day buttons are collected first and then removed, because the grid's child
                // collection cannot be changed while it is being enumerated. Their handlers are
                // detached so that the removed buttons do not keep the picker's handler.
                var removeButtons = new List<FlatNumberButton>();
                foreach (var element in CalendarGrid.Children)
                {
                    if (element is FlatNumberButton fbutton)
                    {
                        removeButtons.Add(fbutton);
                    }
                }

                foreach (var rbutton in removeButtons)
                {
                    rbutton.Click -= OnNumberButtonClick;
                    CalendarGrid.Children.Remove(rbutton);
                }

                var month = date.Month;
                var nameMonth = DateTimeFormatInfo.InvariantInfo.MonthNames[month - 1];
                var firstDateOfMonth = new DateTime(date.Year, date.Month, 1);
                var dayOfWeek = firstDateOfMonth.DayOfWeek;
                // The grid starts on the Sunday on or before the first of the month; if the first
                // is a Wednesday (DayOfWeek 3), the first cell shows the date three days earlier.
                var firstDateToDisplay = firstDateOfMonth.AddDays(-(int)dayOfWeek);
                PrevMonthLink.Tag = date.AddMonths(-1);
                NameMonthText.Text = String.Format("{0} {1}", nameMonth, date.Year);
                NextMonthLink.Tag = date.AddMonths(1);

                // Day cells start at row 2 of `CalendarGrid`, so rows 0 and 1 are left for the
                // rest of the template.
                var row = 2;
                var column = 0;
                var day = firstDateToDisplay;
                while (true)
                {
                    var button = new FlatNumberButton
                    {
                        Width = 24,
                        Height = 24,
                        Number = day.Day.ToString(),
                        Tag = day,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Foreground = day.Month == month ? Brushes.DarkSlateGray : Brushes.DarkGray
                    };
                    // Marks the selected day by comparing the date part only; the time of `_date`
                    // is ignored.
                    if (day.Year == _date.Year && day.Month == _date.Month && day.Day == _date.Day)
                    {
                        button.IsSelected = true;
                    }

                    button.Click += OnNumberButtonClick;
                    Grid.SetRow(button, row);
                    Grid.SetColumn(button, column);
                    CalendarGrid.Children.Add(button);

                    column++;
                    day = day.AddDays(1);
                    if (column == 7)
                    {
                        // Rows end only after a full week, and the loop stops once the next day
                        // falls in a later month, so the last row is padded with days of the
                        // following month. The check for January handles December, where the next
                        // month's number is smaller.
                        if (day.Month > month || (day.Month == 1 && month == 12))
                        {
                            break;
                        }

                        row++;
                        column = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while building the grid is logged and swallowed, which can leave the
                // grid partly filled.
                LogHelper.Error(ex);
            }
        }

        private void UpdateTimeBoxesFromDate(DateTime date)
        {
            // Uses 12-hour display unless the UI culture's language is "de".
            var useAmPm = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName != "de";
            UpdateTimeBoxesFromDate(date, useAmPm);
        }

        private void UpdateTimeBoxesFromDate(DateTime date, bool useAmPm)
        {
            if (useAmPm)
            {
                // The unpadded invariant pattern makes 15:07:05 into "3:7:5 PM", which is split at
                // the space and then at the colons.
                var strTime = date.ToString("h:m:s tt", CultureInfo.InvariantCulture);
                var parts = strTime.Split(' ');
                var timeFields = parts[0].Split(':');
                HourBox.Text = timeFields[0];
                MinuteBox.Text = timeFields[1];
                SecondBox.Text = timeFields[2];
                AmPm24Box.Text = parts[1];
            }
            else
            {
                HourBox.Text = date.Hour.ToString();
                MinuteBox.Text = date.Minute.ToString();
                SecondBox.Text = date.Second.ToString();
                AmPm24Box.Text = "24";
            }
        }

        private DateTime UpdateDateFromTimeBoxes(DateTime date)
        {
            // An unparsable or out-of-range box falls back to 0 rather than failing. The hour is
            // checked against 0–23 even in 12-hour mode.
            if (!Int32.TryParse(HourBox.Text, out var hour) || (hour < 0) || (hour > 23))
            {
                hour = 0;
            }

            if (!Int32.TryParse(MinuteBox.Text, out var minute) || (minute < 0) || (minute > 59))
            {
                minute = 0;
            }

            if (!Int32.TryParse(SecondBox.Text, out var second) || (second < 0) || (second > 59))
            {
                second = 0;
            }

            if (AmPm24Box.Text == "24")
            {
                // In 24-hour mode the time fields replace the time of the given date directly.
                return new DateTime(date.Year, date.Month, date.Day, hour, minute, second);
            }

            var amOrPm = AmPm24Box.Text.ToUpperInvariant();
            // Builds month/day/year text for the invariant culture, so boxes 3, 7, 5 and PM on a
            // given day give 15:07:05 on that day. If the text does not parse, the input date is
            // returned with its own time unchanged.
            var strDateTime = $"{date.Month}/{date.Day}/{date.Year} {hour}:{minute}:{second} {amOrPm}";
            var result = DateTime.TryParse(strDateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out var newDate);
            return result ? newDate : date;
        }

        public static string CreateDateFormat(DateTime date)
        {
            // This uses the invariant culture's calendar and separators. The text must still parse
            // with the invariant culture in UpdateDate.
            return date.ToString(OutputFormat, CultureInfo.InvariantCulture);
        }
    }
}
