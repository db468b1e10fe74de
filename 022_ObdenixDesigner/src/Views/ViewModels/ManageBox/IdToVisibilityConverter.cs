using System;
using System.Globalization;
using System.Windows.Data;

namespace Obdenix.Designer.Views.ViewModels.ManageBox
{
    /// <summary>
    /// converts Mediaitem in the grid to boolean for the visibility of an image or text content
    /// </summary>
    internal class IdToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Shared instance for use from XAML.
        /// </summary>
        public static IdToVisibilityConverter Instance = new IdToVisibilityConverter();

        /// <summary>
        /// A null or non-string value gives true. Only the all-zero Guid string, in any case, gives
        /// false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var mediaitem = value as string;
            if (mediaitem == null)
            {
                return true;
            }

            var image = !mediaitem.Equals(Guid.Empty.ToString(), StringComparison.InvariantCultureIgnoreCase);

            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
