/*
 * A WPF dialog that lets the user browse OneDrive or SharePoint through Microsoft Graph and pick a
 * file or a folder, returning its identifier in FileIdentifier. The tree loads lazily. OnLoaded
 * fills the top level, and each expandable node gets an empty placeholder child until
 * Item_Expanded replaces it with real children through FillTreeViewItemChildren.
 * FillTreeViewItemChildren turns a node's Tag into a path string. GetFolderAndFileListAsync maps
 * that path to one or more Graph requests and returns JSON. CreateTreeViewItem parses that JSON
 * into nodes. A node's Tag is either a string key (a group, a site or a drive) or the raw Graph
 * JSON object, and OnOKButtonClick reads that Tag to build the result.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer;

public partial class SelectMicrosoftGraphPathDialog : ObdenixWindow
{
    /// <summary>
    /// Result of the dialog, set by OnOKButtonClick just before DialogResult becomes true; its
    /// format depends on the source type and on whether a folder or a file was chosen.
    /// </summary>
    internal string FileIdentifier { get; set; }
    /// <summary>
    /// Only set when a file is selected; folder selection leaves it untouched.
    /// </summary>
    internal string DisplayName { get; set; }
    private readonly MicrosoftGraphConnectionInfo _microsoftGraphConnectionInfo;
    private readonly MicrosoftGraphDatasourceType _fileSourceType;
    /// <summary>
    /// Allowed file extensions without the dot; while null, CheckDataType accepts every file name.
    /// </summary>
    private readonly string[] _dataTypes;
    private readonly string _username;
    /// <summary>
    /// Switches OnOKButtonClick between returning a folder and returning a file.
    /// </summary>
    private bool _selectFolder;

    internal SelectMicrosoftGraphPathDialog(MicrosoftGraphConnectionInfo microsoftGraphConnectionInfo, MicrosoftGraphDatasourceType microsoftGraphDatasourceType, bool selectFolder = false)
    {
        InitializeComponent();
        _microsoftGraphConnectionInfo = microsoftGraphConnectionInfo;
        _fileSourceType = microsoftGraphDatasourceType;
        _selectFolder = selectFolder;
    }

    /// <summary>
    /// Returns false for folder entries, with both outputs empty. For files, the identifier is a
    /// path when a parent reference exists, otherwise the item id. Any source type other than
    /// OneDrive or SharePoint throws.
    /// </summary>
    private bool IsFile(JObject entry, out string displayName, out string fileIdentifier)
    {
        if (_fileSourceType == MicrosoftGraphDatasourceType.MicrosoftOneDrive || _fileSourceType == MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary)
        {
            if (entry["folder"] != null)
            {
                displayName = string.Empty;
                fileIdentifier = string.Empty;
                return false;
            }

            displayName = entry.SelectToken("name").ToString();
            if (entry["parentReference"] != null)
            {
                var isJvalueName = (entry.SelectToken("name") as JValue) != null;
                if (isJvalueName)
                {
                    // Example: parentReference.path "/drive/root:/Reports" and name "q1.xlsx" give
                    // "/drive/root:/Reports/q1.xlsx".
                    fileIdentifier = entry["parentReference"].SelectToken("path") + "/" + ((JValue)entry.SelectToken("name")).Value;
                }
                else
                {
                    fileIdentifier = entry.SelectToken("id").ToString();
                }
            }
            else
            {
                fileIdentifier = entry.SelectToken("id").ToString();
            }

            return true;
        }

        throw new MessageException(ResourcesHelper.GetValue("_General_UnknownFileSourceType") + _fileSourceType);
    }

    /// <summary>
    /// Maps a path to Graph requests and returns the response as JSON text. The path is one of four
    /// kinds: "root"; a pseudo key (GROUPS, FOLLOWEDSITES, SUBROOT); a relative Graph path; or a
    /// drive-relative suffix. Pseudo keys come back as a flat object of key to display name,
    /// without a "value" array, and CreateTreeViewItem relies on that difference.
    /// </summary>
    private async Task<string> GetFolderAndFileListAsync(string path, CancellationToken cancellationToken)
    {
        if (_fileSourceType == MicrosoftGraphDatasourceType.MicrosoftOneDrive)
        {
            var url = string.Empty;

            if (path == "root")
            {
                url = "https://graph.microsoft.com/v1.0/me/drive/root/children";
            }
            else
            {
                // For OneDrive, any other path is a drive item id whose children are listed.
                url = "https://graph.microsoft.com/v1.0/me/drive/items/" + path + "/children";
            }

            var root = await new MicrosoftGraphHelper().GetAllGraphData(_microsoftGraphConnectionInfo, url, cancellationToken);
            return root.ToString();
        }

        if (_fileSourceType == MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary)
        {
            string subsitesJson = null;
            var url = string.Empty;

            // These pseudo paths are answered from the helper methods below, serialized from a
            // key-to-name dictionary instead of a Graph collection.
            if (path == "root")
            {
                var root = await GetSharepointRootItems(cancellationToken).ConfigureAwait(false);
                return JToken.FromObject(root).ToString();
            }
            else if (path.StartsWith("me/drive"))
            {
                // Already a Graph path relative to v1.0, as built for the shared-with-me node.
                url = "https://graph.microsoft.com/v1.0/" + path;
            }
            else if (path.StartsWith("sites/"))
            {
                // Expects a path ending in "/root/children"; without it LastIndexOf returns -1 and
                // Remove throws. Example: "sites/X/root/children" requests "sites/X/sites" here
                // and "sites/X/drives" below, so a site lists its subsites and document libraries.
                var subsiteUrl = "https://graph.microsoft.com/v1.0/" + path.Remove(path.LastIndexOf("/root/children")) + "/sites";
                var subsiteRoot = await new MicrosoftGraphHelper().GetAllGraphData(_microsoftGraphConnectionInfo, subsiteUrl, cancellationToken);
                subsitesJson = subsiteRoot.ToString();
                url = "https://graph.microsoft.com/v1.0/" + path.Remove(path.LastIndexOf("/root/children")) + "/drives";
            }
            else if (path.Equals("SUBROOT"))
            {
                var root = await GetSharepointRootSubitems(cancellationToken).ConfigureAwait(false);
                return JToken.FromObject(root).ToString();
            }
            else if (path.Equals("GROUPS"))
            {
                var root = await GetSharepointGroupItems(cancellationToken).ConfigureAwait(false);
                return JToken.FromObject(root).ToString();
            }
            else if (path.Equals("FOLLOWEDSITES"))
            {
                var root = await GetSharepointFollowedSites(cancellationToken).ConfigureAwait(false);
                return JToken.FromObject(root).ToString();
            }
            else
            {
                // Anything else is drive-relative, e.g. "D/items/I/children" becomes
                // ".../drives/D/items/I/children".
                url = "https://graph.microsoft.com/v1.0/drives/" + path;
            }

            var resultingUrl = await new MicrosoftGraphHelper().GetAllGraphData(_microsoftGraphConnectionInfo, url, cancellationToken);
            // Subsites are appended to the drives' "value" array so both appear as children of the
            // site; subsites are marked so they show as expandable site nodes.
            if (subsitesJson != null)
            {
                foreach (var item in JObject.Parse(subsitesJson)["value"])
                {
                    item["_subsite"] = true;
                    ((JArray)resultingUrl["value"]).Add(item);
                }
                return resultingUrl.ToString();
            }
            else
            {
                return resultingUrl.ToString();
            }
        }

        throw new MessageException(ResourcesHelper.GetValue("_General_UnknownFileSourceType") + _fileSourceType);
    }


    /// <summary>
    /// Offers a single GROUPS entry when the user is a member of anything. It throws when no entry
    /// results, so the caller never gets an empty list.
    /// </summary>
    public async Task<Dictionary<string, string>> GetSharepointRootItems(CancellationToken cancellationToken)
    {
        var items = new Dictionary<string, string>();

        var oneDriveResult = await new MicrosoftGraphHelper().GetAllGraphData(_microsoftGraphConnectionInfo, "https://graph.microsoft.com/v1.0/me/memberOf", cancellationToken);
        var oneDriveResultObject = oneDriveResult["value"];
        if (oneDriveResultObject is not null && oneDriveResultObject.HasValues)
        {
            items.Add("GROUPS", ResourcesHelper.GetValue("SelectFileDialog_Groups"));
        }

        if (items.Count == 0)
        {
            throw new MessageException(ResourcesHelper.GetValue("SelectFileDialog_NoSharePointDrivesWereFoundForTheCurrentUser_"));
        }

        return items;
    }

    /// <summary>
    /// Lists subsites of the tenant root site, keyed "sites/{id}", followed by all drives keyed by
    /// their bare id. Dictionary.Add throws if the same key appears twice.
    /// </summary>
    private async Task<Dictionary<string, string>> GetSharepointRootSubitems(CancellationToken cancellationToken)
    {
        var rootDict = new Dictionary<string, string>();

        var siteRootResult = await new MicrosoftGraphHelper().GetAllGraphData(_microsoftGraphConnectionInfo, "https://graph.microsoft.com/v1.0/sites/root/sites", cancellationToken);
        var sites = siteRootResult["value"];
        if (sites is not null && sites.HasValues)
        {
            foreach (var siteItem in sites.Cast<JObject>())
            {
                var siteJToken = (JToken)siteItem;
                var id = "sites/" + siteJToken.Value<string>("id");
                var displayName = siteJToken.Value<string>("displayName");
                rootDict.Add(id, displayName);
            }
        }

        var normalRootResult = await new MicrosoftGraphHelper().GetAllGraphData(_microsoftGraphConnectionInfo, "https://graph.microsoft.com/v1.0/drives", cancellationToken);
        var normalRoot = normalRootResult["value"];
        if (normalRoot is not null && normalRoot.HasValues)
        {
            foreach (var normalRootItem in normalRoot.Cast<JObject>())
            {
                var itemJToken = (JToken)normalRootItem;
                var id = itemJToken.Value<string>("id");
                var displayName = itemJToken.Value<string>("name");

                // Drive keys carry no "sites/" prefix, so expanding one builds
                // "{id}/root/children" and reaches the drive-relative branch.
                if (!string.IsNullOrEmpty(id))
                {
                    rootDict.Add(id, displayName);
                }
            }
        }

        return rootDict;
    }

    /// <summary>
    /// Resolves the root site of each group the user belongs to, keyed "sites/{siteId}" so that
    /// expanding it lists its subsites and drives.
    /// </summary>
    private async Task<Dictionary<string, string>> GetSharepointGroupItems(CancellationToken cancellationToken)
    {
        Dictionary<string, string> groupDict = new Dictionary<string, string>();
        var result = await new MicrosoftGraphHelper().GetAllGraphData(_microsoftGraphConnectionInfo, "https://graph.microsoft.com/v1.0/me/memberOf", cancellationToken);
        var jsonValue = result["value"];
        var groupIdentifiers = new List<string>();
        foreach (var item in jsonValue.Cast<JObject>())
        {
            var id = ((JToken)item).Value<string>("id");
            if (!string.IsNullOrEmpty(id))
            {
                groupIdentifiers.Add(id);
            }
        }

        foreach (var group in groupIdentifiers)
        {
            // Any exception for one group is caught and that group is left out, so the remaining
            // groups are still listed.
            try
            {
                // Requests one object, not a collection, so displayName and id are read directly
                // from the response.
                var groupResult = await new MicrosoftGraphHelper().GetGraphData(_microsoftGraphConnectionInfo, $"https://graph.microsoft.com/v1.0/groups/{group}/sites/root", cancellationToken);
                var groupTokenResult = (JToken)groupResult;
                var displayName = groupTokenResult.Value<string>("displayName");
                var id = groupTokenResult.Value<string>("id");

                if (!string.IsNullOrEmpty(displayName) && !string.IsNullOrEmpty(id))
                {
                    groupDict.Add("sites/" + id, displayName);
                }
            }
            catch (Exception)
            {
            }
        }

        return groupDict;
    }

    /// <summary>
    /// Keys followed sites as "sites/{id}"; a repeated id would make Add throw.
    /// </summary>
    private async Task<Dictionary<string, string>> GetSharepointFollowedSites(CancellationToken cancellationToken)
    {
        var followedSites = new Dictionary<string, string>();
        var result = await new MicrosoftGraphHelper().GetAllGraphData(_microsoftGraphConnectionInfo, "https://graph.microsoft.com/v1.0/me/followedSites", cancellationToken);
        var jsonValue = result["value"];
        foreach (var item in jsonValue.Cast<JObject>())
        {
            var itemResult = (JToken)item;
            followedSites.Add("sites/" + itemResult.Value<string>("id"), itemResult.Value<string>("displayName"));
        }

        return followedSites;
    }

    /// <summary>
    /// The match is case-sensitive and needs the dot: with "xlsx", "a.xlsx" passes but "a.XLSX" and
    /// "a.xlsx.bak" do not.
    /// </summary>
    private bool CheckDataType(string fileName)
    {
        if (_dataTypes == null)
        {
            return true;
        }

        foreach (var s in _dataTypes)
        {
            if (fileName.EndsWith("." + s))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Turns one level of the JSON from GetFolderAndFileListAsync into tree nodes without sorting
    /// them. Files are leaves; folders, drives, sites and pseudo keys become expandable nodes wired
    /// to Item_Expanded.
    /// </summary>
    private async Task<List<ItemsControl>> CreateTreeViewItem(string identifier, CancellationToken cancellationToken)
    {
        var items = new List<ItemsControl>();

        if (_fileSourceType == MicrosoftGraphDatasourceType.MicrosoftOneDrive)
        {
            var folderAndFileList = await GetFolderAndFileListAsync(identifier, cancellationToken);
            var driveItems = (JArray)((JObject)JsonConvert.DeserializeObject(folderAndFileList))["value"];
            foreach (var entry in driveItems.Cast<JObject>())
            {
                // Files rejected by CheckDataType, and entries that are neither file nor folder,
                // get no node.
                if (entry["file"] != null && CheckDataType(entry["name"].ToString()))
                {
                    items.Add(new TreeViewItem { Header = ((JToken)entry).SelectToken("name"), Tag = entry });
                }
                else if (entry["folder"] != null)
                {
                    var treeViewItem = new TreeViewItem { Header = ((JToken)entry).SelectToken("name"), Tag = entry };
                    items.Add(treeViewItem);
                    treeViewItem.Expanded += Item_Expanded;
                    // Placeholder child with a null Header: it makes the expander arrow appear,
                    // and Item_Expanded uses it to detect a node not yet loaded.
                    treeViewItem.Items.Add(new TreeViewItem());
                }
            }
        }
        else if (_fileSourceType == MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary)
        {
            var folderAndFileList = await GetFolderAndFileListAsync(identifier, cancellationToken);
            var driveItemsJToken = (JToken)JsonConvert.DeserializeObject(folderAndFileList);
            // A JSON object without "value" is a pseudo-key dictionary; each property becomes a
            // node tagged with its key string.
            if ((driveItemsJToken as JObject).ContainsKey("value") is false)
            {
                foreach (var entry in driveItemsJToken.Cast<JProperty>())
                {
                    var treeViewItem = new TreeViewItem { Header = entry.Value, Tag = entry.Name };
                    items.Add(treeViewItem);
                    treeViewItem.Expanded += Item_Expanded;
                    treeViewItem.Items.Add(new TreeViewItem());
                }
            }
            else
            {
                var driveItems = (JArray)driveItemsJToken["value"];
                foreach (var entry in driveItems.Cast<JObject>())
                {
                    if (entry["file"] != null && CheckDataType(entry["name"].ToString()))
                    {
                        items.Add(new TreeViewItem { Header = ((JToken)entry).SelectToken("name"), Tag = entry });
                    }
                    else if (entry["_subsite"] != null)
                    {
                        var treeViewItem = new TreeViewItem { Header = entry.Value<string>("displayName"), Tag = "sites/" + entry.Value<string>("id") };
                        items.Add(treeViewItem);
                        treeViewItem.Expanded += Item_Expanded;
                        treeViewItem.Items.Add(new TreeViewItem());
                    }
                    else if (entry["folder"] != null || entry["driveType"] != null)
                    {
                        var treeViewItem = new TreeViewItem { Header = ((JToken)entry).SelectToken("name"), Tag = entry };
                        items.Add(treeViewItem);
                        treeViewItem.Expanded += Item_Expanded;
                        treeViewItem.Items.Add(new TreeViewItem());
                    }
                }
            }
        }
        else
        {
            throw new MessageException(ResourcesHelper.GetValue("_General_UnknownFileSourceType") + _fileSourceType);
        }

        return items;
    }

    /// <summary>
    /// Sets the title from the source type, then loads the top level: the user's drive root for
    /// OneDrive, or the group sites for SharePoint.
    /// </summary>
    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        Title = _fileSourceType == MicrosoftGraphDatasourceType.MicrosoftOneDrive ? ResourcesHelper.GetValue("_General_SelectOneDrivePath") : _fileSourceType == MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary ? ResourcesHelper.GetValue("_General_SelectSharePointLibraryPath") : ResourcesHelper.GetValue("SelectFileDialog_SelectFile");
        await this.TryRunAsync(async () =>
        {
            var tvi = await TaskRunner.RunOnCurrentThreadAsync(this, ResourcesHelper.GetValue("_General_LoadingFileStructure_"), async (cancellationToken) =>
            {
                var root = string.Empty;
                if (_fileSourceType == MicrosoftGraphDatasourceType.MicrosoftOneDrive)
                {
                    root = "root";
                }
                else if (_fileSourceType == MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary)
                {
                    root = "GROUPS";
                }

                var items = await CreateTreeViewItem(root, cancellationToken);
                // Orders top-level nodes by header text; nested levels keep the order Graph
                // returned.
                items.Sort((a, b) => ((TreeViewItem)a).Header.ToString().CompareTo(((TreeViewItem)b).Header.ToString()));
                foreach (var item in items)
                {
                    // A node tagged SHARED_WITH_YOU goes first, regardless of the sort.
                    if (item.Tag.ToString() == "SHARED_WITH_YOU")
                    {
                        MainTreeView.Items.Insert(0, item);
                    }
                    else
                    {
                        MainTreeView.Items.Add(item);
                    }
                }
            });
            tvi.Handle();
        });
    }

    private async void Item_Expanded(object sender, RoutedEventArgs e)
    {
        var currentItem = (TreeViewItem)sender;
        // Only a node still holding its single placeholder is loaded. Expanded bubbles up from
        // nested nodes to their loaded ancestors, and this check keeps those ancestors from
        // loading again.
        if (currentItem.Items.Count == 1 && ((TreeViewItem)currentItem.Items[0]).Header == null)
        {
            // The placeholder is removed before loading, so a later expansion finds no placeholder
            // and does not request the children again.
            currentItem.Items.Clear();

            var tvi = await TaskRunner.RunOnCurrentThreadAsync(this, ResourcesHelper.GetValue("_General_LoadingFileStructure_"), async (cancellationToken) =>
            {
                await FillTreeViewItemChildren(currentItem, cancellationToken);
            });

            tvi.Handle(() =>
            {
            });
        }
    }

    /// <summary>
    /// Builds the path for GetFolderAndFileListAsync from the node's Tag and appends the resulting
    /// nodes. The Tag is dynamic because it may be a string key or a Graph JSON object.
    /// </summary>
    private async Task FillTreeViewItemChildren(TreeViewItem item, CancellationToken cancellationToken)
    {
        dynamic tag = item.Tag;

        string identifier;
        if (_fileSourceType == MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary)
        {
            if (tag is string command)
            {
                if (command == "SHARED_WITH_YOU")
                {
                    identifier = "me/drive/sharedWithMe?allowexternal=true";
                }
                else if (command == "GROUPS" || command == "FOLLOWEDSITES" || command == "SUBROOT")
                {
                    identifier = command;
                }
                else
                {
                    // A site key such as "sites/X" becomes "sites/X/root/children", which the
                    // "sites/" branch turns into subsite and drive requests.
                    identifier = command + "/root/children";
                }
            }
            else if (tag["parentReference"] != null)
            {
                // A drive item with a parent: "D/items/I/children" lists the folder inside drive
                // D.
                identifier = string.Format("{0}/items/{1}/children", tag["parentReference"]["driveId"], tag["id"].ToString());
            }
            else if (tag["remoteItem"] != null)
            {
                // A shared item is listed through the drive and id of the item it points to.
                identifier = string.Format("{0}/items/{1}/children?allowexternal=true", tag["remoteItem"]["parentReference"]["driveId"].ToString(), tag["remoteItem"]["id"].ToString());
            }
            else
            {
                // A drive with neither reference opens at its root folder.
                identifier = string.Format("{0}/root/children", tag["id"].ToString());
            }
        }
        else
        {
            // For OneDrive, the item id alone is the path, listed under me/drive/items.
            identifier = tag["id"].ToString();
        }

        var newItems = await CreateTreeViewItem(identifier, cancellationToken);

        foreach (var newItem in newItems)
        {
            item.Items.Add(newItem);
        }
    }

    /// <summary>
    /// Also reached from a double-click with MouseButtonEventArgs; the error messages below are
    /// shown only for other events, so a double-click that only expands a node stays silent.
    /// </summary>
    private void OnOKButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            if (MainTreeView.SelectedItem is not TreeViewItem)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SelectFileDialog_PleaseFirstSelectAFileElementForFurtherProcessing_"));
                return;
            }

            var selectedItem = (TreeViewItem)MainTreeView.SelectedItem;

            if (_selectFolder)
            {
                // Group and site nodes carry a string Tag and are no folder; a double-click on
                // them only expands them.
                if (selectedItem.Tag is not JToken tag)
                {
                    if (e.GetType() != typeof(System.Windows.Input.MouseButtonEventArgs))
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SelectFileDialog_PleaseFirstSelectAFileElementForFurtherProcessing_"));
                    }

                    return;
                }

                string fileIdentifier;
                // A node with a parent path gives "parentPath/name", e.g. "/drives/D/root:/Docs"
                // plus "Sub" gives "/drives/D/root:/Docs/Sub".
                if (tag["parentReference"]?["path"] != null)
                {
                    var parentPath = tag["parentReference"]["path"].ToString();
                    var name = tag.Value<string>("name");
                    fileIdentifier = parentPath + "/" + name;
                }
                else if (tag["driveType"] != null) // This is a Drive root (document library)
                {
                    var id = tag.Value<string>("id");
                    // A document library root gives "/drives/{id}/root:", in the same path form as
                    // the branch above.
                    fileIdentifier = "/drives/" + id + "/root:";
                }
                else
                {
                    fileIdentifier = tag.Value<string>("id");
                }

                FileIdentifier = fileIdentifier;

                DialogResult = true;

                return;
            }

            var entry = selectedItem.Tag as JObject;
            if (entry != null && IsFile(entry, out var displayName, out var fileIdentifier1))
            {
                DisplayName = displayName;
                // For SharePoint items without a path-based identifier, the item id is joined with
                // the remote item's drive id, e.g. "I:D"; this branch expects a remoteItem with a
                // parentReference.
                if (_fileSourceType == MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary)
                {
                    if (entry["parentReference"] != null && (entry.SelectToken("name") as JValue) != null)
                    {
                        FileIdentifier = fileIdentifier1;
                    }
                    else
                    {
                        FileIdentifier = fileIdentifier1 + ":" + (entry.Value<JObject>("remoteItem")).Value<JObject>("parentReference").Value<string>("driveId");
                    }
                }
                else
                {
                    FileIdentifier = fileIdentifier1;
                }
            }
            else
            {
                // Reached for folders, pseudo nodes and string-tagged site nodes.
                if (e.GetType() != typeof(System.Windows.Input.MouseButtonEventArgs))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_PleaseSelectAFile_"));
                }

                return;
            }

            DialogResult = true;
        });
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult closes the dialog and leaves FileIdentifier as it was.
        DialogResult = false;
    }

    private void MainTreeView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // Passes the mouse event args on so that OnOKButtonClick can tell a double-click from a
        // button press.
        OnOKButtonClick(null, e);
    }
}
