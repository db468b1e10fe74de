using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Obdenix.Designer
{
    /// <summary>
    /// Converts the ListBoxItem to Visibility
    /// </summary>
    public class ListBoxItemToListBoxIndexVisibilityConverter : IValueConverter
    {

        public static ListBoxItemToListBoxIndexVisibilityConverter Instance =
            new ListBoxItemToListBoxIndexVisibilityConverter();

        /// <summary>
        /// Converts the ListBoxItem index to Visibility
        /// </summary>
        /// <param name="value">The ListBoxItem</param>
        /// <param name="targetType"></param>
        /// <param name="parameter">The base index</param>
        /// <param name="culture"></param>
        /// <returns>Visibility. Visible, if index smaller than base index; otherwise Collapsed</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ListBoxItem item = value as ListBoxItem;

            if (item is null)
            {
                // A non-item value returns "?" rather than a Visibility.
                return "?";
            }

            // A missing or unparsable parameter leaves the threshold at 0, which hides every
            // entry.
            int baseIndex = 0;

            switch (parameter)
            {
                case int i:
                    baseIndex = i;
                    break;
                // A XAML ConverterParameter arrives as a string, so it is parsed as well as taken
                // as an int.
                case string s when int.TryParse(s, out int parsedIndex):
                    baseIndex = parsedIndex;
                    break;
            }

            ListBox parentItemsControl = ItemsControl.ItemsControlFromItemContainer(item) as ListBox;
            int? index = parentItemsControl?.ItemContainerGenerator?.IndexFromContainer(item);

            // A null index compares false and so collapses the entry; with threshold 3, indexes 0
            // to 2 show.
            return index < baseIndex ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
