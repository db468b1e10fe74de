/*
 * Draws a horizontal timeline bar inside an ExtendedGrid from a bound ObjectElementCollection.
 * Each row becomes a coloured column whose star width is its share of the whole, with optional
 * captions in a second grid row. Every trigger funnels into UpdateSource: a Source change, the
 * collection's Changed event, template initialization, UpdateVisual and an optional
 * DispatcherTimer. UpdateSource clears the grid and then calls either BuildTimelineGrid or
 * SetGridToNonDataState, which shows an image and a message. In Duration mode the column weights
 * are integers read from the rows; in Timestamp mode they are the seconds between sorted
 * timestamps, optionally clipped to start and end limits and extended with a current-time marker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Newtonsoft.Json;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime.Controls
{
    public partial class ObdenixTimelineGrid : ObdenixControl<ExtendedGrid>
    {
        /// <summary>
        /// Source is the only property here with a change callback. Changing any of the others does
        /// not rebuild the grid by itself; it takes effect on the next UpdateSource call.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(IEnumerable), typeof(ObdenixTimelineGrid), new PropertyMetadata(null, new PropertyChangedCallback(OnSourcePropertyChanged)));
        /// <summary>
        /// Used as the Margin of each caption TextBlock, so it also widens the text that
        /// HideLabelWithoutEnoughSpace measures.
        /// </summary>
        public static readonly DependencyProperty CellPaddingProperty = DependencyProperty.Register("CellPadding", typeof(Thickness), typeof(ObdenixTimelineGrid), new PropertyMetadata(new Thickness(10d, 5d, 10d, 5d)));
        public static readonly DependencyProperty ShowLabelProperty = DependencyProperty.Register("ShowLabel", typeof(bool), typeof(ObdenixTimelineGrid), new PropertyMetadata(true));
        /// <summary>
        /// Paints the background border under the bars, so any column with no segment border, or
        /// with a transparent one, shows this colour. In Timestamp mode its string form also
        /// becomes the colour of the current-time marker row.
        /// </summary>
        public static readonly DependencyProperty EmptyColorProperty = DependencyProperty.Register("EmptyColor", typeof(SolidColorBrush), typeof(ObdenixTimelineGrid), new PropertyMetadata(Brushes.LightGray));
        public static readonly DependencyProperty EmptyStateBackgroundProperty = DependencyProperty.Register("EmptyStateBackground", typeof(SolidColorBrush), typeof(ObdenixTimelineGrid), new PropertyMetadata(Brushes.LightGray));
        public static readonly DependencyProperty EmptyStateForegroundProperty = DependencyProperty.Register("EmptyStateForeground", typeof(SolidColorBrush), typeof(ObdenixTimelineGrid), new PropertyMetadata(Brushes.Black));
        public static readonly DependencyProperty LabelOrientationProperty = DependencyProperty.Register("LabelOrientation", typeof(TimelineLabelOrientation), typeof(ObdenixTimelineGrid), new PropertyMetadata(TimelineLabelOrientation.Horizontal));
        public static readonly DependencyProperty ShowCurrentTimeProperty = DependencyProperty.Register("ShowCurrentTime", typeof(bool), typeof(ObdenixTimelineGrid), new PropertyMetadata(false));
        /// <summary>
        /// Names the TimeElement, looked up by Name among the viewer's data elements, that supplies
        /// the current time when ShowCurrentTime is set.
        /// </summary>
        public static readonly DependencyProperty TimeSourceProperty = DependencyProperty.Register("TimeSource", typeof(string), typeof(ObdenixTimelineGrid), new PropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty LabelAlignmentProperty = DependencyProperty.Register("LabelAlignment", typeof(TimelineLabelAlignment), typeof(ObdenixTimelineGrid), new PropertyMetadata(TimelineLabelAlignment.Left));
        public static readonly DependencyProperty FontProperty = DependencyProperty.Register("Font", typeof(string), typeof(ObdenixTimelineGrid), new PropertyMetadata((PropertyChangedCallback)null));
        /// <summary>
        /// JSON array of TimelineGridValueToColorMapping objects, deserialized on every rebuild. A
        /// row's colour value is compared case-insensitively with each DataValue and replaced by
        /// the matching Color; when several entries match, the last one wins.
        /// </summary>
        public static readonly DependencyProperty ValueToColorMappingProperty = DependencyProperty.Register("ValueToColorMapping", typeof(string), typeof(ObdenixTimelineGrid), new PropertyMetadata(string.Empty));
        /// <summary>
        /// Used by AddBorderToGrid when a segment has no colour, and when its colour cannot be
        /// converted.
        /// </summary>
        public static readonly DependencyProperty MappingFallbackColorProperty = DependencyProperty.Register("MappingFallbackColor", typeof(SolidColorBrush), typeof(ObdenixTimelineGrid), new PropertyMetadata(Brushes.White));
        /// <summary>
        /// Selects how the ColumnNameDuration column is read: as an integer weight (Duration) or as
        /// a timestamp in DataFormat (Timestamp).
        /// </summary>
        public static readonly DependencyProperty InputTypeProperty = DependencyProperty.Register("InputType", typeof(TimelineType), typeof(ObdenixTimelineGrid), new PropertyMetadata(TimelineType.Duration));
        /// <summary>
        /// An exact DateTime format used with the invariant culture to parse row timestamps,
        /// StartLimit and EndLimit. The current time is also formatted with it, so the marker row
        /// parses back like the real rows.
        /// </summary>
        public static readonly DependencyProperty DataFormatProperty = DependencyProperty.Register("DataFormat", typeof(string), typeof(ObdenixTimelineGrid));
        /// <summary>
        /// Format for timestamp captions only; parsing always uses DataFormat.
        /// </summary>
        public static readonly DependencyProperty VisualFormatProperty = DependencyProperty.Register("VisualFormat", typeof(string), typeof(ObdenixTimelineGrid));
        /// <summary>
        /// When set, timestamps at or before StartLimit and at or after EndLimit are taken out of
        /// the entries, and the bar spans exactly from StartLimit to EndLimit.
        /// </summary>
        public static readonly DependencyProperty LimitTimelineProperty = DependencyProperty.Register("LimitTimeline", typeof(bool), typeof(ObdenixTimelineGrid));
        public static readonly DependencyProperty StartLimitProperty = DependencyProperty.Register("StartLimit", typeof(string), typeof(ObdenixTimelineGrid));
        public static readonly DependencyProperty EndLimitProperty = DependencyProperty.Register("EndLimit", typeof(string), typeof(ObdenixTimelineGrid));
        /// <summary>
        /// Becomes the CornerRadius of the background border, which also serves as the opacity mask
        /// of the bar grid, so the coloured segments are clipped to the same rounded outline.
        /// </summary>
        public static readonly DependencyProperty BorderRadiusProperty = DependencyProperty.Register("BorderRadius", typeof(int), typeof(ObdenixTimelineGrid));
        /// <summary>
        /// In Timestamp mode this column holds the timestamp text, not a duration.
        /// </summary>
        public static readonly DependencyProperty ColumnNameDurationProperty = DependencyProperty.Register("ColumnNameDuration", typeof(string), typeof(ObdenixTimelineGrid), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty ColumnNameCaptionProperty = DependencyProperty.Register("ColumnNameCaption", typeof(string), typeof(ObdenixTimelineGrid), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty ColumnNameColorProperty = DependencyProperty.Register("ColumnNameColor", typeof(string), typeof(ObdenixTimelineGrid), new PropertyMetadata(string.Empty));
        /// <summary>
        /// Refresh interval in whole seconds. It is read once in InitializeTemplate, and only
        /// values above zero start the timer.
        /// </summary>
        public static readonly DependencyProperty RefreshTimeProperty = DependencyProperty.Register("RefreshTime", typeof(int), typeof(ObdenixTimelineGrid), new PropertyMetadata(0));

        /// <summary>
        /// Created in InitializeTemplate only when RefreshTime is positive; stopped, detached and
        /// cleared in OnUnloaded.
        /// </summary>
        private DispatcherTimer _timer;

        public ObdenixTimelineGrid()
        {
            DefaultStyleKey = typeof(ObdenixTimelineGrid);
            // These local values replace the empty-string metadata defaults, and as local values
            // they take precedence over style setters.
            ColumnNameCaption = "Caption";
            ColumnNameColor = "Color";
            ColumnNameDuration = "Duration";
        }

        public IEnumerable Source
        {
            get { return (IEnumerable)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public Thickness CellPadding
        {
            get { return (Thickness)GetValue(CellPaddingProperty); }
            set { SetValue(CellPaddingProperty, value); }
        }

        public bool ShowLabel
        {
            get { return (bool)GetValue(ShowLabelProperty); }
            set { SetValue(ShowLabelProperty, value); }
        }

        public SolidColorBrush EmptyColor
        {
            get { return (SolidColorBrush)GetValue(EmptyColorProperty); }
            set { SetValue(EmptyColorProperty, value); }
        }

        public SolidColorBrush EmptyStateBackground
        {
            get { return (SolidColorBrush)GetValue(EmptyStateBackgroundProperty); }
            set { SetValue(EmptyStateBackgroundProperty, value); }
        }

        public SolidColorBrush EmptyStateForeground
        {
            get { return (SolidColorBrush)GetValue(EmptyStateForegroundProperty); }
            set { SetValue(EmptyStateForegroundProperty, value); }
        }

        public TimelineLabelOrientation LabelOrientation
        {
            get { return (TimelineLabelOrientation)GetValue(LabelOrientationProperty); }
            set { SetValue(LabelOrientationProperty, value); }
        }

        public bool ShowCurrentTime
        {
            get { return (bool)GetValue(ShowCurrentTimeProperty); }
            set { SetValue(ShowCurrentTimeProperty, value); }
        }

        public string TimeSource
        {
            get { return (string)GetValue(TimeSourceProperty); }
            set { SetValue(TimeSourceProperty, value); }
        }

        public TimelineLabelAlignment LabelAlignment
        {
            get { return (TimelineLabelAlignment)GetValue(LabelAlignmentProperty); }
            set { SetValue(LabelAlignmentProperty, value); }
        }

        public string Font
        {
            get { return (string)GetValue(FontProperty); }
            set { SetValue(FontProperty, value); }
        }

        public string ValueToColorMapping
        {
            get { return (string)GetValue(ValueToColorMappingProperty); }
            set { SetValue(ValueToColorMappingProperty, value); }
        }

        public SolidColorBrush MappingFallbackColor
        {
            get { return (SolidColorBrush)GetValue(MappingFallbackColorProperty); }
            set { SetValue(MappingFallbackColorProperty, value); }
        }

        public TimelineType InputType
        {
            get { return (TimelineType)GetValue(InputTypeProperty); }
            set { SetValue(InputTypeProperty, value); }
        }

        public string DataFormat
        {
            get { return (string)GetValue(DataFormatProperty); }
            set { SetValue(DataFormatProperty, value); }
        }

        public string VisualFormat
        {
            get { return (string)GetValue(VisualFormatProperty); }
            set { SetValue(VisualFormatProperty, value); }
        }

        public bool LimitTimeline
        {
            get { return (bool)GetValue(LimitTimelineProperty); }
            set { SetValue(LimitTimelineProperty, value); }
        }

        public string StartLimit
        {
            get { return (string)GetValue(StartLimitProperty); }
            set { SetValue(StartLimitProperty, value); }
        }

        public string EndLimit
        {
            get { return (string)GetValue(EndLimitProperty); }
            set { SetValue(EndLimitProperty, value); }
        }

        public int BorderRadius
        {
            get { return (int)GetValue(BorderRadiusProperty); }
            set { SetValue(BorderRadiusProperty, value); }
        }

        public string ColumnNameDuration
        {
            get { return (string)GetValue(ColumnNameDurationProperty); }
            set { SetValue(ColumnNameDurationProperty, value); }
        }

        public string ColumnNameCaption
        {
            get { return (string)GetValue(ColumnNameCaptionProperty); }
            set { SetValue(ColumnNameCaptionProperty, value); }
        }

        public string ColumnNameColor
        {
            get { return (string)GetValue(ColumnNameColorProperty); }
            set { SetValue(ColumnNameColorProperty, value); }
        }

        public int RefreshTime
        {
            get { return (int)GetValue(RefreshTimeProperty); }
            set { SetValue(RefreshTimeProperty, value); }
        }

        /// <summary>
        /// Static dependency-property callback that forwards to the instance so that subclasses can
        /// override OnSourceChanged.
        /// </summary>
        private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ObdenixTimelineGrid)d).OnSourceChanged(e.OldValue, e.NewValue);
        }

        protected virtual void OnSourceChanged(object oldValue, object newValue)
        {
            // Before the template is applied there is no BaseControl to fill; InitializeTemplate
            // builds the grid once it exists.
            if (TemplateApplied)
            {
                UpdateSource(newValue);
            }

            // The Changed handler moves from the old collection to the new one, so edits made
            // inside the bound collection also trigger a rebuild, not just replacing the
            // reference.
            if (oldValue is ObjectElementCollection oldCollection)
            {
                oldCollection.Changed -= OnCollectionChanged;
            }

            if (newValue is ObjectElementCollection newCollection)
            {
                newCollection.Changed += OnCollectionChanged;
            }
        }

        private void OnCollectionChanged(object sender, EventArgs e)
        {
            try
            {
                // Only ObjectElementCollection senders are handled; any other sender is ignored.
                ObjectElementCollection collection = sender as ObjectElementCollection;
                if (collection == null)
                {
                    return;
                }

                if (TemplateApplied)
                {
                    // The rebuild is handed to DispatcherHelper.Run instead of being done inline
                    // inside the Changed event.
                    DispatcherHelper.Run(new Action(() => UpdateSource(collection)));
                }
            }
            catch
            {
                // Any exception here is swallowed and only a fixed message is logged; the
                // exception details are not recorded.
                Log.Error("Data refresh on collection change failed.");
            }
        }

        protected override void InitializeTemplate()
        {
            base.InitializeTemplate();
            // First build after the template exists; any earlier Source change skipped
            // UpdateSource because TemplateApplied was false.
            RefreshView();

            if (RefreshTime > 0)
            {
                _timer = new DispatcherTimer();
                _timer.Tick += OnTimerTick;
                // RefreshTime is taken as seconds, for example 30 gives a tick every 30 seconds,
                // and each tick rebuilds the whole grid from Source.
                _timer.Interval = new TimeSpan(0, 0, RefreshTime);
                _timer.Start();
            }
        }

        private void OnTimerTick(object sender, object e)
        {
            RefreshView();
        }

        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Stopping and detaching the timer ends the periodic rebuilds; a new timer is created
            // only when InitializeTemplate runs again.
            base.OnUnloaded(sender, e);

            if (_timer != null)
            {
                _timer.Stop();
                _timer.Tick -= OnTimerTick;
                _timer = null;
            }
        }

        private void RefreshView()
        {
            UpdateSource(Source);
        }

        protected override void UpdateVisual()
        {
            base.UpdateVisual();
            // Rebuilds from the current Source value, not from a value passed in.
            UpdateSource(Source);
        }

        protected void UpdateSource(object source)
        {
            // Old content is removed first; whichever branch follows puts the new content back
            // into BaseControl.
            if (BaseControl.Children.Count > 0)
            {
                BaseControl.Children.Clear();
            }

            // The binding itself is required, not only a value: its path is used below to look up
            // the list element in the screen's data context, so a Source set directly without a
            // binding shows the empty state.
            BindingExpression bindingExpression = GetBindingExpression(SourceProperty);
            if (source == null || bindingExpression == null)
            {
                SetGridToNonDataState("No data source defined");
                return;
            }

            if (source != null && !(source is ObjectElementCollection))
            {
                SetGridToNonDataState("Data source is not valid.");
                return;
            }

            try
            {
                // Resolves the bound path against the current page's screen data context.
                string path = bindingExpression.ParentBinding.Path.Path;
                ListElement listElement = RuntimePage.Current.GetScreensDataContext()[path] as ListElement;

                // Starts from an empty mapping so that, when no JSON is configured, colour values
                // go to ColorHelper unchanged.
                ObservableCollection<TimelineGridValueToColorMapping> valueToColorMapping = new ObservableCollection<TimelineGridValueToColorMapping>();
                if (!string.IsNullOrWhiteSpace(ValueToColorMapping))
                {
                    valueToColorMapping = JsonConvert.DeserializeObject<ObservableCollection<TimelineGridValueToColorMapping>>(ValueToColorMapping);
                }

                BuildTimelineGrid(listElement, source as ObjectElementCollection, valueToColorMapping);
            }
            catch (Exception ex)
            {
                Log.Error("An error occured while building the timeline grid: " + ex);
            }
        }

        /// <summary>
        /// Adds one coloured segment to row 0 of the bar grid. The colour string is either a mapped
        /// Color or the raw row value, and ColorHelper receives MappingFallbackColor as its
        /// fallback.
        /// </summary>
        private void AddBorderToGrid(ExtendedGrid timelineGrid, int columnIndex, string color)
        {
            Border border = new Border();

            try
            {
                if (!StringExtensions.IsNullOrEmpty(color))
                {
                    border.Background = new SolidColorBrush(ColorHelper.ConvertFromString(color, MappingFallbackColor.Color));
                }
                else
                {
                    border.Background = MappingFallbackColor;
                }
            }
            catch
            {
                border.Background = MappingFallbackColor;
            }

            Grid.SetColumn(border, columnIndex);
            Grid.SetRow(border, 0);
            timelineGrid.Children.Add(border);
        }

        /// <summary>
        /// Places a caption for the given column. With VerticalCenter it goes inside that column's
        /// segment border in the bar grid; otherwise it goes into a per-column Grid in the labels
        /// row. A column can hold two captions, such as a left-aligned start and a right-aligned
        /// end, which overlap in the same cell and are separated only by HorizontalAlignment.
        /// </summary>
        private void AddLabelToGrid(ExtendedGrid timelineGrid, ExtendedGrid labelsGrid, int columnIndex, string caption, TimelineLabelAlignment labelAlignment, TimelineLabelOrientation labelOrientation)
        {
            ScreenView screen = this.GetParent<ScreenView>();
            Border captionBorder = new Border();
            TextBlock captionText = new TextBlock
            {
                Text = caption,
                Margin = CellPadding,
                Style = screen.Styles.First(style => style.Name == (screen.Styles.Any(s => s.Name == Font) ? Font : "default")).Style
            };
            captionBorder.Child = captionText;

            // Rotated turns the text by 45 degrees; Vertical and VerticalCenter both turn it by 90
            // degrees and differ only in vertical placement. LayoutTransform is used so that
            // layout measures the rotated extent.
            switch (labelOrientation)
            {
                case TimelineLabelOrientation.Horizontal:
                    captionBorder.VerticalAlignment = VerticalAlignment.Top;
                    captionBorder.Child = captionText;
                    break;
                case TimelineLabelOrientation.Rotated:
                {
                    captionBorder.VerticalAlignment = VerticalAlignment.Top;
                    RotateTransform rotateTransform = new RotateTransform(45d);
                    TransformGroup transformGroup = new TransformGroup();
                    transformGroup.Children.Add(rotateTransform);
                    captionText.LayoutTransform = transformGroup;
                    captionBorder.Child = captionText;
                    break;
                }
                case TimelineLabelOrientation.Vertical:
                {
                    captionBorder.VerticalAlignment = VerticalAlignment.Top;
                    RotateTransform rotateTransform = new RotateTransform(90d);
                    TransformGroup transformGroup = new TransformGroup();
                    transformGroup.Children.Add(rotateTransform);
                    captionText.LayoutTransform = transformGroup;
                    captionBorder.Child = captionText;
                    break;
                }
                case TimelineLabelOrientation.VerticalCenter:
                {
                    captionBorder.VerticalAlignment = VerticalAlignment.Center;
                    RotateTransform rotateTransform = new RotateTransform(90d);
                    TransformGroup transformGroup = new TransformGroup();
                    transformGroup.Children.Add(rotateTransform);
                    captionText.LayoutTransform = transformGroup;
                    captionBorder.Child = captionText;
                    break;
                }
            }

            // Timestamp mode always passes Left or Right here; only Duration mode passes the
            // LabelAlignment property, so Center can appear only there.
            switch (labelAlignment)
            {
                case TimelineLabelAlignment.Center:
                    captionBorder.HorizontalAlignment = HorizontalAlignment.Center;
                    break;
                case TimelineLabelAlignment.Left:
                    captionBorder.HorizontalAlignment = HorizontalAlignment.Left;
                    break;
                case TimelineLabelAlignment.Right:
                    captionBorder.HorizontalAlignment = HorizontalAlignment.Right;
                    break;
            }

            Grid.SetRow(captionBorder, 0);
            // Visibility is decided after layout, because the decision needs actual widths. Each
            // size change re-checks the caption's parent grid.
            captionBorder.SizeChanged += (sender, e) =>
            {
                HideLabelWithoutEnoughSpace(sender as Border);
            };

            if (labelOrientation == TimelineLabelOrientation.VerticalCenter)
            {
                Border columnBorder = null;
                Grid captionGrid;

                // The loop does not break, so if several borders share the column, the last one
                // wins.
                foreach (object child in timelineGrid.Children)
                {
                    Border border = child as Border;
                    if (Grid.GetColumn(border) == columnIndex)
                    {
                        columnBorder = border;
                    }
                }

                // A column without a segment border, such as the start limit's with nothing
                // before it, has no block to hold a centred caption, so it gets none, as in the
                // Designer.
                if (columnBorder == null)
                {
                    return;
                }

                // The first centred caption in a column creates the inner Grid that holds the
                // column's captions; later ones reuse it.
                if (columnBorder.Child == null)
                {
                    captionGrid = new Grid();
                    Grid.SetColumn(captionGrid, columnIndex);
                    Grid.SetColumn(captionBorder, 0);
                    columnBorder.Child = captionGrid;
                }
                else
                {
                    captionGrid = columnBorder.Child as Grid;
                }

                // Removing and re-adding the border puts it at the end of the bar grid's Children
                // after its content changed.
                timelineGrid.Children.Remove(columnBorder);
                captionGrid.Children.Add(captionBorder);
                columnBorder.Child = captionGrid;
                timelineGrid.Children.Add(columnBorder);
                return;
            }

            Grid labelGrid = null;
            // Finds an existing caption holder for the column; again the last match wins.
            foreach (object child in labelsGrid.Children)
            {
                Grid grid = child as Grid;
                if (Grid.GetColumn(grid) == columnIndex)
                {
                    labelGrid = grid;
                }
            }

            if (labelGrid == null)
            {
                Grid newLabelGrid = new Grid();
                Grid.SetColumn(newLabelGrid, columnIndex);
                Grid.SetColumn(captionBorder, 0);
                labelGrid = newLabelGrid;
            }
            else
            {
                // An existing holder is taken out and added back below with the new caption, so
                // each column keeps a single holder in the labels grid.
                labelsGrid.Children.Remove(labelGrid);
            }

            labelGrid.Children.Add(captionBorder);
            labelsGrid.Children.Add(labelGrid);
        }

        /// <summary>
        /// Decides which rows become columns and computes their weights into a star-size string
        /// such as "200*,1000*". It then creates three children of BaseControl, all sharing column
        /// 0: the background border and the bar grid in row 0, and the labels grid in row 1. Both
        /// inner grids use the same column string, so captions line up with segments. The
        /// listElement parameter is not read here.
        /// </summary>
        private void BuildTimelineGrid(ListElement listElement, ObjectElementCollection source, ObservableCollection<TimelineGridValueToColorMapping> valueToColorMapping)
        {
            string columnDefinitions = string.Empty;

            if (source.Count == 0)
            {
                SetGridToNonDataState("No proper data available");
                return;
            }

            // Only the first row is checked for the colour and caption columns; the other rows are
            // assumed to have the same shape.
            if (source[0].Properties[ColumnNameColor] == null)
            {
                SetGridToNonDataState("Please provide a proper color mapping");
                return;
            }

            if (source[0].Properties[ColumnNameCaption] == null && InputType == TimelineType.Duration)
            {
                SetGridToNonDataState("Please provide proper column names");
                return;
            }

            int totalWeight = 0;
            List<ObjectElement> beforeLimit = new List<ObjectElement>();
            List<ObjectElement> afterLimit = new List<ObjectElement>();
            List<ObjectElement> entries = new List<ObjectElement>();

            if (InputType == TimelineType.Duration)
            {
                // Rows whose duration is not an integer are dropped. The loop below applies the
                // same test, so entries and columns stay one-to-one; for example durations 5, "x"
                // and 3 give two entries and "5*,3*,".
                entries = source.ToList<ObjectElement>().Where(element => int.TryParse(element.Properties[ColumnNameDuration].Value.ToString(), out _)).ToList();
                foreach (ObjectElement element in source)
                {
                    if (int.TryParse(element.Properties[ColumnNameDuration].Value.ToString(), out int duration))
                    {
                        columnDefinitions += $"{duration}*,";
                        totalWeight += duration;
                    }
                }
            }
            else if (InputType == TimelineType.Timestamp)
            {
                DateTime currentTime = default(DateTime);
                string currentTimeData = string.Empty;
                string currentTimeCaption = string.Empty;

                if (ShowCurrentTime)
                {
                    // Any exception while finding the time source, including a failed cast or
                    // lookup, is reported as a format mismatch message, and the grid shows the
                    // empty state.
                    try
                    {
                        TimeElement timeElement = RuntimePage.Current.ViewerEngine.Obdenix.Data.Elements.FirstOrDefault<DataElement>(element => element.Name == TimeSource) as TimeElement;
                        if (timeElement == null)
                        {
                            SetGridToNonDataState("Please provide a proper time source.");
                            return;
                        }

                        currentTime = timeElement.Time;
                    }
                    catch (Exception)
                    {
                        SetGridToNonDataState("Please make sure the time source date format matches the timeline format.");
                        return;
                    }

                    currentTimeData = currentTime.ToString(DataFormat);
                    currentTimeCaption = currentTime.ToString(VisualFormat);
                }

                if (LimitTimeline)
                {
                    // The limits are parsed with DataFormat as well, so they must use the same
                    // format as the row timestamps.
                    DateTime startLimit = DateTime.ParseExact(StartLimit, DataFormat, CultureInfo.InvariantCulture);
                    DateTime endLimit = DateTime.ParseExact(EndLimit, DataFormat, CultureInfo.InvariantCulture);

                    foreach (ObjectElement element in source)
                    {
                        DateTime timestamp = DateTime.ParseExact(element.Properties[ColumnNameDuration].Value.ToString(), DataFormat, CultureInfo.InvariantCulture);
                        // Boundaries are inclusive on both sides. With limits 08:00 and 16:00,
                        // rows at 07:30 and 08:00 go before, 16:00 goes after, and only rows
                        // strictly between stay as entries.
                        if (timestamp <= startLimit)
                        {
                            beforeLimit.Add(element);
                        }
                        else if (timestamp >= endLimit)
                        {
                            afterLimit.Add(element);
                        }
                        else
                        {
                            entries.Add(element);
                        }
                    }

                    if (entries.Count < 1)
                    {
                        SetGridToNonDataState("No data within the limit.");
                        return;
                    }

                    // Sorting the before list matters because its last element supplies the colour
                    // of the first column.
                    beforeLimit = SortByDate(beforeLimit, DataFormat);
                    afterLimit = SortByDate(afterLimit, DataFormat);
                    entries = SortByDate(entries, DataFormat);

                    if (ShowCurrentTime)
                    {
                        ObjectElement currentTimeElement = new ObjectElement();
                        currentTimeElement.Properties.Add(new StringElement { Name = ColumnNameDuration, Value = currentTimeData });
                        // The marker row is built like a data row, with its timestamp in
                        // DataFormat, its colour taken from EmptyColor, and its caption in
                        // VisualFormat.
                        currentTimeElement.Properties.Add(new StringElement { Name = ColumnNameColor, Value = EmptyColor?.ToString() ?? Brushes.LightGray.ToString() });
                        currentTimeElement.Properties.Add(new StringElement { Name = ColumnNameCaption, Value = currentTimeCaption });

                        // Inside the limits, the marker is added only when it is later than every
                        // sorted entry, which keeps the list sorted without re-sorting. A current
                        // time that falls between two entries is not shown.
                        if (currentTime <= startLimit)
                        {
                            beforeLimit.Add(currentTimeElement);
                            beforeLimit = SortByDate(beforeLimit, DataFormat);
                        }
                        else if (currentTime >= endLimit)
                        {
                            afterLimit.Add(currentTimeElement);
                            afterLimit = SortByDate(afterLimit, DataFormat);
                        }
                        else if (currentTime > DateTime.ParseExact(entries.Last().Properties[ColumnNameDuration].Value.ToString(), DataFormat, CultureInfo.InvariantCulture))
                        {
                            entries.Add(currentTimeElement);
                        }
                    }
                }
                else
                {
                    // Without limits every row is used, and a timestamp that does not match
                    // DataFormat throws during sorting.
                    entries = source.ToList<ObjectElement>();
                    entries = SortByDate(entries, DataFormat);

                    if (ShowCurrentTime)
                    {
                        ObjectElement currentTimeElement = new ObjectElement();
                        currentTimeElement.Properties.Add(new StringElement { Name = ColumnNameDuration, Value = currentTimeData });
                        currentTimeElement.Properties.Add(new StringElement { Name = ColumnNameColor, Value = EmptyColor });
                        currentTimeElement.Properties.Add(new StringElement { Name = ColumnNameCaption, Value = currentTimeCaption });
                        // Appended as the last entry, the marker closes the final column. The last
                        // entry draws no segment of its own, and its caption marks the right edge.
                        entries.Add(currentTimeElement);
                    }
                }

                // N timestamps give N-1 columns. With limits the start and end limits are added
                // around the entries, so there is one column per entry plus a leading column from
                // StartLimit to the first entry.
                List<DateTime> timestamps = new List<DateTime>();
                if (LimitTimeline)
                {
                    timestamps.Add(DateTime.ParseExact(StartLimit, DataFormat, CultureInfo.InvariantCulture));
                    foreach (ObjectElement element in entries)
                    {
                        DateTime timestamp = DateTime.ParseExact(element.Properties[ColumnNameDuration].Value.ToString(), DataFormat, CultureInfo.InvariantCulture);
                        timestamps.Add(timestamp);
                    }
                    timestamps.Add(DateTime.ParseExact(EndLimit, DataFormat, CultureInfo.InvariantCulture));
                }
                else
                {
                    foreach (ObjectElement element in entries)
                    {
                        DateTime timestamp = DateTime.ParseExact(element.Properties[ColumnNameDuration].Value.ToString(), DataFormat, CultureInfo.InvariantCulture);
                        timestamps.Add(timestamp);
                    }
                }

                long totalSeconds = 0L;
                List<long> durations = new List<long>();
                // Durations are truncated to whole seconds, so spans shorter than a second count
                // as 0.
                for (int index = 1; index < timestamps.Count; index++)
                {
                    TimeSpan span = timestamps[index] - timestamps[index - 1];
                    long seconds = (long)span.TotalSeconds;
                    durations.Add(seconds);
                    totalSeconds += seconds;
                }

                foreach (long seconds in durations)
                {
                    // Scales the weights so they stay near 1000 in total. For spans of 600 s and
                    // 3000 s the total is 3600, the divisor is 3, and the weights are 200 and
                    // 1000. Below 1000 s in total the divisor stays 1 and the weights are the raw
                    // seconds. Integer division can turn a short span into weight 0, and if every
                    // weight is 0 the empty state is shown.
                    long divisor = Math.Max(1L, totalSeconds / 1000L);
                    int weight = (int)(seconds / divisor);
                    columnDefinitions += $"{weight}*,";
                    totalWeight += weight;
                }
            }

            // This catches Duration data that is all zero or unparsable, and a timestamp list that
            // has fewer than two points.
            if (string.IsNullOrWhiteSpace(columnDefinitions) || totalWeight == 0)
            {
                SetGridToNonDataState("No proper data available");
                return;
            }

            BaseControl.Columns = "*";
            // Row 0 holds the bars and fills the height; row 1 holds the captions and is sized to
            // them.
            BaseControl.Rows = "*,Auto";
            // Drops the trailing comma left by the weight loops, so "200*,1000*," becomes
            // "200*,1000*".
            columnDefinitions = columnDefinitions.Substring(0, columnDefinitions.Length - 1);

            Border backgroundBorder = new Border();
            // The background sits under the bar grid in the same cell, so unpainted or transparent
            // columns show this colour.
            backgroundBorder.Background = EmptyColor ?? Brushes.LightGray;
            backgroundBorder.CornerRadius = new CornerRadius(BorderRadius);

            ExtendedGrid timelineGrid = new ExtendedGrid();
            timelineGrid.Columns = columnDefinitions;
            timelineGrid.Rows = "*";

            ExtendedGrid labelsGrid = new ExtendedGrid();
            labelsGrid.Columns = columnDefinitions;
            labelsGrid.Rows = "Auto";

            int columnIndex = 0;

            // With limits, column 0 runs from StartLimit to the first entry. With nothing before
            // the start it gets no segment, so the background shows, but it still gets the start
            // caption. Either way the entries begin at column 1.
            if (LimitTimeline && beforeLimit.Count < 1)
            {
                if (ShowLabel)
                {
                    DateTime startLimit = DateTime.ParseExact(StartLimit, DataFormat, CultureInfo.InvariantCulture);
                    string startCaption = startLimit.ToString(VisualFormat);
                    AddLabelToGrid(timelineGrid, labelsGrid, columnIndex, startCaption, TimelineLabelAlignment.Left, LabelOrientation);
                }

                columnIndex = 1;
            }
            else if (LimitTimeline && beforeLimit.Count > 0)
            {
                // The latest row at or before the start limit is the state in effect when the
                // visible window opens, so its colour, mapped if a mapping matches, fills column
                // 0.
                string startColor = beforeLimit.Last().Properties[ColumnNameColor].Value.ToString();
                foreach (TimelineGridValueToColorMapping mapping in valueToColorMapping)
                {
                    if (mapping.DataValue.Equals(startColor, StringComparison.OrdinalIgnoreCase))
                    {
                        startColor = mapping.Color.ToString();
                    }
                }

                AddBorderToGrid(timelineGrid, columnIndex, startColor);

                if (ShowLabel)
                {
                    DateTime startLimit = DateTime.ParseExact(StartLimit, DataFormat, CultureInfo.InvariantCulture);
                    string startCaption = startLimit.ToString(VisualFormat);
                    AddLabelToGrid(timelineGrid, labelsGrid, columnIndex, startCaption, TimelineLabelAlignment.Left, LabelOrientation);
                }

                columnIndex = 1;
            }

            for (int index = 0; index < entries.Count; index++)
            {
                ObjectElement element = entries[index];
                string color = string.Empty;
                string caption = string.Empty;

                if (InputType == TimelineType.Timestamp)
                {
                    if (LimitTimeline)
                    {
                        color = element.Properties[ColumnNameColor].Value.ToString();
                        DateTime timestamp = DateTime.ParseExact(element.Properties[ColumnNameDuration].Value.ToString(), DataFormat, CultureInfo.InvariantCulture);
                        caption = timestamp.ToString(VisualFormat);
                    }
                    else
                    {
                        // Without limits the last entry has no column after it, so its colour
                        // stays empty and no segment is drawn for it.
                        if (index != entries.Count - 1)
                        {
                            color = element.Properties[ColumnNameColor].Value.ToString();
                        }

                        DateTime timestamp = DateTime.ParseExact(element.Properties[ColumnNameDuration].Value.ToString(), DataFormat, CultureInfo.InvariantCulture);
                        caption = timestamp.ToString(VisualFormat);
                    }
                }
                else if (InputType == TimelineType.Duration)
                {
                    caption = element.Properties[ColumnNameCaption].Value.ToString();
                    color = element.Properties[ColumnNameColor].Value.ToString();
                }

                foreach (TimelineGridValueToColorMapping mapping in valueToColorMapping)
                {
                    if (mapping.DataValue.Equals(color, StringComparison.OrdinalIgnoreCase))
                    {
                        color = mapping.Color.ToString();
                    }
                }

                if (InputType == TimelineType.Timestamp)
                {
                    // Each timestamp entry except the last paints its own column, the span from
                    // its time to the next one.
                    if (index != entries.Count - 1)
                    {
                        AddBorderToGrid(timelineGrid, columnIndex, color);
                    }

                    // With limits, the last entry's column runs up to the end limit. It takes that
                    // entry's color when an element follows the limit. If nothing lies past the
                    // limit, it stays transparent and the background shows.
                    if (LimitTimeline && index == entries.Count - 1 && afterLimit.Count < 1)
                    {
                        AddBorderToGrid(timelineGrid, columnIndex, Brushes.Transparent.Color.ToString());
                    }
                    else if (LimitTimeline && index == entries.Count - 1 && afterLimit.Count > 0)
                    {
                        color = element.Properties[ColumnNameColor].Value.ToString();
                        foreach (TimelineGridValueToColorMapping mapping in valueToColorMapping)
                        {
                            if (mapping.DataValue.Equals(color, StringComparison.OrdinalIgnoreCase))
                            {
                                color = mapping.Color.ToString();
                            }
                        }

                        AddBorderToGrid(timelineGrid, columnIndex, color);
                    }
                }
                else
                {
                    AddBorderToGrid(timelineGrid, columnIndex, color);
                }

                if (ShowLabel)
                {
                    // Without limits the last caption goes, right-aligned, into the previous
                    // column to mark where that column ends. Other timestamp captions are
                    // left-aligned and mark where their column starts.
                    if (!LimitTimeline && InputType == TimelineType.Timestamp && index == entries.Count - 1)
                    {
                        AddLabelToGrid(timelineGrid, labelsGrid, columnIndex - 1, caption, TimelineLabelAlignment.Right, LabelOrientation);
                    }
                    else if (InputType == TimelineType.Timestamp)
                    {
                        AddLabelToGrid(timelineGrid, labelsGrid, columnIndex, caption, TimelineLabelAlignment.Left, LabelOrientation);
                    }
                    else
                    {
                        AddLabelToGrid(timelineGrid, labelsGrid, columnIndex, caption, LabelAlignment, LabelOrientation);
                    }
                }

                // Advances even when no segment was drawn, so the column index always matches the
                // entry's position in the grid.
                columnIndex++;
            }

            // After the loop columnIndex is one past the last column, so the end-limit caption
            // goes, right-aligned, into the final column.
            if (ShowLabel && LimitTimeline)
            {
                DateTime endLimit = DateTime.ParseExact(EndLimit, DataFormat, CultureInfo.InvariantCulture);
                string endCaption = endLimit.ToString(VisualFormat);
                AddLabelToGrid(timelineGrid, labelsGrid, columnIndex - 1, endCaption, TimelineLabelAlignment.Right, LabelOrientation);
            }

            // The background border also serves as the opacity mask, so the segments are clipped
            // to its rounded corners; BorderRadius 0 gives square corners.
            timelineGrid.OpacityMask = new VisualBrush { Visual = backgroundBorder };

            Grid.SetColumn(backgroundBorder, 0);
            Grid.SetRow(backgroundBorder, 0);
            Grid.SetColumn(timelineGrid, 0);
            Grid.SetRow(timelineGrid, 0);
            Grid.SetColumn(labelsGrid, 0);
            Grid.SetRow(labelsGrid, 1);

            BaseControl.Children.Add(backgroundBorder);
            BaseControl.Children.Add(timelineGrid);
            BaseControl.Children.Add(labelsGrid);
        }

        /// <summary>
        /// Replaces all content with a single cell holding a rounded panel with an illustration and
        /// the given message. It is used for every state in which no timeline can be drawn.
        /// </summary>
        private void SetGridToNonDataState(string message)
        {
            BaseControl.Columns = "*";
            BaseControl.Rows = "*";
            BaseControl.Children.Clear();

            Border border = new Border
            {
                Background = EmptyStateBackground,
                CornerRadius = new CornerRadius(10d)
            };

            // A relative URI to the packaged empty-state image.
            BitmapImage bitmap = new BitmapImage(new Uri("/Images/EmptyState/EmptyState_TimelineControl.png", UriKind.Relative));
            Image image = new Image
            {
                Source = bitmap,
                Stretch = Stretch.Uniform,
                VerticalAlignment = VerticalAlignment.Center,
                MaxHeight = 400d
            };
            // The image is hidden when too small; see Image_SizeChanged.
            image.SizeChanged += Image_SizeChanged;

            TextBlock textBlock = new TextBlock
            {
                Text = message,
                Foreground = EmptyStateForeground,
                FontSize = 18d,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(25d, 20d, 25d, 15d),
                TextAlignment = TextAlignment.Center
            };

            Grid grid = new Grid
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            // The star row lets the image take the remaining height, while the auto row keeps the
            // message at its natural height.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1d, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Grid.SetRow(image, 0);
            Grid.SetRow(textBlock, 1);
            grid.Children.Add(image);
            grid.Children.Add(textBlock);

            border.Child = grid;
            Grid.SetColumn(border, 0);
            Grid.SetRow(border, 0);
            BaseControl.Children.Add(border);
        }

        /// <summary>
        /// Hides captions that do not fit their column. Widths are the bounds of each TextBlock's
        /// size after its LayoutTransform, so a text rotated 90 degrees is measured by its height.
        /// It expects the caption Border to sit in a Grid whose children are Borders holding
        /// TextBlocks.
        /// </summary>
        private void HideLabelWithoutEnoughSpace(Border captionBorder)
        {
            Grid parentGrid = (Grid)captionBorder.Parent;

            // With two captions in one cell, for example start and end of a column: when their
            // widths together are not strictly less than the cell width, the first is hidden. If
            // the second alone still does not fit, both are hidden. For a cell 100 wide with
            // captions 60 and 50, only the first is hidden.
            if (parentGrid.Children.Count > 1)
            {
                double availableWidth = parentGrid.ActualWidth;
                TextBlock firstText = (TextBlock)((Border)parentGrid.Children[0]).Child;
                TextBlock secondText = (TextBlock)((Border)parentGrid.Children[1]).Child;

                RectangleGeometry firstGeometry = new RectangleGeometry(new Rect(0d, 0d, firstText.ActualWidth, firstText.ActualHeight));
                firstGeometry.Transform = firstText.LayoutTransform;
                double firstWidth = firstGeometry.Bounds.Width;

                RectangleGeometry secondGeometry = new RectangleGeometry(new Rect(0d, 0d, secondText.ActualWidth, secondText.ActualHeight));
                secondGeometry.Transform = secondText.LayoutTransform;
                double secondWidth = secondGeometry.Bounds.Width;

                if (!(firstWidth + secondWidth < availableWidth))
                {
                    if (secondWidth < availableWidth)
                    {
                        firstText.Visibility = Visibility.Hidden;
                        return;
                    }

                    firstText.Visibility = Visibility.Hidden;
                    secondText.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                // With one caption it is compared with its own Border's width. Because of the
                // caption alignment the border is sized to its content, and the check relies on
                // that width.
                double availableWidth = captionBorder.ActualWidth;
                TextBlock captionText = (TextBlock)captionBorder.Child;

                RectangleGeometry geometry = new RectangleGeometry(new Rect(0d, 0d, captionText.ActualWidth, captionText.ActualHeight));
                geometry.Transform = captionText.LayoutTransform;

                if (geometry.Bounds.Width > availableWidth)
                {
                    captionText.Visibility = Visibility.Hidden;
                }
            }
        }

        private void Image_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Image image = sender as Image;
            if (image == null)
            {
                return;
            }

            // Below 60 units in either dimension the illustration is collapsed so that only the
            // message shows; growing back above that size makes it visible again.
            if (image.ActualWidth < 60d || image.ActualHeight < 60d)
            {
                image.Visibility = Visibility.Collapsed;
                return;
            }

            image.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Alignment of a caption within its column's cell.
        /// </summary>
        public enum TimelineLabelAlignment
        {
            Left,
            Center,
            Right
        }

        /// <summary>
        /// Caption orientation. VerticalCenter also moves the caption into the bar itself instead
        /// of the labels row.
        /// </summary>
        public enum TimelineLabelOrientation
        {
            Horizontal,
            Vertical,
            VerticalCenter,
            Rotated
        }

        /// <summary>
        /// How the ColumnNameDuration values are interpreted: as timestamps in DataFormat or as
        /// integer weights.
        /// </summary>
        public enum TimelineType
        {
            Timestamp,
            Duration
        }

        /// <summary>
        /// Orders the entries by their duration column, read as a date in the given format.
        /// </summary>
        private List<ObjectElement> SortByDate(List<ObjectElement> entries, string format)
        {
            // An empty list is returned as the same instance, without parsing.
            if (entries.Count < 1)
            {
                return entries;
            }

            // Each value is parsed with the given format and the invariant culture, and a mismatch
            // throws FormatException, which UpdateSource logs. OrderBy is stable, so rows with
            // equal timestamps keep their input order.
            return entries.OrderBy(e => DateTime.ParseExact(e.Properties[ColumnNameDuration].Value.ToString(), format, CultureInfo.InvariantCulture)).ToList();
        }
    }
}
