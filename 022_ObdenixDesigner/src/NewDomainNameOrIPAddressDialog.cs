/*
 * Asks for one host name or IP address to add to a list and returns it through Name. The
 * constructor's flag picks the window title and which kind of entry is accepted. OK trims the
 * input and rejects it if it is empty. It then checks the kind of entry with
 * NetworkIdentifierHelper and rejects case-insensitive duplicates of the list stored in
 * ObjectContext under "Names". Only then does it set Name and close with true.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Core;
using System;
using Obdenix.Localization;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for NewDomainNameOrIPAddressDialog.xaml
    /// </summary>
    public partial class NewDomainNameOrIPAddressDialog
    {
        private readonly bool _askForIPAddress;

        /// <summary>
        /// Set only on a successful OK, so it is meaningful only when the dialog returned true; it
        /// holds the trimmed text.
        /// </summary>
        internal string Name { get; private set; }

        internal NewDomainNameOrIPAddressDialog(bool askForIPAddress)
        {
            InitializeComponent();

            _askForIPAddress = askForIPAddress;

            if (askForIPAddress)
            {
                LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "NewDomainNameOrIPAddressDialog_NewIPAddress");
            }
            else
            {
                LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "NewDomainNameOrIPAddressDialog_NewDomainName");
            }

            NameTextBox.Focus();
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                var name = NameTextBox.Text.Trim();
                if (name.IsNullOrWhiteSpace())
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("NewDomainNameOrIPAddressDialog_NameMustBeDefined_CannotBeEmpty_"));
                    return;
                }

                var type = NetworkIdentifierHelper.GetIdentifierType(name);
                if (_askForIPAddress)
                {
                    // In IP mode either address family passes, and a host name entered here is
                    // rejected.
                    if (type != NetworkIdentifierType.IPv4 && type != NetworkIdentifierType.IPv6)
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("NewDomainNameOrIPAddressDialog_NameMustBeAValidIPAddress_"));
                        return;
                    }
                }
                else
                {
                    // In host-name mode only a Dns classification passes, so an IPv4 or IPv6
                    // address is refused.
                    if (type != NetworkIdentifierType.Dns)
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("NewDomainNameOrIPAddressDialog_NameMustBeAValidHostName_"));
                        return;
                    }
                }

                // The caller must place the existing entries under "Names" before showing the
                // dialog. The comparison ignores case, so "Host" matches an existing "host".
                var names = ObjectContext.Get<IList<string>>("Names");
                if (names.Any(n => n.Equals(name, StringComparison.OrdinalIgnoreCase)))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("NewDomainNameOrIPAddressDialog_NameIsAlreadyDefinedInList_"));
                    return;
                }

                Name = name;
                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
