/*
 * Code-behind for the date-time category axis editor. When its check box is ticked, it builds a
 * label format from the bound axis's input format. It then stores that format on the axis info and
 * refreshes the AxisLabel child so it shows it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Obdenix.Designer.DataModels;
using Clipboard = System.Windows.Clipboard;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using IDataObject = System.Windows.IDataObject;

namespace Obdenix.Designer.Controls
{
    public partial class DateTimeCategoryAxisInfoEditor
    {
        private bool _loaded;
        public DateTimeCategoryAxisInfoEditor()
        {
            InitializeComponent();
        }


        private void OnTimeAxisUnChecked(object sender, RoutedEventArgs e)
        {
            // Handlers that fire while the control is still loading are skipped.
            if (!IsLoaded) return;
            if (!(DataContext is SfChartDateTimeCategoryAxisInfo dtInfo)) return;
            
            if (sender is System.Windows.Controls.CheckBox cb)
            {
                if (cb.IsChecked == true)
                {
                    // The chain stops at the first failure: a blank input format, a converter that
                    // cannot be created, or a converter string that does not parse. In each of
                    // those cases the existing LabelFormat is kept.
                    if (dtInfo.InputFormat.IsNotNullOrWhiteSpace() && FormatConverter.TryCreateCustomConverterForDateTime(null, dtInfo.InputFormat, null, null,out var newFormat) && FormatConverter.TryParse(newFormat.ToString(), out var resultFormat))
                    {
                        // When an equivalent definition already exists among the default
                        // converters, that instance is used before the format is turned into a
                        // string.
                        if (FormatConverter.DefaultConverters.ContainsDefinition(resultFormat, out var existFormat))
                        {
                            resultFormat = existFormat;
                        }

                        dtInfo.LabelFormat = resultFormat.ToString();
                        AxisLabel.UpdateLabelFormat(dtInfo.LabelFormat);
                    }
                }

            }
        }
    }
}
