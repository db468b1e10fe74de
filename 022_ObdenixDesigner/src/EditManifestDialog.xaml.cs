/*
 * Edits a ManifestInfo through an EditManifestDialogViewModel built around it. It can also set,
 * change or remove the project password. OnLoaded adapts the password controls to whether the
 * manifest already has a HashedKey. OK runs the view model's validation and then UpdatePassword,
 * and closes the dialog only when both pass.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using Obdenix.Designer.Controls;

namespace Obdenix.Designer
{
    using Obdenix.Designer.Core;
	using Obdenix.Designer.DataModels;

	/// <summary>
	/// Interaction logic for EditManifestDialog.xaml
	/// </summary>
	public partial class EditManifestDialog : ObdenixWindow
	{
		/// <summary>
		/// Valid only while DataContext is the view model set in the constructor.
		/// </summary>
		internal EditManifestDialogViewModel ViewModel
        {
			get { return (EditManifestDialogViewModel)this.DataContext; }
        }

		internal EditManifestDialog(ManifestInfo manifest)
		{
			this.InitializeComponent();

			this.DataContext = new EditManifestDialogViewModel(manifest);
		}

		private void OnLoaded(object sender, RoutedEventArgs args)
		{
			// An empty HashedKey means no password exists yet, so the old-password row is hidden
			// and the add-password checkbox is shown.
			if (string.IsNullOrEmpty(this.ViewModel.Manifest.HashedKey))
			{
				OldPasswordLabel.Visibility = Visibility.Collapsed;
				OldPasswordBox.Visibility = Visibility.Collapsed;
				AddPasswordCheckBox.Visibility = Visibility.Visible;
			}
			else
			{
				AddPasswordCheckBox.Content = ResourcesHelper.GetValue("EditManifestDialog_ChangePasswordOfProject");
			}

			// The password boxes start disabled until the checkbox is ticked.
			this.TogglePasswordFields(false);
		}

		private void OnOkButtonClick(object sender, RoutedEventArgs e)
		{
			this.TryRun(() =>
			{
				if (!this.ViewModel.Validate(out string message))
				{
					MessageBoxHelper.ShowError(this, message);
					return;
				}

				if (!this.UpdatePassword())
                {
					return;
                }

				this.DialogResult = true;
			});
		}

		private void OnCancelButtonClick(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		private bool UpdatePassword()
        {
            // With the checkbox unticked, the password is left unchanged and the method reports
            // success.
            if (!this.AddPasswordCheckBox.IsChecked.Value)
			{
				return true;
			}

            // For a manifest with no password, the previous password recorded below is the default
            // key returned by CryptoHelper.
            var oldPassword = CryptoHelper.GetObfuscationKey();
            if (!string.IsNullOrEmpty(this.ViewModel.Manifest.HashedKey))
			{
				oldPassword = this.OldPasswordBox.Password;
                // The typed current password is checked against the stored salted hash, and a
                // mismatch stops the save.
                if (!CryptoHelper.ValidateBase64SaltedPassword(oldPassword, this.ViewModel.Manifest.HashedKey))
                {
					MessageBoxHelper.Show(this, "The current password is not correct, try again please.");
					return false;
                }
			}

            // Both entries are trimmed before the exact comparison, so "abc " and "abc" count as
            // equal.
            var newPassword = this.NewPasswordBox.Password.Trim();
            var confirmPassword = this.ConfirmPasswordBox.Password.Trim();
			if (!newPassword.Equals(confirmPassword, StringComparison.InvariantCulture))
            {
				MessageBoxHelper.Show(this, "The new password and the confirmation password must match.");
				return false;
			}

            // An empty new password on a protected manifest removes its protection, so the user
            // must confirm. On an unprotected manifest it is accepted without asking.
            if (!string.IsNullOrEmpty(this.ViewModel.Manifest.HashedKey) && string.IsNullOrEmpty(newPassword))
            {
				var res = MessageBoxHelper.Confirm(this, $"The new password is empty. Thus the package will be unencrypted in the future. Are you sure you want to continue?");
				if (!res)
                {
					return false;
                }
            }

			this.ViewModel.Manifest.Key = newPassword;
			var mainViewModel = MainWindow.Current.ViewModel;
            // The main view model's value is filled only while it is null, so after several edits
            // it still holds the earliest previous password.
            if (mainViewModel.OldCertificatePassword == null)
            {
				mainViewModel.OldCertificatePassword = oldPassword;
			}

			return true;
		}

		private void AddPasswordCheckBoxClick(object sender, RoutedEventArgs e)
        {
			this.TogglePasswordFields(this.AddPasswordCheckBox.IsChecked.Value);
		}

		private void TogglePasswordFields(bool val)
        {
			this.OldPasswordBox.IsEnabled = this.NewPasswordBox.IsEnabled = this.ConfirmPasswordBox.IsEnabled = val;
		}
	}
}
