/*
 * Manages per-user column display settings of hub flow output lists through EF Core, and reads the
 * real columns of a list's backing table with a raw SQL Server query. The connection string is
 * copied from the context at construction, so that query can open its own SqlConnection beside the
 * context's. The write methods load one user's settings for one list, change them in memory and
 * persist them with SaveChangesAsync.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Extensions;
using Obdenix.HUB.Data.Models;
using System.Text;

namespace Obdenix.HUB.Data.Repositories
{
    public class HubFlowOutputListColumnUserSettingRepository : Repository<HubFlowOutputListColumnUserSettings>
    {
        private string? _connectionString;

        public HubFlowOutputListColumnUserSettingRepository(ObdenixHubDataBaseContext context) : base(context)
        {
            _connectionString = Context.Database.GetDbConnection().ConnectionString;
        }

        /// <summary>
        /// Returns the settings of every user for the list, filtered through the HubFlowOutputList
        /// navigation.
        /// </summary>
        public async Task<List<HubFlowOutputListColumnUserSettings>> GetColumnUserSettings(int listId)
        {
            return await Context.HubFlowOutputListColumnUserSettings
                .Where(x => x.HubFlowOutputList.HubFlowOutputListId == listId)
                .ToListAsync();
        }

        /// <summary>
        /// Maps each column name of the table in schema flowlist named by the list's DbObjectName
        /// to its ORDINAL_POSITION, which SQL Server counts from 1. An unknown list id yields an
        /// empty dictionary, never null.
        /// </summary>
        public async Task<Dictionary<string, int>?> GetHubFlowListColumnNamesAsync(int hubFlowListId)
        {
            await using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync();
            var sb = new StringBuilder();
            sb.AppendLine($"SELECT COLUMN_NAME, ORDINAL_POSITION");
            sb.AppendLine($"FROM INFORMATION_SCHEMA.COLUMNS");
            sb.AppendLine($"    WHERE TABLE_SCHEMA = 'flowlist'");
            sb.AppendLine("     AND TABLE_NAME = (SELECT DbObjectName FROM HubFlowOutputLists WHERE HubFlowOutputListID = @hubFlowListId)");

            await using var cmd = new SqlCommand(sb.ToString(), conn);
            cmd.Parameters.Add(new SqlParameter("@hubFlowListId", System.Data.SqlDbType.Int) { Value = hubFlowListId });
            await using var reader = await cmd.ExecuteReaderAsync();
            var returnDict = new Dictionary<string, int>();
            while (reader.Read())
            {
                returnDict.Add((string)reader["COLUMN_NAME"], (int)reader["ORDINAL_POSITION"]);
            }
            return returnDict;
        }

        /// <summary>
        /// Renumbers the user's display indexes for the list to 0..n-1 in their current order,
        /// closing gaps: 2, 5, 9 become 0, 1, 2. Columns whose DisplayIndex is null are not loaded
        /// and keep null. List.Sort is not stable, so equal indexes may end in either order.
        /// </summary>
        public async Task DefragDisplayIndexAsync(int hubFlowListId, int userId)
        {
            var dbResult = await Context.HubFlowOutputListColumnUserSettings
                .Where(s => s.UserId == userId && s.HubFlowOutputListId == hubFlowListId && s.DisplayIndex != null)
                .ToListAsync();

            dbResult.Sort(delegate (HubFlowOutputListColumnUserSettings a, HubFlowOutputListColumnUserSettings b)
            {
                return a.DisplayIndex!.Value.CompareTo(b.DisplayIndex);
            });

            for (var i = 0; i < dbResult.Count; i++)
            {
                dbResult.ElementAt(i).DisplayIndex = i;
            }

            Context.HubFlowOutputListColumnUserSettings.UpdateRange(dbResult);
            await Context.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes every setting row of this user for the list in one SaveChanges call. An empty
        /// result saves nothing.
        /// </summary>
        public async Task RemoveColumnSettings(int hubFlowListId, int userId)
        {
            var dbResult = await Context.HubFlowOutputListColumnUserSettings
                .Where(s => s.UserId == userId && s.HubFlowOutputListId == hubFlowListId)
                .ToListAsync().ConfigureAwait(false);

            Context.HubFlowOutputListColumnUserSettings.RemoveRange(dbResult);
            await Context.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// True when the user has at least one setting row for the list, whether or not
        /// DisplayIndex is set.
        /// </summary>
        public async Task<bool> IsListColumnUserSettingsSet(int hubFlowListId, int userId)
        {
            return await Context.HubFlowOutputListColumnUserSettings.WithNoLock("SharedVariableListColumnUserSettings")
                .AnyAsync(s => s.UserId == userId && s.HubFlowOutputListId == hubFlowListId).ConfigureAwait(false);
        }
    }
}
