/*
 * Starts a preview of the current package, copies a zipped package into the application data
 * folder as Debug.zip, works out drop positions for tree-view drag and drop, sets the column count
 * of the recent-files grid, and drives the "create with AI" section. A preview is given a new
 * GUID: the package is zipped from the temp folder and extracted into a Previews folder named by
 * that GUID, and the same string is passed to RuntimeHandler.StartRuntime. For the AI section, a
 * Generate click builds a fresh package, clears the shared history and session ID, shows the
 * prompt in the chat popup and hands off to RunCreateWithAIChatAsync. Later chat requests append
 * to the same history. The _createWithAiChatDragging flag and the saved offsets tie the mouse
 * handlers together so the popup can be dragged by its header.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Localization;
using Obdenix;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.UI.DesignerTemplates;
using Obdenix.Designer.ViewModels;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Linq;
using Obdenix.Common;
using Point = System.Windows.Point;
using TreeViewItem = System.Windows.Controls.TreeViewItem;
using UserControl = System.Windows.Controls.UserControl;

namespace Obdenix.Designer
{
    public partial class MainWindow : ObdenixWindow
    {
        /// <summary>
        /// When waitForPreviewWindow is true, after the runtime starts this polls for its main
        /// window and brings it to the front, giving up quietly after the timeout.
        /// </summary>
        private async Task StartPreviewAsync(bool waitForPreviewWindow = false)
        {
            if (!ValidatePackage())
            {
                return;
            }

            // Each call gets a new GUID, so every preview is extracted into its own folder; the
            // same string is passed to StartRuntime.
            var previewID = Guid.NewGuid().ToString();
            // The package and paths are read into locals before the TaskRunner call, so the lambda
            // works with the values current when the preview was requested.
            var package = ViewModel.Package;
            var tempPackageFolderPath = ViewModel.TempPackageFolderPath;
            var sourcePackageFilePath = ViewModel.PackageFolderPath;

            var taskRunnerResult = await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("_General_UploadingVisualization_"), () =>
            {
                // The temp folder must exist before CreateZipArchiveFromTempFolder can zip from
                // it.
                PackageHelper.EnsureTempPackageFolderExists(tempPackageFolderPath, sourcePackageFilePath);
                var previewFolderPath = System.IO.Path.Combine(RuntimeHelper.GetApplicationDataFolderPath(), "Previews", previewID);

                if (!Directory.Exists(previewFolderPath))
                {
                    Directory.CreateDirectory(previewFolderPath);
                }

                // CreateZipArchiveFromTempFolder returns the archive's path, which is then
                // extracted into the per-preview folder.
                PackageHelper.ExtractZipArchiveTo(PackageHelper.CreateZipArchiveFromTempFolder(package, tempPackageFolderPath), previewFolderPath);
            });

            if (!taskRunnerResult.Handle())
            {
                return; // task failed -> exception already handled
            }

            try
            {
                this.GetCurrentWorkingArea(out var currentWorkingScreen);
                // Array.IndexOf returns -1 if the current screen is not found in AllScreens, and
                // that -1 is passed on unchanged.
                var currentWorkingScreenIndex = Array.IndexOf(System.Windows.Forms.Screen.AllScreens, currentWorkingScreen);
                var runtimeHanlder = new RuntimeHandler();
                runtimeHanlder.StartRuntime(previewID, package.ScreenSize.Width, package.ScreenSize.Height, currentWorkingScreenIndex, false, null);

                if (waitForPreviewWindow)
                {
                    // We wait for the Obdenix Runtime to complete, so that we can capture its main window handle
                    // for actual bringing the preview window to front
                    var previewWindowHandle = IntPtr.Zero;
                    await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("MainWindow_StartingPreview"), () =>
                    {
                        // The deadline is 30 seconds and the loop sleeps 200 ms per pass, so it
                        // makes roughly 150 attempts at most.
                        var usedTimeout = DateTime.UtcNow.AddSeconds(value: 30.0);

                        while (DateTime.UtcNow < usedTimeout)
                        {
                            // The process is matched by name only, so any running
                            // Obdenix.Runtime.WPF instance with a window can be picked, not just
                            // the one just started.
                            var processes = Process.GetProcessesByName("Obdenix.Runtime.WPF");

                            try
                            {
                                // A process that has started but not yet created its window
                                // reports IntPtr.Zero and is skipped, and the loop tries again on
                                // the next pass.
                                var window = processes
                                    .Where(p => !p.HasExited)
                                    .Select(p => p.MainWindowHandle)
                                    .FirstOrDefault(h => h != IntPtr.Zero);

                                if (window != IntPtr.Zero)
                                {
                                    previewWindowHandle = window;
                                    break;
                                }
                            }
                            finally
                            {
                                // The finally block disposes every Process object from this pass,
                                // including when break leaves the loop, because finally runs
                                // before control exits.
                                foreach (var process in processes)
                                {
                                    process.Dispose();
                                }
                            }

                            Thread.Sleep(millisecondsTimeout: 200);
                        }
                    });

                    // If the deadline passes without a handle, nothing is brought to the front and
                    // no error is shown.
                    if (previewWindowHandle != IntPtr.Zero)
                    {
                        SetForegroundWindow(previewWindowHandle);
                    }
                }
            }
            catch (Exception exception)
            {
                // The catch covers starting the runtime and the wait, and reports the exception
                // message through a localized error text.
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_ErrorDuringLaunchOfPreview_0_", exception.Message));
            }
        }

        /// <summary>
        /// Validates the package, zips the temp folder and copies the archive to Debug.zip in the
        /// application data folder, then shows the manifest ID and folder on success.
        /// </summary>
        private async Task DirectDeployAsync()
        {
            if (ValidatePackage())
            {
                var package = ViewModel.Package;
                var tempPackageFolderPath = ViewModel.TempPackageFolderPath;
                var destPackageFolderPath = RuntimeHelper.GetApplicationDataFolderPath();

                (await TaskRunner.RunAsync(this, ResourcesHelper.GetValue("MainWindow_CreatingAndUploadingVisualization_"), async (progress) =>
                    {
                        var sourcePackageFilePath = PackageHelper.CreateZipArchiveFromTempFolder(package, tempPackageFolderPath);
                        var destPackageFilePath = Path.Combine(destPackageFolderPath, "Debug.zip");

                        // Any existing Debug.zip is deleted first, so the copy always starts from
                        // an empty file.
                        if (File.Exists(destPackageFilePath))
                        {
                            File.Delete(destPackageFilePath);
                        }

                        // The await using declarations dispose both streams when the lambda
                        // finishes, so the archive is closed before TaskRunner reports completion.
                        await using FileStream sourceStream = File.Open(sourcePackageFilePath, FileMode.Open);
                        await using FileStream destinationStream = File.Create(destPackageFilePath);
                        await sourceStream.CopyToAsync(destinationStream);
                    }).ConfigureAwait(true))
                    .Handle(() =>
                    {
                        // Handle gets the success callback; ConfigureAwait(true) above resumes on
                        // the captured UI context, where the message box can be shown.
                        ShowDebugMessage("The Obdenix has been successfully deployed to local machine.\n\nID:\n{0}\n\nFolder:\n{1}".ReplaceWith(package.Manifest.ID, destPackageFolderPath));
                    });
            }
        }

        /// <summary>
        /// Runs one EnumerateFiles per pattern in parallel with PLINQ and flattens the results
        /// lazily, so the order is not fixed and a file matching two patterns appears once for
        /// each.
        /// </summary>
        private static IEnumerable<string> GetFiles(string path, string[] searchPatterns, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            return searchPatterns.AsParallel().SelectMany(searchPattern =>
                Directory.EnumerateFiles(path, searchPattern, searchOption));
        }

        private static DropPosition GetDropPosition(TreeViewItem treeViewItem, DragEventArgs e)
        {
            if (treeViewItem == null || e == null)
            {
                return DropPosition.Undefined;
            }

            // The height comes from the PART_Header template part when one exists, so an expanded
            // item's children do not stretch the zones; otherwise the whole item height is used.
            var itemHeight = (treeViewItem.Template.FindName("PART_Header", treeViewItem) as FrameworkElement)?.ActualHeight ?? treeViewItem.ActualHeight;
            var mousePos = e.GetPosition(treeViewItem);
            // Only the fallback at the end, for headers that are neither node nor leaf items, uses
            // this half split.
            var invalidNode = mousePos.Y <= itemHeight / 2;

            // Example with a 30-pixel header: Y up to 10 is Above, Y over 20 is Below or
            // BelowNode, and anything between is On.
            var firstThird = mousePos.Y <= itemHeight / 3;
            var lastThird = mousePos.Y > itemHeight * 2 / 3;

            if (treeViewItem.Header is TreeViewNodeItem nodeItem)
            {
                // Group nodes return BelowNode for the lower third, while control leaves return
                // Below. Nodes and leaves holding any other object always return On.
                if (nodeItem.Object is ControlGroupInfo)
                {
                    if (firstThird)
                    {
                        return DropPosition.Above;
                    }

                    if (lastThird)
                    {
                        return DropPosition.BelowNode;
                    }

                    return DropPosition.On;    // Node
                }

                return DropPosition.On;
            }

            if (treeViewItem.Header is TreeViewLeafItem leafItem)
            {
                if (leafItem.Object is ControlInfo)
                {
                    if (firstThird)
                    {
                        return DropPosition.Above;
                    }

                    if (lastThird)
                    {
                        return DropPosition.Below;
                    }

                    return DropPosition.On;    // Node
                }

                return DropPosition.On;
            }

            if (invalidNode)
            {
                return DropPosition.Above;
            }

            return DropPosition.Below;
        }

        /// <summary>
        /// Stores the computed position on the item through the attached DropPositionForTarget
        /// property. Nothing is written when the drag effect is None or the position is Undefined.
        /// </summary>
        private static void SetDropPosition(TreeViewItem treeViewItem, DragEventArgs e, bool changeDropPositionFromBelowToOn)
        {
            if (treeViewItem != null && e != null && e.Effects != DragDropEffects.None)
            {
                DropPosition dropPosition = GetDropPosition(treeViewItem, e);

                if (dropPosition != DropPosition.Undefined)
                {
                    if (changeDropPositionFromBelowToOn)
                    {
                        // Necessary in case this treeviewitem is expanded and has subitems. Then do not accept a drop below. Instead
                        // change this drop to drop on.
                        if (dropPosition == DropPosition.Below || dropPosition == DropPosition.BelowNode)
                        {
                            dropPosition = DropPosition.On;
                        }
                    }

                    treeViewItem.SetValue(DragDropProperties.DropPositionForTargetProperty, dropPosition);
                }
            }
        }

        private static void ResetDropPosition(DragEventArgs e)
        {
            // Walks up from the element under the mouse to its nearest TreeViewItem ancestor, so a
            // drag-leave over an inner header element still clears the right item.
            var treeViewItem = (e.OriginalSource as DependencyObject)?.GetParentOfType<TreeViewItem>();

            if (treeViewItem != null)
            {
                ResetDropPosition(treeViewItem);
            }
        }

        private static void ResetDropPosition(TreeViewItem treeViewItem)
        {
            treeViewItem?.SetValue(DragDropProperties.DropPositionForTargetProperty, DropPosition.Undefined);
        }

        private void OnThemeSelected(object sender, RoutedEventArgs e)
        {
            CreateNewTemplate();
        }

        private void OnDataProjectSelected(object sender, RoutedEventArgs e)
        {
            CreateNewDataTemplate();
        }

        private void OnRecentFilesGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            const double wideThreshold = 1200;
            // The column count is 4 at 1200 pixels or wider, otherwise 3; for example 1199.5 gives
            // 3 and 1200 gives 4.
            var columns = e.NewSize.Width >= wideThreshold ? 4 : 3;
            // Returning when the count is unchanged avoids walking the visual tree on every
            // resize.
            if (columns == _recentFilesColumnCount)
            {
                return;
            }

            _recentFilesColumnCount = columns;

            // UniformGrid from ListView's ItemsPanel
            if (VisualTreeHelper.GetChildrenCount(RecentFiles) > 0)
            {
                // The grid is found by position: the ListView's first child, then that element's
                // first child, which must be an ItemsPresenter whose first child is the
                // UniformGrid. If the template differs, nothing is changed.
                var scrollViewer = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(RecentFiles, 0), 0);
                if (scrollViewer is ItemsPresenter presenter)
                {
                    var uniformGrid = VisualTreeHelper.GetChild(presenter, 0) as System.Windows.Controls.Primitives.UniformGrid;
                    if (uniformGrid != null)
                    {
                        uniformGrid.Columns = columns;
                    }
                }
            }
        }

        private void OnCreateWithAIToggleCollapse(object sender, MouseButtonEventArgs e)
        {
            ToggleCreateWithAICollapse();
        }

        private void OnCreateWithAIToggleCollapseClick(object sender, RoutedEventArgs e)
        {
            ToggleCreateWithAICollapse();
        }

        private void ToggleCreateWithAICollapse()
        {
            // If the content is visible now, the section collapses, so the value saved equals
            // isExpanded, which is the new collapsed state.
            var isExpanded = CreateWithAIContent.Visibility == Visibility.Visible;
            ApplyCreateWithAICollapsedState(isExpanded);
            SettingsHelper.SaveCreateWithAISectionCollapsed(isExpanded);
        }

        private void ApplyCreateWithAICollapsedState(bool collapsed)
        {
            CreateWithAIContent.Visibility = collapsed ? Visibility.Collapsed : Visibility.Visible;
            // Chevron up marks the collapsed state and chevron down the expanded one.
            CreateWithAICollapseButton.Icon = collapsed ? "pb_icon_chevron_up" : "pb_icon_chevron_down";
        }

        private void InitCreateWithAISection()
        {
            // Returns early if the combo box already has items, so repeated calls do not add the
            // themes twice.
            if (CreateWithAIThemeComboBox.Items.Count > 0)
            {
                return;
            }

            // Adds one item per Theme enum value, with an icon key built from the lower-cased
            // name; a value X gives "pb_icon_x_theme".
            foreach (PackageThemeService.Theme t in Enum.GetValues(typeof(PackageThemeService.Theme)))
            {
                CreateWithAIThemeComboBox.Items.Add(new ThemeItem
                {
                    Name = t.ToString(),
                    IconKey = "pb_icon_" + t.ToString().ToLowerInvariant() + "_theme"
                });
            }

            // Index 1 selects the second enum value, so the enum needs at least two values.
            CreateWithAIThemeComboBox.SelectedIndex = 1;
            // Examples are loaded only once and kept in _aiExamples for later calls.
            if (_aiExamples == null)
            {
                _aiExamples = LoadAIExamplesWithImages();
            }
            // The collapsed state saved by ToggleCreateWithAICollapse is restored here.
            var collapsed = SettingsHelper.ReadCreateWithAISectionCollapsed();
            ApplyCreateWithAICollapsedState(collapsed);
        }

        private void OnCreateWithAIAttachClick(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new Obdenix.Designer.OpenFileDialog
            {
                Multiselect = true,
                Filter = "All supported (Images, PDF, Data)|*.png;*.jpg;*.jpeg;*.gif;*.webp;*.pdf;*.csv;*.json;*.xml;*.md;*.txt;*.log;*.yaml;*.yml;*.html;*.htm|All files (*.*)|*.*"
            };
            if (openFileDialog.ShowDialog(this) != true)
            {
                return;
            }

            foreach (var path in openFileDialog.FileNames)
            {
                try
                {
                    // Each file is read whole into memory. A file that fails to read is skipped,
                    // and the remaining selected files are still added.
                    var bytes = File.ReadAllBytes(path);
                    CreateWithAIChatControl.Attachments.Add(new ChatAttachmentItem(System.IO.Path.GetFileName(path), bytes));
                }
                catch (System.Exception ex)
                {
                    _ = ex;
                }
            }
        }

        private void OnCreateWithAIRemoveAttachmentClick(object sender, RoutedEventArgs e)
        {
            // The remove button carries its attachment item in Tag, which identifies what to
            // remove from the list.
            if (sender is FrameworkElement fe && fe.Tag is ChatAttachmentItem item)
            {
                CreateWithAIChatControl.Attachments.Remove(item);
            }
        }

        private void OnCreateWithAIGenerateClick(object sender, RoutedEventArgs e)
        {
            this.TryRunWithDispatcher(async () =>
            {
                // The steps run in order: unsaved changes are confirmed first, then a non-empty
                // trimmed prompt is required, then AI consent. Stopping at any step leaves the
                // current package untouched.
                if (await ConfirmIfCurrentPackageHasChangedAsync() == false)
                {
                    return;
                }

                var prompt = CreateWithAIPromptTextBox.Text?.Trim();
                if (string.IsNullOrEmpty(prompt))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("CreateWithAIDialog_PromptRequired"));
                    CreateWithAIPromptTextBox.Focus();
                    return;
                }

                if (!AIConsentHelper.ConfirmConsent(this))
                {
                    return;
                }

                _createWithAiTheme = CreateWithAIThemeComboBox.SelectedItem?.ToString() ?? "Dark";
                // Text that does not parse or is zero or negative falls back, so "abc" or "0"
                // gives a width of 1920 and a height of 1080.
                _createWithAiWidth = int.TryParse(CreateWithAIWidthTextBox.Text, out var w) && w > 0 ? w : 1920;
                _createWithAiHeight = int.TryParse(CreateWithAIHeightTextBox.Text, out var h) && h > 0 ? h : 1080;

                // A fresh manifest with a new GUID replaces the current package, and the chosen
                // theme is set before CreateNewPackage.
                var manifest = new ManifestInfo { ID = Guid.NewGuid().ToString() };
                manifest.Theme.ThemeName = _createWithAiTheme;
                ViewModel.CreateNewPackage(manifest);
                if (ViewModel.Package?.ScreenSize != null)
                {
                    ViewModel.Package.ScreenSize.Width = _createWithAiWidth;
                    ViewModel.Package.ScreenSize.Height = _createWithAiHeight;
                }
                // The old selection is cleared and the designer is switched to the new package's
                // theme before the chat starts.
                ResetMultipleSelectionData();
                Designer.SetTheme(ViewModel.Package.Manifest.Theme.ThemeName);

                EnsureCreateWithAIChatHooked();
                _createWithAiHistory.Clear();
                // Every Generate starts a new session ID, while clearing the chat sets it to null.
                _createWithAiSessionId = Guid.NewGuid();
                CreateWithAIChatControl.ChatMessages.Clear();
                // The popup offsets are reset to zero, so a popup dragged during an earlier
                // session returns to its default position.
                CreateWithAIChatPopup.HorizontalOffset = 0;
                CreateWithAIChatPopup.VerticalOffset = 0;

                if (!CreateWithAIChatControl.IsVisible)
                {
                    CreateWithAIChatControl.ChatToggle();
                }

                CreateWithAIChatControl.ChatMessages.Add(new PbChatControl.ChatMessage { Role = ChatRole.User, Text = prompt });
                // A placeholder assistant message and the loading flag are shown until
                // RunCreateWithAIChatAsync produces an answer.
                CreateWithAIChatControl.ChatMessages.Add(new PbChatControl.ChatMessage { Role = ChatRole.Assistant, Text = ResourcesHelper.GetValue("PbChatControl_IWillWorkOnIt") });
                CreateWithAIChatControl.AnswerIsLoading = true;
                CreateWithAIChatControl.ChatBody.ScrollIntoView();

                // The prompt goes into the shared history before the run, and follow-up requests
                // from OnCreateWithAIChatRequestSent add to the same list.
                _createWithAiHistory.Add(new Helpers.AIApiHelper.ChatHistoryItem { Role = "user", Content = prompt });
                await RunCreateWithAIChatAsync().ConfigureAwait(true);
            });
        }

        private void EnsureCreateWithAIChatHooked()
        {
            // The flag makes subscription happen once, so repeated Generate clicks do not attach
            // the handlers again and run each request several times.
            if (_createWithAiChatHooked)
            {
                return;
            }

            _createWithAiChatHooked = true;
            CreateWithAIChatControl.RequestSent += OnCreateWithAIChatRequestSent;
            CreateWithAIChatControl.ChatCleared += OnCreateWithAIChatCleared;
        }

        private void OnCreateWithAIChatPopupOpened(object sender, EventArgs e)
        {
            this.TryRun(() =>
            {
                MakeChatPopupFollowOwnerZOrder(CreateWithAIChatControl);
                EnsureCreateWithAIChatDragHooked();
                // Focus inside popup so ComboBox Activate() is allowed (popup is inactive window otherwise).
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    CreateWithAIChatPopup.Child?.Focus();
                    Keyboard.Focus(CreateWithAIChatControl.ChatTextBox);
                }), DispatcherPriority.Input);
            });
        }

        /// <summary>
        /// Hooks the drag handlers once. The header gets a Transparent background because, in WPF,
        /// a transparent brush is hit-testable across the whole header while a null background is
        /// not.
        /// </summary>
        private void EnsureCreateWithAIChatDragHooked()
        {
            if (_createWithAiChatDragHooked)
            {
                return;
            }

            var header = CreateWithAIChatControl.ChatHeader;
            if (header is not null)
            {
                header.Background = Brushes.Transparent;
                header.Cursor = Cursors.SizeAll;
            }

            // The preview events are attached to the whole chat control, and
            // OnCreateWithAIChatMouseLeftButtonDown limits dragging to presses inside the header.
            CreateWithAIChatControl.PreviewMouseLeftButtonDown += OnCreateWithAIChatMouseLeftButtonDown;
            CreateWithAIChatControl.PreviewMouseMove += OnCreateWithAIChatMouseMove;
            CreateWithAIChatControl.PreviewMouseLeftButtonUp += OnCreateWithAIChatMouseLeftButtonUp;
            CreateWithAIChatControl.LostMouseCapture += OnCreateWithAIChatLostMouseCapture;
            _createWithAiChatDragHooked = true;
        }

        private static bool IsClickInCloseChatButton(object originalSource)
        {
            // The walk stops at null or at the first ancestor that is not a Visual, such as a text
            // element, because VisualTreeHelper.GetParent accepts only visual objects.
            for (var depObj = originalSource as DependencyObject; depObj is Visual; depObj = VisualTreeHelper.GetParent(depObj))
            {
                if (depObj is FrameworkElement fe && fe.Name == "CloseChatButton")
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsPointInChatHeader(Point pointInChatControl)
        {
            var header = CreateWithAIChatControl.ChatHeader;
            if (header == null)
            {
                return false;
            }

            // The header's top-left corner is mapped into the chat control's coordinates. The
            // edges count as inside, so with a header at (0,0) sized 300×40, the point (120,40) is
            // inside and (120,41) is outside.
            var headerPoint = header.TranslatePoint(new Point(0, 0), CreateWithAIChatControl);
            return pointInChatControl.X >= headerPoint.X && pointInChatControl.X <= headerPoint.X + header.ActualWidth &&
                   pointInChatControl.Y >= headerPoint.Y && pointInChatControl.Y <= headerPoint.Y + header.ActualHeight;
        }

        private void OnCreateWithAIChatMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Presses on the close button are ignored, so that button keeps working instead of
            // starting a drag.
            if (IsClickInCloseChatButton(e.OriginalSource))
            {
                return;
            }

            var posInChat = e.GetPosition(CreateWithAIChatControl);
            if (!IsPointInChatHeader(posInChat))
            {
                return;
            }

            _createWithAiChatDragging = true;
            _createWithAiChatStartOffsetH = CreateWithAIChatPopup.HorizontalOffset;
            _createWithAiChatStartOffsetV = CreateWithAIChatPopup.VerticalOffset;
            // The start point is stored in screen coordinates because the control moves with the
            // popup, so its local coordinates would shift during the drag.
            _createWithAiChatDragStartScreen = CreateWithAIChatControl.PointToScreen(posInChat);
            // Capturing the mouse keeps move and up events arriving even when the pointer leaves
            // the popup quickly.
            Mouse.Capture(CreateWithAIChatControl);
            e.Handled = true;
        }

        private void OnCreateWithAIChatMouseMove(object sender, MouseEventArgs e)
        {
            if (!_createWithAiChatDragging)
            {
                return;
            }

            var posOnScreen = CreateWithAIChatControl.PointToScreen(e.GetPosition(CreateWithAIChatControl));
            // The new offset is the start offset plus the screen delta; with a start offset of 0,
            // a start X of 500 and a current X of 620, HorizontalOffset becomes 120.
            CreateWithAIChatPopup.HorizontalOffset = _createWithAiChatStartOffsetH + (posOnScreen.X - _createWithAiChatDragStartScreen.X);
            CreateWithAIChatPopup.VerticalOffset = _createWithAiChatStartOffsetV + (posOnScreen.Y - _createWithAiChatDragStartScreen.Y);
        }

        private void OnCreateWithAIChatMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_createWithAiChatDragging)
            {
                return;
            }

            _createWithAiChatDragging = false;
            if (CreateWithAIChatControl.IsMouseCaptured)
            {
                CreateWithAIChatControl.ReleaseMouseCapture();
            }
            // Marking the release as handled stops controls under the header from treating the end
            // of a drag as a click.
            e.Handled = true;
        }

        private void OnCreateWithAIChatLostMouseCapture(object sender, MouseEventArgs e)
        {
            // This ends the drag when capture is lost some other way, which the button-up handler
            // would not see.
            _createWithAiChatDragging = false;
        }

        private void OnCreateWithAIChatCleared()
        {
            // Clearing the chat also empties the history and drops the session ID, so the next
            // request carries no earlier turns.
            _createWithAiHistory.Clear();
            _createWithAiSessionId = null;
        }

        private void OnCreateWithAIChatRequestSent(string prompt)
        {
            this.TryRunWithDispatcher(async () =>
            {
                // Every message's ShowEditConfirm flag is reset before the new request is sent.
                foreach (var m in CreateWithAIChatControl.ChatMessages)
                {
                    if (m.ShowEditConfirm)
                    {
                        m.ShowEditConfirm = false;
                    }
                }

                // The follow-up prompt is added to the same history as the first prompt, so the
                // next run gets the whole conversation so far.
                _createWithAiHistory.Add(new Helpers.AIApiHelper.ChatHistoryItem { Role = "user", Content = prompt });
                await RunCreateWithAIChatAsync().ConfigureAwait(true);
            });
        }
    }
}
