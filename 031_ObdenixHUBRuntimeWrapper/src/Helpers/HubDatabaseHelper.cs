/*
 * Reads flow, project and output-list metadata from the HUB database, reads the MQTT settings and
 * variables, and writes the rows of a runtime list into its table in the flowlist schema. Before
 * writing, the list's columns are narrowed to those the table has and case duplicates are dropped.
 * ListColumnGrowthHelper is then asked to widen the columns to fit the longest values, and any
 * columns it reports as blocked are left out. The rows go into one T-SQL batch inside a
 * transaction, which can truncate first and inserts in chunks of MaxRowValuesPerInsert rows. When
 * RuntimeApplicationData.HubMqttEnabled is set, cells matched to MQTT variables are published
 * after the write succeeds.
 */
using System.Runtime.ExceptionServices;
using System.Text;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using Obdenix.Runtime;
using Obdenix.HUB.RuntimeWrapper.Core;
using System.Text.Json;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.Common.Logging;
using Obdenix.HUB.RuntimeWrapper.Database.HubModels;

namespace Obdenix.HUB.RuntimeWrapper.Helpers
{
	internal static class HubDatabaseHelper
	{
		/// <summary>
		/// Name of the internal ordering column of an output list table.
		/// </summary>
		public const string InternalIdColName = "PB_ID_";

		/// <summary>
		/// Number of row value lists written to the database per insert statement.
		/// </summary>
		private const int MaxRowValuesPerInsert = 1000;

		/// <returns>
		/// [Empty string]: No database connection string is given.<br/>
		/// [null]: The output table could not be found.<br/>
		/// [string]: The table name.
		/// </returns>
		public static async Task<string> GetOutputDbTableNameAsync(string dbConnectionString, string applicationId, string flowId, string listName)
		{
			// No connection string means no database is configured, so an empty string is returned
			// instead of a query being run; callers can tell this apart from null, which means the
			// lookup found no row.
			if (string.IsNullOrEmpty(dbConnectionString))
			{
				return string.Empty;
			}

			if (string.IsNullOrEmpty(applicationId))
			{
				throw new ArgumentNullException(nameof(applicationId));
			}

			if (string.IsNullOrEmpty(flowId))
			{
				throw new ArgumentNullException(nameof(flowId));
			}

			if (string.IsNullOrEmpty(listName))
			{
				throw new ArgumentNullException(nameof(listName));
			}

			// The list is found through HubFlows and HubFlowProjects, so the table name belongs to
			// this application, this flow and this list name together.
			await using var connection = new SqlConnection(dbConnectionString);
			var sqlQuery = new StringBuilder();
			sqlQuery.AppendLine("SELECT [DBObjectName]");
			sqlQuery.AppendLine("FROM [dbo].[HubFlowOutputLists]");
			sqlQuery.AppendLine("INNER JOIN [dbo].[HubFlows] ON [dbo].[HubFlows].[HubFlowID]=[dbo].[HubFlowOutputLists].[HubFlowID]");
			sqlQuery.AppendLine("INNER JOIN [dbo].[HubFlowProjects] ON [dbo].[HubFlowProjects].[HubFlowProjectID]=[dbo].[HubFlows].[HubFlowProjectID]");
			sqlQuery.AppendLine("WHERE [dbo].[HubFlowProjects].[ApplicationID]=@applicationId");
			sqlQuery.AppendLine("AND [dbo].[HubFlows].[ProjectFlowID]=@flowId");
			sqlQuery.AppendLine("AND [dbo].[HubFlowOutputLists].[DataName]=@dataName;");
			await using var command = new SqlCommand(sqlQuery.ToString(), connection);
			command.Parameters.AddWithValue("@applicationId", applicationId);
			command.Parameters.AddWithValue("@flowId", flowId);
			command.Parameters.AddWithValue("@dataName", listName);
			try
			{
				await connection.OpenAsync().ConfigureAwait(false);
				// ExecuteScalarAsync yields null when no row matches, and a DBNull value is turned
				// into null by the "as string" cast.
				var result = await command.ExecuteScalarAsync().ConfigureAwait(false);
				return result as string;
			}
			finally
			{
				await connection.CloseAsync().ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Follows the same contract as GetOutputDbTableNameAsync: an empty string without a
		/// connection string, null when no flow matches, otherwise the flow's Name.
		/// </summary>
		public static async Task<string> GetFlowNameAsync(string dbConnectionString, string applicationId, string flowId)
		{
			if (string.IsNullOrEmpty(dbConnectionString))
			{
				return string.Empty;
			}

			if (string.IsNullOrEmpty(applicationId))
			{
				throw new ArgumentNullException(nameof(applicationId));
			}

			if (string.IsNullOrEmpty(flowId))
			{
				throw new ArgumentNullException(nameof(flowId));
			}

			await using var connection = new SqlConnection(dbConnectionString);
			var sqlQuery = new StringBuilder();
			sqlQuery.AppendLine("SELECT [Name]");
			sqlQuery.AppendLine("FROM [dbo].[HubFlows]");
			sqlQuery.AppendLine("INNER JOIN [dbo].[HubFlowProjects] ON [dbo].[HubFlowProjects].[HubFlowProjectID]=[dbo].[HubFlows].[HubFlowProjectID]");
			sqlQuery.AppendLine("WHERE [dbo].[HubFlowProjects].[ApplicationID]=@applicationId");
			sqlQuery.AppendLine("AND [dbo].[HubFlows].[ProjectFlowID]=@flowId");
			await using var command = new SqlCommand(sqlQuery.ToString(), connection);
			command.Parameters.AddWithValue("@applicationId", applicationId);
			command.Parameters.AddWithValue("@flowId", flowId);
			try
			{
				await connection.OpenAsync().ConfigureAwait(false);
				var result = await command.ExecuteScalarAsync().ConfigureAwait(false);
				return result as string;
			}
			finally
			{
				await connection.CloseAsync();
			}
		}

		/// <summary>
		/// Returns the DisplayName of the project with this application id, null when none exists,
		/// or an empty string when no connection string is given.
		/// </summary>
		public static async Task<string> GetProjectNameAsync(string dbConnectionString, string applicationId)
		{
			if (string.IsNullOrEmpty(dbConnectionString))
			{
				return string.Empty;
			}

			if (string.IsNullOrEmpty(applicationId))
			{
				throw new ArgumentNullException(nameof(applicationId));
			}

			await using var connection = new SqlConnection(dbConnectionString);
			var sqlQuery = new StringBuilder();
			sqlQuery.AppendLine("SELECT [DisplayName]");
			sqlQuery.AppendLine("FROM [dbo].[HubFlowProjects]");
			sqlQuery.AppendLine("WHERE [ApplicationID]=@applicationId");
			await using var command = new SqlCommand(sqlQuery.ToString(), connection);
			command.Parameters.AddWithValue("@applicationId", applicationId);
			try
			{
				await connection.OpenAsync().ConfigureAwait(false);
				var result = await command.ExecuteScalarAsync().ConfigureAwait(false);
				return result as string;
			}
			finally
			{
				await connection.CloseAsync();
			}
		}

		/// <summary>
		/// Unlike the lookups, a missing connection string throws here, because a write cannot be
		/// skipped silently.
		/// </summary>
		public static async Task WriteListElementToOutputListAsync(string dbConnectionString, string outputTableName, ListElement listElement, OutputToListFlowStepAction action)
		{
			if (string.IsNullOrEmpty(dbConnectionString))
			{
				throw new ArgumentNullException(nameof(dbConnectionString));
			}

			if (string.IsNullOrEmpty(outputTableName))
			{
				throw new ArgumentNullException(nameof(outputTableName));
			}

			if (listElement == null)
			{
				throw new ArgumentNullException(nameof(listElement));
			}

			var columns = listElement.Columns.ToArray();
			var rows = listElement.Items.ToArray();

			var tableColumnTypes = await ReadTableColumnTypesAsync(dbConnectionString, outputTableName)
				.ConfigureAwait(false);
			// Filtering against the table comes before the case check, so a column that is dropped
			// for being absent cannot hide a later column that differs only in case.
			columns = KeepColumnsTheTableHas(outputTableName, columns, tableColumnTypes);
			columns = DropColumnsWritingTheSameTableColumnTwice(outputTableName, columns);
			// hasData is false for an empty list or when no columns remain; the batch then holds
			// no INSERT, and with Override it still truncates the table.
			bool hasData = rows.Length > 0 && columns.Length > 0;

			var widenTargets = new List<(string Name, int MaxTextLength)>();
			if (hasData)
			{
				// For each column, the longest text form of any value is found, whatever the
				// column's data type. For example, the values "ab", null and "abcde" give 5.
				// Columns whose values are all null or empty are not sent for widening.
				foreach (var column in columns)
				{
					int maxTextLength = 0;
					foreach (var row in rows)
					{
						int valueLength = row[column.Name]?.Value?.ToString()?.Length ?? 0;
						if (valueLength > maxTextLength)
						{
							maxTextLength = valueLength;
						}
					}

					if (maxTextLength > 0)
					{
						widenTargets.Add((column.Name, maxTextLength));
					}
				}
			}

			if (widenTargets.Count > 0)
			{
				var blockedColumns = new List<string>();
				// The helper receives the widen targets and fills blockedColumns with the names of
				// columns it could not widen.
				await ListColumnGrowthHelper.EnsureStringColumnCapacityAsync(dbConnectionString, "flowlist", outputTableName, widenTargets, blockedColumns)
					.ConfigureAwait(false);
				if (blockedColumns.Count > 0)
				{
					Serilog.Log.Warning("Output list [flowlist].[{Table:l}]: the column(s) {Columns:l} could not be widened for this write because a database index created directly on the database caps them (see the warning above for each). Those columns are left out of this write and keep their stored value; every other column and every row is written.", outputTableName, string.Join(", ", blockedColumns));
					// Blocked columns are removed from both the write and the widen targets, and
					// hasData is worked out again, because removing them can leave no columns to
					// write.
					columns = columns
						.Where(c => !blockedColumns.Contains(c.Name, StringComparer.OrdinalIgnoreCase))
						.ToArray();
					widenTargets.RemoveAll(w => blockedColumns.Contains(w.Name, StringComparer.OrdinalIgnoreCase));
					hasData = rows.Length > 0 && columns.Length > 0;
				}
			}

			// mqttVariables stays null when MQTT is off, which the row loop checks before
			// matching.
			List<MqttVariable> mqttVariables = null;
			if (RuntimeApplicationData.HubMqttEnabled)
			{
				mqttVariables = await GetMqttVariablesForListAsync(dbConnectionString, outputTableName);
			}

			var sqlStatement = new StringBuilder();
			// The whole write runs as a single batch in a transaction with TRY/CATCH, so the
			// truncate and every INSERT chunk are committed or rolled back together.
			sqlStatement.AppendLine("BEGIN TRANSACTION");
			sqlStatement.AppendLine("BEGIN TRY");

			if (action == OutputToListFlowStepAction.Override)
			{
				// The truncate sits inside the transaction, so a failing insert also restores the
				// rows that were there before.
				sqlStatement.AppendLine($"TRUNCATE TABLE flowlist.{DataTableHelper.QuoteIdentifier(outputTableName)}");
				sqlStatement.AppendLine();
			}

			var insertStatement = new StringBuilder();
			if (hasData)
			{
				// The column list is built once and added again at the start of each chunk of
				// MaxRowValuesPerInsert rows.
				insertStatement.AppendLine($"INSERT INTO flowlist.{DataTableHelper.QuoteIdentifier(outputTableName)}(");
				for (int i = 0; i < columns.Length; i++)
				{
					// A comma goes after every column name except the last.
					var lastIndexSuffix = (i != columns.Length - 1) ? "," : "";
				insertStatement.Append($"{DataTableHelper.QuoteIdentifier(columns[i].Name)}{lastIndexSuffix} ");
				}

				insertStatement.Append(")");
				insertStatement.Append(" VALUES ");
			}

			// Text values for columns the table stores as numbers are converted with TRY_CONVERT;
			// text SQL Server cannot convert (say '12.5 %') becomes 0 instead of failing the whole statement.
			var textToNumericTargetTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			// A conversion is needed only where the list delivers a String column and the table
			// column's type was read and is one of the numeric types in
			// TextConversionTargetSqlTypes.
			if (hasData && tableColumnTypes != null)
			{
				foreach (var column in columns)
				{
					if (column.DataType == ListElementColumnDataType.String
					    && tableColumnTypes.TryGetValue(column.Name, out var tableSqlType)
					    && TextConversionTargetSqlTypes.Contains(tableSqlType))
					{
						textToNumericTargetTypes[column.Name] = tableSqlType;
					}
				}

				if (textToNumericTargetTypes.Count > 0)
				{
					Log.Warning($"The list written to output table '{outputTableName}' delivers text for the column(s) {string.Join(", ", textToNumericTargetTypes.Select(pair => $"{pair.Key} ({pair.Value})"))}, which the table stores as numbers. Values that are not convertible are stored as the column's default value; upload the flow project again to bring the column types back in line.");
				}
			}

			// Row keys start at 1 unless the append count below raises the start.
			int rowCount = 1;

			// One connection object is opened here for the row count, closed, and opened again for
			// the write.
			await using var connection = new SqlConnection(dbConnectionString);
			try
			{
				await connection.OpenAsync().ConfigureAwait(false);
				// The existing row count matters only for appends with MQTT, because a truncate
				// makes new rows start at key 1.
				if (RuntimeApplicationData.HubMqttEnabled && action == OutputToListFlowStepAction.Append)
				{
					await using var command = new SqlCommand($"SELECT COUNT(*) FROM [flowlist].{DataTableHelper.QuoteIdentifier(outputTableName)};", connection);
					var res = await command.ExecuteScalarAsync().ConfigureAwait(false);
					// The first appended row gets the key existing count + 1, and row i of this
					// write is matched against MQTT variables with RowKey rowCount + i. For a
					// table holding 5 rows, the first new row is matched with key 6 and the third
					// with key 8. For Replace, or when the count cannot be read, rowCount stays 1.
					rowCount = (res as int? ?? 0) + 1;
				}
			}
			catch (Exception ex)
			{
				// A failed count is logged and not rethrown. The write still runs with rowCount 1.
				Log.Error("Could not load output table row count.", ex);
			}
			finally
			{
				await connection.CloseAsync().ConfigureAwait(false);
			}

			var mqttVariablesDict = new Dictionary<MqttVariable, string>();
			if (hasData)
			{
				for (int rowIndex = 0; rowIndex < rows.Length; rowIndex++)
				{
					var row = rows[rowIndex];
					// For example, with 2500 rows, INSERT statements start at row indexes 0, 1000
					// and 2000.
					if (rowIndex % MaxRowValuesPerInsert == 0) // Start a new insert statement every MaxRowValuesPerInsert rows
					{
						if (rowIndex > 0)
						{
							sqlStatement.AppendLine(); //Only append before, not at start, because VALUES would not be syntax-conform.
						}
						sqlStatement.Append(insertStatement); // Open a new value list
					}
					sqlStatement.AppendLine("(");

					for (int i = 0; i < columns.Length; i++)
					{
						var column = columns[i];
						var lastIndexSuffix = (i != columns.Length - 1) ? "," : "";
						// A missing cell is written as the value of a new property created from
						// the column definition, not as SQL NULL.
						var cellValue = DatabaseHelper.GetSqlValue(row[column.Name]?.Value ?? column.CreateProperty().Value);
						var writtenValue = cellValue;
						if (textToNumericTargetTypes.TryGetValue(column.Name, out var numericTargetSqlType))
						{
							// For example, a cell value written as the text '12.5 %' into an int
							// column becomes ISNULL(TRY_CONVERT(int, '12.5 %'), 0) and is stored
							// as 0.
							writtenValue = $"ISNULL(TRY_CONVERT({numericTargetSqlType}, {cellValue}), 0)";
						}

						sqlStatement.Append($"{writtenValue}{lastIndexSuffix}");

						if (RuntimeApplicationData.HubMqttEnabled && mqttVariables != null)
						{
							// A variable matches when its RowKey equals the row's key and its
							// ColumnName equals this column, ignoring case. The value it is given
							// is the cell value before any TRY_CONVERT wrapping.
							mqttVariables
								.Where(variable => variable.RowKey != null && variable.RowKey == rowCount + rowIndex
								                   && !string.IsNullOrEmpty(variable.ColumnName)
								                   && variable.ColumnName.Equals(column.Name, StringComparison.InvariantCultureIgnoreCase))
								.ForEach(mqttVar => { mqttVariablesDict.Add(mqttVar, cellValue.ToString()); });
						}
					}
					// No comma follows the last row of a chunk (index % 1000 == 999) or the last
					// row of the list. With 2500 rows, these are rows 999, 1999 and 2499, so every
					// VALUES list ends cleanly.
					sqlStatement.Append(")" + (rowIndex % MaxRowValuesPerInsert == 999 || rowIndex == rows.Length - 1 ? "" : ",") + " ");
				}
			}

			// When hasData is false, the batch holds only the transaction frame and, for Override,
			// the truncate.
			sqlStatement.AppendLine();

			sqlStatement.AppendLine("COMMIT");
			sqlStatement.AppendLine("END TRY");
			sqlStatement.AppendLine("BEGIN CATCH");
			// ROLLBACK followed by THROW undoes all changes in the batch and passes the original
			// error back to the client as an exception.
			sqlStatement.AppendLine("ROLLBACK;");
			sqlStatement.AppendLine("THROW;");
			sqlStatement.AppendLine("END CATCH");

			try
			{
				await connection.OpenAsync().ConfigureAwait(false);
				var sqlCommand = sqlStatement.ToString();
				await using var command = new SqlCommand(sqlCommand, connection);
				try
				{
					// The command runs through the growth helper. It is given the same widen
					// targets and a delegate that runs the prepared batch.
					await ListColumnGrowthHelper.ExecuteWithCapacityRetryAsync(dbConnectionString, "flowlist", outputTableName, widenTargets, () => command.ExecuteNonQueryAsync(), new List<string>()).ConfigureAwait(false);
				}
				catch (DbException sqlException)
				{
					// Because the batch rolls back in its CATCH block, a database error here means
					// the table keeps the rows it had before; the error is logged and rethrown.
					Log.Error(sqlException, "Output table update failed. Data has not been changed.");
					throw;
				}
			}
			finally
			{
				await connection.CloseAsync().ConfigureAwait(false);
			}

			// Messages are sent only after the batch has run without an exception, since a failed
			// write leaves the method at the rethrow.
			if (RuntimeApplicationData.HubMqttEnabled)
			{
				foreach (var nameValuePair in mqttVariablesDict)
				{
					MqttVariableHelper.SendMqttMessageAsync(nameValuePair.Key, nameValuePair.Value,
						RuntimeApplicationData.HubMqttBroker,
						RuntimeApplicationData.HubMqttPort, false);
				}
			}
		}

		/// <summary>
		/// Reads the SQL type names of an output table's columns.
		/// </summary>
		/// <returns>
		/// The column names mapped to their SQL types, or null when they cannot be read; the list is
		/// then written as it is.
		/// </returns>
		private static async Task<Dictionary<string, string>> ReadTableColumnTypesAsync(string dbConnectionString, string outputTableName)
		{
			// Any failure to read the column types becomes null, which turns off column filtering
			// and text conversion; the write itself still goes ahead.
			try
			{
				return await ListColumnGrowthHelper
					.GetColumnSqlTypeNamesAsync(dbConnectionString, "flowlist", outputTableName)
					.ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				Log.Error($"Could not read the columns of output table '{outputTableName}'; writing the list as it is.", ex);
				return null;
			}
		}

		/// <summary>
		/// Leaves out the list columns the output table has no column for (for example after a column
		/// of the list was renamed or deleted), so the write does not fail because of them. When the
		/// table has none of the list's columns, all columns are kept and a warning is logged.
		/// </summary>
		private static Obdenix.Runtime.ListElementColumn[] KeepColumnsTheTableHas(
			string outputTableName,
			Obdenix.Runtime.ListElementColumn[] columns,
			Dictionary<string, string> tableColumnTypes)
		{
			// Without column types there is nothing to check against, so the list is written
			// unchanged.
			if (columns.Length == 0 || tableColumnTypes == null)
			{
				return columns;
			}

			var existingColumns = columns
				.Where(column => tableColumnTypes.ContainsKey(column.Name))
				.ToArray();

			// When every list column exists, the original array is returned and no warning is
			// logged.
			if (existingColumns.Length == columns.Length)
			{
				return columns;
			}

			// A table that shares no column with the list is not narrowed to an empty write; all
			// columns are kept and the causes are logged instead.
			if (existingColumns.Length == 0)
			{
				WarnAboutATableThatKnowsNoColumnOfTheList(outputTableName, columns, tableColumnTypes);
				return columns;
			}

			// The names are joined with commas, and a comma in the joined text switches the
			// message to the plural wording.
			string missingColumns = string.Join(", ", columns
				.Where(column => !tableColumnTypes.ContainsKey(column.Name))
				.Select(column => column.Name));

			Log.Warning($"Output table '{outputTableName}' has no column named {missingColumns}. The data of {(missingColumns.Contains(',') ? "these columns is" : "this column is")} not written; upload the flow project again to add {(missingColumns.Contains(',') ? "them" : "it")} to the output list.");

			return existingColumns;
		}

		/// <summary>
		/// Logs why a list that shares no column with its output table cannot be written.
		/// </summary>
		private static void WarnAboutATableThatKnowsNoColumnOfTheList(
			string outputTableName,
			Obdenix.Runtime.ListElementColumn[] columns,
			Dictionary<string, string> tableColumnTypes)
		{
			string listColumns = string.Join(", ", columns.Select(column => column.Name));

			// An empty set of column types is read as the table no longer existing.
			if (tableColumnTypes.Count == 0)
			{
				Log.Warning($"Output table '{outputTableName}' does not exist any more, so none of the columns the list delivers ({listColumns}) can be written. Nothing of this run is written and the data stored so far is kept; upload the flow project again to create the output table.");
				return;
			}

			// The internal ordering column PB_ID_ is left out, so only the user-visible table
			// columns are listed; if no other columns remain, a separate message is used.
			string tableColumns = string.Join(", ", tableColumnTypes.Keys.Where(name => !string.Equals(name, InternalIdColName, StringComparison.OrdinalIgnoreCase)));
			string tableColumnsText = tableColumns.Length > 0
				? $"the table has {tableColumns} instead"
				: "the table has no columns of its own";

			Log.Warning($"Output table '{outputTableName}' has none of the columns the list delivers ({listColumns}); {tableColumnsText}. Nothing of this run is written and the data stored so far is kept, because a table that shares no column with the list is a different table rather than a drifted one; upload the flow project again to bring the output list and its table back in line.");
		}

		/// <summary>
		/// An output list can name more than one column after the same table column, since upper and
		/// lower case name the same column. Only the first of such columns is written.
		/// </summary>
		private static Obdenix.Runtime.ListElementColumn[] DropColumnsWritingTheSameTableColumnTwice(
			string outputTableName,
			Obdenix.Runtime.ListElementColumn[] columns)
		{
			// With fewer than two columns there can be no duplicates.
			if (columns.Length < 2)
			{
				return columns;
			}

			// The first column with a given name, ignoring case, is kept and the order is
			// unchanged. For example, the columns Temp, temp and TEMP give just Temp, and the
			// warning names temp and TEMP.
			var writtenColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			var keptColumns = new List<Obdenix.Runtime.ListElementColumn>(columns.Length);
			var skippedColumns = new List<string>();
			foreach (var column in columns)
			{
				if (writtenColumns.Add(column.Name))
				{
					keptColumns.Add(column);
				}
				else
				{
					skippedColumns.Add(column.Name);
				}
			}

			// The original array is returned when nothing was skipped, so no warning is logged.
			if (skippedColumns.Count == 0)
			{
				return columns;
			}

			Log.Warning($"The list written to output table '{outputTableName}' has more than one column named {string.Join(", ", skippedColumns)} (upper and lower case name the same column). Only the first one is written.");
			return keptColumns.ToArray();
		}

		public static async Task AddLastStartedTimestampForFlowAsync(string dbConnectionString, string flowId, DateTime timestamp)
		{
			if (string.IsNullOrEmpty(dbConnectionString))
			{
				throw new ArgumentNullException(nameof(dbConnectionString));
			}

			if (string.IsNullOrEmpty(flowId))
			{
				throw new ArgumentNullException(nameof(flowId));
			}

			// Only the flow whose ProjectFlowID matches under this application's project is
			// updated; a flow id with no match updates no row and raises no error.
			var sqlStatement = new StringBuilder();
			sqlStatement.AppendLine("UPDATE flows");
			sqlStatement.AppendLine("SET flows.LastStarted = @LastStarted");
			sqlStatement.AppendLine("FROM [dbo].[HubFlows] flows");
			sqlStatement.AppendLine("INNER JOIN [dbo].[HubFlowProjects] flowProjects ON (flows.[HubFlowProjectID] = flowProjects.[HubFlowProjectID])");
			sqlStatement.AppendLine("WHERE");
			sqlStatement.AppendLine("flowProjects.[ApplicationID] = @ApplicationID AND flows.[ProjectFlowID] = @FlowID;");

			await using var conn = new SqlConnection(dbConnectionString);
			await using var command = new SqlCommand(sqlStatement.ToString(), conn);

			command.Parameters.AddWithValue("@LastStarted", timestamp);
			// The application id comes from RuntimeApplicationData.ObdenixId, not from a
			// parameter, so only flows of the running application are updated.
			command.Parameters.AddWithValue("@ApplicationID", RuntimeApplicationData.ObdenixId);
			command.Parameters.AddWithValue("@FlowID", flowId);

			await conn.OpenAsync();
			await command.ExecuteNonQueryAsync();
			await conn.CloseAsync();
		}

		public static async Task<bool> IsMqttEnabled(string dbConnectionString)
		{
			if (string.IsNullOrEmpty(dbConnectionString))
			{
				throw new ArgumentNullException(nameof(dbConnectionString));
			}

			var stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("SELECT SettingValue ");
			stringBuilder.AppendLine("FROM [dbo].[Settings]");
			stringBuilder.AppendLine("WHERE SettingName = 'MQTTServerEnabled';");
			await using var conn = new SqlConnection(dbConnectionString);
			await using var command = new SqlCommand(stringBuilder.ToString(), conn);

			await conn.OpenAsync();
			var result = await command.ExecuteScalarAsync() as string;
			await conn.CloseAsync();

			// The result is true only when the setting exists and equals "yes", ignoring case; a
			// missing setting gives false.
			return result?.Equals("yes", StringComparison.InvariantCultureIgnoreCase) ?? false;
		}

		public static async Task<int> MqttBrokerPort(string dbConnectionString)
		{
			if (string.IsNullOrEmpty(dbConnectionString))
			{
				throw new ArgumentNullException(nameof(dbConnectionString));
			}

			var stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("SELECT SettingValue ");
			stringBuilder.AppendLine("FROM [dbo].[Settings]");
			stringBuilder.AppendLine("WHERE SettingName = 'MQTTServerPort';");
			await using var conn = new SqlConnection(dbConnectionString);
			await using var command = new SqlCommand(stringBuilder.ToString(), conn);

			await conn.OpenAsync();
			var result = await command.ExecuteScalarAsync() as string;
			await conn.CloseAsync();

			// A missing setting gives -1, and a value that is not an integer makes int.Parse throw
			// a FormatException.
			return int.Parse(result ?? "-1");
		}

		public static async Task<List<MqttVariable>> GetMqttVariablesForListAsync(string dbConnectionString, string outputTableName)
		{
			if (string.IsNullOrEmpty(dbConnectionString))
			{
				throw new ArgumentNullException(nameof(dbConnectionString));
			}

			var stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("SELECT MqttVariableID, Topic, UserGroupID, LastValue, DataType, Timestamp,");
			stringBuilder.AppendLine(" SharedVariableListID, RowKey, ColumnName, [dbo].[MqttVariables].HubFlowOutputListID, [dbo].[HubFlowOutputLists].DBObjectName");
			stringBuilder.AppendLine("FROM [dbo].[MqttVariables]");
			stringBuilder.AppendLine("LEFT JOIN [dbo].[HubFlowOutputLists]");
			stringBuilder.AppendLine("ON [dbo].[MqttVariables].HubFlowOutputListID = [dbo].[HubFlowOutputLists].HubFlowOutputListID");
			// Filtering on DBObjectName in the WHERE clause keeps only the variables whose output
			// list has this table name.
			stringBuilder.AppendLine("WHERE DBObjectName = @OutputTableName;");
			await using var conn = new SqlConnection(dbConnectionString);
			await using var command = new SqlCommand(stringBuilder.ToString(), conn);

			List<MqttVariable> mqttVariables = new List<MqttVariable>();

			command.Parameters.AddWithValue("@OutputTableName", outputTableName);
			await conn.OpenAsync();
			var reader = await command.ExecuteReaderAsync().ConfigureAwait(false);
			while (await reader.ReadAsync().ConfigureAwait(false))
			{
				IDataRecord uids = reader;

				int? id = uids.GetValue(0) as int?;
				string topic = uids.GetValue(1) as string;
				int? userGroupId = uids.GetValue(2) as int?;
				string dataType = uids.GetValue(4) as string;

				// A row without a topic, id, user group or data type is logged and skipped, so the
				// returned list holds only complete variables.
				if (string.IsNullOrEmpty(topic) || !id.HasValue || !userGroupId.HasValue || string.IsNullOrEmpty(dataType))
				{
					string readableTopic = !string.IsNullOrEmpty(topic) && topic.Contains('\\') ? topic.Substring(topic.LastIndexOf('\\')) : topic;
					string readableListName = !string.IsNullOrEmpty(outputTableName) && outputTableName.Contains('-') ? outputTableName.Substring(0, outputTableName.LastIndexOf('-') - 1) : outputTableName;
					Log.Error($"MqttVariable ({readableTopic}) for flow list ({readableListName}) is malformed and cannot be updated.");
					continue;
				}

				// Nullable columns such as RowKey and ColumnName stay null when the database holds
				// no value; the row loop of the write then never matches those variables.
				mqttVariables.Add(new MqttVariable()
				{
					MqttVariableID = id ?? -1,
					Topic = topic,
					UserGroupID = userGroupId ?? -1,
					LastValue = uids.GetValue(3) as string,
					DataType = dataType,
					Timestamp = uids.GetDateTime(5),
					SharedVariableListID = uids.GetValue(6) as int?,
					RowKey = uids.GetValue(7) as long?,
					ColumnName = uids.GetValue(8) as string,
					HubFlowOutputListID = uids.GetValue(9) as int?,
					DbObjectName = uids.GetValue(10) as string
				});
			}

			// The reader is closed before the connection, and the variables are returned in the
			// order the query produced them.
			await reader.CloseAsync().ConfigureAwait(false);
			await conn.CloseAsync().ConfigureAwait(false);
			return mqttVariables;
		}

		/// <summary>
		/// SQL types a text value is converted into with TRY_CONVERT before it is written to a column
		/// of such a type. Only these types are ever put into the write statement.
		/// </summary>
		private static readonly HashSet<string> TextConversionTargetSqlTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"float", "real", "bit", "int", "bigint", "smallint", "tinyint"
		};
	}
}
