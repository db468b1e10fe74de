/*
 * Shows one web authentication setting as a combo box holding only its type name, plus the
 * credential fields that fit that kind of authentication. The form is built by LoadAuthentication,
 * which runs both when the Authentication property is assigned and when the control loads. A value
 * set before loading is therefore drawn twice, with the same result. The property setter is the
 * only writer of the backing field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Views.ConnectionManager;

/// <summary>
/// Interaction logic for EditWebAuthentication.xaml
/// </summary>
public partial class EditWebAuthentication
{
    /// <summary>
    /// Null stands for no authentication and is shown as "None" with every credential field hidden.
    /// </summary>
    private WebAuthInfo _authentication;

    internal WebAuthInfo Authentication
    {
        get => _authentication;
        set
        {
            _authentication = value;
            LoadAuthentication();
        }
    }

    public EditWebAuthentication()
    {
        InitializeComponent();
    }

    private void OnLoaded(object sender, RoutedEventArgs args)
    {
        LoadAuthentication();
    }

    /// <summary>
    /// Rebuilds the form from _authentication: it makes every field visible, then fills the fields
    /// that match the runtime type and collapses the rest. Because the first matching pattern wins,
    /// the case order matters if one of these types derives from another.
    /// </summary>
    private void LoadAuthentication()
    {
        AuthenticationTypeCombo.Items.Clear();
        // The combo box always ends up with exactly one item, the type name or "None", and that
        // item is selected.
        AuthenticationTypeCombo.Items.Add(_authentication?.AuthenticationType ?? "None");
        AuthenticationTypeCombo.SelectedIndex = 0;

        // Everything is reset to visible first so that fields collapsed by an earlier call come
        // back when the authentication kind changes.
        UserNameLabel.Visibility = UserNameTextBox.Visibility = Visibility.Visible;
        PasswordLabel.Visibility = PasswordPasswordBox.Visibility = Visibility.Visible;
        TokenLabel.Visibility = TokenPasswordBox.Visibility = Visibility.Visible;
        RefreshTokenLabel.Visibility = RefreshTokenPasswordBox.Visibility = Visibility.Visible;
        AccessTokenLabel.Visibility = AccessTokenPasswordBox.Visibility = Visibility.Visible;
        switch (_authentication)
        {
            // Basic and the Abas kind both show only the user name and password.
            case WebAuthBasicInfo auth:
                UserNameTextBox.Text = auth.UserName;
                PasswordPasswordBox.Password = auth.Password;
                TokenLabel.Visibility = TokenPasswordBox.Visibility = Visibility.Collapsed;
                RefreshTokenLabel.Visibility = RefreshTokenPasswordBox.Visibility = Visibility.Collapsed;
                AccessTokenLabel.Visibility = AccessTokenPasswordBox.Visibility = Visibility.Collapsed;
                break;
            case WebAuthAbasInfo auth:
                UserNameTextBox.Text = auth.UserName;
                PasswordPasswordBox.Password = auth.Password;
                TokenLabel.Visibility = TokenPasswordBox.Visibility = Visibility.Collapsed;
                RefreshTokenLabel.Visibility = RefreshTokenPasswordBox.Visibility = Visibility.Collapsed;
                AccessTokenLabel.Visibility = AccessTokenPasswordBox.Visibility = Visibility.Collapsed;
                break;
            case WebAuthOAuthInfo auth:
                RefreshTokenPasswordBox.Password = auth.RefreshToken;
                AccessTokenPasswordBox.Password = auth.Expires < DateTime.Now ? auth.AccessToken : string.Empty;
                UserNameLabel.Visibility = UserNameTextBox.Visibility = Visibility.Collapsed;
                PasswordLabel.Visibility = PasswordPasswordBox.Visibility = Visibility.Collapsed;
                TokenLabel.Visibility = TokenPasswordBox.Visibility = Visibility.Collapsed;
                break;
            // A bearer setting shows only its single token box.
            case WebAuthBearerInfo auth:
                TokenPasswordBox.Password = auth.Token;
                UserNameLabel.Visibility = UserNameTextBox.Visibility = Visibility.Collapsed;
                PasswordLabel.Visibility = PasswordPasswordBox.Visibility = Visibility.Collapsed;
                RefreshTokenLabel.Visibility = RefreshTokenPasswordBox.Visibility = Visibility.Collapsed;
                AccessTokenLabel.Visibility = AccessTokenPasswordBox.Visibility = Visibility.Collapsed;
                break;
            // Null or any other type hides every credential field, leaving just the type combo
            // box.
            default:
                UserNameLabel.Visibility = UserNameTextBox.Visibility = Visibility.Collapsed;
                PasswordLabel.Visibility = PasswordPasswordBox.Visibility = Visibility.Collapsed;
                TokenLabel.Visibility = TokenPasswordBox.Visibility = Visibility.Collapsed;
                RefreshTokenLabel.Visibility = RefreshTokenPasswordBox.Visibility = Visibility.Collapsed;
                AccessTokenLabel.Visibility = AccessTokenPasswordBox.Visibility = Visibility.Collapsed;
                break;
        }
    }
}
