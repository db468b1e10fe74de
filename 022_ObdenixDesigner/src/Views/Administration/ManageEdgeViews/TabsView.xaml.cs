/*
 * Hosts the edge management tabs and picks the starting tab from the selected device's type and
 * state. The constructor reads the dialog's selected device, sets the selected tab, resets
 * DeviceHasSmallerVersion, shows the tab control, hides the smaller-version panel and hooks a
 * preview click on each tab. Clicking another tab while the current EdgeSettingsTabView has
 * changes asks whether to save first. Each newly selected tab is activated and its data loaded.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix.Localization;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Edge;
using Obdenix.Designer.DataModels.Core.Edge;
using Obdenix.Designer.Extensions;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views.ViewModels.ManageEdgeViewModels;
using Syncfusion.Windows.Shared;
using Syncfusion.Windows.Tools.Controls;
using Obdenix.Designer.Views.Administration.ManageEdgeViews;
namespace Obdenix.Designer.Views.Administration.ManageEdgeViews
{
    /// <summary>
    /// Interaction logic for TabsView.xaml.
    /// </summary>
    public partial class TabsView : UserControl
    {
        #region Construction and Initializing

        public TabsView()
        {
            InitializeComponent();

            // HINT: Do not use BindingToValue/BindingFromValue!
            // Binding from the dialog element will not work if we dynamically create new instances of the TabsView control.
            var device = ObdenixEdgeManageDialog.Current.ViewModel.SelectedDevice;
            // This only sets the view model's SelectedTab; the tab control picks it up through its
            // own binding.
            SelectTabInternal(device);
            ObdenixEdgeManageDialog.Current.ViewModel.DeviceHasSmallerVersion = false;
            TabControl.Visibility = Visibility.Visible;
            SmallerVersionStateControl.Visibility = Visibility.Collapsed;
            // Every item is cast to TabItem, so each tab must be one.
            foreach (var item in TabControl.Items)
            {
                (item as TabItem).PreviewMouseLeftButtonDown += TabItem_PreviewMouseLeftButtonDown;
            }
        }

        #endregion

        #region SelectTab

        /// <summary>
        /// Unlike the constructor, this also sets the tab control's selection directly.
        /// </summary>
        public void SelectTab(ObdenixEdgeDevice device)
        {
            SelectTabInternal(device);

            // HINT: Do not use ViewModel.SelectedTab here because we need to make sure that the tab is selected when this method is returned
            TabControl.SelectedItem = ObdenixEdgeManageDialog.Current.ViewModel.SelectedTab as TabItem;
        }
        
        private void SelectTabInternal(ObdenixEdgeDevice device)
        {
            // Example: an Edge1 device in Running state opens tab 5, and in any other state tab 8.
            // A non-Edge1 device that is not running opens tab 4; when it is running, the
            // selection is left unchanged.
            var edgeTabIndex = (device.EdgeType == ObdenixEdgeType.Edge1) ? 5 : 0;
            if (device.State != ObdenixDeviceStates.Running && device.State != ObdenixDeviceStates.ResponseAwaited)
            {
                if (device.EdgeType == ObdenixEdgeType.Edge1)
                {
                    ObdenixEdgeManageDialog.Current.ViewModel.SelectedTab = TabControl.Items[8];
                }
                else
                {
                    ObdenixEdgeManageDialog.Current.ViewModel.SelectedTab = TabControl.Items[4];
                }
            }
            else if (edgeTabIndex != 0)
            {
                ObdenixEdgeManageDialog.Current.ViewModel.SelectedTab = TabControl.Items[edgeTabIndex];
            }
            else if (device.EdgeType == ObdenixEdgeType.Edge1)
            {
                ObdenixEdgeManageDialog.Current.ViewModel.SelectedTab = TabControl.Items[5];
            }
        }

        #endregion

        #region Event Handlers

        private async void TabItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clicking the tab that is already selected does nothing.
                if (sender.Equals(TabControl.SelectedItem))
                {
                    return;
                }
                if (e.Source is TabItemExt)
                {
                    // if the selected tab has changes and gives not grant to leave, do not allow to change the selection
                    if (((TabControl.SelectedItem as TabItemExt).Content as EdgeSettingsTabView).HasChanges())
                    {
                        // Yes saves before switching; No switches and leaves the changes unsaved.
                        if (MessageBoxHelper.Confirm(ObdenixEdgeManageDialog.Current, ResourcesHelper.GetValue("TabsView_ThereAreSomeChangesOnTheCurrentTab_DoYouWantToSave_")))
                        {
                            // The click is marked handled before the save is awaited, so after a
                            // failed save the user stays on the current tab.
                            e.Handled = true;
                            if (!await ((TabControl.SelectedItem as TabItemExt).Content as EdgeSettingsTabView).SaveDataAsync())
                            {
                                e.Handled = true;
                                return;
                            }

                            // After a successful save, the tab is selected in code, because the
                            // original click was already marked handled.
                            e.Handled = false;
                            TabControl.SelectedItem = sender as TabItem;
                        }
                        else
                        {
                            e.Handled = false;
                            TabControl.SelectedItem = sender as TabItem;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxHelper.ShowError(ObdenixEdgeManageDialog.Current, ex.Message, ex);
            }
        }

        private async void TabControl_SelectedItemChangedEvent(object sender, SelectedItemChangedEventArgs e)
        {
            ObdenixEdgeManageDialog.Current.TryRunAsync(async () =>
            {
                // A tab without content is neither activated nor loaded.
                if ((e.NewSelectedItem as TabItemExt).Content == null) return;

                ((e.NewSelectedItem as TabItemExt).Content as EdgeSettingsTabView)?.OnTabActivated();
                await ((e.NewSelectedItem as TabItemExt).Content as EdgeSettingsTabView)?.LoadDataAsync();
            });
        }
        private void TabControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the first descendant ScrollViewer loses its scroll bars.
            var sv = this.GetDescendants<ScrollViewer>().FirstOrDefault();
            if (sv != null)
            {
                sv.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                sv.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            }
        }

        // HINT: We have to prevent opening a context menu because this is only a workaround
        private void OnUpdateButtonContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Marking it handled keeps the context menu from opening.
            e.Handled = true;
        }

        #endregion
    }
}
