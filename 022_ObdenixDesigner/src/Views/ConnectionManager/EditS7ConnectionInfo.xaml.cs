/*
 * Copies an S7 connection's IP address, rack and slot into the view's text boxes when it loads.
 * The constructor keeps its argument only as an S7ConnectionInfo, and a mismatch makes load throw
 * DataTypeNotMatchingDialogException.
 */
using System.Globalization;
using System.Windows;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;

namespace Obdenix.Designer.Views.ConnectionManager;

/// <summary>
/// Interaction logic for EditS7ConnectionInfo.xaml
/// </summary>
public partial class EditS7ConnectionInfo
{
    private readonly S7ConnectionInfo _innerConnection;

    public EditS7ConnectionInfo(ConnectionInfo connection)
    {
        InitializeComponent();

        _innerConnection = connection as S7ConnectionInfo;
    }

    private void OnLoaded(object sender, RoutedEventArgs args)
    {
        if (_innerConnection != null)
        {
            PlcAddressTextBox.Text = _innerConnection.Ip ?? string.Empty;

            // Rack and slot are formatted with the invariant culture, independent of the current
            // culture.
            RackTextBox.Text = _innerConnection.Rack.ToString(CultureInfo.InvariantCulture) ?? string.Empty;

            SlotTextBox.Text = _innerConnection.Slot.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
        }
        else
        {
            throw new DataTypeNotMatchingDialogException("No S7 connection data found.");
        }
    }
}
