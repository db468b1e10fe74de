/*
 * Edits the primary axis type of a chart, stored as a string, through a combo box holding every
 * SfChartAxisInfoTypes member. On load the string is parsed and the matching item selected, and a
 * selection change writes the chosen type to the bound SfChartInfo and swaps in an axis object of
 * the matching class when needed.
 */
using Obdenix.Designer.DataModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for SfChartPrimaryAxisPropertyEditor.xaml
    /// </summary>
    public partial class SfChartPrimaryAxisPropertyEditor : StringPropertyEditor
    {
        public SfChartPrimaryAxisPropertyEditor()
        {
            this.InitializeComponent();
            Loaded += OnLoaded;
            
            foreach (SfChartAxisInfoTypes axisType in Enum.GetValues(typeof(SfChartAxisInfoTypes)))
            {
                AxisBox.Items.Add(axisType);
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var itemIndex = -1;
            if (Enum.TryParse<SfChartAxisInfoTypes>(Value, out var axisInfoType))
            {
                itemIndex = AxisBox.Items.IndexOf(axisInfoType);
            }
            // Example: "Numerical" selects that item, while a null or unknown string fails to
            // parse and selects the first item.
            AxisBox.SelectedIndex = itemIndex > -1 ? itemIndex : 0;
        }

        private void OnAxisSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (BoundedObject is SfChartInfo sfChartInfo && AxisBox.SelectedIndex > -1)
            {
                sfChartInfo.PrimaryAxisType = (SfChartAxisInfoTypes)AxisBox.SelectedValue;

                // An axis that already has the right class is kept, so its settings are not lost;
                // types other than DateTimeCategory and Numerical leave PrimaryAxis unchanged.
                if (sfChartInfo.PrimaryAxisType == SfChartAxisInfoTypes.DateTimeCategory && !(sfChartInfo.PrimaryAxis is SfChartDateTimeCategoryAxisInfo))
                {
                    sfChartInfo.PrimaryAxis = new SfChartDateTimeCategoryAxisInfo();
                }
                else if (sfChartInfo.PrimaryAxisType == SfChartAxisInfoTypes.Numerical && !(sfChartInfo.PrimaryAxis is SfChartNumericalAxisInfo))
                {
                    sfChartInfo.PrimaryAxis = new SfChartNumericalAxisInfo();
                }
            }
        }
    }
}
