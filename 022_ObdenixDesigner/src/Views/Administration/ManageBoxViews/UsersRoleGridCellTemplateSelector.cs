using System;
using System.Windows.Controls;
using Obdenix.Designer.Views.ViewModels.ManageBox;
using System.Windows;

namespace Obdenix.Designer.Views.Administration.ManageBoxViews
{
    /// <summary>
    /// Template selector for the DataGridTemplateColumn that shows the Role Name of a certain user. 
    /// If the user is connected to the Box, then the current Role column will not be editable.
    /// </summary>
    public class UsersRoleGridCellTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Chooses a read-only role cell for the connected user and for the row whose ID is
        /// Guid.Empty, and an editable cell otherwise.
        /// </summary>
        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            var parent = UsersAndRolesTabView.Current;

            if (item != null)
            {
                // An item that is not a UserViewModel becomes null and throws on the next line.
                var user = item as UserViewModel;

                var username = user.Username;
                var connectedBoxUsername = ObdenixBoxManageDialog.Current.ViewModel.SelectedDevice.Username;
                var isCurentUser = string.Equals(username, connectedBoxUsername, StringComparison.InvariantCultureIgnoreCase);

                // The ID is compared as a string, ignoring case, against the all-zero GUID text.
                if (isCurentUser || string.Equals(user.ID, Guid.Empty.ToString(),
                                    StringComparison.InvariantCultureIgnoreCase))
                {
                    return parent.Resources["UsersGridReadOnlyCellTemplate"] as DataTemplate;
                }
                else
                {
                    return parent.Resources["UsersGridCellTemplate"] as DataTemplate;
                }
            }

           // A null item gets no template.
           return null;
        }
    }
}
