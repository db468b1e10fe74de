/*
 * Manages the main window's document tabs and the per-control editing actions around them. Project
 * files open into tabs in several ways: a direct load, a focus on a tab that already holds the
 * path, or a pending tab that loads on its first switch. Another running instance can also hand a
 * path over to be opened. Switching tabs captures the outgoing tab's screen, zoom, offset and
 * selection, autosaves it, applies the incoming package's layout with SetViews and then restores
 * its saved view state. The rest covers dropping resource files, package validation, and copying
 * or pasting styles and conditional formatting between controls.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Obdenix.Designer
{
    public partial class MainWindow
    {
        #region Public Methods

        internal async Task<ResourceInfo[]> AddResourceAsync(string[] files)
        {
            // Each file passing IsResourceFileValid is added or updated under the shared resource
            // root; files that fail validation or yield no resource are left out, so the array can
            // be shorter than files or empty.
            var resources = new List<ResourceInfo>();
            if (files != null && files.Length != 0)
            {
                var resourceRoot = GetResourceRoot();
                foreach (var file in files)
                {
                    if (IsResourceFileValid(string.Empty, file, true, true))
                    {
                        // ConfigureAwait(false) lets later loop iterations resume off the calling
                        // context. AddResourceWithControlAsync uses ConfigureAwait(true) instead,
                        // because it calls Designer.AddControl after its await.
                        var resource = await AddOrUpdateResourceAsync(string.Empty, file, resourceRoot).ConfigureAwait(false);
                        if (resource != null)
                        {
                            resources.Add(resource);
                        }
                    }
                }
            }
            return resources.ToArray();
        }

        // Adds the files as resources; the first valid one also gets a matching control at the given position.
        internal async Task<ControlInfo> AddResourceWithControlAsync(string[] files, Point position, string desiredControlTypeName = null)
        {
            ControlInfo controlModel = null;
            if (files != null && files.Length != 0)
            {
                var resourceRoot = GetResourceRoot();
                // Stays true until a control has actually been created. Files with no resource or
                // no matching control type do not use it up. Example: for [notes.txt, logo.png],
                // the text file gets no type and logo.png gets an ImageItem.
                var addTheControl = true;
                foreach (var file in files)
                {
                    if (!IsResourceFileValid(string.Empty, file, true, true))
                    {
                        continue;
                    }

                    var resource = await AddOrUpdateResourceAsync(string.Empty, file, resourceRoot).ConfigureAwait(true);
                    // When a desired type name is given, a file whose resource came back null can
                    // still produce a control. Without one, a null resource is skipped here, so
                    // the resource.Type checks below never see null.
                    if (!addTheControl || (resource == null && StringExtensions.IsNullOrEmpty(desiredControlTypeName)))
                    {
                        continue;
                    }

                    // The explicit type name wins. Otherwise the resource type picks Image, PDF or
                    // Video, and any other resource is checked by path for a STEP file. A file
                    // matching none of these adds no control.
                    string controlTypeName = null;
                    if (!StringExtensions.IsNullOrEmpty(desiredControlTypeName))
                    {
                        controlTypeName = desiredControlTypeName;
                    }
                    else if (resource.Type == ResourceInfoTypes.Image)
                    {
                        controlTypeName = "ImageItem";
                    }
                    else if (resource.Type == ResourceInfoTypes.PDF)
                    {
                        controlTypeName = "PDFViewerItem";
                    }
                    else if (resource.Type == ResourceInfoTypes.Video)
                    {
                        controlTypeName = "VideoItem";
                    }
                    else if (FileHelper.IsStepFile(resource.Path))
                    {
                        controlTypeName = "StepViewerItem";
                    }

                    if (controlTypeName == null)
                    {
                        continue;
                    }

                    // The callback fills the new model with the resource that matches the chosen
                    // branch. controlModel is set inside it, so the method returns the model that
                    // the callback received, or null if no file got a control.
                    Designer.AddControl(controlTypeName, position, model =>
                    {
                        if (!StringExtensions.IsNullOrEmpty(desiredControlTypeName))
                        {
                            // With an explicit type name, only a PhotoFrameItem (compared
                            // case-insensitively) receives anything: its Source is set to the
                            // resource path. Other explicit types get no resource.
                            if (desiredControlTypeName.Equals(typeof(PhotoFrameItem).Name, StringComparison.OrdinalIgnoreCase))
                            {
                                var photoFrame = model as PhotoFrameInfo;
                                if (resource != null)
                                {
                                    photoFrame.Source = resource.Path;
                                }
                            }
                        }
                        else if (resource.Type == ResourceInfoTypes.Image)
                        {
                            (model as ImageInfo).Resource = resource;
                        }
                        else if (resource.Type == ResourceInfoTypes.PDF)
                        {
                            (model as PDFViewerInfo).Resource = resource;
                        }
                        else if (resource.Type == ResourceInfoTypes.Video)
                        {
                            (model as VideoInfo).Resource = resource;
                        }
                        else if (FileHelper.IsStepFile(resource.Path))
                        {
                            if (model is StepViewerInfo stepViewer)
                            {
                                stepViewer.Resource = resource;
                            }
                        }

                        controlModel = model;
                    });
                    // From here on, later valid files are only added as resources.
                    addTheControl = false;
                }
            }
            return controlModel;
        }

        public bool ValidatePackage(bool allowForceSaving = false, Action<bool> action = null)
        {
            // The package is valid when the helper reports no messages; then the method returns
            // true without showing any dialog.
            var validationResult = Helpers.PackageHelper.ValidatePackage(ViewModel.Package);
            var ok = true;
            if (validationResult.Count > 0)
            {
                MessagesDialog messagesDialog = null;
                // With allowForceSaving, the dialog is initialised in its force-save mode.
                // Otherwise it only lists the messages. In both cases the dialog's OK result
                // becomes the return value, and a closed or cancelled dialog gives false.
                if (allowForceSaving)
                {
                    messagesDialog = new MessagesDialog { Owner = this };
                    messagesDialog.InitializeForceSave(validationResult);
                }
                else
                {
                    messagesDialog = new MessagesDialog(validationResult) { Owner = this };
                }

                // The optional action brackets the modal dialog: it receives true just before
                // ShowDialog and false after the dialog closes.
                action?.Invoke(true);
                ok = messagesDialog.ShowDialog().GetValueOrDefault();
                action?.Invoke(false);
            }
            return ok;
        }

        private void InitializeDocumentTabs()
        {
            this.TryRun(() =>
            {
                _tabSession = new TabSessionViewModel(ViewModel, this);
                ViewModel.TabSession = _tabSession;
                // The tab strip is hidden while the backstage is showing, and shown when there is
                // no backstage at all.
                _tabSession.SetVisible(BackStage == null || BackStage.Visibility != Visibility.Visible);

                if (Core.SingleInstance.SingleInstanceManager.IsPrimaryInstance)
                {
                    // Only the primary instance listens. Paths from other instances arrive off the
                    // UI thread, so they are marshalled with Dispatcher.BeginInvoke. The async
                    // lambda is not awaited, which is why OpenProjectFileInNewTabAsync logs its
                    // own exceptions.
                    Core.SingleInstance.SingleInstanceManager.StartListening(path =>
                        Dispatcher.BeginInvoke(new Action(async () =>
                            await OpenProjectFileInNewTabAsync(path))));
                }
            });
        }

        // Opens a project in a new tab. If it is already open in some tab, that tab is focused instead.
        internal async Task OpenProjectFileInNewTabAsync(string filePath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    return;
                }

                // The window is restored and brought forward before any tab logic, so the user
                // sees the result of a hand-off from another instance.
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }
                Activate();

                // Already open → focus that tab, no load.
                var existing = ViewModel.Documents.FirstOrDefault(d =>
                    !string.IsNullOrEmpty(d.PackageFolderPath)
                    && string.Equals(d.PackageFolderPath, filePath, StringComparison.OrdinalIgnoreCase));
                if (existing != null)
                {
                    await SwitchToDocumentAsync(existing).ConfigureAwait(true);
                    HideBackStage();
                    return;
                }

                var previous = ViewModel.ActiveDocument;

                // A dialog is open → the file goes into a pending tab without a visual switch.
                if (IsAnyDesignerDialogOpen())
                {
                    // PackageFolderPath is set to the file path here, so the duplicate lookup
                    // above finds this tab if the same file is sent again. PendingFilePath makes
                    // SwitchToDocumentAsync load the file when the tab is first shown. The file is
                    // listed as recent straight away.
                    var pendingTab = new DocumentViewModel { UndoBlock = App.UndoManager.CreateDocumentBlock(this), PackageFolderPath = filePath, PendingFilePath = filePath };
                    ViewModel.Documents.Add(pendingTab);
                    ViewModel.AddRecentFile(filePath);
                    HideBackStage();
                    return;
                }

                // Snapshot the outgoing tab's view state before the new file loads.
                CaptureViewState(previous);

                // The tab gets its own undo block before it is added, so it always has one when
                // LoadProjectIntoTabAsync switches to it.
                var newTab = new DocumentViewModel { UndoBlock = App.UndoManager.CreateDocumentBlock(this) };
                ViewModel.Documents.Add(newTab);

                // On failure the load has already removed the tab and reactivated previous; the
                // backstage is left as it was.
                if (!await LoadProjectIntoTabAsync(newTab, filePath, previous).ConfigureAwait(true))
                {
                    return;
                }
                HideBackStage();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        // Loads a project file into the given tab and activates it. Returns false when loading failed — the tab is then removed.
        private async Task<bool> LoadProjectIntoTabAsync(DocumentViewModel document, string filePath, DocumentViewModel previous)
        {
            // Activation and the undo block switch come before CreateNewPackageAsync, so the load
            // runs with this tab as the active document and its block current.
            ViewModel.SetActiveDocument(document);
            App.UndoManager.SwitchActiveDocumentBlock(document.UndoBlock);

            var ok = await ViewModel.CreateNewPackageAsync(filePath).ConfigureAwait(true);
            if (ok)
            {
                // Clearing the pending path marks the tab as loaded, so later switches go through
                // ActivateDocument instead of loading again.
                document.PendingFilePath = null;
                ViewModel.AddRecentFile(filePath);
            }
            else
            {
                // A failed tab is cleaned up and dropped entirely. When previous is null, for
                // example the very first tab, nothing is reactivated.
                TryDeleteDocumentTempFolder(document);
                ViewModel.Documents.Remove(document);
                if (previous != null)
                {
                    ActivateDocument(previous); // restore the previously active document
                }
            }
            return ok;
        }

        internal void OpenProjectInNewTab()
        {
            this.TryRun(() =>
            {
                // The outgoing tab is captured before the new document becomes active, because
                // CaptureViewState reads the designer's current screen, zoom and selection.
                CaptureViewState(ViewModel.ActiveDocument);

                // Create the tab and its undo block before loading.
                var document = new DocumentViewModel { UndoBlock = App.UndoManager.CreateDocumentBlock(this) };
                ViewModel.Documents.Add(document);
                ViewModel.SetActiveDocument(document);
                App.UndoManager.SwitchActiveDocumentBlock(document.UndoBlock);

                // A new empty package is loaded into the fresh tab. SetUnchanged then clears its
                // modified state, so an untouched new tab does not count as changed.
                ViewModel.CreateNewPackage();
                ViewModel.SetUnchanged();
            });
        }

        internal async Task CloseDocumentTab(DocumentViewModel document)
        {
            try
            {
                if (document == null || !ViewModel.Documents.Contains(document))
                {
                    return;
                }

                // Closing is ignored when only one tab remains, so ViewModel.Documents is never
                // empty and the index lookup below always finds a tab.
                if (ViewModel.Documents.Count <= 1)
                {
                    // The last tab stays open.
                    return;
                }

                var isActive = document == ViewModel.ActiveDocument;

                // The active tab goes through the normal unsaved-changes confirmation for the
                // current package. A background tab uses its own prompt-and-save. A false result
                // from either leaves the tab untouched.
                if (isActive)
                {
                    if (!await ConfirmIfCurrentPackageHasChangedAsync().ConfigureAwait(true))
                    {
                        return; // Cancel keeps the tab open.
                    }
                }
                else if (!await PromptAndSaveBackgroundDocumentAsync(document).ConfigureAwait(true))
                {
                    return;
                }

                // The index is read before removal so that the neighbour can be chosen afterwards.
                // The document is removed first, then synced to the hub, and only then is its temp
                // folder deleted.
                var closedIndex = ViewModel.Documents.IndexOf(document);
                ViewModel.Documents.Remove(document);
                await SyncDocumentToHub(document).ConfigureAwait(true);
                TryDeleteDocumentTempFolder(document);

                if (isActive)
                {
                    // The tab that slid into the closed slot is activated, or the new last tab if
                    // the closed one was last. Example with three tabs: closing index 2 gives
                    // Min(2, 1) = 1; closing index 0 gives 0, the tab that was to its right.
                    // Closing a background tab leaves the active tab as it is.
                    var next = ViewModel.Documents[Math.Min(closedIndex, ViewModel.Documents.Count - 1)];
                    ActivateDocument(next);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        private void TryDeleteDocumentTempFolder(DocumentViewModel document)
        {
            this.TryRun(() =>
            {
                // Recursive delete of the tab's temporary package folder. Nothing happens when the
                // tab has no temp path or the folder no longer exists.
                if (!string.IsNullOrEmpty(document.TempPackageFolderPath) && Directory.Exists(document.TempPackageFolderPath))
                {
                    Directory.Delete(document.TempPackageFolderPath, true);
                }
            });
        }

        // Any visible window owned by the main window (message boxes, Designer dialogs)
        // suppresses a visual tab switch. Visible windows without that owner are ignored.
        private bool IsAnyDesignerDialogOpen()
        {
            foreach (Window window in Application.Current.Windows)
            {
                // The main window itself and hidden windows are skipped. The first visible window
                // owned by the main window returns true; each unowned visible window is logged and
                // passed over.
                if (window != this && window.IsVisible)
                {
                    if (window.Owner != this)
                    {
                        LogHelper.Info("Tab switch: ignoring visible non-dialog window '" + window.GetType().FullName + "' (no owner / not owned by the main window).");
                        continue;
                    }
                    LogHelper.Info("Tab switch suppressed: Designer dialog '" + window.GetType().FullName + "' is open.");
                    return true;
                }
            }
            return false;
        }

        // Switches to an existing tab instead of loading the file again.
        internal async Task SwitchToDocumentAsync(DocumentViewModel document)
        {
            if (document == null || document == ViewModel.ActiveDocument)
            {
                return; // the already-focused tab is a no-op
            }

            if (IsAnyDesignerDialogOpen())
            {
                return; // never switch while a Designer dialog is up
            }

            await TaskRunner.RunOnCurrentThreadAsync(this, ResourcesHelper.GetValue("_General_Loading_"), async () =>
            {
                // Yielding at Background priority lets the dispatcher run pending higher-priority
                // work, such as rendering, before the switch or load starts.
                await Dispatcher.Yield(DispatcherPriority.Background);
                // A pending tab was queued while a dialog was open and has never been loaded, so
                // it is loaded now. Any other tab is already loaded and only needs to be shown.
                if (document.PendingFilePath != null)
                {
                    var previous = ViewModel.ActiveDocument;
                    CaptureViewState(previous); // outgoing state BEFORE its UI is replaced by the load
                    await LoadProjectIntoTabAsync(document, document.PendingFilePath, previous).ConfigureAwait(true);
                }
                else
                {
                    ActivateDocument(document);
                }
            }).ConfigureAwait(true);
        }

        // Display switch between already-loaded tabs; it does NOT reload the package.
        internal void ActivateDocument(DocumentViewModel document)
        {
            if (document == null)
            {
                return;
            }

            var outgoing = ViewModel.ActiveDocument;
            // Re-activating the active document skips capture and autosave but still reapplies its
            // layout, undo block and file watcher.
            if (outgoing != document)
            {
                CaptureViewState(outgoing);

                // Persist the outgoing package.
                this.TryRun(() => AutoSaveDocument(outgoing));
            }

            ViewModel.SetActiveDocument(document);
            App.UndoManager.SwitchActiveDocumentBlock(document.UndoBlock);

            if (document.Package != null)
            {
                // SetViews resets the layout, deselects all and jumps to screen 0.
                // RestoreViewState must therefore run after it, or the saved screen, zoom and
                // selection would be overwritten. A document without a package leaves the current
                // views as they are.
                SetViews(document.Package);
                RestoreViewState(document);
            }

            // The file watcher is updated on every activation, so it follows the newly active
            // document.
            UpdateFileWatcher();
        }

        // Snapshots a screen tab's view state (screen, zoom, offset, selection) before its UI is replaced.
        private void CaptureViewState(DocumentViewModel document)
        {
            // Only UI packages have a designer surface; data packages keep no view state, and
            // null documents are ignored.
            if (document?.Package == null || document.Package.Type != PackageInfoTypes.UI)
            {
                return;
            }

            this.TryRun(() =>
            {
                // The screen index comes from ViewModel, while zoom, offset and selection come
                // from the designer control currently showing this document. HasViewState is set
                // only after all of them have been read.
                document.ViewScreenIndex = ViewModel.CurrentScreenIndex;

                var zoomAndPan = Designer?.ZoomAndPanControl;
                if (zoomAndPan != null)
                {
                    document.ViewZoom = zoomAndPan.ContentScale;
                    document.ViewOffsetX = zoomAndPan.ContentOffsetX;
                    document.ViewOffsetY = zoomAndPan.ContentOffsetY;
                }

                document.ViewSelectionIds = Designer.SelectedControlModels.Select(m => m.ID).ToList();

                document.HasViewState = true;
            });
        }

        private void RestoreViewState(DocumentViewModel document)
        {
            if (document == null || !document.HasViewState)
            {
                return;
            }

            if (document.Package == null || document.Package.Type != PackageInfoTypes.UI)
            {
                return;
            }

            this.TryRun(() =>
            {
                // Index 0 is skipped because SetViews has already selected screen 0. An index that
                // is out of range also leaves screen 0. Example: a saved index of 2 with 3 screens
                // is restored, but an index of 3 with 3 screens is not.
                if (document.ViewScreenIndex > 0 && document.ViewScreenIndex < document.Package.Screens.Count)
                {
                    SetDesignerScreen(document.ViewScreenIndex);
                }

                var zoomAndPan = Designer?.ZoomAndPanControl;
                // A zoom of 0 or less means no usable scale was captured, so zoom and offset are
                // left as SetViews left them.
                if (zoomAndPan != null && document.ViewZoom > 0)
                {
                    zoomAndPan.ContentScale = document.ViewZoom;
                    zoomAndPan.ContentOffsetX = document.ViewOffsetX;
                    zoomAndPan.ContentOffsetY = document.ViewOffsetY;
                }

                if (document.ViewSelectionIds != null && document.ViewSelectionIds.Count > 0)
                {
                    // The selection is rebuilt from the saved IDs. IDs whose controls no longer
                    // exist on the screen are silently skipped, and if none remain the designer
                    // ends up with nothing selected.
                    Designer.DeselectAll();
                    foreach (var id in document.ViewSelectionIds)
                    {
                        var control = Designer.GetControlByID(id);
                        if (control != null)
                        {
                            Designer.Select(control);
                        }
                    }
                }
            });
        }

        public void SetViews(PackageInfo package)
        {
            // UI packages show the screen designer, property grid and UI menus. Every other
            // package type hides them and shows the flow editor instead. Both branches set every
            // toggled element, so switching between tab types in either direction leaves no stale
            // visibility.
            if (package.Type == PackageInfoTypes.UI)
            {
                ExplorerGridSplitter.Margin = new Thickness(-10, 20, 0, 0);
                FlowEditorGrid.Visibility = Visibility.Collapsed;
                SearchBoxControl.Visibility = Visibility.Visible;
                ExplorerHeadline.Visibility = Visibility.Visible;
                DesignerControlContainer.Visibility = Visibility.Visible;
                Designer.Visibility = Visibility.Visible;
                GridSplitter.Visibility = Visibility.Visible;
                PropertyGridPanel.Visibility = Visibility.Visible;
                ScreensQuickAccessControl.Visibility = Visibility.Visible;
                ProxyAuthenticationDropdownMenu.Visibility = Visibility.Visible;
                ManageFlowsDropdownMenu.Visibility = Visibility.Visible;
                FontManageMenu.Visibility = Visibility.Visible;
                ProjectColorsMenu.Visibility = Visibility.Visible;
                ManageButton.Visibility = Visibility.Visible;

                // Package buttons Logic
                DirectDeployButton.Visibility = Visibility.Visible;
                PreviewButton.Visibility = Visibility.Visible;
                UploadButton.Visibility = Visibility.Visible;
                // UI packages get Preview and Upload, while other packages get UploadData; Direct
                // Deploy is visible for both.
                UploadDataButton.Visibility = Visibility.Collapsed;

                // Configure Properties Sizes
                PropertiesGridColumn.MinWidth = 200;
                PropertiesGridColumn.Width = new GridLength(385);

                Designer.DeselectAll();
                SetDesignerScreen(0);

                ScreensQuickAccessControl.Reload();
            }
            else
            {
                Designer.DeselectAll();
                ExplorerGridSplitter.Margin = new Thickness(-10, 0, 0, 0);
                SearchBoxControl.Visibility = Visibility.Collapsed;
                ExplorerHeadline.Visibility = Visibility.Collapsed;
                DesignerControlContainer.Visibility = Visibility.Collapsed;
                Designer.Visibility = Visibility.Collapsed;
                GridSplitter.Visibility = Visibility.Collapsed;
                PropertyGridPanel.Visibility = Visibility.Collapsed;
                ScreensQuickAccessControl.Visibility = Visibility.Collapsed;
                ProxyAuthenticationDropdownMenu.Visibility = Visibility.Collapsed;
                ManageFlowsDropdownMenu.Visibility = Visibility.Collapsed;
                FontManageMenu.Visibility = Visibility.Collapsed;
                ProjectColorsMenu.Visibility = Visibility.Collapsed;
                ManageButton.Visibility = Visibility.Collapsed;

                // Package buttons Logic
                DirectDeployButton.Visibility = Visibility.Visible;
                PreviewButton.Visibility = Visibility.Collapsed;
                UploadButton.Visibility = Visibility.Collapsed;
                UploadDataButton.Visibility = Visibility.Visible;

                // Configure Properties Sizes
                PropertiesGridColumn.MinWidth = 0;
                // A zero width with a zero minimum fully collapses the properties column for
                // non-UI packages. The UI branch restores it to 385 with a 200 minimum.
                PropertiesGridColumn.Width = new GridLength(0);

                FlowEditorGrid.Visibility = Visibility.Visible;

                /*
                 * HUBFLOW PACKAGE EMPTYSTATE (ONLY DISPLAYED IF THERE ARE NO FLOWS)
                 */
                if (package.Flows.Count > 0)
                {
                    // The flow editor receives the package's list, time-element and function names
                    // before it gets a flow. The first flow becomes _selectedFlow, the field the
                    // window keeps as the current flow.
                    FlowEditor.SetData(
                        FlowHelper.GetAllOrSpecialListNames(package),
                        FlowHelper.GetAllListNames(package),
                        FlowHelper.GetTimeElementNames(package),
                        FlowHelper.GetReloadableListNames(package),
                        FlowHelper.GetFailureFunctionNames(package),
                        Helpers.FlowHelper.GetTriggerFunctionNames(package),
                        Helpers.FlowHelper.GetExecuteFunctionNames(package));
                    _selectedFlow = package.Flows[0];
                    FlowEditor.SetFlow(_selectedFlow, package.Flows);
                    FlowEditorBorder.Visibility = Visibility.Visible;
                    FlowEditorEmptyState.Visibility = Visibility.Collapsed;
                }
                else
                {
                    FlowEditorBorder.Visibility = Visibility.Collapsed;
                    FlowEditorEmptyState.Visibility = Visibility.Visible;
                }
            }
        }

        public void SetEmptyStateForHubflowsIfRequired()
        {
            // Repeats the empty-state toggle from SetViews against the active package, for use
            // after flows are added or removed without a full SetViews.
            if (ViewModel.Package.Flows.Count > 0)
            {
                FlowEditorBorder.Visibility = Visibility.Visible;
                FlowEditorEmptyState.Visibility = Visibility.Collapsed;
            }
            else
            {
                FlowEditorBorder.Visibility = Visibility.Collapsed;
                FlowEditorEmptyState.Visibility = Visibility.Visible;
            }
        }

        internal void OpenConditionalFormatting(Controls.Designer designer)
        {
            // Only acts when the selected item is a DesignerControl whose model is a ControlInfo.
            // The model's JSON is parsed into the dialog's model, and only an OK result writes the
            // dialog's BindingString back; cancelling leaves the formatting unchanged.
            if (designer.SelectedItem is DesignerControl control && control.Model is ControlInfo model)
            {
                // Load the conditional formatting model from the current model
                var conditionalFormatting = ConditionalFormattingConverter.FromJsonRepresentation(model.ConditionalFormatting);

                var dialog = new ConditionalFormattingDialog(model, conditionalFormatting)
                {
                    Owner = Current
                };

                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    model.ConditionalFormatting = dialog.BindingString;
                }
            }
        }

        internal void CopyStyle(ControlInfo model)
        {
            // Clipboard text format: the "#PBSTYLE:" prefix, then the model's full type name, a
            // "|" separator and the model serialized as ControlInfo JSON.
            var value = "#PBSTYLE:" + model.GetType().ToString() + "|" + JsonHelper.SerializeModel<ControlInfo>(model);
            Clipboard.SetText(value);
        }

        internal void PasteStyle(ControlInfo model)
        {
            ClipboardHelper.PasteStyle(model);
        }

        internal void PasteStyleToSelection(Controls.Designer designer)
        {
            if (designer == null)
            {
                return;
            }

            // The selection is copied into an array first, so a change to the selection while
            // pasting does not alter which controls receive the style.
            PasteStyleToControls(designer.SelectedControlModels.ToArray());
        }

        internal void PasteStyleToControls(IReadOnlyCollection<ControlInfo> models)
        {
            this.TryRun(() =>
            {
                ClipboardHelper.PasteStyleToAll(models);
            });
        }

        internal void SaveAsDefaultStyle(ControlInfo model)
        {
            // Defaults are keyed by the control's full type name, so saving again for the same
            // type overwrites the earlier default. The property change is raised by hand because
            // only an entry inside the dictionary changed.
            var value = model.GetType().ToString();
            var serialized = JsonHelper.SerializeModel<ControlInfo>(model);
            ViewModel.Package.PackageDefaultStylesInfo.PackageDefaultStyles[value] = serialized;
            ViewModel.Package.RaisePropertyChanged("PackageDefaultStylesInfo");
        }

        internal void CopyConditionalFormatting(ControlInfo model)
        {
            ClipboardHelper.SetConditionalFormatting(model.ConditionalFormatting, model);
        }

        internal void PasteConditionalFormatting(ControlInfo model)
        {
            // Nothing is pasted when the clipboard has no formatting, when its text is empty, or
            // when it parses to null or to a model with no rules; the target keeps its current
            // formatting in all these cases.
            if (!ClipboardHelper.TryGetConditionalFormatting(out var value) || string.IsNullOrEmpty(value))
            {
                return;
            }

            var conditionalFormattingModel = ConditionalFormattingConverter.FromJsonRepresentation(value);
            if (conditionalFormattingModel == null || conditionalFormattingModel.Rules.Count == 0)
            {
                return;
            }

            var propertyNames = GetConditionalFormattingPropertyNames(model);
            var hasSourceType = ClipboardHelper.TryGetConditionalFormattingSourceType(out var sourceTypeName);
            // This is a cross-type paste only when the clipboard records a source type and its
            // simple class name differs ordinally from the target's. Without a recorded source
            // type, values are never normalized.
            var crossControlType = hasSourceType && !string.Equals(sourceTypeName, model.GetType().Name, StringComparison.Ordinal);

            foreach (var rule in conditionalFormattingModel.Rules)
            {
                var retainedThenBlocks = new List<ThenBlockItemModel>();
                foreach (var thenBlock in rule.ThenBlockItems)
                {
                    // Each then-block property is mapped to a name the target supports. Unmatched
                    // rows are dropped, matched rows are renamed to the target's name, and their
                    // values are normalized only in a cross-type paste.
                    var compatiblePropertyName = ClipboardHelper.ResolveCompatibleConditionalFormattingPropertyName(thenBlock.PropertyName, propertyNames);
                    if (compatiblePropertyName == null)
                    {
                        continue; // drop property rows that do not exist on the target control
                    }

                    thenBlock.PropertyName = compatiblePropertyName;
                    if (crossControlType)
                    {
                        thenBlock.Value = ClipboardHelper.NormalizeConditionalFormattingValue(thenBlock.Value, compatiblePropertyName);
                    }

                    retainedThenBlocks.Add(thenBlock);
                }

                // The rule's collection is refilled in place rather than replaced. A rule whose
                // rows were all dropped is kept with an empty then-block list.
                rule.ThenBlockItems.Clear();
                foreach (var thenBlock in retainedThenBlocks)
                {
                    rule.ThenBlockItems.Add(thenBlock);
                }
            }

            // The adjusted model replaces the target's whole conditional formatting; rules already
            // on the target are not merged in.
            model.ConditionalFormatting = ConditionalFormattingConverter.ToJsonRepresentation(conditionalFormattingModel);
        }

        private static HashSet<string> GetConditionalFormattingPropertyNames(object control)
        {
            // A control may expose a public method named
            // GetIgnoredPropertiesForConditionalFormatting that returns names to exclude. If it is
            // absent or returns no enumerable, nothing is excluded.
            var ignoredProperties = (control.GetType().GetMethod("GetIgnoredPropertiesForConditionalFormatting")?.Invoke(control, null) as System.Collections.IEnumerable)?.Cast<string>().ToList();
            var propertyNames = new HashSet<string>(StringComparer.Ordinal);

            // Only properties carrying ConditionalFormattingPropertyAttribute count. Ignored names
            // match case-insensitively, while the resulting set compares ordinally.
            foreach (var property in control.GetType().GetProperties().Where(p => Attribute.IsDefined(p, typeof(ConditionalFormattingPropertyAttribute))))
            {
                if (ignoredProperties != null && ignoredProperties.Any(n => string.Equals(n, property.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                var attribute = (ConditionalFormattingPropertyAttribute)property.GetCustomAttributes(typeof(ConditionalFormattingPropertyAttribute), false)[0];
                // The attribute's PropertyName overrides the CLR property name when set. Example:
                // a property Foreground with PropertyName "TextColor" contributes "TextColor".
                propertyNames.Add(attribute.PropertyName ?? property.Name);
            }

            return propertyNames;
        }

        private void ShowPreviewProperties()
        {
            var package = ViewModel.Package;

            var file = RuntimeHelper.GetConfigurationFilePath();
            // Without the runtime configuration file there is nothing to edit, so the user gets a
            // warning and no dialog.
            if (!File.Exists(file))
            {
                MessageBoxHelper.ShowWarning(this, ResourcesHelper.GetValue("MainWindow_UnableToFindPreviewConfiguration_"));
                return;
            }

            var configuration = RuntimeHelper.GetConfigurationProperties(file);
            var systemProperties = RuntimeHelper.GetNonSystemProperties(configuration);

            if (configuration != null)
            {
                // The scope holds the "HandleAsPreviewProperties" flag for the whole lifetime of
                // the modal dialog, and disposing it ends that context once the dialog closes.
                using (ObjectContext.BeginScope(false))
                {
                    ObjectContext.Set("HandleAsPreviewProperties", true);

                    var dialog = new EditPropertiesDialog(systemProperties) { Owner = this };

                    if (dialog.ShowDialog().GetValueOrDefault())
                    {
                        // Only on OK are the edited properties merged back into the full
                        // configuration and written to the file; a cancelled dialog leaves the
                        // file untouched.
                        configuration = RuntimeHelper.MergeConfigurationPropertiesWith(configuration, dialog.ViewModel.Properties);
                        RuntimeHelper.SetConfigurationProperties(file, configuration);
                    }
                }
            }
        }

        // Re-checks CanExecute at click time before executing the command.
        private void ExecuteCommand(ICommand command, object parameter = null)
        {
            // A null command is ignored, as is one whose CanExecute is false for this parameter.
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }

        #endregion
    }
}
