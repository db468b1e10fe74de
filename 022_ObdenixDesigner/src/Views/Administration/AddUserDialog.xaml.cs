using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Obdenix.Designer.Helpers;
using Obdenix.Designer;
using Obdenix.Designer.Views.ViewModels.ManageBox;

namespace Obdenix.Designer.Views.Administration;

/// <summary>
/// Interaction logic for AddUserDialog.xaml
/// </summary>
public partial class AddUserDialog
{
    private readonly IList<UserViewModel> _users;

    public UserViewModel User { get; private set; }

    /// <summary>
    /// The list is only read, to reject duplicate usernames.
    /// </summary>
    public AddUserDialog(IList<UserViewModel> users)
    {
        this.InitializeComponent();
        this._users = users;
    }

    private static string GeneratePassword()
    {
        string password = string.Empty;
        var attempt = 0;
        while (!Helpers.PasswordHelper.ValidateBoxPassword(password, null, false, false) && (attempt++ < 50))
        {
            using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                var randomNumber = new byte[8];
                rng.GetBytes(randomNumber);
                password = Convert.ToBase64String(randomNumber);
            }
        }
        return (attempt < 50) ? password : string.Empty;
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        this.DialogResult = false;
    }

    private void OKButton_Click(object sender, RoutedEventArgs e)
    {
        if (UsernameTextbox.Text.IsNullOrEmpty())
        {
            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_EnterUsername_"));
            return;
        }

        // The comparison ignores case, so "Admin" and "admin" count as the same user.
        if (this._users.Any(u => u.Username.Equals(UsernameTextbox.Text, StringComparison.InvariantCultureIgnoreCase)))
        {
            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_AUserWithThisUsernameAlreadyExists_"));
            return;
        }

        if (!PasswordTextbox.Password.Equals(ConfirmNewPasswordBox.Password))
        {
            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SetDevicePasswordDialog_NewPasswordAndTheConfirmationOfTheNewPasswordDon_tMatch_"));
            return;
        }

        // ValidateBoxPassword shows its own error with this window as parent, so a failure here
        // only returns.
        if (!Helpers.PasswordHelper.ValidateBoxPassword(PasswordTextbox.Password, this, false, true))
        {
            return;
        }

        // User is set only on success and stays null when the dialog is cancelled.
        this.User = new UserViewModel
        {
            Username = UsernameTextbox.Text,
            Password = PasswordTextbox.Password,
            IsNew = true,
            ID = Guid.NewGuid().ToString()
        };
        this.DialogResult = true;
    }

    /// <summary>
    /// XAML attaches this handler to the username box, so pressing Enter there runs the full OK
    /// validation.
    /// </summary>
    private void PasswordTextbox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.Enter)
            OKButton_Click(sender, e);
    }
}
