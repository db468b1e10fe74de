using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Obdenix.Designer.DataModels;
using Obdenix.Localization;

namespace Obdenix.Designer;

/// <summary>
/// Lists the hubflows that no script uses.
/// </summary>
public partial class UnusedHubflowsDialog
{
    /// <summary>
    /// Bound by the grid.
    /// </summary>
    public ObservableCollection<UnusedHubflowInfo> UnusedHubflows { get; set; }

    /// <param name="hubflows">Passed as the data sources dialog takes its kind; the list always holds hubflows.</param>
    /// <param name="unusedHubflows">The rows to show.</param>
    public UnusedHubflowsDialog(bool hubflows, IList<UnusedHubflowInfo> unusedHubflows)
    {
        InitializeComponent();
        LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "UnusedHubflowsDialog_Title");

        UnusedHubflows = new ObservableCollection<UnusedHubflowInfo>(unusedHubflows);
        DataContext = this;
    }

    private void OnOkButtonClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
