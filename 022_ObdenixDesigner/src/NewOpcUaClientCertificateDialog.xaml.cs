/*
 * Collects subject fields, host names, IP addresses, key strength and validity for a new OPC UA
 * client certificate, and creates the certificate when Create is pressed. The two observable lists
 * back the grids and are extended through a child dialog, which receives the current list under
 * the "Names" key in an ObjectContext scope. Create checks the required inputs in order, builds a
 * subject string, maps the combo box selections to numbers, and generates the certificate through
 * TaskRunner. On success NewCertificate holds the result and the dialog closes with true.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.X509Certificates;
using Obdenix.Designer.Helpers;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Obdenix.Designer
{

    public partial class NewOpcUaClientCertificateDialog
    {
        internal NewOpcUaClientCertificateDialog()
        {
            this.TryRun(() =>
            {
                InitializeComponent();

                // The local host name is preloaded and upper-cased to match how added domain names
                // are stored, so the at-least-one-name check passes by default.
                var name = Opc.Ua.Utils.GetHostName().ToUpperInvariant();

                _domainNames.Add(name);
                CertificateValidityComboBox.SelectedIndex = 6;
                RsaKeyStrengthComboBox.SelectedIndex = 1;
                SignatureAlgorithmComboBox.SelectedIndex = 0;
                ApplicationUriTextBox.Text = "urn:Obdenix:Runtime";

                // Binding the grids to the observable collections makes adds and removes appear
                // without a manual refresh.
                DomainNamesGrid.ItemsSource = _domainNames;
                IpAddressesGrid.ItemsSource = _ipAddresses;

                CommonNameTextBox.Focus();
            });
        }

        /// <summary>
        /// Null until Create succeeds; the caller reads it after ShowDialog returns true.
        /// </summary>
        public DirectoryX509Certificate2 NewCertificate { get; private set; }

        private readonly ObservableCollection<string> _ipAddresses = new ObservableCollection<string>();
        private readonly ObservableCollection<string> _domainNames = new ObservableCollection<string>();

        private void OnNewIPAddressButtonClick(object sender, RoutedEventArgs e) => this.TryRun(() =>
        {
            using (ObjectContext.BeginScope(false))
            {
                // The existing list is available to the child dialog under "Names" only for the
                // life of this scope, which ends after the dialog closes.
                ObjectContext.Set("Names", _ipAddresses);

                var dialog = new NewDomainNameOrIPAddressDialog(true) { Owner = this };

                if (dialog.ShowDialog() == true)
                {
                    // IP addresses are stored as typed, unlike domain names.
                    _ipAddresses.Add(dialog.Name);
                }
            }
        });

        private void OnDeleteIPAddressButtonClick(object sender, RoutedEventArgs e) => this.TryRun(() =>
        {
            if (!(sender is Button button))
            {
                return;
            }

            // Removes the first entry equal to the string bound to the row's button.
            var name = button.CommandParameter as string;
            var index = _ipAddresses.IndexOf(name);
            _ipAddresses.RemoveAt(index);
        });

        private void OnNewDomainNameButtonClick(object sender, RoutedEventArgs e) => this.TryRun(() =>
        {
            using (ObjectContext.BeginScope(false))
            {
                ObjectContext.Set("Names", _domainNames);

                var dialog = new NewDomainNameOrIPAddressDialog(false) { Owner = this };

                if (dialog.ShowDialog() == true)
                {
                    // Domain names are upper-cased on entry, so "plc01" and "PLC01" are stored the
                    // same way.
                    _domainNames.Add(dialog.Name.ToUpperInvariant());
                }
            }
        });

        private void OnDeleteDomainNameButtonClick(object sender, RoutedEventArgs e) => this.TryRun(() =>
        {
            if (sender is Button button)
            {
                var name = button.CommandParameter as string;
                var index = _domainNames.IndexOf(name);
                _domainNames.RemoveAt(index);
            }
        });

        private async void OnCreateButtonClick(object sender, RoutedEventArgs e) => await this.TryRunAsync(async () =>
        {
            // The checks run in this order and only the first failure is reported; after any of
            // them the dialog stays open. Required fields reject whitespace-only text, while the
            // optional fields below are skipped only when empty.
            if (CommonNameTextBox.Text.IsNullOrWhiteSpace())
            {
                MessageBoxHelper.ShowError(
                    this,
                    ResourcesHelper.GetValue("NewOpcUAClientCertificateDialog_CommonNameMustBeDefined_CannotBeAnEmptyString_"));
            }
            else if (OrganizationTextBox.Text.IsNullOrWhiteSpace())
            {
                MessageBoxHelper.ShowError(
                    this,
                    ResourcesHelper.GetValue("NewOpcUAClientCertificateDialog_OrganizationMustBeDefined_CannotBeAnEmptyString_"));
            }
            else if (ApplicationUriTextBox.Text.IsNullOrWhiteSpace())
            {
                MessageBoxHelper.ShowError(
                    this,
                    ResourcesHelper.GetValue("NewOpcUAClientCertificateDialog_ApplicationURIMustBeDefined_CannotBeAnEmptyString_"));
            }
            else if (_domainNames.Count + _ipAddresses.Count == 0)
            {
                MessageBoxHelper.ShowError(
                    this,
                    ResourcesHelper.GetValue("NewOpcUAClientCertificateDialog_AtLeastOneDomainNameOrIPAddressMustBeDefined_"));
            }
            else
            {
                try
                {
                    var subjectNameBuilder = new StringBuilder();
                    // Example: common name "Client", organization "Plant" and country "DE" give
                    // "CN=Client, O=Plant, C=DE". Empty optional parts add nothing, and the parts
                    // that are present follow the order OU, L, S, C.
                    subjectNameBuilder.Append("CN=").Append(CommonNameTextBox.Text);
                    subjectNameBuilder.Append(", O=").Append(OrganizationTextBox.Text);

                    if (!OrganizationUnitTextBox.Text.IsNullOrEmpty())
                    {
                        subjectNameBuilder.Append(", OU=").Append(OrganizationUnitTextBox.Text);
                    }

                    if (!LocalityTextBox.Text.IsNullOrEmpty())
                    {
                        subjectNameBuilder.Append(", L=").Append(LocalityTextBox.Text);
                    }

                    if (!StateTextBox.Text.IsNullOrEmpty())
                    {
                        subjectNameBuilder.Append(", S=").Append(StateTextBox.Text);
                    }

                    if (!CountryTextBox.Text.IsNullOrEmpty())
                    {
                        subjectNameBuilder.Append(", C=").Append(CountryTextBox.Text);
                    }

                    // The 2048 default is kept when nothing is selected, the selection is not a
                    // string, or no prefix matches. Only the leading digits are checked, so any
                    // text starting with "3072" gives 3072.
                    ushort keySize = 2048;

                    if (RsaKeyStrengthComboBox.SelectedValue is string strength)
                    {
                        if (strength.StartsWith("1024"))
                        {
                            keySize = 1024;
                        }
                        else if (strength.StartsWith("2048"))
                        {
                            keySize = 2048;
                        }
                        else if (strength.StartsWith("3072"))
                        {
                            keySize = 3072;
                        }
                        else if (strength.StartsWith("4096"))
                        {
                            keySize = 4096;
                        }
                    }

                    // Matches the exact text; any other selection keeps the 12-month default.
                    // Example: "2 Years" gives 24.
                    ushort lifetimeInMonths = 12;

                    if (CertificateValidityComboBox.SelectedValue is string time)
                    {
                        if (time == "1 Month")
                        {
                            lifetimeInMonths = 1;
                        }
                        else if (time == "3 Months")
                        {
                            lifetimeInMonths = 3;
                        }
                        else if (time == "6 Months")
                        {
                            lifetimeInMonths = 6;
                        }
                        else if (time == "1 Year")
                        {
                            lifetimeInMonths = 12;
                        }
                        else if (time == "2 Years")
                        {
                            lifetimeInMonths = 24;
                        }
                        else if (time == "3 Years")
                        {
                            lifetimeInMonths = 36;
                        }
                        else if (time == "5 Years")
                        {
                            lifetimeInMonths = 60;
                        }
                    }

                    // Fixed value; no control sets the hash size.
                    ushort hashSizeInBits = 256;

                    var subjectName = subjectNameBuilder.ToString();
                    // Union merges both lists into one array with duplicates removed, domain names
                    // first. The comparison uses the default case-sensitive string comparer.
                    var domainNames = _domainNames.Union(_ipAddresses).ToArray();
                    var applicationURI = ApplicationUriTextBox.Text;

                    // The inputs are copied into locals first, so the lambda reads no controls.
                    // ConfigureAwait(true) resumes on the UI thread, which setting DialogResult
                    // below requires.
                    var result = await TaskRunner.RunAsync(
                        this,
                        ResourcesHelper.GetValue("NewOpcUAClientCertificateDialog_CreatingNewCertificate_"),
                        () =>
                        {
                            NewCertificate = X509CertificateHelper.CreateOpcUaClientCertificate(
                                applicationURI,
                                subjectName,
                                domainNames,
                                keySize,
                                lifetimeInMonths,
                                hashSizeInBits);
                        }).ConfigureAwait(true);

                    result.Handle();

                    // Reached only if neither the run nor Handle threw; otherwise the catch shows
                    // the error and keeps the dialog open.
                    DialogResult = true;
                }
                catch (Exception e)
                {
                    MessageBoxHelper.ShowError(
                        this,
                        ResourcesHelper.GetValue("NewOpcUAClientCertificateDialog_UnableToCreateClientCertificate_"),
                        e);
                }
            }
        }).ConfigureAwait(false);

        private void OnCancelButtonClick(object sender, RoutedEventArgs e) => this.TryRun(() =>
        {
            DialogResult = false;
        });
    }
}
