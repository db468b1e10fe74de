using System.Windows;

namespace Obdenix.Designer.Views.Administration;

public partial class ManagePbioConnectionsDialog : Window
{
    /// <summary>
    /// The XAML defines only an empty grid, so this window shows no content.
    /// </summary>
    public ManagePbioConnectionsDialog()
    {
        InitializeComponent();
    }
}
