/*
 * Cleans a user's saved filter JSON for a shared variable list against the list's real table
 * columns and a caller-supplied set of invalid filters, and deletes a user's setting.
 * CleanFiltersForUserListAsync loads the setting through the EF context and reads column names
 * over a separate SQL connection built from the context's connection string. It then prunes the
 * parsed JSON in two passes, first collecting tokens and then removing them, and saves only when
 * something was pruned.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Text.Json;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories
{
	public class SharedVariableListUserSettingRepository : Repository<SharedVariableListUserSettings>
	{
		private string _connectionString;

		public SharedVariableListUserSettingRepository(ObdenixHubDataBaseContext context)
			: base(context)
		{
			this._connectionString = Context.Database.GetDbConnection().ConnectionString;
		}

		public async Task CleanFiltersForUserListAsync(SharedVariableList dbModel, int userId, Dictionary<string, List<object>> invalidFilters)
		{
			if (dbModel == null)
			{
				throw new ArgumentNullException(nameof(dbModel));
			}

			var listUserSetting = await Context.SharedVariableListUserSettings.FirstOrDefaultAsync(s => s.SharedVariableListId == dbModel.SharedVariableListId && s.UserId == userId);

			// For an unknown list id the subquery yields no table name, so this list comes back
			// empty and every non-empty column key is later dropped.
			var tableColumns = await GetSharedVariableListColumnNamesAsync(dbModel.SharedVariableListId).ConfigureAwait(false);

			if (!string.IsNullOrWhiteSpace(listUserSetting?.FilterJson))
			{
				var filterJson = JObject.Parse(listUserSetting.FilterJson);

				var tokensForDeletion = new List<JToken>();

				foreach (var column in filterJson.Children())
				{
					if (column is JProperty prop)
					{
						if (prop.Value is JArray propsInArray)
						{
							// Worked example: with columns [A], the JSON {"A":[{"x":1}],"B":[]}
							// marks B for deletion because its array is empty.
							if (!propsInArray.Any() || !tableColumns.Contains(prop.Name))
							{
								tokensForDeletion.Add(column);
							}
							else
							{
								// A null invalidFilters limits cleanup to empty arrays and unknown
								// columns.
								if (invalidFilters != null && invalidFilters.TryGetValue(prop.Name, out var filtersFromColumn))
								{
									foreach (var filter in propsInArray.Children())
									{
										var allFiltersMatch = false;
										// A filter is removed if every one of its properties
										// matches any one entry in the invalid list for that column;
										// a missing key or unequal value rules that entry out.
										foreach (dynamic f in filtersFromColumn)
										{
											IDictionary<string, object> dict = (IDictionary<string, object>)f;
											var entryMatches = true;

											foreach (var filtercolumn in filter.Children())
											{
												var col = (JProperty)filtercolumn;
												var columnName = col.Name;
												var val = col.Value as JValue;

												if (dict.ContainsKey(columnName))
												{
													// Values compare with object.Equals, so their types
													// must match too: Json.NET reads JSON integers as
													// long, so an int 1 in the entry does not match.
													// Keys that appear only in the entry are ignored.
													if (!dict[columnName].Equals(val.Value))
													{
														entryMatches = false;
														break;
													}
												}
												else
												{
													entryMatches = false;
													break;
												}
											}

											if (entryMatches)
											{
												allFiltersMatch = true;
												break;
											}
										}

										if (allFiltersMatch)
										{
											// Continuing the example, if invalidFilters["A"] holds
											// {x:1}, this filter object is marked; the removal
											// pass then empties A's array and drops A as well,
											// leaving {}.
											tokensForDeletion.Add(filter);
										}
									}
								}
							}
						}
					}
				}

				if (tokensForDeletion.Any())
				{
					foreach (var column in tokensForDeletion)
					{
						// The parent is read before Remove detaches the token. For a filter object
						// it is the column's JProperty; for a whole column it resolves to null.
						var parent = column?.Parent?.Parent;

						column?.Remove();

						if (parent is JProperty prop)
						{
							if (prop.Value is JArray propsInArray)
							{
								if (propsInArray.Count <= 0)
								{
									parent.Remove();
								}
							}
						}
					}

					listUserSetting.FilterJson = filterJson.ToString(Formatting.None);

					Context.SharedVariableListUserSettings.Update(listUserSetting);

					await Context.SaveChangesAsync();
				}
			}
		}

		private async Task<List<string>> GetSharedVariableListColumnNamesAsync(int sharedVariableListId)
		{
			// Opens its own SqlConnection rather than using the EF one. The id is passed as a
			// parameter, and the table is found by the list's Name in the variablelist schema.
			await using var conn = new SqlConnection(_connectionString);
			await conn.OpenAsync();

			var statement = new StringBuilder();
			statement.AppendLine("SELECT COLUMN_NAME");
			statement.AppendLine("FROM INFORMATION_SCHEMA.COLUMNS");
			statement.AppendLine("    WHERE TABLE_SCHEMA = 'variablelist'");
			statement.AppendLine("     AND TABLE_NAME = (SELECT Name FROM SharedVariableLists WHERE SharedVariableListID = @sharedVariableListId)");

			await using var cmd = new SqlCommand(statement.ToString(), conn);
			cmd.Parameters.AddWithValue("@sharedVariableListId", sharedVariableListId);
			await using var reader = await cmd.ExecuteReaderAsync();

			var columnNames = new List<string>();
			while (reader.Read())
			{
				columnNames.Add((string)reader["COLUMN_NAME"]);
			}

			return columnNames;
		}

		public async Task RemoveListUserSetting(int sharedVariableListId, int userId)
		{
			var listUserSetting = await Context.SharedVariableListUserSettings.Where(s => s.SharedVariableListId == sharedVariableListId && s.UserId == userId).FirstOrDefaultAsync().ConfigureAwait(false);

			if (listUserSetting != null)
			{
				Context.SharedVariableListUserSettings.Remove(listUserSetting);
			}

			// SaveChangesAsync runs even when no setting was found, so it also flushes any other
			// pending changes on the shared context.
			await Context.SaveChangesAsync();
		}
	}
}
