/*
 * A WPF dialog that browses a hub's file tree over HTTP and lets the user pick a file, pick a
 * folder, or type a folder and name to save under. Directories are created with a placeholder
 * child whose header is null, and the listing for a directory is fetched only when that
 * placeholder is found, on expand or while resolving a typed path. On load the top level is
 * fetched, wrapped in a synthetic root node in folder mode, and the preset Folder is then opened
 * segment by segment. OK writes Folder and FileName in save mode, or Resource otherwise, and
 * closes the dialog through DialogResult.
 */
using GongSolutions.Wpf.DragDrop.Utilities;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Obdenix.Designer
{
    public partial class ObdenixHubResourceDialog : ObdenixWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Preset by the caller to prefill the folder box and expand that path on load; in save
        /// mode it is overwritten with the folder box text on OK.
        /// </summary>
        public string Folder { get; set; }
        /// <summary>
        /// Default for the name box in save mode; after saving it holds the name with the extension
        /// appended.
        /// </summary>
        public string FileName { get; set; }

        public string SelectedFilePath { get; private set; }

        /// <summary>
        /// Set only in pick mode when OK accepts the selection; FullPath is "/" for the root node,
        /// otherwise the hub's path joined to the name.
        /// </summary>
        internal HubResourceInfo Resource { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value does not change; it starts true
        /// and is cleared once the first listing is in the tree.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLoading)));
            }
        }
        private bool _isLoading = true;

        /// <summary>
        /// Supplies HubUrl and UserGroupKey for every request; chosen once in the constructor from
        /// the package or from the main view model.
        /// </summary>
        private ObdenixHubInfo _hubInfo { get; }
        private bool _saveFile { get; }

        /// <summary>
        /// Null means every file is listed; save mode reads index 0 as the extension to append, so
        /// it needs at least one entry there.
        /// </summary>
        private List<string> _allowedFileEndings;

        /// <summary>
        /// When set, files are filtered out of every listing and a synthetic root node is added so
        /// "/" itself can be chosen.
        /// </summary>
        private bool _selectFolder;

        // Root-Folder
        private TreeViewItem _rootFolderItem;

        /// <summary>
        /// Reads MainWindow.Current before InitializeComponent, so the main view model must already
        /// exist when the dialog is constructed.
        /// </summary>
        public ObdenixHubResourceDialog(bool usePackageHub = true, bool saveFile = false, List<string> allowedFileEndings = null, bool selectFolder = false)
        {
            if (usePackageHub)
            {
                _hubInfo = MainWindow.Current.ViewModel.Package.ObdenixHubInfo;
            }
            else
            {
                _hubInfo = MainWindow.Current.ViewModel.ObdenixHubInfo;
            }

            InitializeComponent();
            _saveFile = saveFile;
            if (saveFile)
            {
                SaveFileGrid.Visibility = Visibility.Visible;
            }

            _allowedFileEndings = allowedFileEndings;
            if (selectFolder)
            {
                _selectFolder = true;
                Title = ResourcesHelper.GetValue("_General_SelectObdenixHubPath");
            }
        }

        /// <summary>
        /// Runs as async void, so the catch here is the only handler for a failed first listing; on
        /// failure IsLoading stays true and the tree stays hidden.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                MainTreeView.Items.Clear();
                if (_saveFile)
                {
                    // The default name is selected so that typing replaces it rather than
                    // appending to it.
                    FileTextBox.Text = string.IsNullOrEmpty(FileName) ? "Obdenix" : FileName;
                    FileTextBox.SelectAll();
                    FileTextBox.Focus();
                }

                // "/" lists the hub root; top-level items have no parent node.
                var treeViewItems = await CreateTreeViewItems("/", null);
                if (_selectFolder)
                {
                    // This node's header is localized text and is never part of a hub path,
                    // because BuildFullPath skips it.
                    _rootFolderItem = new TreeViewItem
                    {
                        Header = ResourcesHelper.GetValue("General_ObdenixHubFiles"),
                        IsExpanded = true,
                    };

                    foreach (var treeViewItem in treeViewItems)
                    {
                        _rootFolderItem.Items.Add(treeViewItem);
                    }

                    MainTreeView.ItemsSource = new List<TreeViewItem> { _rootFolderItem };
                    MainTreeView.Visibility = Visibility.Visible;
                }
                else
                {
                    MainTreeView.ItemsSource = treeViewItems;
                    // With no top-level entries the tree is left hidden in file mode.
                    if (treeViewItems.Count > 0)
                    {
                        MainTreeView.Visibility = Visibility.Visible;
                    }
                }

                IsLoading = false;
                FolderTextBox.Text = Folder;

                if (_selectFolder)
                {
                    // Selecting the root node fills the folder box through SelectedItemChanged,
                    // and no path needs to be opened.
                    if (string.IsNullOrEmpty(Folder) || Folder == "/")
                    {
                        _rootFolderItem.IsSelected = true;
                        return;
                    }
                }

                if (
                    Folder.IsNotNullOrEmpty())
                {
                    // Not awaited, so exceptions raised inside the walk are not caught by this try
                    // block; in folder mode the search starts below the root node.
                    _ = CreateTreeViewItemsFromAbsolutePath(Folder, _rootFolderItem?.Items ?? MainTreeView.Items);
                }
            }
            catch
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_ObdenixHubIsNotReachable"));
            }
        }

        /// <summary>
        /// Recursively opens a path: the first segment is matched against item headers with
        /// case-sensitive Equals, that item is loaded and expanded, and the rest of the path is
        /// resolved among its new children. Example: "/a/b/" splits into "a" and "b"; "a" is loaded
        /// with remaining "b", then "b" is loaded with nothing remaining.
        /// </summary>
        private async Task CreateTreeViewItemsFromAbsolutePath(string path, ItemCollection items)
        {
            var splittedPath = path.Split('/').Where(p => p.IsNotNullOrEmpty()).ToList();
            if (splittedPath.Count == 0)
            {
                return;
            }

            foreach (TreeViewItem item in items)
            {
                if (splittedPath[0].Equals(item.Header))
                {
                    // The lazy loader is detached while IsExpanded is set, so expanding here does
                    // not start a second load that would fill the same node; it is reattached
                    // before returning.
                    item.Expanded -= TreeViewItem_Expanded;
                    item.IsExpanded = true;
                    var remaining = string.Join("/", splittedPath.Skip(1));
                    if (remaining.Length == 0)
                    {
                        // At the last segment the whole preset Folder is listed, which is the path
                        // of this node when Folder was the walk's start.
                        var children = await CreateTreeViewItems(Folder, item);
                        item.Items.Clear();
                        foreach (var child in children)
                        {
                            item.Items.Add(child);
                        }
                        if (children.Count == 0)
                        {
                            // The hidden child has a null header, so it also passes the
                            // placeholder test in TreeViewItem_Expanded and a later expand
                            // requests the listing again; it also keeps HasItems true, so the node
                            // still counts as a folder.
                            item.Items.Add(new TreeViewItem { Header = null, IsEnabled = false, Visibility = Visibility.Hidden });
                        }
                    }
                    else
                    {
                        var remainingWithTrailingSlash = remaining + "/";

                        // Derives this node's path by cutting the unvisited segments off Folder,
                        // case-insensitively. Example: Folder "/a/b/c/" at item "a" has remaining
                        // "b/c", strips "b/c/" and lists "/a/". If Folder has no trailing slash,
                        // such as "/a/b/c", nothing is cut and the whole Folder is listed.
                        var pathToLoad = Folder.EndsWith(remainingWithTrailingSlash, StringComparison.OrdinalIgnoreCase)
                            ? Folder[..^remainingWithTrailingSlash.Length]
                            : Folder;

                        var children = await CreateTreeViewItems(pathToLoad, item);
                        item.Items.Clear();
                        foreach (var child in children)
                        {
                            item.Items.Add(child);
                        }
                        if (children.Count == 0)
                        {
                            item.Items.Add(new TreeViewItem { Header = null, IsEnabled = false, Visibility = Visibility.Hidden });
                        }
                        // Only the remaining segments are passed down; the nested calls still
                        // derive their load path from the field Folder.
                        await CreateTreeViewItemsFromAbsolutePath(remaining, item.Items);
                    }

                    item.Expanded += TreeViewItem_Expanded;
                    return;
                }
            }
        }

        /// <summary>
        /// Each call creates a new HttpClient, sends UserGroupKey as a header and reads data.files
        /// from the JSON reply; a failed request or a missing property throws to the caller.
        /// </summary>
        private async Task<List<TreeViewItem>> CreateTreeViewItems(string path, TreeViewItem parent)
        {
            var hubUrl = _hubInfo.HubUrl;
            var userGroupKey = _hubInfo.UserGroupKey;
            var httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Add("UserGroupKey", userGroupKey);

            // Trimming the hub URL avoids a double slash; the path is escaped, so "/" is sent as
            // "%2F".
            var response = await httpClient.GetStringAsync($"{hubUrl.TrimEnd('/')}/api/FileManager/List?path={Uri.EscapeDataString(path)}");
            var root = JsonDocument.Parse(response).RootElement;
            var data = root.GetProperty("data");
            var files = data.GetProperty("files");
            var result = new List<TreeViewItem>();

            foreach (var item in files.EnumerateArray())
            {
                var name = item.GetProperty("name").GetString();
                var isDirectory = item.GetProperty("isDirectory").GetBoolean();

                // Ordner immer anzeigen, Dateien nur mit erlaubter Endung und wenn kein Ordner ausgewählt werden muss
                if (isDirectory || (_allowedFileEndings == null || _allowedFileEndings.Any(ending => name.EndsWith(ending, StringComparison.OrdinalIgnoreCase))) && !_selectFolder)
                {
                    var treeViewItem = new TreeViewItem()
                    {
                        Header = name,
                        Tag = item,
                    };

                    if (isDirectory)
                    {
                        // The null-header child marks the directory as not yet loaded and makes
                        // WPF draw an expander for it.
                        var subItem = new TreeViewItem { Header = null };
                        treeViewItem.Items.Add(subItem);
                        treeViewItem.Expanded += TreeViewItem_Expanded;
                    }

                    result.Add(treeViewItem);
                }
            }

            return result;
        }

        /// <summary>
        /// Expanded is a bubbling routed event, so ancestors also receive it with themselves as
        /// sender; their children are already real items, so the placeholder test stops them from
        /// reloading.
        /// </summary>
        private async void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            var item = (TreeViewItem)sender;

            // Wenn noch Platzhalter da ist, Unterelemente nachladen
            if (item.Items.Count == 1 && item.Items[0] is TreeViewItem subItem && subItem.Header == null)
            {
                // Clearing before the await means a second expand during the request no longer
                // sees the placeholder and does not start another load.
                item.Items.Clear();

                // Beginn des Pfads = RootFolder de 
                var path = BuildFullPath(item);

                List<TreeViewItem> children;
                try
                {
                    children = await CreateTreeViewItems(path, item);
                }
                catch
                {
                    // The placeholder is restored and the node collapsed so the next expand tries
                    // again.
                    item.Items.Add(new TreeViewItem { Header = null });
                    item.IsExpanded = false;
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_ObdenixHubIsNotReachable"));
                    return;
                }

                if (children.Count == 0)
                {
                    item.Items.Add(new TreeViewItem { Header = null, IsEnabled = false, Visibility = Visibility.Hidden });
                }
                else
                {
                    foreach (var child in children)
                    {
                        item.Items.Add(child);
                    }
                }
            }
        }

        /// <summary>
        /// Walks item containers upward, skipping the root node and non-string headers, and joins
        /// the headers with a leading and trailing slash. Example: item "b" under "a" gives
        /// "/a/b/"; above the top level the TreeView is not a TreeViewItem, which ends the loop.
        /// </summary>
        private string BuildFullPath(TreeViewItem item)
        {
            var pathParts = new List<string>();
            var current = item;

            while (current != null)
            {
                if (current != _rootFolderItem)
                {
                    if (current.Header is string header)
                    {
                        pathParts.Insert(0, header);
                    }
                }

                current = ItemsControl.ItemsControlFromItemContainer(current) as TreeViewItem;
            }

            return "/" + string.Join("/", pathParts) + "/";
        }

        /// <summary>
        /// A double-clicked item with no children is treated as a file and confirms OK; unloaded
        /// and loaded folders both have children and are skipped.
        /// </summary>
        private async void MainTreeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double Click in Datei?
            DependencyObject original = e.OriginalSource as DependencyObject;
            // The click source is usually a visual inside the item, such as its text, so the
            // visual tree is climbed to the nearest TreeViewItem.
            while (original != null && !(original is TreeViewItem))
                original = VisualTreeHelper.GetParent(original);

            var treeViewItem = original as TreeViewItem;

            if (treeViewItem == null)
                return;

            var isFile = treeViewItem.Items.Count == 0;


            // Datei in Unterelementen gefunden? Klick bestätigen für das entsprechende Element
            if (isFile)
            {
                OnOKButtonClick(null, e);
            }
        }

        private async void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            if (_saveFile)
            {
                if (string.IsNullOrEmpty(FileTextBox.Text))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("ObdenixHubResourceDialog_EnterValidName"));
                    return;
                }
                else
                {
                    // Keine Ungültigen Zeichen
                    if (!Regex.IsMatch(FileTextBox.Text, @"^[^<>:""/\\|?*\x00-\x1F]+$"))
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("General_PackageNameMustBeValidName"));
                        return;
                    }
                }

                // Datei hat Endung
                var fileName = !FileTextBox.Text.EndsWith(_allowedFileEndings[0])
                    ? FileTextBox.Text + _allowedFileEndings[0]
                    : FileTextBox.Text;

                // Resolve tree node under the typed folder path
                string pathToCheck = string.IsNullOrWhiteSpace(FolderTextBox.Text) ? "/" : FolderTextBox.Text;
                // Loads any unloaded folders on the way; it yields null when a segment is missing,
                // and then the top-level items are checked instead.
                TreeViewItem selectedNode = await GetTreeViewItemByPathAsync(pathToCheck);

                // If the node exists, check child presence; otherwise fallback to root items
                var currentItems = selectedNode?.Items ?? MainTreeView.Items;
                // The name comparison ignores case; confirming the overwrite continues, and
                // declining leaves the dialog open.
                foreach (TreeViewItem subItem in currentItems)
                {
                    if (subItem.Header?.ToString().Equals(fileName, StringComparison.OrdinalIgnoreCase) == true)
                    {
                        // Frage Nutzer, ob er die Datei überschreiben will
                        if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("ObdenixBoxManageDialogViewModel_DoYouWantToOverrideTheExistingVisualization_")))
                        {
                            break;
                        }
                        else
                        {
                            return;
                        }
                    }
                }

                // The typed text is stored as is, so an empty box gives an empty Folder rather
                // than the "/" used for the lookup.
                Folder = FolderTextBox.Text;
                FileName = fileName;

                DialogResult = true;
                return;
            }

            if (MainTreeView.SelectedItem is TreeViewItem selectedItem)
            {
                if (_selectFolder)
                {
                    // The root node is reported as "/" with a name converted from its localized
                    // header.
                    if (selectedItem == _rootFolderItem)
                    {
                        Resource = new HubResourceInfo()
                        {
                            FullPath = "/",
                            Name = ConvertHelper.ConvertToValidName(selectedItem.Header.ToString())
                        };

                        DialogResult = true;
                        return;
                    }
                }

                if (selectedItem.Tag is JsonElement jsonElement)
                {
                    // The stored JsonElement is serialized back to text and parsed again with
                    // Newtonsoft to read its fields.
                    var jObject = Newtonsoft.Json.Linq.JObject.Parse(jsonElement.ToString());
                    var isDirectory = jObject.Value<bool>("isDirectory");

                    // Prüfen, ob gewählter Node verwendet werden kann
                    if (_selectFolder && isDirectory
                        || !_selectFolder && !isDirectory)
                    {
                        var name = jObject.Value<string>("name");
                        var folder = jObject.Value<string>("path");

                        Resource = new HubResourceInfo()
                        {
                            FullPath = folder + name,
                            Name = ConvertHelper.ConvertToValidName(name)
                        };

                        DialogResult = true;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a slash-separated path case-insensitively from MainTreeView.Items, which in
        /// folder mode holds only the root node. Example: "/" trims to "", splits into one empty
        /// segment, matches no header and returns null.
        /// </summary>
        private async Task<TreeViewItem> GetTreeViewItemByPathAsync(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }

            var parts = path.Trim('/').Split('/');
            var currentItems = MainTreeView.Items;
            TreeViewItem currentItem = null;

            foreach (var part in parts)
            {
                currentItem = null;

                foreach (TreeViewItem item in currentItems)
                {
                    if (item.Header?.ToString().Equals(part, StringComparison.OrdinalIgnoreCase) ?? false)
                    {
                        currentItem = item;
                        break;
                    }
                }

                if (currentItem == null)
                {
                    // Weg nicht gefunden
                    return null;
                }

                // Wenn nur 1 Subitem und Header null dann ist es Platzhalter -> Items in dem Knoten löschen um den Platzhalter zu entfernen
                if (currentItem.Items.Count == 1 && currentItem.Items[0] is TreeViewItem placeholderItem && placeholderItem.Header == null)
                {
                    // Unlike the other loaders, an empty listing here leaves the node with no
                    // children at all.
                    var fullFolderPath = BuildFullPath(currentItem);
                    var listToInsert = await CreateTreeViewItems(fullFolderPath, currentItem);

                    // Platzhalter löschen
                    currentItem.Items.Clear();

                    foreach (var toInsert in listToInsert)
                    {
                        currentItem.Items.Add(toInsert);
                    }
                }

                currentItems = currentItem.Items;
            }

            return currentItem;
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void MainTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue is TreeViewItem selectedItem)
            {
                // Selecting the item that is already selected clears the folder box.
                if (e.NewValue == e.OldValue)
                {
                    // Deselect resets data
                    FolderTextBox.Text = string.Empty;
                    return;
                }

                // Update TextBoxes dynamically
                string folder = GetFullPath(selectedItem);
                FolderTextBox.Text = folder;
                // An item without children is taken as a file and its name is copied into the name
                // box.
                if (!selectedItem.HasItems)
                {
                    FileTextBox.Text = selectedItem.Header.ToString();
                }
            }
        }

        /// <summary>
        /// Only items with children contribute, so a file's own name is dropped. Example: "c.xml"
        /// in folder "b" under "a" gives "/a/b"; unlike BuildFullPath there is no trailing slash,
        /// and the root node's header is included in folder mode.
        /// </summary>
        private string GetFullPath(TreeViewItem item)
        {
            var path = new Stack<string>();

            // Merge TreeView item hierarchy
            var current = item;
            // The stack is filled from the item upward and enumerated top first, so the path reads
            // from the top level down.
            while (current != null)
            {
                if (current.HasItems)
                {
                    path.Push(current.Header.ToString());
                }

                current = GetParent(current);
            }

            return "/" + string.Join("/", path);
        }

        /// <summary>
        /// Uses the visual tree rather than the item container lookup used by BuildFullPath; it
        /// returns null above the top level.
        /// </summary>
        private TreeViewItem GetParent(TreeViewItem item)
        {
            DependencyObject parent = VisualTreeHelper.GetParent(item);
            while (parent != null && !(parent is TreeViewItem))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent as TreeViewItem;
        }

        private void MainTreeView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Wenn auf freien Bereich geklickt wird, dann wird das SelectedItem deselected -> Felder leeren
            if (e.Source == MainTreeView.SelectedItem)
            {
                MainTreeView.ClearSelectedItems();
                FolderTextBox.Text = string.Empty;
            }
        }

        /// <summary>
        /// Opens the hub's file-management page through the shell, which hands the URL to the
        /// default browser; failures to start it are ignored.
        /// </summary>
        private void EmptyState_FirstActionButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var url = _hubInfo.HubUrl + "/file-management";
                Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
            }
            catch
            {
                // No Hub accessable
            }
        }
    }
}
