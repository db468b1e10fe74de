/*
 * Maintains per-user column settings for shared variable lists. Each list is backed by a table in
 * the 'variablelist' schema, whose columns are read from INFORMATION_SCHEMA through raw SQL.
 * CleanRepositoryForUserAsync is the main pass. It groups a user's settings by list and removes
 * settings for columns that no longer exist, default settings and duplicates. After saving, it
 * renumbers display indexes with DefragDisplayIndexAsync, and finally drops display indexes that
 * only repeat the table's own column order. Failures in that pass are logged as warnings instead
 * of being thrown. The remaining methods read, test or wipe one user's settings for one list.
 */
#nullable enable
using Obdenix.HUB.Data.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System.Runtime.CompilerServices;
using Obdenix.HUB.Data.Extensions;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Obdenix.HUB.Data.Repositories
{
	public class SharedVariableListColumnUserSettingRepository : Repository<SharedVariableListColumnUserSettings>
	{
		/// <summary>
		/// Used by GetSharedVariableListColumnNamesAsync, which opens its own SqlConnection outside
		/// the context.
		/// </summary>
		private string _connectionString;

		public SharedVariableListColumnUserSettingRepository(ObdenixHubDataBaseContext context) : base(context)
		{
			_connectionString = Context.Database.GetDbConnection().ConnectionString;
		}

		public async Task<List<SharedVariableListColumnUserSettings>> GetColumnUserSettingsAsync(int listId, int userId)
		{
			return await Context.SharedVariableListColumnUserSettings.Where(x => x.SharedVariableListId == listId && x.UserId == userId).ToListAsync();
		}

		/// <summary>
		/// Called after the permissions of the columns are recalculated (and after the columns have been recalculated)
		/// to ensure that the user settings are valid. If this is not the case, the user settings of the respective column are simply deleted from the database.
		/// </summary>
		public async Task CleanRepositoryForUserAsync(int userId, string? userName = null)
		{
			try
			{
				// The groups are materialized, and their entities stay tracked, so the removals
				// below take effect at the first SaveChanges. The same groups drive the defrag
				// loop later on.
				List<IGrouping<int, SharedVariableListColumnUserSettings>> listColumnSettingsGroupedByList = await Context.SharedVariableListColumnUserSettings
					.Where(s => s.UserId == userId)
					.GroupBy(s => s.SharedVariableListId)
					.ToListAsync()
					.ConfigureAwait(false);

				// Caches each list's column-to-ordinal map by list id so the order comparison
				// after the reload does not query the schema again.
				Dictionary<int, Dictionary<string, int>> sortedListColumnLists = new();

				foreach (IGrouping<int, SharedVariableListColumnUserSettings> listColumnSettings in listColumnSettingsGroupedByList)
				{
					Dictionary<string, int> listColumnNames = await GetSharedVariableListColumnNamesAsync(listColumnSettings.Key);
					sortedListColumnLists.Add(listColumnSettings.Key, listColumnNames);

					// Cleaning of invalid columns
					foreach (SharedVariableListColumnUserSettings? setting in listColumnSettings.Where(s => !listColumnNames.Keys.Contains(s.ColumnName)))
					{
						Context.SharedVariableListColumnUserSettings.Remove(setting);
					}

					// Cleaning of default settings
					foreach (SharedVariableListColumnUserSettings? setting in listColumnSettings.Where(s => s.IsDefault()))
					{
						Context.SharedVariableListColumnUserSettings.Remove(setting);
					}
					// Cleaning of duplicates
					var duplicates = listColumnSettings.GroupBy(s => s.ColumnName).Where(s => s.Count() > 1);
					if (duplicates.Any())
					{
						foreach (IGrouping<string, SharedVariableListColumnUserSettings>? duplicate in duplicates)
						{
							// Skip(1) keeps the first setting for each column name. A setting can
							// be marked for removal by more than one of these loops. For example,
							// if column "A" has three settings and the first one is a default, all
							// three are deleted.
							Context.SharedVariableListColumnUserSettings.RemoveRange(duplicate.Skip(1));
						}
					}
				}
				// Saved before defragmenting because DefragDisplayIndexAsync queries the database
				// and would otherwise still see the deleted rows.
				await Context.SaveChangesAsync().ConfigureAwait(false);

				// Search for columns with duplicated display position to defragment them (after the everything else is done like delete or other stuff)
				foreach (IGrouping<int, SharedVariableListColumnUserSettings> listColumnSettings in listColumnSettingsGroupedByList)
				{					
					await DefragDisplayIndexAsync(listColumnSettings.Key, userId).ConfigureAwait(false);
				}

				// Reloaded after the removals and renumbering. A list whose settings were all
				// deleted no longer appears as a group.
				var users = await Context.SharedVariableListColumnUserSettings
				.Where(s => s.UserId == userId)
				.GroupBy(s => s.SharedVariableListId)
				.ToListAsync()
				.ConfigureAwait(false);

				// Only lists where every remaining setting has a display index are compared with
				// the table order.
				foreach (var listColumnSettings in users
				.Where(g => g.All(s => s.DisplayIndex != null)))
				{
					// Keys come from the first pass, which recorded every list the user had
					// settings for.
					var listColumnNames = sortedListColumnLists[listColumnSettings.Key];

					var hasAnyColumnDifference = false;
					foreach (var setting in listColumnSettings)
					{
						// ORDINAL_POSITION starts at 1 while DisplayIndex starts at 0, so a column
						// at ordinal 3 matches display index 2. A missing column or any mismatch
						// ends the check.
						var positionInTable = listColumnNames.ContainsKey(setting.ColumnName) ? listColumnNames[setting.ColumnName] : -1;
						if (positionInTable != -1 && (positionInTable - 1) == setting.DisplayIndex)
						{
							continue;
						}
						else
						{
							hasAnyColumnDifference = true;
							break;
						}
					}
					// When the stored order equals the table order, it adds nothing. Rows with
					// width -1, sort order -1 and visible hold no other setting and are deleted.
					// The remaining rows keep their other values but lose the display index.
					if (!hasAnyColumnDifference)
					{

						// Delete all columns without settings, to re-add them with the right display index.
						Context.SharedVariableListColumnUserSettings.RemoveRange(
							listColumnSettings.Where(s => s.Width == -1 && s.SortOrder == -1 && s.Visible == true)
							);
						foreach (var setting in listColumnSettings.Where(s => !(s.Width == -1 && s.SortOrder == -1 && s.Visible == true)))
						{
							setting.DisplayIndex = null;
							Context.SharedVariableListColumnUserSettings.Update(setting);
						}
					}
				}
				await Context.SaveChangesAsync().ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				// Falls back to the user id when no name is given. Changes saved before the
				// failure remain in the database.
				Log.Warning(ex, $"A problem occurred while deleting invalid column settings for user '{userName ?? userId.ToString()}'.");
			}
		}

		public async Task<Dictionary<string, int>> GetSharedVariableListColumnNamesAsync(int sharedVariableListId)
		{
			await using var conn = new SqlConnection(_connectionString);
			await conn.OpenAsync();

			var sqlString = new StringBuilder();
			sqlString.AppendLine("SELECT COLUMN_NAME, ORDINAL_POSITION");
			sqlString.AppendLine("FROM INFORMATION_SCHEMA.COLUMNS");
			sqlString.AppendLine("    WHERE TABLE_SCHEMA = 'variablelist'");
			// The subquery resolves the table name from the list id. An unknown id yields NULL, no
			// column matches, and the result is an empty dictionary.
			sqlString.AppendLine("     AND TABLE_NAME = (SELECT Name FROM SharedVariableLists WHERE SharedVariableListID = @SharedVariableListID)");

			await using var cmd = new SqlCommand(sqlString.ToString(), conn);
			cmd.Parameters.AddWithValue("@SharedVariableListID", sharedVariableListId);
			await using var reader = await cmd.ExecuteReaderAsync();

			Dictionary<string, int> listColumnNames = new();
			while (reader.Read())
			{
				// Maps column name to its 1-based ordinal. Names are unique within one table, so
				// Add does not meet a duplicate key.
				listColumnNames.Add((string)reader["COLUMN_NAME"], (int)reader["ORDINAL_POSITION"]);
			}

			return listColumnNames;
		}

		public async Task DefragDisplayIndexAsync(int sharedVariableListId, int userId)
		{
			List<SharedVariableListColumnUserSettings> settings = await Context.SharedVariableListColumnUserSettings
				.Where(s => s.UserId == userId && s.SharedVariableListId == sharedVariableListId && s.DisplayIndex != null)
				.ToListAsync();

			// The query excludes rows without a display index, so Value is present. List.Sort does
			// not keep the order of equal items.
			settings.Sort((a, b) => a.DisplayIndex!.Value.CompareTo(b.DisplayIndex));

			for (int i = 0; i < settings.Count; i++)
			{
				// Indexes become 0 to n-1 in sorted order. For example, 0, 2, 2, 5 becomes 0, 1,
				// 2, 3, and the two rows that shared index 2 end up in an unspecified order.
				settings.ElementAt(i).DisplayIndex = i;
			}

			// Marks every loaded setting as modified, including those whose index did not change.
			Context.SharedVariableListColumnUserSettings.UpdateRange(settings);
			await Context.SaveChangesAsync().ConfigureAwait(false);
		}

		public async Task RemoveColumnSettings(int sharedVariableListId, int userId)
		{
			var setting = await Context.SharedVariableListColumnUserSettings.Where(s => s.UserId == userId && s.SharedVariableListId == sharedVariableListId)
					.ToListAsync()
					.ConfigureAwait(false);
			// Removes all of the user's settings for the list, whatever columns they belong to.
			Context.SharedVariableListColumnUserSettings.RemoveRange(setting);
			await Context.SaveChangesAsync().ConfigureAwait(false);
		}

		/// <summary>
		/// Checks if any user settings for a variable list exists
		/// </summary>
		/// <param name="sharedVariableListId">the variable list ID</param>
		/// <param name="userId">the user id</param>		
		/// <returns>Returns true, if settings exists, otherwise false.</returns>
		public async Task<bool> IsListColumnUserSettingsSet(int sharedVariableListId, int userId)
		{
			return await Context.SharedVariableListColumnUserSettings.WithNoLock(nameof(Context.SharedVariableListColumnUserSettings))
				.AnyAsync(s => s.UserId == userId && s.SharedVariableListId == sharedVariableListId)
				.ConfigureAwait(false);
		}
	}
}
