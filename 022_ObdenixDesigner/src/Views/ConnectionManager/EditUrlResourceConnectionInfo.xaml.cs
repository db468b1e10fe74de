/*
 * Shows a URL resource connection's host and hands its authentication object to the embedded
 * WebAuthView when the control loads. The constructor keeps the passed connection only if it is a
 * UrlResourceConnectionInfo. Otherwise OnLoaded throws ConnectionNotFoundException, naming this
 * control's type.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Views.ConnectionManager;

/// <summary>
///     Interaction logic for EditUrlResourceConnectionInfo.xaml
/// </summary>
public partial class EditUrlResourceConnectionInfo : UserControl
{
    private readonly UrlResourceConnectionInfo _innerConnection;

    public EditUrlResourceConnectionInfo(ConnectionInfo credentialSet)
    {
        InitializeComponent();
        _innerConnection = credentialSet as UrlResourceConnectionInfo;
    }

    private void OnLoaded(object sender, RoutedEventArgs args)
    {
        if (_innerConnection is not null)
        {
            HostTextBox.Text = _innerConnection.Host ?? string.Empty;
            // Assigning this property makes the embedded view rebuild its fields at once.
            WebAuthView.Authentication = _innerConnection.Authentication;
        }
        else
        {
            throw new ConnectionNotFoundException(typeof(EditUrlResourceConnectionInfo));
        }
    }
}
