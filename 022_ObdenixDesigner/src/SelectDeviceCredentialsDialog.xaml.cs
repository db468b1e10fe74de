/*
 * A WPF dialog that collects a username and password for a device and stores them on it when
 * confirmed. The constructor binds the window to itself, chooses a display name, pre-fills and
 * possibly locks the username, and sets the initial focus. The OK handler validates the input,
 * copies the credentials onto the device according to its exact runtime type, and then closes the
 * dialog through DialogResult. DialogName and Username raise PropertyChanged so that bound
 * controls refresh when they are set.
 */
using System.ComponentModel;
using System.Windows;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for SelectDeviceCredentialsDialog.xaml
    /// </summary>
    public partial class SelectDeviceCredentialsDialog : INotifyPropertyChanged
    {
        private string _dialogName;
        private string _username;

        /// <summary>
        /// Typed as object, so every use has to check the runtime type and cast before assigning
        /// credentials.
        /// </summary>
        internal object Device { get; set; }

        public string DialogName
        {
            get => _dialogName;
            set
            {
                _dialogName = value;
                OnPropertyChanged("DialogName");
            }
        }

        public string Username
        {
            get => _username;
            set
            {
                _username = value;
                OnPropertyChanged("Username");
            }
        }

        public SelectDeviceCredentialsDialog(IoTDevice device, string defaultUserName = null)
        {
            // DataContext is set before InitializeComponent so bindings in the XAML resolve
            // against this instance as soon as they are created.
            DataContext = this;
            InitializeComponent();
            Device = device;

            // && binds tighter than ||, so the IP address is shown when the name is empty or
            // wrapped in braces. For example, "{abc}" shows the IP address, while "abc" shows
            // itself.
            if (device.Name.IsNullOrEmpty() || device.Name.StartsWith("{") && device.Name.EndsWith("}"))
            {
                // No name or magic reference
                DialogName = device.IPAddress;
            }
            else
            {
                DialogName = device.Name;
            }

            if (defaultUserName.IsNotNullOrEmpty())
            {
                this.Username = defaultUserName;
                // Case-sensitive match: only the exact "ObdenixAdmin" locks the field; other
                // defaults stay editable.
                if (defaultUserName.Equals("ObdenixAdmin"))
                {
                    this.UsernameTextBox.IsReadOnly = true;
                }
            }


            // GetType() is an exact comparison, so subclasses of ObdenixEdgeDevice get the
            // username focus and no password tip.
            if (this.Device.GetType() == typeof(ObdenixEdgeDevice))
            {
                PasswordLabel.Tip = ResourcesHelper.GetValue("SelectDeviceDialog_TheIndividualPasswordCanBeFoundInThePackagingOfTheObdenixE");
                PasswordTextBox.Focus();
            }
            else
            {
                UsernameTextBox.Focus();
            }
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            if (Username.IsNullOrWhiteSpace())
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_SpecifyUsername_"));
                UsernameTextBox.Focus();
                return;
            }

            // A device of any other type gets no credentials, yet the dialog still closes with
            // DialogResult true.
            if (Device.GetType() == typeof(ObdenixDevice))
            {
                var obdenixDevice = (ObdenixDevice) Device;
                obdenixDevice.Username = Username;
                obdenixDevice.Password = PasswordTextBox.Password;
            }
            else if (Device.GetType() == typeof(ObdenixEdgeDevice))
            {
                // Only edge devices require a password; ObdenixDevice accepts an empty one.
                if (PasswordTextBox.Password.IsNullOrWhiteSpace())
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_SpecifyPassword_"));
                    PasswordTextBox.Focus();
                    return;
                }

                var edgeDevice = (ObdenixEdgeDevice) Device;
                edgeDevice.Username = Username;
                edgeDevice.Password = PasswordTextBox.Password;
            }

            // Setting DialogResult closes the modal dialog, and ShowDialog returns true.
            DialogResult = true;
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
