/*
 * Modal window that asks for a password and, when OK is clicked, stores the entered text in
 * Password and closes with a true DialogResult.
 */
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for PasswordGetDialog.xaml
    /// </summary>
    public partial class PasswordGetDialog : System.Windows.Window
    {
        internal string Password { get; private set; }

        internal PasswordGetDialog()
        {
            InitializeComponent();
            // Focus goes to the password box at construction so the user can type without clicking
            // first.
            PasswordTextBox.Focus();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // When IsNullOrEmpty reports true, Password is set to string.Empty rather than the
                // box's value.
                this.Password = PasswordTextBox.Password.IsNullOrEmpty() ? string.Empty : PasswordTextBox.Password;
                DialogResult = true;
            });
        }
    }
}
