/*
 * Shows a WPF dialog for browsing OneDrive or SharePoint through Microsoft Graph in a tree that
 * loads lazily, and lets the user pick one file, whose name and identifier it exposes through
 * DisplayName and FileIdentifier. OnLoaded fills the top level through CreateTreeViewItem("root").
 * CreateTreeViewItem asks GetFolderAndFileListAsync for JSON and turns each entry into a
 * TreeViewItem. Each item's Tag is either a string key (SUBROOT, GROUPS, FOLLOWEDSITES,
 * SHARED_WITH_YOU, "sites/{id}", a drive id) or the Graph JObject. Container nodes hold one
 * header-less placeholder child, and expanding them calls FillTreeViewItemChildren, which maps the
 * Tag back to a path for the next listing. When an initial path is given,
 * NavigateToInitialPathAsync expands nodes along it after the root loads, and OK or a double-click
 * accepts the selection only if IsFile says it is a file.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obdenix.Designer
{
  /// <summary>
  /// Interaktionslogik für SelectMicrosoftGraphResourceDialog.xaml
  /// </summary>
  public partial class SelectMicrosoftGraphResourceDialog : ObdenixWindow
  {

    /// <summary>
    /// Set only by OnOKButtonClick when a file is accepted; for SharePoint it may carry a
    /// ":{driveId}" suffix, otherwise it is whatever IsFile produced.
    /// </summary>
    internal string FileIdentifier { get; set; }
    internal string DisplayName { get; set; }

    private readonly MicrosoftGraphConnectionInfo _microsoftGraphConnectionInfo;
    private readonly MicrosoftGraphDatasourceType _fileSourceType;
    /// <summary>
    /// File extensions without the leading dot; while null, CheckDataType lets every file through.
    /// </summary>
    private readonly string[] _dataTypes;
    private readonly string _username;
    private bool _selectFolder;
    /// <summary>
    /// Graph-style path that GetDriveIdFromPath and GetFolderSegmentsFromPath parse; null or empty
    /// skips navigation entirely.
    /// </summary>
    private readonly string _initialFilePath;

    /// <summary>
    /// Only stores settings; no Graph request is made until OnLoaded runs.
    /// </summary>
    internal SelectMicrosoftGraphResourceDialog(MicrosoftGraphConnectionInfo microsoftGraphConnectionInfo, MicrosoftGraphDatasourceType microsoftGraphDatasourceType, bool selectFolder = false, string initialFilePath = null)
    {
      InitializeComponent();
      _microsoftGraphConnectionInfo = microsoftGraphConnectionInfo;
      _fileSourceType = microsoftGraphDatasourceType;
      _selectFolder = selectFolder;
      _initialFilePath = initialFilePath;
    }


    /// <summary>
    /// Entries with a "folder" or "driveType" property are containers, so they yield false with
    /// empty outputs. For anything else the identifier is parentReference.path + "/" + name when a
    /// parentReference exists, e.g. path "/drive/root:/Docs" and name "a.xlsx" give
    /// "/drive/root:/Docs/a.xlsx"; otherwise it is the item id. Source types other than OneDrive
    /// and SharePoint throw.
    /// </summary>
    private bool IsFile(JObject entry, out string displayName, out string fileIdentifier)
    {
      if (_fileSourceType == MicrosoftGraphDatasourceType.MicrosoftOneDrive || _fileSourceType == MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary)
      {
        if (entry["folder"] != null || entry["driveType"] != null)
        {
          displayName = string.Empty;
          fileIdentifier = string.Empty;
          return false;
        }

        displayName = entry.SelectToken("name").ToString();
        if (entry["parentReference"] != null && entry.SelectToken("name") is JValue jValue)
        {
          fileIdentifier = $"{entry["parentReference"].SelectToken("path")}/{jValue.Value}";
        }
        else
        {
          fileIdentifier = entry.SelectToken("id").ToString();
        }

        return true;
      }

      throw new MessageException(ResourcesHelper.GetValue("_General_UnknownFileSourceType") + _fileSourceType.ToString());
    }

    /// <summary>
    /// Returns the JSON for one tree level. The path is "root", a virtual key, or a fragment built
    /// by FillTreeViewItemChildren. Callers tell the two result shapes apart by whether a "value"
    /// array is present: Graph listings have one, serialized key-to-name dictionaries do not.
    /// </summary>
    private async Task<string> GetFolderAndFileListAsync(string path, System.Threading.CancellationToken cancellationToken)
    {
      if (_fileSourceType == MicrosoftGraphDatasourceType.MicrosoftOneDrive)
      {
        var uri = string.Empty;
        // For OneDrive any path other than "root" is an item id, which goes straight into the
        // items/{id}/children endpoint.
        if (path == "root")
        {
          uri = "https://graph.microsoft.com/v1.0/me/drive/root/children";
        }
        else
        {
          uri = $"https://graph.microsoft.com/v1.0/me/drive/items/{path}/children";
        }

        // GetAllGraphData returns the listing as an object whose "value" array CreateTreeViewItem
        // iterates.
        var result = await (new MicrosoftGraphHelper()).GetAllGraphData(_microsoftGraphConnectionInfo, uri, cancellationToken);
        return result.ToString();
      }
      else if (_fileSourceType == MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary)
      {
        var subsitesJson = (string)null;

        string uri = string.Empty;

        // The root level is a dictionary of virtual entries serialized as a plain JSON object, so
        // CreateTreeViewItem renders it as key/name pairs.
        if (path == "root")
        {
          var rootNodes = await GetSharepointRootItems(cancellationToken).ConfigureAwait(false);
          return JToken.FromObject(rootNodes).ToString();
        }

        // Paths starting with me/drive come from the SHARED_WITH_YOU node and are appended to the
        // Graph base unchanged.
        if (path.StartsWith("me/drive"))
        {
          uri = $"https://graph.microsoft.com/v1.0/{path}";
        }
        else if (path.StartsWith("sites/"))
        {

          // Site paths arrive as "sites/{id}/root/children" from FillTreeViewItemChildren.
          // Stripping the suffix gives "sites/{id}", whose subsites are fetched first and whose
          // drives are listed below, e.g. "sites/abc/root/children" leads to "sites/abc/sites" and
          // "sites/abc/drives".
          var subsitesUri = $"https://graph.microsoft.com/v1.0/{path.Remove(path.LastIndexOf("/root/children"))}/sites";
          var jsonObject = await (new MicrosoftGraphHelper()).GetAllGraphData(_microsoftGraphConnectionInfo, subsitesUri, cancellationToken);
          subsitesJson = jsonObject.ToString();


          uri = $"https://graph.microsoft.com/v1.0/{path.Remove(path.LastIndexOf("/root/children"))}/drives";
        }
        else if (path.Equals("SUBROOT"))
        {
          var rootNodes = await GetSharepointRootSubitems(cancellationToken).ConfigureAwait(false);
          return JToken.FromObject(rootNodes).ToString();
        }
        else if (path.Equals("GROUPS"))
        {
          var groupNodes = await GetSharepointGroupItems(cancellationToken).ConfigureAwait(false);
          return JToken.FromObject(groupNodes).ToString();
        }
        else if (path.Equals("FOLLOWEDSITES"))
        {
          var followedSites = await GetSharepointFollowedSites(cancellationToken).ConfigureAwait(false);
          return JToken.FromObject(followedSites).ToString();
        }
        else
        {
          // Any other path is relative to a drive, such as "{driveId}/root/children" or
          // "{driveId}/items/{itemId}/children".
          uri = $"https://graph.microsoft.com/v1.0/drives/{path}";
        }

        var result = await (new MicrosoftGraphHelper()).GetAllGraphData(_microsoftGraphConnectionInfo, uri, cancellationToken);

        // Subsites are appended to the drives array so one listing shows both; they lack driveType
        // and folder, so CreateTreeViewItem shows them as site nodes when listing a site path.
        if (subsitesJson != null)
        {
          var subsitesValue = JObject.Parse(subsitesJson)["value"];
          foreach (var subsiteToken in subsitesValue)
          {
            (result["value"] as JArray).Add(subsiteToken);
          }
          return result.ToString();

        }
        else
        {
          return result.ToString();
        }

      }

      throw new MessageException(ResourcesHelper.GetValue("_General_UnknownFileSourceType") + _fileSourceType.ToString());
    }

    /// <summary>
    /// Builds the SharePoint top level. SUBROOT is added when the tenant root site returns a
    /// display name, and gets a localized generic label if that request throws. SHARED_WITH_YOU,
    /// GROUPS and FOLLOWEDSITES are added only when their Graph lists are non-empty. Each probe
    /// fetches the whole list just to test whether it is empty.
    /// </summary>
    public async Task<Dictionary<string, string>> GetSharepointRootItems(System.Threading.CancellationToken cancellationToken)
    {
      var rootDict = new Dictionary<string, string>();

      try

      {
        {
          var rootUri = $"https://graph.microsoft.com/v1.0/sites/root";

          // GetGraphData fetches a single object (the site), unlike the list calls that use
          // GetAllGraphData.
          var rootPath = (JToken)await (new MicrosoftGraphHelper()).GetGraphData(_microsoftGraphConnectionInfo, rootUri, cancellationToken);

          var displayNameRoot = rootPath.Value<string>("displayName");
          if (!string.IsNullOrEmpty(displayNameRoot))
          {
            rootDict.Add("SUBROOT", displayNameRoot);
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure while reading the root site still leaves a root entry, under a generic
        // label, so the other branches stay reachable.
        rootDict.Add("SUBROOT", ResourcesHelper.GetValue("SelectFileDialog_SharePoint_Root"));
      }


      {
        // Shared with you 
        var uriSharedWithYouOneDrive = $"https://graph.microsoft.com/v1.0/me/drive/sharedWithMe?allowexternal=true";
        var resultJsonSharedWithYouOneDrive = await (new MicrosoftGraphHelper()).GetAllGraphData(_microsoftGraphConnectionInfo, uriSharedWithYouOneDrive, cancellationToken);
        var sharedWithYouValue = resultJsonSharedWithYouOneDrive["value"];
        var sharedWithYouContainer = sharedWithYouValue != null && sharedWithYouValue.HasValues;

        if (sharedWithYouContainer)
        {
          rootDict.Add("SHARED_WITH_YOU", ResourcesHelper.GetValue("SelectFileDialog_SharedWithYou"));
        }
      }

      {
        // Groups 
        var uriMeMemberOf = $"https://graph.microsoft.com/v1.0/me/memberOf";
        var resultJsonMembersOf = await (new MicrosoftGraphHelper()).GetAllGraphData(_microsoftGraphConnectionInfo, uriMeMemberOf, cancellationToken);

        var memberOfValue = resultJsonMembersOf["value"];
        var memberOf = memberOfValue != null && memberOfValue.HasValues;

        if (memberOf)
        {
          rootDict.Add("GROUPS", ResourcesHelper.GetValue("SelectFileDialog_Groups"));
        }
      }

      {
        // Followed Sites 
        var uriFolloweSites = $"https://graph.microsoft.com/v1.0/me/followedSites";
        var resultJsonFollowedSites = await (new MicrosoftGraphHelper()).GetAllGraphData(_microsoftGraphConnectionInfo, uriFolloweSites, cancellationToken);

        var followedSitesValue = resultJsonFollowedSites["value"];
        var memberOf = followedSitesValue != null && followedSitesValue.HasValues;

        if (memberOf)
        {
          rootDict.Add("FOLLOWEDSITES", ResourcesHelper.GetValue("SelectFileDialog_FollowedSites"));
        }
      }

      // With no entry at all, the user gets a message that no SharePoint drives were found instead
      // of an empty tree.
      if (rootDict.Count == 0)
      {
        throw new MessageException(ResourcesHelper.GetValue("SelectFileDialog_NoSharePointDrivesWereFoundForTheCurrentUser_"));
      }

      return rootDict;
    }

    /// <summary>
    /// Children of SUBROOT: subsites of the root site keyed "sites/{id}" and drives keyed by their
    /// bare id. The key form decides the route: "sites/..." keys go to the site branch of
    /// GetFolderAndFileListAsync, and bare ids fall to the drives/ branch. Dictionary.Add throws
    /// ArgumentException if the same key appears twice.
    /// </summary>
    private async Task<Dictionary<string, string>> GetSharepointRootSubitems(System.Threading.CancellationToken cancellationToken)
    {
      var rootDict = new Dictionary<string, string>();

      {
        // Sites
        var uriRootSubSites = $"https://graph.microsoft.com/v1.0/sites/root/sites";

        var resultJsonRootSubSites = await (new MicrosoftGraphHelper()).GetAllGraphData(_microsoftGraphConnectionInfo, uriRootSubSites, cancellationToken);

        var subsitesValue = resultJsonRootSubSites["value"];
        if (subsitesValue != null && subsitesValue.HasValues)
        {
          foreach (var rootPath in subsitesValue)
          {
            var site = (JObject)rootPath;

            var id = "sites/" + site.Value<string>("id");
            var displayName = site.Value<string>("displayName");

            rootDict.Add(id, displayName);
          }
        }
      }

      // Drives
      {
        var uriRootDrives = $"https://graph.microsoft.com/v1.0/drives";
        var resultJsonRootDrives = await (new MicrosoftGraphHelper()).GetAllGraphData(_microsoftGraphConnectionInfo, uriRootDrives, cancellationToken);

        var drivesValue = resultJsonRootDrives["value"];
        if (drivesValue != null && drivesValue.HasValues)
        {
          foreach (JObject drive in drivesValue)
          {
            var driveValue = (JToken)drive;

            var id = driveValue.Value<string>("id");
            var name = driveValue.Value<string>("name");

            // Drives without an id are skipped because the id is the dictionary key; a missing
            // name only leaves the header empty.
            if (!string.IsNullOrEmpty(id))
            {
              rootDict.Add(id, name);
            }
          }
        }
      }

      return rootDict;
    }

    /// <summary>
    /// Runs in two stages: collect the ids of the user's memberships, then request each group's
    /// root site one by one. Groups whose request throws are left out. Results are keyed
    /// "sites/{siteId}", so expanding them lists that site's drives and subsites.
    /// </summary>
    private async Task<Dictionary<string, string>> GetSharepointGroupItems(System.Threading.CancellationToken cancellationToken)
    {
      var groupDict = new Dictionary<string, string>();

      var uriMeMemberOf = $"https://graph.microsoft.com/v1.0/me/memberOf";
      var resultJsonMembersOf = await (new MicrosoftGraphHelper()).GetAllGraphData(_microsoftGraphConnectionInfo, uriMeMemberOf, cancellationToken);

      var memberOfValue = resultJsonMembersOf["value"];
      var groupIds = new List<string>();
      foreach (var entry in memberOfValue)
      {
        var groupEntry = (JObject)entry;
        var groupId = groupEntry.Value<string>("id");

        if (!string.IsNullOrEmpty(groupId))
        {
          groupIds.Add(groupId);
        }
      }

      foreach (var groupId in groupIds)
      {
        try
        {
          var groupUri = $"https://graph.microsoft.com/v1.0/groups/{groupId}/sites/root";
          var groupJson = (JToken)await (new MicrosoftGraphHelper()).GetGraphData(_microsoftGraphConnectionInfo, groupUri, cancellationToken);
          var groupValue = groupJson;

          var displayName = groupValue.Value<string>("displayName");
          var id = groupValue.Value<string>("id");

          if (!string.IsNullOrEmpty(displayName) && !string.IsNullOrEmpty(id))
          {
            groupDict.Add("sites/" + id, displayName);
          }
        }
        catch (Exception ex)
        {
          // uri for group without sharepoint site (Teams)
        }
      }

      return groupDict;
    }

    /// <summary>
    /// Followed sites are keyed "sites/{id}" like group sites, so they expand through the same site
    /// path.
    /// </summary>
    private async Task<Dictionary<string, string>> GetSharepointFollowedSites(System.Threading.CancellationToken cancellationToken)
    {
      var followedSites = new Dictionary<string, string>();

      var uriMeMemberOf = $"https://graph.microsoft.com/v1.0/me/followedSites";
      var resultJsonMembersOf = await (new MicrosoftGraphHelper()).GetAllGraphData(_microsoftGraphConnectionInfo, uriMeMemberOf, cancellationToken);
      var memberOfValue = resultJsonMembersOf["value"];

      foreach (var entry in memberOfValue)
      {
        var siteEntry = (JObject)entry;
        followedSites.Add("sites/" + siteEntry.Value<string>("id"), siteEntry.Value<string>("displayName"));
      }

      return followedSites;
    }

    /// <summary>
    /// Plain suffix match on the name, e.g. with {"xlsx","csv"} "Report.csv" matches ".csv". The
    /// comparison is case-sensitive, so "REPORT.CSV" would not match.
    /// </summary>
    private bool CheckDataType(string fileName)
    {
      if (_dataTypes == null)
      {
        return true;
      }

      for (var i = 0; i < _dataTypes.Length; i++)
      {
        if (fileName.EndsWith("." + _dataTypes[i]))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Turns one level of JSON into tree nodes. Files that pass CheckDataType become leaves, and
    /// containers get an Expanded handler plus a placeholder child. File and folder nodes keep
    /// their JObject in Tag, which OnOKButtonClick and FillTreeViewItemChildren read later.
    /// </summary>
    private async Task<List<ItemsControl>> CreateTreeViewItem(string identifier, System.Threading.CancellationToken cancellationToken)
    {
      var items = new List<ItemsControl>();

      if (_fileSourceType == MicrosoftGraphDatasourceType.MicrosoftOneDrive)
      {
        var jsonObject = (JObject)JsonConvert.DeserializeObject(await GetFolderAndFileListAsync(identifier, cancellationToken));
        foreach (JObject entry in jsonObject["value"])
        {
          // Files failing the extension filter and entries that are neither file nor folder are
          // dropped from the OneDrive listing.
          if (entry["file"] != null && CheckDataType(entry["name"].ToString()))
          {
            items.Add(new TreeViewItem { Header = ((JToken)entry).SelectToken("name"), Tag = entry });
          }
          else if (entry["folder"] != null)
          {
            var newItem = new TreeViewItem { Header = ((JToken)entry).SelectToken("name"), Tag = entry };
            items.Add(newItem);

            newItem.Expanded += Item_Expanded;

            // A header-less child marks "not loaded yet" and makes the expander arrow appear;
            // Item_Expanded and ExpandTreeViewItemAsync both look for exactly this single
            // placeholder.
            newItem.Items.Add(new TreeViewItem());
          }
        }
      }
      else if (_fileSourceType == MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary)
      {
        var json = (JToken)JsonConvert.DeserializeObject(await GetFolderAndFileListAsync(identifier, cancellationToken));
        var jsonArray = json.Value<JToken>("value");
        // Serialized dictionaries have no "value" property, so its absence means virtual entries
        // rather than a Graph listing.
        if (jsonArray == null)  // root level
        {
          foreach (var item in json)
          {
            var jsonProperty = (JProperty)item;
            // The header shows the display name while Tag keeps the key string (e.g. "GROUPS",
            // "sites/{id}" or a drive id), which FillTreeViewItemChildren turns into the next
            // path.
            var newItem = new TreeViewItem { Header = jsonProperty.Value, Tag = jsonProperty.Name };
            items.Add(newItem);

            newItem.Expanded += Item_Expanded;

            newItem.Items.Add(new TreeViewItem());

          }
        }
        else
        {
          // level > 0
          foreach (JObject entry in jsonArray)
          {
            if (entry["file"] != null && CheckDataType(entry["name"].ToString()))
            {
              items.Add(new TreeViewItem { Header = ((JToken)entry).SelectToken("name"), Tag = entry });
            }
            else if (entry["folder"] != null || entry["driveType"] != null)
            {
              var newItem = new TreeViewItem { Header = ((JToken)entry).SelectToken("name"), Tag = entry };
              items.Add(newItem);

              newItem.Expanded += Item_Expanded;

              newItem.Items.Add(new TreeViewItem());
            }
            else if (identifier.StartsWith("sites/") && entry["file"] == null && entry["id"] != null)
            {
              // Subsites are tagged with a "sites/{id}" key so expanding them uses the site branch.
              var newItem = new TreeViewItem { Header = entry.Value<string>("displayName") ?? entry.Value<string>("name"), Tag = "sites/" + entry.Value<string>("id") };
              items.Add(newItem);

              newItem.Expanded += Item_Expanded;

              newItem.Items.Add(new TreeViewItem());
            }
          }
        }
      }
      else
      {
        throw new MessageException(ResourcesHelper.GetValue("_General_UnknownFileSourceType") + _fileSourceType.ToString());

      }
      return items;
    }

    /// <summary>
    /// Async void event handler. It sets the title by source type, then loads the root through
    /// TaskRunner, which shows the loading text and supplies the cancellation token; TryRunAsync
    /// reports exceptions.
    /// </summary>
    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
      Title = _fileSourceType == MicrosoftGraphDatasourceType.MicrosoftOneDrive ? ResourcesHelper.GetValue("_General_AddOneDriveResource") :
        _fileSourceType == MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary ? ResourcesHelper.GetValue("SearchBoxDialog_AddSharePointResource") : ResourcesHelper.GetValue("SelectFileDialog_SelectFile");

      await this.TryRunAsync(async () =>
      {
        (await TaskRunner.RunOnCurrentThreadAsync(this, ResourcesHelper.GetValue("_General_LoadingFileStructure_"), async cancellationToken =>
        {
          var items = await CreateTreeViewItem("root", cancellationToken);

          // Sorts by visible header text, using culture-aware string comparison.
          items.Sort((a, b) => ((TreeViewItem)a).Header.ToString().CompareTo(((TreeViewItem)b).Header.ToString()));

          foreach (var item in items)
          {
            // SHARED_WITH_YOU is moved to the front after sorting, so it is listed first whatever
            // its label.
            if (((FrameworkElement)item).Tag.ToString() == "SHARED_WITH_YOU")
            {
              // first entry 
              MainTreeView.Items.Insert(0, item);
            }
            else
            {
              MainTreeView.Items.Add(item);
            }
          }

          // Navigate to initial file path if provided
          if (!string.IsNullOrEmpty(_initialFilePath))
          {
            // Runs inside the same task so it sees the filled root and shares its cancellation
            // token.
            await NavigateToInitialPathAsync(cancellationToken);
          }
        })).Handle(null);
      });
    }

    /// <summary>
    /// TreeViewItem.Expanded bubbles, so ancestors' handlers also run with themselves as sender;
    /// the placeholder test turns those repeat calls into no-ops.
    /// </summary>
    private async void Item_Expanded(object sender, RoutedEventArgs e)
    {
      var currentItem = (TreeViewItem)sender;
      if (currentItem.Items.Count == 1 && ((TreeViewItem)currentItem.Items[0]).Header == null)
      {
        // Clearing before the await removes the placeholder, so a second expand during loading
        // does not start another load.
        currentItem.Items.Clear();
        (await TaskRunner.RunOnCurrentThreadAsync(this, ResourcesHelper.GetValue("_General_LoadingFileStructure_"), async cancellationToken =>
        {
          await FillTreeViewItemChildren(currentItem, cancellationToken);
        })).Handle(() => { });
      }
    }

    /// <summary>
    /// Maps a node's Tag to the path GetFolderAndFileListAsync expects. Tag is dynamic, so a string
    /// key and a JObject take different branches, and JObject members are looked up at run time,
    /// yielding null when missing.
    /// </summary>
    private async Task FillTreeViewItemChildren(TreeViewItem item, System.Threading.CancellationToken cancellationToken)
    {
      dynamic entry = item.Tag;
      string uri;
      if (_fileSourceType == MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary)
      {
        switch (entry)
        {
          case string stringEntry:
            if (stringEntry == "SHARED_WITH_YOU")
            {
              uri = "me/drive/sharedWithMe?allowexternal=true";
            }
            else if (stringEntry.Equals("GROUPS") || stringEntry.Equals("FOLLOWEDSITES") || stringEntry.Equals("SUBROOT"))
            {
              uri = stringEntry;
            }
            else
            {
              // "sites/{id}" becomes "sites/{id}/root/children" for the site branch; a bare drive
              // id becomes "{driveId}/root/children" for the drives branch.
              uri = $"{stringEntry}/root/children";
            }

            break;
          default:
            if (entry.parentReference != null)
            {
              // Items inside a drive are listed through their own drive id and item id.
              uri = $"{entry.parentReference.driveId}/items/{entry.id.ToString()}/children";
            }
            else if (entry.remoteItem != null)
            {
              // Shared items have no parentReference of their own, so their drive and id are taken
              // from remoteItem.
              var remoteItem = entry.remoteItem;
              var driveId = remoteItem.parentReference.driveId;
              var itemId = remoteItem.id;
              uri = $"{driveId.ToString()}/items/{itemId.ToString()}/children?allowexternal=true";
            }
            else
            {
              // Entries with neither property, such as drive objects, are treated as a drive whose
              // root is listed.
              uri = $"{entry.id.ToString()}/root/children";
            }
            break;
        }
      }
      else
      {
        // OneDrive folders are listed by item id, which GetFolderAndFileListAsync inserts into
        // items/{id}/children.
        uri = (string)entry.id.ToString();
      }
      foreach (var child in await CreateTreeViewItem(uri, cancellationToken))
      {
        item.Items.Add(child);
      }
    }

    /// <summary>
    /// Picks a start node, then walks the folder segments, matching child headers without regard to
    /// case and expanding each match. It stops at the first segment with no match, leaving the tree
    /// expanded that far. Example: "/drives/D1/root:/Reports/Q1/f.xlsx" gives drive "D1" and
    /// segments ["Reports","Q1"].
    /// </summary>
    private async Task NavigateToInitialPathAsync(System.Threading.CancellationToken cancellationToken)
    {
      var folderSegments = GetFolderSegmentsFromPath(_initialFilePath);

      // Determine which tree nodes to expand based on source type
      ItemsControl startNode = MainTreeView;

      if (_fileSourceType == MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary)
      {
        var driveId = GetDriveIdFromPath(_initialFilePath);
        // For SharePoint, the drive id in the path decides where the walk starts; without one,
        // paths with folders start under SHARED_WITH_YOU.
        if (!string.IsNullOrEmpty(driveId))
        {
          // Search for the drive node in the tree (it may be a direct root item or under SHARED_WITH_YOU)
          var driveItem = await FindDriveItemInTreeAsync(driveId, cancellationToken);
          if (driveItem != null)
          {
            await ExpandTreeViewItemAsync(driveItem, cancellationToken);
            startNode = driveItem;
          }
          else
          {
            // Drive not found at top level — expand SHARED_WITH_YOU and search there
            var sharedWithYouItem = await TryExpandSharedWithYouAsync(cancellationToken);
            if (sharedWithYouItem != null)
            {
              startNode = sharedWithYouItem;
            }
          }
        }
        else if (folderSegments.Count > 0)
        {
          // Personal OneDrive path (me/drive/...) — expand SHARED_WITH_YOU
          var sharedWithYouItem = await TryExpandSharedWithYouAsync(cancellationToken);
          if (sharedWithYouItem != null)
          {
            startNode = sharedWithYouItem;
          }
        }

        // After finding the drive, navigate to the folder path within it
        if (folderSegments.Count == 0)
        {
          // A path with no folders points at a file in the drive root, so expanding the drive is
          // enough.
          return; // It's the drive root folder itself
        }
      }
      else if (folderSegments.Count == 0)
      {
        return; // OneDrive root folder
      }

      // Navigate to the folder within the drive
      var currentNode = startNode;
      foreach (var segment in folderSegments)
      {
        TreeViewItem matchingItem = null;
        foreach (var child in currentNode.Items)
        {
          // Headers may be JTokens, so they are compared through their string form.
          if (child is TreeViewItem tvi && string.Equals(tvi.Header?.ToString(), segment, StringComparison.OrdinalIgnoreCase))
          {
            matchingItem = tvi;
            break;
          }
        }

        if (matchingItem == null)
        {
          // Unmatched segments end the walk without an error.
          break;
        }

        await ExpandTreeViewItemAsync(matchingItem, cancellationToken);
        currentNode = matchingItem;
      }
    }

    /// <summary>
    /// Finds the top-level SHARED_WITH_YOU node by its Tag and expands it; returns null when the
    /// user has no such node.
    /// </summary>
    private async Task<TreeViewItem> TryExpandSharedWithYouAsync(System.Threading.CancellationToken cancellationToken)
    {
      var sharedWithYouItem = MainTreeView.Items.OfType<TreeViewItem>()
        .FirstOrDefault(i => ((FrameworkElement)i).Tag?.ToString() == "SHARED_WITH_YOU");

      if (sharedWithYouItem != null)
      {
        await ExpandTreeViewItemAsync(sharedWithYouItem, cancellationToken);
      }

      return sharedWithYouItem;
    }

    /// <summary>
    /// Uses the same placeholder test as Item_Expanded but awaits the load, so callers can read the
    /// children right away. Setting IsExpanded afterwards raises Expanded, which then finds no
    /// placeholder and does nothing.
    /// </summary>
    private async Task ExpandTreeViewItemAsync(TreeViewItem item, System.Threading.CancellationToken cancellationToken)
    {
      if (item.Items.Count == 1 && item.Items[0] is TreeViewItem dummy && dummy.Header == null)
      {
        item.Items.Clear();
        await FillTreeViewItemChildren(item, cancellationToken);
      }
      item.IsExpanded = true;
    }

    /// <summary>
    /// Expands every top-level node except SHARED_WITH_YOU and checks its children for the drive
    /// id, either as a string tag or a JObject id. It goes one level deeper only under "sites/"
    /// children. Each expansion can trigger Graph requests, and matched or not, these nodes stay
    /// expanded.
    /// </summary>
    private async Task<TreeViewItem> FindDriveItemInTreeAsync(string driveId, System.Threading.CancellationToken cancellationToken)
    {
      // Search recursively through the tree for the drive node
      foreach (var rootItem in MainTreeView.Items.OfType<TreeViewItem>())
      {
        if (((FrameworkElement)rootItem).Tag?.ToString() == "SHARED_WITH_YOU")
        {
          continue; // Will be matched via path navigation instead
        }

        await ExpandTreeViewItemAsync(rootItem, cancellationToken);
        foreach (var child in rootItem.Items.OfType<TreeViewItem>())
        {
          // Check if this child is a drive entry matching our driveId
          if (((FrameworkElement)child).Tag is string tagStr && tagStr == driveId)
          {
            return child;
          }
          if (((FrameworkElement)child).Tag is JObject jTag && jTag.Value<string>("id") == driveId)
          {
            return child;
          }

          // Also check for browsable entities (sites) and expand them to find drives
          if (((FrameworkElement)child).Tag is string browsableTag && browsableTag.StartsWith("sites/"))
          {
            await ExpandTreeViewItemAsync(child, cancellationToken);
            foreach (var driveChild in child.Items.OfType<TreeViewItem>())
            {
              if (((FrameworkElement)driveChild).Tag is JObject driveJTag && driveJTag.Value<string>("id") == driveId)
              {
                return driveChild;
              }
            }
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Takes the text between "/drives/" (matched without regard to case) and the next slash, e.g.
    /// "/drives/D1/root:/a.xlsx" gives "D1". Without the marker or a following slash the result is
    /// null.
    /// </summary>
    private static string GetDriveIdFromPath(string path)
    {
      if (string.IsNullOrEmpty(path))
      {
        return null;
      }

      var driveIndex = path.IndexOf("/drives/", StringComparison.OrdinalIgnoreCase);
      if (driveIndex < 0)
      {
        return null;
      }

      var driveIdStart = driveIndex + "/drives/".Length;
      var driveIdEnd = path.IndexOf('/', driveIdStart);
      if (driveIdEnd < 0)
      {
        return null;
      }

      return path.Substring(driveIdStart, driveIdEnd - driveIdStart);
    }

    /// <summary>
    /// Splits what follows "root:" on slashes, drops empty parts, unescapes each, and removes the
    /// last part as the file name. For example, "/drive/root:/My%20Docs/a.xlsx" gives ["My Docs"].
    /// Without "root:" the list is empty.
    /// </summary>
    private static List<string> GetFolderSegmentsFromPath(string path)
    {
      if (string.IsNullOrEmpty(path))
      {
        return new List<string>();
      }

      var rootMarker = path.IndexOf("root:", StringComparison.OrdinalIgnoreCase);
      if (rootMarker < 0)
      {
        return new List<string>();
      }

      var folderPath = path.Substring(rootMarker + "root:".Length);
      var segments = folderPath.Split(new[] { '/' }, StringSplitOptions.None)
        .Where(s => !string.IsNullOrEmpty(s))
        .Select(Uri.UnescapeDataString)
        .ToList();

      // Exclude the last segment (the file name itself)
      if (segments.Count > 0)
      {
        segments.RemoveAt(segments.Count - 1);
      }

      return segments;
    }

    /// <summary>
    /// Validates the selection before closing. Nodes with string tags (virtual entries, sites) and
    /// containers are rejected. When the call comes from a double-click the message is suppressed,
    /// so double-clicking a folder only toggles it.
    /// </summary>
    private void OnOKButtonClick(object sender, RoutedEventArgs e)
    {
      this.TryRun(() =>
      {
        if (!(MainTreeView.SelectedItem is TreeViewItem selected))
        {
          MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SelectFileDialog_PleaseFirstSelectAFileElementForFurtherProcessing_"));
          return;
        }

        if (!(selected.Tag is JObject tag))
        {
          // Only a real button click shows the error; MouseButtonEventArgs marks the double-click
          // path.
          if (e.GetType() != typeof(MouseButtonEventArgs))
          {
            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_PleaseSelectAFile_"));
          }
          return;
        }

        if (IsFile(tag, out var displayName, out var fileIdentifier))
        {

          DisplayName = displayName;

          if (_fileSourceType == MicrosoftGraphDatasourceType.MicrosoftSharepointLibrary)
          {
            // Items with a parentReference are identified by their path alone.
            if (tag["parentReference"] != null
                && tag.SelectToken("name") is JValue jValue)
            {
              FileIdentifier = fileIdentifier;
            }
            else
            {

              // Other SharePoint items, such as shared ones, get the remote drive id appended,
              // e.g. "{itemId}:{driveId}".
              FileIdentifier = fileIdentifier + ":" + tag.Value<JObject>("remoteItem").Value<JObject>("parentReference").Value<string>("driveId");
            }
          }
          else
          {
            FileIdentifier = fileIdentifier;
          }

        }
        else
        {
          if (e.GetType() != typeof(MouseButtonEventArgs))
          {
            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_PleaseSelectAFile_"));
          }
          return;
        }

        // Setting DialogResult closes a window shown with ShowDialog and returns true to the
        // caller.
        DialogResult = true;
      });
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
      // Returns false to the caller, leaving DisplayName and FileIdentifier unset by this dialog.
      DialogResult = false;
    }

    private void MainTreeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // Passes the mouse event args so OnOKButtonClick can tell a double-click from a button
      // press.
      OnOKButtonClick(null, e);
    }
  }
}
