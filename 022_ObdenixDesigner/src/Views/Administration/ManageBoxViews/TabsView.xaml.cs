/*
 * Hosts the device-management tabs and controls switching between them. On construction, a device
 * runtime older than a fixed version hides the tabs behind a notice and skips all handler wiring.
 * Otherwise it picks the first tab according to device state, then intercepts tab clicks. Each
 * click checks role permissions and offers to save unsaved changes on the current tab. When the
 * selected tab changes, that tab is activated and then loads its data.
 */
using Obdenix.Common.Core.Versioning;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obdenix.Designer.Views.Administration.ManageBoxViews
{
    /// <summary>
    /// Interaction logic for TabsView.xaml
    /// </summary>
    public partial class TabsView : UserControl
    {
        public TabsView(int startTabIndex)
        {
            InitializeComponent();

            // Reads the device from the dialog's singleton, so the dialog must already have a
            // selected device.
            var device = ObdenixBoxManageDialog.Current.ViewModel.SelectedDevice;

            // A runtime version that cannot be parsed is not treated as old and takes the normal
            // path.
            if (ProductVersion.TryParse(device.RuntimeVersion, out ProductVersion productVersion) && productVersion.SmallerThan(new ProductVersion("2.12.2.41")))
            {
                this.TabControl.Visibility = Visibility.Collapsed;
                this.SmallerVersionStateControl.Visibility = Visibility.Visible;
                ObdenixBoxManageDialog.Current.ViewModel.DeviceHasSmallerVersion = true;
                return;
            }

            ObdenixBoxManageDialog.Current.ViewModel.DeviceHasSmallerVersion = false;

            // A device that is neither running nor awaiting a response opens on the last tab.
            if (device.State != ObdenixDeviceStates.Running && device.State != ObdenixDeviceStates.ResponseAwaited)
            {
                // ist der Device nicht laufend, dann nehme die Letzte Seite
                ObdenixBoxManageDialog.Current.ViewModel.SelectedTab =
                    this.TabControl.Items[this.TabControl.Items.Count - 1];
            }
            else
            {
                // Index 0 keeps the control's default selection.
                if (startTabIndex != 0)
                    ObdenixBoxManageDialog.Current.ViewModel.SelectedTab = this.TabControl.Items[startTabIndex];
            }

            this.TabControl.Visibility = Visibility.Visible;

            // Handlers are attached only here, so the old-version path never reacts to tab clicks
            // or selection changes.
            this.TabControl.SelectionChanged += TabControl_SelectedItemChangedEvent;
            this.SmallerVersionStateControl.Visibility = Visibility.Collapsed;
            foreach (var item in this.TabControl.Items)
            {
                ((TabItem)item).PreviewMouseLeftButtonDown += TabItem_PreviewMouseLeftButtonDown;
            }
        }

        private async void TabItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the already selected tab does nothing.
            if (sender.Equals(TabControl.SelectedItem))
                return;

            if (!(e.Source is TabItem))
            {
                return;
            }

            var tabItem = e.Source as TabItem;
            var currentControl =
                (this.TabControl.SelectedItem as TabItem)?.Content as BoxSettingsTabView;

            // A denied role sets Handled, so the click never reaches the tab and the selection
            // stays put.
            if (!ValidateRole(tabItem))
            {
                MessageBoxHelper.Show(ObdenixBoxManageDialog.Current,
                    ResourcesHelper.GetValue("TabsView_You_reNotAuthorisedToAccessThisSection_ForAccessRights_AskYo"));
                e.Handled = true;
            }
            else
            {
                // Without pending changes nothing is handled and the click switches tabs normally.
                // With changes, the click is first marked handled so the await does not race the
                // switch. The tab is then selected in code only if the save succeeds or the user
                // declines to save.
                if (currentControl.HasChanges())
                {
                    if (MessageBoxHelper.Confirm(ObdenixBoxManageDialog.Current,
                            ResourcesHelper.GetValue(
                                "TabsView_ThereAreSomeChangesOnTheCurrentTab_DoYouWantToSave_")))
                    {
                        e.Handled = true;
                        var result = await currentControl.SaveDataAsync();

                        if (!result)
                            e.Handled = true;
                        else
                        {
                            e.Handled = false;
                            TabControl.SelectedItem = sender as TabItem;
                        }
                    }
                    else
                    {
                        e.Handled = false;
                        TabControl.SelectedItem = sender as TabItem;
                    }
                }
            }
        }

        private bool ValidateRole(TabItem tabItem)
        {
            var device = ObdenixBoxManageDialog.Current.ViewModel.SelectedDevice;
            // Untagged tabs are always allowed. Tagged tabs map to role flags, and an unrecognised
            // tag is refused.
            var tag = tabItem.Tag as string;
            if (tag == null)
                return true;

            switch (tag)
            {
                case "Logs":
                    return device.DeviceUserRole.CanManageLogs;
                case "Connections":
                    return device.DeviceUserRole.CanSetSystemSettings;
                case "DataDebugger":
                    return device.DeviceUserRole.CanSetSystemSettings;
                default:
                    return false;
            }
        }

        private async void TabControl_SelectedItemChangedEvent(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from nested selectors such as grids, so only events
            // raised by the TabControl itself are handled.
            if (!(e.Source is TabControl tabControl))
                return;

            var selItem = (TabItem)tabControl.SelectedItem;
            if (selItem == null)
                return;

            await ObdenixBoxManageDialog.Current.TryRunAsync(async () =>
            {
                (selItem.Content as BoxSettingsTabView)?.OnTabActivated();
                if (selItem.Content is BoxSettingsTabView tabView)
                    await tabView.LoadDataAsync();
            });
        }

        private void TabControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the first ScrollViewer found below this control has its scroll bars disabled.
            var scrollViewers = this.GetDescendants<ScrollViewer>();
            var scrollViewer = scrollViewers.FirstOrDefault();
            if (scrollViewer != null)
            {
                scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            }
        }

        private void UpdateButton_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Marking the event handled stops the update button's context menu from opening.
            e.Handled = true;
        }
    }
}
