/*
 * Reads and writes the data rows of the tables in the variablelist schema and the
 * SharedVariableLists records that point to them. Writes that may store strings first list each
 * string value as a (column, length) pair and hand that list, together with a delegate that does
 * the actual write, to WriteWithCapacityRetryAsync. Bulk inserts and test replacement share
 * GetInsertableColumnNames and InsertRowsAsync, which run inside a transaction that the caller
 * opens. GetSharedVariableListsAsync runs the DB object ID sync before every lookup.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Common.Models.VariableListFilterOptionModels;
using Obdenix.HUB.Data.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Obdenix.HUB.Data.Repositories;

public partial class SharedVariableListRepository : Repository<SharedVariableList>
{
	public Task<List<long>> UpdateTableDataAsync(string tableName, Dictionary<long, List<SharedVariableListDataRowItemModel>> rows, int[] deletedRowIDs, int userID)
	{
		// Only String-typed cells with a non-null value are counted, by the length of their string
		// form; for example, a value "abc" in column Name gives ("Name", 3).
		var capacityWrites = rows.Values
			.SelectMany(items => items)
			.Where(ri => ri.Type == SharedVariableListColumnTypeEnum.String && ri.Value != null)
			.Select(ri => (ri.ColumnName, Convert.ToString(ri.Value)?.Length ?? 0))
			.ToList();
		return WriteWithCapacityRetryAsync(
			tableName,
			capacityWrites,
			() => SaveVariableListRows(rows, tableName, deletedRowIDs));
	}

	public async Task<DataTable> GetAllTableDataAsync(string tableName)
	{
		// The NOLOCK hint reads without taking shared locks, so uncommitted rows from other
		// transactions can appear in the result.
		var sqlQuery = $"SELECT * FROM variablelist.{DataTableHelper.QuoteIdentifier(tableName)} WITH (NOLOCK) ORDER BY ID";

		 await using SqlConnection conn = new SqlConnection(_connectionString);

		await conn.OpenAsync();

		await using SqlCommand cmd = new SqlCommand(sqlQuery, conn);

		await using var reader = await cmd.ExecuteReaderAsync();

		var resultTable = new DataTable();
		// Load builds the table's columns from the reader's schema and pulls every row into memory
		// before the connection is disposed.
		resultTable.Load(reader);

		return resultTable;
	}


	/// <summary>
	/// Returns all distinct values of a column (non-null), sorted.
	/// </summary>
	public async Task<List<string>> GetDistinctColumnValuesAsync(string tableName, string columnName)
	{
		var result = new List<string>();
		// Blank names return an empty list before any connection is opened.
		if (string.IsNullOrWhiteSpace(tableName) || string.IsNullOrWhiteSpace(columnName))
			return result;

		await using SqlConnection conn = new SqlConnection(_connectionString);
		await conn.OpenAsync();

		// Bracket-quote both names (escape closing brackets)
		var safeTable = tableName.Replace("]", "]]");
		var safeColumn = columnName.Replace("]", "]]");
		// Doubling ] keeps a name inside its brackets; for example, the column a]b becomes [a]]b].
		var sqlQuery = $"SELECT DISTINCT [{safeColumn}] FROM variablelist.[{safeTable}] WITH (NOLOCK) WHERE [{safeColumn}] IS NOT NULL ORDER BY [{safeColumn}]";

		await using SqlCommand cmd = new SqlCommand(sqlQuery, conn);
		await using var reader = await cmd.ExecuteReaderAsync();

		while (await reader.ReadAsync())
		{
			var value = reader.GetValue(0);
			// The query already filters out NULLs, so this check only guards the conversion;
			// Convert.ToString formats non-string values with the current culture.
			if (value is not null && value != DBNull.Value)
				result.Add(Convert.ToString(value));
		}

		return result;
	}

	/// <summary>
	/// Bulk-inserts data rows into an existing table. The ID column is left to
	/// the table's identity; all other columns are copied from the source rows
	/// by column name.
	/// </summary>
	public async Task InsertTableRowsAsync(string tableName, DataTable sourceData)
	{
		// Skip no-op writes entirely.
		if (sourceData.Rows.Count == 0)
			return;

		// An empty list means the source has only an ID column, and returning here also keeps
		// InsertRowsAsync from dividing by zero.
		var columnNames = GetInsertableColumnNames(sourceData);
		if (columnNames.Count == 0)
			return;

		// Every string cell of the inserted columns counts toward the capacity check.
		var capacityWrites = new List<(string Column, int Length)>();
		foreach (DataColumn column in sourceData.Columns)
		{
			// The ID column is skipped here just as GetInsertableColumnNames skips it, so the
			// capacity list covers only columns that are actually written.
			if (column.DataType != typeof(string) || string.Equals(column.ColumnName, "ID", StringComparison.OrdinalIgnoreCase))
				continue;

			foreach (DataRow row in sourceData.Rows)
			{
				// DBNull cells fail the pattern match and are not counted.
				if (row[column] is string text)
					capacityWrites.Add((column.ColumnName, text.Length));
			}
		}

		await WriteWithCapacityRetryAsync(
			tableName,
			capacityWrites,
			() => InsertTableRowsCoreAsync(tableName, sourceData, columnNames)).ConfigureAwait(false);
	}

	private async Task InsertTableRowsCoreAsync(string tableName, DataTable sourceData, List<string> columnNames)
	{
		await using SqlConnection conn = new SqlConnection(_connectionString);
		await conn.OpenAsync();

		// The single transaction makes all insert batches commit together or not at all.
		await using var transaction = (SqlTransaction)await conn.BeginTransactionAsync();
		try
		{
			await InsertRowsAsync(conn, transaction, $"variablelist.{DataTableHelper.QuoteIdentifier(tableName)}", sourceData, columnNames);
			await transaction.CommitAsync();
		}
		catch
		{
			await transaction.RollbackAsync();
			throw;
		}
	}

	/// <summary>
	/// Test-data pipeline: deletes all existing rows of the table and inserts the
	/// generated set inside a single transaction, so the table never exists in a
	/// half-applied state (e.g. empty if the insert fails midway).
	/// </summary>
	public async Task ReplaceTableRowsForTestSyncAsync(string tableName, DataTable sourceData)
	{
		// The column list is computed before connecting; an empty list or empty source still lets
		// the DELETE run, so the table ends up empty.
		var columnNames = GetInsertableColumnNames(sourceData);

		await using SqlConnection conn = new SqlConnection(_connectionString);
		await conn.OpenAsync();

		await using var transaction = (SqlTransaction)await conn.BeginTransactionAsync();
		try
		{
			var qualifiedTable = $"variablelist.{DataTableHelper.QuoteIdentifier(tableName)}";

			// The DELETE shares the transaction with the inserts, so a failed insert also rolls
			// back the delete.
			await using (var deleteCommand = new SqlCommand($"DELETE FROM {qualifiedTable}", conn, transaction))
			{
				await deleteCommand.ExecuteNonQueryAsync();
			}

			if (sourceData.Rows.Count > 0 && columnNames.Count > 0)
			{
				await InsertRowsAsync(conn, transaction, qualifiedTable, sourceData, columnNames);
			}

			await transaction.CommitAsync();
		}
		catch
		{
			await transaction.RollbackAsync();
			throw;
		}
	}

	/// <summary>
	/// Columns that receive inserted values: all source columns except the
	/// identity/ID column.
	/// </summary>
	private static List<string> GetInsertableColumnNames(DataTable sourceData)
	{
		return sourceData.Columns
			.Cast<DataColumn>()
			.Where(c => !string.Equals(c.ColumnName, "ID", StringComparison.OrdinalIgnoreCase))
			.Select(c => c.ColumnName)
			.ToList();
	}

	/// <summary>
	/// Multi-row-VALUES inserts within the given transaction. Values are bound as
	/// SqlParameters — strings may contain arbitrary text (e.g. HTML), so no
	/// manual escaping is applied. Rows are split into batches to stay below
	/// SQL Server's parameter limit (2,100 per request).
	/// </summary>
	private static async Task InsertRowsAsync(
		SqlConnection conn,
		SqlTransaction transaction,
		string qualifiedTable,
		DataTable sourceData,
		List<string> columnNames)
	{
		// Callers must pass at least one column, or this divides by zero. With 7 columns, for
		// example, a batch holds 285 rows, which is 1,995 parameters.
		var batchSize = Math.Max(1, 2000 / columnNames.Count);
		var columnsList = string.Join(", ", columnNames.Select(c => DataTableHelper.QuoteIdentifier(c)));

		int batchStart = 0;
		while (batchStart < sourceData.Rows.Count)
		{
			// The SQL text, parameters and counter start fresh for each batch, so parameter names
			// restart at @param1 for each command.
			StringBuilder stringBuilder = new StringBuilder();
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			int parameterCounter = 0;

			int batchEnd = Math.Min(batchStart + batchSize, sourceData.Rows.Count);
			for (int rowIndex = batchStart; rowIndex < batchEnd; rowIndex++)
			{
				DataRow row = sourceData.Rows[rowIndex];

				// Each row gets its own INSERT statement; all statements of a batch go to the
				// server in one command.
				stringBuilder.Append($"INSERT INTO {qualifiedTable} ({columnsList}) VALUES (");
				for (int c = 0; c < columnNames.Count; c++)
				{
					parameterCounter++;
					var paramName = $"@param{parameterCounter}";
					// A null cell value is replaced with DBNull.Value, because a parameter needs
					// DBNull to send SQL NULL.
					parameters.Add(paramName, row[columnNames[c]] ?? DBNull.Value);

					if (c > 0)
						stringBuilder.Append(", ");
					stringBuilder.Append(paramName);
				}
				stringBuilder.AppendLine(");");
			}

			await using var command = new SqlCommand(stringBuilder.ToString(), conn, transaction);
			foreach (var parameter in parameters)
			{
				// AddWithValue infers each parameter's SQL type from the runtime type of the cell
				// value.
				command.Parameters.AddWithValue(parameter.Key, parameter.Value);
			}

			await command.ExecuteNonQueryAsync();

			batchStart = batchEnd;
		}
	}

	public Task UpdateTableCellDataAsync(string tableName, long rowKey, SharedVariableListDataRowItemModel cellData, int userId)
	{
		// A cell counts toward the capacity check only when it is String-typed and non-null; any
		// other cell passes an empty list.
		var capacityWrites = cellData.Type == SharedVariableListColumnTypeEnum.String && cellData.Value != null
			? new[] { (cellData.ColumnName, Convert.ToString(cellData.Value)?.Length ?? 0) }
			: Array.Empty<(string Column, int Length)>();
		return WriteWithCapacityRetryAsync(
			tableName,
			capacityWrites,
			() => UpdateTableCellDataCoreAsync(tableName, rowKey, cellData));
	}

	private async Task UpdateTableCellDataCoreAsync(string tableName, long rowKey, SharedVariableListDataRowItemModel cellData)
	{

		await using SqlConnection conn = new SqlConnection(_connectionString);
		await conn.OpenAsync();

		var stringBuilder = new StringBuilder();
		// The server-side TRY/CATCH rolls back the update on error, and THROW raises the error
		// again so ExecuteNonQueryAsync throws a SqlException.
		stringBuilder.AppendLine("BEGIN TRANSACTION");
		stringBuilder.AppendLine("BEGIN TRY");
		stringBuilder.AppendLine($"UPDATE variablelist.{DataTableHelper.QuoteIdentifier(tableName)}");
		stringBuilder.AppendLine("SET");
		var sqlValue = DataTableHelper.GetSqlValue(cellData, true);
		stringBuilder.AppendLine($"{DataTableHelper.QuoteIdentifier(cellData.ColumnName)} = @paramValue");
		// rowKey is a long, so interpolating it into the SQL text cannot change the statement's
		// shape.
		stringBuilder.AppendLine($"WHERE ID = {rowKey}");
		stringBuilder.AppendLine("");
		stringBuilder.AppendLine("COMMIT");
		stringBuilder.AppendLine("END TRY");
		stringBuilder.AppendLine("BEGIN CATCH");
		stringBuilder.AppendLine("ROLLBACK;");
		stringBuilder.AppendLine("THROW;");
		stringBuilder.AppendLine("END CATCH");

		var sqlQry = stringBuilder.ToString();

		await using SqlCommand command = new SqlCommand(sqlQry, conn);

		// The payload travels as a SqlParameter — no quote escaping.
		command.Parameters.Add("@paramValue", SqlDbType.VarChar).Value = sqlValue;

		await command.ExecuteNonQueryAsync();
	}

	/// <summary>
	/// Update all the Shared Variable Lists that are not linked correctly and that are ok, based on
	/// Shared Variable List Object Name and The Object id if found in the Sql Server
	/// </summary>
	private async Task UpdateVariableListDBObjectIDsAsync()
	{
		await using SqlConnection conn = new SqlConnection(_connectionString);
		await conn.OpenAsync();

		var stringBuilder = new StringBuilder();

		// The statements run in order in one batch: first, names are filled in from stored IDs
		// where the name is missing.
		stringBuilder.AppendLine($"UPDATE [dbo].[SharedVariableLists] SET [SharedVariableListDBObjectName] =  OBJECT_SCHEMA_NAME(SharedVariableListDBObjectID) + '.' +  OBJECT_NAME(SharedVariableListDBObjectID) WHERE [SharedVariableListDBObjectName] IS NULL ");
		stringBuilder.AppendLine();
		// Second, IDs that no longer resolve, or that point outside the variablelist schema, are
		// looked up again by name; OBJECT_ID yields NULL when the name does not exist.
		stringBuilder.AppendLine($"UPDATE [dbo].[SharedVariableLists] SET [SharedVariableListDBObjectID] = OBJECT_ID([SharedVariableListDBObjectName]) WHERE OBJECT_NAME([SharedVariableListDBObjectID]) IS NULL OR(OBJECT_SCHEMA_NAME(SharedVariableListDBObjectID) <> 'variablelist')");
		stringBuilder.AppendLine();
		// Third, names of rows whose IDs resolve inside variablelist are rewritten to the current
		// schema.name, so renamed tables are picked up.
		stringBuilder.AppendLine("UPDATE [dbo].[SharedVariableLists] SET [SharedVariableListDBObjectName] =  OBJECT_SCHEMA_NAME(SharedVariableListDBObjectID) + '.' +  OBJECT_NAME(SharedVariableListDBObjectID) WHERE OBJECT_NAME([SharedVariableListDBObjectID]) IS NOT NULL AND OBJECT_SCHEMA_NAME(SharedVariableListDBObjectID) = 'variablelist' AND ([SharedVariableListDBObjectName] IS NULL OR [SharedVariableListDBObjectName] <> OBJECT_SCHEMA_NAME(SharedVariableListDBObjectID) + '.' + OBJECT_NAME(SharedVariableListDBObjectID))");

		var sqlQry = stringBuilder.ToString();

		await using SqlCommand cmd = new SqlCommand(sqlQry, conn);
		// The scalar result is discarded; the call only runs the updates.
		await cmd.ExecuteScalarAsync();
	}

	public async Task<List<SharedVariableList>> GetSharedVariableListsAsync(string userGroupKey)
	{
		// The link repair runs on every call, before the user group is read.
		await UpdateVariableListDBObjectIDsAsync();

		// Lowering both sides makes the key match case-insensitive.
		var userGroup = await Context.UserGroups.Where(p => p.Key.ToLower() == userGroupKey.ToLower())
			.Include(p => p.UserGroupSharedVariableLists)
			.ThenInclude(p => p.SharedVariableList)
			.FirstOrDefaultAsync();

		// FirstOrDefaultAsync yields null when no group matches the key, and an empty list is
		// returned then.
		return userGroup?.UserGroupSharedVariableLists.Select(p => p.SharedVariableList).ToList() ?? new List<SharedVariableList>();
	}

	public async Task<DataTable> GetSharedVariableListDataAsync(string userGroupKey, string name, bool isAscendingOrder, int? maxRows, VariableListFilterOptionModel filterOptionModel, int? skipRows = null)
	{
		return await GetDataTableAsync(name, isAscendingOrder, maxRows, userGroupKey, filterOptionModel, skipRows);
	}

	public Task<Dictionary<string, int>> GetSharedVariableListsByNamesAsync(string[] listNames)
	{
		// Names match case-insensitively, but the dictionary keys are the names as stored; two
		// stored lists with the same Name would make ToDictionaryAsync throw.
		return Context.SharedVariableLists
			.Where(l => listNames.Select(s => s.ToLower()).Contains(l.Name.ToLower()))
			.ToDictionaryAsync(l => l.Name, l => l.SharedVariableListId);
	}

	public async Task<SharedVariableList?> GetSharedVariableListsByNameAsync(string listName)
	{
		return await Context.SharedVariableLists
			.Where(l => l.Name.ToLower() == listName.ToLower())
			.FirstOrDefaultAsync();
	}

	public async Task<int?> GetSharedVariableListByNameAsync(string listName)
	{
		int existingListID = await Context.SharedVariableLists
			.Where(l => l.Name.ToLower() == listName.ToLower())
			.Select(l => l.SharedVariableListId)
			.FirstOrDefaultAsync();

		return existingListID;
	}
}
