using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Obdenix.Designer.DataModels;
using Obdenix.Localization;

namespace Obdenix.Designer;

/// <summary>
/// Lists the functions that nothing in the package uses.
/// </summary>
public partial class UnusedFunctionsDialog
{
    /// <summary>
    /// Bound by the grid.
    /// </summary>
    public ObservableCollection<UnusedFunctionInfo> UnusedFunctions { get; set; }

    public UnusedFunctionsDialog(IList<UnusedFunctionInfo> unusedFunctions)
    {
        InitializeComponent();
        LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty), "UnusedFunctionsDialog_Title");

        UnusedFunctions = new ObservableCollection<UnusedFunctionInfo>(unusedFunctions);
        DataContext = this;
    }

    private void OnOkButtonClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
