/*
 * Runs in one of two modes, chosen by the constructor used. Device mode changes a device's
 * password, optionally checking the old one first. It then runs
 * DeviceHelper.SetDevicePasswordAsync through TaskRunner and stores the new password on Device.
 * User-edit mode changes the username and password of an entry in a UserViewModel collection and
 * rejects a name that another entry already uses. OnOKButtonClick picks the mode by whether
 * UserToEdit is set, and both modes repeat the same checks on the new password and its
 * confirmation.
 */
namespace Obdenix.Designer
{
  using Obdenix.Designer.Core;
  using Obdenix.Designer.Helpers;
  using System.Linq;
  using System.Threading.Tasks;
  using System.Windows;
  using System.Windows.Controls;
  using System.Collections.ObjectModel;
  using Views.ViewModels.ManageBox;

  public partial class SetDevicePasswordDialog
  {
    /// <summary>
    /// True when the device had no username. At OK, the typed old password is then stored as
    /// Device.Password.
    /// </summary>
    private bool _userUnknown;
    /// <summary>
    /// Set only in user-edit mode. It is searched to find the edited entry and to reject a
    /// duplicate username.
    /// </summary>
    private ObservableCollection<UserViewModel> _users;
    /// <summary>
    /// When false, the old-password checks and the confirmation prompt before the change are
    /// skipped.
    /// </summary>
    private bool _oldPasswordNecessary;

    /// <summary>
    /// used to edit an existing user
    /// </summary>
    private UserViewModel UserToEdit { get; set; }

    /// <summary>
    /// Set only by the device constructor. User-edit mode leaves it null and never reaches the code
    /// that reads it.
    /// </summary>
    internal ObdenixDevice Device { get; set; }


    internal SetDevicePasswordDialog(ObdenixDevice device, bool oldPwNecessary = true)
    {
      this.TryRun(delegate
      {
        this.InitializeComponent();

        Device = device.GetOrThrowIfNull(nameof(device));

        if (string.IsNullOrEmpty(device.Username))
        {
          _userUnknown = true;
          // The caller's device object is changed here: it gets a fixed default username and the
          // admin flag. Because of that flag, the policy info box below is hidden.
          device.Username = "pbadmin";
          device.IsWindowsAdminUser = true.ToString();
        }
        else
        {
          // Shown only when the debug-functions setting is on and the device is an admin user. The
          // unknown-user branch does not touch its visibility.
          this.PromptForPasswordChangeCheckBox.Visibility = Helpers.SettingsHelper.ReadShowDebugFunctions() && device.IsWindowsAdminUser.AsBoolean() ? Visibility.Visible : Visibility.Collapsed;
        }

        if (device.IsWindowsAdminUser.AsBoolean())
        {
          this.PasswordPolicyInfoBox.Visibility = Visibility.Collapsed;
        }

        // The device name is shown, or the IP address when the name is null or empty.
        this.DeviceNameHolder.Text = Device.Name.IsNotNullOrEmpty() ? Device.Name : Device.IPAddress;

        this.UsernameBox.Text = Device.Username;

        _oldPasswordNecessary = oldPwNecessary;

        // Without an old password, its fields are hidden and focus goes to the new password. The
        // return skips focusing the hidden old-password box.
        if (!_oldPasswordNecessary)
        {
          this.OldPasswordLabel.Visibility = Visibility.Collapsed;
          this.OldPasswordBox.Visibility = Visibility.Collapsed;
          this.NewPasswordBox.Focus();
          return;
        }

        this.OldPasswordBox.Focus();
      });
    }

    /// <summary>
    /// Constructor for editing an existing user
    /// </summary>
    public SetDevicePasswordDialog(UserViewModel user, ObservableCollection<UserViewModel> viewModelUsers)
    {
      this.TryRun(() =>
      {
        this.InitializeComponent();

        this.UserToEdit = user;
        this._users = viewModelUsers;

        this.UsernameBox.Text = user.Username;
        // Editable in this mode, so OK can also rename the user.
        this.UsernameBox.IsReadOnly = false;

        this._oldPasswordNecessary = false;
        this.OldPasswordLabel.Visibility = Visibility.Collapsed;
        this.OldPasswordBox.Visibility = Visibility.Collapsed;
        this.NewPasswordBox.Focus();

        // show existing password, because we want to change it, we need to see it
        this.NewPasswordBox.Password = user.Password;
        // With both boxes prefilled alike, the match check passes unless the user edits one of
        // them.
        this.ConfirmNewPasswordBox.Password = user.Password;

        // Hidden because this mode makes no call to a device.
        this.PromptForPasswordChangeCheckBox.Visibility = Visibility.Collapsed;
      });
    }

    private async void OnOKButtonClick(object sender, RoutedEventArgs e)
    {
      // User-edit mode. The return after it keeps the device path from running.
      if (this.UserToEdit is not null)
      {
        await this.TryRunAsync(async () =>
        {
          // Same validation as the device path, except the admin argument is always false here.
          if (!PasswordHelper.ValidateBoxPassword(this.NewPasswordBox.Password, this, false, true))
          {
            this.ConfirmNewPasswordBox.Password = string.Empty;
            this.NewPasswordBox.Focus();
            return;
          }

          if (this.ConfirmNewPasswordBox.Password.Length == 0)
          {
            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SetDevicePasswordDialog_TheConfirmationOfTheNewPasswordIsNotDefined_"));
            this.ConfirmNewPasswordBox.Focus();
            return;
          }

          if (!this.NewPasswordBox.Password.Equals(this.ConfirmNewPasswordBox.Password))
          {
            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SetDevicePasswordDialog_NewPasswordAndTheConfirmationOfTheNewPasswordDon_tMatch_"));
            this.NewPasswordBox.Focus();
            return;
          }

          // get existing user
          var existingUser = _users.FirstOrDefault(u => u.Username.Equals(UserToEdit.Username, System.StringComparison.InvariantCultureIgnoreCase));

          // check whether a user with the username already exists
          if (_users.Any(u => !u.Username.Equals(existingUser.Username, System.StringComparison.InvariantCultureIgnoreCase) && u.Username.Equals(this.UsernameBox.Text, System.StringComparison.InvariantCultureIgnoreCase)))
          {
            // Example: renaming "user1" to "USER2" fails if "user2" exists. Renaming "user1" to
            // "USER1" passes because the entry's own name is left out of the check.
            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_AUserWithThisUsernameAlreadyExists_"));
            return;
          }

          // update user in model
          existingUser.Username = this.UsernameBox.Text;
          // The entry found in the collection is changed before the dialog closes with true.
          existingUser.Password = this.NewPasswordBox.Password;

          this.DialogResult = true;
        }).ConfigureAwait(false);

        return;
      }

      await this.TryRunAsync(async () =>
      {
        // For an unknown user, the typed old password becomes the stored one, so the equality
        // check below passes whenever the box is non-empty.
        if (_userUnknown)
        {
          Device.Password = this.OldPasswordBox.Password;
        }

        if (_oldPasswordNecessary)
        {
          if (this.OldPasswordBox.Password.Length == 0)
          {
            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SetDevicePasswordDialog_OldPasswordIsNotDefined_"));
            this.OldPasswordBox.Focus();
            return;
          }

          // Ordinal, case-sensitive comparison against the password stored on Device.
          if (!this.Device.Password.Equals(this.OldPasswordBox.Password))
          {
            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SetDevicePasswordDialog_OldPasswordIsIncorrect_"));
            this.OldPasswordBox.Focus();
            return;
          }
        }

        // The device's admin flag is passed here, while the user-edit path passes false.
        if (!PasswordHelper.ValidateBoxPassword(this.NewPasswordBox.Password, this, this.Device.IsWindowsAdminUser.AsBoolean(), true))
        {
          this.ConfirmNewPasswordBox.Password = string.Empty;
          this.NewPasswordBox.Focus();
          return;
        }

        if (this.ConfirmNewPasswordBox.Password.Length == 0)
        {
          MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SetDevicePasswordDialog_TheConfirmationOfTheNewPasswordIsNotDefined_"));
          this.ConfirmNewPasswordBox.Focus();
          return;
        }

        if (!this.NewPasswordBox.Password.Equals(this.ConfirmNewPasswordBox.Password))
        {
          MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SetDevicePasswordDialog_NewPasswordAndTheConfirmationOfTheNewPasswordDon_tMatch_"));
          this.NewPasswordBox.Focus();
          return;
        }

        // Rejects setting the same text that is in the old-password box.
        if (this.NewPasswordBox.Password.Equals(this.OldPasswordBox.Password))
        {
          MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SetDevicePasswordDialog_NewAndOldPasswordAreTheSame_"));
          this.NewPasswordBox.Focus();
          return;
        }

        // Copied into locals before the task starts, so the task uses the values as they are at
        // this point.
        string newPassword = this.NewPasswordBox.Password;
        bool promptForPasswordChange = this.PromptForPasswordChangeCheckBox?.IsChecked == true;

        // Show confirmation message box only when a new password (not the device's first password) is set.
        if (_oldPasswordNecessary)
        {
          // The admin flag decides which warning text is shown.
          string confirmMessage = this.Device.IsWindowsAdminUser.AsBoolean() ? ResourcesHelper.GetValue("SetDevicePasswordDialog_ChangingTheAdminUserPasswordCannotBeRevertedChangeNow") : ResourcesHelper.GetValue("SetDevicePasswordDialog_PasswordChangeCannotBeUndoneChangePasswordNow");

          // Declining clears the confirmation and leaves the dialog open without calling the
          // device.
          if (!MessageBoxHelper.Confirm(this, confirmMessage))
          {
            this.ConfirmNewPasswordBox.Password = string.Empty;
            this.NewPasswordBox.Focus();
            return;
          }
        }

        var result = await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("SetDevicePasswordDialog_ChangingBoxPassword_"), async cancellationToken =>
        {
          await DeviceHelper.SetDevicePasswordAsync(Device, newPassword, cancellationToken, promptForPasswordChange).ConfigureAwait(false);
        }).ConfigureAwait(true);

        result.Handle(() =>
        {
          // Device.Password is replaced only when Handle invokes this callback, so the stored
          // value never changes on the other paths.
          Device.Password = newPassword;
          this.DialogResult = true;
        });
      }).ConfigureAwait(false);
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
      // Any changes the constructor made to Device, such as the default username and admin flag,
      // remain after cancel.
      this.TryRun(delegate { this.DialogResult = false; });
    }
  }
}
