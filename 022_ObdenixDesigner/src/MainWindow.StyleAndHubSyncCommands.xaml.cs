/*
 * Handles main-window commands: copying and pasting styles, conditional formatting, item templates
 * and shared data-source connections, editing the hub settings, and keeping the package explorer
 * tree in step with the designer selection. Copy handlers put data into ClipboardHelper, and the
 * matching paste handlers read it back and check its type before applying it. Hub work flows from
 * CheckHubConnectionAsync to GetHubInfoAsync, then SyncFromHubAsync, which runs
 * SyncBoxesFromHubAsync and then SyncGlobalConnectionsFromHubAsync. Along the way
 * Current.ViewModel.IsHubConnectionActive moves from Loading to Connected or Failed, and then to
 * Synchronized or Unsynchronized. Selection changes set highlight flags on tree nodes and then
 * recompute the source markers on the data and variable trees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MoonSharp.Interpreter;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using System.Net.Sockets;
using libplctag;
using libplctag.DataTypes;
using Obdenix.Common.Core.Versioning;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using Obdenix.Designer.Views.Administration;
using PropertyInfo = System.Reflection.PropertyInfo;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ObdenixWindow
    {
        /// <summary>
        /// Uses the designer that owns the tree item when the item is a Visual, and the main
        /// Designer otherwise. The dialog opens only when the item is also a ControlInfo, so any
        /// other item does nothing.
        /// </summary>
        private void OnOpenConditionalFormattingCommandExecuted(object sender, TreeViewItemEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                Controls.Designer designer = e.Item is Visual visual ? visual.GetDesigner() : this.Designer;

                if (e.Item is ControlInfo control)
                {
                    designer.OpenConditionalFormattingDialog(control);
                }
            });
        }
        private void OnCopyStyleCommandExecuted(object sender, object parameter)
        {
            if (parameter is ControlInfo control)
            {
                this.CopyStyle(control);
            }
        }

        /// <summary>
        /// Chooses the paste target from the runtime type of the parameter: a single control, the
        /// current selection of a given designer, or an explicit collection of controls. Any other
        /// parameter is ignored.
        /// </summary>
        private void OnPasteStyleCommandExecuted(object sender, object parameter)
        {
            if (parameter is ControlInfo control)
            {
                this.PasteStyle(control);
            }
            else if (parameter is Controls.Designer designer)
            {
                this.PasteStyleToSelection(designer);
            }
            else if (parameter is IReadOnlyCollection<ControlInfo> controls)
            {
                this.PasteStyleToControls(controls);
            }
        }

        private void OnConvertControlCommandExecuted(object sender, object parameter)
        {
            // Only an exact (ControlInfo, Designer) tuple matches here. The tuple carries the
            // designer that owns the control, while a bare ControlInfo is converted against the
            // main Designer.
            if (parameter is ValueTuple<ControlInfo, Controls.Designer>)
            {
                (var control, var designer) = ((ControlInfo, Controls.Designer))parameter;
                ControlConversionHelper.Convert(control, designer);
            }
            else if (parameter is ControlInfo control)
                ControlConversionHelper.Convert(control, this.Designer);
        }

        private void OnSaveAsDefaultStyleCommandExecuted(object sender, object parameter)
        {
            if (parameter is ControlInfo control)
            {
                this.SaveAsDefaultStyle(control);
            }
        }

        private void OnCopyConditionalFormattingCommandExecuted(object sender, object parameter)
        {
            if (parameter is ControlInfo control)
            {
                this.CopyConditionalFormatting(control);
            }
        }

        private void OnPasteConditionalFormattingCommandExecuted(object sender, object parameter)
        {
            if (parameter is ControlInfo control)
            {
                this.PasteConditionalFormatting(control);
            }
        }

        /// <summary>
        /// Copies the template of the first matching selected item type and records that item's
        /// runtime type, so that paste can apply it only to items of the same kind. If the selected
        /// item is none of the three types, the clipboard is left unchanged.
        /// </summary>
        private void OnCopyTemplateCommandExecuted(object sender, EventArgs args)
        {
            if (this.Designer.SelectedItem is TileItem tileItem)
            {
                ClipboardHelper.SetDataTemplate(tileItem.Model.Template, tileItem.GetType());
                return;
            }
            if (this.Designer.SelectedItem is ListView2Item listView2Item)
            {
                ClipboardHelper.SetDataTemplate(listView2Item.Model.Template, listView2Item.GetType());
                return;
            }
            if (this.Designer.SelectedItem is TileView2Item tileView2Item)
            {
                ClipboardHelper.SetDataTemplate(tileView2Item.Model.Template, tileView2Item.GetType());
                return;
            }
        }

        private void OnPasteTemplateCommandExecuted(object sender, EventArgs args)
        {
            // The clipboard is used only when it holds a template together with its item type.
            // Type equality is exact, so a template copied from one item type never lands on
            // another.
            if (ClipboardHelper.TryGetDataTemplate(out var type, out var template))
            {
                if (type == typeof(TileItem))
                {
                    // Only selected items that have a Source get the template. The selection is
                    // copied into a list before any assignment, and each target receives its own
                    // Clone rather than one shared TemplateInfo instance.
                    foreach (var tileItem in this.Designer.SelectedItems.OfType<TileItem>().Where((TileItem a) => a.Model.Source != null).ToList())
                    {
                        tileItem.Model.Template = template.Clone() as TemplateInfo;
                    }
                }
                else if (type == typeof(ListView2Item))
                {
                    foreach (var listView2Item in this.Designer.SelectedItems.OfType<ListView2Item>().Where((ListView2Item a) => a.Model.Source != null).ToList())
                    {
                        listView2Item.Model.Template = template.Clone() as TemplateInfo;
                    }
                }
                else if (type == typeof(TileView2Item))
                {
                    foreach (var tileView2Item in this.Designer.SelectedItems.OfType<TileView2Item>().Where((TileView2Item a) => a.Model.Source != null).ToList())
                    {
                        tileView2Item.Model.Template = template.Clone() as TemplateInfo;
                    }
                }
            }
        }

        private void OnShowConnectionManagerCommandExecuted(object sender, EventArgs args)
        {
            this.TryRun(delegate
            {
                ConnectionManagerDialog connectionManagerDialog = 
                    new ConnectionManagerDialog
                    {  Owner = this };
                connectionManagerDialog.ShowDialog();
            });
        }
        
        private void OnCopyDatasourceConnectionCommandExecuted(object sender, TreeViewItemEventArgs args )
        {
            this.TryRunWithDispatcher( delegate
            {
                // args.Data is the key of the data element that was clicked in the tree.
                DataElementInfo de = this.ViewModel.Package.Data.Elements[args.Data];
                if (de is ConnectionListElementInfo cd )
                {
                    // Only connection-list elements with a non-empty ConnectionId write to the
                    // clipboard. Every other element is ignored without any message.
                    if (!string.IsNullOrEmpty(cd.ConnectionId))
                    {
                        ClipboardHelper.SetSharedConnection(cd.ConnectionId);
                    }
                }
            });
        }

        private void OnPasteDatasourceConnectionCommandExecuted(object sender, TreeViewItemEventArgs args)
        {
            this.TryRunWithDispatcher(delegate
            {
                DataElementInfo de = this.ViewModel.Package.Data.Elements[args.Data];
                if (de is ConnectionListElementInfo cd)
                {
                    // The return value is not checked. If no usable id comes back, the empty-id
                    // test below makes the paste do nothing.
                    ClipboardHelper.TryGetSharedConnection(out var id);
                    if (!string.IsNullOrEmpty(id))
                    {
                        // Finds by reflection the declared type of the element's "Connection"
                        // property, so that only shared connections assignable to that property
                        // are looked up.
                        var value = de.GetType().GetProperties().FirstOrDefault((PropertyInfo p) => p.Name.Equals("Connection", StringComparison.InvariantCulture)).PropertyType;
                        var selectableConnections = ConnectionManagerHelper.GetAllOfType(value, null);
                        // The indexer yields null when the id is not among the connections of the
                        // fitting type, and the branch below relies on that.
                        ConnectionInfo connection = selectableConnections[id];
                        if (connection == null)
                        {
                            // Tells two failures apart: the id exists but with an incompatible
                            // connection type, or it no longer exists at all.
                            if (ConnectionManagerHelper.GetAllOfType(typeof(ConnectionInfo), null).Any((ConnectionInfo c) => c.Id.Equals(id)))
                            {
                                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_TheTypeOfThePastedConnectionDoesNotFit"));
                            }
                            else
                            {
                                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_ClipboardEmpty"));
                            }
                        }
                        else
                        {
                            cd.Connection = connection;
                        }
                    }
                }
                else
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_TheSelectedElementDoesNotUseSharedConnections"));
                }
            });
        }

        private void OnEditObdenixHubInfoCommandExecuted(object sender, EventArgs e)
        {
            this.TryRunWithDispatcher(delegate
            {
                // The dialog receives both the application-wide hub info and the package's hub
                // info.
                var editObdenixHubInfoDialog = new EditObdenixHubInfoDialog(Current.ViewModel.ObdenixHubInfo, this.ViewModel.Package.ObdenixHubInfo);
                editObdenixHubInfoDialog.Owner = this;
                
                // Results are copied back only when the dialog is confirmed and a hub is
                // configured. Cancelling leaves the connection state and version as they were.
                if ((editObdenixHubInfoDialog.ShowDialog() ?? false) && Current.ViewModel.IsHubConnected)
                {
                    Current.ViewModel.IsHubConnectionActive = editObdenixHubInfoDialog.ViewModel.IsConnectionActive;
                    // The version is replaced only when the dialog's text parses. An empty or
                    // invalid string keeps the previous version.
                    if (editObdenixHubInfoDialog.ViewModel.Version.IsNotNullOrEmpty() &&
                        ProductVersion.TryParse(editObdenixHubInfoDialog.ViewModel.Version, out var version))
                    {
                        this.ViewModel.ObdenixHubInfo.Version = version;
                    }
                }
            });
        }

        private void OnOpenQuickSearchCommandExecuted(object sender, EventArgs e)
        {
            this.TryRunWithDispatcher(delegate
            {
                this.SearchBoxControl.OpenQuickMenu();
            });
        }

        /// <summary>
        /// Returns without doing anything when no hub is configured or when the state is already
        /// Connected. The Synchronized, Unsynchronized and Failed states fall through and run the
        /// whole check again.
        /// </summary>
        public async Task CheckHubConnectionAsync()
        {
            if (Current.ViewModel.IsHubConnected)
            {
                if (Current.ViewModel.IsHubConnectionActive == EditObdenixHubInfoDialogViewModel.ConnectionActiveState.Connected)
                {
                    return;
                }
                string url = Current.ViewModel.ObdenixHubInfo.HubUrl;
                string key = Current.ViewModel.ObdenixHubInfo.UserGroupKey;
                // Set to Loading before the network call so the UI can show progress while the
                // request is pending.
                Current.ViewModel.IsHubConnectionActive = EditObdenixHubInfoDialogViewModel.ConnectionActiveState.Loading;
                try
                {
                    // The hub info request gets 10 seconds. A timeout or any other exception ends
                    // in the outer catch, which sets Failed.
                    var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                    // Resumes on the captured context, because the code after it writes view model
                    // properties.
                    var connectionResult = await ObdenixHUBHelper.GetHubInfoAsync(url, key, cts.Token).ConfigureAwait(true);
                    if(connectionResult == null)
                    {
                        Current.ViewModel.IsHubConnectionActive = EditObdenixHubInfoDialogViewModel.ConnectionActiveState.Failed;
                        return;
                    }
                    Current.ViewModel.IsHubConnectionActive = EditObdenixHubInfoDialogViewModel.ConnectionActiveState.Connected;
                    // A fresh 10-second source gives the sync its own full time budget,
                    // independent of how long the first request took.
                    cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                    try
                    {
                        // Exceptions from the sync or from the version and license writes are
                        // swallowed here. The state stays whatever SyncFromHubAsync set, and the
                        // version and license fields are updated only when nothing throws.
                        await SyncFromHubAsync(cts.Token).ConfigureAwait(true);
                        this.ViewModel.ObdenixHubInfo.Version = new ProductVersion(connectionResult.HubVersion);
                        // Casts the hub's license type value to the global HubLicenseType enum.
                        this.ViewModel.ObdenixHubInfo.LicenseType = (global::HubLicenseType) connectionResult.LicenseType;
                        this.ViewModel.ObdenixHubInfo.LicenseIsValid = connectionResult.LicenseIsValid;
                    }
                    catch { }
                }
                catch
                {
                    Current.ViewModel.IsHubConnectionActive = EditObdenixHubInfoDialogViewModel.ConnectionActiveState.Failed;
                }
            }
        }

        /// <summary>
        /// Does nothing, and leaves the state at Connected, when hub info is missing or
        /// AutoSynchronize is off.
        /// </summary>
        private async Task SyncFromHubAsync(CancellationToken ct)
        {
            var hubInfo = this.ViewModel.ObdenixHubInfo;
            if (hubInfo == null)
            {
                return;
            }

            try
            {
                if (hubInfo?.AutoSynchronize ?? false)
                {
                    // Boxes are synced first and connections second, one after the other. The
                    // connection step still runs when the box step returns false, because
                    // SyncBoxesFromHubAsync reports failure instead of throwing.
                    var boxesSynced = await SyncBoxesFromHubAsync(hubInfo.HubUrl, hubInfo.UserGroupKey, ct, true).ConfigureAwait(true);
                    var connectionsSynced = await SyncGlobalConnectionsFromHubAsync(hubInfo.HubUrl, hubInfo.UserGroupKey, ct, true).ConfigureAwait(true);
                    // Synchronized is set only after both steps have succeeded. A failure in
                    // either step leaves the state Unsynchronized instead.
                    Current.ViewModel.IsHubConnectionActive = boxesSynced && connectionsSynced
                        ? EditObdenixHubInfoDialogViewModel.ConnectionActiveState.Synchronized
                        : EditObdenixHubInfoDialogViewModel.ConnectionActiveState.Unsynchronized;
                }
            }
            catch
            {
                // Any exception escaping either step marks the state Unsynchronized instead of
                // propagating to the caller.
                Current.ViewModel.IsHubConnectionActive = EditObdenixHubInfoDialogViewModel.ConnectionActiveState.Unsynchronized;
            }
        }

        /// <summary>
        /// Fetches the hub's devices for the group key, loads the locally saved devices, resolves
        /// conflicts, and saves locally only when the merge reports a change. Returns false after
        /// showing an error, and true otherwise.
        /// </summary>
        private async Task<bool> SyncBoxesFromHubAsync(string hubUrl, string groupKey, CancellationToken ct, bool autoSync = false)
        {
            List<ObdenixDevice> newDevices = null;
            try
            {
                newDevices = await ObdenixHUBHelper.GetObdenixHUBBoxesByGroupKeyAsync(hubUrl, groupKey, ViewModel.ObdenixHubInfo.IsCloudHub, ct).ConfigureAwait(true);
                var savedDevices = ObdenixDeviceCollection.CreateFromUserData();
                
                // A hub device counts as colliding when a saved device has the same BoxId but a
                // different Username, both compared case-insensitively. The inner lambda's
                // variable ranges over the saved devices. Example: hub "A1"/"bob" against saved
                // "a1"/"alice" collides, while hub "A1"/"Bob" against saved "a1"/"bob" does not. A
                // null hub list yields no collisions.
                var collidingDevices = newDevices == null 
                    ? new List<ObdenixDevice>() 
                    : newDevices
                      .Where(device => savedDevices.Any(newDevice => 
                                newDevice.BoxId.Equals(device.BoxId, StringComparison.InvariantCultureIgnoreCase) 
                                && !newDevice.Username.Equals(device.Username, StringComparison.InvariantCultureIgnoreCase)))
                      .ToList();

                var collidingDevicesString = string.Join(",", collidingDevices.Select(a => a.Name));

                // Evaluation short-circuits, so the confirmation appears only when there are
                // collisions and this is not an auto sync. Auto sync always overrides colliding
                // boxes without asking.
                var removeCollidedDevices = !collidingDevices.Any() || autoSync
                                                                                        || MessageBoxHelper.Confirm(this,
                                                                                                ResourcesHelper.GetValue("_General_DoYouWantToOverride_0_Boxes_",
                                                                                                        collidingDevicesString));
                
                // SynchronizeDevices is handed the hub list, the saved collection and the override
                // decision. The saved collection is written to user data only when
                // SynchronizeDevices returns true.
                if (await ObdenixHUBHelper.SynchronizeDevices(newDevices, savedDevices, removeCollidedDevices).ConfigureAwait(false))
                {
                    savedDevices.Save();
                }
            }
            catch (Exception ex)
            {
                // When the failure wraps an HttpRequestException, the inner exception is shown
                // because it is the more specific one. Both paths show the same message, even
                // during an auto sync, and return false.
                if (ex.InnerException is System.Net.Http.HttpRequestException)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_SynchronizationFailedConnectionToObdenixHubCouldNotBeEstablished"), ex.InnerException, false, false);
                }
                else
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("MainWindow_SynchronizationFailedConnectionToObdenixHubCouldNotBeEstablished"), ex, false, false);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true without doing any work when no global connections file exists. Returns
        /// false when no credential key is available or when any step throws, and true after a
        /// complete merge.
        /// </summary>
        private async Task<bool> SyncGlobalConnectionsFromHubAsync(string hubUrl, string groupKey, CancellationToken ct, bool autoSync = false)
        {
            if (ConnectionManagerHelper.GlobalConnectionsFilesExists(null))
            {
                if (this.ViewModel.GlobalCredentialKey != null)
                {
                    try
                    {
                        byte[] innerDesignerPassword = this.ViewModel.GlobalCredentialKey;

                        ConnectionInfoCollection newPackageConnections = null;
                        var currentPackageConnections = ViewModel?.Package?.Connections;

                        // Get the connections from the HUB
                        var loadedFromHubConnnections = new ConnectionInfoCollection();
                        // The trailing slash is trimmed from the hub URL so that exactly one slash
                        // joins it to the API path.
                        var connGet =
                            ObdenixHUBHelper
                                .GetConnectionsAsync(hubUrl.TrimEnd('/') + "/api/ConnectionManager/GetConnections",
                                    groupKey, ct).ConfigureAwait(false);
                        // Each connection returned by the hub is converted with GetConnectionInfo
                        // into the local connection model.
                        foreach (var malConnectionInfo in await connGet)
                        {
                            loadedFromHubConnnections.Add(malConnectionInfo.GetConnectionInfo());
                        }

                        // Get the existing persistent connections
                        ConnectionInfoCollection persistentConnections =
                            ConnectionManagerHelper.ReadDesignerGlobalConnections(innerDesignerPassword,
                                "HUBLocalCon.pbcx");

                        // Merge the connections loaded from the HUB into the persistent connections and drop all others
                        foreach (var connectionInfo in loadedFromHubConnnections)
                        {
                            persistentConnections.AddOrUpdateConnection(connectionInfo);
                        }
                        // After the merge, the persistent set holds exactly the hub's ids.
                        // Example: persistent {A, B} plus hub {A, C} becomes {A, B, C} after the
                        // merge loop and {A, C} after this removal.
                        persistentConnections.RemoveAll(p => !loadedFromHubConnnections.ContainsId(p.Id));

                        // Works on a clone so the package's current collection stays untouched for
                        // the equivalence check below. A missing package collection starts as an
                        // empty one.
                        newPackageConnections = currentPackageConnections?.Clone() as ConnectionInfoCollection 
                                                ?? new ConnectionInfoCollection();
                        // The clone is pruned with CleanUnreferenced before the hub updates, so
                        // only the entries that remain can be refreshed.
                        newPackageConnections.CleanUnreferenced();

                        if (newPackageConnections != null && loadedFromHubConnnections.Count > 0)
                        {
                            // Update only already used connections
                            var fromHubLocalCopy = new List<ConnectionInfo>();
                            // Matches are collected first and applied in a second loop, so the
                            // collection is not modified while it is being enumerated. Only ids
                            // already in the package are refreshed; connections that exist only on
                            // the hub are not added to the package.
                            foreach (var connectionInfo in newPackageConnections)
                            {
                                if (loadedFromHubConnnections.ContainsId(connectionInfo.Id))
                                {
                                    fromHubLocalCopy.Add(loadedFromHubConnnections[connectionInfo.Id]);
                                }
                            }
                            foreach (var connectionInfo in fromHubLocalCopy)
                            {
                                newPackageConnections.AddOrUpdateConnection(connectionInfo);
                            }
                        }

                        // Save the persistent connections
                        ConnectionManagerHelper.SaveDesignerGlobalConnections(persistentConnections,
                            innerDesignerPassword, "HUBLocalCon.pbcx");

                        // The package collection is replaced only when the result differs from the
                        // current one, which avoids a needless assignment when nothing changed.
                        if (newPackageConnections != null && !newPackageConnections.IsEquivalentTo(currentPackageConnections))
                        {
                            this.ViewModel.Package.Connections = newPackageConnections;
                        }

                        return true;
                    }
                    catch
                    {
                        // Any failure, including cancellation, network errors or a failure reading
                        // or saving the connections file, returns false without a message. The
                        // caller turns that into Unsynchronized.
                        return false;
                    }
                }
                return false;
            }

            return true;
        }
        
        private void OnCommunicationSettingsCommandExecuted(object sender, EventArgs e)
        {
            this.TryRunWithDispatcher(delegate
            {
                CommunicationSettingsDialog communicationSettingsDialog = new CommunicationSettingsDialog
                {
                    Owner = this
                };
                communicationSettingsDialog.ShowDialog();
            });
        }

        private void OnDesignerControlOrGroupSelectionChanged(object sender, ControlOrGroupSelectionChangedEventArgs e)
        {
            this.TryRun(delegate
            {
                var screenNode = this.Designer.GetCurrentScreenNode();
                // The leaf list is built once and reused for every changed item.
                var leafs = screenNode.GetLeafDescendants().ToArray();

                if (e.Select)
                {
                    foreach (var item in e.Items)
                    {
                        // Items whose model is not a ControlInfo, or whose ID is empty, have no
                        // tree leaf to match and are skipped.
                        var itemId = (item as DesignerControl)?.Model is ControlInfo designerItemModel ? designerItemModel.ID : null;
                        if (!itemId.IsNotNullOrEmpty())
                        {
                            continue;
                        }
                        var tvli = leafs.FirstOrDefault(i => (i.Object is ControlInfo controlInfoItemModel ? controlInfoItemModel.ID : null) == itemId);
                        if (tvli != null)
                        {
                            tvli.IsHighlighted = true;
                        }
                    }

                    // On selection, each group node whose ID is listed in the event is highlighted
                    // directly.
                    if (e.GroupIDs is not null)
                    {
                        var nodes = screenNode.GetNodeDescendants().ToArray();
                        foreach (var nvi in nodes)
                        {
                            if ((nvi.IsGroup(out _, out var gi)) && e.GroupIDs.Contains(gi.ID))
                            {
                                nvi.IsHighlighted = true;
                            }
                        }
                    }
                }
                else
                {
                    foreach (var item in e.Items)
                    {
                        var itemId = (item as DesignerControl)?.Model is ControlInfo designerItemModel ? designerItemModel.ID : null;
                        if (!itemId.IsNotNullOrEmpty())
                        {
                            continue;
                        }
                        var tvli = leafs.FirstOrDefault(i => (i.Object is ControlInfo controlInfoItemModel ? controlInfoItemModel.ID : null) == itemId);
                        if (tvli != null)
                        {
                            tvli.IsHighlighted = false;
                        }
                    }

                    // On deselection, a listed group loses its highlight only when none of its
                    // children is highlighted. Passes repeat until nothing changes, so nested
                    // groups clear from the inside out. Example: G1 contains G2, which contains
                    // control C. With C cleared, pass 1 may check G1 first, which still has G2
                    // highlighted, and then clear G2. Pass 2 clears G1, and pass 3 changes
                    // nothing, which ends the loop. Each extra pass removes at least one highlight
                    // and none are added, so the loop terminates.
                    if (e.GroupIDs is not null)
                    {
                        var nodes = screenNode.GetNodeDescendants().ToArray();
                        bool isClean;
                        do
                        {
                            isClean = true;
                            foreach (var nvi in nodes)
                            {
                                if (!nvi.IsHighlighted || !nvi.IsGroup(out _, out var gi) || !e.GroupIDs.Contains(gi.ID))
                                {
                                    continue;
                                }
                                var hasHighlightedChild = false;
                                foreach (var child in nvi.Children)
                                {
                                    // Only TreeViewBaseItem children count toward keeping a group
                                    // highlighted.
                                    if (child is TreeViewBaseItem child2 && child2.IsHighlighted)
                                    {
                                        hasHighlightedChild = true;
                                        break;
                                    }
                                }
                                if (!hasHighlightedChild)
                                {
                                    isClean = false;
                                    nvi.IsHighlighted = false;
                                }
                            }
                        } while (!isClean);
                    }
                }

                // Runs after the tree flags are updated, so the source markers reflect the new
                // selection.
                this.HighlightReferencedSourcesForSelectedControls();
                this.RefreshZOrderSliderForSelection();

                // With a selection, the property grid shows the event's control. With exactly one
                // selected item, a drag-start handler is attached to that control's Mover and
                // stored in _dragStartEvent. With no selection, the multi-selection data is reset
                // and the grid shows the designer model.
                if (this.Designer.SelectedItems.Count > 0)
                {
                    this.SetPropertyGridObject(e.Control);
                    if (this.Designer.SelectedItems.Count == 1)
                    {
                        _dragStartEvent = delegate (object o, DragStartedEventArgs evt)
                        {
                            this.Mover_DragStarted(e.Control, null);
                        };
                        e.Control.Mover.DragStarted += _dragStartEvent;
                    }
                }
                else
                {
                    this.ResetMultipleSelectionData();
                    this.SetPropertyGridObject(this.Designer.Model);
                }
            });
        }

        /// <summary>
        /// First resets every marker under the data and variable roots, then marks the items
        /// referenced by the selected controls and their collapsed ancestors. With no selected
        /// controls, the reset leaves all markers at None.
        /// </summary>
        private void HighlightReferencedSourcesForSelectedControls()
        {
            foreach (TreeViewNodeItem rootNode in new TreeViewNodeItem[2] { GetDataRoot(), GetVariableRoot() })
            {
                foreach (TreeViewBaseItem node in rootNode.GetDescendants())
                {
                    node.SourceMarker = TreeViewItemSourceMarkers.None;
                }
            }

            List<string> referencedSources = new List<string>();
            Action<IList<string>> referencedSourcesHandler = delegate (IList<string> sources)
            {
                foreach (string key in sources)
                {
                    // Null keys are skipped. Keys are stored lower-cased, and the lookup below
                    // uses the stored form.
                    if (key is not null && !referencedSources.Contains(key))
                    {
                        referencedSources.Add(key.ToLowerInvariant());
                    }
                }
            };

            foreach (ControlInfo control in this.Designer.SelectedControlModels)
            {
                referencedSourcesHandler(control.GetDataElementReferences());
            }

            if (referencedSources.Count > 0)
            {
                foreach (string source in referencedSources)
                {
                    // References that match no data, variable or query item are skipped.
                    TreeViewBaseItem item = GetDataOrVariableOrQueryItem(source);
                    if (item is not null)
                    {
                        // The item's own marker goes from None to Self, or from Children to
                        // SelfAndChildren. An item already at Self keeps it.
                        if (item.SourceMarker == TreeViewItemSourceMarkers.None)
                        {
                            item.SourceMarker = TreeViewItemSourceMarkers.Self;
                        }
                        else if (item.SourceMarker == TreeViewItemSourceMarkers.Children)
                        {
                            item.SourceMarker = TreeViewItemSourceMarkers.SelfAndChildren;
                        }
                        TreeViewNodeItem parent = item.Parent;
                        // Walks up the ancestors and stops before the data or variable root, or at
                        // the top of the tree. Only collapsed ancestors gain a Children mark, so a
                        // reference hidden inside a collapsed group still shows on that group.
                        // Example: an item under collapsed group G moves G from None to Children,
                        // or from Self to SelfAndChildren. If G is expanded, its marker stays
                        // unchanged.
                        while (parent is not null && parent.Type != TreeViewNodeItemTypes.DataRoot && parent.Type != TreeViewNodeItemTypes.VariableRoot)
                        {
                            if (parent.SourceMarker == TreeViewItemSourceMarkers.None && !parent.IsExpanded)
                            {
                                parent.SourceMarker = TreeViewItemSourceMarkers.Children;
                            }
                            else if (parent.SourceMarker == TreeViewItemSourceMarkers.Self && !parent.IsExpanded)
                            {
                                parent.SourceMarker = TreeViewItemSourceMarkers.SelfAndChildren;
                            }
                            parent = parent.Parent;
                        }
                    }
                }
            }
        }

        private void OnDesignerControlOrGroupSelectionCleared(object sender, ControlOrGroupSelectionClearedEventArgs e)
        {
            this.TryRun(delegate
            {
                var screenNode = this.Designer.GetCurrentScreenNode();
                // With no current screen node, nothing is reset, including the property grid.
                if (screenNode != null)
                {
                    TreeViewBaseItem[] nodes = screenNode.GetDescendants().ToArray();

                    foreach (var node in nodes)
                    {
                        // Every descendant of the screen node loses both its selection and its
                        // highlight, whether it is a leaf or a group.
                        node.IsSelected = false;
                        node.IsHighlighted = false;
                    }

                    this.ResetMultipleSelectionData();
                    this.PackageExplorerTreeView.ResetLastItemSelected();

                    this.SetPropertyGridObject(this.Designer.Model);

                    // Recomputes the source markers from whatever SelectedControlModels holds now.
                    this.HighlightReferencedSourcesForSelectedControls();
                }
            });
        }
    }
}
