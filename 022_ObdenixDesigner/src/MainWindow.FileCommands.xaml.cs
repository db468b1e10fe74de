using ActiproSoftware.Text;
using Obdenix.Common;
using Obdenix.Common.Core.Versioning;
using Obdenix.Common.Helpers;

using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Properties;
using Obdenix.Designer.ViewModels;
using Obdenix.Localization;
using Syncfusion.Windows.Shared;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Resources;
using System.Windows.Threading;
using MoonSharp.Interpreter.REPL;
using Obdenix.Designer.Views.Administration.ManageBoxViews;
using Obdenix.Designer.Views.Administration.ManageEdgeViews;
using Syncfusion.Windows.Tools.Controls;
using Page = System.Windows.Controls.Page;


namespace Obdenix.Designer;

public partial class MainWindow
{
    #region Contextmenu for package explorer nodes

    /// <summary>
    /// Extends a contextmenu with the description and tag menu items for the given item.
    /// </summary>
    /// <param name="contextMenu"></param>
    /// <param name="value"></param>
    private void AddPackageExplorerTagContextMenu(ContextMenu contextMenu, object value)
    {
        // Root nodes never get description or tag entries.
        if (value is TreeViewRootNodeItem) return;

        var nodeItem = value as TreeViewNodeItem;

        // no description and tags for data source nodes
        if (nodeItem != null && nodeItem.Parent is TreeViewRootNodeItem && nodeItem.Type is >= TreeViewNodeItemTypes.DummyDataSource and <= TreeViewNodeItemTypes.AnalysisDataSource) return;

        // bail out if the tag menu items were already added
        if (contextMenu.Items.Cast<FrameworkElement>().Any(p => $"{p.Tag}" == "TagContextMenu")) return;

        contextMenu.Items.Add(new Separator());

        var mnuDescription = new MenuItem();
        mnuDescription.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_Description");
        mnuDescription.Property(HeaderedItemsControl.HeaderProperty).SetResourceValue("_General_Description");
        mnuDescription.Icon = "pb_icon_description";
        mnuDescription.Command = ViewModel.EditPackageExplorerItemDescriptionCommand;
        mnuDescription.CommandTarget = this;
        mnuDescription.CommandParameter = value;
        // This Tag is the marker that the duplicate check above looks for.
        mnuDescription.Tag = "TagContextMenu";
        contextMenu.Items.Add(mnuDescription);

        // tags menu
        var mnuTags = new MenuItem();
        mnuTags.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_Tag");
        mnuTags.Property(HeaderedItemsControl.HeaderProperty).SetResourceValue("_General_Tag");
        mnuTags.Icon = "pb_icon_tag";
        mnuTags.CommandTarget = this;
        mnuTags.CommandParameter = value;
        mnuTags.Tag = "TagContextMenu";
        contextMenu.Items.Add(mnuTags);

        // The colors item receives the node as TreeViewBaseItem, which is null for values of other
        // types.
        var colors = new TagMenuItem(value as TreeViewBaseItem) { CommandTarget = this, CommandParameter = value };
        colors.SetValue(AutomationProperties.AutomationIdProperty, "Explorer_ContextMenu_DataSource_Tag_Colors");
        mnuTags.Items.Add(colors);
    }

    #endregion

    /// <summary>
    /// Called when the new template is executed via keyboard shortcut.
    /// The optional parameter "BS" forces the creation of a new template.
    /// </summary>
    private void OnNewCommandExecuted(object sender, string parameter)
    {
        // "BS" forces a visual template. Otherwise the new package has the same type as the
        // current one: a UI package (template) stays one, and everything else becomes data.
        if (parameter != null && parameter == "BS" ||
            ViewModel.Package is {Type: PackageInfoTypes.UI})
        {
            CreateNewTemplate();
        }
        else
        {
            CreateNewDataTemplate();
        }
    }

    /// <summary>
    /// Called when creating a new data template is executed via keyboard shortcut
    /// </summary>
    private void OnNewDataCommandExecuted(object sender, EventArgs e)
    {
        CreateNewDataTemplate();
    }

    private void CreateNewTemplate()
    {
        this.TryRunWithDispatcher(async () =>
        {
            if (await this.ConfirmIfCurrentPackageHasChangedAsync())
            {
                // The current package was confirmed closable, so pending hub temp copies are
                // flushed before it is replaced.
                _ = SaveTempFilesToHub();
                var manifest = new ManifestInfo();
                manifest.ID = Guid.NewGuid().ToString();
                // The theme currently chosen in the slider becomes the new package's theme, and
                // the designer is then switched to it.
                var theme = ThemeSlider.SelectedTheme;
                manifest.Theme.ThemeName = theme;
                ViewModel.CreateNewPackage(manifest);
                ResetMultipleSelectionData();

                if (BackStage.IsVisible)
                {
                    HideBackStage();
                }

                Designer.SetTheme(ViewModel.Package.Manifest.Theme.ThemeName);
            }
        });
    }

    private void CreateNewDataTemplate()
    {
        this.TryRunWithDispatcher(async () =>
        {
            if (await this.ConfirmIfCurrentPackageHasChangedAsync())
            {
                _ = SaveTempFilesToHub();
                var manifest = new ManifestInfo();
                manifest.ID = Guid.NewGuid().ToString();
                ViewModel.CreateNewDataPackage(manifest);

                if (BackStage.IsVisible)
                {
                    HideBackStage();
                }
                
            }
        });
    }

    
    private void OpenTemplate()
    {
        this.TryRunWithDispatcher(async () =>
        {
            if (await this.ConfirmIfCurrentPackageHasChangedAsync())
            {
                _ = SaveTempFilesToHub();
                HideBackStage();
                await CreateNewPackageFromTemplateAsync(SelectedTemplate);
                ResetMultipleSelectionData();

                if (TemplateSelected)
                {
                    // A package built from a template must not keep a file path, so the first save
                    // goes through Save As.
                    ViewModel.PackageFolderPath = null;
                }
                
                // Creating the package from a template marks it changed, and this is reset so no
                // save prompt appears immediately.
                ViewModel.SetUnchanged();
            }
        });
    }

    private void OnOpenTemplateCommandExecuted(object sender, EventArgs e)
    {
        this.OpenTemplate();
    }

    private void ShowVideosIntroduction(object sender, RoutedEventArgs e)
    {
        SettingsHelper.SaveShowVideosSectionOnStartup(true);
        VideosIntroduction.IsVideosSectionVisible = true;
    }

    /// <summary>
    /// Administration of our connection manager
    /// </summary>
    private void OnManageCommandExecuted(object sender, EventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            var dlg = new ObdenixBoxManageDialog() { Owner = this };
            dlg.ShowDialog();
        });
    }

    private void OnManageEdgeCommandExecuted(object sender, EventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            var dlg = new ObdenixEdgeManageDialog() { Owner = this };
            dlg.ShowDialog();
        });
    }

    private void OnFontManageCommandExecuted(object sender, EventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            var dlg = new FontManageDialog() { Owner = this };
            dlg.ShowDialog();
        });
    }

    private void OnProjectColorsCommandExecuted(object sender, EventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            var dlg = new ProjectColorsDialog() { Owner = this };
            var result = dlg.ShowDialog();
            if (result == true)
            {
                Designer.SetTheme(ViewModel.Package.Manifest.Theme.ThemeName);
            }
        });
    }

    /// <summary>
    /// Called when the user wants to remove the position fixation of all controls of the current page.
    /// </summary>
    private void OnRemoveControlFixationsCommandExecuted(object sender, EventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            // This assumes CurrentScreenIndex is within the bounds of Screens.
            ScreenInfo screen = ViewModel.Package.Screens[ViewModel.CurrentScreenIndex];

            screen.Groups.RunOnEach((_, group) =>
            {
                group.Fixed = false;
            });

            // ToList snapshots the fixed controls before they are changed during the loop.
            foreach (var control in screen.Controls.Where(c => c.Fixed).ToList())
            {
                control.Fixed = false;
            }

            // Deselecting lets the selection adorners refresh their fixed state.
            this.Designer.DeselectAll();
        });
    }

    /// <summary>
    /// Called when the user wants to create a group from the current selection.
    /// </summary>
    private async void OnGroupSelectionCommandExecuted(object sender, EventArgs e)
    {
        await this.TryRunWithDispatcherAsync(async () =>
        {
            if (Designer.SelectedItems.Cast<DesignerControl>().ToArray().Length != 0)
            {
                // Grouping is refused when any selected control belongs to a component instance.
                if (Designer.SelectedControlModels.Any(m => ComponentHelper.GetInstanceForControl(m) != null)) return;

                var newGroup = this.CreateNewGroupFromSelection();
                if (newGroup != null)
                {
                    // Selection is posted to the dispatcher so the new group's visuals exist
                    // before it is selected.
                    await Dispatcher.InvokeAsync(() =>
                    {
                        this.SelectGroupOnly(newGroup);
                    }, DispatcherPriority.Normal).Task;
                }
            }
        });
    }

    /// <summary>
    /// Creates a new group from the currently selected controls.
    /// </summary>
    /// <returns>The newly created control group or null if nothing was selected.</returns>
    private ControlGroupInfo CreateNewGroupFromSelection()
    {
        // The bounding rectangle is discarded. Undo is recorded.
        return this.CreateNewGroupFromSelection(handleUndo: true, out var _);
    }

    /// <summary>
    /// Creates a new group from the selected controls.
    /// </summary>
    /// <param name="handleUndo">
    /// A value indicating whether the operation should modify the undo/redo stack.
    /// You might want to set this parameter to False when calling this method from code that handles undo/redo operations.
    /// </param>
    /// <param name="controlsRect">Returns the bounding rectangle of the controls.</param>
    /// <returns>The newly created control group or null if nothing was selected.</returns>
    private ControlGroupInfo CreateNewGroupFromSelection(bool handleUndo, out Rect controlsRect)
    {
        return ControlGroupingHelper.CreateNewGroupFromSelection(this.Designer, this.ViewModel.CurrentScreenIndex, handleUndo, out controlsRect);
    }

    /// <summary>
    /// Called when the user wants to ungroup all selected controls.
    /// </summary>
    private void OnUngroupSelectionCommandExecuted(object sender, EventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            // Ungrouping is refused for component instance members, just as grouping is.
            if (Designer.SelectedControlModels.Any(m => ComponentHelper.GetInstanceForControl(m) != null)) return;
            
            ControlGroupingHelper.UngroupSelection(this.Designer, this.ViewModel.CurrentScreenIndex);
        });
    }

    /// <summary>
    /// Called when the Open command is executed from the backstage menu.
    /// </summary>
    private async void OnOpenFromFileCommandExecuted(object sender, EventArgs e)
    {
        try
        {
            //we have to check if the current package can be closed.
            //if not then we abort the opening process
            if (!await ConfirmIfCurrentPackageHasChangedAsync().ConfigureAwait(true)) return;

            // Hub temp copies are uploaded in the background before another package replaces the
            // current one. The task is not awaited.
            _ = SaveTempFilesToHub();

            var dialog = new OpenFileDialog
            {
                InitialDirectory = FileDialogHelper.GetFileDialogPath(),
                Filter = "Obdenix Files|*.pbmx;*.pbfx",
                Title = "Open Obdenix",
                AddExtension = true,
                RestoreDirectory = true
            };

            if (dialog.ShowDialog(this) == true)
            {
                SettingsHelper.SaveFileDialogDirectory(Path.GetDirectoryName(dialog.FileName));

                //we check if the package is currently open. If yes, we switch to the tab instead of opening it again.
                var existingTab = this.ViewModel.Documents.FirstOrDefault(d =>
                    !string.IsNullOrEmpty(d.PackageFolderPath) &&
                    string.Equals(d.PackageFolderPath, dialog.FileName, StringComparison.OrdinalIgnoreCase));

                if (existingTab != null)
                {
                    //the tab is currently open, so we just change to it.
                    await SwitchToDocumentAsync(existingTab).ConfigureAwait(true);
                    HideBackStage();
                }
                else
                {
                    //this is a whole new package that we are not using right now
                    if (await ViewModel.CreateNewPackageAsync(dialog.FileName).ConfigureAwait(true))
                    {
                        ViewModel.AddRecentFile(dialog.FileName);
                        HideBackStage();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            MessageBoxHelper.ShowError(this, ex);
        }
    }

    /// <summary>
    /// Called when the "Open from Obdenix » Open from Obdenix HUB..."-menu item is clicked.
    /// </summary>
    private async void OnOpenFromHubCommandExecuted(object sender, EventArgs e)
    {
        //we have to check if the current package can be closed.
        //if not then we abort the opening process
        if (!await ConfirmIfCurrentPackageHasChangedAsync().ConfigureAwait(true)) return;

        this.TryRunWithDispatcher(async () =>
        {
            try
            {
                if (ViewModel.ObdenixHubInfo.HubUrl.IsNullOrEmpty())
                {
                    MessageBoxHelper.ShowError(this, string.Format(ResourcesHelper.GetValue("_General_NoHubConnectionSet"), "1.22.0.0"));
                }
                else
                {
                    // This compares the package's hub info, but the value written is the view
                    // model's hub info. The lookup blocks on .Result inside the dispatcher
                    // callback.
                    if (ViewModel.Package.ObdenixHubInfo.Version == new ProductVersion(1, 0, 0, 0))
                    {
                        ViewModel.ObdenixHubInfo.Version = new ProductVersion(ObdenixHUBHelper.GetHubVersionAsync(
                                ViewModel.ObdenixHubInfo.HubUrl,
                                ViewModel.ObdenixHubInfo.UserGroupKey,
                                CancellationToken.None).Result);
                    }

                    // Hub versions up to 1.21.3 get the version error. Only newer hubs can browse
                    // resources.
                    if (ViewModel.ObdenixHubInfo.Version.GreaterThan(new ProductVersion(1, 21, 3)))
                    {
                        //Get the folder path, by removing the currently loaded file (if any) from the currently loaded path.
                        var path = string.Empty;
                        if (ViewModel.ObdenixHubFilePath.IsNotNullOrEmpty())
                        {
                            var fullName = ViewModel.ObdenixHubFilePath;
                            var lastLength = ViewModel.ObdenixHubFilePath
                        .Split('/')
                        .Last()
                        .Length;
                            // This strips the file name and keeps the trailing '/'. For example,
                            // "/a/b/x.pbmx" gives "/a/b/".
                            path = fullName[..(fullName.Length - lastLength)];
                        }
                        var dialog = new ObdenixHubResourceDialog(false, false, new List<string> { ".pbmx", ".pbfx" });

                        dialog.Owner = Current;
                        dialog.Folder = path;

                        if (dialog.ShowDialog() == true)
                        {
                            _ = SaveTempFilesToHub();
                            // The returned task is awaited, so errors thrown while opening are
                            // caught by the surrounding catch.
                            await OpenFromHub(dialog.Resource);
                        }
                        
                    }
                    else
                    {
                        //Version of the Obdenix Hub is too low.
                        MessageBoxHelper.ShowError(this, string.Format(ResourcesHelper.GetValue("_General_ObdenixHubVersion"), "1.22.0.0"));
                    }
                }
            }
            catch
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_ObdenixHubIsNotReachable"));
            }
        });
    }

    /// <summary>
    /// Open a file from the obdenix hub and load it into the designer.
    /// </summary>
    /// <param name="res">The resource location.</param>
    private async Task OpenFromHub(HubResourceInfo res)
    {
        // The hub path becomes a single flat file name by replacing '/' with '♠'. SaveAs,
        // SaveToHub and SaveTempFilesToHub all split on that same character, so they must stay in
        // step with it.
        var packageFilePath = Path.Combine(Constants.ObdenixHubTempFilePath, res.FullPath.Replace('/', '♠'));
        var target = await res.GetStreamFromUserHub(CancellationToken.None);

        if (!Directory.Exists(Constants.ObdenixHubTempFilePath))
        {
            Directory.CreateDirectory(Constants.ObdenixHubTempFilePath);
        }

        // File.Create overwrites any earlier temp copy of the same hub path. The stream is closed
        // before the package is loaded from that path.
        using (var fileStream = File.Create(packageFilePath))
        {
            await target.CopyToAsync(fileStream);
            await fileStream.FlushAsync();
        }

        // The hub path is passed along so the document keeps its hub identity while it is being
        // edited from the local temp file.
        if (await ViewModel.CreateNewPackageAsync(packageFilePath, null, false, res.FullPath).ConfigureAwait(true))
        {
            ViewModel.AddRecentFile(res.FullPath, true);
            HideBackStage();
        }
    }
    
    /// <summary>
    /// Open our connection manager
    /// </summary>
    private void OnConnectCommandExecuted(object sender, EventArgs e)
    {
        this.TryRunWithDispatcher(() =>
        {
            var dlg = new ObdenixBoxManageDialog() { Owner = Application.Current.MainWindow };
            dlg.ShowDialog();
        });
    }

    private void OnButtonLinkClick(object sender, RoutedEventArgs e)
    {
        if (sender is not ValriMexButton button) return;

        // Tag is assumed non-null, because ToString is called on it directly.
        if (button.Tag.ToString() is { } link && link.IsNotNullOrWhiteSpace())
        {
            ProcessHelper.OpenPath(link);
        }
    }


    private void CommitPendingEditorChanges()
    {
        this.TryRun(() =>
        {
            // This is committed first so flow edits are in the model before any save.
            if (FlowEditor != null && FlowEditor.IsVisible)
            {
                FlowEditor.CommitPendingChanges();
            }

            // commit all pending changes in text boxes so that the package explorer has the correct data
            if (Keyboard.FocusedElement is TextBox { } textBox)
            {
                // A binding whose update trigger is LostFocus has not pushed the typed text yet.
                // This forces it into the model.
                textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }
        });
    }

    private void OnSaveAsCommandExecuted(object sender, EventArgs e)
    {
        this.HideBackStage();
        this.SaveAs();
    }

    private void OnSaveAsNewInstanceCommandExecuted(object sender, EventArgs e)
    {
        this.HideBackStage();
        this.SaveAs(asNewInstance: true);
    }

    private bool SaveAs(bool asNewInstance = false)
    {
        this.CommitPendingEditorChanges();

        // For hub temp files, the part after the last '♠' is the real file name. For example,
        // "C:\tmp\♠a♠x.pbmx" gives "x.pbmx".
        var filename = !string.IsNullOrEmpty(ViewModel.PackageFolderPath)
                ? ViewModel.PackageFolderPath
                            .Split('\\') //splitting path
                            .Last()
                            .Split('♠')  //splitting HUB path
                            .Last()
                : "Obdenix.{0}".ReplaceWith(ViewModel.Package.Type == PackageInfoTypes.UI ? "pbmx" : "pbfx");

        var extension = ViewModel.Package.Type == PackageInfoTypes.UI ? "pbmx" : "pbfx";

        var dialog = new SaveFileDialog
        {
            FileName = filename,
            DefaultExt = extension,
            Filter = "{0} file (*.{1})|*.{1}".ReplaceWith(ResourcesHelper.GetValue("_General_ObdenixDesigner"), extension),
            InitialDirectory = FileDialogHelper.GetFileDialogPath(),
            Title = ResourcesHelper.GetValue("_General_WhereDoYouWantToSaveTheFile_"),
            AddExtension = true,
            RestoreDirectory = true
        };

        if (dialog.ShowDialog(this) == true)
        {
            // The ID, hub path and title are captured first so they can be restored if the save
            // fails.
            var oldID = ViewModel.Package.Manifest.ID;
            var oldHubFilePath = ViewModel.ObdenixHubFilePath;
            var oldTitle = ViewModel.Package.Manifest.Title;

            if (asNewInstance)
            {
                // A new instance gets a fresh ID and loses its hub link, so it is not synced back
                // over the original.
                ViewModel.Package.Manifest.ID = Guid.NewGuid().ToString();
                ViewModel.ObdenixHubFilePath = null;
            }

            ViewModel.Package.Manifest.Title = Path.GetFileName(dialog.FileName);

            // .Result blocks the UI thread until the save finishes.
            if (!this.SaveFileAsync(dialog.FileName).Result)
            {
                //if the save was aborted, we have to reset everything.
                ViewModel.Package.Manifest.ID = oldID;
                ViewModel.ObdenixHubFilePath = oldHubFilePath;
                ViewModel.Package.Manifest.Title = oldTitle;
                return false;
            }
            else
            {
                ViewModel.AddRecentFile(dialog.FileName);
                // PackageFolderPath is updated only after a successful save, so a cancelled or
                // failed save keeps the old target.
                ViewModel.PackageFolderPath = dialog.FileName;
                return true;
            }
        }

        return false;
    }

    private void OnSaveCommandExecuted(object sender, EventArgs e)
    {
        this.HideBackStage();

        // A package that has never been saved has no path, so Save falls through to Save As.
        if (string.IsNullOrEmpty(ViewModel?.PackageFolderPath))
        {
            this.SaveAs();
        }
        else
        {
            this.CommitPendingEditorChanges();
            // Editor changes must be committed before saving, or text still being typed is lost.
            this.SaveFileAsync(ViewModel?.PackageFolderPath).Wait();
        }
    }

    private void OnSaveAsToHubCommandExecuted(object sender, EventArgs e)
    {
        this.Dispatcher.TryRunAsync(async () =>
        {
            this.HideBackStage();
            var fileName = string.Empty;
            var folder = string.Empty;

            if (ViewModel.ObdenixHubFilePath.IsNotNullOrEmpty())
            {
                fileName = ViewModel.ObdenixHubFilePath.Split('/').Last();
                var fullName = ViewModel.ObdenixHubFilePath;
                var lastLength = ViewModel.ObdenixHubFilePath
                                    .Split('/')
                                    .Last()
                                    .Length;
                folder = fullName[..(fullName.Length - lastLength)];
            }
            else if (ViewModel.PackageFolderPath.IsNotNullOrEmpty()) 
            {
                fileName = ViewModel.PackageFolderPath.Split('\\').Last();
            }

            var ext = ViewModel.Package.Type == PackageInfoTypes.Data ? ".pbfx" : ".pbmx";

            var dialog = new ObdenixHubResourceDialog(false, true, new List<string> { ext });

            dialog.Owner = this;
            dialog.Folder = folder;
            dialog.FileName = fileName;

            if (dialog.ShowDialog() == true)
            {
                await SaveToHub(dialog.Folder, dialog.FileName);
            }
        });
    }

    private async Task SaveToHub(string folder, string fileName)
    {
        await TaskRunner.RunOnCurrentThreadAsync(this, ResourcesHelper.GetValue("_General_CreatingVisualization_"), async () =>
        {
            if (!Directory.Exists(Constants.ObdenixHubTempFilePath))
            {
                Directory.CreateDirectory(Constants.ObdenixHubTempFilePath);
            }

            // This collapses the double slash that appears when the folder already ends with '/'.
            // For example, "/a/" + "/" + "x.pbmx" gives "/a/x.pbmx".
            var path = (folder + "/" + fileName).Replace("//", "/");
            ViewModel.ObdenixHubFilePath = path;
            // The hub path is flattened to the same '♠' file naming that SaveTempFilesToHub
            // expects.
            var savePath = Path.Combine(Constants.ObdenixHubTempFilePath, path.Replace("/", "♠")).ToString();

            // The local temp file has to be written before ObdenixHUBHelper.SaveFile reads
            // savePath.
            await this.SaveFileAsync(savePath);
            ViewModel.PackageFolderPath = savePath;
            
            var hubUserName = ObdenixHUBHelper.ReadObdenixHubAuthenticationInfo()?.UserName;
            // If no hub authentication info exists, the upload is attributed to "Obdenix
            // Designer".
            hubUserName = hubUserName.IsNullOrEmpty() ? "Obdenix Designer" : hubUserName;

            await ObdenixHUBHelper.SaveFile(
                            ViewModel.ObdenixHubInfo.HubUrl,
                            ViewModel.ObdenixHubInfo.UserGroupKey,
                            savePath,
                            folder,
                            fileName,
                            hubUserName,
                            CancellationToken.None
                            );
        }).ConfigureAwait(true).Handle();
    }

    private async Task SyncToHub(string filePath, string hubFolder,string hubFileName)
    {
        var hubUserName = ObdenixHUBHelper.ReadObdenixHubAuthenticationInfo()?.UserName;
        hubUserName = hubUserName.IsNullOrEmpty() ? "Obdenix Designer" : hubUserName;

        await ObdenixHUBHelper.SaveFile(
                        ViewModel.ObdenixHubInfo.HubUrl,
                        ViewModel.ObdenixHubInfo.UserGroupKey,
                        filePath,
                        hubFolder,
                        hubFileName,
                        hubUserName,
                        CancellationToken.None
                        );
    }

    private async Task SyncDocumentToHub(DocumentViewModel document)
    {
        // Documents without a hub path, or whose temp file is already gone, are ignored.
        if (string.IsNullOrEmpty(document?.ObdenixHubFilePath) || string.IsNullOrEmpty(document.PackageFolderPath) || !File.Exists(document.PackageFolderPath)) return;

        try
        {
            var fileName = document.ObdenixHubFilePath.Split('/').Last();
            // The trailing '/' is trimmed, and a root file becomes "/". For example, "/a/x.pbmx"
            // gives "/a", and "x.pbmx" gives "/".
            var folder = document.ObdenixHubFilePath[..(document.ObdenixHubFilePath.Length - fileName.Length)].TrimEnd('/');

            folder = folder == string.Empty ? "/" : folder;

            await SyncToHub(document.PackageFolderPath, folder, fileName);

            // The local temp copy is deleted only after the upload succeeds. If the upload fails,
            // the exception skips the delete and the copy stays for a later sync.
            File.Delete(document.PackageFolderPath);
        }
        catch (Exception ex)
        {
            LogHelper.Error(ex);
        }
    }

    /// <summary>
    /// Syncs to the hub every file in the folder that was opened by the hub
    /// </summary>
    internal async Task SaveTempFilesToHub()
    {
        //has a file been opened from the hub?
        if (Directory.Exists(Constants.ObdenixHubTempFilePath))
        {
            foreach (string file in Directory.GetFiles(Constants.ObdenixHubTempFilePath))
            {
                // Hub copies are stored flat, with every '/' of the hub path replaced by '♠'. The
                // text after the last '♠' is the file name, and the folder is rebuilt from what
                // comes before it. For example, a file named "♠reports♠q1.pbmx" gives the name
                // "q1.pbmx" and the folder "/reports".
                var name = file.Split('♠').Last();
                // Replace removes every occurrence of the name, not only the last one, so a folder
                // segment that contains the file name text is shortened as well.
                var folder = file.Split("\\").Last().Replace(name, "").Replace('♠', '/').TrimEnd('/');
                // A file at the hub root leaves an empty folder, which is mapped to "/" so that it
                // matches how recent-file entries store the root.
                folder = folder == string.Empty ? "/" : folder;

                // Only files that match a recent hub entry by name and folder are uploaded. Every
                // temp file is deleted afterwards either way, so an unmatched temp copy is
                // discarded without being synced.
                if (RecentFileListManager.Instance.List.Any(f => f.Name.Equals(name) && f.Path.Equals(folder)))
                {
                    await SyncToHub(file, RecentFileListManager.Instance.List.FirstOrDefault(f => f.Name.Equals(name) && f.Path.Equals(folder)).Path, name);
                }

                // An exception from SyncToHub skips this delete, and the file is picked up again
                // on the next call.
                File.Delete(file);
            }
        }
    }

    private void OnOpenFolderCommandExecuted(object sender, EventArgs e)
    {
        try
        {
            this.HideBackStage();

            if (!string.IsNullOrEmpty(ViewModel?.PackageFolderPath))
            {
                Process.Start(new ProcessStartInfo(Path.GetDirectoryName(ViewModel?.PackageFolderPath)) { UseShellExecute = true });
            }
        }
        catch (Exception ex)
        {
            MessageBoxHelper.ShowError(Current, ResourcesHelper.GetValue("MainWindow_CouldNotOpenTheFolder"), ex);
        }
    }
}
