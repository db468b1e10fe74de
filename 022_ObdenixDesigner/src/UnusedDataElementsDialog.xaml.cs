using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Obdenix.Designer.DataModels;
using Obdenix.Localization;

namespace Obdenix.Designer;

/// <summary>
/// Lists the data sources, or the variables, that nothing in the package uses.
/// </summary>
public partial class UnusedDataElementsDialog
{
    /// <summary>
    /// Bound by the grid.
    /// </summary>
    public ObservableCollection<UnusedDataElementInfo> UnusedDataElements { get; set; }

    /// <param name="dataSources">True for the data sources, false for the variables; sets the title.</param>
    /// <param name="unusedDataElements">The rows to show.</param>
    public UnusedDataElementsDialog(bool dataSources, IList<UnusedDataElementInfo> unusedDataElements)
    {
        InitializeComponent();
        LocalizationManager.SetResourceValue(LocalizationManager.Property(this, TitleProperty),
            dataSources ? "UnusedDataElementsDialog_Title_DataSources" : "UnusedDataElementsDialog_Title_Variables");

        UnusedDataElements = new ObservableCollection<UnusedDataElementInfo>(unusedDataElements);
        DataContext = this;
    }

    private void OnOkButtonClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}
