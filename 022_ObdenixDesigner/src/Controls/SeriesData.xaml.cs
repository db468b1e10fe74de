/*
 * Code-behind for a series data panel that offers project list element names as data source
 * suggestions and passes the chart series to the X and Y axis editors. It shows the button for
 * opening the data source dialog only while the series has a non-empty Source. It listens to the
 * series' PropertyChanged so that the button follows later Source edits.
 */
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    public partial class SeriesData
    {
        /// <summary>
        /// The default title comes from a resource lookup that runs once, when the static field is
        /// initialized.
        /// </summary>
        public static readonly DependencyProperty XAxisTitleProperty = DependencyProperty.Register(nameof(XAxisTitle),
            typeof(string), 
            typeof(SeriesData),
            new FrameworkPropertyMetadata(ResourcesHelper.GetValue("_General_XAxis")));
        public string XAxisTitle
        {
            get => (string)GetValue(XAxisTitleProperty);
            set => SetValue(XAxisTitleProperty, value);
        }

        public static readonly DependencyProperty YAxisTitleProperty = DependencyProperty.Register(nameof(YAxisTitle),
            typeof(string),
            typeof(SeriesData),
            new FrameworkPropertyMetadata(ResourcesHelper.GetValue("_General_YAxis")));
        public string YAxisTitle
        {
            get => (string)GetValue(YAxisTitleProperty);
            set => SetValue(YAxisTitleProperty, value);
        }

        public SeriesData()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            if (DataContext == null)
                return;
            SourceSelector.AutoCompleteSource = GetItemSource();
            XAxis.ChartSeries = DataContext as SfChartSeriesInfo;
            YAxis.ChartSeries = DataContext as SfChartSeriesInfo;

            if (DataContext is INotifyPropertyChanged notifyPropertyChanged)
                notifyPropertyChanged.PropertyChanged += OnDataContextPropertyChanged;

            // Sets the initial visibility; later Source changes arrive through
            // OnDataContextPropertyChanged.
            UpdateOpenDataSourceDialogButtonVisibility();
        }

        private void OnDataContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SfChartSeriesInfo.Source))
                UpdateOpenDataSourceDialogButtonVisibility();
        }

        private void OnOpenDataSourceDialogButtonClick(object sender, RoutedEventArgs e)
        {
            // The dialog opens through the hosting window's dispatcher, and only if the series
            // still has a non-empty Source at click time.
            Window.GetWindow(this).TryRunWithDispatcher(() =>
            {
                if (DataContext is SfChartSeriesInfo sfChartSeriesInfo &&
                    sfChartSeriesInfo.Source.IsNotNullOrEmpty())
                {
                    MainWindow.OpenDataSourceDialogForBinding(sfChartSeriesInfo.Source);
                }
            });
        }

        private void UpdateOpenDataSourceDialogButtonVisibility()
        {
            // Does nothing while the button is not yet available or the context is not a series.
            if (OpenDataSourceDialogButton is not null && DataContext is SfChartSeriesInfo sfChartSeriesInfo)
                OpenDataSourceDialogButton.Visibility = sfChartSeriesInfo.Source.IsNotNullOrEmpty() ?
                    Visibility.Visible :
                    Visibility.Collapsed;
        }

        private static IEnumerable GetItemSource()
        {
            // Returns a deferred query, so the names reflect the project's elements at the time
            // the control enumerates them. Only list elements are kept, sorted by name.
            return ObdenixProject.Package.Data.Elements
                .Where(e => e is ListElementInfo)
                .OrderBy(e => e.Name)
                .Select(e => e.Name);
        }
    }
}
