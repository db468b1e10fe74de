/*
 * Edits the secondary axis type of a chart, stored as a string, through a combo box that lists
 * every SfChartAxisInfoTypes member except DateTimeCategory. Load selects the parsed value or the
 * first item, and a selection change writes the type to the bound SfChartInfo and ensures a
 * numerical axis object for Numerical.
 */
using Obdenix.Designer.DataModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for SfChartSecondaryAxisPropertyEditor.xaml
    /// </summary>
    public partial class SfChartSecondaryAxisPropertyEditor : StringPropertyEditor
    {
        public SfChartSecondaryAxisPropertyEditor()
        {
            this.InitializeComponent();
            Loaded += OnLoaded;

            foreach (SfChartAxisInfoTypes axisType in Enum.GetValues(typeof(SfChartAxisInfoTypes)))
            {
                // DateTimeCategory is left out, so it cannot be chosen for the secondary axis
                // here.
                if (!axisType.Equals(SfChartAxisInfoTypes.DateTimeCategory))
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
            // Example: "DateTimeCategory" parses but is not in the list, so IndexOf gives -1 and
            // the first item is selected.
            AxisBox.SelectedIndex = itemIndex > -1 ? itemIndex : 0;
        }

        private void OnAxisSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (BoundedObject is SfChartInfo sfChartInfo && AxisBox.SelectedIndex > -1)
            {
                sfChartInfo.SecondaryAxisType = (SfChartAxisInfoTypes)AxisBox.SelectedValue;

                // Only Numerical gets a replacement axis; an axis already of that class is kept.
                if (sfChartInfo.SecondaryAxisType == SfChartAxisInfoTypes.Numerical && !(sfChartInfo.SecondaryAxis is SfChartNumericalAxisInfo))
                {
                    sfChartInfo.SecondaryAxis = new SfChartNumericalAxisInfo();
                }
            }
        }
    }
}
