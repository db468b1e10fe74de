/*
 * Password prompt that checks the entered Windows credentials with UserHelper and closes with a
 * true result only when they validate. In domain mode it also shows the domain and device sections
 * and prefixes the user name with the domain.
 */
using System.Windows;

namespace Obdenix.Runtime.Dialogs
{
    public partial class PasswordDialog
    {
        private readonly bool _domainAuthentication;

        private string Username { get; set; }

        private string Password { get; set; }

        public PasswordDialog(string title, string subtitle, bool domainAuthentication = false)
        {
            _domainAuthentication = domainAuthentication;
            InitializeComponent();
            TxtTitle.Text = title;
            TxtSubTitle.Text = subtitle;

            if (domainAuthentication)
            {
                DomainNameSection.Visibility = Visibility.Visible;
                DeviceNameSection.Visibility = Visibility.Visible;
            }
        }

        private void OnBtnOkClick(object sender, RoutedEventArgs e)
        {
            Username = UsernameTB.Text;
            Password = PasswordTB.Password;
            if (_domainAuthentication)
            {
                Username = DomainNameTxt.Text + "\\" + Username;
            }

            if (UserHelper.ValidateWindowsCredentials(Username, Password))
            {
                DialogResult = true;
            }
            else
            {
                // On failure the dialog stays open so the user can try again.
                MessageBox.Show("The entered windows credentials are incorrect.", "Incorrect login credentials", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OnBtnCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_domainAuthentication)
            {
                // Domain mode starts input at the domain name, otherwise at the user name.
                DomainNameTxt.Focus();
            }
            else
            {
                UsernameTB.Focus();
            }
        }
    }
}
