/*
 * Creates a new table in the variablelist schema, fills it with the given rows and registers it as
 * a shared variable list owned by a user and linked to that user's group. The work runs in stages
 * on separate connections: the CREATE TABLE commits on its own, the row inserts share one
 * transaction, and the registration runs as a third batch. String value lengths are passed to
 * EnsureStringColumnCapacityAsync between creating the table and inserting rows. If the import or
 * the registration fails, the new table is dropped before the exception is rethrown.
 */
using System.Text;
using Obdenix.HUB.Common;
using Obdenix.HUB.Common.Extensions;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Common.Models;
using Microsoft.Data.SqlClient;

namespace Obdenix.HUB.Data.Repositories;

public partial class SharedVariableListRepository : Repository<Models.SharedVariableList>
{
    /// <summary>
    /// Returns the new SharedVariableLists ID, or -1 if the registration batch returns no value,
    /// together with the IDs that SQL Server generated for the inserted rows.
    /// </summary>
    public async Task<(int VariableListID, List<long> InsertedRows)> CreateAndFillListAsync(
        string tableName, 
        List<Models.SharedVariableListSchemaColumnData> columns,
        Dictionary<long, List<SharedVariableListDataRowItemModel>> rows, 
        string? description,
        int? userId)
    {
        // Set once the import transaction commits, so the catch block does not roll back a
        // transaction that has already completed.
        var committed = false;
        await using var connection = new SqlConnection(_connectionString);
        await connection.OpenAsync();

        var sbCreateTable = new StringBuilder();
        // The CREATE TABLE has its own transaction and TRY/CATCH, so a failed create is rolled
        // back and rethrown before any later stage runs.
        sbCreateTable.AppendLine($"BEGIN TRANSACTION");
        sbCreateTable.AppendLine($"BEGIN TRY");
        sbCreateTable.AppendLine($"CREATE TABLE [variablelist].{DataTableHelper.QuoteIdentifier(tableName)}(");
        sbCreateTable.AppendLine("[ID] [bigint] IDENTITY(1,1) NOT NULL");
        foreach (var column in columns)
        {
            // Every column is NOT NULL, so each one gets a DEFAULT: the supplied default converted
            // for the column type, or the type's own default definition when none is given.
            var defaultValue = $"DEFAULT ";
            defaultValue += 
                column.DefaultValue != null ? 
                    $"(({DataTableHelper.GetSqlValueFromString(column.DefaultValue, column.Type)}))" : 
                    DataTableHelper.GetSqlServerColumnTypeDefinitionDefault(column.Type);
            
            sbCreateTable.AppendLine($",{DataTableHelper.QuoteIdentifier(column.Name)} {DataTableHelper.GetSqlServerColumnTypeDefinition(column.Type, column.MaxLength)} NOT NULL {defaultValue}");
        }
        // The table name is bracket-escaped by hand here because it sits inside the bracketed
        // constraint name, where QuoteIdentifier is not used.
        sbCreateTable.AppendLine($"CONSTRAINT [PK_{tableName.Replace("]","]]")}_{IdentifierHelper.GenerateID()}] PRIMARY KEY CLUSTERED");
        sbCreateTable.AppendLine($"([ID] ASC) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]");
        sbCreateTable.AppendLine($") ON [PRIMARY]");
        sbCreateTable.AppendLine($"COMMIT");
        sbCreateTable.AppendLine($"END TRY");
        sbCreateTable.AppendLine($"BEGIN CATCH");
        sbCreateTable.AppendLine($"ROLLBACK;");
        sbCreateTable.AppendLine($"THROW;");
        sbCreateTable.AppendLine("END CATCH");

        var sql = sbCreateTable.ToString();
        await using var createCmd = new SqlCommand(sql, connection);
        await createCmd.ExecuteNonQueryAsync();

        // Runs before the capacity check below, so that check comes after this table name's cache
        // entry is cleared.
        ListColumnGrowthHelper.InvalidateCache("variablelist", tableName);

        // Collects one (column name, text length) pair for every non-null string item in every
        // row, so a column can appear many times.
        var stringEntries = rows.Values
            .SelectMany(items => items)
            .Where(ri => ri.Type == SharedVariableListColumnTypeEnum.String && ri.Value != null)
            .Select(ri => (ri.ColumnName, Len: Convert.ToString(ri.Value)?.Length ?? 0))
            .ToList();
        await EnsureStringColumnCapacityAsync(tableName, stringEntries).ConfigureAwait(false);

        var objectName = $"[variablelist].{DataTableHelper.QuoteIdentifier(tableName)}";
        var insertedRows = new List<long>();
        // The import uses a new connection with one transaction across all batches, so every row
        // is committed or none is.
        await using (var importConnection = new SqlConnection(_connectionString))
        {
            await importConnection.OpenAsync();
            await using var transaction = (SqlTransaction)await importConnection.BeginTransactionAsync();

            try
            {
                // Rows per batch is 2000 divided by the item count of the first row, keeping each
                // batch near 2000 parameters. For example, 8 columns gives 250 rows per batch.
                // Empty input uses a divisor of 1.
                var batchSize = 2000 / (rows.Count <= 0 ? 1 : rows.First().Value.Count);
                var batches = rows.Batch(batchSize);
                foreach (var batch in batches)
                {
                    var kv = new StringBuilder();

                    // Within a batch, the INSERT statements run in descending key order, so the
                    // inserted IDs are collected in that order.
                    var rowsOrdered = batch.OrderByDescending(p => p.Key)
                        .ToDictionary(x => x.Key, x => x.Value);

                    var parameters = new Dictionary<string, object>();
                    // Parameter numbering starts again at @p0 for each batch, because every batch
                    // is its own command.
                    int p = 0;
                    bool anyRows = false;

                    foreach (var row in rowsOrdered)
                    {
                        anyRows = true;
                        kv.AppendLine($"INSERT INTO variablelist.{DataTableHelper.QuoteIdentifier(tableName)} (");
                        foreach (var column in row.Value)
                        {
                            string columnHasComma = ",";
                            // The last item of a row gets no trailing comma, which closes both the
                            // column list and the value list.
                            if (row.Value.IndexOf(column) == row.Value.Count - 1)
                                columnHasComma = "";

                            kv.Append($"{DataTableHelper.QuoteIdentifier(column.ColumnName)}{columnHasComma} ");
                        }
                        kv.Append(")");
                        kv.AppendLine("OUTPUT INSERTED.ID");
                        kv.AppendLine(" VALUES (");
                        foreach (var column in row.Value)
                        {
                            string columnHasComma = ",";
                            if (row.Value.IndexOf(column) == row.Value.Count - 1)
                                columnHasComma = "";
                            var pName = GetNextParameterName(ref p);
                            // Values are bound as parameters rather than written into the SQL
                            // text.
                            parameters.Add(pName, DataTableHelper.GetSqlValue(column, true));
                            kv.Append($"{pName}{columnHasComma}");
                        }
                        kv.Append(")");
                        kv.AppendLine("");
                    }

                    var insertSql = kv.ToString();
                    await using (var cmd = new SqlCommand(insertSql, importConnection, transaction))
                    {
                        cmd.CommandTimeout = ImportCommandTimeoutSeconds;
                        foreach (var parameter in parameters)
                        {
                            cmd.Parameters.AddWithValue(parameter.Key, parameter.Value);
                        }

                        // When a batch contains no rows, the empty command text is executed
                        // without reading results.
                        if (anyRows)
                        {
                            // Each INSERT with OUTPUT INSERTED.ID returns its own result set. The
                            // loop moves through all of them and reads only the single-column
                            // ones, which hold the new IDs.
                            await using var oReader = await cmd.ExecuteReaderAsync();

                            do
                            {
                                if (oReader.FieldCount == 1)
                                {
                                    while (await oReader.ReadAsync())
                                    {
                                        var id = Convert.ToInt64(oReader.GetValue(0));
                                        insertedRows.Add(id);
                                    }
                                }
                            } while (await oReader.NextResultAsync());
                        }
                        else
                        {
                            await cmd.ExecuteNonQueryAsync();
                        }
                    }
                }

                // The import commits before the registration runs, so a registration failure has
                // to remove the table explicitly rather than rely on a rollback.
                await transaction.CommitAsync();
                committed = true;
                
                var sbSv = new StringBuilder();
                sbSv.AppendLine($"BEGIN TRANSACTION");
                sbSv.AppendLine($"BEGIN TRY");
                sbSv.AppendLine($"DECLARE @ObjectID INT");
                sbSv.AppendLine($"SET @ObjectID = OBJECT_ID(@ObjectName)");
                // userId is an int?, so it is written into the SQL either as a number or as the
                // literal NULL.
                sbSv.AppendLine($"INSERT INTO [dbo].[SharedVariableLists] ([SharedVariableListDBObjectID], [SharedVariableListDBObjectName], [Description], [OwnerUserID]) VALUES (@ObjectID, @ObjectDBName, @Description, {(userId == null ? "NULL" : userId)});");
                sbSv.AppendLine($"DECLARE @SharedVariableList INT");
                sbSv.AppendLine($"SET @SharedVariableList = SCOPE_IDENTITY();");
                sbSv.AppendLine($"DECLARE @UserGroupID INT");
                // If the user belongs to no group, or userId is null (UserId = NULL matches no
                // row), @UserGroupID stays NULL when the link row is inserted.
                sbSv.AppendLine($"SELECT TOP 1 @UserGroupID = UserGroupID FROM UserGroupUsers Where UserId = {(userId == null ? "NULL" : userId)}");
                sbSv.AppendLine($"INSERT INTO [dbo].[UserGroupSharedVariableLists]([UserGroupID],[SharedVariableListID]) VALUES (@UserGroupID, @SharedVariableList)");
                sbSv.AppendLine($"SELECT @SharedVariableList AS InsertedSharedVariableListID");
                sbSv.AppendLine($"COMMIT");
                sbSv.AppendLine($"END TRY");
                sbSv.AppendLine($"BEGIN CATCH");
                // On failure the registration is rolled back and the already-committed data table
                // is dropped, then the error is rethrown to the C# catch below.
                sbSv.AppendLine($"IF @@TRANCOUNT > 0");
                sbSv.AppendLine($"    ROLLBACK;");                
                sbSv.AppendLine($"IF OBJECT_ID(@ObjectName) IS NOT NULL");
                sbSv.AppendLine($"    EXEC(N'DROP TABLE ' + @ObjectName);");                
                sbSv.AppendLine($"THROW;");
                sbSv.AppendLine($"END CATCH");

                await using var registerConnection = new SqlConnection(_connectionString);
                await registerConnection.OpenAsync();
                var sqlSv = sbSv.ToString();
                await using var svCmd = new SqlCommand(sqlSv, registerConnection);
                svCmd.Parameters.AddWithValue("@ObjectName", objectName);
                // The stored name is the unquoted schema.table text. The quoted @ObjectName is
                // used only for OBJECT_ID and DROP TABLE.
                svCmd.Parameters.AddWithValue("@ObjectDBName", $"variablelist.{tableName}");
                svCmd.Parameters.AddWithValue("@Description", description ?? string.Empty);
                // ExecuteScalarAsync reads the first column of the first row, which is the SELECT
                // of the new list ID.
                var variableListId = (int?)await svCmd.ExecuteScalarAsync();
                return (VariableListID:variableListId ?? -1, InsertedRows:insertedRows);
            }
            catch (Exception)
            {
                // After a commit, the failure came from the registration stage, so there is
                // nothing to roll back here.
                if (!committed)
                {
                    await transaction.RollbackAsync();
                }

                // The drop is best effort: its own errors are swallowed so that the bare throw
                // rethrows the original exception.
                try
                {
                    var sbDrop = new StringBuilder();
                    sbDrop.AppendLine($"IF OBJECT_ID(@ObjectName) IS NOT NULL");
                    sbDrop.AppendLine($"    EXEC(N'DROP TABLE ' + @ObjectName);");
                    await using var dropConnection = new SqlConnection(_connectionString);
                    await dropConnection.OpenAsync();
                    var dropSql = sbDrop.ToString();
                    await using var cmd = new SqlCommand(dropSql, dropConnection);
                    cmd.Parameters.AddWithValue("@ObjectName", objectName);
                    await cmd.ExecuteNonQueryAsync();
                }
                catch
                {
                }
                throw;
            }
        }
    }

    /// <summary>The next parameter name of a batch, "@p0", "@p1", ...; counts <paramref name="p"/> on.</summary>
    private static string GetNextParameterName(ref int p) => "@p" + p++;
}
