/*
 * Starts drags from the package explorer tree, runs the AI generation pipeline, and maintains
 * installed extensions. The mouse-move handler only acts when a press is pending in
 * _dragStartPoint and _dragTreeViewItem, where a NaN point means no press. Once the pointer passes
 * the system drag thresholds, it encodes the pressed tree entry as a pipe-separated string inside
 * a WPF DataObject and runs a blocking DoDragDrop. RunAiGenerateJobAsync starts a remote job,
 * polls it and downloads the result to a temp file. It then merges the current package's system
 * and resource files into that file and hands it to the compile/fix loop. The extension helpers
 * copy the extensions folder to the snapshot path, or remove catalog entries and their folders.
 */
using Obdenix.Common.Exceptions;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Core.Versioning;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.ExtensionKit.Hosting;
using Obdenix.Localization;
using Obdenix.Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using FileHelper = Obdenix.Designer.Helpers.FileHelper;

namespace Obdenix.Designer
{
    public partial class MainWindow : ObdenixWindow
    {
        private void PackageExplorerTreeViewMouseMove(object sender, MouseEventArgs e)
        {
            // A NaN X means no press is pending. Equals is needed here because NaN == NaN is
            // false, while double.Equals treats NaN as equal to itself.
            if (_dragStartPoint.X.Equals(double.NaN))
            {
                return;
            }

            // Passing null measures the position in the same window-level coordinates as the
            // stored start point, so the two can be subtracted.
            Point dragEndPoint = e.GetPosition(null);
            Vector differenceVector = _dragStartPoint - dragEndPoint;
            // A drag starts only while the left button is held and either axis passes its own
            // threshold. For example, with a threshold of 4 on both axes, a move of 3 horizontally
            // and 5 vertically starts a drag, but 3 and 3 does not.
            if (e.LeftButton == MouseButtonState.Pressed && (
                    Math.Abs(differenceVector.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(differenceVector.Y) > SystemParameters.MinimumVerticalDragDistance
            ))
            {
                DataObject dragData = null;
                var start = _dragTreeViewItem;
                // This is null when the pressed element is a folder node rather than a leaf, so
                // the multi-control path is skipped.
                var dragged = (start?.DataContext as TreeViewLeafItem);
                
                // A multi-control drag is built only when the pressed control belongs to the
                // current selection. Pressing an unselected control falls through to a
                // single-control drag.
                if (dragged != null && dragged.Type == TreeViewLeafItemTypes.Control)
                {
                    var selectedItems = PackageExplorerTreeView.GetSelectedItems();
                    if (selectedItems.Contains(dragged))
                    {
                        var ids = new List<string>();
                        foreach (var item in selectedItems)
                        {
                            // Selected entries that are not controls, such as scripts or folders,
                            // are skipped without stopping the drag.
                            if (item is TreeViewLeafItem c && c.Type == TreeViewLeafItemTypes.Control && c.Object is ControlInfo)
                            {
                                ids.Add((c.Object as ControlInfo).ID);
                            }
                        }
                        // A single ID gives no multi drag, so one control still travels in the
                        // "Control" format below. For example, three selected controls on screen
                        // index 2 produce "Control|2|a;b;c".
                        if (ids.Count >= 2)
                        {
                            dragData = new DataObject("MultiControls", $"{DragDataTypes.Control}|"
                                + $"{ViewModel.CurrentScreenIndex}|"
                                + $"{string.Join(";", ids)}");
                        }
                    }
                }

                // This is reached when no multi-control payload was built, including when the
                // pressed entry is not a control.
                if (dragData == null)
                {
                    TreeViewLeafItem leafItem = start?.DataContext as TreeViewLeafItem;
                    if (leafItem != null)
                    {
                        if (leafItem.Type == TreeViewLeafItemTypes.Data || leafItem.Type == TreeViewLeafItemTypes.Variable)
                        {
                            // The leaf's Data string is the key into the package data elements.
                            DataElementInfo dataElementInfo = ViewModel.Package.Data.Elements[leafItem.Data];
                            // The exact-type checks run before the `is` checks. As a result, a
                            // plain ListElementInfo and an ObdenixListElementInfo go out as
                            // Variable, while any other type deriving from ListElementInfo reaches
                            // the later branch and goes out as Data. The last field is the full
                            // CLR type name.
                            if (dataElementInfo.GetType() == typeof(ListElementInfo))
                            {
                                dragData = new DataObject("Item", $"{DragDataTypes.Variable}|{dataElementInfo.Name}|TableGridItem|{dataElementInfo.GetType()}");
                            }
                            else if (dataElementInfo.GetType() == typeof(ObdenixListElementInfo))
                            {
                                dragData = new DataObject("Item", $"{DragDataTypes.Variable}|{dataElementInfo.Name}|TableGridItem|{dataElementInfo.GetType()}");
                            }
                            else if (dataElementInfo is ListElementInfo)
                            {
                                dragData = new DataObject("Item", $"{DragDataTypes.Data}|{dataElementInfo.Name}|TableGridItem|{dataElementInfo.GetType()}");
                            }
                            else if (dataElementInfo is TimeElementInfo)
                            {
                                // Time elements suggest a TextBlockItem as the drop target, as do
                                // the scalar variable types below.
                                dragData = new DataObject("Item", $"{DragDataTypes.Data}|{dataElementInfo.Name}|TextBlockItem|{dataElementInfo.GetType()}");
                            }
                            else if (dataElementInfo is ObdenixStringElementInfo ||
                                     dataElementInfo is ObdenixNumberElementInfo ||
                                     dataElementInfo is ObdenixBooleanElementInfo)
                            {
                                dragData = new DataObject("Item", $"{DragDataTypes.Variable}|{dataElementInfo.Name}|TextBlockItem|{dataElementInfo.GetType()}");
                            }
                            else
                            {
                                // Other element types carry only the drag type and name, with no
                                // suggested target item and no type name.
                                dragData = new DataObject("Item", $"{DragDataTypes.Data}|{dataElementInfo.Name}");
                            }
                        }
                        else if (leafItem.Type == TreeViewLeafItemTypes.TimerScript ||
                            leafItem.Type == TreeViewLeafItemTypes.ActivationScript ||
                            leafItem.Type == TreeViewLeafItemTypes.FunctionScript ||
                            leafItem.Type == TreeViewLeafItemTypes.GlobalEventScript ||
                            leafItem.Type == TreeViewLeafItemTypes.RefreshedScript ||
                            leafItem.Type == TreeViewLeafItemTypes.ControlScript)
                        {
                            // The enclosing condition admits only the six listed types, so
                            // scriptType always has a value when .Value is read below.
                            DragDataTypes? scriptType = leafItem.Type switch
                            {
                                TreeViewLeafItemTypes.TimerScript => DragDataTypes.TimerScript,
                                TreeViewLeafItemTypes.ActivationScript => DragDataTypes.ActivationScript,
                                TreeViewLeafItemTypes.FunctionScript => DragDataTypes.FunctionScript,
                                TreeViewLeafItemTypes.GlobalEventScript => DragDataTypes.GlobalEventScript,
                                TreeViewLeafItemTypes.RefreshedScript => DragDataTypes.RefreshedScript,
                                TreeViewLeafItemTypes.ControlScript => DragDataTypes.ControlScript,
                                _ => null
                            };
                            if (leafItem.Type == TreeViewLeafItemTypes.ControlScript)
                            {
                                // Control scripts add the name of their screen folder as a third
                                // field, which is empty when no screen folder is found.
                                var screenNode = GetControlScriptScreenFolder(leafItem);
                                dragData = new DataObject("Item", $"{scriptType.Value}|{leafItem.Data}|{screenNode?.Name ?? string.Empty}");
                            }
                            else
                            {
                                dragData = new DataObject("Item", $"{scriptType.Value}|{leafItem.Data}");
                            }
                        }
                        else if (leafItem.Type == TreeViewLeafItemTypes.Control)
                        {
                            var item = leafItem.Object as ControlInfo;

                            dragData = new DataObject("Control", $"{DragDataTypes.Control}|"
                                + $"{ViewModel.CurrentScreenIndex}|"
                                + $"{item.ID}");
                        }
                        else if (leafItem.Type == TreeViewLeafItemTypes.Resource)
                        {
                            // The leaf's Data is resolved as a resource ID, a path or a source
                            // value.
                            var resourceInfo = ViewModel.Package.Resources.GetByIdOrPathOrSourceValue(leafItem.Data);
                            if (resourceInfo == null)
                            {
                                // Returning here skips the reset of the pending press below, so
                                // the next mouse move tries again with the same item.
                                return;
                            }
                            // Image, PDF and video are chosen by resource type. Other resources
                            // are checked by file path, so a STEP file maps to a StepViewerItem
                            // target and the rest carry no target item.
                            if (resourceInfo.Type == ResourceInfoTypes.Image)
                            {
                                dragData = new DataObject("Item", $"{DragDataTypes.Resource}|{resourceInfo.ID}|{DragDataResourceTypes.Image}|ImageItem");
                            }
                            else if (resourceInfo.Type == ResourceInfoTypes.PDF)
                            {
                                dragData = new DataObject("Item", $"{DragDataTypes.Resource}|{resourceInfo.ID}|{DragDataResourceTypes.PDF}|PDFViewerItem");
                            }
                            else if (resourceInfo.Type == ResourceInfoTypes.Video)
                            {
                                dragData = new DataObject("Item", $"{DragDataTypes.Resource}|{resourceInfo.ID}|{DragDataResourceTypes.Video}|VideoItem");
                            }
                            else if (FileHelper.IsStepFile(resourceInfo.Path))
                            {
                                dragData = new DataObject("Item", $"{DragDataTypes.Resource}|{resourceInfo.ID}|{DragDataResourceTypes.Unknown}|StepViewerItem");
                            }
                            else
                            {
                                dragData = new DataObject("Item", $"{DragDataTypes.Resource}|{resourceInfo.ID}|{DragDataResourceTypes.Unknown}");
                            }
                        }
                    }
                }

                // Folder-like entries have a TreeViewNodeItem as DataContext instead of a leaf, so
                // this branch runs only when the leaf path produced nothing.
                if (dragData == null)
                {
                    TreeViewNodeItem node = start?.DataContext as TreeViewNodeItem;
                    if (node != null)
                    {
                        // Unlike the leaf path, data and variable nodes produce a drag only for
                        // list element types. Any other element leaves dragData null, and no drag
                        // starts.
                        if (node.Type == TreeViewNodeItemTypes.Data || node.Type == TreeViewNodeItemTypes.VariableNode)
                        {
                            DataElementInfo dataElementInfo = ViewModel.Package.Data.Elements[node.Data];
                            if (dataElementInfo.GetType() == typeof(ListElementInfo))
                            {
                                dragData = new DataObject("Item", $"{DragDataTypes.Variable}|{dataElementInfo.Name}|TableGridItem|{dataElementInfo.GetType()}");
                            }
                            else if (dataElementInfo.GetType() == typeof(ObdenixListElementInfo))
                            {
                                dragData = new DataObject("Item", $"{DragDataTypes.Variable}|{dataElementInfo.Name}|TableGridItem|{dataElementInfo.GetType()}");
                            }
                            else if (dataElementInfo is ListElementInfo)
                            {
                                dragData = new DataObject("Item", $"{DragDataTypes.Data}|{dataElementInfo.Name}|TableGridItem|{dataElementInfo.GetType()}");
                            }
                        }
                        else if (node.Type == TreeViewNodeItemTypes.QueryNode)
                        {
                            DataElementInfo dataElementInfo = ViewModel.Package.Data.Elements[node.Data];
                            // A query node that does not hold a QueryListElementInfo yields no
                            // drag.
                            if (dataElementInfo is QueryListElementInfo)
                            {
                                dragData = new DataObject("Item", $"{DragDataTypes.Query}|{dataElementInfo.Name}|TableGridItem|{dataElementInfo.GetType()}");
                            }
                        }
                        else if (node.Type == TreeViewNodeItemTypes.DataFolder)
                        {
                            // Data, variable and resource folders send the node's Data, while
                            // script folders below send the node's Name.
                            dragData = new DataObject("Folder", $"{DragDataTypes.DataFolder}|{node.Data}");
                        }
                        else if (node.Type == TreeViewNodeItemTypes.VariableFolder)
                        {
                            dragData = new DataObject("Folder", $"{DragDataTypes.VariableFolder}|{node.Data}");
                        }
                        else if (node.Type == TreeViewNodeItemTypes.TimerScriptFolder ||
                            node.Type == TreeViewNodeItemTypes.ActivationScriptFolder ||
                            node.Type == TreeViewNodeItemTypes.GlobalFunctionsScriptFolder ||
                            node.Type == TreeViewNodeItemTypes.GlobalEventsScriptFolder ||
                            node.Type == TreeViewNodeItemTypes.RefreshedScriptFolder ||
                            node.Type == TreeViewNodeItemTypes.ControlScriptFolder)
                        {
                            // As with leaves, the outer condition limits this to the six folder
                            // types, so scriptType.Value is always set.
                            DragDataTypes? scriptType = node.Type switch
                            {
                                TreeViewNodeItemTypes.TimerScriptFolder => DragDataTypes.TimerScript,
                                TreeViewNodeItemTypes.ActivationScriptFolder => DragDataTypes.ActivationScript,
                                TreeViewNodeItemTypes.GlobalFunctionsScriptFolder => DragDataTypes.FunctionScript,
                                TreeViewNodeItemTypes.GlobalEventsScriptFolder => DragDataTypes.GlobalEventScript,
                                TreeViewNodeItemTypes.RefreshedScriptFolder => DragDataTypes.RefreshedScript,
                                TreeViewNodeItemTypes.ControlScriptFolder => DragDataTypes.ControlScript,
                                _ => null
                            };
                            if (node.Type == TreeViewNodeItemTypes.ControlScriptFolder)
                            {
                                var screenNode = GetControlScriptScreenFolder(node);
                                dragData = new DataObject("Folder", $"{scriptType.Value}|{node.Name}|{screenNode?.Name ?? string.Empty}");
                            }
                            else
                            {
                                dragData = new DataObject("Folder", $"{scriptType.Value}|{node.Name}");
                            }
                        }
                        else if (node.Type == TreeViewNodeItemTypes.ControlGroup)
                        {
                            var g = (ControlGroupInfo)node.Object;
                            // A group with a component instance ID is generated for a component
                            // instance and cannot be dragged.
                            if (g.ComponentInstanceId != null)
                            {
                                // volatile group that represents a component instance
                                return;
                            }

                            // The check applies only when the designer currently shows a screen. A
                            // group that already has a component instance on that screen is
                            // refused.
                            if (Designer?.Model is ScreenInfo screen)
                            {
                                // already instanciated, no drop possible!
                                var instance = ComponentHelper.GetComponentInstanceForGroup(screen, g.ID);
                                if (instance != null)
                                {
                                    return;
                                }
                            }

                            dragData = new DataObject("ControlGroup", $"{DragDataTypes.ControlGroup}|"
                                + $"{ViewModel.CurrentScreenIndex}|"
                                + $"{g.ID}");
                        }
                        else if (node.Type == TreeViewNodeItemTypes.ComponentInstance)
                        {
                            // Component instance nodes use the same ControlGroup payload as plain
                            // groups, without the checks above.
                            var g = (ControlGroupInfo)node.Object;
                            dragData = new DataObject("ControlGroup", $"{DragDataTypes.ControlGroup}|"
                                + $"{ViewModel.CurrentScreenIndex}|"
                                + $"{g.ID}");
                        }
                        else if (node.Type == TreeViewNodeItemTypes.Screen)
                        {
                            var title = ((ScreenInfo)node.Object).Title;
                            // A screen drags as its title and suggests a ButtonItem as the drop
                            // target.
                            dragData = new DataObject("Item", $"{DragDataTypes.Screen}|{title}|ButtonItem");
                        }
                        else if (node.Type == TreeViewNodeItemTypes.ResourceFolder)
                        {
                            dragData = new DataObject("Folder", $"{DragDataTypes.ResourceFolder}|{node.Data}");
                        }
                    }
                }

                // The pending press is cleared before the drag, whether or not a payload was
                // built. Later moves during or after the drag therefore cannot start a second one.
                _dragStartPoint = new Point(double.NaN, double.NaN);
                _dragTreeViewItem = null;
                if (dragData != null)
                {
                    // The flag is raised only for the duration of DoDragDrop, which blocks until
                    // the drop ends. Only the Link effect is offered.
                    start?.SetValue(DragDropProperties.IsBeingDraggedProperty, true);
                    DragDrop.DoDragDrop(start, dragData, DragDropEffects.Link);
                    start?.SetValue(DragDropProperties.IsBeingDraggedProperty, false);
                }
            }
        }

        /// <summary>
        /// Starts an AI generate job, waits for it, downloads the generated pbmx, merges the
        /// system and resource files of the current package into it and runs the compile/fix loop.
        /// </summary>
        private async Task<FixLoopResult> RunAiGenerateJobAsync(
            string prompt,
            string theme,
            int width,
            int height,
            List<string> preExistingElements,
            Dictionary<string, string> preExistingConnections,
            List<string> preExistingResources,
            List<AIApiHelper.GenerateAttachmentDto> attachments,
            Dispatcher dispatcher,
            List<string> preExistingResourceFiles,
            TaskRunnerProgress progress,
            CancellationToken cancellationToken)
        {
            // One client is shared by start, poll, cancel, download and the fix loop, and is
            // disposed when the method returns. The 60-minute timeout applies to every request
            // made with it.
            using var httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromMinutes(60);
            // The user hash, version and debug flag are sent along with the prompt as request
            // metadata.
            string usrHash = GPTHelper.CreateUserHash();
            string version = CurrentVersion.Version?.ToString();
            bool isDebug = CurrentVersion.IsCurrentDebug ?? false;
            // The same session ID goes to the generate request and to the fix loop.
            var chatSessionId = _createWithAiSessionId;

            // The anonymous object's property names come from the variable names, so renaming a
            // local changes the request field name.
            var jobId = await AIApiHelper.StartGenerateJobAsync(
                httpClient,
                new
                {
                    prompt,
                    theme,
                    width,
                    height,
                    usrHash,
                    version,
                    isDebug,
                    chatSessionId,
                    preExistingElements,
                    preExistingConnections,
                    preExistingResources,
                    attachments
                },
                cancellationToken);

            try
            {
                // Progress messages are posted to the UI dispatcher with BeginInvoke, so polling
                // does not wait for the UI to handle them.
                await AIApiHelper.PollUntilCompleteAsync(httpClient, jobId,
                    msg => dispatcher.BeginInvoke(new Action(() => progress.Report(msg))),
                    cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // On cancellation the server job is cancelled before the exception is rethrown. No
                // token is passed here, so the cancel request itself is not aborted by the
                // cancelled token.
                await AIApiHelper.CancelJobAsync(httpClient, jobId);
                throw;
            }

            // The download happens only after polling reports completion.
            var pbmxBytes = await AIApiHelper.DownloadPbmxAsync(httpClient, jobId, cancellationToken);

            // The temp name uses the local time to the second. File.WriteAllBytes replaces an
            // existing file with the same name.
            string renamedFilePath = Path.Combine(
                Path.GetTempPath(),
                "AI_Generated_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".pbmx");
            File.WriteAllBytes(renamedFilePath, pbmxBytes);
            // System files are merged first and resource files second. Both are merged before
            // compiling, so the fix loop works on the merged package.
            CopySystemFilesFromCurrentPackageInto(
                renamedFilePath,
                msg => dispatcher.BeginInvoke(new Action(() => progress.Report(msg))));

            CopyResourceFilesFromCurrentPackageInto(
                renamedFilePath,
                preExistingResourceFiles,
                msg => dispatcher.BeginInvoke(new Action(() => progress.Report(msg))));

            // The same HTTP client, prompt and session ID are reused, and progress is again posted
            // through the dispatcher.
            var fixResult = await CompileWithFixLoopAsync(
                renamedFilePath,
                prompt,
                null,
                httpClient,
                chatSessionId,
                msg => dispatcher.BeginInvoke(new Action(() => progress.Report(msg))),
                cancellationToken,
                true);
            return fixResult;
        }

        private void CopyExtensionsFolderToSnapshot(string extensionsFolderPath)
        {
            // The whole extensions folder is copied into the folder path held in
            // _extensionsSnapshotFolderPath.
            FolderHelper.CopyFolder(extensionsFolderPath, _extensionsSnapshotFolderPath, Array.Empty<string>());
        }

        /// <summary>
        /// Removes the given extensions from the extension catalog and deletes their folders.
        /// </summary>
        private static Task RemoveNotLoadedExtensions(IList<ExtensionCatalogEntry> notLoadedExtensions)
        {
            try
            {
                // The catalog is reopened, read and saved once per entry, so each removal starts
                // from the file written by the previous one.
                foreach (var info in notLoadedExtensions)
                {
                    string extensionsFolderPath = FolderHelper.GetExtensionsFolderPath();
                    IList<ExtensionCatalogEntry> extensions = null;
                    ExtensionCatalogEntry entry = null;
                    try
                    {
                        var catalog = new ExtensionCatalog(Path.Combine(extensionsFolderPath, "Extensions.xml"));
                        extensions = catalog.ReadExtensionsFromFile().ToList();
                        // Entries are matched by ID only.
                        entry = extensions.FirstOrDefault(c => c.ID == info.ID);
                        if (entry == null)
                        {
                            // A missing entry is reported through the same localized message as a
                            // failure to read or save the catalog.
                            throw new Exception();
                        }
                        extensions.Remove(entry);
                        catalog.SaveExtensionsToFile(extensions.ToArray());
                    }
                    catch
                    {
                        // Any failure while updating the catalog becomes a MessageException. It is
                        // caught by the outer handler, which stops processing the remaining
                        // entries.
                        throw new MessageException(ResourcesHelper.GetValue("_General_UnableToUpdateExtensionList_"));
                    }

                    // The folder is deleted only after the catalog has been saved without the
                    // entry. Its path is the extensions folder combined with the entry ID.
                    try
                    {
                        string extensionFolderPath = Path.Combine(extensionsFolderPath, entry.ID);
                        if (Directory.Exists(extensionFolderPath))
                        {
                            // The delete is recursive, so the folder's contents are removed as
                            // well.
                            Directory.Delete(extensionFolderPath, true);
                        }
                    }
                    catch (Exception)
                    {
                        throw new MessageException(ResourcesHelper.GetValue("_General_UnableToDeleteExtensionFolder_0_", entry.ID));
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so callers always receive a completed task
                // even when some extensions were not removed.
                LogHelper.Error(ex);
            }

            // All work runs synchronously before this point, so the returned task is already
            // complete.
            return Task.CompletedTask;
        }
    }
}
