using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Obdenix.Designer.Helpers;
using Obdenix.Designer;
using Obdenix.Designer.ConnectionManager;

namespace Obdenix.Designer.Views.ConnectionManager;

/// <summary>
/// Interaction logic for GlobalConnectionsChangePasswordDialog.xaml
/// </summary>
public partial class GlobalConnectionsChangePasswordDialog
{
    private readonly byte[] _currentPassword;
    private readonly bool _isChange;

    public bool SavePassword { get; private set; }

    /// <summary>
    /// Create a new instance of the global connections password dialog.
    /// </summary>
    /// <param name="currentPassword">The current password of the global connections or null to indicate the creation of the password.</param>
    public GlobalConnectionsChangePasswordDialog(byte[] currentPassword)
    {
        InitializeComponent();

        // A null array means a password is being created; any non-null array, even an empty one,
        // means the existing password is being changed.
        this._isChange = currentPassword != null;

        // An empty array is stored as null, so ValidateOldPassword skips the in-memory key
        // comparison and checks against the connection files instead.
        if (currentPassword != null)
            this._currentPassword = currentPassword.SequenceEqual([]) ? null : currentPassword;
    }

    private void OnLoaded(object sender, RoutedEventArgs args)
    {
        if (this._isChange)
        {
            // The checkbox starts checked only when a saved key file is already present.
            if (ConnectionManagerHelper.GlobalConnectionsKeyFileExists())
            {
                this.RememberPasswordCheckBox.IsChecked = this.SavePassword = true;
            }
            else
            {
                this.RememberPasswordCheckBox.IsChecked = this.SavePassword = false;
            }
            this.CurrentPasswordBox.Focus();
        }
        else
        {
            ShowNew();
        }
    }

    private void OnOkButtonClick(object sender, RoutedEventArgs args) => this.TryRun(() =>
    {
        // This is read before validation, so SavePassword follows the checkbox even when the
        // dialog stays open after a failed check.
        this.SavePassword = this.RememberPasswordCheckBox.IsChecked.GetValueOrDefault();

        // The old password is checked only when changing. On failure the current box is cleared
        // and the dialog stays open.
        if (this._isChange && !this.ValidateOldPassword())
        {
            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("GlobalConnectionsChangePasswordDialog_TheEnteredPasswordIsNotCorrect_"));
            this.CurrentPasswordBox.Password = string.Empty;
            return;
        }

        if (!this.ValidateNewPassword())
            return;

        this.DialogResult = true;
    });

    private void OnCancelButtonClick(object sender, RoutedEventArgs args)
    {
        this.DialogResult = false;
    }

    private void ShowNew()
    {
        HeadlineTextBlock.Text = ResourcesHelper.GetValue("GlobalConnectionsChangePasswordDialog_CreateNewPassword");
        NewPasswordBox.Focus();
        InitialDescriptionLabel.Visibility = Visibility.Visible;
        CurrentPasswordLabel.Visibility = Visibility.Collapsed;
        CurrentPasswordBox.Visibility = Visibility.Collapsed;
        // The current-password row is collapsed in this mode, so the window is made shorter than
        // the 420 set in XAML.
        this.Height = 350;
    }

    private bool ValidateNewPassword()
    {
        if (string.IsNullOrEmpty(NewPasswordBox.Password))
        {
            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("GlobalConnectionsChangePasswordDialog_TheNewPasswordMustNotBeEmpty_"));
            return false;
        }

        if (!NewPasswordBox.Password.Equals(ConfirmPasswordBox.Password, StringComparison.InvariantCulture))
        {
            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_TheConfirmationPasswordMustMatchTheNewPassword_"));
            return false;
        }

        return true;
    }

    private bool ValidateOldPassword()
    {
        if (string.IsNullOrEmpty(CurrentPasswordBox.Password))
        {
            return false;
        }

        // Quick path: compare the key derived from the entered text with the key held in memory.
        if (_currentPassword != null && _currentPassword.SequenceEqual(CryptoHelper.DeriveCryptographicKeyFromPassword(CurrentPasswordBox.Password)))
        {
            return true;
        }

        // To validate the old password, we try to open the LocalCon.pbcx as well as the HUBLocalCon.pbcx,
        // and validate the password was correct on any of those (which means, we need to find atleast one of those files)
        const string localConnectionFile = "LocalCon.pbcx";
        var localCon = ConnectionManagerHelper.ReadDesignerGlobalConnections(
            CryptoHelper.DeriveCryptographicKeyFromPassword(CurrentPasswordBox.Password), localConnectionFile);

        const string hubLocalConnectionFile = "HUBLocalCon.pbcx";
        var hubCon = ConnectionManagerHelper.ReadDesignerGlobalConnections(
            CryptoHelper.DeriveCryptographicKeyFromPassword(CurrentPasswordBox.Password), hubLocalConnectionFile);

        // A non-null result from either file counts as a correct password.
        return localCon != null || hubCon != null;
    }
}
