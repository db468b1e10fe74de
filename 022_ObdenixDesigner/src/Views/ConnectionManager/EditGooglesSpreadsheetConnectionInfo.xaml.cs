/*
 * Shows the spreadsheet connection's display name in the edit view. The constructor casts the
 * passed connection to GoogleSpreadsheetConnectionInfo with `as`. The Loaded handler fills the
 * file name box, or throws a dialog exception carrying a resource text when the cast gave null.
 */
using System.Diagnostics.CodeAnalysis;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;


namespace Obdenix.Designer.Views.ConnectionManager
{
    /// <summary>
    /// Interaction logic for EditGoogleSpreadsheetConnectionInfo.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class EditGoogleSpreadsheetConnectionInfo
    {
        private readonly GoogleSpreadsheetConnectionInfo _innerConnection;

        public EditGoogleSpreadsheetConnectionInfo(ConnectionInfo credentialSet)
        {
            InitializeComponent();
            _innerConnection = credentialSet as GoogleSpreadsheetConnectionInfo;
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs args)
        {
            if (_innerConnection != null)
            {
                // A null display name shows as an empty box.
                FileNameTextBox.Text = _innerConnection.DisplayName ?? string.Empty;
            }
            else
            {
                throw new DataTypeNotMatchingDialogException(ResourcesHelper.GetValue(@"EditGoogleSpreadsheetConnectionInfo_NoGoogleSpreadsheetConnectionCouldBeFound_"));
            }
        }
    }
}
