using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Obdenix.Designer.Controls;

namespace Obdenix.Designer
{
    /// <summary>
    /// Converts ListBoxItem to margin
    /// </summary>
    public class ListBoxItemToMarginConverter : IValueConverter
    {
        public static ListBoxItemToMarginConverter Instance = new ListBoxItemToMarginConverter();

        /// <summary>
        /// Converts the ListBoxItem to margin
        /// </summary>
        /// <param name="value">The ListBoxItem</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns>Zero as margin if index is unequal to 0, otherwise add the space of the FlowStep Label, <seealso cref="Controls.Label"/></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a ListBoxItem container yields an index; any other value gets a zero margin.
            ListBoxItem item = value as ListBoxItem;

            if (item is null)
            {
                return "0";
            }

            ListBox parentItemsControl = ItemsControl.ItemsControlFromItemContainer(item) as ListBox;
            int? index = parentItemsControl?.ItemContainerGenerator?.IndexFromContainer(item);

            // The label is looked up by name in the nearest Grid above the list, so the layout
            // must keep a "FlowStepsLabel" there.
            Controls.Label flowStepLabel = (parentItemsControl?.GetParentOfBaseType<Grid>())?.FindName("FlowStepsLabel") as Controls.Label;

            if (flowStepLabel is null)
            {
                return "0";
            }

            // Only the label's own height counts here, so its top and bottom margins are taken out
            // of its desired size.
            var labelHeight =
                flowStepLabel!.DesiredSize.Height - flowStepLabel.Margin.Top - flowStepLabel.Margin.Bottom;

            int flowStepsLabelMargin = 10;
            int referenceLineMargin = 5;

            // An item with no ListBox parent has no label either, so it already got a zero margin
            // above; any index other than 0 falls to the default and gets no extra margin.
            switch (index)
            {
                case 0:
                    // The bottom margin of the first entry is label height plus 10 plus 5; a
                    // 20-unit label gives "0,0,0,35".
                    return $"0,0,0,{labelHeight + flowStepsLabelMargin + referenceLineMargin}";
                default:
                    return "0";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
