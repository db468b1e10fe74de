#nullable enable

using System.Net.Http;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;
using System.Threading.Tasks;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Represents the <see cref="ListElement"/> for retrieving data of Microsoft sharepoint list.
    /// </summary>
    public class MicrosoftSharepointListElement : ReloadableListElement
    {
        #region (=== Properties ===)

        /// <inheritdoc cref="DataElement.Connection"/>
        public new MicrosoftGraphConnection? Connection
        {
            get { return base.Connection as MicrosoftGraphConnection; }
        }

        /// <summary>
        /// Gets or sets the selected site ID.
        /// </summary>
        public string? SelectedSiteID { get; set; }

        /// <summary>
        /// Gets or sets the selected list ID.
        /// </summary>
        public string? SelectedListID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the lookup ids should be resolved (true) or not (false).
        /// </summary>
        public bool TranslateLookup { get; set; }

        /// <summary>
        /// Gets or sets the column name to sort the items.
        /// </summary>
        public string? SortColumnName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the sorting order is in ascending (true) or descending (false) order.
        /// </summary>
        public bool IsAscendingOrder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether it's a library (true) or list (false).
        /// </summary>
        public bool IsLibrary { get; set; }

        #endregion

        #region (=== Overrides ===)

        /// <inheritdoc cref="DataElement.ReloadOverrideAsync(Guid?)"/>
        protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
        {
            try
            {
                // The list items, site users and column metadata are fetched one after another,
                // and any failure is logged by the catch below.
                var data = await new MicrosoftGraphHelper().GetSharepointListData(Connection, SelectedSiteID, SelectedListID, IsAscendingOrder, SortColumnName, MaxItems, IsLibrary);
                var users = await new MicrosoftGraphHelper().GetSharepointSiteUserData(Connection, SelectedSiteID).ConfigureAwait(false);
                var columns = await new MicrosoftGraphHelper().GetSharepointListColumnsMetadata(Connection, SelectedSiteID, SelectedListID).ConfigureAwait(false);

                // Without a users "value" array, lookup columns keep their raw ids instead of
                // being translated.
                bool usersLoad = users?["value"] != null;
                var collection = new ObjectElementCollection();

                // If the library is in descending order
                if (!IsAscendingOrder && string.Equals(SortColumnName, "id", StringComparison.OrdinalIgnoreCase))
                {
                    // Items are reversed locally only when sorting by "id" in descending order,
                    // which assumes the helper returned them in ascending id order.
                    var items = data["value"]?.ToObject<List<JObject>>();
                    if (items != null)
                    {
                        items.Reverse();
                        data["value"] = JArray.FromObject(items);
                    }
                }

                // Maps each non-system column name to whether it is a person or group column. The
                // first occurrence of a duplicate name wins.
                var userFields = new Dictionary<string, bool>();
                foreach (var col in columns["value"].Children())
                {
                    if (!MicrosoftSharepointListHelper.IsSystemField(col))
                    {
                        var name = col["name"].ToString();
                        if (!userFields.ContainsKey(name))
                        {
                            var isUserType = false;
                            if (col["personOrGroup"] != null)
                            {
                                isUserType = true;
                            }
                            userFields.Add(name, isUserType);
                        }
                    }
                }

                foreach (var message in data["value"].Children())
                {
                    var item = new ObjectElement();

                    foreach (var column in Columns)
                    {
                        // Folder columns of a library are taken from the helper instead of from
                        // "fields".
                        if (IsLibrary && MicrosoftSharepointListHelper.IsLibraryFolderColumn(column.Name))
                        {
                            item.Add(column.CreateProperty(MicrosoftSharepointListHelper.GetLibraryFolderValue(message, column.Name)));
                        }
                        else
                        {
                            // A message without "fields" throws here and ends the whole reload
                            // through the catch.
                            var value = message["fields"][column.Name];

                            if (value != null)
                            {
                                item.Add(column.CreateProperty(value));
                            }
                            else
                            {
                                // In case of user type use "ColumnNameLookupId" to match column name
                                var lookUpId = column.Name + "LookupId";
                                // Person and lookup values arrive only as "<Column>LookupId". For
                                // example, a column named Owner is read from OwnerLookupId.
                                var lookup = message["fields"][lookUpId];
                                if (lookup != null)
                                {
                                    string? idVal = lookup.ToString();
                                    userFields.TryGetValue(column.Name, out bool isUserType);

                                    if (isUserType && usersLoad)
                                    {
                                        // Find name
                                        var resultUser = users["value"].Children().FirstOrDefault(u => u["id"].ToString() == idVal);
                                        if (resultUser != null)
                                        {
                                            if (TranslateLookup == true)
                                            {
                                                // Falls back to the id when the user entry has no
                                                // Title.
                                                item.Add(column.CreateProperty(resultUser?["fields"]?["Title"]?.ToString() ?? idVal));
                                            }
                                            else
                                            {
                                                // With translation off, a matched user is written as
                                                // the JSON text of its "fields" object, or as the id
                                                // when it has none.
                                                item.Add(column.CreateProperty(resultUser["fields"]?.ToString() ?? idVal));
                                            }
                                        }
                                        else
                                        {
                                            // In case it is not a user or the user can not be found
                                            item.Add(column.CreateProperty(idVal));
                                        }
                                    }
                                    else
                                    {
                                        // In case it is not a user or the user can not be found
                                        item.Add(column.CreateProperty(idVal));
                                    }
                                }
                                else
                                {
                                    // Each configured column gets a property, so every row has the
                                    // same shape even when a field is absent.
                                    item.Add(column.CreateProperty(string.Empty));
                                }
                            }
                        }
                    }

                    collection.Add(item);
                }

                this.Items = collection;
            }
            catch (Exception ex)
            {
                // Errors are only logged. Items keep their previous contents and the method still
                // returns true, so a caller cannot tell that the reload failed.
                Obdenix.Common.Logging.Log.Error(ex);
            }

            return true;
        }

        /// <inheritdoc cref="DataElement.LoadDataFromXml(XElement)" />
        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            foreach (var subElement in element.Elements())
            {
                if (subElement.Name.LocalName.Equals(nameof(SelectedSiteID), StringComparison.Ordinal))
                {
                    SelectedSiteID = subElement?.Value;
                }
                else if (subElement.Name.LocalName.Equals(nameof(SelectedListID), StringComparison.Ordinal))
                {
                    SelectedListID = subElement?.Value;
                }
                else if (subElement.Name.LocalName.Equals(nameof(TranslateLookup), StringComparison.Ordinal))
                {
                    TranslateLookup = subElement?.Value == "True" ? true : false;
                }
                else if (subElement.Name.LocalName.Equals(nameof(SortColumnName), StringComparison.Ordinal))
                {
                    SortColumnName = subElement?.Value;
                }
                else if (subElement.Name.LocalName.Equals(nameof(IsAscendingOrder), StringComparison.Ordinal))
                {
                    IsAscendingOrder = subElement?.Value == "True" ? true : false;
                }
                else if (subElement.Name.LocalName.Equals(nameof(MicrosoftSharepointListType), StringComparison.Ordinal))
                {
                    // IsLibrary is set only when the element text equals the SharepointLibrary
                    // enum name exactly; any other value means a list.
                    IsLibrary = MicrosoftSharepointListType.SharepointLibrary.ToString().Equals(subElement?.Value, StringComparison.Ordinal);
                }
            }
        }

        #endregion

        #region (=== Static Methods ===)

        /// <summary>
        /// Creates a new instance of the <see cref="MicrosoftSharepointListElement"/> class from the specified XML element.
        /// </summary>
        /// <param name="element">The XML element.</param>
        /// <returns>The element.</returns>
        public static MicrosoftSharepointListElement FromXml(XElement element)
        {
            return FromXml(new MicrosoftSharepointListElement(), element, "MicrosoftSharepointList");
        }
        #endregion

        protected override void Validate()
        {
            if (this.Connection?.AuthToken == null)
            {
                throw new InvalidOperationException("The credential set is not valid or can not be found.");
            }
        }
    }
}
