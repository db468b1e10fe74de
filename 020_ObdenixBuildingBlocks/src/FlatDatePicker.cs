/*
 * Drop-down date picker that keeps its value as an invariant yyyy-MM-dd string in the Date
 * dependency property and shows a month grid of day buttons in its popup. Each change of Date is
 * parsed into _date: a valid value raises the bubbling DateChanged event with the last valid text,
 * and text that cannot be parsed is replaced by today's date. Opening the popup builds the grid
 * for the month of _date, the month links move a separate _dateCurrent, and choosing a day or the
 * today link closes the drop-down and writes Date, which starts the cycle again. OnApplyTemplate
 * must run first to find the template parts and wire their handlers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Obdenix.Localization;

namespace Obdenix.BuildingBlocks
{
    public class FlatDatePicker : ComboBox
    {
        #region Fields

        /// <summary>
        /// Default is null; OnApplyTemplate replaces a null Date with today. WPF only calls the
        /// change callback when the new value differs, so setting the same string again raises no
        /// DateChanged.
        /// </summary>
        public static readonly DependencyProperty DateProperty =
            DependencyProperty.Register("Date", typeof(string), typeof(FlatDatePicker),
                new FrameworkPropertyMetadata(null,
                    OnDatePropertyChanged));

        public static readonly RoutedEvent DateChangedEvent =
            EventManager.RegisterRoutedEvent("DateChanged", RoutingStrategy.Bubble,
                typeof(DateChangedEventHandler), typeof(FlatDatePicker));

        #endregion

        #region Properties

        public string Date
        {
            get => (string)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }

        /// <summary>
        /// Last text that parsed, passed as the old value of the next DateChanged; it is null
        /// before the first valid date.
        /// </summary>
        private string _oldDate;
        /// <summary>
        /// Parsed form of the current Date; it drives the grid month when the popup opens and marks
        /// the selected day.
        /// </summary>
        private DateTime _date;

        private static void OnDatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var casted = (FlatDatePicker)d;
            
            casted.OnDateChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Overloaded with the routed-event OnDateChanged below; this one receives raw property
        /// changes and hands them to UpdateDate.
        /// </summary>
        protected virtual void OnDateChanged(string oldValue, string newValue)
        {
            UpdateDate(newValue);
        }
        
        #endregion
        
        #region Events
        
        public event DateChangedEventHandler DateChanged
        {
            add { AddHandler(DateChangedEvent, value);}
            remove { RemoveHandler(DateChangedEvent, value);}
        }

        protected void RaiseDateChanged(string oldDate, string newDate)
        {
            OnDateChanged(new DateChangedRoutedEventArgs(DateChangedEvent, this, oldDate, newDate));
        }

        protected virtual void OnDateChanged(DateChangedRoutedEventArgs e)
        {
            RaiseEvent(e);
        }
        
        #endregion

        #region Parts

        protected Border Highlight { get; set; }
        protected Popup Popup { get; set; }
        protected Grid CalendarGrid { get; set; }
        protected FlatLinkButton PrevMonthLink { get; set; }
        protected TextBlock NameMonthText { get; set; }
        protected FlatLinkButton NextMonthLink { get; set; }
        protected FlatLinkButton TodayLink { get; set; }

        #endregion

        #region Constructors
        
        public FlatDatePicker()
        {
            DefaultStyleKey = typeof(FlatDatePicker);
            
            Foreground = Brushes.Black;
            Background = Brushes.White;
        }
        
        #endregion	
        
        #region Common Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Highlight = GetTemplateChild("Highlight") as Border;
            Popup = GetTemplateChild("Popup") as Popup;
            CalendarGrid = GetTemplateChild("CalendarGrid") as Grid;
            PrevMonthLink = GetTemplateChild("PrevMonthLink") as FlatLinkButton;
            NameMonthText = GetTemplateChild("NameMonthText") as TextBlock;
            NextMonthLink = GetTemplateChild("NextMonthLink") as FlatLinkButton;
            TodayLink = GetTemplateChild("TodayLink") as FlatLinkButton;

            // The parts are used without null checks, so the template must provide Popup and all
            // three links or this throws.
            Popup.CustomPopupPlacementCallback = PlacePopup;

            Popup.Opened += OnPopupOpened;

            PrevMonthLink.Click += OnPrevMonthLinkClick;
            NextMonthLink.Click += OnNextMonthLinkClick;
            // Holds the time the template was applied; the click handler below reads DateTime.Now
            // again rather than this Tag.
            TodayLink.Tag = DateTime.Now;
            TodayLink.Click += OnTodayLinkClick;

            if (Date == null)
            {
                // Going through the property runs UpdateDate, so even the initial value is
                // announced through DateChanged.
                Date = CreateDateFormat(DateTime.Now);
            }
        }

        protected virtual void UpdateDate(string date)
        {
            // Parsed with the invariant culture so the text written by CreateDateFormat always
            // parses, e.g. "2024-03-05".
            if (DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
            {
                _date = result;
            }
            else
            {
                // Writing Date re-enters UpdateDate with today's text, which parses and raises
                // DateChanged; the return stops this call from raising a second event with the bad
                // text.
                Date = CreateDateFormat(DateTime.Now);
                return;
            }
            
            // Listeners get the text that was set; text that failed to parse was replaced by
            // today's date, and that reset has already notified them.
            RaiseDateChanged(_oldDate, date);
            
            _oldDate = date;
        }

        #endregion

        #region Popup Methods

        /// <summary>
        /// Centres the popup horizontally directly under the box, with no overlap; popup 200 wide
        /// over target 100 gives x = offset.X - 50.
        /// </summary>
        protected virtual CustomPopupPlacement[] PlacePopup(Size popupSize, Size targetSize, Point offset)
        {
            Point point;

            if (popupSize.Width > targetSize.Width)
            {
                var delta = (popupSize.Width - targetSize.Width) / 2;
                point = new Point(-delta + offset.X, targetSize.Height + offset.Y);
                return new[] { new CustomPopupPlacement(point, PopupPrimaryAxis.Vertical) };
            }

            var delta2 = (targetSize.Width - popupSize.Width) / 2;
            point = new Point(delta2 + offset.X, targetSize.Height + offset.Y);
            return new[] { new CustomPopupPlacement(point, PopupPrimaryAxis.Vertical) };
        }

        #endregion

        #region Event Methods

        /// <summary>
        /// First day of the month shown in the popup, moved by the month links independently of the
        /// selected _date.
        /// </summary>
        private DateTime _dateCurrent;

        protected override void OnKeyDown(KeyEventArgs e)
        {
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
            // Normalised to day 1 so AddMonths never has to clamp a day such as the 31st, and the
            // grid always starts from the selected date's month.
            _dateCurrent = new DateTime(_date.Year, _date.Month, 1);
            CreateCalendarMonthButtons(_date);
        }

        protected virtual void OnPrevMonthLinkClick(object sender, RoutedEventArgs e)
        {
            _dateCurrent = _dateCurrent.AddMonths(-1);
            CreateCalendarMonthButtons(_dateCurrent);
        }

        protected virtual void OnNextMonthLinkClick(object sender, RoutedEventArgs e)
        {
            _dateCurrent = _dateCurrent.AddMonths(1);
            CreateCalendarMonthButtons(_dateCurrent);
        }

        protected virtual void OnTodayLinkClick(object sender, RoutedEventArgs e)
        {
            // Closing first means the popup is shut before Date changes and DateChanged listeners
            // run.
            IsDropDownOpen = false;
            Date = CreateDateFormat(DateTime.Now);
        }

        #endregion

        #region Private Methods

        private void OnNumberButtonClick(object sender, RoutedEventArgs e)
        {
            // The drop-down closes even if the sender is not a day button or carries no date.
            IsDropDownOpen = false;

            var button = sender as FlatNumberButton;
            if (button == null)
            {
                return;
            }

            if (button.Tag is DateTime time)
            {
                Date = CreateDateFormat(time);
            }
        }

        private void CreateCalendarMonthButtons(DateTime date)
        {
            try
            {
                var buttons = new List<FlatNumberButton>();
            
                // Old buttons are gathered into a list first so Children is not modified while it
                // is being enumerated; other grid children stay in place.
                foreach (var child in CalendarGrid.Children)
                {
                    if (child is FlatNumberButton button)
                    {
                        buttons.Add(button);
                    }
                }
            
                foreach (var button in buttons)
                {
                    // Unhooked before removal so discarded buttons keep no reference to this
                    // handler.
                    button.Click -= OnNumberButtonClick;
                
                    CalendarGrid.Children.Remove(button);
                }
                    
                var month = date.Month;

                // Month names come from the invariant culture, so the heading is English whatever
                // the UI culture is.
                var monthName = DateTimeFormatInfo.InvariantInfo.MonthNames[month - 1];
                var monthFirstDay = new DateTime(date.Year, date.Month, 1);
                var dayOfWeek = monthFirstDay.DayOfWeek;

                // DayOfWeek counts Sunday as 0, so stepping back by it lands on the Sunday that
                // starts the first row. Example: March 2024 starts on a Friday (5), so the grid
                // begins on 25 February.
                var beginningDate = monthFirstDay.AddDays(-(int)dayOfWeek);

                PrevMonthLink.Tag = date.AddMonths(-1);

                NameMonthText.Text = $"{monthName} {date.Year}";

                NextMonthLink.Tag = date.AddMonths(1);

                // Day buttons begin at grid row 2, one row per week with Sunday in column 0.
                var rowBegin = 2;
                var columnBegin = 0;

                var dt = beginningDate;

                while (true)
                {
                    var calendarButton = new FlatNumberButton()
                    {
                        Width = 24.0,
                        Height = 24.0,
                        Number = dt.Day.ToString(),
                        Tag = dt,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        Foreground = dt.Month == month
                            ? Brushes.DarkSlateGray
                            : Brushes.DarkGray,
                    };
                
                    // The selected day is matched against _date, not the displayed month, so it is
                    // only marked when its month is on screen.
                    if (dt.Year == _date.Year && dt.Month == _date.Month && dt.Day == _date.Day)
                    {
                        calendarButton.IsSelected = true;
                    }
                    
                    calendarButton.Click += OnNumberButtonClick;
                
                    Grid.SetRow(calendarButton, rowBegin);
                    Grid.SetColumn(calendarButton, columnBegin);
            
                    CalendarGrid.Children.Add(calendarButton);
            
                    columnBegin++;
                    dt = dt.AddDays(1.0);
            
                    if (columnBegin == 7)
                    {
                        // Checked only after a full week, so the last row is always filled. For
                        // March 2024 the row ending 30 March leaves dt on 31 March and continues;
                        // the next row ends with dt on 7 April, month 4 > 3, so the loop stops
                        // after six rows. The December test handles the wrap to January, where the
                        // month number drops.
                        if (dt.Month > month || (dt.Month == 1 && month == 12))
                        {
                            break;
                        }
                
                        rowBegin++;
                
                        columnBegin = 0;
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure while building the grid is logged and swallowed, which can leave it
                // partly built.
                LogHelper.Error(exc);
            }
        }
        
        /// <summary>
        /// Produces the only format written to Date, e.g. 2024-03-05, using invariant digits
        /// whatever the current culture.
        /// </summary>
        public static string CreateDateFormat(DateTime dt)
        {
            return dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
        
        #endregion
    }
}
