/*
 * Builds preview tables and selection lists for SharePoint lists and document libraries through
 * MicrosoftGraphHelper, writing each result back onto the element. GetSharepointSites fills the
 * site choices, GetSharepointLists then needs SelectedSiteID, and GetSharepointListsColumns and
 * GetPreviewDataAsync need both SelectedSiteID and SelectedListID. The preview fetches list items,
 * column metadata and site users, creates typed columns from the metadata, adds library columns
 * for libraries, then fills one row per item and adds string columns for fields the metadata
 * lacked. Lookup fields fold into their base column, and person or group lookups can be resolved
 * to user entries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers
{
    internal class MicrosoftSharepointListElementInfoHelper : ElementInfoHelper<MicrosoftSharepointListElementInfo>
    {
        public MicrosoftGraphConnectionInfo Connection { get; set; }

        internal MicrosoftSharepointListElementInfoHelper(MicrosoftSharepointListElementInfo elementInfo, MicrosoftGraphConnectionInfo connection) : base(elementInfo)
        {
            // Rejects a null connection at construction; every Graph call below passes Connection
            // on unchecked.
            this.Connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
        {
            var previewData = new ElementInfoPreviewData();

            previewData.HideQueryLabel = this.HideQueryLabel;

            // Decides both the fetch mode passed to GetSharepointListData and whether the library
            // columns are added and filled.
            var isLibrary = ElementInfo.MicrosoftSharepointListType == MicrosoftSharepointListType.SharepointLibrary;

            var dataTable = new DataTable();


            var data = await new MicrosoftGraphHelper().GetSharepointListData(Connection, ElementInfo.SelectedSiteID, ElementInfo.SelectedListID, ElementInfo.IsAscendingOrder, ElementInfo.SortColumnName, ElementInfo.MaxItems.ToInt32(), isLibrary, cancellationToken).ConfigureAwait(false);

            // Get metadata and information about site users
            var columns = await new MicrosoftGraphHelper().GetSharepointListColumnsMetadata(Connection, ElementInfo.SelectedSiteID, ElementInfo.SelectedListID, cancellationToken).ConfigureAwait(false);
            var users = await new MicrosoftGraphHelper().GetSharepointSiteUserData(Connection, ElementInfo.SelectedSiteID, cancellationToken).ConfigureAwait(false);

            // When the user request returns nothing or has no value array, person or group lookups
            // keep their raw id.
            var isUserQueryPossible = users?["value"] != null;

            // pagination within graph api is ascending so we need to revert it
            if (ElementInfo.IsAscendingOrder == false && ElementInfo.SortColumnName?.Equals("id", StringComparison.OrdinalIgnoreCase) == true)
            {
                // Only a descending sort on id, matched without regard to case, is reversed here;
                // items arriving with ids 1, 2, 3 end up as 3, 2, 1. Other descending sorts are
                // left as returned.
                var list = data["value"]?.ToObject<List<JObject>>();
                if (list != null)
                {
                    list.Reverse();

                    data["value"] = JArray.FromObject(list);
                }
            }

            // Maps each metadata column name to whether it is a person or group column; the row
            // loop uses it to decide which LookupId values may be resolved against site users.
            var hackedLookupColumns = new Dictionary<string, bool>();

            // The id column always comes first, ahead of the metadata columns.
            dataTable.Columns.Add("id", typeof(string));

            foreach (var column in columns["value"].Children())
            {
                if (MicrosoftSharepointListHelper.IsSystemField(column))
                {
                    continue;
                }

                var name = column["name"].ToString();

                // Only the first metadata entry for a name is used, so repeated names in the
                // metadata add no second column.
                if (hackedLookupColumns.ContainsKey(name) == false)
                {
                    var isHackedLookupColumn = false;

                    if (column["personOrGroup"] != null)
                    {
                        isHackedLookupColumn = true;
                    }

                    hackedLookupColumns.Add(name, isHackedLookupColumn);

                    var itemType = MicrosoftSharepointListHelper.GetColumnType(column);

                    dataTable.Columns.Add(name, itemType);
                }
            }

            if (isLibrary)
            {
                // Library columns are added only when metadata did not already supply a column of
                // that name.
                foreach (var fix in MicrosoftSharepointListHelper.LibraryFolderColumns)
                {
                    if (!dataTable.Columns.Contains(fix.Key))
                    {
                        dataTable.Columns.Add(fix.Key, fix.Value);
                    }
                }
            }

            foreach (var item in data["value"].Children())
            {
                var row = dataTable.NewRow();

                if (isLibrary)
                {
                    // Library values are set before the item's fields, so a field with the same
                    // name overwrites them.
                    foreach (var fix in MicrosoftSharepointListHelper.LibraryFolderColumns)
                    {
                        row[fix.Key] = MicrosoftSharepointListHelper.GetLibraryFolderValue(item, fix.Key);
                    }
                }

                // Each property of the item's fields object is a candidate cell; annotation and
                // system properties are skipped.
                foreach (var property in item["fields"].Children<JProperty>())
                {
                    if (property.Name.StartsWith("@odata"))
                    {
                        continue;
                    }

                    if (MicrosoftSharepointListHelper.IsSystemField(property))
                    {
                        continue;
                    }

                    // A lookup field such as AuthorLookupId is stored under its base name Author,
                    // creating a string column when metadata had none.
                    if (property.Name.EndsWith("LookupId"))
                    {
                        var lookupableElement = property.Name.Replace("LookupId", "");
                        if (!dataTable.Columns.Contains(lookupableElement))
                        {
                            dataTable.Columns.Add(lookupableElement, typeof(string));
                        }

                        var lookupId = property.Value.ToString();

                        // The id is resolved only for a metadata column marked as person or group
                        // while user data is available; every other case stores the raw lookup id.
                        if (hackedLookupColumns.TryGetValue(lookupableElement, out var isHackedLookupColumn))
                        {
                            if (isHackedLookupColumn && isUserQueryPossible)
                            {
                                // With TranslateLookup the matching user's Title is shown; a
                                // missing user or Title falls back to the id.
                                if (ElementInfo.TranslateLookup)
                                {
                                    var user = users["value"].Children().FirstOrDefault(u => u["id"].ToString() == lookupId);
                                    row[lookupableElement] = user == null
                                        ? lookupId
                                        : user["fields"]?["Title"]?.ToString() ?? lookupId;
                                }
                                else
                                {
                                    // Without TranslateLookup the matching user's whole fields
                                    // object is written as JSON text, again falling back to the
                                    // id.
                                    var user = users["value"].Children().FirstOrDefault(u => u["id"].ToString() == lookupId);
                                    row[lookupableElement] = user == null
                                        ? lookupId
                                        : user["fields"]?.ToString() ?? lookupId;
                                }
                            }
                            else
                            {
                                row[lookupableElement] = lookupId;
                            }
                        }
                        else
                        {
                            row[lookupableElement] = lookupId;
                        }
                    }
                    else
                    {
                        // A field missing from metadata gets a string column the first time it is
                        // seen; rows that lack such a field leave the cell as DBNull.
                        if (!dataTable.Columns.Contains(property.Name))
                        {
                            dataTable.Columns.Add(property.Name, typeof(string));
                        }

                        row[property.Name] = property.Value.ToString();
                    }
                }

                dataTable.Rows.Add(row);
            }

            // The finished table replaces LastPreviewData before UpdatePreviewData(true) is
            // called.
            previewData.DataTable = dataTable;
            this.LastPreviewData = previewData;

            this.UpdatePreviewData(true);
        }

        public async Task GetSharepointSites(CancellationToken cancellationToken)
        {
            try
            {
                // Any failure, including the personal-site request, is reported through the single
                // MessageException below.
                var data = await new MicrosoftGraphHelper().GetSharepointSites(Connection, cancellationToken).ConfigureAwait(false);

                var sites = new List<MicrosoftSharepointSiteInfo>();

                foreach (var item in data["value"].Children())
                {
                    var site = new MicrosoftSharepointSiteInfo
                    {
                        Id = item["id"].ToString(),
                        DisplayName = item["displayName"].ToString(),
                    };

                    sites.Add(site);
                }

                // fetch OneDrive as well
                {
                    // The personal site is read from its name property rather than displayName and
                    // is sorted in with the other sites.
                    var oneDrive = await new MicrosoftGraphHelper().GetPersonalSharepointSite(Connection, cancellationToken).ConfigureAwait(false);

                    var site = new MicrosoftSharepointSiteInfo
                    {
                        Id = oneDrive["id"].ToString(),
                        DisplayName = oneDrive["name"].ToString(),
                    };

                    sites.Add(site);
                }

                // Sorting ignores case, and because OrderBy is stable, names differing only in
                // case keep their fetch order.
                var sortedSites = sites.OrderBy(x => x.DisplayName, StringComparer.OrdinalIgnoreCase).ToList();

                var microsoftSharepointSiteInfoCollection = new MicrosoftSharepointSiteInfoCollection();

                foreach (var site in sortedSites)
                {
                    microsoftSharepointSiteInfoCollection.Add(site);
                }

                // The collection is replaced only after the full sorted list is built.
                ElementInfo.MicrosoftSharepointSiteInfoCollection = microsoftSharepointSiteInfoCollection;
            }
            catch (Exception ex)
            {
                var sb = new StringBuilder();

                sb.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                sb.AppendLine();
                sb.AppendLine(ex.Message);

                throw new MessageException(sb.ToString());
            }
        }

        public async Task GetSharepointLists(CancellationToken cancellationToken)
        {
            try
            {
                var data = await new MicrosoftGraphHelper().GetSharepointLists(Connection, ElementInfo.SelectedSiteID, cancellationToken).ConfigureAwait(false);

                var lists = new List<MicrosoftSharepointListInfo>();

                foreach (var item in data["value"].Children())
                {
                    // Entries without a list template are skipped before the type check.
                    var listTemplateSlug = item["list"]?["template"]?.ToString();

                    if (string.IsNullOrEmpty(listTemplateSlug))
                    {
                        continue;
                    }

                    // Only the genericList template counts as a list; any other non-empty template
                    // is treated as a library, so each entry matches exactly one of the two types.
                    var isList = listTemplateSlug.Equals("genericList", StringComparison.OrdinalIgnoreCase);

                    if ((ElementInfo.MicrosoftSharepointListType == MicrosoftSharepointListType.SharepointList && isList) ||
                        (ElementInfo.MicrosoftSharepointListType == MicrosoftSharepointListType.SharepointLibrary && !isList))
                    {
                        var list = new MicrosoftSharepointListInfo
                        {
                            Id = item["id"].ToString(),
                            DisplayName = item["displayName"].ToString(),
                        };

                        lists.Add(list);
                    }
                }

                var sortedLists = lists.OrderBy(x => x.DisplayName, StringComparer.OrdinalIgnoreCase).ToList();

                var microsoftSharepointListInfoCollection = new MicrosoftSharepointListInfoCollection();

                foreach (var list in sortedLists)
                {
                    microsoftSharepointListInfoCollection.Add(list);
                }

                ElementInfo.MicrosoftSharepointListInfoCollection = microsoftSharepointListInfoCollection;
            }
            catch (Exception ex)
            {
                var sb = new StringBuilder();

                sb.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                sb.AppendLine();
                sb.AppendLine(ex.Message);

                throw new MessageException(sb.ToString());
            }
        }

        /// <summary>
        /// This method has no catch, so Graph errors reach the caller unwrapped. The result starts
        /// with id, then keeps metadata order, dropping system fields, empty names and repeats.
        /// </summary>
        public async Task GetSharepointListsColumns(CancellationToken cancellationToken)
        {
            var columnsList = new List<string>();
            columnsList.Add("id");

            var columns = await new MicrosoftGraphHelper().GetSharepointListColumnsMetadata(Connection, ElementInfo.SelectedSiteID, ElementInfo.SelectedListID, cancellationToken).ConfigureAwait(false);

            foreach (var column in columns["value"].Children())
            {
                if (MicrosoftSharepointListHelper.IsSystemField(column))

                {
                    continue;
                }

                var name = column["name"]?.ToString();

                if (string.IsNullOrEmpty(name) == false && !columnsList.Contains(name))
                {
                    columnsList.Add(name);
                }
            }

            ElementInfo.MicrosoftSharepointListColumns = columnsList;
        }

        /// <summary>
        /// Virtual so a subclass may show the query label; here it is always hidden.
        /// </summary>
        public virtual bool HideQueryLabel { get { return true; } }
    }
}
