/*
 * Shows a catalogue of chart series types for the user to pick from, with the window as its own
 * DataContext and property-change notifier. The constructor builds a fixed list of SeriesItem
 * entries, each holding an untranslated name, a localized display name and a series info type.
 * When timeAxis is true, it then removes every type that does not implement
 * ISfChartDateTimeCategorySupport. The overload that takes existing series then enables only the
 * items compatible with the first existing series. The Add button or a left double-click closes
 * with DialogResult true, and the close button closes with false. The choice is exposed through
 * SelectedSeries, which nothing in this class assigns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using ListBox = System.Windows.Controls.ListBox;

namespace Obdenix.Designer
{
    internal partial class SelectAdvancedChartDialog : ObdenixWindow, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Must be set before LoadTemplates runs, because the time-axis filter reads it.
        /// </summary>
        private bool _timeAxis;
        private ObservableCollection<SeriesItem> _series;

        #endregion

        #region Properties

        /// <summary>
        /// The setter raises PropertyChanged so bindings see a replacement collection; adds and
        /// removes are reported by ObservableCollection itself.
        /// </summary>
        public ObservableCollection<SeriesItem> Series
        {
            get => _series;
            set
            {
                _series = value;
                RaisePropertyChanged(nameof(Series));
            }
        }

        public SeriesItem SelectedSeries { get; set; }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            // The null-conditional call avoids an exception when nothing is subscribed.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Constructors

        public SelectAdvancedChartDialog(bool timeAxis)
        {
            this.TryRun(() =>
            {
                InitializeComponent();
                _timeAxis = timeAxis;
                // Bindings in the window's markup resolve against this instance, for example
                // Series and SelectedSeries.
                DataContext = this;

                // Series must exist before LoadTemplates, which adds to it.
                Series = new ObservableCollection<SeriesItem>();
                LoadTemplates();
            });
        }

        /// <summary>
        /// The chained constructor runs first, so Series is already filled and filtered when the
        /// compatibility check runs.
        /// </summary>
        public SelectAdvancedChartDialog(SfChartSeriesInfoCollection existingSeries, bool timeAxis)
            : this(timeAxis)
        {
            ValidateAndDisableSeries(existingSeries);
        }
        #endregion

        private void LoadTemplates()
        {
            try
            {
                // The first argument is the untranslated name, which also builds the image path,
                // for example "Column Range" gives Column_Range_Series.png.
                Series.Add(new SeriesItem("Pie", ResourcesHelper.GetValue("_General_PieChart"), typeof(SfChartPieSeriesInfo)));
                Series.Add(new SeriesItem("Doughnut", ResourcesHelper.GetValue("SimpleDoughnutChartInfo_DoughnutChart"), typeof(SfChartDoughnutSeriesInfo)));
                Series.Add(new SeriesItem("Funnel", ResourcesHelper.GetValue("_General_Funnel"), typeof(SfChartFunnelSeriesInfo)));
                Series.Add(new SeriesItem("Pyramid", ResourcesHelper.GetValue("_General_Pyramid"), typeof(SfChartPyramidSeriesInfo)));
                Series.Add(new SeriesItem("Column", ResourcesHelper.GetValue("_General_ColumnChart"), typeof(SfChartColumnSeriesInfo)));
                Series.Add(new SeriesItem("Column Range", ResourcesHelper.GetValue("_General_ColumnRangeChart"), typeof(SfChartRangeColumnSeriesInfo)));
                Series.Add(new SeriesItem("Stacking Column", ResourcesHelper.GetValue("_General_StackingColumnChart"), typeof(SfChartStackingColumnSeriesInfo)));
                Series.Add(new SeriesItem("Stacking Column 100", ResourcesHelper.GetValue("_General_StackingColumn100"), typeof(SfChartStackingColumn100SeriesInfo)));
                Series.Add(new SeriesItem("Bar", ResourcesHelper.GetValue("_General_BarChart"), typeof(SfChartBarSeriesInfo)));
                Series.Add(new SeriesItem("Stacking Bar", ResourcesHelper.GetValue("_General_StackingBar"), typeof(SfChartStackingBarSeriesInfo)));
                Series.Add(new SeriesItem("Stacking Bar 100", ResourcesHelper.GetValue("_General_StackingBar100"), typeof(SfChartStackingBar100SeriesInfo)));
                Series.Add(new SeriesItem("Area", ResourcesHelper.GetValue("_General_AreaChart"), typeof(SfChartAreaSeriesInfo)));
                Series.Add(new SeriesItem("Spline Area", ResourcesHelper.GetValue("_General_SplineAreaChart"), typeof(SfChartSplineAreaSeriesInfo)));
                Series.Add(new SeriesItem("Area Range", ResourcesHelper.GetValue("_General_AreaRange"), typeof(SfChartRangeAreaSeriesInfo)));
                Series.Add(new SeriesItem("Stacking Area", ResourcesHelper.GetValue("_General_StackingArea"), typeof(SfChartStackingAreaSeriesInfo)));
                Series.Add(new SeriesItem("Stacking Area 100", ResourcesHelper.GetValue("_General_StackingArea100"), typeof(SfChartStackingArea100SeriesInfo)));
                Series.Add(new SeriesItem("Step Area", ResourcesHelper.GetValue("_General_StepArea"), typeof(SfChartStepAreaSeriesInfo)));
                Series.Add(new SeriesItem("Line", ResourcesHelper.GetValue("_General_LineChart"), typeof(SfChartLineSeriesInfo)));
                Series.Add(new SeriesItem("Spline", ResourcesHelper.GetValue("_General_SplineChart"), typeof(SfChartSplineSeriesInfo)));
                Series.Add(new SeriesItem("Bubble", ResourcesHelper.GetValue("_General_BubbleChart"), typeof(SfChartBubbleSeriesInfo)));
                Series.Add(new SeriesItem("Scatter", ResourcesHelper.GetValue("_General_ScatterChart"), typeof(SfChartScatterSeriesInfo)));
                Series.Add(new SeriesItem("Candle", ResourcesHelper.GetValue("_General_CandleChart"), typeof(SfChartCandleSeriesInfo)));
                Series.Add(new SeriesItem("OHLC", ResourcesHelper.GetValue("_General_OHLC"), typeof(SfChartHiLoOpenCloseSeriesInfo)));

                if (_timeAxis)
                {
                    // Items to drop are gathered first and removed in a second loop, because
                    // removing from the collection during foreach would throw
                    // InvalidOperationException.
                    var itemsToRemove = new List<SeriesItem>();

                    foreach (var series in Series)
                    {
                        if (!series.Type.InheritsOrImplements(typeof(ISfChartDateTimeCategorySupport)))
                        {
                            itemsToRemove.Add(series);
                        }
                    }

                    foreach (var series in itemsToRemove)
                    {
                        Series.Remove(series);
                    }
                }
            }
            catch (Exception exception)
            {
                // A failure is logged and not rethrown, so any items added before it stay in
                // Series.
                LogHelper.Error(exception);
            }
        }

        private void ValidateAndDisableSeries(SfChartSeriesInfoCollection existingSeries)
        {
            // With no existing series, every item keeps the enabled state set by the SeriesItem
            // constructor.
            if (existingSeries.Count <= 0)
            {
                return;
            }

            // Only the first existing series decides compatibility; the others are not examined.
            var firstSeriesInfo = existingSeries.First();
            var compatibleSeries = SfChartHelper.GetCompatibleChartSeriesTypesMap()[firstSeriesInfo.SeriesTypeName];
            // Adds the first series' own type to the compatible list, so a series of the same type
            // stays selectable.
            compatibleSeries.Add(firstSeriesInfo.GetType());

            foreach (var seriesItem in Series)
            {
                // Each item is set explicitly and types are compared for exact equality, not
                // inheritance. If the list holds the column and bar info types, Column and Bar are
                // enabled and Pie is disabled.
                seriesItem.IsItemEnabled = compatibleSeries.Any(item => item == seriesItem.Type);
            }
        }

        #region Event Handlers

        private void OnTemplateListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.TryRun(() =>
            {
            });
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                DialogResult = false;
            });
        }

        private void OnAddButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                DialogResult = true;
            });
        }

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.TryRun(() =>
            {
                // Preview is a tunnelling event, so the double-click reaches this handler before
                // the child controls, and it accepts the dialog just like the Add button.
                if (e.LeftButton == MouseButtonState.Pressed &&
                    e.ClickCount == 2)
                {
                    DialogResult = true;
                }
            });
        }

        #endregion

        #region Subclasses

        /// <summary>
        /// One catalogue entry, whose Type is used both for the time-axis filter and for the
        /// compatibility check.
        /// </summary>
        public class SeriesItem
        {
            #region Fields

            private string _imageSource;
            private bool _isItemEnabled;

            #endregion

            #region Properties

            public string Name { get; set; }

            public string DisplayName { get; set; }

            public string ImageSource
            {
                // The path is built from Name with spaces replaced by underscores, for example
                // "Stacking Column 100" gives
                // ../../Resources/Images/ChartSeries/Stacking_Column_100_Series.png.
                get => $@"../../Resources/Images/ChartSeries/{Name.Replace(' ', '_')}_Series.png";

                set => _imageSource = value;
            }

            public Type Type { get; set; }

            /// <summary>
            /// Assigned by ValidateAndDisableSeries after the catalogue is built.
            /// </summary>
            public bool IsItemEnabled
            {
                get => _isItemEnabled;

                set => _isItemEnabled = value;
            }

            #endregion

            #region Constructors

            public SeriesItem(string name, string displayName, Type type)
            {
                Name = name;
                DisplayName = displayName;
                Type = type;
                // Every item starts enabled, so without existing series none is disabled.
                IsItemEnabled = true;
            }

            #endregion
        }

        #endregion
    }
}
