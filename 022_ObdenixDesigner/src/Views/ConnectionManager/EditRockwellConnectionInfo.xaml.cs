/*
 * Copies a Rockwell connection's PLC address, path and PLC type into the view's text boxes when it
 * loads. The constructor keeps its argument only as a RockwellConnectionInfo, and a mismatch makes
 * load throw DataTypeNotMatchingDialogException.
 */
using System.Globalization;
using System.Windows;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;

namespace Obdenix.Designer.Views.ConnectionManager;

/// <summary>
/// Interaction logic for EditRockwellConnectionInfo.xaml
/// </summary>
public partial class EditRockwellConnectionInfo
{
    private readonly RockwellConnectionInfo _innerConnection;

    public EditRockwellConnectionInfo(ConnectionInfo connection)
    {
        InitializeComponent();

        _innerConnection = connection as RockwellConnectionInfo;
    }

    private void OnLoaded(object sender, RoutedEventArgs args)
    {
        if (_innerConnection != null)
        {
            PlcAddressTextBox.Text = _innerConnection.PlcAddress ?? string.Empty;
            PathTextBox.Text = _innerConnection.Path ?? string.Empty;
            // The PLC type is formatted with the invariant culture, so the text does not depend on
            // the user's locale.
            PlcTypeTextBox.Text = _innerConnection.PlcType.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
        }
        else
        {
            throw new DataTypeNotMatchingDialogException("No rockwell connection data found.");
        }
    }
}
