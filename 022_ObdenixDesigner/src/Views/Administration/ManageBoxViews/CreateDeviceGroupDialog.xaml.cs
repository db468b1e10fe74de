/*
 * Collects a device group name for both creating and renaming a group. The constructor fills the
 * text box and picks the title from whether a name was passed. OK rejects an empty box, stores the
 * text in Group and sets a true dialog result.
 */
namespace Obdenix.Designer.Views.Administration.ManageBoxViews
{
    using Controls;
    using Helpers;

    public partial class CreateDeviceGroupDialog
    {
        /// <summary>
        /// Set only when OK passes the empty check, so callers should read it only after a true
        /// dialog result.
        /// </summary>
        public string? Group { get; set; }


        public CreateDeviceGroupDialog(string? groupName = null)
        {
            InitializeComponent();
            NewGroupTextBox.Text = groupName;
            // A null, empty or whitespace name selects the create title, and any other name
            // selects the rename title.
            Title = string.IsNullOrWhiteSpace(groupName) ? ResourcesHelper.GetValue("CreateDeviceGroupDialog_CreateNewGroup") : ResourcesHelper.GetValue("CreateDeviceGroupDialog_RenameGroup");
        }

        private async void OnOKButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.TryRun(async () =>
            {
                // On an empty box the error is shown and the dialog stays open with Group
                // unchanged.
                if (NewGroupTextBox.Text.IsNullOrEmpty())
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_GroupNameNotValid"));
                    return;
                }

                // Don't save here to the device!
                this.Group = NewGroupTextBox.Text;

                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.TryRun(() => { DialogResult = false; });
        }
    }
}
