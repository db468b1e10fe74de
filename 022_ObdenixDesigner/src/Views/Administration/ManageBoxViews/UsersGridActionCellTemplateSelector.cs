using System;
using System.Windows.Controls;
using Obdenix.Designer.Views.ViewModels.ManageBox;
using System.Windows;

namespace Obdenix.Designer.Views.Administration.ManageBoxViews
{
    /// <summary>
    /// Template selector for the DataGridTemplateColumn that shows the Delete/Edit button.
    /// If the user that is connected to the Box is represented by the certain row, then the Edit button is displayed,
    /// otherwise the Delete button is shown.
    /// </summary>
    public class UsersGridActionCellTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The order of the checks sets priority: connected user, then new user, then empty-ID row,
        /// then delete.
        /// </summary>
        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            var parent = UsersAndRolesTabView.Current;

            if (item != null)
            {
                var user = item as UserViewModel;

                var username = user.Username;
                var connectedBoxUsername = ObdenixBoxManageDialog.Current.ViewModel.SelectedDevice.Username;

                // The connected account never gets a delete button, only edit, so it cannot remove
                // itself.
                if (string.Equals(username, connectedBoxUsername, StringComparison.InvariantCultureIgnoreCase))
                {
                    return parent.Resources["ActionEditTemplate"] as DataTemplate;
                }

                // A new user takes its template even if its ID is also Guid.Empty, because this
                // check comes first.
                if (user.IsNew)
                {
                    return parent.Resources["ActionEditDeleteNewUserTemplate"] as DataTemplate;
                }

                if (string.Equals(user.ID, Guid.Empty.ToString(),
                                    StringComparison.InvariantCultureIgnoreCase))
                {
                    return parent.Resources["ActionEmptyTemplate"] as DataTemplate;
                }

                // Every remaining user gets the delete button.
                return parent.Resources["ActionDeleteTemplate"] as DataTemplate;
            }

            return null;
        }
    }
}
