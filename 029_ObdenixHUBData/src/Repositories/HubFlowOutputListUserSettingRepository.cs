/*
 * Keeps a user's per-list settings for hub flow output lists in step with the list's table, and
 * can delete those settings. Settings are read and saved through the Entity Framework context
 * inherited from the base repository. Column names come from a raw ADO.NET query on a separate
 * connection that reuses the context's connection string. CleanFiltersForUserListAsync rewrites
 * the stored filter JSON and saves it only when something was removed.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.HUB.Data.Models;
using System.Data;
using System.Text;

namespace Obdenix.HUB.Data.Repositories
{
    public class HubFlowOutputListUserSettingRepository : Repository<HubFlowOutputListUserSettings>
    {
        /// <summary>
        /// Set once in the constructor so the column query can open its own SqlConnection, separate
        /// from the context's connection.
        /// </summary>
        private string _connectionString;

        public HubFlowOutputListUserSettingRepository(ObdenixHubDataBaseContext context) : base(context)
        {
            _connectionString = Context.Database.GetDbConnection().ConnectionString;
        }

        /// <summary>
        /// Filter JSON is an object whose properties are arrays of items, and each item is an
        /// object of column/value pairs. Three things are dropped: whole properties whose array is
        /// empty or whose name is not a current column, and items that match an entry in
        /// invalidFilters under the same property name. Example:
        /// {"Status":[{"Status":"Open"},{"Status":"Closed"}],"Gone":[{}]} with columns [Status] and
        /// invalidFilters {"Status":[{Status:"Open"}]} becomes {"Status":[{"Status":"Closed"}]}.
        /// Properties whose value is not an array are left unchanged.
        /// </summary>
        public async Task CleanFiltersForUserListAsync(HubFlowOutputList dbModel, int userId, Dictionary<string, List<object>>? invalidFilters)
        {
            if (dbModel == null)
            {
                throw new ArgumentNullException(nameof(dbModel));
            }

            var listUserSetting = await Context.HubFlowOutputListUserSettings.FirstOrDefaultAsync(s => s.HubFlowOutputListId == dbModel.HubFlowOutputListId && s.UserId == userId);
            // Column names come from the table in the flowlist schema whose name matches the
            // list's DbObjectName. An unknown list id gives an empty list.
            var columnsNames = await GetHubFlowOutputListColumnNamesAsync(dbModel.HubFlowOutputListId).ConfigureAwait(false);

            // A missing setting row or blank JSON means there is nothing to clean and nothing is
            // saved.
            if (!string.IsNullOrWhiteSpace(listUserSetting?.FilterJson))
            {
                JObject jObject = JObject.Parse(listUserSetting.FilterJson);
                // Removal is deferred to after the scan, so no container is changed while it is
                // being enumerated.
                List<JToken> jTokensToClear = new List<JToken>();

                foreach (JToken rootToken in jObject.Children())
                {
                    if (rootToken is JProperty rootJProperty && rootJProperty.Value is JArray columnValues)
                    {
                        if (columnValues.Any() && columnsNames.Contains(rootJProperty.Name))
                        {
                            // A column with no invalidFilters entry keeps all its items.
                            if (invalidFilters != null && invalidFilters.TryGetValue(rootJProperty.Name, out List<object> filterValues))
                            {
                                foreach (JToken filterValue in columnValues.Children())
                                {
                                    // Merke, dass der Item sauber ist.
                                    bool itemIsClean = false;

                                    // Vergleiche die Filter von JSON mit den verbotenen.
                                    foreach (dynamic verboteFilters in filterValues)
                                    {
                                        // Each invalid entry must implement IDictionary<string,
                                        // object>, for example an ExpandoObject, or the cast
                                        // throws.
                                        IDictionary<string, object> validFilter = (IDictionary<string, object>)verboteFilters;
                                        bool entryMatches = true;

                                        // Iterierte durch alle Filter die in JSON sind.
                                        foreach (var jToken in filterValue.Children())
                                        {
                                            JProperty column = (JProperty)jToken;
                                            string columnName = column.Name;
                                            JValue value = column.Value as JValue;

                                            // An item is collected if each of its properties
                                            // is present with an equal value in at least one entry
                                            // of filterValues. The check of an entry stops at the
                                            // first missing key or unequal value. Equals compares
                                            // boxed values, so it also requires the same runtime type.
                                            if (!validFilter.ContainsKey(columnName)
                                                || !validFilter[columnName].Equals(value.Value))
                                            {
                                                entryMatches = false;
                                                break;
                                            }
                                        }

                                        // An item with no properties leaves entryMatches true. It
                                        // is therefore collected whenever filterValues has at
                                        // least one entry.
                                        if (entryMatches)
                                        {
                                            itemIsClean = true;
                                            break;
                                        }
                                    }

                                    if (itemIsClean)
                                    {
                                        jTokensToClear.Add(filterValue);
                                    }
                                }
                            }

                        }
                        else
                        {
                            // Empty arrays and columns no longer in the table lose the whole
                            // property, not just its items.
                            jTokensToClear.Add(rootToken);
                        }
                    }
                }

                // When nothing was collected, the setting is not written back.
                if (jTokensToClear.Any())
                {
                    foreach (JToken token in jTokensToClear)
                    {
                        // The grandparent is captured before Remove, because Remove detaches the
                        // token and clears its Parent. For an item this is the column property.
                        // For a root property it is null, because the root JObject has no parent.
                        var rootProperty = token?.Parent?.Parent;
                        token?.Remove();

                        if (rootProperty is JProperty rootColumn)
                        {
                            if (rootColumn.Value is JArray jColumnValues)
                            {
                                // A column whose last item was removed is dropped, so no empty
                                // array is stored. An empty array would be dropped anyway on the
                                // next run.
                                if (jColumnValues.Count <= 0)
                                {
                                    rootProperty.Remove();
                                }
                            }
                        }
                    }

                    // The cleaned JSON is stored compactly, without indentation.
                    listUserSetting.FilterJson = jObject.ToString(Newtonsoft.Json.Formatting.None);
                    // Update marks the setting as modified, so SaveChangesAsync writes FilterJson
                    // back.
                    Context.HubFlowOutputListUserSettings.Update(listUserSetting);
                    await Context.SaveChangesAsync();
                }
            }
        }

        /// <summary>
        /// Returns the column names, in reader order, of the flowlist-schema table named by the
        /// list's DbObjectName.
        /// </summary>
        private async Task<List<string>> GetHubFlowOutputListColumnNamesAsync(int hubFlowOutputListId)
        {
            await using SqlConnection conn = new SqlConnection(_connectionString);
            await conn.OpenAsync();

            var sb = new StringBuilder();

            sb.AppendLine("SELECT COLUMN_NAME");
            sb.AppendLine("FROM INFORMATION_SCHEMA.COLUMNS");
            sb.AppendLine("    WHERE TABLE_SCHEMA = 'flowlist'");
            sb.AppendLine("     AND TABLE_NAME = (SELECT DbObjectName FROM HubFlowOutputLists WHERE HubFlowOutputListID = @hubFlowOutputListId)");
            await using SqlCommand cmd = new SqlCommand(sb.ToString(), conn);
            // The list id is passed as a typed parameter and is not concatenated into the SQL
            // text.
            cmd.Parameters.Add("@hubFlowOutputListId", SqlDbType.Int).Value = hubFlowOutputListId;

            await using SqlDataReader reader = await cmd.ExecuteReaderAsync();

            List<string> results = new();

            while (reader.Read())
            {
                results.Add((string)reader["COLUMN_NAME"]);
            }

            return results;
        }

        /// <summary>
        /// Deleting a setting that does not exist is a no-op for that row.
        /// </summary>
        public async Task RemoveListUserSetting(int hubFlowOutputListId, int userId)
        {
            var setting = await Context.HubFlowOutputListUserSettings.Where(s => s.HubFlowOutputListId == hubFlowOutputListId && s.UserId == userId).FirstOrDefaultAsync().ConfigureAwait(false);

            if (setting != null)
            {
                Context.HubFlowOutputListUserSettings.Remove(setting);
            }

            // SaveChangesAsync is called even when no row was found, so it also persists any other
            // changes pending on the shared context.
            await Context.SaveChangesAsync();
        }
    }
}
