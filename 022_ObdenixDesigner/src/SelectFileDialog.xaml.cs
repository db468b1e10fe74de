/*
 * Shows a modal WPF dialog in which the user browses Dropbox, Google Drive, Google spreadsheets,
 * OneDrive or SharePoint as a lazily loaded tree and picks one file. OnLoaded has
 * CreateTreeViewItem list the "root" level through GetFolderAndFileListAsync, which returns raw
 * JSON, and turns each entry into a TreeViewItem whose Tag keeps either the JSON entry or a string
 * token. Containers get a header-less placeholder child; expanding one runs Item_Expanded, which
 * removes it and has FillTreeViewItemChildren derive the next identifier from the Tag and repeat
 * the listing. For SharePoint the upper levels are synthetic token-to-name maps built by the
 * GetSharepoint helpers. On OK or double-click, IsFile turns the selected entry into DisplayName
 * and FileIdentifier, an optional reload interval is checked, and DialogResult is set for the
 * caller.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Network.Http;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix.Localization;

namespace Obdenix.Designer
{
    public partial class SelectFileDialog : ObdenixWindow
    {
        public const int DefaultReloadInterval = 90;
        /// <summary>
        /// _token is sent as a bearer credential for Dropbox, OneDrive and SharePoint, but for both
        /// Google sources it is a refresh token that CreateTreeViewItem exchanges for an access
        /// token on every listing; the apiKey constructors store their key here and are the only
        /// ones that set _username.
        /// </summary>
        private readonly string _token, _username;
        /// <summary>
        /// Set once in the constructor; every listing, parsing and identifier method branches on
        /// it, and a value none of them handles raises MessageException.
        /// </summary>
        private readonly FileSourceType _fileSourceType;
        /// <summary>
        /// Extensions without the leading dot, checked by CheckDataType; null turns filtering off
        /// so every file is listed.
        /// </summary>
        private readonly string[] _dataTypes;

        /// <summary>
        /// Read by the caller after DialogResult is true. Its form depends on the source: a Dropbox
        /// display path, a Google file id, a OneDrive or SharePoint "parentPath/name" or item id,
        /// and for SharePoint entries reached through remoteItem the id followed by ":" and the
        /// drive id.
        /// </summary>
        internal string FileIdentifier { get; set; }

        internal string DisplayName { get; set; }

        /// <summary>
        /// A negative value hides the reload panel and skips validation on OK; otherwise
        /// OnOKButtonClick replaces it with the parsed text box value, which is then 0 or at least
        /// 2.
        /// </summary>
        internal int ReloadInterval { get; set; }

        /// <summary>
        /// Used when a reload interval should be offered. The default of -1 keeps
        /// ReloadIntervalPanel hidden; 0 or more shows it prefilled with that number. _dataTypes
        /// stays null here, so no extension filter applies.
        /// </summary>
        internal SelectFileDialog(string token, FileSourceType fileSourceType, int reloadInterval = -1)
        {
            InitializeComponent();

            _token = token;
            _fileSourceType = fileSourceType;
            ReloadInterval = reloadInterval;

            if (reloadInterval >= 0)
            {
                ReloadIntervalPanel.Visibility = Visibility.Visible;
                ReloadIntervalTextBox.Text = reloadInterval.ToString();
            }
        }

        /// <summary>
        /// ReloadInterval keeps its default of 0, so OnOKButtonClick still parses
        /// ReloadIntervalTextBox even though this constructor does not make its panel visible; a
        /// blank box is read as "0" and is accepted.
        /// </summary>
        internal SelectFileDialog(string token, FileSourceType fileSourceType, string[] dataTypes)
        {
            InitializeComponent();

            _token = token;
            _fileSourceType = fileSourceType;
            _dataTypes = dataTypes;
        }

        /// <summary>
        /// Both arguments are checked before InitializeComponent, so a missing value throws
        /// ArgumentNullException before any UI is built; an empty string is rejected the same way
        /// as null.
        /// </summary>
        internal SelectFileDialog(string apiKey, string username, FileSourceType fileSourceType, string[] dataTypes)
        {
            if (apiKey.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(apiKey));
            }

            if (username.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(username));
            }

            InitializeComponent();

            _token = apiKey;
            _username = username;
            _fileSourceType = fileSourceType;
            _dataTypes = dataTypes;
        }

        /// <summary>
        /// Passes null data types, so every file is listed.
        /// </summary>
        internal SelectFileDialog(string apiKey, string username, FileSourceType fileSourceType) : this(apiKey, username, fileSourceType, null)
        {
        }

        /// <summary>
        /// Turns a selected JSON entry into a display name and identifier, returning false with
        /// both outs set to empty strings when the entry is a folder. Called from OnOKButtonClick
        /// with the selected item's JObject Tag; an unhandled source type throws MessageException.
        /// </summary>
        private bool IsFile(JObject entry, out string displayName, out string fileIdentifier)
        {
            switch (_fileSourceType)
            {
                case FileSourceType.Dropbox:
                {
                    // This source type can also contain folders:
                    if (entry.GetValue(".tag").ToString() != "file")
                    {
                        displayName = string.Empty;
                        fileIdentifier = string.Empty;
                        return false;
                    }

                    // The display path serves as both name and identifier, so the user sees the
                    // full path, for example "/Reports/sales.csv".
                    displayName = entry.GetValue("path_display").ToString();
                    fileIdentifier = entry.GetValue("path_display").ToString();
                    return true;
                }

                case FileSourceType.GoogleDrive:
                {
                    // This source type can also contain folders:
                    if (entry.GetValue("mimeType").ToString() == "application/vnd.google-apps.folder")
                    {
                        displayName = string.Empty;
                        fileIdentifier = string.Empty;
                        return false;
                    }

                    // Google entries show their name but are identified by the file id that the
                    // Drive API addresses files by.
                    displayName = entry.GetValue("name").ToString();
                    fileIdentifier = entry.GetValue("id").ToString();
                    return true;
                }

                case FileSourceType.GoogleSpreadsheet:
                {
                    // This source type can also contain folders:
                    if (entry.GetValue("mimeType").ToString() == "application/vnd.google-apps.folder")
                    {
                        displayName = string.Empty;
                        fileIdentifier = string.Empty;
                        return false;
                    }

                    // Same rule as GoogleDrive; the listing query already limits this source to
                    // spreadsheets and folders.
                    displayName = entry.GetValue("name").ToString();
                    fileIdentifier = entry.GetValue("id").ToString();
                    return true;
                }

                // Graph driveItems mark folders with a "folder" facet, so its mere presence
                // decides the case.
                case FileSourceType.OneDrive:
                case FileSourceType.SharePoint:
                {
                    // This source type can also contain folders:
                    if (entry["folder"] != null)
                    {
                        displayName = string.Empty;
                        fileIdentifier = string.Empty;
                        return false;
                    }

                    displayName = entry.SelectToken("name").ToString();
                    // With a parentReference the identifier is the parent path plus the name, e.g.
                    // path "/drive/root:/Docs" and name "a.csv" give "/drive/root:/Docs/a.csv";
                    // otherwise the Graph item id is used. OnOKButtonClick repeats this test to
                    // decide whether a drive id is appended.
                    if (entry["parentReference"] != null && entry.SelectToken("name") is JValue sPath)
                    {
                        fileIdentifier = entry["parentReference"].SelectToken("path") + "/" + sPath.Value;
                    }
                    else
                    {
                        fileIdentifier = entry.SelectToken("id").ToString();
                    }
                    return true;
                }

                default: throw new MessageException(ResourcesHelper.GetValue("_General_UnknownFileSourceType") + _fileSourceType.ToString());
            }
        }

        /// <summary>
        /// Returns the raw JSON for one tree level identified by path, where "root" marks the top
        /// level for every source. A non-success status of the main request raises
        /// MessageException. For SharePoint the synthetic levels return a serialized token-to-name
        /// map instead of a Graph response.
        /// </summary>
        private async Task<string> GetFolderAndFileListAsync(string token, string path, CancellationToken cancellationToken)
        {
            HttpResponseMessage response;

            if (_fileSourceType == FileSourceType.Dropbox)
            {
                // Dropbox addresses its root folder by the empty path, not by a name.
                if (path == "root") path = string.Empty;

                // Build query.
                using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, new Uri("https://api.dropboxapi.com/2/files/list_folder"));

                // recursive false asks only for direct children, matching the tree, which fetches
                // one level per expansion.
                using (StringContent content = new StringContent("{\"path\":\"" + path + "\",\"recursive\":false}", System.Text.Encoding.UTF8, "application/json"))
                {
                    request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + token);
                    request.Content = content;

                    // Send the request / get the response.
                    response = await HttpClientSingleton.Instance.SendAsync(request, cancellationToken).ConfigureAwait(false);
                    // The body is read inside this block, before the response is disposed.
                    using (response)
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            throw new MessageException(ResourcesHelper.GetValue("SelectFileDialog_ServerReturnedStatus_0_1_", response.StatusCode.ToString(), response.ReasonPhrase));
                        }

                        return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    }
                }
            }
            else if (_fileSourceType == FileSourceType.GoogleDrive)
            {
                // The identifier is a folder id; at the top level it is "root", which the Drive
                // API accepts as an alias for the user's root folder.
                string url = $"https://www.googleapis.com/drive/v3/files?q='{path}'+in+parents";

                using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Add("Authorization", "Bearer " + token);
                response = await HttpClientSingleton.Instance.SendAsync(request).ConfigureAwait(false);
                // The body is read to a string before disposal, so afterwards only the status code
                // is consulted.
                string result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                response?.Dispose();
                if (!response.IsSuccessStatusCode)
                {
                    throw new MessageException("server returned: " + response.StatusCode.ToString());
                }

                return result;
            }
            else if (_fileSourceType == FileSourceType.GoogleSpreadsheet)
            {
                // The extra mimeType clause limits results to spreadsheets and folders, which is
                // why CreateTreeViewItem applies no extension filter to this source.
                string url = $"https://www.googleapis.com/drive/v3/files?q='{path}'+in+parents and" +
                             $" (mimeType='application/vnd.google-apps.spreadsheet' or mimeType='application/vnd.google-apps.folder')";

                using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
                request.Headers.Add("Authorization", "Bearer " + token);
                response = await HttpClientSingleton.Instance.SendAsync(request).ConfigureAwait(false);
                string result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                response?.Dispose();
                if (!response.IsSuccessStatusCode)
                {
                    throw new MessageException("server returned: " + response.StatusCode.ToString());
                }

                return result;
            }
            else if (_fileSourceType == FileSourceType.OneDrive)
            {
                var apiString = string.Empty;
                // Any identifier other than "root" is treated as a OneDrive item id whose children
                // are listed.
                if (path == "root")
                {
                    apiString = "https://graph.microsoft.com/v1.0/me/drive/root/children";
                }
                else
                {
                    apiString = "https://graph.microsoft.com/v1.0/me/drive/items/" + path + "/children";
                }

                using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, apiString);
                request.Headers.Add("Authorization", "Bearer " + token);
                response = await HttpClientSingleton.Instance.SendAsync(request).ConfigureAwait(false);

                string result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                response?.Dispose();

                if (!response.IsSuccessStatusCode)
                {
                    throw new MessageException(ResourcesHelper.GetValue("_General_ServerReturned_0_", response.StatusCode.ToString()));
                }

                return result;
            }
            else if (_fileSourceType == FileSourceType.SharePoint)
            {
                var apiString = string.Empty;
                // Stays null unless the "sites/" branch succeeds in fetching subsites; the merge
                // at the end runs only when it is set.
                string subsitesJson = null;

                // The synthetic tokens "root", "SUBROOT", "GROUPS" and "FOLLOWEDSITES" are
                // answered from the helper methods as a JSON object mapping each child token to
                // its display name; "me/drive" and "sites/" paths and all remaining identifiers
                // become Graph requests.
                if (path == "root")
                {
                    // JToken.FromObject turns the Dictionary into a JSON object whose property
                    // names are the tokens, which CreateTreeViewItem reads back as properties.
                    return JToken.FromObject(await GetSharepointRootItems(token, cancellationToken).ConfigureAwait(false)).ToString();
                }
                else if (path.StartsWith("me/drive"))
                {
                    apiString = "https://graph.microsoft.com/v1.0/" + path;
                }
                else if (path.StartsWith("sites/"))
                {
                    // Expects a path like "sites/{id}/root/children" as built by
                    // FillTreeViewItemChildren; removing the suffix gives "sites/{id}", so
                    // "sites/abc/root/children" requests "sites/abc/sites" on the Graph v1.0
                    // endpoint. A path without "/root/children" makes LastIndexOf return -1 and
                    // Remove throw.
                    string url = "https://graph.microsoft.com/v1.0/" + path.Remove(path.LastIndexOf("/root/children")) + "/sites";

                    // Add subsites to the response
                    using (HttpRequestMessage subsiteRequest = new HttpRequestMessage(HttpMethod.Get, url))
                    {
                        subsiteRequest.Headers.Add("Authorization", "Bearer " + token);
                        using (HttpResponseMessage subsiteResponse = await HttpClientSingleton.Instance.SendAsync(subsiteRequest, cancellationToken).ConfigureAwait(false))
                        {
                            string subsiteContent = await subsiteResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                            // A failed subsite request is not an error; the site's drives are
                            // still listed, only without subsites.
                            if (subsiteResponse.IsSuccessStatusCode)
                            {
                                subsitesJson = subsiteContent;
                            }
                            // Instead of the site's root children, the main request lists the
                            // site's drives, e.g. "sites/abc/drives".
                            apiString = "https://graph.microsoft.com/v1.0/" + path.Remove(path.LastIndexOf("/root/children")) + "/drives";
                        }
                    }
                }
                else if (path.Equals("SUBROOT"))
                {
                    return JToken.FromObject(await GetSharepointRootSubitems(token, cancellationToken).ConfigureAwait(false)).ToString();
                }
                else if (path.Equals("GROUPS"))
                {
                    return JToken.FromObject(await GetSharepointGroupItems(token, cancellationToken).ConfigureAwait(false)).ToString();
                }
                else if (path.Equals("FOLLOWEDSITES"))
                {
                    return JToken.FromObject(await GetSharepointFollowedSites(token, cancellationToken).ConfigureAwait(false)).ToString();
                }
                else
                {
                    // Remaining identifiers are drive-relative, such as
                    // "{driveId}/items/{itemId}/children" or "{driveId}/root/children", and are
                    // requested under "drives/".
                    apiString = "https://graph.microsoft.com/v1.0/drives/" + path;
                }

                using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, apiString);
                request.Headers.Add("Authorization", "Bearer " + token);
                response = await HttpClientSingleton.Instance.SendAsync(request, cancellationToken).ConfigureAwait(false);

                string result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                response?.Dispose();

                if (!response.IsSuccessStatusCode)
                {
                    throw new MessageException(ResourcesHelper.GetValue("_General_ServerReturned_0_", response.StatusCode.ToString()));
                }

                // Without subsites the Graph response is passed through unchanged.
                if (subsitesJson == null)
                {
                    return result;
                }

                // Merge together to retrieve root drive list plus subsites
                JObject rez = JObject.Parse(result);
                // Each subsite object is appended to the drive response's value array; these
                // objects lack driveType, which CreateTreeViewItem uses to tag them "sites/{id}".
                JToken subsites = JObject.Parse(subsitesJson)["value"];
                foreach (JToken site in subsites)
                {
                    (rez["value"] as JArray).Add(site);
                }

                return rez.ToString();
            }
            else
            {
                throw new MessageException(ResourcesHelper.GetValue("_General_UnknownFileSourceType") + _fileSourceType.ToString());
            }
        }

        /// <summary>
        /// Builds the top SharePoint level as a token-to-name map. "SUBROOT" is added in both
        /// outcomes of the root-site request, named after the root site or a localized fallback;
        /// "SHARED_WITH_YOU", "GROUPS" and "FOLLOWEDSITES" appear only when their lists are
        /// non-empty. The group and followed-site helpers run in full here just to count results,
        /// and run again when their node is expanded.
        /// </summary>
        private async Task<Dictionary<string, string>> GetSharepointRootItems(string token, CancellationToken cancellationToken)
        {
            Dictionary<string, string> items = new Dictionary<string, string>();

            // Use the display name of the root site as header
            string subsiteRoot = "https://graph.microsoft.com/v1.0/sites/root";
            HttpRequestMessage rootRequest = new HttpRequestMessage(HttpMethod.Get, subsiteRoot);
            using (rootRequest)
            {
                rootRequest.Headers.Add("Authorization", "Bearer " + token);
                using (HttpResponseMessage rootResponse = await HttpClientSingleton.Instance.SendAsync(rootRequest).ConfigureAwait(false))
                {
                    if (rootResponse.IsSuccessStatusCode)
                    {
                        string rootDisplayName = JObject.Parse(await rootResponse.Content.ReadAsStringAsync().ConfigureAwait(false)).Value<string>("displayName");
                        items.Add("SUBROOT", rootDisplayName);
                    }
                    else
                    {
                        items.Add("SUBROOT", ResourcesHelper.GetValue("SelectFileDialog_SharePoint_Root"));
                    }
                }

                string sharedDriveFilesUrl = "https://graph.microsoft.com/v1.0/me/drive/sharedWithMe?allowexternal=true";
                HttpRequestMessage sharedDriveFilesRequest = new HttpRequestMessage(HttpMethod.Get, sharedDriveFilesUrl);
                using (sharedDriveFilesRequest)
                {
                    sharedDriveFilesRequest.Headers.Add("Authorization", "Bearer " + token);
                    using (HttpResponseMessage sharedDriveFilesResponse = await HttpClientSingleton.Instance.SendAsync(sharedDriveFilesRequest).ConfigureAwait(false))
                    {
                        JObject sharedLibDocs = JObject.Parse(await sharedDriveFilesResponse.Content.ReadAsStringAsync().ConfigureAwait(false));
                        // Only the presence of at least one shared item is tested here; the list
                        // itself is fetched again with allowexternal when "SHARED_WITH_YOU" is
                        // expanded.
                        if (sharedLibDocs["value"].HasValues)
                        {
                            // Use special token to load "shared with you" content
                            items.Add("SHARED_WITH_YOU", ResourcesHelper.GetValue("SelectFileDialog_SharedWithYou"));
                        }

                        if ((await GetSharepointGroupItems(token, cancellationToken).ConfigureAwait(false)).Count > 0)
                        {
                            items.Add("GROUPS", ResourcesHelper.GetValue("SelectFileDialog_Groups"));
                        }

                        if ((await GetSharepointFollowedSites(token, cancellationToken).ConfigureAwait(false)).Count > 0)
                        {
                            items.Add("FOLLOWEDSITES", ResourcesHelper.GetValue("SelectFileDialog_FollowedSites"));
                        }

                        if (items.Count == 0)
                        {
                            throw new MessageException(ResourcesHelper.GetValue("SelectFileDialog_NoSharePointDrivesWereFoundForTheCurrentUser_"));
                        }

                        // Return a special structure
                        return items;
                    }
                }
            }
        }

        /// <summary>
        /// Lists the children of the "SUBROOT" node: subsites of the root site keyed "sites/{id}"
        /// and drives keyed by their bare drive id. FillTreeViewItemChildren appends
        /// "/root/children" to either key, so "sites/x" is listed as a site with its drives and
        /// subsites, while a drive id "d1" becomes "drives/d1/root/children". Dictionary.Add throws
        /// on a duplicate key.
        /// </summary>
        private async Task<Dictionary<string, string>> GetSharepointRootSubitems(string token, CancellationToken cancellationToken)
        {
            Dictionary<string, string> rootDict = new Dictionary<string, string>();

            // Get sites
            string subsiteUrl = "https://graph.microsoft.com/v1.0/sites/root/sites";
            HttpRequestMessage subsiteRequest = new HttpRequestMessage(HttpMethod.Get, subsiteUrl);
            using (subsiteRequest)
            {
                subsiteRequest.Headers.Add("Authorization", "Bearer " + token);
                using (HttpResponseMessage subsiteResponse = await HttpClientSingleton.Instance.SendAsync(subsiteRequest).ConfigureAwait(false))
                {
                    // A failed subsite request only drops the subsites; the drive list below is
                    // still loaded.
                    if (subsiteResponse.IsSuccessStatusCode)
                    {
                        string rootSiteMembers = await subsiteResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

                        JToken sites = JObject.Parse(rootSiteMembers)["value"];
                        foreach (JObject site in sites)
                        {
                            // Compose into the appropriate API path string (without the root prefix)
                            string siteId = "sites/" + site.Value<string>("id");
                            string siteName = site.Value<string>("displayName");

                            rootDict.Add(siteId, siteName);
                        }
                    }
                }

                // Load drives for the root site
                string mainLibDrivesUrl = "https://graph.microsoft.com/v1.0/drives";
                HttpRequestMessage mainLibDrivesRequest = new HttpRequestMessage(HttpMethod.Get, mainLibDrivesUrl);
                using (mainLibDrivesRequest)
                {
                    mainLibDrivesRequest.Headers.Add("Authorization", "Bearer " + token);
                    using (HttpResponseMessage mainLibDrivesResponse = await HttpClientSingleton.Instance.SendAsync(mainLibDrivesRequest).ConfigureAwait(false))
                    {
                        string mainLibDriveMembers = await mainLibDrivesResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                        // Parsed dynamically; each drive is read back as a JObject, and entries
                        // without an id are skipped.
                        dynamic json = JsonConvert.DeserializeObject(mainLibDriveMembers);
                        foreach (dynamic drive in json["value"])
                        {
                            JObject driveEntry = drive;
                            var driveId = driveEntry.Value<string>("id");
                            var driveName = driveEntry.Value<string>("name");

                            if (!string.IsNullOrEmpty(driveId))
                            {
                                rootDict.Add(driveId, driveName);
                            }
                        }

                        return rootDict;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the user's group memberships to their SharePoint root sites. Every non-empty id
        /// from me/memberOf is collected first, then each group's root site is requested in turn;
        /// groups whose request fails are left out, and the rest are keyed "sites/{siteId}" with
        /// the site's display name.
        /// </summary>
        private async Task<Dictionary<string, string>> GetSharepointGroupItems(string token, CancellationToken cancellationToken)
        {
            Dictionary<string, string> groupDict = new Dictionary<string, string>();

            var url = "https://graph.microsoft.com/v1.0/me/memberOf";
            HttpRequestMessage groupRequest = new HttpRequestMessage(HttpMethod.Get, url);
            using (groupRequest)
            {
                groupRequest.Headers.Add("Authorization", "Bearer " + token);
                using (HttpResponseMessage groupResponse = await HttpClientSingleton.Instance.SendAsync(groupRequest, cancellationToken).ConfigureAwait(false))
                {
                    var full = await groupResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                    JToken groupMembers = JObject.Parse(full)["value"];
                    List<string> ids = new List<string>();
                    foreach (JToken group in groupMembers)
                    {
                        string groupId = ((JObject)group).Value<string>("id");
                        if (!string.IsNullOrEmpty(groupId))
                        {
                            ids.Add(groupId);
                        }
                    }

                    foreach (string id in ids)
                    {
                        string groupNameUrl = "https://graph.microsoft.com/v1.0/groups/" + id + "/sites/root";
                        using (HttpRequestMessage groupRootSiteRequest = new HttpRequestMessage(HttpMethod.Get, groupNameUrl))
                        {
                            groupRootSiteRequest.Headers.Add("Authorization", "Bearer " + token);
                            using (HttpResponseMessage nameResponse = await HttpClientSingleton.Instance.SendAsync(groupRootSiteRequest).ConfigureAwait(false))
                            {
                                if (nameResponse.IsSuccessStatusCode)
                                {
                                    var json = await nameResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                                    var groupName = JObject.Parse(json).Value<string>("displayName");
                                    var rootSiteId = JObject.Parse(json).Value<string>("id");
                                    // The "sites/" prefix makes FillTreeViewItemChildren produce
                                    // "sites/{id}/root/children", which GetFolderAndFileListAsync
                                    // lists as the site's drives plus subsites.
                                    groupDict.Add("sites/" + rootSiteId, groupName);
                                }
                            }
                        }
                    }
                    return groupDict;
                }
            }
        }

        /// <summary>
        /// Maps each followed site to "sites/{id}" and its display name, the same key format used
        /// for groups and subsites, so they expand the same way.
        /// </summary>
        private async Task<Dictionary<string, string>> GetSharepointFollowedSites(string token, CancellationToken cancellationToken)
        {
            Dictionary<string, string> followedSites = new Dictionary<string, string>();

            var url = "https://graph.microsoft.com/v1.0/me/followedSites";
            HttpRequestMessage followedSitesRequest = new HttpRequestMessage(HttpMethod.Get, url);
            using (followedSitesRequest)
            {
                followedSitesRequest.Headers.Add("Authorization", "Bearer " + token);
                using (HttpResponseMessage followedSitesResponse = await HttpClientSingleton.Instance.SendAsync(followedSitesRequest, cancellationToken).ConfigureAwait(false))
                {
                    string full = await followedSitesResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                    JToken values = JObject.Parse(full)["value"];
                    foreach (JObject result in values)
                    {
                        followedSites.Add("sites/" + result.Value<string>("id"), result.Value<string>("displayName"));
                    }
                    return followedSites;
                }
            }
        }

        /// <summary>
        /// Returns true when no filter is set or the name ends with "." plus one of the extensions;
        /// EndsWith here is case-sensitive, so with {"csv"} "a.csv" passes and "a.CSV" does not.
        /// </summary>
        private bool CheckDataType(string fileName)
        {
            if (_dataTypes == null) return true;
            foreach (string dataType in _dataTypes)
            {
                if (fileName.EndsWith("." + dataType)) return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the tree items for one level. Files become leaf items; folders and other
        /// containers get an Expanded handler and a single header-less placeholder child, which
        /// makes WPF show an expander and which Item_Expanded recognizes as not loaded yet. Each
        /// Tag keeps the source JSON entry or, for synthetic SharePoint levels and subsites, a
        /// string token that FillTreeViewItemChildren and OnOKButtonClick read later.
        /// </summary>
        private async Task<List<ItemsControl>> CreateTreeViewItem(string token, string identifier, CancellationToken cancellationToken)
        {
            List<ItemsControl> items = new List<ItemsControl>();

            if (_fileSourceType == FileSourceType.Dropbox)
            {
                // Dropbox answers with an "entries" array; when it is absent MessageException
                // reports that nothing was found.
                dynamic entries = JsonConvert.DeserializeObject(await this.GetFolderAndFileListAsync(token, identifier, cancellationToken));

                if (entries.entries == null)
                {
                    throw new MessageException(ResourcesHelper.GetValue("_General_NoEntriesFound"));
                }

                foreach (var entry in entries.entries)
                {
                    // The ".tag" field separates files, which pass through the extension filter,
                    // from folders, which are always shown; entries with any other tag are
                    // dropped.
                    if (entry[".tag"] == "file")
                    {
                        if (CheckDataType(entry.name.ToString()))
                        {
                            items.Add(new TreeViewItem() { Header = entry.name, Tag = entry });
                        }
                    }
                    else if (entry[".tag"] == "folder")
                    {
                        TreeViewItem item = new TreeViewItem() { Header = entry.name, Tag = entry };
                        items.Add(item);
                        item.Expanded += Item_Expanded;
                        item.Items.Add(new TreeViewItem());
                    }
                }
            }
            else if (_fileSourceType == FileSourceType.GoogleDrive)
            {
                // The stored refresh token is exchanged for an access token on each call, so every
                // expansion makes an extra token request; the exchange itself runs with
                // CancellationToken.None.
                var accessToken = await new GoogleHelper().GetAccessTokenFromRefreshToken(token, CancellationToken.None);
                dynamic entries = JsonConvert.DeserializeObject(await this.GetFolderAndFileListAsync(accessToken, identifier, cancellationToken));

                if (entries.files == null)
                {
                    throw new MessageException(ResourcesHelper.GetValue("_General_NoEntriesFound"));
                }

                foreach (var entry in entries.files)
                {
                    // Google marks folders by mimeType only, so everything else counts as a file
                    // and goes through the extension filter.
                    if (entry.mimeType == "application/vnd.google-apps.folder")
                    {
                        TreeViewItem item = new TreeViewItem() { Header = entry.name, Tag = entry };
                        items.Add(item);
                        item.Expanded += Item_Expanded;
                        item.Items.Add(new TreeViewItem());
                    }
                    else if (CheckDataType(entry.name.ToString()))
                    {
                        items.Add(new TreeViewItem() { Header = entry.name, Tag = entry });
                    }
                }
            }
            else if (_fileSourceType == FileSourceType.GoogleSpreadsheet)
            {
                var accessToken = await new GoogleHelper().GetAccessTokenFromRefreshToken(token, CancellationToken.None);
                dynamic entries = JsonConvert.DeserializeObject(await this.GetFolderAndFileListAsync(accessToken, identifier, cancellationToken));

                if (entries.files == null)
                {
                    throw new MessageException(ResourcesHelper.GetValue("_General_NoEntriesFound"));
                }

                foreach (var entry in entries.files)
                {
                    if (entry.mimeType == "application/vnd.google-apps.folder")
                    {
                        TreeViewItem item = new TreeViewItem() { Header = entry.name, Tag = entry };
                        items.Add(item);
                        item.Expanded += Item_Expanded;
                        item.Items.Add(new TreeViewItem());
                    }
                    else
                    {
                        // No CheckDataType call here: the query in GetFolderAndFileListAsync
                        // returns only spreadsheets besides folders.
                        items.Add(new TreeViewItem() { Header = entry.name, Tag = entry });
                    }
                }
            }
            else if (_fileSourceType == FileSourceType.OneDrive || _fileSourceType == FileSourceType.SharePoint)
            {
                // Both Graph sources share this parsing; for SharePoint the JSON may be a
                // token-to-name map instead of a Graph response.
                JObject entries = JObject.Parse(await this.GetFolderAndFileListAsync(token, identifier, cancellationToken));

                // The synthetic SharePoint levels are token-to-name maps; each key becomes a string Tag.
                if (_fileSourceType == FileSourceType.SharePoint &&
                    (identifier == "root" || identifier == "SUBROOT" || identifier == "GROUPS" || identifier == "FOLLOWEDSITES"))
                {
                    foreach (JProperty property in entries.Properties())
                    {
                        TreeViewItem item = new TreeViewItem() { Header = property.Value.ToString(), Tag = property.Name };
                        items.Add(item);
                        item.Expanded += Item_Expanded;
                        item.Items.Add(new TreeViewItem());
                    }
                    return items;
                }

                // Real Graph listings carry their items in a "value" array; a response without it
                // is reported as having no entries.
                if (entries["value"] is not JArray values)
                {
                    throw new MessageException(ResourcesHelper.GetValue("_General_NoEntriesFound"));
                }

                foreach (JToken value in values)
                {
                    if (value is not JObject entry) continue;
                    // Merged subsites carry only displayName, so it is used when name is missing.
                    string name = entry.Value<string>("name") ?? entry.Value<string>("displayName") ?? string.Empty;

                    // Items shared with the user carry their file facet under remoteItem, so both
                    // places are checked before treating the entry as a container.
                    if (entry["file"] == null && entry["remoteItem"]?["file"] == null)
                    {
                        // Folders, drives and sites load their children when expanded. Subsites merged
                        // into a site's drive list are tagged "sites/{id}" so they are listed as sites.
                        object tag = identifier.StartsWith("sites/") && entry["driveType"] == null ? "sites/" + entry.Value<string>("id") : entry;
                        TreeViewItem item = new TreeViewItem() { Header = name, Tag = tag };
                        items.Add(item);
                        item.Expanded += Item_Expanded;
                        item.Items.Add(new TreeViewItem());
                    }
                    else if (CheckDataType(name))
                    {
                        items.Add(new TreeViewItem() { Header = name, Tag = entry });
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
        /// Fills the top level of the tree: the "root" listing is sorted by header text and added
        /// in that order, except the "SHARED_WITH_YOU" node, which is inserted at index 0 so it
        /// stays first.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            await this.TryRunAsync(async () =>
            {
                await TaskRunner
                    .RunOnCurrentThreadAsync(this, ResourcesHelper.GetValue("_General_LoadingFileStructure_"), async (cancellationToken) =>
                    {
                        List<ItemsControl> list = await this.CreateTreeViewItem(_token, "root", cancellationToken);

                        // Headers are compared with string.CompareTo, a culture-aware comparison.
                        list.Sort((a, b) =>
                        {
                            string headerA, headerB;

                            headerA = a is TreeViewItem ? ((TreeViewItem)a).Header.ToString() : ((Control)a).Name;
                            headerB = b is TreeViewItem ? ((TreeViewItem)b).Header.ToString() : ((Control)b).Name;

                            return headerA.CompareTo(headerB);
                        });
                        foreach (var entry in list)
                        {
                            // For JObject tags ToString yields JSON text, so only the string token
                            // can match.
                            if (entry.Tag.ToString() == "SHARED_WITH_YOU")
                            {
                                MainTreeView.Items.Insert(0, entry);
                            }
                            else
                            {
                                MainTreeView.Items.Add(entry);
                            }
                        }
                    })
                    .Handle(null);
            });
        }

        /// <summary>
        /// Loads an item's children on its first expansion. Expanded is a bubbling routed event, so
        /// expanding a nested item also runs its ancestors' handlers with sender set to the
        /// ancestor; the placeholder test (one child with a null Header) lets only unloaded items
        /// load.
        /// </summary>
        private async void Item_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem currentItem = (TreeViewItem)sender;
            if (currentItem.Items.Count == 1 && ((TreeViewItem)currentItem.Items[0]).Header == null)
            {
                // The placeholder is removed before loading, so a failed load leaves the item
                // without children and later expansions do not load again.
                currentItem.Items.Clear();

                await TaskRunner
                    .RunOnCurrentThreadAsync(this, ResourcesHelper.GetValue("_General_LoadingFileStructure_"), async (cancellationToken) =>
                    {
                        await this.FillTreeViewItemChildren(currentItem, cancellationToken);
                    })
                    .Handle(() => { });
            }
        }
        /// <summary>
        /// Derives the listing identifier for the next level from the item's Tag, then appends what
        /// CreateTreeViewItem returns for it. Dropbox uses the lower-case path, Google and OneDrive
        /// the item id, and SharePoint one of several drive- or site-relative paths that
        /// GetFolderAndFileListAsync knows how to request.
        /// </summary>
        private async Task FillTreeViewItemChildren(TreeViewItem item, CancellationToken cancellationToken)
        {
            dynamic tag = item.Tag;
            string identifier;
            if (_fileSourceType == FileSourceType.Dropbox)
            {
                // Dropbox folders are listed by path_lower, while IsFile reports path_display.
                identifier = (string)tag.path_lower.ToString();
            }
            else if (_fileSourceType == FileSourceType.SharePoint)
            {
                // String tags are synthetic tokens or site keys: "SHARED_WITH_YOU" maps to the
                // shared-with-me listing, the three level tokens pass through unchanged, and
                // anything else, such as "sites/abc" or a drive id "d1", gets "/root/children"
                // appended.
                if (item.Tag is string header)
                {
                    if (header == "SHARED_WITH_YOU")
                    {
                        identifier = "me/drive/sharedWithMe?allowexternal=true";
                    }
                    else if (header.Equals("GROUPS") || header.Equals("FOLLOWEDSITES") || header.Equals("SUBROOT"))
                    {
                        identifier = header;
                    }
                    else
                    {
                        identifier = header + "/root/children";
                    }
                }
                // Is this item a driveitem or an item from the UI?
                else if (tag.parentReference != null)
                {
                    // A driveItem with a parentReference opens as "{driveId}/items/{id}/children",
                    // e.g. drive "d1" and id "i9" give "d1/items/i9/children", which is requested
                    // under "drives/".
                    string template = "{0}/items/{1}/children";
                    var drive = tag.parentReference.driveId;
                    var parent = tag.id.ToString();
                    identifier = string.Format(template, drive, parent);
                }
                else if (tag.remoteItem != null)
                {
                    // Shared items are resolved through remoteItem, taking the drive and id from
                    // the owner's side and keeping allowexternal.
                    string template = "{0}/items/{1}/children?allowexternal=true";
                    var drive = tag.remoteItem.parentReference.driveId.ToString();
                    var parent = tag.remoteItem.id.ToString();
                    identifier = string.Format(template, drive, parent);
                }
                else
                {
                    // Entries without either reference, such as drives in a site's drive list, are
                    // opened at their root: id "d1" gives "d1/root/children".
                    string template = "{0}/root/children";

                    // Format differently - this is a subsite
                    identifier = string.Format(template, tag.id.ToString());
                }
            }
            else
            {
                // Google folders and OneDrive items are listed by their id.
                identifier = (string)tag.id.ToString();
            }

            // The new children go into the item whose placeholder Item_Expanded cleared.
            ItemsControl[] newItems = (await this.CreateTreeViewItem(_token, identifier, cancellationToken)).ToArray();
            foreach (ItemsControl newItem in newItems)
            {
                item.Items.Add(newItem);
            }
        }

        /// <summary>
        /// Accepts the selection and closes the dialog with DialogResult true, or shows an error
        /// and keeps it open. Only items whose Tag is a JObject and that IsFile accepts count as
        /// files, so folders and synthetic SharePoint nodes with string tags fall into the error
        /// branch.
        /// </summary>
        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (MainTreeView.SelectedItem is not TreeViewItem item)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SelectFileDialog_PleaseFirstSelectAFileElementForFurtherProcessing_"));
                    return;
                }

                JObject entry = item.Tag as JObject;
                if (entry != null && this.IsFile(entry, out string displayName, out string fileIdentifier))
                {
                    this.DisplayName = displayName;
                    // SharePoint identifiers take two forms, decided by the same test IsFile used:
                    // a path-based identifier is stored as is, and an id-based one gets ":" and
                    // the drive id from remoteItem.parentReference appended, e.g. "i9" and drive
                    // "d1" give "i9:d1". The second form requires those remoteItem fields on the
                    // entry.
                    if (_fileSourceType == FileSourceType.SharePoint)
                    {
                        // Differentiation between personal and online use
                        if (entry["parentReference"] != null && entry.SelectToken("name") is JValue)
                        {
                            FileIdentifier = fileIdentifier;
                        }
                        else
                        {
                            FileIdentifier = fileIdentifier + ":" + entry.Value<JObject>("remoteItem").Value<JObject>("parentReference").Value<string>("driveId");
                        }
                    }
                    else
                    {
                        FileIdentifier = fileIdentifier;
                    }
                }
                else
                {
                    // A double-click arrives with MouseButtonEventArgs; for it the message is
                    // suppressed, so double-clicking a folder shows no error.
                    if (e.GetType() != typeof(MouseButtonEventArgs))
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_PleaseSelectAFile_"));
                    }
                    return;
                }

                // Validation applies whenever ReloadInterval is not negative: a blank box counts
                // as 0, non-numbers are rejected, and any value other than 0 must be at least 2.
                // So "" gives 0 and "5" gives 5, while "1" and "-3" are rejected.
                if (ReloadInterval >= 0)
                {
                    int interval;
                    if (!int.TryParse(ReloadIntervalTextBox.Text.IsNullOrWhiteSpace() ? "0" : ReloadIntervalTextBox.Text, out interval))
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_ReloadIntervalIsNotValid_"));
                        return;
                    }
                    if (interval != 0 && interval < 2)
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_ReloadIntervalMustNotBeLessThan2Seconds_"));
                        return;
                    }
                    ReloadInterval = interval;
                }

                // In a window shown with ShowDialog, setting DialogResult closes it and makes
                // ShowDialog return this value.
                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with false, leaving FileIdentifier and DisplayName unset by this
            // dialog.
            DialogResult = false;
        }

        private void MainTreeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Reuses the OK logic with a null sender; passing the mouse arguments is what
            // suppresses the "please select a file" error in OnOKButtonClick.
            this.OnOKButtonClick(null, e);
        }
    }
}
