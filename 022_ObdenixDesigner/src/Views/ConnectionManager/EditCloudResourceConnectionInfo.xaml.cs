/*
 * Shows a cloud resource connection's source type and token in the edit view. The constructor
 * keeps the connection only if it is a CloudResourceConnectionInfo. For any other type, the Loaded
 * handler throws ConnectionNotFoundException naming this view instead of filling the controls.
 */
using System.Diagnostics.CodeAnalysis;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;


namespace Obdenix.Designer.Views.ConnectionManager
{
    /// <summary>
    /// Interaction logic for EditCloudResourceConnectionInfo.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class EditCloudResourceConnectionInfo
    {
        private readonly CloudResourceConnectionInfo _innerConnection;

        public EditCloudResourceConnectionInfo(ConnectionInfo credentialSet)
        {
            InitializeComponent();

            _innerConnection = credentialSet as CloudResourceConnectionInfo;
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs args)
        {
            if (_innerConnection != null)
            {
                // Adds the stored source type and selects the first entry, which is that type when
                // the box holds no other items.
                FileSourceTypeComboBox.Items.Add(_innerConnection.CloudSourceType);
                FileSourceTypeComboBox.SelectedIndex = 0;

                RefreshTokenPasswordBox.Password = _innerConnection.Token;
            }
            else
            {
                throw new ConnectionNotFoundException(typeof(EditCloudResourceConnectionInfo));
            }
        }

    }
}
