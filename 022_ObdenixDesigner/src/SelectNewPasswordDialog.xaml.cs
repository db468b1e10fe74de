/*
 * Asks for a new password twice and returns it only when both entries are valid. PasswordHelper
 * must accept the password, the confirmation must be non-empty, and the two must match exactly.
 * Every failed check keeps the dialog open and moves focus to the field to retype. Password is set
 * and the dialog closes with true only when all three checks pass.
 */
namespace Obdenix.Designer
{
  using Obdenix.Designer.Helpers;
  using System;
  using System.Threading.Tasks;
  using System.Windows;

  public partial class SelectNewPasswordDialog
  {
    /// <summary>
    /// Set only on the success path, so it stays null when the dialog is cancelled.
    /// </summary>
    public string Password { get; private set; }

    internal SelectNewPasswordDialog()
    {
      this.TryRun(delegate
      {
        this.InitializeComponent();
        this.NewPasswordBox.Focus();
      });
    }

    private async void OnOKButtonClick(object sender, RoutedEventArgs e)
    {
      await this.TryRunAsync(async () =>
      {
        // When validation fails, the confirmation is cleared so both boxes must be typed again.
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

        // The comparison is ordinal and case-sensitive: "Abc" and "abc" do not match.
        if (!this.NewPasswordBox.Password.Equals(this.ConfirmNewPasswordBox.Password))
        {
          MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SetDevicePasswordDialog_NewPasswordAndTheConfirmationOfTheNewPasswordDon_tMatch_"));
          this.NewPasswordBox.Focus();
          return;
        }

        this.Password = this.NewPasswordBox.Password;
        // Setting DialogResult closes a window shown with ShowDialog, and the caller then reads
        // Password.
        this.DialogResult = true;
      }).ConfigureAwait(false);
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
      this.TryRun(delegate { this.DialogResult = false; });
    }
  }
}
