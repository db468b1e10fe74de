/*
 * Code-behind for a series data panel that holds X, low and high axis selectors. When its template
 * is applied, it hands the bound series info to each selector. It also exposes two string
 * dependency properties for the low and high titles, which default to localized resource text.
 */
using System.Windows;
using System.Windows.Forms;
using Obdenix.Designer.DataModels;
using Clipboard = System.Windows.Clipboard;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using IDataObject = System.Windows.IDataObject;

namespace Obdenix.Designer.Controls
{
    public partial class SeriesAreaData
    {
        public SeriesAreaData()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            // While DataContext is still null, the method returns early and leaves the selectors'
            // ChartSeries as they were.
            if (DataContext is null)
            {
                return;
            }

            // Because of the as cast, a DataContext that is not SfChartSeriesInfo sets all three
            // selectors' ChartSeries to null.
            XAxis.ChartSeries = DataContext as SfChartSeriesInfo;
            LowAxis.ChartSeries = DataContext as SfChartSeriesInfo;
            HighAxis.ChartSeries = DataContext as SfChartSeriesInfo;
        }

        /// <summary>
        /// The default title is read once, when the static field is initialized. All instances
        /// share it, and later resource changes do not affect it.
        /// </summary>
        public static readonly DependencyProperty LowAxisTitleProperty =
            DependencyProperty.Register("LowAxisTitle", typeof(string), typeof(SeriesAreaData),
                new FrameworkPropertyMetadata(ResourcesHelper.GetValue("_General_LowBindingColumn")));

        public static readonly DependencyProperty HighAxisTitleProperty =
            DependencyProperty.Register("HighAxisTitle", typeof(string), typeof(SeriesAreaData),
                new FrameworkPropertyMetadata(ResourcesHelper.GetValue("_General_HighBindingColumn")));

        public string LowAxisTitle
        {
            get { return (string)GetValue(LowAxisTitleProperty); }
            set { SetValue(LowAxisTitleProperty, value); }
        }

        public string HighAxisTitle
        {
            get { return (string)GetValue(HighAxisTitleProperty); }
            set { SetValue(HighAxisTitleProperty, value); }
        }
    }
}
