/*
 * Asks for a device group name, both for new groups and for renaming: a non-blank initial name
 * fills the text box and picks the rename title. OK copies the text into Group and closes with
 * true; Cancel closes with false.
 */
using System.Windows;

namespace Obdenix.Designer.Views.Administration.ManageEdgeViews
{
    public partial class CreateDeviceGroupDialog : Window
    {
        public string Group { get; set; }

        public CreateDeviceGroupDialog(string groupName = null)
        {
            this.InitializeComponent();
            this.NewGroupTextBox.Text = groupName;
            this.Title = string.IsNullOrWhiteSpace(groupName) ? ResourcesHelper.GetValue("CreateDeviceGroupDialog_CreateNewGroup") : ResourcesHelper.GetValue("CreateDeviceGroupDialog_RenameGroup");
        }

        private async void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(async () =>
            {
                this.Group = this.NewGroupTextBox.Text;
                this.DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() => { this.DialogResult = false; });
        }
    }
}
