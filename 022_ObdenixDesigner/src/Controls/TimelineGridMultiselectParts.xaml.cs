/*
 * Lets the user edit a timeline grid's value-to-colour mapping in a modal dialog and copies the
 * accepted values back into the DataContext. The DataContext may be a TimelineGridInfo or a
 * wrapper type whose name ends in "_Nullable". NullableObjectConverter turns either one into a
 * TimelineGridInfo for the dialog, and the results are written back by reflection or by plain
 * assignment. All of this runs inside TryRunWithDispatcher on the containing window.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Views;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for TimelineGridMultiselectParts.xaml
    /// </summary>
    public partial class TimelineGridMultiselectParts : UserControl
    {
        public TimelineGridMultiselectParts()
        {
            InitializeComponent();
        }

        private void OpenMappingDialog(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).TryRunWithDispatcher(() =>
            {
                // A null DataContext counts as unwrapped.
                var isNullableWrapper = DataContext?.GetType().Name.EndsWith("_Nullable") ?? false;
                TimelineGridInfo timelineGridInfo = Helpers.NullableObjectConverter
                    .ConvertFromNullable(DataContext) as TimelineGridInfo;
                TimelineGridModelDialog dialog = new TimelineGridModelDialog(timelineGridInfo, isNullableWrapper)
                {
                    Owner = MainWindow.Current
                };
                // Only an explicit true from ShowDialog applies changes; cancelling leaves the
                // model as it was.
                if (dialog.ShowDialog() == true)
                {
                    if (timelineGridInfo == null)
                    {
                        return;
                    }
                    else if (isNullableWrapper)
                    {
                        var nullableWrapperType = DataContext.GetType();
                        // Properties are looked up by name, so the wrapper needs members named
                        // exactly like TimelineGridInfo's; if one is missing, GetProperty returns
                        // null.
                        nullableWrapperType.GetProperty(nameof(timelineGridInfo.ValueToColorMapping))
                            .SetValue(DataContext, dialog.Model.ValueToColorMapping);
                        nullableWrapperType.GetProperty(nameof(timelineGridInfo.MappingFallbackColor))
                            .SetValue(DataContext, dialog.Model.MappingFallbackColor);
                    }
                    else
                    {
                        var selectedChart = DataContext as TimelineGridInfo;
                        selectedChart.ValueToColorMapping = dialog.Model.ValueToColorMapping;
                        selectedChart.ColumnNameColor = dialog.Model.ColumnNameColor;
                        selectedChart.MappingFallbackColor = dialog.Model.MappingFallbackColor;
                    }
                }
            });
        }
    }
}
