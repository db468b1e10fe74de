/*
 * Lists the unused resources passed in by the caller and lets the user delete each one from its
 * row. A delete asks for confirmation, removes the resource through the main window's view model,
 * and then drops the row from the bound collection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Syncfusion.UI.Xaml.Grid;

namespace Obdenix.Designer;

/// <summary>
/// Interaction logic for UnusedResourcesDialog.xaml
/// </summary>
public partial class UnusedResourcesDialog
{
    public ObservableCollection<UnusedResourceInfo> UnusedResources { get; set; }

    public UnusedResourcesDialog(IList<UnusedResourceInfo> unusedResources)
    {
        InitializeComponent();

        // The constructor copies the caller's list, so removing rows here leaves the caller's list
        // unchanged.
        UnusedResources = new ObservableCollection<UnusedResourceInfo>(unusedResources);
        // The dialog is its own DataContext so the XAML can bind to UnusedResources.
        DataContext = this;
    }

    private void OnOkButtonClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    private void OnDeleteButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            var b = sender as Button;
            // Each row's delete button carries the resource ID in its Tag.
            string id = b.Tag as string;
            var item = MainWindow.Current.GetResourceItem(id);
            // If the user declines, the method returns before anything is deleted.
            if (!MessageBoxHelper.Confirm(this, string.Format(ResourcesHelper.GetValue("MainWindow_DoYouReallyWantToDeleteTheResource_0"), item.Name)))
            {
                return;
            }
            MainWindow.Current.ViewModel.DeleteResource(item);

            var resourceInfo = UnusedResources.FirstOrDefault(a => a.ID == id);
            // Because the collection is observable, removing the entry also removes the row from
            // the grid.
            UnusedResources.Remove(resourceInfo);
        });
    }
}
