/*
 * Fills a Modbus connection editor when it loads by copying the server, port and unit ID into text
 * boxes, or throws if the connection has another type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;

namespace Obdenix.Designer.Views.ConnectionManager
{
    /// <summary>
    /// Interaction logic for EditModbusConnectionInfo.xaml
    /// </summary>
    public partial class EditModbusConnectionInfo : UserControl
    {
        /// <summary>
        /// Null if the constructor was given a connection of another type.
        /// </summary>
        private readonly ModbusConnectionInfo _innerConnection;

        public EditModbusConnectionInfo(ConnectionInfo connection)
        {
            InitializeComponent();

            _innerConnection = connection as ModbusConnectionInfo;
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            if (_innerConnection != null)
            {
                ServerTextBox.Text = _innerConnection.Server ?? string.Empty;
                // The invariant culture keeps the number text the same regardless of the user's
                // regional settings.
                PortTextBox.Text = _innerConnection.Port.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
                UnitIdTextBox.Text = _innerConnection.UnitId.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            }
            else
            {
                // The failed cast from the constructor is only detected here, so the error appears
                // when the control loads.
                throw new DataTypeNotMatchingDialogException("No modbus connection data found.");
            }
        }
    }
}
