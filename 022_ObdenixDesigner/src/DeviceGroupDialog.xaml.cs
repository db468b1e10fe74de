/*
 * Lets the user either pick one of the given device groups or type a new group name, and exposes
 * the choice through Group once OK closes the dialog. Two radio buttons choose which input is
 * enabled, and each button handler runs its work through TryRun.
 */
namespace Obdenix.Designer
{
	using System.Collections.Generic;
	using System.Windows;

	/// <summary>
	/// Interaction logic for DeviceGroupDialog.xaml
	/// </summary>
	public partial class DeviceGroupDialog : Window
	{
		public string Group { get; set; }

		internal DeviceGroupDialog(List<string> groups)
		{
			this.TryRun(() =>
			{
				this.InitializeComponent();

				this.ExistingGroupComboBox.ItemsSource = groups;
				// The first group is preselected, so choosing the existing-group option without
				// touching the combo box still yields a name.
				this.ExistingGroupComboBox.SelectedIndex = 0;
			});
		}

		private async void OnOKButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(async () =>
			{
				if (this.ExistingGroupRadioButton.IsChecked.Value)
				{
					// The as-cast gives null when nothing is selected. A new name is taken as
					// typed, with no trimming and no empty check.
					this.Group = this.ExistingGroupComboBox.SelectedValue as string;
				}
				else
				{
					this.Group = this.NewGroupTextBox.Text;
				}

				this.DialogResult = true;
			});
		}

		private void OnCancelButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				this.DialogResult = false;
			});
		}

		private void OnGroupRadioButtonChecked(object sender, RoutedEventArgs e)
		{
			// This handler can run while InitializeComponent is still building the window, before
			// every named control has been assigned.
			if (this.ExistingGroupComboBox == null || this.ExistingGroupRadioButton == null || this.NewGroupTextBox == null || this.NewGroupRadioButton == null)
			{
				return;
			}

			this.ExistingGroupComboBox.IsEnabled = this.ExistingGroupRadioButton.IsChecked.Value;
			this.NewGroupTextBox.IsEnabled = this.NewGroupRadioButton.IsChecked.Value;
		}
	}
}
