/*
 * Renders a calendar inside a templated WPF control. It turns rows from a DataView, DataTable,
 * ObjectElementCollection or other enumerable Source into appointments and draws them as a month
 * grid, a single day, a seven-day week or a Monday-to-Friday week. UpdateAppointments reads the
 * configured start, end and subject fields into the _appointments list. RefreshView then rebuilds
 * everything visible from that list and _displayDate: the title text, the weekday header row, the
 * calendar cells and finally the fonts. Colour properties are parsed into cached brushes that the
 * builders read, and RefreshView does nothing until the template elements are available.
 * Navigation borders move _displayDate, and clicks on appointments or empty cells bubble out as
 * AppointmentTapped and EmptySpaceTapped routed events.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obdenix.Runtime.Core.Events;
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime.Controls
{
    /// <summary>
    /// A Obdenix calendar control with Day, Week, Month and Working Week views
    /// </summary>
    public class ObdenixSfScheduler : ObdenixFontBasedControl<Grid>
    {
        /// <summary>
        /// References to named template elements, filled in InitializeTemplate. Each stays null
        /// when the template has no element of that name and type, and every user of them checks
        /// for null first. The three borders carry the navigation clicks, while the three buttons
        /// are only restyled by ApplyFonts.
        /// </summary>
        private TextBlock _headerText;
        private Button _prevButton;
        private Button _nextButton;
        private Button _todayButton;
        private Border _prevButtonBorder;
        private Border _todayButtonBorder;
        private Border _nextButtonBorder;
        private Grid _calendarGrid;
        private Grid _dayHeadersGrid;
        private ScrollViewer _scrollViewer;

        #region Dependency Properties

        /// <summary>
        /// Identifies the Source dependency property.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source",
            typeof(object),
            typeof(ObdenixSfScheduler),
            new PropertyMetadata(null, OnSourcePropertyChanged));

        /// <summary>
        /// Holds the data the appointments are read from. UpdateAppointments recognises DataView,
        /// DataTable, ObjectElementCollection and any other IEnumerable whose items are DataRowView
        /// or ObjectElement. Any other value or item yields no appointments.
        /// </summary>
        public object Source
        {
            get { return GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixSfScheduler)d;
            control.OnSourceChanged(e.OldValue, e.NewValue);
        }

        /// <summary>
        /// Moves the CollectionChanged subscription from the old value to the new one, so only the
        /// current Source triggers rebuilds. Before the template is applied nothing is rebuilt
        /// here; UpdateVisual also calls UpdateAppointments.
        /// </summary>
        private void OnSourceChanged(object oldValue, object newValue)
        {
            // Unsubscribe from old collection events
            if (oldValue is System.Collections.Specialized.INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= OnSourceCollectionChanged;
            }

            // Subscribe to new collection events
            if (newValue is System.Collections.Specialized.INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += OnSourceCollectionChanged;
            }

            if (TemplateApplied)
            {
                UpdateAppointments();
            }
        }

        /// <summary>
        /// Any change to an observable Source, whether add, remove, replace, move or reset,
        /// rebuilds the whole appointment list; the details in the event arguments are not used.
        /// </summary>
        private void OnSourceCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Refresh appointments when source collection changes
            if (TemplateApplied)
            {
                UpdateAppointments();
            }
        }

        /// <summary>
        /// Identifies the StartTimeColumn dependency property.
        /// </summary>
        public static readonly DependencyProperty StartTimeColumnProperty = DependencyProperty.Register(
            "StartTimeColumn",
            typeof(string),
            typeof(ObdenixSfScheduler),
            new PropertyMetadata("StartTime"));

        /// <summary>
        /// Name of the field that holds the start time, read by name from a DataRow or
        /// ObjectElement. With a DataRow, a name the table lacks makes the indexer throw, which
        /// CreateAppointment logs before skipping that row.
        /// </summary>
        public string StartTimeColumn
        {
            get { return (string)GetValue(StartTimeColumnProperty); }
            set { SetValue(StartTimeColumnProperty, value); }
        }

        /// <summary>
        /// Identifies the EndTimeColumn dependency property.
        /// </summary>
        public static readonly DependencyProperty EndTimeColumnProperty = DependencyProperty.Register(
            "EndTimeColumn",
            typeof(string),
            typeof(ObdenixSfScheduler),
            new PropertyMetadata("EndTime"));

        /// <summary>
        /// Name of the field holding the end time. It is parsed the same way as the start time, and
        /// a row whose end does not parse is skipped entirely.
        /// </summary>
        public string EndTimeColumn
        {
            get { return (string)GetValue(EndTimeColumnProperty); }
            set { SetValue(EndTimeColumnProperty, value); }
        }

        /// <summary>
        /// Identifies the SubjectColumn dependency property.
        /// </summary>
        public static readonly DependencyProperty SubjectColumnProperty = DependencyProperty.Register(
            "SubjectColumn",
            typeof(string),
            typeof(ObdenixSfScheduler),
            new PropertyMetadata("Subject"));

        /// <summary>
        /// Name of the field shown as the appointment text. For ObjectElement items an empty name
        /// gives an empty subject; for DataRow items the name is always looked up, so a name the
        /// table lacks makes that row fail.
        /// </summary>
        public string SubjectColumn
        {
            get { return (string)GetValue(SubjectColumnProperty); }
            set { SetValue(SubjectColumnProperty, value); }
        }

        /// <summary>
        /// Identifies the DateFormat dependency property.
        /// </summary>
        public static readonly DependencyProperty DateFormatProperty = DependencyProperty.Register(
            "DateFormat",
            typeof(string),
            typeof(ObdenixSfScheduler),
            new PropertyMetadata("yyyyMMddHHmmss"));

        /// <summary>
        /// Date format for parsing start/end time columns (default: yyyyMMddHHmmss for 14-digit format)
        /// </summary>
        public string DateFormat
        {
            // ParseDateTime tries this exact pattern first, with the invariant culture, before its
            // fixed fallback patterns and free-form parsing. Changing it has no callback and
            // reparses nothing on its own; RefreshAppointments or a Source change is needed.
            get { return (string)GetValue(DateFormatProperty); }
            set { SetValue(DateFormatProperty, value); }
        }

        /// <summary>
        /// Identifies the ViewType dependency property.
        /// </summary>
        public static readonly DependencyProperty ViewTypeProperty = DependencyProperty.Register(
            "ViewType",
            typeof(string),
            typeof(ObdenixSfScheduler),
            new PropertyMetadata("Month", OnViewTypePropertyChanged));

        /// <summary>
        /// Selects the layout by a case-insensitive name: Day, Week, WorkingWeek or Month.
        /// RefreshView and UpdateHeader draw any other value, null included, as Month, but
        /// NavigatePrevious and NavigateNext leave the date unchanged for it.
        /// </summary>
        public string ViewType
        {
            get { return (string)GetValue(ViewTypeProperty); }
            set { SetValue(ViewTypeProperty, value); }
        }

        private static void OnViewTypePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixSfScheduler)d;
            // RefreshView returns at once while the template is not yet applied, so this callback
            // needs no check of its own.
            control.RefreshView();
        }

        /// <summary>
        /// Identifies the Font dependency property for the main calendar font.
        /// </summary>
        public static readonly DependencyProperty FontProperty = DependencyProperty.Register(
            "Font",
            typeof(string),
            typeof(ObdenixSfScheduler),
            new PropertyMetadata("default", OnFontPropertyChanged));

        /// <summary>
        /// General font name, passed to UpdateStyleForControl for calendar text that has no more
        /// specific font, and for day numbers when DayFont is empty or "default".
        /// </summary>
        public string Font
        {
            get { return (string)GetValue(FontProperty); }
            set { SetValue(FontProperty, value); }
        }

        private static void OnFontPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixSfScheduler)d;
            control.OnFontChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Rebuilds the view so that the new font reaches the text blocks created by that rebuild;
        /// derived classes may override it.
        /// </summary>
        protected virtual void OnFontChanged(string oldValue, string newValue)
        {
            if (TemplateApplied)
            {
                RefreshView();
            }
        }

        /// <summary>
        /// Identifies the DayHeaderFont dependency property.
        /// </summary>
        public static readonly DependencyProperty DayHeaderFontProperty = DependencyProperty.Register(
            "DayHeaderFont",
            typeof(string),
            typeof(ObdenixSfScheduler),
            new PropertyMetadata("default", OnDayHeaderFontPropertyChanged));

        /// <summary>
        /// Font name for the weekday header row, applied to every TextBlock found under the day
        /// headers grid.
        /// </summary>
        public string DayHeaderFont
        {
            get { return (string)GetValue(DayHeaderFontProperty); }
            set { SetValue(DayHeaderFontProperty, value); }
        }

        private static void OnDayHeaderFontPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixSfScheduler)d;
            if (control.TemplateApplied)
            {
                control.RefreshView();
            }
        }

        /// <summary>
        /// Identifies the HeaderFont dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderFontProperty = DependencyProperty.Register(
            "HeaderFont",
            typeof(string),
            typeof(ObdenixSfScheduler),
            new PropertyMetadata("default", OnHeaderFontPropertyChanged));

        /// <summary>
        /// Font name for the title text and for the previous, next and today buttons.
        /// </summary>
        public string HeaderFont
        {
            get { return (string)GetValue(HeaderFontProperty); }
            set { SetValue(HeaderFontProperty, value); }
        }

        private static void OnHeaderFontPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixSfScheduler)d;
            if (control.TemplateApplied)
            {
                control.RefreshView();
            }
        }

        /// <summary>
        /// Identifies the TimeFont dependency property (for time labels and header text in Day/Week views).
        /// </summary>
        public static readonly DependencyProperty TimeFontProperty = DependencyProperty.Register(
            "TimeFont",
            typeof(string),
            typeof(ObdenixSfScheduler),
            new PropertyMetadata("default", OnTimeFontPropertyChanged));

        /// <summary>
        /// Font name for the hour labels in Day and Week views, which are picked out by their
        /// "time" tag.
        /// </summary>
        public string TimeFont
        {
            get { return (string)GetValue(TimeFontProperty); }
            set { SetValue(TimeFontProperty, value); }
        }

        private static void OnTimeFontPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixSfScheduler)d;
            if (control.TemplateApplied)
            {
                control.RefreshView();
            }
        }

        /// <summary>
        /// Identifies the AppointmentFont dependency property.
        /// </summary>
        public static readonly DependencyProperty AppointmentFontProperty = DependencyProperty.Register(
            "AppointmentFont",
            typeof(string),
            typeof(ObdenixSfScheduler),
            new PropertyMetadata("default", OnAppointmentFontPropertyChanged));

        /// <summary>
        /// Font name for appointment subjects in all views, which are picked out by their
        /// "appointment" tag.
        /// </summary>
        public string AppointmentFont
        {
            get { return (string)GetValue(AppointmentFontProperty); }
            set { SetValue(AppointmentFontProperty, value);}
        }

        private static void OnAppointmentFontPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixSfScheduler)d;
            if (control.TemplateApplied)
            {
                control.RefreshView();
            }
        }

        /// <summary>
        /// Identifies the DayFont dependency property.
        /// </summary>
        public static readonly DependencyProperty DayFontProperty = DependencyProperty.Register(
            "DayFont",
            typeof(string),
            typeof(ObdenixSfScheduler),
            new PropertyMetadata("default", OnDayFontPropertyChanged));

        /// <summary>
        /// Font name for the day numbers of the month view. When it is empty or "default", the
        /// general Font is used instead.
        /// </summary>
        public string DayFont
        {
            get { return (string)GetValue(DayFontProperty); }
            set { SetValue(DayFontProperty, value); }
        }

        private static void OnDayFontPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixSfScheduler)d;
            if (control.TemplateApplied)
            {
                control.RefreshView();
            }
        }

        /// <summary>
        /// Identifies the AppointmentBackground dependency property.
        /// </summary>
        public static readonly DependencyProperty AppointmentBackgroundProperty = DependencyProperty.Register(
            "AppointmentBackground",
            typeof(string),
            typeof(ObdenixSfScheduler),
            new PropertyMetadata("#FF64FFDA", OnAppointmentBackgroundPropertyChanged));

        /// <summary>
        /// Colour string for appointment boxes. UpdateAppointments also parses it and stamps the
        /// result on each appointment it builds, and that per-appointment brush takes priority over
        /// _appointmentBrush when drawing.
        /// </summary>
        public string AppointmentBackground
        {
            get { return (string)GetValue(AppointmentBackgroundProperty); }
            set { SetValue(AppointmentBackgroundProperty, value); }
        }

        private static void OnAppointmentBackgroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixSfScheduler)d;
            control.UpdateAppointmentBrush();
        }

        /// <summary>
        /// Parses the colour into _appointmentBrush, falling back to the colour of the registered
        /// default on any parse failure. An empty or null string leaves the previous brush in
        /// place. Appointments already built keep the brush stamped on them until
        /// UpdateAppointments runs again, so this rebuild changes the look only of boxes whose own
        /// brush is null.
        /// </summary>
        private void UpdateAppointmentBrush()
        {
            if (!string.IsNullOrEmpty(AppointmentBackground))
            {
                try
                {
                    _appointmentBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(AppointmentBackground));
                }
                catch
                {
                    _appointmentBrush = new SolidColorBrush(Color.FromRgb(100, 255, 218));
                }
            }
            if (TemplateApplied)
            {
                RefreshView();
            }
        }

        /// <summary>
        /// Identifies the LineColor dependency property.
        /// </summary>
        public static readonly DependencyProperty LineColorProperty = DependencyProperty.Register(
            "LineColor",
            typeof(string),
            typeof(ObdenixSfScheduler),
            new PropertyMetadata("#FF2A6473", OnLineColorPropertyChanged));

        public string LineColor
        {
            get { return (string)GetValue(LineColorProperty); }
            set { SetValue(LineColorProperty, value); }
        }

        private static void OnLineColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixSfScheduler)d;
            control.UpdateLineBrush();
        }

        /// <summary>
        /// Parses LineColor into _lineBrush, which every grid line and border drawn by the builders
        /// uses. A bad string falls back to the registered default colour, and an empty one keeps
        /// the previous brush. The navigation borders are updated too, because their brush is
        /// derived from this one.
        /// </summary>
        private void UpdateLineBrush()
        {
            if (!string.IsNullOrEmpty(LineColor))
            {
                try
                {
                    _lineBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(LineColor));
                }
                catch
                {
                    _lineBrush = new SolidColorBrush(Color.FromRgb(42, 100, 115));
                }
            }
            if (TemplateApplied)
            {
                UpdateButtonBorders();
                RefreshView();
            }
        }

        /// <summary>
        /// Gives the three navigation borders the line colour at alpha 128, about half opacity,
        /// keeping its red, green and blue channels. Every brush assigned to _lineBrush in this
        /// class is a SolidColorBrush, so the type test passes; any border the template lacks is
        /// skipped.
        /// </summary>
        private void UpdateButtonBorders()
        {
            if (_lineBrush is SolidColorBrush brush)
            {
                Color color = brush.Color;
                var borderBrush = new SolidColorBrush(Color.FromArgb(128, color.R, color.G, color.B));
                if (_prevButtonBorder != null)
                {
                    _prevButtonBorder.BorderBrush = borderBrush;
                }
                if (_todayButtonBorder != null)
                {
                    _todayButtonBorder.BorderBrush = borderBrush;
                }
                if (_nextButtonBorder != null)
                {
                    _nextButtonBorder.BorderBrush = borderBrush;
                }
            }
        }

        /// <summary>
        /// Identifies the CellBackground dependency property.
        /// </summary>
        public static readonly DependencyProperty CellBackgroundProperty = DependencyProperty.Register(
            "CellBackground",
            typeof(string),
            typeof(ObdenixSfScheduler),
            new PropertyMetadata("#FFFFFFFF", OnCellBackgroundPropertyChanged));

        public string CellBackground
        {
            get { return (string)GetValue(CellBackgroundProperty); }
            set { SetValue(CellBackgroundProperty, value); }
        }

        private static void OnCellBackgroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixSfScheduler)d;
            control.UpdateCellBackgroundBrush();
        }

        /// <summary>
        /// Parses CellBackground into _backgroundBrush, which fills month cells, hour cells and the
        /// blank padding cells of the month grid. A bad string falls back to white.
        /// </summary>
        private void UpdateCellBackgroundBrush()
        {
            if (!string.IsNullOrEmpty(CellBackground))
            {
                try
                {
                    _backgroundBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(CellBackground));
                }
                catch
                {
                    _backgroundBrush = Brushes.White;
                }
            }
            if (TemplateApplied)
            {
                RefreshView();
            }
        }

        /// <summary>
        /// Identifies the HeaderBackground dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderBackgroundProperty = DependencyProperty.Register(
            "HeaderBackground",
            typeof(string),
            typeof(ObdenixSfScheduler),
            new PropertyMetadata("#FF2A6473", OnHeaderBackgroundPropertyChanged));

        public string HeaderBackground
        {
            get { return (string)GetValue(HeaderBackgroundProperty); }
            set { SetValue(HeaderBackgroundProperty, value); }
        }

        private static void OnHeaderBackgroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixSfScheduler)d;
            control.UpdateHeaderBackgroundBrush();
        }

        /// <summary>
        /// Parses HeaderBackground into _headerBrush. After a change, both the template's header
        /// grid and the generated weekday header cells are updated, since both use this brush.
        /// </summary>
        private void UpdateHeaderBackgroundBrush()
        {
            if (!string.IsNullOrEmpty(HeaderBackground))
            {
                try
                {
                    _headerBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(HeaderBackground));
                }
                catch
                {
                    _headerBrush = new SolidColorBrush(Color.FromRgb(42, 100, 115));
                }
            }
            if (TemplateApplied)
            {
                UpdateHeaderBackground();
                RefreshView();
            }
        }

        /// <summary>
        /// Looks the header grid up by name on each call instead of caching it. When the template
        /// has no such Grid, the background is left alone.
        /// </summary>
        private void UpdateHeaderBackground()
        {
            Grid headerGrid = GetTemplateChild("PART_HeaderGrid") as Grid;
            if (headerGrid != null)
            {
                headerGrid.Background = _headerBrush;
            }
        }

        /// <summary>
        /// Identifies the TimeColumnBackground dependency property.
        /// </summary>
        public static readonly DependencyProperty TimeColumnBackgroundProperty = DependencyProperty.Register(
            "TimeColumnBackground",
            typeof(string),
            typeof(ObdenixSfScheduler),
            new PropertyMetadata("#FF2A6473", OnTimeColumnBackgroundPropertyChanged));

        public string TimeColumnBackground
        {
            get { return (string)GetValue(TimeColumnBackgroundProperty); }
            set { SetValue(TimeColumnBackgroundProperty, value); }
        }

        private static void OnTimeColumnBackgroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixSfScheduler)d;
            control.UpdateTimeColumnBackgroundBrush();
        }

        /// <summary>
        /// Parses TimeColumnBackground into _timeColumnBrush, which fills the hour label cells of
        /// Day and Week views. A bad string falls back to the registered default colour.
        /// </summary>
        private void UpdateTimeColumnBackgroundBrush()
        {
            if (!string.IsNullOrEmpty(TimeColumnBackground))
            {
                try
                {
                    _timeColumnBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(TimeColumnBackground));
                }
                catch
                {
                    _timeColumnBrush = new SolidColorBrush(Color.FromRgb(42, 100, 115));
                }
            }
            if (TemplateApplied)
            {
                RefreshView();
            }
        }

        /// <summary>
        /// Identifies the FirstDayOfWeek dependency property.
        /// </summary>
        public static readonly DependencyProperty FirstDayOfWeekProperty = DependencyProperty.Register(
            "FirstDayOfWeek",
            typeof(string),
            typeof(ObdenixSfScheduler),
            new PropertyMetadata("Monday", OnFirstDayOfWeekPropertyChanged));

        /// <summary>
        /// Name of the first weekday for the month grid and the seven-day week; GetFirstDayOfWeek
        /// turns it into a DayOfWeek. The working week ignores it and always starts on Monday.
        /// </summary>
        public string FirstDayOfWeek
        {
            get { return (string)GetValue(FirstDayOfWeekProperty); }
            set { SetValue(FirstDayOfWeekProperty, value); }
        }

        private static void OnFirstDayOfWeekPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixSfScheduler)d;
            control.RefreshView();
        }

        /// <summary>
        /// Resolves FirstDayOfWeek. The special value CurrentDay, in any case, makes today's
        /// weekday the first column; a case-insensitive DayOfWeek name such as "sunday" is used as
        /// given; anything unparsable, null included, falls back to Monday. Because CurrentDay
        /// follows the clock, the layout can shift when the view is rebuilt on another day.
        /// </summary>
        private DayOfWeek GetFirstDayOfWeek()
        {
            if (string.Equals(FirstDayOfWeek, "CurrentDay", StringComparison.OrdinalIgnoreCase))
            {
                return DateTime.Today.DayOfWeek;
            }
            
            if (Enum.TryParse<DayOfWeek>(FirstDayOfWeek, true, out DayOfWeek result))
            {
                return result;
            }
            
            return DayOfWeek.Monday;
        }

        /// <summary>
        /// Identifies the HeaderDateFormat dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderDateFormatProperty = DependencyProperty.Register(
            "HeaderDateFormat",
            typeof(string),
            typeof(ObdenixSfScheduler),
            new PropertyMetadata("DayMonthDot", OnHeaderDateFormatPropertyChanged));

        /// <summary>
        /// Chooses both the culture of the title text and the pattern of the week-view day headers.
        /// The recognised names, compared case-insensitively, are DayMonthDot, MonthDaySlash,
        /// ShortDayDayMonthDot, ShortDayMonthDaySlash, LongDayDayMonthDot, LongDayMonthDaySlash,
        /// LongDayGerman and LongDayEnglish.
        /// </summary>
        public string HeaderDateFormat
        {
            get { return (string)GetValue(HeaderDateFormatProperty); }
            set { SetValue(HeaderDateFormatProperty, value); }
        }

        private static void OnHeaderDateFormatPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixSfScheduler)d;
            control.RefreshView();
        }

        /// <summary>
        /// Identifies the LimitDisplayedTime dependency property.
        /// </summary>
        public static readonly DependencyProperty LimitDisplayedTimeProperty = DependencyProperty.Register(
            "LimitDisplayedTime",
            typeof(bool),
            typeof(ObdenixSfScheduler),
            new PropertyMetadata(false, OnLimitDisplayedTimePropertyChanged));

        /// <summary>
        /// When true, Day and Week views show only the hours from StartHour up to EndHour. When
        /// false, all 24 hours are drawn and both hour properties are ignored.
        /// </summary>
        public bool LimitDisplayedTime
        {
            get { return (bool)GetValue(LimitDisplayedTimeProperty); }
            set { SetValue(LimitDisplayedTimeProperty, value); }
        }

        private static void OnLimitDisplayedTimePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixSfScheduler)d;
            control.RefreshView();
        }

        /// <summary>
        /// Identifies the StartHour dependency property.
        /// </summary>
        public static readonly DependencyProperty StartHourProperty = DependencyProperty.Register(
            "StartHour",
            typeof(int),
            typeof(ObdenixSfScheduler),
            new PropertyMetadata(8, OnStartHourPropertyChanged));

        /// <summary>
        /// First hour shown when LimitDisplayedTime is set; the builders clamp it to the range 0
        /// through 23.
        /// </summary>
        public int StartHour
        {
            get { return (int)GetValue(StartHourProperty); }
            set { SetValue(StartHourProperty, value); }
        }

        private static void OnStartHourPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixSfScheduler)d;
            control.RefreshView();
        }

        /// <summary>
        /// Identifies the EndHour dependency property.
        /// </summary>
        public static readonly DependencyProperty EndHourProperty = DependencyProperty.Register(
            "EndHour",
            typeof(int),
            typeof(ObdenixSfScheduler),
            new PropertyMetadata(17, OnEndHourPropertyChanged));

        /// <summary>
        /// Hour at which the limited range ends, exclusive: with the defaults 8 and 17 the rows run
        /// from 08:00 through 16:00. The builders clamp it to at most 24 and to at least one hour
        /// after the start.
        /// </summary>
        public int EndHour
        {
            get { return (int)GetValue(EndHourProperty); }
            set { SetValue(EndHourProperty, value); }
        }

        private static void OnEndHourPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixSfScheduler)d;
            control.RefreshView();
        }

        /// <summary>
        /// Identifies the TodayHighlightColor dependency property.
        /// </summary>
        public static readonly DependencyProperty TodayHighlightColorProperty = DependencyProperty.Register(
            "TodayHighlightColor",
            typeof(string),
            typeof(ObdenixSfScheduler),
            new PropertyMetadata("#FF64FFDA", OnTodayHighlightColorPropertyChanged));

        /// <summary>
        /// Colour string for today's highlight. It is used for the rounded badge behind the day
        /// number in the month view, and for the header cell of today's column in Week and
        /// WorkingWeek views.
        /// </summary>
        public string TodayHighlightColor
        {
            get { return (string)GetValue(TodayHighlightColorProperty); }
            set { SetValue(TodayHighlightColorProperty, value); }
        }

        private static void OnTodayHighlightColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixSfScheduler)d;
            control.UpdateTodayHighlightBrush();
        }

        /// <summary>
        /// Parses TodayHighlightColor into _todayHighlightBrush. A bad string falls back to the
        /// registered default colour, and an empty one keeps the previous brush.
        /// </summary>
        private void UpdateTodayHighlightBrush()
        {
            if (!string.IsNullOrEmpty(TodayHighlightColor))
            {
                try
                {
                    _todayHighlightBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(TodayHighlightColor));
                }
                catch
                {
                    _todayHighlightBrush = new SolidColorBrush(Color.FromRgb(100, 255, 218));
                }
            }
            if (TemplateApplied)
            {
                RefreshView();
            }
        }

        /// <summary>
        /// Identifies the AllowOverlapping dependency property.
        /// </summary>
        public static readonly DependencyProperty AllowOverlappingProperty = DependencyProperty.Register(
            "AllowOverlapping",
            typeof(bool),
            typeof(ObdenixSfScheduler),
            new PropertyMetadata(true, OnAllowOverlappingPropertyChanged));

        public bool AllowOverlapping
        {
            get { return (bool)GetValue(AllowOverlappingProperty); }
            set { SetValue(AllowOverlappingProperty, value); }
        }

        private static void OnAllowOverlappingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ObdenixSfScheduler)d;
            control.RefreshView();
        }

        #endregion

        #region Routed Events

        /// <summary>
        /// Identifies the AppointmentTapped routed event.
        /// </summary>
        public static readonly RoutedEvent AppointmentTappedEvent = EventManager.RegisterRoutedEvent(
            "AppointmentTapped",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(ObdenixSfScheduler));

        /// <summary>
        /// Raised when the left mouse button is released over an appointment box in any view. The
        /// event bubbles, so handlers can also sit on ancestor elements.
        /// </summary>
        public event RoutedEventHandler AppointmentTapped
        {
            add { AddHandler(AppointmentTappedEvent, value); }
            remove { RemoveHandler(AppointmentTappedEvent, value); }
        }

        /// <summary>
        /// Packs the appointment's source position, subject, times and data wrapper into the event
        /// arguments, with this control as the source.
        /// </summary>
        private void RaiseAppointmentTapped(CalendarAppointment appointment)
        {
            var eventArgs = new AppointmentTappedRoutedEventArgs(
                appointment.RowIndex,
                appointment.Subject,
                appointment.StartTime,
                appointment.EndTime,
                appointment.DataRow,
                AppointmentTappedEvent,
                this);

            RaiseEvent(eventArgs);
        }

        /// <summary>
        /// Identifies the EmptySpaceTapped routed event.
        /// </summary>
        public static readonly RoutedEvent EmptySpaceTappedEvent = EventManager.RegisterRoutedEvent(
            "EmptySpaceTapped",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(ObdenixSfScheduler));

        /// <summary>
        /// Raised when a day or hour cell is clicked outside any appointment. The appointment
        /// handlers mark the event handled, which keeps a click on a box from also reporting empty
        /// space.
        /// </summary>
        public event RoutedEventHandler EmptySpaceTapped
        {
            add { AddHandler(EmptySpaceTappedEvent, value); }
            remove { RemoveHandler(EmptySpaceTappedEvent, value); }
        }

        /// <summary>
        /// Month cells pass the day at midnight. Day and Week cells pass the cell's date plus the
        /// row's hour, so the 14:00 row passes that day at 14:00.
        /// </summary>
        private void RaiseEmptySpaceTapped(DateTime startTime)
        {
            var eventArgs = new EmptySpaceTappedRoutedEventArgs(
                startTime,
                EmptySpaceTappedEvent,
                this);

            RaiseEvent(eventArgs);
        }

        #endregion

        /// <summary>
        /// _displayDate is the reference date every view is built around, and navigation and
        /// SetDisplayDate move it. _appointments holds the parsed appointments and is rebuilt in
        /// place by UpdateAppointments. The brush fields start with the same colours as the
        /// registered property defaults, so drawing before any colour callback has run looks the
        /// same as drawing after.
        /// </summary>
        private DateTime _displayDate = DateTime.Today;
        private List<CalendarAppointment> _appointments = new();
        private Brush _lineBrush = new SolidColorBrush(Color.FromRgb(42, 100, 115));
        private Brush _appointmentBrush = new SolidColorBrush(Color.FromRgb(100, 255, 218));
        private Brush _backgroundBrush = Brushes.White;
        private Brush _headerBrush = new SolidColorBrush(Color.FromRgb(42, 100, 115));
        private Brush _timeColumnBrush = new SolidColorBrush(Color.FromRgb(42, 100, 115));
        private Brush _todayHighlightBrush = new SolidColorBrush(Color.FromRgb(100, 255, 218));

        /// <summary>
        /// Uses the control's own type as the style key, so its default style is looked up by this
        /// type. It also hooks Loaded to renew the Source subscription each time the control is
        /// loaded.
        /// </summary>
        public ObdenixSfScheduler()
        {
            DefaultStyleKey = typeof(ObdenixSfScheduler);
            Loaded += OnSchedulerLoaded;
        }

        /// <summary>
        /// Removing the handler before adding it keeps it attached exactly once, even when Loaded
        /// fires several times; removing a handler that is not attached does nothing. OnUnloaded
        /// drops this subscription, so the appointments are reloaded here to pick up changes made
        /// while the control was unloaded.
        /// </summary>
        private void OnSchedulerLoaded(object sender, RoutedEventArgs e)
        {
            if (Source is System.Collections.Specialized.INotifyCollectionChanged sourceCollection)
            {
                sourceCollection.CollectionChanged -= OnSourceCollectionChanged;
                sourceCollection.CollectionChanged += OnSourceCollectionChanged;
                if (TemplateApplied)
                {
                    UpdateAppointments();
                }
            }
        }

        /// <summary>
        /// Collects the template elements after the base class has initialised. The navigation
        /// clicks are wired to the border elements on mouse-down rather than to the buttons' Click,
        /// and marking the press handled stops it from bubbling further.
        /// </summary>
        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();

            _headerText = GetTemplateChild("PART_HeaderText") as TextBlock;
            _prevButton = GetTemplateChild("PART_PrevButton") as Button;
            _nextButton = GetTemplateChild("PART_NextButton") as Button;
            _todayButton = GetTemplateChild("PART_TodayButton") as Button;
            _prevButtonBorder = GetTemplateChild("PART_PrevButtonBorder") as Border;
            _todayButtonBorder = GetTemplateChild("PART_TodayButtonBorder") as Border;
            _nextButtonBorder = GetTemplateChild("PART_NextButtonBorder") as Border;
            _calendarGrid = GetTemplateChild("PART_CalendarGrid") as Grid;
            _dayHeadersGrid = GetTemplateChild("PART_DayHeadersGrid") as Grid;
            _scrollViewer = GetTemplateChild("PART_ScrollViewer") as ScrollViewer;

            if (_prevButtonBorder != null)
            {
                _prevButtonBorder.MouseLeftButtonDown += (s, e) =>
                {
                    NavigatePrevious();
                    e.Handled = true;
                };
            }
            if (_todayButtonBorder != null)
            {
                _todayButtonBorder.MouseLeftButtonDown += (s, e) =>
                {
                    NavigateToToday();
                    e.Handled = true;
                };
            }
            if (_nextButtonBorder != null)
            {
                _nextButtonBorder.MouseLeftButtonDown += (s, e) =>
                {
                    NavigateNext();
                    e.Handled = true;
                };
            }
        }

        /// <summary>
        /// Brings the whole control up to date: every cached brush is re-parsed from its property,
        /// the navigation borders are recoloured, appointments are reloaded from Source and the
        /// view is rebuilt. Several of these calls already rebuild the view when the template is
        /// applied; the final RefreshView makes the last build use all current brushes and
        /// appointments.
        /// </summary>
        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            UpdateAppointmentBrush();
            UpdateLineBrush();
            UpdateCellBackgroundBrush();
            UpdateHeaderBackgroundBrush();
            UpdateTimeColumnBackgroundBrush();
            UpdateTodayHighlightBrush();
            UpdateButtonBorders();
            UpdateAppointments();
            RefreshView();
        }

        /// <summary>
        /// Only the collection subscription is removed here. Loading the control again
        /// resubscribes to the current Source.
        /// </summary>
        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            base.OnUnloaded(sender, e);

            // Unsubscribe from collection events
            if (Source is System.Collections.Specialized.INotifyCollectionChanged sourceCollection)
            {
                sourceCollection.CollectionChanged -= OnSourceCollectionChanged;
            }
        }

        /// <summary>
        /// Single entry point for redrawing. It does nothing until the template is applied and the
        /// calendar grid exists. It then writes the title, rebuilds the weekday headers, rebuilds
        /// the calendar grid for the current ViewType and finally applies fonts. Fonts must come
        /// last because they are set on the text blocks the builders have just created.
        /// </summary>
        private void RefreshView()
        {
            if (!TemplateApplied || _calendarGrid == null)
                return;

            UpdateHeader();
            BuildDayHeaders();

            // Names are compared uppercased, so Week, week and WEEK all select the same builder.
            switch (ViewType?.ToUpperInvariant())
            {
                case "DAY":
                    BuildDayView();
                    break;
                case "WEEK":
                    BuildWeekView();
                    break;
                case "WORKINGWEEK":
                    BuildWeekView(workingWeekOnly: true);
                    break;
                case "MONTH":
                default:
                    BuildMonthView();
                    break;
            }

            ApplyFonts();
        }

        /// <summary>
        /// Writes the title for the current view in German or US English, depending on
        /// HeaderDateFormat. The week range uses the same start as the grid: the Monday of the
        /// displayed week for WorkingWeek, or the FirstDayOfWeek-based start for Week. The range
        /// ends 4 or 6 days later.
        /// </summary>
        private void UpdateHeader()
        {
            if (_headerText == null)
                return;

            bool isGerman = IsGermanDateFormatForHeader();
            var culture = isGerman ? new CultureInfo("de-DE") : new CultureInfo("en-US");

            switch (ViewType?.ToUpperInvariant())
            {
                case "DAY":
                    _headerText.Text = isGerman 
                        ? _displayDate.ToString("dddd, d. MMMM yyyy", culture) 
                        : _displayDate.ToString("dddd, MMMM d, yyyy", culture);
                    break;
                case "WEEK":
                case "WORKINGWEEK":
                    bool isWorkingWeek = ViewType?.ToUpperInvariant() == "WORKINGWEEK";
                    var weekStart = isWorkingWeek ? GetMondayOfWeek(_displayDate) : GetWeekStart(_displayDate);
                    var weekEnd = weekStart.AddDays(isWorkingWeek ? 4 : 6);
                    
                    // The range repeats the month and year only when needed. A week inside one
                    // month gives the two day numbers, then month and year. A week crossing months
                    // repeats the month, and a week crossing years repeats the year as well. In
                    // English, a week from day 28 to day 4 of the next month reads like "Apr 28 -
                    // May 4, " followed by the year.
                    if (isGerman)
                    {
                        if (weekStart.Month == weekEnd.Month)
                        {
                            _headerText.Text = $"{weekStart.Day}. - {weekEnd.Day}. {weekEnd.ToString("MMM yyyy", culture)}";
                        }
                        else if (weekStart.Year == weekEnd.Year)
                        {
                            _headerText.Text = $"{weekStart.Day}. {weekStart.ToString("MMM", culture)} - {weekEnd.Day}. {weekEnd.ToString("MMM yyyy", culture)}";
                        }
                        else
                        {
                            _headerText.Text = $"{weekStart.Day}. {weekStart.ToString("MMM yyyy", culture)} - {weekEnd.Day}. {weekEnd.ToString("MMM yyyy", culture)}";
                        }
                    }
                    else
                    {
                        if (weekStart.Month == weekEnd.Month)
                        {
                            _headerText.Text = $"{weekStart.ToString("MMM", culture)} {weekStart.Day} - {weekEnd.Day}, {weekEnd.Year}";
                        }
                        else if (weekStart.Year == weekEnd.Year)
                        {
                            _headerText.Text = $"{weekStart.ToString("MMM", culture)} {weekStart.Day} - {weekEnd.ToString("MMM", culture)} {weekEnd.Day}, {weekEnd.Year}";
                        }
                        else
                        {
                            _headerText.Text = $"{weekStart.ToString("MMM", culture)} {weekStart.Day}, {weekStart.Year} - {weekEnd.ToString("MMM", culture)} {weekEnd.Day}, {weekEnd.Year}";
                        }
                    }
                    break;
                case "MONTH":
                default:
                    _headerText.Text = _displayDate.ToString("MMMM yyyy", culture);
                    break;
            }
        }

        /// <summary>
        /// Treats any HeaderDateFormat containing GERMAN or DOT, in any case, as German. Null
        /// counts as the default DayMonthDot and is therefore German, while names such as
        /// MonthDaySlash or LongDayEnglish give English.
        /// </summary>
        private bool IsGermanDateFormatForHeader()
        {
            var format = HeaderDateFormat?.ToUpperInvariant() ?? "DAYMONTHDOT";
            return format.Contains("GERMAN") || format.Contains("DOT");
        }

        /// <summary>
        /// Rebuilds the weekday header row from scratch. Day view hides it. Month view shows seven
        /// abbreviated weekday names. Week and WorkingWeek views add a leading 60-pixel column, so
        /// the header columns line up with the time column of the calendar grid, and show each
        /// column's date.
        /// </summary>
        private void BuildDayHeaders()
        {
            if (_dayHeadersGrid == null)
                return;

            _dayHeadersGrid.Children.Clear();
            _dayHeadersGrid.ColumnDefinitions.Clear();

            var viewType = ViewType?.ToUpperInvariant();
            if (viewType == "DAY")
            {
                // Hide day headers in Day view
                _dayHeadersGrid.Visibility = Visibility.Collapsed;
                return;
            }

            _dayHeadersGrid.Visibility = Visibility.Visible;

            // Configure grid columns for day headers based on view type
            // In Week/Working Week views, the first column is for the time column.
            bool isWeekView = viewType == "WEEK" || viewType == "WORKINGWEEK";
            bool isWorkingWeekView = viewType == "WORKINGWEEK";
            int dayCount = isWorkingWeekView ? 5 : 7;

            if (isWeekView)
            {
                _dayHeadersGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(60) }); // Time column, matching _calendarGrid
            }
            for (int i = 0; i < dayCount; i++)
            {
                _dayHeadersGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            }

            // The weekday sequence must start where the grid starts: Monday for the working week
            // and FirstDayOfWeek otherwise, matching GetMondayOfWeek and GetWeekStart.
            System.DayOfWeek effectiveFirstDayOfWeek = isWorkingWeekView ? DayOfWeek.Monday : GetFirstDayOfWeek();
            
            DateTime weekStart;
            if (isWorkingWeekView)
            {
                weekStart = GetMondayOfWeek(_displayDate);
            }
            else if (isWeekView)
            {
                weekStart = GetWeekStart(_displayDate);
            }
            else
            {
                // Month headers show no dates, so this value only feeds the date arithmetic below.
                // Adding up to 6 days to it never equals today, so no month header is highlighted.
                weekStart = DateTime.MinValue;
            }

            for (int i = 0; i < dayCount; i++)
            {
                // Steps around the week from the first day, wrapping past Saturday: starting at
                // Saturday (6), i = 2 gives (6 + 2) % 7 = 1, which is Monday. Only the month view
                // uses this name, cut to the first three letters of the English enum name, such as
                // Mon.
                var dayOfWeek = (DayOfWeek)(((int)effectiveFirstDayOfWeek + i) % 7);
                var date = weekStart.AddDays(i);
                var isToday = date.Date == System.DateTime.Today;
                var dayName = isWeekView ? FormatDayHeader(date) : dayOfWeek.ToString().Substring(0, 3);

                var headerText = new TextBlock
                {
                    Text = dayName,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center,
                    Padding = new System.Windows.Thickness(4, 8, 4, 8)
                };

                // In week views, today's column header is underlined and filled with the highlight
                // brush instead of the header brush.
                if (isToday && isWeekView)
                {
                    headerText.TextDecorations = System.Windows.TextDecorations.Underline;
                }

                var headerBorder = new Border
                {
                    Background = (isToday && isWeekView) ? _todayHighlightBrush : _headerBrush,
                    BorderBrush = _lineBrush,
                    BorderThickness = new System.Windows.Thickness(0, 0, 0.5, 1),
                    Child = headerText
                };

                // Week views shift every day one column to the right, leaving column 0 for the
                // time column.
                System.Windows.Controls.Grid.SetColumn(headerBorder, isWeekView ? i + 1 : i);
                _dayHeadersGrid.Children.Add(headerBorder);
            }

            // Add empty header for time column if in week view
            if (isWeekView)
            {
                // Fills the header cell above the time column so the header row has no gap there.
                var emptyBorder = new Border
                {
                    Background = _headerBrush,
                    BorderBrush = _lineBrush,
                    BorderThickness = new System.Windows.Thickness(0, 0, 0.5, 1)
                };
                System.Windows.Controls.Grid.SetColumn(emptyBorder, 0);
                _dayHeadersGrid.Children.Add(emptyBorder);
            }
        }

        /// <summary>
        /// Formats a week-view column date by HeaderDateFormat. The switch compares the uppercased
        /// name exactly, so a partly matching name falls to the default dd.MM. pattern. The culture
        /// chosen above matters only for the plain patterns, since the weekday cases fix their own
        /// culture. For example, the fifth of March gives 05.03. with DayMonthDot, and a short
        /// English weekday followed by 03/05 with ShortDayMonthDaySlash.
        /// </summary>
        private string FormatDayHeader(DateTime date)
        {
            var format = HeaderDateFormat?.ToUpperInvariant() ?? "DAYMONTHDOT";
            var culture = format.Contains("GERMAN") || format.Contains("DAYMONTHDOT") || format.Contains("DOT") 
                ? new CultureInfo("de-DE") 
                : new CultureInfo("en-US");

            switch (format)
            {
                case "DAYMONTHDOT":
                    return date.ToString("dd.MM.", culture);
                case "MONTHDAYSLASH":
                    return date.ToString("MM/dd", culture);
                case "SHORTDAYDAYMONTHDOT":
                    return date.ToString("ddd dd.MM.", new CultureInfo("de-DE"));
                case "SHORTDAYMONTHDAYSLASH":
                    return date.ToString("ddd MM/dd", new CultureInfo("en-US"));
                case "LONGDAYDAYMONTHDOT":
                    return date.ToString("dddd dd.MM.", new CultureInfo("de-DE"));
                case "LONGDAYMONTHDAYSLASH":
                    return date.ToString("dddd MM/dd", new CultureInfo("en-US"));
                case "LONGDAYGERMAN":
                    return date.ToString("dddd", new CultureInfo("de-DE"));
                case "LONGDAYENGLISH":
                    return date.ToString("dddd", new CultureInfo("en-US"));
                default:
                    return date.ToString("dd.MM.", culture);
            }
        }

        /// <summary>
        /// Lays out one month as a 7-column grid with as many rows as the days need. startOffset is
        /// the number of blank cells before day 1. For a month whose first day is a Wednesday, with
        /// a Monday start, it is (3 - 1 + 7) % 7 = 2. Then 31 days fill 2 + 31 = 33 cells,
        /// Ceiling(33 / 7.0) = 5 rows, and 2 trailing blank cells complete the 35.
        /// </summary>
        private void BuildMonthView()
        {
            _calendarGrid.Children.Clear();
            _calendarGrid.RowDefinitions.Clear();
            _calendarGrid.ColumnDefinitions.Clear();

            // Create 7 columns for days of week
            for (int i = 0; i < 7; i++)
            {
                _calendarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            }

            DateTime monthStart = new DateTime(_displayDate.Year, _displayDate.Month, 1);
            int daysInMonth = DateTime.DaysInMonth(_displayDate.Year, _displayDate.Month);
            int startOffset = GetDayOffset(monthStart.DayOfWeek, GetFirstDayOfWeek());

            // Calculate number of rows needed
            int totalCells = startOffset + daysInMonth;
            int rows = (int)Math.Ceiling(totalCells / 7.0);

            // Create rows
            for (int i = 0; i < rows; i++)
            {
                _calendarGrid.RowDefinitions.Add(new RowDefinition { Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            }

            // Render day cells
            for (int day = 1; day <= daysInMonth; day++)
            {
                var cell = CreateMonthDayCell(day);
                // The cell index startOffset + day - 1 is split into column and row. With offset
                // 2, day 1 is index 2 (column 2, row 0) and day 6 is index 7 (column 0, row 1).
                int column = (startOffset + day - 1) % 7;
                int row = (startOffset + day - 1) / 7;
                System.Windows.Controls.Grid.SetColumn(cell, column);
                System.Windows.Controls.Grid.SetRow(cell, row);
                _calendarGrid.Children.Add(cell);
            }

            // Fill empty cells at start
            for (int i = 0; i < startOffset; i++)
            {
                // Leading blanks always sit in row 0, columns 0 to startOffset - 1. They carry no
                // click handler, so they never raise EmptySpaceTapped.
                var emptyCell = new Border
                {
                    Background = _backgroundBrush,
                    BorderBrush = _lineBrush,
                    BorderThickness = new System.Windows.Thickness(0.5)
                };
                System.Windows.Controls.Grid.SetColumn(emptyCell, i);
                System.Windows.Controls.Grid.SetRow(emptyCell, 0);
                _calendarGrid.Children.Add(emptyCell);
            }

            // Fill empty cells at end
            for (int i = startOffset + daysInMonth; i < rows * 7; i++)
            {
                // Trailing blanks run from the cell after the last day to the end of the final
                // row, placed by the same index split as the days.
                var emptyCell = new Border
                {
                    Background = _backgroundBrush,
                    BorderBrush = _lineBrush,
                    BorderThickness = new System.Windows.Thickness(0.5)
                };
                System.Windows.Controls.Grid.SetColumn(emptyCell, i % 7);
                System.Windows.Controls.Grid.SetRow(emptyCell, i / 7);
                _calendarGrid.Children.Add(emptyCell);
            }
        }

        /// <summary>
        /// Builds one month cell: a day number in the top-right corner with up to three appointment
        /// strips below it. Only appointments whose start falls on this date are listed, so a
        /// multi-day appointment appears only on its first day.
        /// </summary>
        private Border CreateMonthDayCell(int day)
        {
            var date = new DateTime(_displayDate.Year, _displayDate.Month, day);
            var todaysAppointments = _appointments
                .Where(a => a.StartTime.Date == date)
                .OrderBy(a => a.StartTime)
                .ToList();

            bool isToday = date.Date == System.DateTime.Today;

            var cellGrid = new Grid();
            cellGrid.RowDefinitions.Add(new RowDefinition { Height = System.Windows.GridLength.Auto });
            cellGrid.RowDefinitions.Add(new RowDefinition { Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });

            // Day label
            var dayLabel = new TextBlock
            {
                Text = day.ToString(),
                Tag = isToday ? "today" : "day"
            };

            // Today's number gets a pill shape filled with the highlight brush;
            // ApplyFontsToElement later recognises the "today" tag and sets the number's text to
            // white.
            var dayBorder = new Border
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Margin = new System.Windows.Thickness(0, 2, 4, 0),
                CornerRadius = isToday ? new System.Windows.CornerRadius(12) : new System.Windows.CornerRadius(0),
                Background = isToday ? _todayHighlightBrush : System.Windows.Media.Brushes.Transparent,
                Padding = isToday ? new System.Windows.Thickness(6, 2, 6, 2) : new System.Windows.Thickness(0),
                Child = dayLabel
            };
            System.Windows.Controls.Grid.SetRow(dayBorder, 0);
            cellGrid.Children.Add(dayBorder);

            // Appointments
            var appointmentsPanel = new StackPanel { Margin = new System.Windows.Thickness(2, 0, 2, 2) };
            System.Windows.Controls.Grid.SetRow(appointmentsPanel, 1);

            // Limit to 3 appointments per cell
            int maxAppointments = 3;
            // With five appointments on a day, the first three by start time are drawn and the
            // indicator below them reads "+2 more".
            var displayedAppointments = todaysAppointments.Take(maxAppointments).ToList();

            foreach (var apt in displayedAppointments)
            {
                // Each strip uses the brush stamped on its appointment by UpdateAppointments, and
                // falls back to _appointmentBrush when that is null.
                var aptBorder = new Border
                {
                    Background = apt.Background ?? _appointmentBrush,
                    CornerRadius = new System.Windows.CornerRadius(2),
                    Margin = new System.Windows.Thickness(0, 1, 0, 1),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Child = new TextBlock
                    {
                        Text = apt.Subject,
                        Tag = "appointment",
                        TextTrimming = System.Windows.TextTrimming.CharacterEllipsis,
                        Padding = new System.Windows.Thickness(4, 2, 4, 2)
                    }
                };

                // The handler captures this local, so each strip reports its own appointment.
                var appointment = apt;
                // Releasing the mouse on a strip raises AppointmentTapped and marks the event
                // handled. As the event bubbles, this stops the outer cell's handler below from
                // also raising EmptySpaceTapped.
                aptBorder.MouseLeftButtonUp += (s, e) =>
                {
                    RaiseAppointmentTapped(appointment);
                    e.Handled = true;
                };

                appointmentsPanel.Children.Add(aptBorder);
            }

            // Show "more" indicator if there are more appointments
            if (todaysAppointments.Count > maxAppointments)
            {
                var moreText = new TextBlock
                {
                    Text = $"+{todaysAppointments.Count - maxAppointments} more",
                    Tag = "more",
                    Margin = new System.Windows.Thickness(2, 0, 0, 0)
                };
                appointmentsPanel.Children.Add(moreText);
            }

            cellGrid.Children.Add(appointmentsPanel);

            var outerBorder = new Border
            {
                BorderBrush = _lineBrush,
                BorderThickness = new System.Windows.Thickness(0.5),
                Background = _backgroundBrush,
                Child = cellGrid
            };

            // Add click handler for empty space
            var cellDate = date;
            // Runs for any release in the cell that no strip has handled, including on the day
            // number and the more text, and reports the cell's date at midnight.
            outerBorder.MouseLeftButtonUp += (s, e) =>
            {
                if (!e.Handled)
                {
                    RaiseEmptySpaceTapped(cellDate);
                    e.Handled = true;
                }
            };

            return outerBorder;
        }

        /// <summary>
        /// Draws Week or WorkingWeek: a 60-pixel time column plus 7 or 5 star-sized day columns,
        /// one row per displayed hour, then the appointments on top. The hour range is clamped.
        /// With LimitDisplayedTime, StartHour 8 and EndHour 17 give 9 rows. StartHour 30 becomes
        /// 23, EndHour then becomes 24, and one row is shown. An EndHour at or before StartHour is
        /// raised to StartHour + 1.
        /// </summary>
        private void BuildWeekView(bool workingWeekOnly = false)
        {
            _calendarGrid.Children.Clear();
            _calendarGrid.RowDefinitions.Clear();
            _calendarGrid.ColumnDefinitions.Clear();

            int dayCount = workingWeekOnly ? 5 : 7;

            // Time column + day columns
            _calendarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(60) });
            for (int i = 0; i < dayCount; i++)
            {
                _calendarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            }

            // Hour rows
            int startHour = LimitDisplayedTime ? Math.Max(0, Math.Min(23, StartHour)) : 0;
            int endHour = LimitDisplayedTime ? Math.Max(startHour + 1, Math.Min(24, EndHour)) : 24;
            int hoursToShow = endHour - startHour;

            for (int i = 0; i < hoursToShow; i++)
            {
                _calendarGrid.RowDefinitions.Add(new RowDefinition { Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            }

            // WorkingWeek always starts on the Monday from GetMondayOfWeek, which for a Sunday is
            // the following day. Week starts on the configured first day on or before
            // _displayDate.
            DateTime weekStart = workingWeekOnly ? GetMondayOfWeek(_displayDate) : GetWeekStart(_displayDate);

            // Render time labels and cells
            for (int hour = 0; hour < hoursToShow; hour++)
            {
                int currentHour = startHour + hour;
                
                var timeLabel = new Border
                {
                    Background = _timeColumnBrush,
                    BorderBrush = _lineBrush,
                    BorderThickness = new System.Windows.Thickness(0, 0, 0.5, 0.5),
                    Child = new TextBlock
                    {
                        Text = $"{currentHour:D2}:00",
                        Tag = "time",
                        VerticalAlignment = System.Windows.VerticalAlignment.Top,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                        Margin = new System.Windows.Thickness(0, 2, 4, 0)
                    }
                };
                System.Windows.Controls.Grid.SetColumn(timeLabel, 0);
                System.Windows.Controls.Grid.SetRow(timeLabel, hour);
                _calendarGrid.Children.Add(timeLabel);

                // Day cells
                for (int day = 0; day < dayCount; day++)
                {
                    // weekStart keeps any time of day carried by _displayDate, so cellDateTime
                    // below is that time plus the row's hour. When the date came from Today, or
                    // from navigation starting at Today, this is midnight plus the hour.
                    var date = weekStart.AddDays(day);

                    var cell = new Border
                    {
                        BorderBrush = _lineBrush,
                        BorderThickness = new System.Windows.Thickness(0, 0, 0.5, 0.5),
                        Background = _backgroundBrush
                    };

                    // Add click handler for empty space
                    var cellDateTime = date.AddHours(currentHour);
                    cell.MouseLeftButtonUp += (s, e) =>
                    {
                        if (!e.Handled)
                        {
                            RaiseEmptySpaceTapped(cellDateTime);
                            e.Handled = true;
                        }
                    };

                    System.Windows.Controls.Grid.SetColumn(cell, day + 1);
                    System.Windows.Controls.Grid.SetRow(cell, hour);
                    _calendarGrid.Children.Add(cell);
                }
            }

            // Render appointments as one span per appointment (like day view)
            for (int day = 0; day < dayCount; day++)
            {
                var cellDate = weekStart.AddDays(day);
                // Appointments are assigned to the day they start on and ordered by start before
                // grouping, so an appointment crossing midnight is drawn only in its first day's
                // column.
                var dayAppointments = _appointments
                    .Where(a => a.StartTime.Date == cellDate.Date)
                    .OrderBy(a => a.StartTime)
                    .ToList();

                if (dayAppointments.Count > 0)
                {
                    // Each overlap cluster gets its own overlay grid spanning the whole day
                    // column, with one equal column per member so overlapping appointments sit
                    // side by side. The overlay has no background, so its empty areas take no
                    // mouse hits and clicks there reach the hour cells beneath.
                    var groupedAppointments = GroupOverlappingAppointments(dayAppointments);

                    foreach (var group in groupedAppointments)
                    {
                        // Twelve slots per hour gives 5-minute rows; this is passed on and
                        // replaces the helper's default of 4.
                        int slotsPerHour = 12;
                        int rowsNeeded = hoursToShow * slotsPerHour;

                        var overlay = new Grid { ClipToBounds = true };
                        for (int i = 0; i < group.Count; i++)
                        {
                            overlay.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
                        }
                        for (int i = 0; i < rowsNeeded; i++)
                        {
                            overlay.RowDefinitions.Add(new RowDefinition { Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
                        }

                        for (int i = 0; i < group.Count; i++)
                        {
                            var apt = group[i];
                            AddWeekViewAppointmentToOverlay(overlay, apt, startHour, hoursToShow, i, slotsPerHour);
                        }

                        System.Windows.Controls.Grid.SetColumn(overlay, day + 1);
                        System.Windows.Controls.Grid.SetRow(overlay, 0);
                        // Spanning all hour rows puts overlay row 0 at the top of the first
                        // displayed hour, which is where AddWeekViewAppointmentToOverlay measures
                        // its offsets from.
                        System.Windows.Controls.Grid.SetRowSpan(overlay, hoursToShow);
                        _calendarGrid.Children.Add(overlay);
                    }
                }
            }
        }

        /// <summary>
        /// Places one appointment in its overlay by converting clock times to slot rows relative to
        /// the first displayed hour; only Hour and Minute are used, not the date. With 12 slots per
        /// hour, start hour 8 and an appointment from 09:10 to 10:25, the start is 70 minutes and
        /// the end 145. That gives startRow 70 / 5 = 14 and endRow (145 + 4) / 5 = 29, a span of 15
        /// rows.
        /// </summary>
        private void AddWeekViewAppointmentToOverlay(Grid overlay, CalendarAppointment apt, int startHourOffset, int hoursToShow, int columnIndex, int slotsPerHour = 4)
        {
            int minutesPerSlot = 60 / slotsPerHour;
            int totalRows = hoursToShow * slotsPerHour;

            int startMinutes = (apt.StartTime.Hour - startHourOffset) * 60 + apt.StartTime.Minute;
            int endMinutes = (apt.EndTime.Hour - startHourOffset) * 60 + apt.EndTime.Minute;

            // An end that is not after the start is drawn as a single slot. This covers
            // zero-length entries and end times on a later day with an earlier clock time.
            if (endMinutes <= startMinutes)
            {
                endMinutes = startMinutes + minutesPerSlot;
            }

            int startRow = startMinutes / minutesPerSlot;
            // The end is rounded up to whole slots so a partly covered slot is still filled; with
            // start hour 8, an end at 09:12 is 72 minutes and ends at row 15, not 14.
            int endRow = (endMinutes + minutesPerSlot - 1) / minutesPerSlot;

            // Appointments lying wholly before the first or after the last displayed hour are
            // dropped. Those crossing an edge are cut at it: 07:00 to 08:30 with start hour 8
            // gives rows -12 to 6, clipped to 0 to 6.
            if (endRow <= 0 || startRow >= totalRows) return;

            startRow = Math.Max(0, startRow);
            endRow = Math.Min(totalRows, endRow);
            int rowSpan = Math.Max(1, endRow - startRow);

            var textBlock = new TextBlock
            {
                Text = apt.Subject,
                Tag = "appointment",
                TextWrapping = System.Windows.TextWrapping.Wrap,
                TextTrimming = System.Windows.TextTrimming.CharacterEllipsis,
                Padding = new System.Windows.Thickness(4, 2, 4, 2)
            };

            var aptBorder = new Border
            {
                Background = apt.Background ?? _appointmentBrush,
                CornerRadius = new System.Windows.CornerRadius(3),
                Margin = new System.Windows.Thickness(1, 2, 1, 2),
                Cursor = System.Windows.Input.Cursors.Hand,
                Child = textBlock
            };
            // Hit testing stays on, and contents are clipped so wrapped text cannot spill past the
            // box into neighbouring slots.
            aptBorder.IsHitTestVisible = true;
            aptBorder.ClipToBounds = true;
            
            var appointment = apt;
            // Marking the release handled hides it from ordinary handlers further up the tree. The
            // hour cell under the box is a sibling of the overlay, so it is not on the bubbling
            // route anyway.
            aptBorder.MouseLeftButtonUp += (s, e) =>
            {
                RaiseAppointmentTapped(appointment);
                e.Handled = true;
            };

            System.Windows.Controls.Grid.SetColumn(aptBorder, columnIndex);
            System.Windows.Controls.Grid.SetRow(aptBorder, startRow);
            System.Windows.Controls.Grid.SetRowSpan(aptBorder, rowSpan);
            
            overlay.Children.Add(aptBorder);
        }


        /// <summary>
        /// Groups appointments into overlapping clusters
        /// </summary>
        private List<List<CalendarAppointment>> GroupOverlappingAppointments(List<CalendarAppointment> appointments)
        {
            // Clusters appointments in a single pass. Each unplaced appointment seeds a group,
            // then one scan adds every unplaced appointment that overlaps any member so far. The
            // test is strict, so 09:00–10:00 and 10:00–11:00 land in separate groups. The
            // appointments 09:00–10:00, 09:30–10:30 and 10:15–11:00 form one group of three,
            // because the third overlaps the second.
            var groups = new List<List<CalendarAppointment>>();
            // CalendarAppointment does not override equality, so this set tracks placed
            // appointments by reference, and two identical rows remain separate appointments.
            var processed = new HashSet<CalendarAppointment>();

            foreach (var current in appointments)
            {
                if (processed.Contains(current)) continue;

                // Start a new potential group with this appointment
                var currentGroup = new List<CalendarAppointment> { current };
                processed.Add(current);

                // Add all other appointments that overlap with anything in the current group
                foreach (var other in appointments)
                {
                    if (processed.Contains(other)) continue;

                    // Check if 'other' overlaps with any member of the current group
                    bool overlaps = currentGroup.Any(g => 
                        g.StartTime < other.EndTime && other.StartTime < g.EndTime);

                    if (overlaps)
                    {
                        currentGroup.Add(other);
                        processed.Add(other);
                    }
                }

                // A group always contains its seed, so an isolated appointment becomes a group of
                // one and gets the full column width.
                groups.Add(currentGroup);
            }

            return groups;
        }

        /// <summary>
        /// Draws one day: a 60-pixel time column and one content column, with one row per displayed
        /// hour and the same hour clamping as the week view. Overlap groups are then laid over the
        /// content column. Only appointments whose start date equals _displayDate's date are
        /// included.
        /// </summary>
        private void BuildDayView()
        {
            _calendarGrid.Children.Clear();
            _calendarGrid.RowDefinitions.Clear();
            _calendarGrid.ColumnDefinitions.Clear();

            // Time column + 1 day column
            _calendarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(60) });
            _calendarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });

            // Hour rows
            int startHour = LimitDisplayedTime ? Math.Max(0, Math.Min(23, StartHour)) : 0;
            int endHour = LimitDisplayedTime ? Math.Max(startHour + 1, Math.Min(24, EndHour)) : 24;
            int hoursToShow = endHour - startHour;

            for (int i = 0; i < hoursToShow; i++)
            {
                _calendarGrid.RowDefinitions.Add(new RowDefinition { Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            }

            var dayAppointments = _appointments
                .Where(a => a.StartTime.Date == _displayDate.Date)
                .OrderBy(a => a.StartTime)
                .ToList();

            // Render time labels and cells
            for (int hour = 0; hour < hoursToShow; hour++)
            {
                int currentHour = startHour + hour;

                var timeLabel = new Border
                {
                    Background = _timeColumnBrush,
                    BorderBrush = _lineBrush,
                    BorderThickness = new System.Windows.Thickness(0, 0, 0.5, 0.5),
                    Child = new TextBlock
                    {
                        Text = $"{currentHour:D2}:00",
                        Tag = "time",
                        VerticalAlignment = System.Windows.VerticalAlignment.Top,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                        Margin = new System.Windows.Thickness(0, 2, 4, 0)
                    }
                };
                System.Windows.Controls.Grid.SetColumn(timeLabel, 0);
                System.Windows.Controls.Grid.SetRow(timeLabel, hour);
                _calendarGrid.Children.Add(timeLabel);

                // Hour cells here have only a bottom line, since there is no neighbouring day
                // column to separate.
                var cell = new Border
                {
                    BorderBrush = _lineBrush,
                    BorderThickness = new System.Windows.Thickness(0, 0, 0, 0.5),
                    Background = _backgroundBrush
                };

                // Add click handler for empty space
                var cellDateTime = _displayDate.Date.AddHours(currentHour);
                cell.MouseLeftButtonUp += (s, e) =>
                {
                    if (!e.Handled)
                    {
                        RaiseEmptySpaceTapped(cellDateTime);
                        e.Handled = true;
                    }
                };

                System.Windows.Controls.Grid.SetColumn(cell, 1);
                System.Windows.Controls.Grid.SetRow(cell, hour);
                _calendarGrid.Children.Add(cell);
            }

            // Render appointments as one span per appointment
            if (dayAppointments.Count > 0)
            {
                // Uses the same clustering and overlay scheme as the week view: each group gets a
                // full-height overlay of 5-minute rows in column 1, split into one column per
                // member.
                var groupedAppointments = GroupOverlappingAppointments(dayAppointments);

                foreach (var group in groupedAppointments)
                {
                    int slotsPerHour = 12;
                    int rowsNeeded = hoursToShow * slotsPerHour;

                    var overlay = new Grid { ClipToBounds = true };
                    for (int i = 0; i < group.Count; i++)
                    {
                        overlay.ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
                    }
                    for (int i = 0; i < rowsNeeded; i++)
                    {
                        overlay.RowDefinitions.Add(new RowDefinition { Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
                    }

                    for (int i = 0; i < group.Count; i++)
                    {
                        var apt = group[i];
                        AddDayViewAppointmentToOverlay(overlay, apt, startHour, hoursToShow, i, slotsPerHour);
                    }

                    System.Windows.Controls.Grid.SetColumn(overlay, 1);
                    System.Windows.Controls.Grid.SetRow(overlay, 0);
                    System.Windows.Controls.Grid.SetRowSpan(overlay, hoursToShow);
                    _calendarGrid.Children.Add(overlay);
                }
            }
        }

        /// <summary>
        /// Uses the same slot arithmetic as AddWeekViewAppointmentToOverlay: clock time relative to
        /// startHourOffset, the end rounded up, out-of-range entries dropped and edge-crossing ones
        /// clipped. Only the box styling differs, with a wider margin and rounder corners, and the
        /// subject inside a StackPanel.
        /// </summary>
        private void AddDayViewAppointmentToOverlay(Grid overlay, CalendarAppointment apt, int startHourOffset, int hoursToShow, int columnIndex, int slotsPerHour = 4)
        {
            int minutesPerSlot = 60 / slotsPerHour;
            int totalRows = hoursToShow * slotsPerHour;

            int startMinutes = (apt.StartTime.Hour - startHourOffset) * 60 + apt.StartTime.Minute;
            int endMinutes = (apt.EndTime.Hour - startHourOffset) * 60 + apt.EndTime.Minute;

            if (endMinutes <= startMinutes)
            {
                endMinutes = startMinutes + minutesPerSlot;
            }

            int startRow = startMinutes / minutesPerSlot;
            int endRow = (endMinutes + minutesPerSlot - 1) / minutesPerSlot;

            if (endRow <= 0 || startRow >= totalRows) return;

            startRow = Math.Max(0, startRow);
            endRow = Math.Min(totalRows, endRow);
            int rowSpan = Math.Max(1, endRow - startRow);

            // The subject sits in a StackPanel with a 4-pixel margin; the TextBlock keeps the
            // "appointment" tag so AppointmentFont is applied to it.
            var strungPanel = new StackPanel { Margin = new System.Windows.Thickness(4) };
            strungPanel.Children.Add(new TextBlock
            {
                Text = apt.Subject,
                Tag = "appointment",
                TextWrapping = System.Windows.TextWrapping.Wrap,
                TextTrimming = System.Windows.TextTrimming.CharacterEllipsis
            });

            var aptBorder = new Border
            {
                Background = apt.Background ?? _appointmentBrush,
                CornerRadius = new System.Windows.CornerRadius(4),
                Margin = new System.Windows.Thickness(2),
                Cursor = System.Windows.Input.Cursors.Hand,
                Child = strungPanel
            };
            aptBorder.IsHitTestVisible = true;
            aptBorder.ClipToBounds = true;
            
            var appointment = apt;
            // Raises AppointmentTapped for this box and marks the release handled, as in the week
            // view.
            aptBorder.MouseLeftButtonUp += (s, e) =>
            {
                RaiseAppointmentTapped(appointment);
                e.Handled = true;
            };

            System.Windows.Controls.Grid.SetColumn(aptBorder, columnIndex);
            System.Windows.Controls.Grid.SetRow(aptBorder, startRow);
            System.Windows.Controls.Grid.SetRowSpan(aptBorder, rowSpan);

            overlay.Children.Add(aptBorder);
        }


        /// <summary>
        /// Steps back one month, 7 days or 1 day, depending on the view. AddMonths keeps the day
        /// number where the target month has it and otherwise uses that month's last day, so day 31
        /// lands on day 30 or earlier in a shorter month. Unknown view names leave the date as it
        /// is, and the view is rebuilt in every case.
        /// </summary>
        private void NavigatePrevious()
        {
            switch (ViewType?.ToUpperInvariant())
            {
                case "MONTH":
                    _displayDate = _displayDate.AddMonths(-1);
                    break;
                case "WEEK":
                    _displayDate = _displayDate.AddDays(-7);
                    break;
                case "WORKINGWEEK":
                    _displayDate = _displayDate.AddDays(-7);
                    break;
                case "DAY":
                    _displayDate = _displayDate.AddDays(-1);
                    break;
            }
            RefreshView();
        }

        /// <summary>
        /// Steps forward by the same amounts as NavigatePrevious. Since Week moves by whole weeks,
        /// the displayed week advances by exactly one.
        /// </summary>
        private void NavigateNext()
        {
            switch (ViewType?.ToUpperInvariant())
            {
                case "MONTH":
                    _displayDate = _displayDate.AddMonths(1);
                    break;
                case "WEEK":
                    _displayDate = _displayDate.AddDays(7);
                    break;
                case "WORKINGWEEK":
                    _displayDate = _displayDate.AddDays(7);
                    break;
                case "DAY":
                    _displayDate = _displayDate.AddDays(1);
                    break;
            }
            RefreshView();
        }

        /// <summary>
        /// Returns to the current date at midnight and rebuilds; the view type is unchanged.
        /// </summary>
        private void NavigateToToday()
        {
            _displayDate = DateTime.Today;
            RefreshView();
        }

        /// <summary>
        /// Counts the days from firstDayOfWeek forward to dayOfWeek, giving 0 to 6. Adding 7 before
        /// the modulo keeps the result non-negative: Sunday (0) with a Monday (1) start gives (0 -
        /// 1 + 7) % 7 = 6.
        /// </summary>
        private int GetDayOffset(DayOfWeek dayOfWeek, DayOfWeek firstDayOfWeek)
        {
            return ((int)dayOfWeek - (int)firstDayOfWeek + 7) % 7;
        }

        /// <summary>
        /// Moves back to the nearest configured first weekday on or before date, keeping the time
        /// of day: a Wednesday with a Monday start moves back 2 days.
        /// </summary>
        private DateTime GetWeekStart(DateTime date)
        {
            DayOfWeek firstDayOfWeek = GetFirstDayOfWeek();
            int offset = GetDayOffset(date.DayOfWeek, firstDayOfWeek);
            return date.AddDays(-offset);
        }

        /// <summary>
        /// Finds the Monday for the working week. Monday to Saturday move by 1 - dayOfWeek days, so
        /// Thursday (4) moves back 3. Sunday (0) moves forward 1 day to the next Monday, so a
        /// Sunday shows the following working week.
        /// </summary>
        private DateTime GetMondayOfWeek(DateTime date)
        {
            int dayOfWeek = (int)date.DayOfWeek;
            int daysFromMonday = dayOfWeek == 0 ? 1 : 1 - dayOfWeek;
            return date.AddDays(daysFromMonday);
        }

        /// <summary>
        /// Rebuilds _appointments from Source, then the view. The colour is parsed once here and
        /// stamped on each appointment; it is null when AppointmentBackground is empty. rowIndex
        /// counts every item visited, including ones that fail to parse or have an unhandled type,
        /// so RowIndex is the item's position in the source.
        /// </summary>
        private void UpdateAppointments()
        {
            _appointments.Clear();
            try
            {
                Brush appointmentBrush = null;
                if (!string.IsNullOrEmpty(AppointmentBackground))
                {
                    try
                    {
                        appointmentBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(AppointmentBackground));
                    }
                    catch
                    {
                        appointmentBrush = new SolidColorBrush(Color.FromRgb(100, 255, 218));
                    }
                }

                int rowIndex = 0;

                // Handle DataView
                if (Source is System.Data.DataView dataView)
                {
                    // DataView is tested before the general IEnumerable branch. Enumerating it
                    // yields DataRowView items in the view's own sort order and filter.
                    foreach (System.Data.DataRowView rowView in dataView)
                    {
                        var appointment = CreateAppointment(rowView.Row, appointmentBrush, rowIndex);
                        if (appointment != null)
                        {
                            _appointments.Add(appointment);
                        }
                        rowIndex++;
                    }
                }
                // Handle DataTable
                else if (Source is System.Data.DataTable dataTable)
                {
                    // A DataTable is walked through its Rows collection, in table order.
                    foreach (System.Data.DataRow row in dataTable.Rows)
                    {
                        var appointment = CreateAppointment(row, appointmentBrush, rowIndex);
                        if (appointment != null)
                        {
                            _appointments.Add(appointment);
                        }
                        rowIndex++;
                    }
                }
                // Handle ObjectElementCollection (Live-Table/Web-Feed databinding)
                else if (Source is ObjectElementCollection objectElementCollection)
                {
                    // ObjectElementCollection is tested before the general IEnumerable branch, so
                    // its items go straight to CreateAppointmentFromObjectElement.
                    foreach (ObjectElement item in objectElementCollection)
                    {
                        var appointment = CreateAppointmentFromObjectElement(item, appointmentBrush, rowIndex);
                        if (appointment != null)
                        {
                            _appointments.Add(appointment);
                        }
                        rowIndex++;
                    }
                }
                // Handle other IEnumerable collections
                else if (Source is System.Collections.IEnumerable enumerable)
                {
                    // Other enumerables may mix item types. Each DataRowView or ObjectElement item
                    // is converted, and every other item is skipped but still counted.
                    foreach (var item in enumerable)
                    {
                        if (item is System.Data.DataRowView rowView)
                        {
                            var appointment = CreateAppointment(rowView.Row, appointmentBrush, rowIndex);
                            if (appointment != null)
                            {
                                _appointments.Add(appointment);
                            }
                        }
                        else if (item is ObjectElement objectElement)
                        {
                            var appointment = CreateAppointmentFromObjectElement(objectElement, appointmentBrush, rowIndex);
                            if (appointment != null)
                            {
                                _appointments.Add(appointment);
                            }
                        }
                        rowIndex++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. A failure partway through leaves the appointments
                // collected before it in place, and the view is still rebuilt below.
                Obdenix.Common.Logging.Log.Warning($"Error updating scheduler appointments: {ex.Message}");
            }

            if (TemplateApplied)
            {
                RefreshView();
            }
        }

        /// <summary>
        /// Turns one DataRow into an appointment when both times parse, and returns null otherwise.
        /// Looking up a column the table lacks throws, and that is logged here. A DBNull value
        /// becomes an empty string and therefore fails to parse. Every column of the row is copied
        /// by name into a new ObjectElement, which is wrapped as the appointment's DataRow for
        /// event handlers.
        /// </summary>
        private CalendarAppointment CreateAppointment(System.Data.DataRow row, Brush appointmentBrush, int rowIndex)
        {
            try
            {
                var startTimeValue = row[StartTimeColumn]?.ToString();
                var endTimeValue = row[EndTimeColumn]?.ToString();
                var subject = row[SubjectColumn]?.ToString() ?? string.Empty;

                var parsedStartTime = ParseDateTime(startTimeValue);
                var parsedEndTime = ParseDateTime(endTimeValue);

                if (parsedStartTime.HasValue && parsedEndTime.HasValue)
                {
                    ObjectElement dataRow = new ObjectElement();
                    
                    // Convert DataRow to ObjectElement
                    foreach (System.Data.DataColumn column in row.Table.Columns)
                    {
                        var value = row[column];
                        dataRow.Add(DataElement.Create(column.ColumnName, value));
                    }

                    return new CalendarAppointment
                    {
                        StartTime = parsedStartTime.Value,
                        EndTime = parsedEndTime.Value,
                        Subject = subject,
                        Background = appointmentBrush,
                        RowIndex = rowIndex,
                        DataRow = new ObjectElementUserData(dataRow)
                    };
                }
            }
            catch (Exception ex)
            {
                Obdenix.Common.Logging.Log.Warning($"Error creating appointment: {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// Turns one ObjectElement into an appointment. Empty start or end field names, a missing
        /// field, or a value that does not parse all give null. A missing or empty subject field
        /// yields an empty string. The item itself is passed to the wrapper rather than a rebuilt
        /// element.
        /// </summary>
        private CalendarAppointment CreateAppointmentFromObjectElement(ObjectElement item, Brush appointmentBrush, int rowIndex)
        {
            try
            {
                if (string.IsNullOrEmpty(StartTimeColumn) || string.IsNullOrEmpty(EndTimeColumn))
                {
                    return null;
                }

                // Get column values from ObjectElement
                var startTimeElement = item[StartTimeColumn];
                var endTimeElement = item[EndTimeColumn];

                if (startTimeElement == null || endTimeElement == null)
                {
                    return null;
                }

                var startTimeValue = startTimeElement.Value?.ToString();
                var endTimeValue = endTimeElement.Value?.ToString();
                var subject = !string.IsNullOrEmpty(SubjectColumn) ? item[SubjectColumn]?.Value?.ToString() ?? string.Empty : string.Empty;

                // Parse date values
                var parsedStartTime = ParseDateTime(startTimeValue);
                var parsedEndTime = ParseDateTime(endTimeValue);

                if (parsedStartTime.HasValue && parsedEndTime.HasValue)
                {
                    // Store original ObjectElement with its ID preserved
                    return new CalendarAppointment
                    {
                        StartTime = parsedStartTime.Value,
                        EndTime = parsedEndTime.Value,
                        Subject = subject,
                        Background = appointmentBrush,
                        RowIndex = rowIndex,
                        DataRow = new ObjectElementUserData(item)
                    };
                }
            }
            catch (Exception ex)
            {
                Obdenix.Common.Logging.Log.Warning($"Error creating appointment from ObjectElement: {ex.Message}");
            }
            return null;
        }

        /// <summary>
        /// Tries parsers in order and returns the first success. It tries DateFormat exactly, then
        /// nine fixed patterns, then a free-form parse with the invariant culture, and finally one
        /// with the current culture. The exact attempts use the invariant culture. Dotted patterns
        /// read day before month, while slashed ones read month before day. Null or empty input
        /// returns null.
        /// </summary>
        private DateTime? ParseDateTime(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            // Try to parse in the specified date format first (e.g., yyyyMMddHHmmss for 14-digit format)
            if (DateTime.TryParseExact(value, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateResult))
                return dateResult;

            // Try alternative parsing approaches
            var formats = new[]
            {
                "dd.MM.yyyy HH:mm", "dd.MM.yyyy HH:mm:ss", "dd.MM.yyyy",
                "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd",
                "MM/dd/yyyy HH:mm:ss", "MM/dd/yyyy HH:mm", "MM/dd/yyyy"
            };

            foreach (var format in formats)
            {
                if (DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateResult))
                    return dateResult;
            }

            // Fall back to standard DateTime parsing
            if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateResult))
                return dateResult;

            // Last resort: try to parse as-is
            if (DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out dateResult))
                return dateResult;

            return null;
        }

        /// <summary>
        /// Applies the font properties to the text created by the last build. HeaderFont goes to
        /// the title and navigation buttons, DayHeaderFont to the weekday header row, and tag-based
        /// fonts to the text inside the calendar grid.
        /// </summary>
        private void ApplyFonts()
        {
            if (!TemplateApplied)
                return;

            // Update header styles
            UpdateStyleForControl(_headerText, HeaderFont, typeof(TextBlock));
            UpdateStyleForControl(_prevButton, HeaderFont, typeof(Button));
            UpdateStyleForControl(_nextButton, HeaderFont, typeof(Button));
            UpdateStyleForControl(_todayButton, HeaderFont, typeof(Button));

            // Update day header styles
            if (_dayHeadersGrid != null)
            {
                ApplyFontToChildren(_dayHeadersGrid, DayHeaderFont);
            }

            // Update calendar grid items styles
            if (_calendarGrid != null)
            {
                ApplyFontsToCalendarGrid();
            }
        }

        /// <summary>
        /// Walks the visual tree below parent depth first and styles every TextBlock with one font.
        /// A ContentControl whose Content is a TextBlock also has that block styled directly, and
        /// the recursion still continues into every child.
        /// </summary>
        private void ApplyFontToChildren(DependencyObject parent, string font)
        {
            if (parent == null)
                return;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                
                if (child is TextBlock textBlock)
                {
                    UpdateStyleForControl(textBlock, font, typeof(TextBlock));
                }
                else if (child is ContentControl contentControl && contentControl.Content is TextBlock tb)
                {
                    UpdateStyleForControl(tb, font, typeof(TextBlock));
                }

                ApplyFontToChildren(child, font);
            }
        }

        private void ApplyFontsToCalendarGrid()
        {
            ApplyFontsToElement(_calendarGrid);
        }

        /// <summary>
        /// Walks the calendar grid's visual tree and picks a font for each TextBlock by the Tag the
        /// builders set. Day and today use DayFont or Font; time uses TimeFont; appointment uses
        /// AppointmentFont; more and untagged blocks use Font.
        /// </summary>
        private void ApplyFontsToElement(DependencyObject parent)
        {
            if (parent == null)
                return;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                if (child is TextBlock textBlock)
                {
                    var tag = textBlock.Tag as string;
                    switch (tag)
                    {
                        case "day":
                        case "today":
                            UpdateStyleForControl(textBlock, !string.IsNullOrEmpty(DayFont) && DayFont != "default" ? DayFont : Font, typeof(TextBlock));
                            if (tag == "today")
                            {
                                // The white text is assigned after the style call, so it is the
                                // last value this method sets on today's number.
                                textBlock.Foreground = System.Windows.Media.Brushes.White;
                            }
                            break;
                        case "time":
                            UpdateStyleForControl(textBlock, TimeFont, typeof(TextBlock));
                            break;
                        case "appointment":
                            UpdateStyleForControl(textBlock, AppointmentFont, typeof(TextBlock));
                            break;
                        case "more":
                            UpdateStyleForControl(textBlock, Font, typeof(TextBlock));
                            break;
                        default:
                            UpdateStyleForControl(textBlock, Font, typeof(TextBlock));
                            break;
                    }
                }
                else if (child is ContentControl contentControl && contentControl.Content is TextBlock tb)
                {
                    UpdateStyleForControl(tb, Font, typeof(TextBlock));
                }

                ApplyFontsToElement(child);
            }
        }

        /// <summary>
        /// Provides an empty implementation of the base class hook, so the scheduler takes no
        /// action on that signal.
        /// </summary>
        protected override void SignalEndOverride()
        {
        }

        /// <summary>
        /// Gets the currently displayed date
        /// </summary>
        public DateTime GetDisplayDate()
        {
            // Returns the reference date as stored, not the first day of the shown month or week.
            return _displayDate;
        }

        /// <summary>
        /// Sets the displayed date
        /// </summary>
        public void SetDisplayDate(DateTime date)
        {
            // Stores the date unchanged, time of day included: Day view uses only its date, while
            // Week view tap times are computed from it as is. Before the template is applied, only
            // the field changes and the next build uses it.
            _displayDate = date;
            if (TemplateApplied)
            {
                RefreshView();
            }
        }

        /// <summary>
        /// Refreshes the appointments from the data source
        /// </summary>
        public void RefreshAppointments()
        {
            // Lets callers reparse Source after changes the control is not notified of, such as a
            // source that raises no CollectionChanged or a new field or date setting; it also
            // rebuilds the view.
            UpdateAppointments();
        }

        /// <summary>
        /// One parsed appointment. StartTime and EndTime are full date-times, but the views place
        /// boxes by start date and by hour and minute only. RowIndex is the item's position in
        /// Source, counting skipped items. Background is null when AppointmentBackground was empty
        /// during loading, and DataRow wraps the source data passed to AppointmentTapped handlers.
        /// </summary>
        internal class CalendarAppointment
        {
            public DateTime StartTime { get; set; }
            public DateTime EndTime { get; set; }
            public string Subject { get; set; }
            public Brush Background { get; set; }
            public int RowIndex { get; set; }
            public ObjectElementUserData DataRow { get; set; }
        }
    }
}
