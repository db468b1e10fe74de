/*
 * A drop-down button that lists the user's devices in a freshly built context menu and uploads the
 * open package to the device chosen there. Each mouse press toggles IsChecked, and a press that
 * checks it fills and opens the menu. Runtime info for a device is requested only once its item is
 * in view. The menu opening and scroll events, debounced to 500 ms, call LoadVisibleMenuDevices.
 * That method records each requested device in a set and passes a shared cancellation token, which
 * is cancelled when a press unchecks the button.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using Obdenix.Designer.ViewModels.ManageBox;
using Obdenix.Designer.Views.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Obdenix.Designer.Controls
{
    public class UploadPbDropDownButton : PbDropDownButton
    {
        /// <summary>
        /// Devices whose runtime info was already requested during the current fill of the menu. It
        /// is cleared each time the menu is filled, so every opening requests the info again.
        /// </summary>
        private readonly HashSet<ObdenixDevice> _loadedMenuDevices = new HashSet<ObdenixDevice>();
        private ScrollViewer _menuScrollViewer;
        /// <summary>
        /// Replaced on every scroll event. Cancelling the previous instance drops its pending
        /// delay, so only the last scroll in a burst triggers a load.
        /// </summary>
        private CancellationTokenSource _menuVisibleCts;
        /// <summary>
        /// Passed to every runtime-info request. A press that unchecks the button cancels it and
        /// replaces it, which stops the requests from that opening.
        /// </summary>
        private CancellationTokenSource _updateDevicesStateCts = new CancellationTokenSource();

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // PreviewMouseDown tunnels, so the toggle runs before the element's own mouse-down
            // handling.
            PreviewMouseDown += UploadPbDropDownButton_PreviewMouseDown;
        }

        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            // Closing the menu in any way, including a click outside it, unchecks the button so
            // that the next press opens the menu again.
            IsChecked = false;
        }

        private void UploadPbDropDownButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            IsChecked = !IsChecked;
            if (IsChecked == true)
            {
                // A new menu is built on every opening and replaces the previous one as
                // ContextMenu.
                ContextMenu = BuildContextMenu();
                ContextMenu.Closed += ContextMenu_Closed;

                // Devices are sorted by name. For example, devices named "B" and "A" are listed as
                // A, then B.
                var devices = ObdenixDeviceCollection.CreateFromUserData().OrderBy(d => d.Name).ToList();
                // With no devices, the button is unchecked, the menu is kept closed and an error
                // message is shown.
                if (devices.Count == 0)
                {
                    IsChecked = false;
                    ContextMenu.IsOpen = false;
                    MessageBoxHelper.ShowError(
                        MainWindow.Current,
                        ResourcesHelper.GetValue("UploadPbDropDownButton_NoObdenixBox"));
                    return;
                }

                ContextMenu.IsOpen = true;
                _loadedMenuDevices.Clear();
                // Items are set after IsOpen, so their containers may not exist yet. The load is
                // therefore queued on the dispatcher instead of being run inline, and the Opened
                // handler calls it as well.
                ContextMenu.ItemsSource = devices;

                Dispatcher.InvokeAsync(LoadVisibleMenuDevices);
            }
            else
            {
                _updateDevicesStateCts?.Cancel();
                _updateDevicesStateCts = new CancellationTokenSource();
            }
        }

        private ContextMenu BuildContextMenu()
        {
            var menu = new ContextMenu();
            // Capping the height at 300 makes a long device list scroll, which is why only the
            // visible items are loaded.
            menu.MaxHeight = 300;
            menu.Opened += DevicesContextMenu_Opened;

            // BasedOn the application's implicit MenuItem style, so the items keep the normal look
            // and only gain the setters below.
            var menuItemStyle = new Style(typeof(MenuItem), (Style)Application.Current.FindResource(typeof(MenuItem)));
            menuItemStyle.Setters.Add(new Setter(HeaderedItemsControl.HeaderProperty, new Binding("Name")));
            // The icon and the enabled state both come from the device's State through converters.
            // Every item click is routed to UploadVisSplitButtonItem_Click.
            menuItemStyle.Setters.Add(new Setter(MenuItem.IconProperty, new Binding("State") { Converter = ObdenixDeviceManageStatusToIconConverter.Instance }));
            menuItemStyle.Setters.Add(new Setter(IsEnabledProperty, new Binding("State") { Converter = ObdenixDeviceStatesToBoolConverter.Instance }));
            menuItemStyle.Setters.Add(new EventSetter(MenuItem.ClickEvent, new RoutedEventHandler(UploadVisSplitButtonItem_Click)));

            var iconStyle = new Style(typeof(ValriMexIcon), (Style)Application.Current.FindResource(typeof(ValriMexIcon)));
            // Running and ResponseAwaited colour the icon with the success brush, and Failed uses
            // the error brush. Any other state keeps the base style's foreground.
            iconStyle.Triggers.Add(new DataTrigger { Binding = new Binding("State"), Value = ObdenixDeviceStates.Running, Setters = { new Setter(ForegroundProperty, Application.Current.FindResource("SuccessStatusBrush")) } });
            iconStyle.Triggers.Add(new DataTrigger { Binding = new Binding("State"), Value = ObdenixDeviceStates.ResponseAwaited, Setters = { new Setter(ForegroundProperty, Application.Current.FindResource("SuccessStatusBrush")) } });
            iconStyle.Triggers.Add(new DataTrigger { Binding = new Binding("State"), Value = ObdenixDeviceStates.Failed, Setters = { new Setter(ForegroundProperty, Application.Current.FindResource("ErrorStatusBrush")) } });
            // Keyed by type in the item style's resources, so the icon inside each menu item picks
            // it up as an implicit style.
            menuItemStyle.Resources.Add(typeof(ValriMexIcon), iconStyle);

            menu.ItemContainerStyle = menuItemStyle;
            return menu;
        }

        private void DevicesContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // The ScrollViewer exists only once the menu's visual tree has been created, which is
            // why it is looked up on Opened.
            _menuScrollViewer = FindVisualChild<ScrollViewer>(ContextMenu);

            if (_menuScrollViewer != null)
            {
                _menuScrollViewer.ScrollChanged += DevicesScrollViewer_ScrollChanged;
            }

            LoadVisibleMenuDevices();
        }

        private void DevicesScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            _menuVisibleCts?.Cancel();
            _menuVisibleCts = new CancellationTokenSource();
            var ct = _menuVisibleCts.Token;

            // This is a debounce. For example, scroll events at 0, 200 and 400 ms cancel the first
            // two delays, and the load runs once at about 900 ms. The continuation runs off the UI
            // thread, so Dispatcher.Invoke moves the load back onto the UI thread.
            Task.Delay(500, ct).ContinueWith(t =>
            {
                // The continuation also runs for a cancelled delay, so the check keeps a cancelled
                // delay from causing a load.
                if (!t.IsCanceled)
                {
                    Dispatcher.Invoke(LoadVisibleMenuDevices);
                }
            });
        }

        private void LoadVisibleMenuDevices()
        {
            // Before Opened has found a scroll viewer, nothing is loaded.
            if (_menuScrollViewer == null || ContextMenu.Items == null)
            {
                return;
            }

            var viewportTop = _menuScrollViewer.VerticalOffset;
            // The viewport is measured in content coordinates. For example, an offset of 120 and a
            // viewport height of 300 give the range 120 to 420.
            var viewportBottom = viewportTop + _menuScrollViewer.ViewportHeight;

            foreach (var item in ContextMenu.Items)
            {
                // Items without a generated container, or whose container is not yet loaded, are
                // skipped. A later scroll or Opened call picks them up.
                if (ContextMenu.ItemContainerGenerator.ContainerFromItem(item) is not FrameworkElement container)
                {
                    continue;
                }

                if (!container.IsLoaded)
                {
                    continue;
                }

                var visibleNextEntry = (ObdenixDevice)item;
                Point containerPos = container.TransformToAncestor(_menuScrollViewer).Transform(new Point(0, 0));
                // The position relative to the scroll viewer plus the offset gives content
                // coordinates. For example, a container 40 below the viewer's top with offset 120
                // spans 160 to 190 if it is 30 high, which lies inside 120 to 420.
                var elementTop = containerPos.Y + _menuScrollViewer.VerticalOffset;
                var elementBottom = elementTop + container.ActualHeight;

                // The overlap test is inclusive, so a partly visible item counts as visible. The
                // set check ensures each device is requested at most once per fill.
                if (elementBottom >= viewportTop && elementTop <= viewportBottom &&
                    !_loadedMenuDevices.Contains(visibleNextEntry))
                {
                    _loadedMenuDevices.Add(visibleNextEntry);
                    // The request is not awaited. It uses the hub info from the main window's view
                    // model and the token that unchecking the button cancels.
                    _ = visibleNextEntry.StartRetrieveRuntimeInfoAsync(MainWindow.Current.ViewModel.ObdenixHubInfo, _updateDevicesStateCts.Token);
                }
            }
        }

        private void UploadVisSplitButtonItem_Click(object sender, RoutedEventArgs e)
        {
            // The EventSetter makes the MenuItem the sender, and its DataContext is the device
            // item bound from ItemsSource.
            if (sender is not FrameworkElement {DataContext: ObdenixDevice device})
                return;

            var package = MainWindow.Current.ViewModel.Package;
            // True when any data element of the four listed types has Save set.
            var persistentDataInside =
                package.Data.Elements.Any(n =>
                    (n is ObdenixListElementInfo {Save: true}) ||
                    (n is ObdenixStringElementInfo {Save: true}) ||
                    (n is ObdenixBooleanElementInfo {Save: true}) ||
                    (n is ObdenixNumberElementInfo {Save: true}));

            var resetStoredVariables = false;
            // True when the device already holds an entry with the package's manifest ID.
            var sameId = device.Obdenixs.Any(pb => pb.ID == package.Manifest.ID);

            if (sameId)
            {
                if (persistentDataInside)
                {
                    // The out value carries the user's choice about resetting stored variables.
                    // Answering false assigns a new GUID, so the package no longer matches the
                    // existing ID. This changes the open package's manifest.
                    if (MessageBoxHelper.Confirm(MainWindow.Current, ResourcesHelper.GetValue("ObdenixBoxManageDialogViewModel_DoYouWantToOverrideTheExistingVisualization_"), ResourcesHelper.GetValue("ObdenixBoxManageDialogViewModel_ResetStoredVariables"), out resetStoredVariables) == false)
                    {
                        package.Manifest.ID = Guid.NewGuid().ToString();
                    }
                }
                else
                {
                    // Without saved data there is nothing to reset, so only the override question
                    // is asked. Declining again gives the package a new ID.
                    if (!MessageBoxHelper.Confirm(MainWindow.Current, ResourcesHelper.GetValue("ObdenixBoxManageDialogViewModel_DoYouWantToOverrideTheExistingVisualization_")))
                    {
                        package.Manifest.ID = Guid.NewGuid().ToString();
                    }
                }
            }

            // Takes the last segment of the folder path. For example, "C:\Work\MyVis" gives
            // "MyVis", which replaces a different title. A null path leaves the title unchanged.
            var folderName = MainWindow.Current.ViewModel.PackageFolderPath?.Split('\\')?.Last();
            if (folderName != null && package.Manifest.Title != folderName)
            {
                package.Manifest.Title = folderName;
            }

            // Failing validation stops the upload, but the ID and title changes made above stay on
            // the package.
            if (!MainWindow.Current.ValidatePackage(false, null))
            {
                return;
            }

            var targetDevices = new[] { device };
            // Only devices that are Running or ResponseAwaited are passed to the data-mapping
            // dialog.
            var mappingRequired = targetDevices.Where(d => d.State == ObdenixDeviceStates.Running ||
                                                    d.State == ObdenixDeviceStates.ResponseAwaited).ToList();
            var onUploadDialog = new SetDataOnUploadDialog(mappingRequired, package) { Owner = MainWindow.Current };
            // The dialog is shown only when it reports data. Otherwise BoxDataMapping is read from
            // the dialog without showing it.
            if (onUploadDialog.IsDataAvailable)
            {
                var dialogResult = onUploadDialog.ShowDialog();
                // A null or false dialog result cancels the upload, and only true continues.
                if (!dialogResult ?? true)
                {
                    return;
                }
            }

            // The upload is started without being awaited, so the click handler returns at once.
            _ = ObdenixBoxManageDialogViewModel.ConfirmUploadVisualizationsAsync(package, targetDevices, onUploadDialog.BoxDataMapping, resetStoredVariables);
        }

        private static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            // Searches depth-first in pre-order and returns the first match. It returns null when
            // the tree has no element of type T.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);

                if (child is T typedChild)
                {
                    return typedChild;
                }

                T result = FindVisualChild<T>(child);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
    }
}
