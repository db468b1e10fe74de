/*
 * Edits the IPv4 address and DNS settings of one of two targets: an IPv4Connection of a device, or
 * an InterfaceConfiguration of an edge device. Which target is used depends on which constructor
 * runs. Each constructor stores its target, nulls the fields of the other mode, and fills the
 * radio buttons and text boxes from the target's current values. The radio-button handlers enable
 * or lock the input panels, and choosing a manual address forces manual DNS. The OK handler first
 * validates the manually selected fields and only then writes the results back into the same
 * object the caller passed in, so the caller reads its own object after a true DialogResult.
 */
using Obdenix.Common.Types;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using static Obdenix.Designer.Helpers.EdgeHelper;
using System;
using System.Net;
using System.Windows;
using static Obdenix.Designer.Helpers.EdgeHelper;

namespace Obdenix.Designer
{
    /// <summary>
    /// Dialog to set the IPv4-address of a Obdenix Box.
    /// </summary>
    /// <remarks>
    /// This dialog can set the IPv4-address of a Obdenix Box or a Obdenix Edge Device.
    /// The dialog can be used in two different ways:
    /// - To set the IPv4 address of a Obdenix Box: Use the constructor that takes a Obdenix Box and an IPv4 connection as parameters.
    /// - To set the IPv4 address of a Obdenix Edge Device: Use the constructor that takes a Obdenix Edge Device and an interface configuration as parameters.
    /// </remarks>
    public partial class SetIPv4AddressDialog : Window
    {
        /// <summary>
        /// Only one pair is filled by a constructor: _device with _ipv4Connection, or _edgeDevice
        /// with _interfaceConfiguration. The OK handler picks its write path by testing which
        /// target is non-null.
        /// </summary>
        private ObdenixDevice _device;
        private ObdenixEdgeDevice _edgeDevice;
        private IPv4Connection _ipv4Connection;
        private InterfaceConfiguration _interfaceConfiguration;

        internal IPv4Connection UpdatedConfiguration { get; private set; }
        internal InterfaceConfiguration UpdatedEdgeConfiguration { get; private set; }

        /// <summary>
        /// The stored values are copied into the text boxes whatever mode is selected, so switching
        /// to a manual mode in the dialog shows what the connection already holds.
        /// </summary>
        internal SetIPv4AddressDialog(ObdenixDevice device, 
            IPv4Connection ipv4Connection)
        {
            this.TryRun(() =>
            {
                InitializeComponent();

                _device = device.GetOrThrowIfNull(nameof(device));
                _ipv4Connection = ipv4Connection.GetOrThrowIfNull(nameof(ipv4Connection));
                _interfaceConfiguration = null;
                _edgeDevice = null;

                if (ipv4Connection == null)
                {
                    AutoIpAddressRadioButton.IsChecked = true;
                    AutoDnsRadioButton.IsChecked = true;
                    return;
                }

                // A manual address is shown only when DHCP is off and an address string exists.
                // For example, DHCP off with an empty IpAddress still selects automatic.
                if (ipv4Connection.IsDhcpEnabled || string.IsNullOrEmpty(ipv4Connection.IpAddress))
                {
                    AutoIpAddressRadioButton.IsChecked = true;
                }
                else
                {
                    AutoIpAddressRadioButton.IsChecked = false;
                    ThisIpAddressRadioButton.IsChecked = true;
                }

                IpAddressTextBox.Text = ipv4Connection.IpAddress ?? string.Empty;
                SubnetMaskTextBox.Text = ipv4Connection.SubnetMask ?? string.Empty;
                DefaultGatewayTextBox.Text = ipv4Connection.GatewayAddress ?? string.Empty;

                // Manual DNS needs both the static flag and a preferred server, so IsDnsStatic set
                // with an empty preferred address falls back to automatic.
                if ((!ipv4Connection.IsDnsStatic) || (ipv4Connection.PreferredDnsAddress.IsNullOrEmpty()))
                {
                    AutoDnsRadioButton.IsChecked = true;
                }
                else
                {
                    AutoDnsRadioButton.IsChecked = false;
                    ThisDnsRadioButton.IsChecked = true;
                }

                PreferredDnsTextBox.Text = ipv4Connection.PreferredDnsAddress ?? string.Empty;
                AlternateDnsTextBox.Text = ipv4Connection.AlternateDnsAddress ?? string.Empty;
            });
        }

        /// <summary>
        /// Both manual modes depend on Protocol being "static", compared case-insensitively so
        /// "Static" also counts. Unlike the connection constructor, this one copies values into the
        /// text boxes only for a manual mode.
        /// </summary>
        internal SetIPv4AddressDialog(ObdenixEdgeDevice device, 
            InterfaceConfiguration interfaceConfiguration)
        {
            this.TryRun(() =>
            {
                InitializeComponent();

                _edgeDevice = device.GetOrThrowIfNull(nameof(device));
                _interfaceConfiguration = interfaceConfiguration.GetOrThrowIfNull(nameof(interfaceConfiguration));
                _device = null;
                _ipv4Connection = null;
                
                var isStatic = interfaceConfiguration.Protocol.Equals("static", StringComparison.InvariantCultureIgnoreCase);

                if (interfaceConfiguration == null)
                {
                    AutoIpAddressRadioButton.IsChecked = true;
                    AutoDnsRadioButton.IsChecked = true;
                    return;
                }

                // Example: Protocol "static" with an empty Ipv4 still selects automatic, and its
                // Netmask and Gateway are not copied into the boxes.
                if (interfaceConfiguration.Ipv4.IsNullOrEmpty() || !isStatic)
                {
                    AutoIpAddressRadioButton.IsChecked = true;
                }
                else
                {
                    AutoIpAddressRadioButton.IsChecked = false;
                    ThisIpAddressRadioButton.IsChecked = true;

                    IpAddressTextBox.Text = interfaceConfiguration.Ipv4;
                    SubnetMaskTextBox.Text = interfaceConfiguration.Netmask;
                    DefaultGatewayTextBox.Text = interfaceConfiguration.Gateway;
                }

                // The DNS mode is derived from the same Protocol value, so manual DNS is shown
                // only for a static interface that has a DNS server.
                if (interfaceConfiguration.DnsServer.IsNullOrEmpty() || !isStatic)
                {
                    AutoDnsRadioButton.IsChecked = true;
                }
                else
                {
                    AutoDnsRadioButton.IsChecked = false;
                    ThisDnsRadioButton.IsChecked = true;

                    PreferredDnsTextBox.Text = interfaceConfiguration.DnsServer;
                    AlternateDnsTextBox.Text = interfaceConfiguration.AlternateDnsServer;
                }
            });
        }
        /// <summary>
        /// With automatic addressing the user may pick either DNS mode, so the automatic DNS option
        /// is re-enabled while the address panel is locked.
        /// </summary>
        private void OnAutoIPAddressRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                AutoDnsRadioButton.IsEnabled = true;
                IpAddressPanel.IsEnabled = false;
            });
        }
        /// <summary>
        /// A manual address is not paired with automatic DNS here: the automatic DNS option is
        /// disabled and unchecked, and manual DNS is checked in its place.
        /// </summary>
        private void OnThisIPAddressRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                AutoDnsRadioButton.IsEnabled = false;
                AutoDnsRadioButton.IsChecked = false;
                ThisDnsRadioButton.IsChecked = true;
                IpAddressPanel.IsEnabled = true;
            });
        }
        /// <summary>
        /// The DNS panel's enabled state follows only the DNS radio pair; these two handlers leave
        /// the address panel alone.
        /// </summary>
        private void OnAutoDnsRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                DnsPanel.IsEnabled = false;
            });
        }
        private void OnThisDnsRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                DnsPanel.IsEnabled = true;
            });
        }
        /// <summary>
        /// Works in two phases. First come all checks; each failed check shows an error, focuses
        /// the offending box and returns before anything is written. Then come the writes. Because
        /// of this order, a rejected input never leaves the target half updated, and the dialog
        /// stays open because DialogResult is set only at the end.
        /// </summary>
        private async void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            await this.TryRunAsync(async () =>
            {
                if (ThisIpAddressRadioButton.IsChecked == true)
                {
                    if (IpAddressTextBox.Text.IsNullOrWhiteSpace())
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SetIPv4AddressDialog_TheIPAddressMustBeDefined_"));
                        IpAddressTextBox.Focus();
                        return;
                    }

                    // Only whether the text parses is checked. The parsed value is discarded, and
                    // the raw box text is what gets stored later.
                    if (!IPAddress.TryParse(IpAddressTextBox.Text, out IPAddress _))
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SetIPv4AddressDialog_TheIPAddressIsNotValid_"));
                        IpAddressTextBox.Focus();
                        return;
                    }

                    if (SubnetMaskTextBox.Text.IsNullOrWhiteSpace())
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SetIPv4AddressDialog_TheSubnetMaskMustBeDefined_"));
                        SubnetMaskTextBox.Focus();
                        return;
                    }

                    // The mask goes through the same address parser, so it is entered in dotted
                    // form such as 255.255.255.0.
                    if (!IPAddress.TryParse(SubnetMaskTextBox.Text, out IPAddress _))
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SetIPv4AddressDialog_TheSubnetMaskIsNotValid_"));
                        SubnetMaskTextBox.Focus();
                        return;
                    }

                    if (DefaultGatewayTextBox.Text.IsNullOrWhiteSpace())
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SetIPv4AddressDialog_TheDefaultGatewayMustBeDefined_"));
                        DefaultGatewayTextBox.Focus();
                        return;
                    }

                    if (!IPAddress.TryParse(DefaultGatewayTextBox.Text, out IPAddress _))
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SetIPv4AddressDialog_TheDefaultGatewayIsNotValid_"));
                        DefaultGatewayTextBox.Focus();
                        return;
                    }

                }

                // DNS fields are checked whatever the address mode, since an automatic address can
                // still be paired with manual DNS.
                if (ThisDnsRadioButton.IsChecked == true)
                {
                    if (PreferredDnsTextBox.Text.IsNullOrWhiteSpace())
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SetIPv4AddressDialog_ThePreferredDNSMustBeDefined_"));
                        PreferredDnsTextBox.Focus();
                        return;
                    }

                    if (!IPAddress.TryParse(PreferredDnsTextBox.Text, out IPAddress _))
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SetIPv4AddressDialog_ThePreferredDNSIsNotValid_"));
                        PreferredDnsTextBox.Focus();
                        return;
                    }

                    // The alternate server is optional. Empty text skips validation and clears the
                    // stored alternate value.
                    if (AlternateDnsTextBox.Text.Length > 0)
                    {
                        // This branch is reached only for non-empty text, so it catches text made
                        // only of spaces. For example, "   " gets the must-be-defined error rather
                        // than the not-valid one.
                        if (AlternateDnsTextBox.Text.IsNullOrWhiteSpace())
                        {
                            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SetIPv4AddressDialog_TheAlternateDNSMustBeDefined_"));
                            AlternateDnsTextBox.Focus();
                            return;
                        }

                        if ((AlternateDnsTextBox.Text.Length > 0) && (!IPAddress.TryParse(AlternateDnsTextBox.Text, out IPAddress _)))
                        {
                            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SetIPv4AddressDialog_TheAlternateDNSIsNotValid_"));
                            AlternateDnsTextBox.Focus();
                            return;
                        }
                    }
                }

                // The connection records the address mode in IsDhcpEnabled, while the interface
                // configuration records it in the Protocol string.
                if (ThisIpAddressRadioButton.IsChecked == true)
                {
                    if (_ipv4Connection != null)
                    {
                        _ipv4Connection.IpAddress = IpAddressTextBox.Text;
                        _ipv4Connection.SubnetMask = SubnetMaskTextBox.Text;
                        _ipv4Connection.GatewayAddress = DefaultGatewayTextBox.Text;
                        _ipv4Connection.IsDhcpEnabled = false;
                    } else if (_interfaceConfiguration != null)
                    {
                        // The Protocol text written here is what the edge constructor later
                        // compares against "static" to restore the manual mode on the next
                        // opening.
                        _interfaceConfiguration.Protocol = string.IsNullOrEmpty(IpAddressTextBox.Text) ? "dhcp" : "static";
                        _interfaceConfiguration.Ipv4 = IpAddressTextBox.Text;
                        _interfaceConfiguration.Netmask = SubnetMaskTextBox.Text;
                        _interfaceConfiguration.Gateway = DefaultGatewayTextBox.Text;
                        
                    }

                } else
                {
                    // Automatic mode clears the stored address values instead of keeping them, so
                    // reopening the dialog shows empty address boxes.
                    if (_ipv4Connection != null)
                    {
                        _ipv4Connection.IpAddress = string.Empty;
                        _ipv4Connection.SubnetMask = string.Empty;
                        _ipv4Connection.GatewayAddress = string.Empty;
                        _ipv4Connection.IsDhcpEnabled = true;
                    } else if (_interfaceConfiguration != null)
                    {
                        _interfaceConfiguration.Protocol = "dhcp";
                        _interfaceConfiguration.Ipv4 = string.Empty;
                        _interfaceConfiguration.Netmask = string.Empty;
                        _interfaceConfiguration.Gateway = string.Empty;

                    }
                }

                // The preferred and alternate servers are written together from the boxes that
                // were just validated.
                if (ThisDnsRadioButton.IsChecked == true)
                {
                    if (_ipv4Connection != null) 
                        _ipv4Connection.PreferredDnsAddress = PreferredDnsTextBox.Text;
                    else if (_interfaceConfiguration != null)
                        _interfaceConfiguration.DnsServer = PreferredDnsTextBox.Text;

                    if (_ipv4Connection != null)
                        _ipv4Connection.AlternateDnsAddress = AlternateDnsTextBox.Text;
                    else if (_interfaceConfiguration != null)
                        _interfaceConfiguration.AlternateDnsServer = AlternateDnsTextBox.Text;

                    // Only the connection gets a DNS mode flag here. For the interface, the edge
                    // constructor reads the DNS mode back from Protocol and DnsServer.
                    if (_ipv4Connection != null)
                        _ipv4Connection.IsDnsStatic = true;
                } 
                else
                {
                    // Automatic DNS empties both server values on whichever target is in use.
                    if (_ipv4Connection != null)
                    {
                        _ipv4Connection.PreferredDnsAddress = string.Empty;
                        _ipv4Connection.AlternateDnsAddress = string.Empty;
                        _ipv4Connection.IsDnsStatic = false;
                    } else
                    {
                        _interfaceConfiguration.DnsServer = string.Empty;
                        _interfaceConfiguration.AlternateDnsServer = string.Empty;
                    }
                }

                // Setting DialogResult closes a window shown with ShowDialog, and the caller then
                // reads the updated target.
                DialogResult = true;
            });
        }

        /// <summary>
        /// The target is left as it was, since writes happen only in the OK handler.
        /// </summary>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                DialogResult = false;
            });
        }
    }
}
