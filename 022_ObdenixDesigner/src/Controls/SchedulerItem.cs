/*
 * Draws a month, week, working-week or day calendar for a designer control by clearing and
 * refilling WPF Grid children from a list of appointments each time the view is refreshed.
 * Appointments come from the Source dependency property, which holds either a DataView or
 * DataTable or, through a designer binding, a ListElementInfo. Each row or item becomes a
 * CalendarAppointment: the model's start, end and subject column names are read and the values are
 * parsed as dates. Model property changes arrive in UpdateVisualOnModelChanged, which updates
 * cached brushes or the appointment list and then calls RefreshView; RefreshView redraws the
 * header, the day headers and the body and reapplies fonts last. Fonts reach the generated
 * TextBlocks through their Tag strings, so cells must exist before fonts are applied, and the
 * visible period is held in _displayDate, which the previous, next and today buttons move.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls;

internal class SchedulerItem : FontBasedDesignerControl<Grid, SchedulerInfo>
{
    /// <summary>
    /// Anchor date for the visible period. The month, week and day views all derive their range
    /// from it, and navigation moves it by a month, seven days or one day. It starts at today and
    /// is not stored in the model.
    /// </summary>
    private DateTime _displayDate = DateTime.Today;
    /// <summary>
    /// Rebuilt from scratch by UpdateAppointments. Every view filters it by start date when
    /// building cells, so a change here only shows after RefreshView.
    /// </summary>
    private List<CalendarAppointment> _appointments = new List<CalendarAppointment>();
    /// <summary>
    /// Set only when the designer binding for Model.Source resolves to a ListElementInfo.
    /// UpdateAppointments reads its Items when Source is neither a DataView nor a DataTable.
    /// </summary>
    private ListElementInfo _boundListElement;
    /// <summary>
    /// The collection whose CollectionChanged handler is attached, kept so the handler can be
    /// removed on rebinding and on unload.
    /// </summary>
    private INotifyCollectionChanged _boundCollection;
    /// <summary>
    /// These brushes are read when cells are created, so a new brush only appears after the grids
    /// are rebuilt. Each Update method below restores the same fixed default when the model color
    /// is empty or cannot be parsed.
    /// </summary>
    private Brush _lineBrush = new SolidColorBrush(Color.FromRgb(42, 100, 115));
    /// <summary>
    /// Also overwritten by UpdateAppointments when the model's appointment color parses.
    /// Appointments with no own Background fall back to this brush when drawn, and today's day
    /// number in the month view uses it as its badge.
    /// </summary>
    private Brush _appointmentBrush = new SolidColorBrush(Color.FromRgb(100, 255, 218));
    /// <summary>
    /// White default for cell backgrounds, restored by UpdateCellBackground on empty or invalid
    /// input.
    /// </summary>
    private Brush _backgroundBrush = Brushes.White;
    /// <summary>
    /// The header and time-column brushes start with the same color as the line brush, but each is
    /// set from its own model property.
    /// </summary>
    private Brush _headerBrush = new SolidColorBrush(Color.FromRgb(42, 100, 115));
    private Brush _timeColumnBrush = new SolidColorBrush(Color.FromRgb(42, 100, 115));

    // UI-Elemente
    private TextBlock _headerText;

    private Button _prevButton;
    private Button _nextButton;

    private Button _todayButton;

    // Border-Elemente für Buttons
    private Border _prevButtonBorder;
    private Border _todayButtonBorder;
    private Border _nextButtonBorder;

    /// <summary>
    /// Holds the body of the current view and is cleared and refilled on every build. RefreshView
    /// does nothing while it is null.
    /// </summary>
    private Grid _calendarGrid;
    /// <summary>
    /// Holds one header cell per visible day column, plus an empty first cell in week views that
    /// lines up with the 60-pixel time column.
    /// </summary>
    private Grid _dayHeadersGrid;

    /// <summary>
    /// Changing Source, whether it is set directly or through a binding, runs
    /// OnSourcePropertyChanged, which moves the CollectionChanged subscription and reloads the
    /// appointments.
    /// </summary>
    public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
        nameof(Source), typeof(object), typeof(SchedulerItem),
        new PropertyMetadata(null, OnSourcePropertyChanged));

    /// <summary>
    /// Has no change callback. UpdateViewType copies Model.ViewType into it, while all drawing
    /// reads Model.ViewType.
    /// </summary>
    public static readonly DependencyProperty ViewTypeProperty = DependencyProperty.Register(
        nameof(ViewType), typeof(SchedulerViewType), typeof(SchedulerItem),
        new PropertyMetadata(SchedulerViewType.Month));

    public object Source
    {
        get => GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((SchedulerItem)d).OnSourceChanged(e.OldValue, e.NewValue);
    }

    /// <summary>
    /// Unhooks the old collection before hooking the new one, so a replaced collection no longer
    /// triggers reloads. Values that are not observable collections, such as a DataTable, are still
    /// read by UpdateAppointments but raise no updates of their own.
    /// </summary>
    private void OnSourceChanged(object oldValue, object newValue)
    {
        // Alten Collection-Changed-Handler entfernen
        if (oldValue is INotifyCollectionChanged oldCollection)
        {
            oldCollection.CollectionChanged -= OnSourceCollectionChanged;
        }

        // Neuen Collection-Changed-Handler hinzufügen
        if (newValue is INotifyCollectionChanged newCollection)
        {
            newCollection.CollectionChanged += OnSourceCollectionChanged;
            _boundCollection = newCollection;
        }

        // Termine aktualisieren
        UpdateAppointments();
    }

    /// <summary>
    /// Any change kind, whether add, remove or reset, reloads the whole appointment list rather
    /// than applying the change step by step.
    /// </summary>
    private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Termine aktualisieren wenn sich die Collection ändert
        UpdateAppointments();
    }

    public SchedulerViewType ViewType
    {
        get => (SchedulerViewType)GetValue(ViewTypeProperty);
        set => SetValue(ViewTypeProperty, value);
    }


    /// <summary>
    /// Overriding the default style key makes WPF look up a style keyed by this type. The PART_
    /// elements read in InitializeTemplate come from that style's template.
    /// </summary>
    static SchedulerItem()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SchedulerItem), new FrameworkPropertyMetadata(typeof(SchedulerItem)));
    }

    public SchedulerItem() : this(new SchedulerInfo())
    {
    }

    public SchedulerItem(SchedulerInfo model) : base(model)
    {
    }

    /// <summary>
    /// Gives the designer a fresh SchedulerInfo with default values for a new scheduler.
    /// </summary>
    public static ControlInfo CreateModel()
    {
        return new SchedulerInfo();
    }

    /// <summary>
    /// Every template part is optional. A missing part stays null and each later use checks for
    /// that, so a template without buttons simply has no navigation.
    /// </summary>
    protected override void InitializeTemplate()
    {
        base.InitializeTemplate();

        _headerText = GetTemplateChild("PART_HeaderText") as TextBlock;
        _prevButton = GetTemplateChild("PART_PrevButton") as Button;
        _nextButton = GetTemplateChild("PART_NextButton") as Button;
        _todayButton = GetTemplateChild("PART_TodayButton") as Button;

        // Border-Elemente für Buttons finden
        _prevButtonBorder = GetTemplateChild("PART_PrevButtonBorder") as Border;
        _todayButtonBorder = GetTemplateChild("PART_TodayButtonBorder") as Border;
        _nextButtonBorder = GetTemplateChild("PART_NextButtonBorder") as Border;

        _calendarGrid = GetTemplateChild("PART_CalendarGrid") as Grid;
        _dayHeadersGrid = GetTemplateChild("PART_DayHeadersGrid") as Grid;

        if (_prevButton != null)
            _prevButton.Click += (s, e) => NavigatePrevious();

        if (_nextButton != null)
            _nextButton.Click += (s, e) => NavigateNext();

        if (_todayButton != null)
            _todayButton.Click += (s, e) => NavigateToToday();
    }

    /// <summary>
    /// Order of a full refresh: the binding and appointments come first, then the view type and
    /// cached brushes. The grids are cleared and the font handlers registered next, and RefreshView
    /// runs last so the rebuild uses every new value.
    /// </summary>
    protected override void UpdateVisual()
    {
        base.UpdateVisual();

        UpdateSourceBinding();
        UpdateViewType();
        UpdateLineColor();
        UpdateCellBackground();
        UpdateHeaderBackground();
        UpdateTimeColumnBackground();
        UpdateFirstDayOfWeek();
        UpdateStyle();
        RefreshView();
    }

    /// <summary>
    /// Undoes what UpdateStyle and the source binding set up, the six font registrations and the
    /// collection handler, so an unloaded control is no longer called back.
    /// </summary>
    protected override void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Font-Änderungen deregistrieren
        UnregisterControlWithFontChanges(Model.Font);
        UnregisterControlWithFontChanges(Model.DayHeaderFont);
        UnregisterControlWithFontChanges(Model.DayFont);
        UnregisterControlWithFontChanges(Model.HeaderFont);
        UnregisterControlWithFontChanges(Model.TimeFont);
        UnregisterControlWithFontChanges(Model.AppointmentFont);

        // Event Handler entfernen
        if (_boundCollection != null)
        {
            _boundCollection.CollectionChanged -= OnSourceCollectionChanged;
            _boundCollection = null;
        }

        base.OnUnloaded(sender, e);
    }

    /// <summary>
    /// Brush and layout properties need an explicit RefreshView because cells capture brushes when
    /// they are created. Column and date-format properties change how rows become appointments, so
    /// they rebuild the list, which redraws the view itself once the template is applied.
    /// </summary>
    protected override void UpdateVisualOnModelChanged(string propertyName)
    {
        base.UpdateVisualOnModelChanged(propertyName);

        switch (propertyName)
        {
            case nameof(SchedulerInfo.Source):
                UpdateSourceBinding();
                break;
            case nameof(SchedulerInfo.ViewType):
                UpdateViewType();
                RefreshView();
                break;
            case nameof(SchedulerInfo.LineColor):
                UpdateLineColor();
                RefreshView();
                break;
            case nameof(SchedulerInfo.CellBackground):
                UpdateCellBackground();
                RefreshView();
                break;
            case nameof(SchedulerInfo.HeaderBackground):
                UpdateHeaderBackground();
                RefreshView();
                break;
            case nameof(SchedulerInfo.TimeColumnBackground):
                UpdateTimeColumnBackground();
                RefreshView();
                break;
            case nameof(SchedulerInfo.FirstDayOfWeek):
                UpdateFirstDayOfWeek();
                RefreshView();
                break;
            // These values are read only while the grids are built, so a plain rebuild is enough.
            case nameof(SchedulerInfo.StartHour):
            case nameof(SchedulerInfo.EndHour):
            case nameof(SchedulerInfo.LimitDisplayedTime):
            case nameof(SchedulerInfo.AllowOverlapping):
            case nameof(SchedulerInfo.HeaderDateFormat):
                RefreshView();
                break;
            // RefreshView ends with ApplyFonts, so the rebuilt cells take the new font names.
            case nameof(SchedulerInfo.Font):
            case nameof(SchedulerInfo.DayFont):
            case nameof(SchedulerInfo.DayHeaderFont):
            case nameof(SchedulerInfo.HeaderFont):
            case nameof(SchedulerInfo.TimeFont):
            case nameof(SchedulerInfo.AppointmentFont):
                RefreshView();
                break;
            case nameof(SchedulerInfo.SubjectColumn):
            case nameof(SchedulerInfo.StartTimeColumn):
            case nameof(SchedulerInfo.EndTimeColumn):
            case nameof(SchedulerInfo.DateFormat):
            case nameof(SchedulerInfo.AppointmentBackground):
                UpdateAppointments();
                ContainingDesigner.RaiseDisplayNameChangedEvent(this);
                break;
        }
    }

    /// <summary>
    /// Resets all binding state first, so a source removed from the model leaves no old binding or
    /// handler behind. A new binding is set only when the designer resolves Model.Source to a
    /// ListElementInfo.
    /// </summary>
    protected void UpdateSourceBinding()
    {
        // Raise display name changed event
        ContainingDesigner.RaiseDisplayNameChangedEvent(this);

        // Always clear existing binding first
        if (BindingOperations.IsDataBound(this, SourceProperty))
        {
            // Clearing the binding returns Source to its unbound value, which can itself run
            // OnSourceChanged before the handler below is removed.
            BindingOperations.ClearBinding(this, SourceProperty);
        }

        // Entferne alten Collection-Changed-Handler
        if (_boundCollection != null)
        {
            _boundCollection.CollectionChanged -= OnSourceCollectionChanged;
            _boundCollection = null;
        }

        // Cleared here so UpdateAppointments cannot read items from an earlier list element when
        // the new source does not resolve.
        _boundListElement = null;

        if (Model.Source != null)
        {
            var sourceBindingInfo = ContainingDesigner.GetBindingBase(Model.Source);
            if (sourceBindingInfo.Binding != null)
            {
                if (sourceBindingInfo.Source is ListElementInfo listElement)
                {
                    _boundListElement = listElement;
                    SetBinding(SourceProperty, sourceBindingInfo.Binding);
                }
            }
        }

        // Always rebuilds the appointments, even when no binding was set, so an emptied source
        // clears the calendar.
        UpdateAppointments();
    }

    /// <summary>
    /// Builds nothing until the template is applied and the body grid exists, because callers such
    /// as UpdateAppointments can run before that. Fonts come last because each build replaces all
    /// TextBlocks.
    /// </summary>
    private void RefreshView()
    {
        if (!TemplateApplied || _calendarGrid == null)
            return;

        UpdateHeader();
        BuildDayHeaders();

        switch (Model.ViewType)
        {
            case SchedulerViewType.Day:
                BuildDayView();
                break;
            case SchedulerViewType.Week:
                BuildWeekView(false);
                break;
            case SchedulerViewType.WorkingWeek:
                BuildWeekView(true);
                break;
            case SchedulerViewType.Month:
            // Any view type not listed above falls back to the month layout.
            default:
                BuildMonthView();
                break;
        }

        ApplyFonts();
    }

    /// <summary>
    /// Prüft ob das Datumsformat deutsche Formatierung verwendet
    /// </summary>
    private static bool IsGermanDateFormat(SchedulerHeaderDateFormat format)
    {
        // These four dotted or German formats select de-DE for header and weekday names. Every
        // other value, including the default branch, uses en-US.
        return format == SchedulerHeaderDateFormat.DayMonthDot ||
               format == SchedulerHeaderDateFormat.ShortDayDayMonthDot ||
               format == SchedulerHeaderDateFormat.LongDayDayMonthDot ||
               format == SchedulerHeaderDateFormat.LongDayGerman;
    }

    /// <summary>
    /// The header text depends on the view: the day view names the full date, the week views show a
    /// range and the month view shows month and year. The week range uses the same start rules as
    /// BuildWeekView, so header and body show the same days.
    /// </summary>
    private void UpdateHeader()
    {
        if (_headerText == null)
            return;

        // Bestimme die Kultur basierend auf der Datumsformatierung
        var isGermanFormat = IsGermanDateFormat(Model.HeaderDateFormat);
        var culture = isGermanFormat ? new CultureInfo("de-DE") : new CultureInfo("en-US");

        switch (Model.ViewType)
        {
            case SchedulerViewType.Day:
                if (isGermanFormat)
                    _headerText.Text = _displayDate.ToString("dddd, d. MMMM yyyy", culture);
                else
                    _headerText.Text = _displayDate.ToString("dddd, MMMM d, yyyy", culture);
                break;
            case SchedulerViewType.Week:
            case SchedulerViewType.WorkingWeek:
                var workingWeekOnly = Model.ViewType == SchedulerViewType.WorkingWeek;
                // The working week always starts on the Monday from GetMondayOfWeek and ignores
                // FirstDayOfWeek, while the full week starts on the configured first day. The end
                // is start plus 4 or 6 days, so both ends are inclusive.
                var start = workingWeekOnly ? GetMondayOfWeek(_displayDate) : GetWeekStart(_displayDate);
                var end = start.AddDays(workingWeekOnly ? 4 : 6);
                if (isGermanFormat)
                {
                    // Three cases keep the text short: within one month the month is printed once,
                    // within one year the year is printed once, and a week that crosses a year
                    // boundary prints both years.
                    if (start.Month == end.Month)
                    {
                        _headerText.Text = $"{start.Day}. - {end.Day}. {end.ToString("MMM yyyy", culture)}";
                    }
                    else if (start.Year == end.Year)
                    {
                        _headerText.Text = $"{start.Day}. {start.ToString("MMM", culture)} - {end.Day}. {end.ToString("MMM yyyy", culture)}";
                    }
                    else
                    {
                        _headerText.Text = $"{start.Day}. {start.ToString("MMM yyyy", culture)} - {end.Day}. {end.ToString("MMM yyyy", culture)}";
                    }
                }
                else
                {
                    // In the English branch, a week from the 29th of one month to the 4th of the
                    // next in the same year takes the middle case and shows both month names but
                    // one year.
                    if (start.Month == end.Month)
                    {
                        _headerText.Text = $"{start.ToString("MMM", culture)} {start.Day} - {end.Day}, {end.Year}";
                    }
                    else if (start.Year == end.Year)
                    {
                        _headerText.Text = $"{start.ToString("MMM", culture)} {start.Day} - {end.ToString("MMM", culture)} {end.Day}, {end.Year}";
                    }
                    else
                    {
                        _headerText.Text = $"{start.ToString("MMM", culture)} {start.Day}, {start.Year} - {end.ToString("MMM", culture)} {end.Day}, {end.Year}";
                    }
                }
                break;
            case SchedulerViewType.Month:
            default:
                // Month view prints the full month name and the year of _displayDate in the chosen
                // culture.
                _headerText.Text = _displayDate.ToString("MMMM yyyy", culture);
                break;
        }
    }

    /// <summary>
    /// Rebuilds the column definitions and header cells from scratch each time. The day view hides
    /// the strip entirely. Week views get a 60-pixel first column that matches the body's time
    /// column, so header and day columns line up.
    /// </summary>
    private void BuildDayHeaders()
    {
        if (_dayHeadersGrid == null)
            return;

        _dayHeadersGrid.Children.Clear();
        _dayHeadersGrid.ColumnDefinitions.Clear();

        // Bestimme die Anzahl der Spalten basierend auf der Ansicht
        var viewType = Model.ViewType;

        if (viewType == SchedulerViewType.Day)
        {
            // In Tagesansicht keine Spaltenüberschriften
            _dayHeadersGrid.Visibility = Visibility.Collapsed;
            return;
        }

        _dayHeadersGrid.Visibility = Visibility.Visible;

        bool isWeekView = viewType == SchedulerViewType.Week || viewType == SchedulerViewType.WorkingWeek;
        bool workingWeekOnly = viewType == SchedulerViewType.WorkingWeek;
        int daysToShow = workingWeekOnly ? 5 : 7;

        // Zeitspalte (nur für Wochen- und Arbeitswochenansicht)
        if (isWeekView)
        {
            _dayHeadersGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
        }

        // Tage-Spalten
        for (int i = 0; i < daysToShow; i++)
        {
            _dayHeadersGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }

        // Bestimme die Kultur basierend auf der Datumsformatierung
        var isGermanFormat = IsGermanDateFormat(Model.HeaderDateFormat);
        var culture = isGermanFormat ? new CultureInfo("de-DE") : new CultureInfo("en-US");

        // Week views need a real start date for their header text. Month headers only name
        // weekdays, so the value goes unused there and isToday stays false.
        DateTime weekStart;
        if (workingWeekOnly)
        {
            weekStart = GetMondayOfWeek(_displayDate);
        }
        else if (isWeekView)
        {
            weekStart = GetWeekStart(_displayDate);
        }
        else
        {
            // Monatsansicht: Spalten sind Wochentage, nicht Tage
            weekStart = DateTime.MinValue; // Wird nicht verwendet
        }

        for (int i = 0; i < daysToShow; i++)
        {
            DateTime date = weekStart.AddDays(i);

            string columnHeaderText;
            if (isWeekView)
            {
                // Für Wochenansicht: Tag + Datum
                columnHeaderText = FormatDayHeader(date, culture);
            }
            else
            {
                // Für Monatsansicht: Nur Wochentag
                // Wochentage in der konfigurierten Reihenfolge
                var dayOfWeekIndex = (int)ConvertToDayOfWeek(Model.FirstDayOfWeek);
                // Rotates the weekday from the configured first day. With Monday (1) first, column
                // 6 gives (1 + 6) % 7 = 0, which is Sunday, so the strip reads Monday to Sunday.
                var adjustedDayOfWeek = (DayOfWeek)((dayOfWeekIndex + i) % 7);
                columnHeaderText = culture.DateTimeFormat.GetAbbreviatedDayName(adjustedDayOfWeek);
            }

            // Only week-view headers mark today, with an underline, because month-view headers
            // stand for every week of the month.
            bool isToday = isWeekView && date.Date == DateTime.Today;

            var headerText = new TextBlock
            {
                Text = columnHeaderText,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Padding = new Thickness(4, 8, 4, 8)
            };

            if (isToday)
            {
                headerText.TextDecorations = TextDecorations.Underline;
            }

            // Rahmen um die Header-Zelle
            var headerBorder = new Border
            {
                Background = _headerBrush,
                BorderBrush = _lineBrush,
                BorderThickness = new Thickness(0, 0, 0.5, 1),
                Child = headerText
            };

            // Week views shift the day cells one column to the right, past the time column.
            Grid.SetColumn(headerBorder, isWeekView ? i + 1 : i);
            _dayHeadersGrid.Children.Add(headerBorder);
        }

        // Border für die Zeitspalte
        if (isWeekView)
        {
            // The empty time-column header is added after the loop so the corner cell gets the
            // same background and lines as the day headers.
            var timeHeaderBorder = new Border
            {
                Background = _headerBrush,
                BorderBrush = _lineBrush,
                BorderThickness = new Thickness(0, 0, 0.5, 1)
            };
            Grid.SetColumn(timeHeaderBorder, 0);
            _dayHeadersGrid.Children.Add(timeHeaderBorder);
        }
    }

    /// <summary>
    /// Each named format forces its own culture whatever the culture argument is; that argument
    /// only applies in the default branch. DayMonthDot and ShortDayDayMonthDot give the same
    /// string, and so do the two short slash formats.
    /// </summary>
    private string FormatDayHeader(DateTime date, CultureInfo culture)
    {
        switch (Model.HeaderDateFormat)
        {
            case SchedulerHeaderDateFormat.DayMonthDot:
                return date.ToString("ddd dd.MM.", new CultureInfo("de-DE"));
            case SchedulerHeaderDateFormat.MonthDaySlash:
                return date.ToString("ddd MM/dd", new CultureInfo("en-US"));
            case SchedulerHeaderDateFormat.ShortDayDayMonthDot:
                return date.ToString("ddd dd.MM.", new CultureInfo("de-DE"));
            case SchedulerHeaderDateFormat.ShortDayMonthDaySlash:
                return date.ToString("ddd MM/dd", new CultureInfo("en-US"));
            case SchedulerHeaderDateFormat.LongDayDayMonthDot:
                return date.ToString("dddd dd.MM.", new CultureInfo("de-DE"));
            case SchedulerHeaderDateFormat.LongDayMonthDaySlash:
                return date.ToString("dddd MM/dd", new CultureInfo("en-US"));
            case SchedulerHeaderDateFormat.LongDayGerman:
                return date.ToString("dddd", new CultureInfo("de-DE"));
            case SchedulerHeaderDateFormat.LongDayEnglish:
                return date.ToString("dddd", new CultureInfo("en-US"));
            default:
                return date.ToString("ddd dd.MM.", culture);
        }
    }

    /// <summary>
    /// The month grid has seven equal columns and only as many rows as the month needs. Blank cells
    /// fill the first and last rows so every row shows its lines.
    /// </summary>
    private void BuildMonthView()
    {
        _calendarGrid.Children.Clear();
        _calendarGrid.RowDefinitions.Clear();
        _calendarGrid.ColumnDefinitions.Clear();

        // Spalten für Wochentage
        for (int i = 0; i < 7; i++)
        {
            _calendarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }

        // Berechne die Anzahl der Zeilen basierend auf der Monatslänge
        var firstDayOfMonth = new DateTime(_displayDate.Year, _displayDate.Month, 1);
        var daysInMonth = DateTime.DaysInMonth(_displayDate.Year, _displayDate.Month);
        // The offset is the number of blank cells before day 1.
        var dayOffset = GetDayOffset(firstDayOfMonth.DayOfWeek, ConvertToDayOfWeek(Model.FirstDayOfWeek));
        var totalCells = dayOffset + daysInMonth;
        // Example: a month whose 1st is a Wednesday, with Monday as the first day, gives an offset
        // of 2. With 31 days that makes 33 cells, and ceil(33 / 7) = 5 rows.
        var weeksInMonth = (int)Math.Ceiling(totalCells / 7.0);

        for (int i = 0; i < weeksInMonth; i++)
        {
            _calendarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        }

        // Tage hinzufügen
        for (int day = 1; day <= daysInMonth; day++)
        {
            // Berechne Position basierend auf dem konfigurierten ersten Tag der Woche
            var cellDayOfWeek = (dayOffset + day - 1) % 7;
            // The cell index is offset plus day minus one. In the example above, day 1 sits at
            // column 2, row 0, and day 31 at index 32, which is column 4, row 4.
            var cellRow = (dayOffset + day - 1) / 7;

            var dayCell = CreateMonthDayCell(day);
            Grid.SetColumn(dayCell, cellDayOfWeek);
            Grid.SetRow(dayCell, cellRow);
            _calendarGrid.Children.Add(dayCell);
        }

        // Leere Zellen vor dem ersten Tag
        for (int i = 0; i < dayOffset; i++)
        {
            // Blank cells before day 1 always lie in the first row, in columns 0 to offset minus
            // one.
            var emptyCell = new Border
            {
                Background = _backgroundBrush,
                BorderBrush = _lineBrush,
                BorderThickness = new Thickness(0.5)
            };
            Grid.SetColumn(emptyCell, i);
            Grid.SetRow(emptyCell, 0);
            _calendarGrid.Children.Add(emptyCell);
        }

        // Leere Zellen nach dem letzten Tag
        var lastDayOfMonthCell = dayOffset + daysInMonth - 1;
        // The rest of the last row is filled from the column after the last day; in the example,
        // index 32 gives blank columns 5 and 6. When the last day lands in column 6 the loop adds
        // nothing.
        var lastDayOfMonthRow = lastDayOfMonthCell / 7;

        for (int i = lastDayOfMonthCell % 7 + 1; i < 7; i++)
        {
            var emptyCell = new Border
            {
                Background = _backgroundBrush,
                BorderBrush = _lineBrush,
                BorderThickness = new Thickness(0.5)
            };
            Grid.SetColumn(emptyCell, i);
            Grid.SetRow(emptyCell, lastDayOfMonthRow);
            _calendarGrid.Children.Add(emptyCell);
        }
    }

    /// <summary>
    /// Builds one month cell: a day number at the top right, shown as a rounded badge when it is
    /// today, over a stack of that day's appointments sorted by start time. Appointments are
    /// matched by start date only, so one that lasts several days shows on its first day alone.
    /// </summary>
    private Border CreateMonthDayCell(int day)
    {
        var date = new DateTime(_displayDate.Year, _displayDate.Month, day);
        var dayAppointments = _appointments
            .Where(a => a.StartTime.Date == date)
            .OrderBy(a => a.StartTime)
            .ToList();

        // Prüfe ob heute
        bool isToday = date.Date == DateTime.Today;

        var dayGrid = new Grid();
        // The Auto row takes the height of the day number and the star row gives all remaining
        // space to appointments.
        dayGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Datumsbereich
        dayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); // Termine

        // Datumsbereich mit Rahmen
        var dayNumberBorder = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 2, 4, 0),
            CornerRadius = isToday ? new CornerRadius(12) : new CornerRadius(0), // Runde Ecken nur für heute
            Background = isToday ? _appointmentBrush : Brushes.Transparent,
            Padding = isToday ? new Thickness(6, 2, 6, 2) : new Thickness(0)
        };

        // The Tag value lets ApplyFontsToElement choose a font and, for today, force white text on
        // the badge.
        var dayNumberText = new TextBlock
        {
            Text = day.ToString(),
            Tag = isToday ? "today" : "day"
        };

        dayNumberBorder.Child = dayNumberText;

        Grid.SetRow(dayNumberBorder, 0);
        dayGrid.Children.Add(dayNumberBorder);

        // Termine-Bereich
        var appointmentsPanel = new StackPanel
        {
            Margin = new Thickness(2, 0, 2, 2)
        };
        Grid.SetRow(appointmentsPanel, 1);

        // Zeige bis zu 3 Termine pro Tag
        int maxShow = 3;
        // At most three appointments are listed. With five on one day, the first three by start
        // time appear, followed by a line reading "+2 more".
        foreach (var apt in dayAppointments.Take(maxShow))
        {
            // An appointment's own brush wins, and a null Background falls back to the current
            // _appointmentBrush.
            var aptBorder = new Border
            {
                Background = apt.Background ?? _appointmentBrush,
                CornerRadius = new CornerRadius(2),
                Margin = new Thickness(0, 1, 0, 1),
                Child = new TextBlock
                {
                    Text = apt.Subject,
                    Tag = "appointment",
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    Padding = new Thickness(4, 2, 4, 2)
                }
            };
            appointmentsPanel.Children.Add(aptBorder);
        }

        if (dayAppointments.Count > maxShow)
        {
            var moreText = new TextBlock
            {
                Text = $"+{dayAppointments.Count - maxShow} more",
                Tag = "more",
                Margin = new Thickness(2, 0, 0, 0)
            };
            appointmentsPanel.Children.Add(moreText);
        }

        dayGrid.Children.Add(appointmentsPanel);

        var border = new Border
        {
            BorderBrush = _lineBrush,
            BorderThickness = new Thickness(0.5),
            Background = _backgroundBrush,
            Child = dayGrid
        };

        return border;
    }

    /// <summary>
    /// Body of the week and working-week views: a 60-pixel time column plus one column per day, one
    /// star row per visible hour, and background cells for each hour and day. Appointment overlays
    /// are then laid over each day column.
    /// </summary>
    private void BuildWeekView(bool workingWeekOnly = false)
    {
        _calendarGrid.Children.Clear();
        _calendarGrid.RowDefinitions.Clear();
        _calendarGrid.ColumnDefinitions.Clear();

        int daysToShow = workingWeekOnly ? 5 : 7;

        // Zeitspalte
        _calendarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

        // Tage-Spalten
        for (int i = 0; i < daysToShow; i++)
        {
            _calendarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }

        // With LimitDisplayedTime the start is clamped to 0..23 and the end to at least start + 1
        // and at most 24, so at least one hour always shows. StartHour 8 with EndHour 18 gives ten
        // rows, and StartHour 8 with EndHour 5 gives the single hour from 8 to 9. Without the
        // limit all 24 hours show.
        var startHour = Model.LimitDisplayedTime ? Math.Max(0, Math.Min(23, Model.StartHour)) : 0;
        var endHour = Model.LimitDisplayedTime ? Math.Max(startHour + 1, Math.Min(24, Model.EndHour)) : 24;
        var hoursToShow = endHour - startHour;

        // Rows for hours - each hour gets equal space
        for (int i = 0; i < hoursToShow; i++)
        {
            _calendarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        }

        var weekStart = workingWeekOnly ? GetMondayOfWeek(_displayDate) : GetWeekStart(_displayDate);

        // Zeitslots hinzufügen
        for (int hour = 0; hour < hoursToShow; hour++)
        {
            var actualHour = startHour + hour;

            // Zeit-Slot
            var timeSlot = new Border
            {
                Background = _timeColumnBrush,
                BorderBrush = _lineBrush,
                BorderThickness = new Thickness(0, 0, 0.5, 0.5),
                Child = new TextBlock
                {
                    Text = $"{actualHour:D2}:00",
                    Tag = "time",
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Margin = new Thickness(0, 2, 4, 0)
                }
            };
            Grid.SetColumn(timeSlot, 0);
            Grid.SetRow(timeSlot, hour);
            _calendarGrid.Children.Add(timeSlot);

            // Tages-Slots für diese Stunde (nur Hintergrund)
            for (int i = 0; i < daysToShow; i++)
            {
                var cellBorder = new Border
                {
                    BorderBrush = _lineBrush,
                    BorderThickness = new Thickness(0, 0, 0.5, 0.5),
                    Background = _backgroundBrush
                };
                Grid.SetColumn(cellBorder, i + 1);
                Grid.SetRow(cellBorder, hour);
                _calendarGrid.Children.Add(cellBorder);
            }
        }

        // Termine als ein Grid pro Tag mit eigenem Grid, darauf werden die überschneidenden Termine gezeichnet
        for (int i = 0; i < daysToShow; i++)
        {
            var cellDate = weekStart.AddDays(i);
            // Only appointments that start on this column's date are drawn in it.
            var appointmentsForDay = _appointments
                .Where(a => a.StartTime.Date == cellDate.Date)
                .OrderBy(a => a.StartTime)
                .ToList();

            // Each overlap group gets its own overlay grid covering the whole day column, and all
            // overlays sit in the same cell. Inside one overlay the group's members share the
            // width in equal columns, so in a group of three each member is drawn at a third of
            // the column width.
            if (appointmentsForDay.Count > 0)
            {
                // Gruppiere überschneidende Termine
                var overlappingGroups = GroupOverlappingAppointments(appointmentsForDay);

                // Für jede Gruppe wird eine separate Overlay-Spalte erstellt
                foreach (var group in overlappingGroups)
                {
                    // Visuelle Slots pro Stunde (für 5-Minuten-Raster: 60 / 12 = 5 Minuten)
                    int slotsPerHour = 12;
                    // Twelve slots per hour gives 5-minute rows. A ten-hour view has 120 rows in
                    // each overlay, all star-sized so they stretch in step with the hour rows
                    // beneath.
                    var slotsOverall = hoursToShow * slotsPerHour;

                    var overlay = new Grid() { ClipToBounds = true };

                    // Spaltendefinitionen für parallele Termine
                    for (int j = 0; j < group.Count; j++)
                    {
                        overlay.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    }

                    // Feine Zeilendefinitionen
                    for (int r = 0; r < slotsOverall; r++)
                    {
                        overlay.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    }

                    for (int j = 0; j < group.Count; j++)
                    {
                        var apt = group[j];
                        // A member's index in its group is its overlay column.
                        AddWeekViewAppointmentToOverlay(overlay, apt, startHour, hoursToShow, j, slotsPerHour);
                    }

                    // The overlay spans every hour row from row 0, so slot 0 lines up with the top
                    // of the first visible hour.
                    Grid.SetColumn(overlay, i + 1);
                    Grid.SetRow(overlay, 0);
                    Grid.SetRowSpan(overlay, hoursToShow);
                    _calendarGrid.Children.Add(overlay);
                }
            }
        }
    }

    /// <summary>
    /// Places one appointment in an overlay by turning its clock time into slots counted from the
    /// first visible hour. Only Hour and Minute are used, never the date, so an end on a later day
    /// is read as a time on the same day.
    /// </summary>
    private void AddWeekViewAppointmentToOverlay(Grid overlay, CalendarAppointment apt, int startHourOffset, int hoursToShow, int columnIndex, int slotsPerHour = 4)
    {
        int minutesPerSlot = 60 / slotsPerHour; // z. B. 15 Minuten
        int slotsOverall = hoursToShow * slotsPerHour;

        var startMinutes = (apt.StartTime.Hour - startHourOffset) * 60 + apt.StartTime.Minute;
        var endMinutes = (apt.EndTime.Hour - startHourOffset) * 60 + apt.EndTime.Minute;
        // An end at or before the start becomes one slot long, so zero-length or reversed entries
        // are still drawn.
        if (endMinutes <= startMinutes) endMinutes = startMinutes + minutesPerSlot; // Mindestdauer

        // In Slots umrechnen (abgerundet für Start, aufgerundet für Ende)
        int startSlot = startMinutes / minutesPerSlot;
        // Example with the view starting at 8 and 5-minute slots: 9:07 to 10:00 gives 67 and 120
        // minutes, a start slot of 13 and an end slot of (120 + 4) / 5 = 24, so 11 rows. 7:00 to
        // 8:30 gives -60 and 30, so slots -12 and 6; the start is clamped to 0 and the box covers
        // the first 30 minutes.
        int endSlot = (endMinutes + minutesPerSlot - 1) / minutesPerSlot; // Aufrunden
        // An appointment that lies entirely before the first visible slot, or starts at or after
        // the last one, is dropped rather than drawn.
        if (endSlot <= 0 || startSlot >= slotsOverall) return;
        startSlot = Math.Max(0, startSlot);
        endSlot = Math.Min(slotsOverall, endSlot);
        // Keeps the row span at one or more.
        int rowSpan = Math.Max(1, endSlot - startSlot);

        var aptBorder = new Border
        {
            Background = apt.Background ?? _appointmentBrush,
            CornerRadius = new CornerRadius(3),
            Margin = new Thickness(1, 2, 1, 2),
            ClipToBounds = true,
            Child = new TextBlock
            {
                Text = apt.Subject,
                Tag = "appointment",
                TextWrapping = TextWrapping.Wrap,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Padding = new Thickness(4, 2, 4, 2)
            }
        };

        Grid.SetColumn(aptBorder, columnIndex);
        Grid.SetRow(aptBorder, startSlot);
        Grid.SetRowSpan(aptBorder, rowSpan);
        overlay.Children.Add(aptBorder);
    }

    /// <summary>
    /// Same layout as the week view, with a single day column for _displayDate. The appointment
    /// boxes have larger margins and hold the subject in a panel.
    /// </summary>
    private void BuildDayView()
    {
        _calendarGrid.Children.Clear();
        _calendarGrid.RowDefinitions.Clear();
        _calendarGrid.ColumnDefinitions.Clear();

        // Zeitspalte
        _calendarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
        _calendarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var startHour = Model.LimitDisplayedTime ? Math.Max(0, Math.Min(23, Model.StartHour)) : 0;
        var endHour = Model.LimitDisplayedTime ? Math.Max(startHour + 1, Math.Min(24, Model.EndHour)) : 24;
        var hoursToShow = endHour - startHour;

        // Rows for hours - each hour gets equal space
        for (int i = 0; i < hoursToShow; i++)
        {
            _calendarGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        }

        // Zeitslots hinzufügen
        for (int hour = 0; hour < hoursToShow; hour++)
        {
            var actualHour = startHour + hour;

            // Zeit-Slot
            var timeSlot = new Border
            {
                Background = _timeColumnBrush,
                BorderBrush = _lineBrush,
                BorderThickness = new Thickness(0, 0, 0.5, 0.5),
                Child = new TextBlock
                {
                    Text = $"{actualHour:D2}:00",
                    Tag = "time",
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Margin = new Thickness(0, 2, 4, 0)
                }
            };
            Grid.SetColumn(timeSlot, 0);
            Grid.SetRow(timeSlot, hour);
            _calendarGrid.Children.Add(timeSlot);

            // Ganzer Tag Slot für diese Stunde (nur Hintergrund)
            var daySlot = new Border
            {
                BorderBrush = _lineBrush,
                BorderThickness = new Thickness(0, 0, 0, 0.5),
                Background = _backgroundBrush
            };
            Grid.SetColumn(daySlot, 1);
            Grid.SetRow(daySlot, hour);
            _calendarGrid.Children.Add(daySlot);
        }

        // Termine als ein Grid pro Tag mit eigenem Grid, darauf werden die überschneidenden Termine gezeichnet
        var appointmentsForDay = _appointments
            .Where(a => a.StartTime.Date == _displayDate.Date)
            .OrderBy(a => a.StartTime)
            .ToList();

        // Grouping and overlays work as in BuildWeekView: one overlay per group in column 1, with
        // its members side by side.
        if (appointmentsForDay.Count > 0)
        {
            // Gruppiere überschneidende Termine
            var overlappingGroups = GroupOverlappingAppointments(appointmentsForDay);

            // Für jede Gruppe wird eine separate Overlay-Spalte erstellt
            foreach (var group in overlappingGroups)
            {
                // Visuelle Slots pro Stunde (für 5-Minuten-Raster: 60 / 12 = 5 Minuten)
                int slotsPerHour = 12;
                var slotsOverall = hoursToShow * slotsPerHour;

                var overlay = new Grid { ClipToBounds = true };

                // Spaltendefinitionen für parallele Termine
                for (int j = 0; j < group.Count; j++)
                {
                    overlay.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                }

                // Feine Zeilendefinitionen
                for (int r = 0; r < slotsOverall; r++)
                {
                    overlay.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                }

                for (int j = 0; j < group.Count; j++)
                {
                    var apt = group[j];
                    AddDayViewAppointmentToOverlay(overlay, apt, startHour, hoursToShow, j, slotsPerHour);
                }

                Grid.SetColumn(overlay, 1);
                Grid.SetRow(overlay, 0);
                Grid.SetRowSpan(overlay, hoursToShow);
                _calendarGrid.Children.Add(overlay);
            }
        }
    }

    /// <summary>
    /// Same slot arithmetic as AddWeekViewAppointmentToOverlay. Only the box margin, corner radius
    /// and content panel differ.
    /// </summary>
    private void AddDayViewAppointmentToOverlay(Grid overlay, CalendarAppointment apt, int startHourOffset, int hoursToShow, int columnIndex, int slotsPerHour = 4)
    {
        int minutesPerSlot = 60 / slotsPerHour; // z. B. 15 Minuten
        int slotsOverall = hoursToShow * slotsPerHour;

        var startMinutes = (apt.StartTime.Hour - startHourOffset) * 60 + apt.StartTime.Minute;
        var endMinutes = (apt.EndTime.Hour - startHourOffset) * 60 + apt.EndTime.Minute;
        if (endMinutes <= startMinutes) endMinutes = startMinutes + minutesPerSlot; // Mindestdauer

        // In Slots umrechnen (abgerundet für Start, aufgerundet für Ende)
        int startSlot = startMinutes / minutesPerSlot;
        int endSlot = (endMinutes + minutesPerSlot - 1) / minutesPerSlot; // Aufrunden
        if (endSlot <= 0 || startSlot >= slotsOverall) return;
        startSlot = Math.Max(0, startSlot);
        endSlot = Math.Min(slotsOverall, endSlot);
        int rowSpan = Math.Max(1, endSlot - startSlot);

        var aptContent = new StackPanel
        {
            Margin = new Thickness(4)
        };

        // Immer Betreff anzeigen
        aptContent.Children.Add(new TextBlock
        {
            Text = apt.Subject,
            Tag = "appointment",
            TextWrapping = TextWrapping.Wrap,
            TextTrimming = TextTrimming.CharacterEllipsis
        });

        var aptBorder = new Border
        {
            Background = apt.Background ?? _appointmentBrush,
            CornerRadius = new CornerRadius(4),
            Margin = new Thickness(2),
            ClipToBounds = true,
            Child = aptContent
        };

        Grid.SetColumn(aptBorder, columnIndex);
        Grid.SetRow(aptBorder, startSlot);
        Grid.SetRowSpan(aptBorder, rowSpan);
        overlay.Children.Add(aptBorder);
    }

    /// <summary>
    /// Steps back one period of the current view and redraws. AddMonths keeps the day number where
    /// it can and otherwise lands on the month's last day, for example when moving from the 31st
    /// into a 30-day month.
    /// </summary>
    private void NavigatePrevious()
    {
        switch (Model.ViewType)
        {
            case SchedulerViewType.Month:
                _displayDate = _displayDate.AddMonths(-1);
                break;
            case SchedulerViewType.Week:
            case SchedulerViewType.WorkingWeek:
                _displayDate = _displayDate.AddDays(-7);
                break;
            case SchedulerViewType.Day:
                _displayDate = _displayDate.AddDays(-1);
                break;
        }
        RefreshView();
    }

    /// <summary>
    /// Mirror of NavigatePrevious: one month, seven days or one day forward.
    /// </summary>
    private void NavigateNext()
    {
        switch (Model.ViewType)
        {
            case SchedulerViewType.Month:
                _displayDate = _displayDate.AddMonths(1);
                break;
            case SchedulerViewType.Week:
            case SchedulerViewType.WorkingWeek:
                _displayDate = _displayDate.AddDays(7);
                break;
            case SchedulerViewType.Day:
                _displayDate = _displayDate.AddDays(1);
                break;
        }
        RefreshView();
    }

    /// <summary>
    /// Returns to today in any view; the view then derives the week or month around that date.
    /// </summary>
    private void NavigateToToday()
    {
        _displayDate = DateTime.Today;
        RefreshView();
    }

    /// <summary>
    /// Counts the days from the first weekday to the given weekday, giving a value in 0..6. Adding
    /// 7 before the modulo keeps a negative difference positive: Sunday (0) with Monday (1) first
    /// gives (-1 + 7) % 7 = 6.
    /// </summary>
    private int GetDayOffset(DayOfWeek dayOfWeek, DayOfWeek firstDayOfWeek)
    {
        // Berechnet, wie viele Tage vom ersten Tag der Woche entfernt der gegebene Tag ist
        var offset = (int)dayOfWeek - (int)firstDayOfWeek;
        return (offset + 7) % 7;
    }

    /// <summary>
    /// Steps back to the configured first weekday. A date already on that weekday returns itself.
    /// </summary>
    private DateTime GetWeekStart(DateTime date)
    {
        // Konvertiere SchedulerFirstDayOfWeek zu DayOfWeek
        var firstDayOfWeek = ConvertToDayOfWeek(Model.FirstDayOfWeek);
        int offset = GetDayOffset(date.DayOfWeek, firstDayOfWeek);
        return date.AddDays(-offset);
    }

    /// <summary>
    /// Saturday (6) gives 1 - 6 = -5, the Monday five days earlier.
    /// </summary>
    private DateTime GetMondayOfWeek(DateTime date)
    {
        // Immer Montag als Start für Arbeitswochenansicht (sonntags der folgende Montag)
        int daysFromMonday = (int)date.DayOfWeek == 0 ? 1 : 1 - (int)date.DayOfWeek;
        return date.AddDays(daysFromMonday);
    }

    /// <summary>
    /// Builds the groups in one pass over the list, which both callers pass sorted by start time.
    /// Each appointment not yet grouped opens a group, and every other ungrouped appointment is
    /// then tested once, in list order, against all members added so far; it joins if it overlaps
    /// any of them. Overlap means each starts before the other ends, so one ending at 10:00 and the
    /// next starting at 10:00 land in separate groups.
    /// </summary>
    private List<List<CalendarAppointment>> GroupOverlappingAppointments(List<CalendarAppointment> appointments)
    {
        var groups = new List<List<CalendarAppointment>>();
        // CalendarAppointment defines no equality of its own, so this set tracks instances.
        var processed = new HashSet<CalendarAppointment>();

        foreach (var apt in appointments)
        {
            if (processed.Contains(apt))
                continue;

            var currentGroup = new List<CalendarAppointment> { apt };
            processed.Add(apt);

            // Finde alle überschneidenden Termine
            foreach (var other in appointments)
            {
                if (processed.Contains(other))
                    continue;

                // Prüfe ob sich die Termine überschneiden
                if (currentGroup.Any(g => g.StartTime < other.EndTime && other.StartTime < g.EndTime))
                {
                    currentGroup.Add(other);
                    processed.Add(other);
                }
            }

            groups.Add(currentGroup);
        }

        return groups;
    }

    /// <summary>
    /// CurrentDay makes weeks start on today's weekday, so the layout shifts as the date changes.
    /// Unknown values fall back to Sunday.
    /// </summary>
    private static DayOfWeek ConvertToDayOfWeek(SchedulerFirstDayOfWeek firstDayOfWeek)
    {
        return firstDayOfWeek switch
        {
            SchedulerFirstDayOfWeek.Sunday => DayOfWeek.Sunday,
            SchedulerFirstDayOfWeek.Monday => DayOfWeek.Monday,
            SchedulerFirstDayOfWeek.CurrentDay => DateTime.Today.DayOfWeek,
            _ => DayOfWeek.Sunday
        };
    }

    /// <summary>
    /// Rebuilds the list from Source. A DataView is read row by row through the view, a DataTable
    /// through all of its rows, and otherwise the bound list element's items are used. Rows that
    /// fail to convert are skipped.
    /// </summary>
    protected void UpdateAppointments()
    {
        // Cleared first, so if an error occurs partway through, the appointments read before it
        // remain and the rest are lost.
        _appointments.Clear();

        try
        {
            // Bestimme die Appointment-Brush einmal am Anfang
            Brush appointmentBrush = null;
            // With no configured color, appointmentBrush stays null and each appointment later
            // draws with _appointmentBrush. An unparsable color gives the appointments a fixed
            // default brush but leaves _appointmentBrush unchanged.
            if (!string.IsNullOrEmpty(Model.AppointmentBackground))
            {
                try
                {
                    appointmentBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.AppointmentBackground));
                    // Setze auch _appointmentBrush für andere Verwendungen
                    _appointmentBrush = appointmentBrush;
                }
                catch
                {
                    // Fallback auf Standard-Farbe
                    appointmentBrush = new SolidColorBrush(Color.FromRgb(100, 255, 218));
                }
            }
            // Prüfe ob Source ein DataTable oder DataView ist
            if (Source is DataView dataView)
            {
                // Enumerating a DataView yields its rows in view order, with the view's filter and
                // sort applied.
                foreach (DataRowView rowView in dataView)
                {
                    var appointment = CreateAppointment(rowView.Row, appointmentBrush);
                    if (appointment != null)
                        _appointments.Add(appointment);
                }
            }
            else if (Source is System.Data.DataTable dataTable)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    var appointment = CreateAppointment(row, appointmentBrush);
                    if (appointment != null)
                        _appointments.Add(appointment);
                }
            }
            else if (_boundListElement != null)
            {
                // Prüfe ob ListElementInfo Items hat
                var items = _boundListElement.Items;
                // A list element with no items adds nothing.
                if (items != null)
                {
                    // Konvertiere ObjectElementInfo zu DataRow-ähnlicher Struktur
                    foreach (var item in items)
                    {
                        var appointment = CreateAppointmentFromObjectElement(item, appointmentBrush);
                        if (appointment != null)
                            _appointments.Add(appointment);
                    }
                }
            }
        }
        catch
        {
            // Bei Fehlern auf Anwendungsebene - einfach ignorieren
        }

        // Skipped before the template is applied, because the grids do not exist yet.
        if (TemplateApplied)
        {
            RefreshView();
        }
    }

    /// <summary>
    /// Converts one DataRow. Both the start and end column names must be set and present in the
    /// table, while the subject column is optional and gives an empty subject when absent. A DBNull
    /// value becomes an empty string and so fails parsing, and any exception returns null.
    /// </summary>
    private CalendarAppointment CreateAppointment(DataRow row, Brush appointmentBrush)
    {
        try
        {
            var startTimeCol = Model.StartTimeColumn;
            var endTimeCol = Model.EndTimeColumn;
            var subjectCol = Model.SubjectColumn;

            if (string.IsNullOrEmpty(startTimeCol) || string.IsNullOrEmpty(endTimeCol))
                return null;

            // Checking Contains first avoids the exception the string indexer throws for unknown
            // column names.
            if (!row.Table.Columns.Contains(startTimeCol) || !row.Table.Columns.Contains(endTimeCol))
                return null;

            var startTimeValue = row[startTimeCol]?.ToString();
            var endTimeValue = row[endTimeCol]?.ToString();
            var subject = row.Table.Columns.Contains(subjectCol) ? (row[subjectCol]?.ToString() ?? string.Empty) : string.Empty;

            var startTime = ParseDateTime(startTimeValue);
            var endTime = ParseDateTime(endTimeValue);

            if (startTime != null && endTime != null)
            {
                return new CalendarAppointment
                {
                    StartTime = startTime.Value,
                    EndTime = endTime.Value,
                    Subject = subject,
                    Background = appointmentBrush
                };
            }
        }
        catch
        {
            // Fehlerbehandlung: Ignoriere Appointment bei Parsing-Fehlern
        }

        return null;
    }

    /// <summary>
    /// Applies the same rules to an ObjectElementInfo, reading each column name from its
    /// Properties. The subject is looked up only when a subject column is configured.
    /// </summary>
    private CalendarAppointment CreateAppointmentFromObjectElement(ObjectElementInfo item, Brush appointmentBrush)
    {
        try
        {
            // Prüfe ob die konfigurierten Spalten in den Properties existieren
            var startTimeCol = Model.StartTimeColumn;
            var endTimeCol = Model.EndTimeColumn;
            var subjectCol = Model.SubjectColumn;

            if (string.IsNullOrEmpty(startTimeCol) || string.IsNullOrEmpty(endTimeCol))
                return null;

            // Properties sind DataElementInfo Objekte, keine DataRows
            var startTimeElement = item.Properties[startTimeCol];
            var endTimeElement = item.Properties[endTimeCol];
            var subjectElement = !string.IsNullOrEmpty(subjectCol) ? item.Properties[subjectCol] : null;

            // A missing start or end element drops the item.
            if (startTimeElement == null || endTimeElement == null)
                return null;

            var startTimeValue = startTimeElement.Value?.ToString();
            var endTimeValue = endTimeElement.Value?.ToString();
            var subject = subjectElement?.Value?.ToString() ?? string.Empty;

            var startTime = ParseDateTime(startTimeValue);
            var endTime = ParseDateTime(endTimeValue);

            if (startTime != null && endTime != null)
            {
                return new CalendarAppointment
                {
                    StartTime = startTime.Value,
                    EndTime = endTime.Value,
                    Subject = subject,
                    Background = appointmentBrush
                };
            }
        }
        catch
        {
            // Fehlerbehandlung: Ignoriere Appointment bei Parsing-Fehlern
        }

        return null;
    }

    /// <summary>
    /// Parse order: the configured exact format, then the fixed list of formats, then invariant
    /// parsing, then the current culture. The first success wins, so an ambiguous string takes the
    /// earliest matching rule, and a dotted date such as 05.03.2024 is read day first. Empty input
    /// gives null.
    /// </summary>
    private DateTime? ParseDateTime(string value)
    {
        if (string.IsNullOrEmpty(value))
            return null;

        // Versuche zuerst das konfigurierte Datumsformat
        var format = Model.DateFormat;
        // The configured format is tried with the invariant culture, so any month or day names in
        // the value must be English.
        if (!string.IsNullOrEmpty(format))
        {
            if (DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
                return result;
        }

        // Verschiedene Datumsformate versuchen
        var formats = new[]
        {
            "dd.MM.yyyy HH:mm",
            "dd.MM.yyyy HH:mm:ss",
            "dd.MM.yyyy",
            "yyyy-MM-dd HH:mm:ss",
            "yyyy-MM-dd HH:mm",
            "yyyy-MM-dd",
            "MM/dd/yyyy HH:mm:ss",
            "MM/dd/yyyy HH:mm",
            "MM/dd/yyyy"
        };

        // TryParseExact needs the whole string to match, so a value with seconds passes over the
        // formats that lack them.
        foreach (var fallbackFormat in formats)
        {
            if (DateTime.TryParseExact(value, fallbackFormat, CultureInfo.InvariantCulture,
                DateTimeStyles.None, out DateTime fallbackResult))
            {
                return fallbackResult;
            }
        }

        // Dann den Standard-Parser
        if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime standardResult))
            return standardResult;

        // Als letztes versuchen mit aktueller Culture
        if (DateTime.TryParse(value, CultureInfo.CurrentCulture,
            DateTimeStyles.None, out DateTime cultureResult))
        {
            return cultureResult;
        }

        return null;
    }

    /// <summary>
    /// Copies Model.ViewType to the dependency property and tells the designer that the display
    /// name may have changed.
    /// </summary>
    protected void UpdateViewType()
    {
        ViewType = Model.ViewType;
        ContainingDesigner.RaiseDisplayNameChangedEvent(this);
    }

    /// <summary>
    /// Parses the model color with ColorConverter, which accepts named colors and hex strings.
    /// Empty or unparsable input restores the default line color. The button borders are then
    /// recomputed from the result.
    /// </summary>
    protected void UpdateLineColor()
    {
        if (!string.IsNullOrEmpty(Model.LineColor))
        {
            try
            {
                _lineBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.LineColor));
            }
            catch
            {
                _lineBrush = new SolidColorBrush(Color.FromRgb(42, 100, 115));
            }
        }
        else
        {
            _lineBrush = new SolidColorBrush(Color.FromRgb(42, 100, 115));
        }

        // Rahmen-Farben der Buttons aktualisieren
        UpdateButtonBorders();
    }

    /// <summary>
    /// Uses the line color at alpha 128, about half opacity, for the navigation button borders.
    /// Brushes of any other type leave the borders as they are.
    /// </summary>
    private void UpdateButtonBorders()
    {
        // Konvertiere die Linienfarbe in eine halbtransparente Version
        if (_lineBrush is SolidColorBrush solidBrush)
        {
            var color = solidBrush.Color;
            var semiTransparentBrush = new SolidColorBrush(Color.FromArgb(128, color.R, color.G, color.B));

            // Rahmen-Farben der Buttons setzen
            if (_prevButtonBorder != null)
                _prevButtonBorder.BorderBrush = semiTransparentBrush;
            if (_todayButtonBorder != null)
                _todayButtonBorder.BorderBrush = semiTransparentBrush;
            if (_nextButtonBorder != null)
                _nextButtonBorder.BorderBrush = semiTransparentBrush;
        }
    }

    /// <summary>
    /// Empty or unparsable input gives white cells.
    /// </summary>
    protected void UpdateCellBackground()
    {
        if (!string.IsNullOrEmpty(Model.CellBackground))
        {
            try
            {
                _backgroundBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.CellBackground));
            }
            catch
            {
                _backgroundBrush = Brushes.White;
            }
        }
        else
        {
            _backgroundBrush = Brushes.White;
        }
    }

    /// <summary>
    /// Besides caching the brush for the day header cells, paints the template's header grid right
    /// away, since RefreshView never rebuilds that grid.
    /// </summary>
    protected void UpdateHeaderBackground()
    {
        if (!string.IsNullOrEmpty(Model.HeaderBackground))
        {
            try
            {
                _headerBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.HeaderBackground));
            }
            catch
            {
                _headerBrush = new SolidColorBrush(Color.FromRgb(42, 100, 115));
            }
        }
        else
        {
            _headerBrush = new SolidColorBrush(Color.FromRgb(42, 100, 115));
        }

        // Immediately update the header grid background
        var headerBorder = GetTemplateChild("PART_HeaderGrid") as Grid;
        if (headerBorder != null)
        {
            headerBorder.Background = _headerBrush;
        }
    }

    /// <summary>
    /// Background of the hour labels in the day and week views, with the same fallback as the
    /// header.
    /// </summary>
    protected void UpdateTimeColumnBackground()
    {
        if (!string.IsNullOrEmpty(Model.TimeColumnBackground))
        {
            try
            {
                _timeColumnBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(Model.TimeColumnBackground));
            }
            catch
            {
                _timeColumnBrush = new SolidColorBrush(Color.FromRgb(42, 100, 115));
            }
        }
        else
        {
            _timeColumnBrush = new SolidColorBrush(Color.FromRgb(42, 100, 115));
        }
    }

    /// <summary>
    /// Only empties both grids. The rebuild comes from the RefreshView that each caller runs
    /// afterwards.
    /// </summary>
    protected void UpdateFirstDayOfWeek()
    {
        // Clear and rebuild day headers immediately
        if (_dayHeadersGrid != null)
        {
            _dayHeadersGrid.Children.Clear();
            _dayHeadersGrid.ColumnDefinitions.Clear();
        }

        // Clear and rebuild calendar grid immediately
        if (_calendarGrid != null)
        {
            _calendarGrid.Children.Clear();
            _calendarGrid.RowDefinitions.Clear();
            _calendarGrid.ColumnDefinitions.Clear();
        }
    }

    /// <summary>
    /// Registers a handler for each of the six font names, and a change to any of them reapplies
    /// all fonts. OnUnloaded unregisters the same six.
    /// </summary>
    protected void UpdateStyle()
    {
        RegisterControlWithFontChanges("Font", Model.Font, (style) =>
        {
            ApplyFonts();
        });

        RegisterControlWithFontChanges("DayHeaderFont", Model.DayHeaderFont, (style) =>
        {
            ApplyFonts();
        });

        RegisterControlWithFontChanges("DayFont", Model.DayFont, (style) =>
        {
            ApplyFonts();
        });

        RegisterControlWithFontChanges("HeaderFont", Model.HeaderFont, (style) =>
        {
            ApplyFonts();
        });

        RegisterControlWithFontChanges("TimeFont", Model.TimeFont, (style) =>
        {
            ApplyFonts();
        });

        RegisterControlWithFontChanges("AppointmentFont", Model.AppointmentFont, (style) =>
        {
            ApplyFonts();
        });
    }

    /// <summary>
    /// Reacts only when the changed style is one of the six fonts in use, and reapplies all of them
    /// because one style name can fill several roles.
    /// </summary>
    public override void UpdateFont(StyleInfo style)
    {
        if (style.Name == Model.Font || style.Name == Model.DayFont ||
            style.Name == Model.DayHeaderFont || style.Name == Model.HeaderFont ||
            style.Name == Model.TimeFont || style.Name == Model.AppointmentFont)
        {
            ApplyFonts();
        }
    }

    /// <summary>
    /// The header style goes to the title and the three buttons, the day-header strip gets
    /// DayHeaderFont and the body is styled by tag. A font name with no style leaves its elements
    /// as they are.
    /// </summary>
    private void ApplyFonts()
    {
        if (!TemplateApplied)
            return;

        // Header-Schriftart anwenden
        var headerStyle = GetFontStyle(Model.HeaderFont);
        if (headerStyle != null)
        {
            if (_headerText != null)
                SetFontStyle(_headerText, headerStyle);
            if (_prevButton != null)
                SetFontStyle(_prevButton, headerStyle);
            if (_nextButton != null)
                SetFontStyle(_nextButton, headerStyle);
            if (_todayButton != null)
                SetFontStyle(_todayButton, headerStyle);
        }

        // Tagesüberschriften-Schriftart anwenden
        if (_dayHeadersGrid != null)
        {
            ApplyFontToChildren(_dayHeadersGrid, Model.DayHeaderFont);
        }

        // Alle TextBlocks im Kalender laden und passende Schriftart anwenden
        if (_calendarGrid != null)
        {
            ApplyFontsToCalendarGrid();
        }
    }

    /// <summary>
    /// Walks the visual tree depth first and applies one style to every TextBlock, including
    /// TextBlock content of buttons and other content controls. It returns at once when the style
    /// cannot be found.
    /// </summary>
    private void ApplyFontToChildren(DependencyObject parent, string fontName)
    {
        if (parent == null)
            return;

        var fontStyle = GetFontStyle(fontName);
        if (fontStyle == null)
            return;

        int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < childrenCount; i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is TextBlock textBlock)
            {
                SetFontStyle(textBlock, fontStyle);
            }
            else if (child is ContentControl contentControl)
            {
                if (contentControl.Content is TextBlock innerText)
                {
                    SetFontStyle(innerText, fontStyle);
                }
            }

            // Rekursiv durch alle Kinder iterieren
            ApplyFontToChildren(child, fontName);
        }
    }

    private void ApplyFontsToCalendarGrid()
    {
        ApplyFontsToElement(_calendarGrid);
    }

    /// <summary>
    /// Walks the body's visual tree and picks a style for each TextBlock by its Tag: time labels,
    /// appointment subjects, day numbers, today's number and the "more" line. Model.Font is the
    /// fallback for untagged text and for day numbers when DayFont has no style. The four styles
    /// are looked up again at every level of the recursion.
    /// </summary>
    private void ApplyFontsToElement(DependencyObject parent)
    {
        if (parent == null)
            return;

        var headerFontStyle = GetFontStyle(Model.Font);
        var timeFontStyle = GetFontStyle(Model.TimeFont);
        var appointmentFontStyle = GetFontStyle(Model.AppointmentFont);
        var dayFontStyle = GetFontStyle(Model.DayFont);

        int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < childrenCount; i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);

            if (child is TextBlock textBlock)
            {
                var tag = textBlock.Tag as string;

                switch (tag)
                {
                    // Zeitspalte
                    case "time":
                        if (timeFontStyle != null)
                        {
                            SetFontStyle(textBlock, timeFontStyle);
                        }
                        break;

                    // Termine in der Kalenderansicht
                    case "appointment":
                        if (appointmentFontStyle != null)
                        {
                            SetFontStyle(textBlock, appointmentFontStyle);
                        }
                        break;

                    // Tageszahl (normale Tage)
                    case "day":
                        if (dayFontStyle != null)
                        {
                            SetFontStyle(textBlock, dayFontStyle);
                        }
                        else if (headerFontStyle != null)
                        {
                            SetFontStyle(textBlock, headerFontStyle);
                        }
                        break;

                    // Heutiger Tag (hat den Akzentton)
                    case "today":
                        // Today's number is also set to white after any style, so it stays
                        // readable on the accent badge from CreateMonthDayCell whatever foreground
                        // the style sets.
                        if (dayFontStyle != null)
                        {
                            SetFontStyle(textBlock, dayFontStyle);
                        }
                        else if (headerFontStyle != null)
                        {
                            SetFontStyle(textBlock, headerFontStyle);
                        }
                        // Hintergrund ist akzentfarben, also Text bleibt weiß
                        textBlock.Foreground = System.Windows.Media.Brushes.White;
                        break;

                    // "+ X more" Text
                    case "more":
                        if (headerFontStyle != null)
                        {
                            SetFontStyle(textBlock, headerFontStyle);
                        }
                        break;

                    // Alle anderen = Header-Schriftart (als Fallback)
                    default:
                        if (headerFontStyle != null)
                        {
                            SetFontStyle(textBlock, headerFontStyle);
                        }
                        break;
                }
            }
            else if (child is ContentControl contentControl)
            {
                if (contentControl.Content is TextBlock innerText)
                {
                    if (headerFontStyle != null)
                    {
                        SetFontStyle(innerText, headerFontStyle);
                    }
                }
            }

            // Rekursiv durch alle Kinder iterieren
            ApplyFontsToElement(child);
        }
    }

    /// <summary>
    /// Holds one parsed appointment. A null Background means it is drawn with the control's current
    /// appointment brush.
    /// </summary>
    internal class CalendarAppointment
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Subject { get; set; }
        public Brush Background { get; set; }
    }
}
