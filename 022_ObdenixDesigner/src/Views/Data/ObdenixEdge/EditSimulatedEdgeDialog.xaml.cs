using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Views.Data.ObdenixEdge
{
    /// <summary>
    /// Interaction logic for EditSimulatedEdgeDialog
    /// </summary>
    public partial class EditSimulatedEdgeDialog
    {
        /// <summary>
        /// The IP Address.
        /// </summary>
        /// <value>Address</value>
        public string Address { get; private set; }

        /// <summary>
        /// The TCP Port.
        /// </summary>
        /// <value>Port</value>
        public int Port { get; private set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public EditSimulatedEdgeDialog()
            : this(string.Empty)
        { }

        /// <summary>
        /// Costructor
        /// </summary>
        /// <param name="address">IP Address and Port</param>
        public EditSimulatedEdgeDialog(string address)
        {
            InitializeComponent();

            // Address null and Port -1 mean "not set", and ElementsToForm shows empty fields for
            // them.
            if (string.IsNullOrEmpty(address))
            {
                Address = null;
                Port = -1;
            }
            else
            {
                string[] tokens = address.Split(':');
                // Always true since Split returns at least one token; a single token such as
                // "host" is taken whole as the address.
                if (tokens.Length >= 1)
                {
                    string tempAddress = tokens.Length > 1
                        ? tokens.Take(tokens.Length - 1).Aggregate((a, b) => a + ":" + b)
                        : tokens[0];
                    Address = tempAddress;
                }

                if (tokens.Length >= 2)
                {
                    // An unparsable port becomes -1; the range check is left to FormToElements.
                    bool parsed = int.TryParse(tokens[tokens.Length - 1], out int tempPort);
                    Port = parsed ? tempPort : -1;
                }
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            this.TryRun(ElementsToForm);
        }

        /// <summary>
        /// Loads the IP address and the port to the form fields.
        /// </summary>
        private void ElementsToForm()
        {
            IpAddressTextBox.Text = Address ?? string.Empty;
            PortTextBox.Text = Port >= 0 ? Port.ToString() : string.Empty;
        }

        /// <summary>
        /// Saves the values from the form to the IP address and the port.
        /// Displays a message box, if the form inputs are not valid.
        /// </summary>
        /// <returns>False, if the form is not valid.</returns>
        private bool FormToElements()
        {
            // Each failed check resets its own property to the "not set" value, so the caller
            // never reads a stale value after false.
            if (string.IsNullOrEmpty(IpAddressTextBox.Text))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditSimulatedEdgeDialog_IpAddressMustBeSet"));
                Address = null;
                return false;
            }
            Address = IpAddressTextBox.Text;

            if (string.IsNullOrEmpty(PortTextBox.Text))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditSimulatedEdgeDialog_PortMustBeSet"));
                Port = -1;
                return false;
            }
            else
            {
                // Accepts 0 through 65535, the full TCP port range.
                if (!int.TryParse(PortTextBox.Text, out int tempPort) ||
                    tempPort < 0 || tempPort > 65535)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditSimulatedEdgeDialog_PortMustBeANumberBetween0And65535"));
                    Port = -1;
                    return false;
                }
                Port = tempPort;
            }

            return true;
        }

        /// <summary>
        /// Saves the form input and closes the dialog, if the form is valid.
        /// </summary>
        /// <param name="sender">The sender (OK button).</param>
        /// <param name="e">Event args</param>
        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // The dialog stays open on invalid input, because DialogResult is only set once
                // validation passes.
                if (!FormToElements()) return;
                DialogResult = true;
            });
        }

        /// <summary>
        /// Closes the dialog without saving.
        /// </summary>
        private async void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                DialogResult = false;
            });
        }
    }
}
