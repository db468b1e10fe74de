/*
 * Chooses the visibility of a users-grid action button by comparing the row's username with the
 * username of the selected device in the current manage dialog. The comparison ignores case.
 */
using Syncfusion.Data.Extensions;
using System;
using System.Windows.Data;

namespace Obdenix.Designer.Views.Administration.ManageBoxViews
{
    public class UsersGridActionButtonVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// A shared instance that XAML can reference statically.
        /// </summary>
        public static UsersGridActionButtonVisibilityConverter Instance = new UsersGridActionButtonVisibilityConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var username = value as string;
            var connUsername = ObdenixBoxManageDialog.Current.ViewModel.SelectedDevice.Username;

            // With parameter "edit", the button shows only on the connected user's row. Any other
            // parameter gives the opposite result, so the two buttons are never both visible for
            // one row. Two null usernames count as equal.
            if ((string)parameter == "edit")
            {
                if (string.Equals(username, connUsername, StringComparison.InvariantCultureIgnoreCase))
                {
                    return System.Windows.Visibility.Visible;
                }
                else
                {
                    return System.Windows.Visibility.Collapsed;
                }
            }

            if (string.Equals(username, connUsername, StringComparison.InvariantCultureIgnoreCase))
            {
                return System.Windows.Visibility.Collapsed;
            }
            else
            {
                return System.Windows.Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
