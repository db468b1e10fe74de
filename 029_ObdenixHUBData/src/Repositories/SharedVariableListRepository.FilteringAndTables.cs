using System.Data;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Common.Models.VariableListFilterOptionModels;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Common.Extensions;
using Obdenix.HUB.Common.Resources;
using Newtonsoft.Json;

namespace Obdenix.HUB.Data.Repositories
{
    public partial class SharedVariableListRepository : Repository<SharedVariableList>
    {
        /// <summary>
        /// Gets the count of rows for a filtered shared variable list.
        /// </summary>
        public async Task<int> GetFilteredRowsCountAsync(string tableName, int userId, string filterParams, bool invert)
        {
            int? parsedRowsCount = null;
            if (invert == false)
            {
                // A constant count is tried only for the non-inverted filter. A null result, or an
                // inverted filter, falls through to a full count calculation.
                parsedRowsCount = await SharedVariableListRepository.TryGetConstantCountAsync(TableFilterHelper.GetSqlServerCountQuery(tableName, filterParams));
            }

            // The fallback runs whenever no constant count was parsed, including when invert is
            // true.
            return parsedRowsCount ?? await this.CountEntriesByFilterAsync(tableName, userId, filterParams, invert);
        }


        /// <summary>
        /// This method delates rows from a shared variable list table, which can be filtered or inverted using the 'filterParams' and 'inverted' parameters,
        /// and returns a list of long numbers representing the IDs of the deleted rows.
        /// </summary>
        /// <param name="tableName">name of table</param>
        /// <param name="userId">user id</param>
        /// <param name="filterParams">Filter Params</param>
        /// <param name="invert">Should the rows not matching the filter be deleted instead</param>
        public async Task<List<long>> DeleteTableDataByFilterAsync(string tableName, int userId, string filterParams, bool invert)
        {
            // Table names are matched case-insensitively against the lists visible to this user,
            // before any SQL runs against the table.
            var anyTablesForCurrentUser = await GetUserSharedVariableListsQuery(userId).AnyAsync(p => p.Name.ToLower() == tableName.ToLower());
            if (!anyTablesForCurrentUser)
            {
                throw new Exception(ResourcesHelper.GetValue("_General_UserDoesNotHaveTableWithName_0", tableName));
            }

            await using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync();

            var tableExpression = $"[variablelist].{DataTableHelper.QuoteIdentifier(tableName)}";
            // The WHERE clause is built over the same table expression the DELETE targets, so
            // filter columns resolve against that table.
            var whereClause = await this.BuildStrictFilterWhereClauseAsync(conn, tableExpression, filterParams);
            // An empty clause would turn the DELETE into one that removes every row, or none when
            // inverted, so a filter is required.
            if (string.IsNullOrEmpty(whereClause))
            {
                throw new Exception("A filter is required to delete rows by filter.");
            }

            // Inverted deletion removes every row whose ID is not in the filtered set. Both forms
            // return the deleted IDs through OUTPUT DELETED.ID.
            var commandText = invert
                ? $"DELETE FROM {tableExpression} OUTPUT DELETED.ID WHERE ID NOT IN (SELECT ID FROM {tableExpression} {whereClause})"
                : $"DELETE FROM {tableExpression} OUTPUT DELETED.ID {whereClause}";

            var deletedRowIds = new List<long>();
            await using var cmd = new SqlCommand(commandText, conn)
            {
                CommandTimeout = ImportCommandTimeoutSeconds
            };
            await using var reader = await cmd.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                // Convert.ToInt64 accepts int or bigint ID columns alike.
                deletedRowIds.Add(Convert.ToInt64(reader.GetValue(0)));
            }

            return deletedRowIds;
        }


        /// <summary>
        /// This method is responsible for deleting a table in a shared variable list. It checks whether the
        /// given shared variable list has a table with the provided name and if the user has permission to delete the table.
        /// If so, it proceeds to delete the table, its corresponding triggers, and associated procedures and functions.
        /// </summary>
        /// <param name="sharedVariableListID">Variable list Id</param>
        /// <param name="tableName">Table Name</param>
        /// <param name="userId">User Id</param>
        /// <param name="shouldDeleteGroup">Should group get deleted</param>
        /// <param name="sharedVariableListGroupId">Variable list group Id</param>
        public async Task<bool> DeleteTable(int sharedVariableListID, string tableName, int userId, bool shouldDeleteGroup = false, int sharedVariableListGroupId = 0)
        {
            var anyTablesForCurrentUser = await GetUserSharedVariableListsQuery(userId).AnyAsync(p => p.SharedVariableListId == sharedVariableListID && p.Name.ToLower() == tableName.ToLower());
            if (!anyTablesForCurrentUser)
            {
                throw new Exception(ResourcesHelper.GetValue("_General_UserDoesNotHaveTableWithName_0", tableName));
            }

            return await DeleteTable(sharedVariableListID, tableName, shouldDeleteGroup, sharedVariableListGroupId);
        }
        /// <summary>
        /// This method deletes a table, along with its associated triggers, procedures, and functions,
        /// from the database for a given shared variable list ID and table name. Optionally, it can also
        /// delete the shared variable list group if the 'shouldDeleteGroup' flag is set to true.
        /// </summary>
        public async Task<bool> DeleteTable(int sharedVariableListID, string tableName, bool shouldDeleteGroup = false, int sharedVariableListGroupId = 0)
        {
            bool ret;
            // FirstAsync throws when the list has no row, so nothing is dropped for an unknown
            // list.
            var sharedVariableList = await Context.SharedVariableLists.Where(p => p.SharedVariableListId == sharedVariableListID).FirstAsync();
            using (var connection = new SqlConnection(_connectionString))
            {
                await connection.OpenAsync();

                // Triggers, procedures, functions and security policies are found by the name
                // prefix "tableName_". The LIKE pattern is not escaped, so underscores or percent
                // signs in the name act as wildcards and can match objects of other tables.
                var triggerRows = new SqlCommand("SELECT name FROM sys.triggers WHERE name LIKE @prefix + '%'", connection);
                triggerRows.Parameters.AddWithValue("@prefix", tableName + "_");
                var result = await triggerRows.ExecuteReaderAsync();
                var list = new List<string>();
                while (await result.ReadAsync())
                    list.Add(result.GetString(0));
                // Each reader is disposed before its DROP commands run, because the connection
                // allows only one open reader at a time.
                await result.DisposeAsync();
                foreach (var triggerName in list)
                {
                    var cmd = new SqlCommand($"DROP TRIGGER {DataTableHelper.QuoteIdentifier(triggerName)}", connection);
                    await cmd.ExecuteNonQueryAsync();
                }

                // Scalar functions (type FN) are listed with the procedures but dropped with DROP
                // PROCEDURE.
                var proceduresAndFunctionsRows = new SqlCommand("SELECT name FROM sys.procedures WHERE name LIKE @prefix + '%' UNION SELECT name FROM sys.objects WHERE type = 'FN' AND name LIKE @prefix + '%'", connection);
                proceduresAndFunctionsRows.Parameters.AddWithValue("@prefix", tableName + "_");
                result = await proceduresAndFunctionsRows.ExecuteReaderAsync();
                list = new List<string>();
                while (await result.ReadAsync())
                    list.Add(result.GetString(0));
                await result.DisposeAsync();
                foreach (var prozName in list)
                {
                    var cmd = new SqlCommand($"DROP PROCEDURE {DataTableHelper.QuoteIdentifier(prozName)}", connection);
                    await cmd.ExecuteNonQueryAsync();
                }

                // Security policies are dropped before the table, since SQL Server will not drop a
                // table that a policy still references.
                var securityPolicyRows = new SqlCommand("SELECT name FROM sys.security_policies WHERE name LIKE @prefix + '%'", connection);
                securityPolicyRows.Parameters.AddWithValue("@prefix", tableName + "_");
                result = await securityPolicyRows.ExecuteReaderAsync();
                list = new List<string>();
                while (await result.ReadAsync())
                    list.Add(result.GetString(0));
                await result.DisposeAsync();
                foreach (var secPolicyName in list)
                {
                    var cmd = new SqlCommand($"DROP SECURITY POLICY {DataTableHelper.QuoteIdentifier(secPolicyName)}", connection);
                    await cmd.ExecuteNonQueryAsync();
                }

                // The table is dropped only after its dependent objects are removed; IF EXISTS
                // makes a table that is already gone a no-op.
                var tableCommand = new SqlCommand("DROP TABLE IF EXISTS [variablelist]." + DataTableHelper.QuoteIdentifier(tableName), connection);
                await tableCommand.ExecuteNonQueryAsync();

                // The group's policy is dropped only for a positive group id, so the default of 0
                // leaves every group policy in place.
                if (shouldDeleteGroup && sharedVariableListGroupId > 0)
                {
                    var command = new SqlCommand($"DROP SECURITY POLICY IF EXISTS [variablelist].[rls_{DataTableHelper.QuoteIdentifier(sharedVariableListGroupId.ToString())}]", connection);
                    await command.ExecuteNonQueryAsync();
                }

                // The list row is removed only after the SQL objects are dropped. The result is
                // true when SaveChanges wrote at least one change. Its links to user groups and the
                // users' settings of the list go with it: their keys to the list do not cascade.
                Context.UserGroupSharedVariableLists.RemoveRange(Context.UserGroupSharedVariableLists.Include(p => p.Permissions).Where(p => p.SharedVariableListId == sharedVariableListID));
                Context.SharedVariableListColumnUserSettings.RemoveRange(Context.SharedVariableListColumnUserSettings.Where(p => p.SharedVariableListId == sharedVariableListID));
                Context.SharedVariableListUserSettings.RemoveRange(Context.SharedVariableListUserSettings.Where(p => p.SharedVariableListId == sharedVariableListID));
                Context.SharedVariableLists.Remove(sharedVariableList);
                ret = (await Context.SaveChangesAsync()) > 0;
            }

            return ret;
        }


        /// <summary>
        /// This method retrieves the data table structure of a specified table in a shared variable list.
        /// It retrieves the table structure, including column names, based on the specified table name and
        /// user id.
        /// </summary>
        public async Task<DataTable> GetDataTableStructureAsync(string tableName, int? userId = null, bool validateAgainstCurrentUserGroup = true)
        {
            var anyTablesForUser = false;

            if (userId.HasValue)
            {
                if (validateAgainstCurrentUserGroup)
                {
                    // Without a userId the check stays false and the call always throws.
                    anyTablesForUser = await GetUserSharedVariableListsQuery(userId.Value).AnyAsync(p => p.Name.ToLower() == tableName.ToLower());
                }
                else
                {
                    // Skipping the group check still requires the user to see at least one list
                    // owned by someone else; the table name is then not checked.
                    anyTablesForUser = await CanUserManageOtherLists(userId.Value);
                }
            }

            if (!anyTablesForUser)
            {
                throw new Exception(ResourcesHelper.GetValue("_General_UserDoesNotHaveTableWithName_0", tableName));
            }

            await using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync();
            // WHERE 1 = 0 returns no rows, so DataTable.Load builds only the column schema;
            // callers use it to read column names without transferring data.
            await using var cmd = new SqlCommand("SELECT * FROM variablelist." + DataTableHelper.QuoteIdentifier(tableName) + " WHERE 1 = 0 ORDER BY ID Desc", conn);
            await using var reader = await cmd.ExecuteReaderAsync();
            var dtSchema = new DataTable();
            dtSchema.Load(reader);

            return dtSchema;
        }


        /// <summary>
        /// This method retrieves a datatable from a shared variable list using various filters and sorting options,
        /// and returns a tuple containing the retrieved datatable, the total number of rows that match the filter,
        /// and an optional dictionary containing cell values grouped by row number.
        /// </summary>
        /// <param name="tableName">Table Name</param>
        /// <param name="userId">User Id</param>
        /// <param name="pageSize"> Pagination page size</param>
        /// <param name="pageIndex"> Pagination page index</param>
        /// <param name="filterParams">Filter Params</param>
        /// <param name="sortingParams">Sorting Params</param>
        public async Task<Tuple<DataTable, int, Dictionary<string, List<object>>>> GetDataTableAsync(string tableName, int userId, int pageSize, int pageIndex, string filterParams, List<Tuple<string, bool>> sortingParams)
        {
            var cols = string.Join(",", (await this.GetDataTableStructureAsync(tableName, userId)).Columns.Cast<DataColumn>().Select(c => "[" + c.ColumnName + "]"));
            // The column list comes from the schema read, which also performs the access check for
            // this user.
            var tableExpression = $"(SELECT {cols} FROM [variablelist].{DataTableHelper.QuoteIdentifier(tableName)})";

            await using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync();
            var whereClause = await this.BuildStrictFilterWhereClauseAsync(conn, tableExpression, filterParams);

            // Example: pageIndex 2 and pageSize 50 give OFFSET 100 ROWS FETCH NEXT 50 ROWS ONLY.
            // OFFSET needs an ORDER BY, so without sorting parameters the rows are paged by ID.
            var pagination = string.Format(" OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY", pageIndex * pageSize, pageSize);

            var sorting = "";
            var cmd = new SqlCommand($"SELECT COUNT(1) FROM {tableExpression} subQuery {whereClause}", conn);

            if (sortingParams?.Any() ?? false)
            {
                sorting = "ORDER BY " + string.Join(",", sortingParams.Select(p => DataTableHelper.QuoteIdentifier(p.Item1) + (p.Item2 ? " ASC" : " DESC")));
            }

            var query = $"SELECT * FROM {tableExpression} subQuery {whereClause} {(sorting == "" ? "ORDER BY ID" : sorting)} {pagination}";
            if (!string.IsNullOrEmpty(sorting))
            {
                // With sorting, the count query also returns the Id and sort-key columns of every
                // matching row.
                cmd = new SqlCommand($"SELECT (SELECT COUNT(1) FROM {tableExpression} subQuery {whereClause}) totalCount, Id, {string.Join(",", sortingParams.Select(p => DataTableHelper.QuoteIdentifier(p.Item1)))} FROM {tableExpression} subQuery {whereClause}", conn);
            }

            // ExecuteScalar reads only the first column of the first row, so totalCount works as
            // the count in both query shapes. A filter matching no rows returns null from the
            // sorted form, which counts as 0.
            var sqlRowsCount = await cmd.ExecuteScalarAsync();
            var rowsCount = Convert.ToInt32(sqlRowsCount);
            var dt = new DataTable();

            cmd = new SqlCommand(query, conn);
            var reader = await cmd.ExecuteReaderAsync();
            // A pageIndex of -1 gives a negative OFFSET in the query built above. Rows are copied
            // by hand here, and the returned count becomes the number of rows actually loaded.
            if (pageIndex == -1 && pageSize > 0)
            {
                while (reader.Read())
                {
                    // Columns are added on every row read, so this branch relies on the column set
                    // it builds when more than one row comes back.
                    for (var i = 0; i < reader.FieldCount; ++i)
                    {
                        dt.Columns.Add(reader.GetName(i));
                    }

                    var dataListArr = new object[dt.Columns.Count];
                    reader.GetValues(dataListArr);
                    dt.Rows.Add(dataListArr);
                }

                rowsCount = dt.Rows.Count;

                for (var i = 0; i < dt.Columns.Count; ++i)
                {
                    dt.Columns[i].AllowDBNull = true;
                }
            }
            else
            {
                dt.Load(reader);
            }

            var columnValuesDictionary = new Dictionary<string, List<object>>();

            // The reader still points at the result of the paged query, already consumed by Load
            // or the loop above. Its columns are the table's own, so a totalCount column is looked
            // up there rather than in the count command.
            if (reader != null)
            {
                var totalCountIndex = -1;
                var idColumnIndex = -1;
                for (var i = 0; i < reader.FieldCount; i++)
                {
                    var columnName = reader.GetName(i);
                    if (columnName == "totalCount")
                    {
                        totalCountIndex = i;
                    }
                    else if (columnName == "Id")
                    {
                        idColumnIndex = i;
                    }
                }

                if (sortingParams?.Any() ?? false)
                {
                    if (totalCountIndex != -1)
                    {
                        while (await reader.ReadAsync())
                        {
                            if (idColumnIndex != -1)
                            {
                                rowsCount = Convert.ToInt32(reader.GetValue(totalCountIndex));

                                // The "as long?" cast gives null unless Id is stored as bigint,
                                // and such rows are then left out of the dictionary.
                                var id = reader.GetValue(idColumnIndex) as long?;

                                if (id != null)
                                {
                                    var rowItem = new List<object>
                                    {
                                        id,
                                    };

                                    for (var i = 0; i < reader.FieldCount; i++)
                                    {
                                        if ((reader.GetName(i) != "totalCount") && (reader.GetName(i) != "Id"))
                                        {
                                            rowItem.Add(reader.GetValue(i));
                                        }
                                    }

                                    // Keys are the row Id as text; each value holds the Id first,
                                    // then the remaining column values in reader order. A
                                    // duplicate Id would make Add throw.
                                    columnValuesDictionary.Add($"{id}", rowItem);
                                }
                            }
                        }
                    }
                }
            }

            return new Tuple<DataTable, int, Dictionary<string, List<object>>>(dt, rowsCount, columnValuesDictionary);
        }


        /// <summary>
        /// This method retrieves a DataTable from a SQL database using ADO.NET,
        /// with optional parameters to filter and sort the data.
        /// </summary>
        public async Task<DataTable> GetDataTableAsync
            (string tableName,
            bool isAscendingOrder,
            int? maxRows,
            string userGroupKey,
            VariableListFilterOptionModel filterOptionModel,
            int? skipRows = null)
        {
            await using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync().ConfigureAwait(false);
            var filterParameters = new List<SqlParameter>();
            var userGroupLists = string.IsNullOrEmpty(filterOptionModel?.SqlScript) ? null
                : await Context.SharedVariableLists.Where(l => l.UserGroupSharedVariableLists.Any(g => g.UserGroup.Key.ToLower() == userGroupKey.ToLower())).Select(l => l.Name).ToListAsync().ConfigureAwait(false);

            var querySting = GetFilterStatement(tableName, userGroupLists, await GetFilterConditionAsync(conn, tableName, filterOptionModel, filterParameters), isAscendingOrder, maxRows, filterOptionModel, skipRows);

            var cmd = new SqlCommand(querySting, conn);
            cmd.Parameters.AddRange(filterParameters.ToArray());
            var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);

            var dt = new DataTable();
            dt.Load(reader);
            return dt;
        }

        /// <summary>
        /// The statement of a list read as its callers set the filter: its SQL script, checked by
        /// <see cref="TSqlHelper"/> to read only <paramref name="userGroupLists"/>; else the filter's
        /// columns (all when none) of the list's rows that meet <paramref name="condition"/>, sorted by
        /// its sort column (ID when none) and paged.
        /// </summary>
        public static string GetFilterStatement(string tableName, IEnumerable<string> userGroupLists, string condition, bool isAscendingOrder, int? maxRows, FilterOptionModel filterOptionModel, int? skipRows)
        {
            if (!string.IsNullOrEmpty(filterOptionModel?.SqlScript))
            {
                var validation = TSqlHelper.ValidateHubListFilterSqlScript(filterOptionModel.SqlScript, userGroupLists);
                return validation.Errors.Count > 0 ? throw new Exception(string.Join(System.Environment.NewLine, validation.Errors)) : validation.FormattedSqlScript;
            }

            var columns = filterOptionModel?.Columns?.Count > 0 ? string.Join(", ", filterOptionModel.Columns.Select(DataTableHelper.QuoteIdentifier)) : "*";
            var sortColumn = string.IsNullOrEmpty(filterOptionModel?.SortColumn) ? "ID" : DataTableHelper.QuoteIdentifier(filterOptionModel.SortColumn);
            return $"SELECT {columns} from variablelist.{DataTableHelper.QuoteIdentifier(tableName)} WITH (NOLOCK)" +
                $" {condition} ORDER BY {sortColumn} {(isAscendingOrder ? "ASC" : "DESC")} " +
                $"{(skipRows == null && maxRows == null ? string.Empty : $" OFFSET {(skipRows == null ? 0 : skipRows)} ROWS FETCH NEXT {(maxRows == null ? "10000000" : $"{maxRows}")} ROWS ONLY")}";
        }

        /// <summary>
        /// The WHERE clause of a filter's conditions: the rows that meet all conditions of the AND
        /// block, or all conditions of any OR block. The values go into <paramref name="parameters"/>;
        /// a column a condition names must be a column of the list. Empty when there is no condition.
        /// </summary>
        private static async Task<string> GetFilterConditionAsync(SqlConnection conn, string tableName, VariableListFilterOptionModel filterOptionModel, List<SqlParameter> parameters)
        {
            var conditionModel = filterOptionModel?.VariableListFilterConditionModel;
            var andBlock = conditionModel?.AndBlockConditionItems ?? new List<ContitionBlockItemModel>();
            var orBlocks = (conditionModel?.OrBlockItems ?? new List<OrBlockItemModel>()).Where(b => b.AndBlockConditionItems?.Count > 0).ToList();
            if (andBlock.Count == 0 && orBlocks.Count == 0)
            {
                return string.Empty;
            }

            // The column types decide how each value is compared.
            var structure = new DataTable();
            await using (var cmd = new SqlCommand($"SELECT * FROM variablelist.{DataTableHelper.QuoteIdentifier(tableName)} WHERE 1 = 0", conn))
            await using (var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false))
            {
                structure.Load(reader);
            }

            string Block(IEnumerable<ContitionBlockItemModel> conditions) => "(" + string.Join(" AND ", conditions.Select(condition =>
            {
                var column = structure.Columns[condition.LeftValue] ?? throw new Exception($"The filter column '{condition.LeftValue}' does not exist in the list.");
                return DataTableHelper.QuoteIdentifier(column.ColumnName) + DataTableHelper.GetSqlOperator(condition.Operator, column.DataType, condition.RightValue, parameters);
            })) + ")";

            var blocks = new List<string>();
            if (andBlock.Count > 0)
            {
                blocks.Add(Block(andBlock));
            }
            blocks.AddRange(orBlocks.Select(b => Block(b.AndBlockConditionItems)));
            return "WHERE " + string.Join(" OR ", blocks);
        }


        /// <summary>
        /// This method retrieves a DataTable object from a SQL database using specified RowIds.
        /// </summary>
        /// <param name="tableName">Table Name</param>
        /// <param name="rowIds">RowIds List</param>
        public async Task<DataTable> GetDataTableAsync(string tableName, List<long> rowIds)
        {
            await using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync().ConfigureAwait(false);

            var cmdTxt =
                $"SELECT * from variablelist.{DataTableHelper.QuoteIdentifier(tableName)} WITH (NOLOCK) WHERE Id IN ({string.Join(",", rowIds)})";

            await using var cmd = new SqlCommand(cmdTxt, conn);
            await using var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);

            var dt = new DataTable();
            dt.Load(reader);
            return dt;
        }


        /// <summary>
        /// This method retrieves the data from a SQL Server database table as a Data Table object asynchronously.
        /// </summary>
        public async Task<DataTable> GetFullDataTableAsync(string tableName, int userId)
        {
            if (!await GetUserSharedVariableListsQuery(userId).AnyAsync(p => p.Name.ToLower() == tableName.ToLower()))
            {
                throw new Exception(ResourcesHelper.GetValue("_General_UserDoesNotHaveTableWithName_0", tableName));
            }

            await using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync();

            // Returns at most the 10000 highest IDs, ordered ascending.
            var cmdTxt = $"SELECT * FROM variablelist.{DataTableHelper.QuoteIdentifier(tableName)} WITH (NOLOCK) WHERE ID IN (SELECT TOP 10000 ID FROM variablelist.{DataTableHelper.QuoteIdentifier(tableName)} ORDER BY ID DESC) ORDER BY ID";
            await using var cmd = new SqlCommand(cmdTxt, conn);
            await using var reader = await cmd.ExecuteReaderAsync();

            var dt = new DataTable();
            dt.Load(reader);
            return dt;
        }


        private async Task<bool> CanUserManageOtherLists(int userId)
        {
            // True when the user's visible lists include at least one owned by another user.
            return await GetUserSharedVariableListsQuery(userId).AnyAsync(p => p.OwnerUserId != userId);
        }


        /// <summary>
        /// Determines the number of rows in a specified table for a given user.
        /// </summary>
        /// <param name="tableName">The name of the table whose row count is being retrieved.</param>
        /// <param name="userId">The id of the user whose data requested..</param>
        /// <param name="validateAgainstCurrentUserGroup"> Flag to indicate whether the user is privileged to access other lists</param>
        /// <returns>The count of rows</returns>
        public async Task<int> GetDataTableRowsCountAsync(string tableName, int userId, bool validateAgainstCurrentUserGroup = true)
        {
            var anyTablesForCurrentUser = false;
            if (validateAgainstCurrentUserGroup)
            {
                anyTablesForCurrentUser = await GetUserSharedVariableListsQuery(userId).AnyAsync(p => p.Name.ToLower() == tableName.ToLower());
            }
            else
            {
                anyTablesForCurrentUser = await CanUserManageOtherLists(userId);
            }

            if (!anyTablesForCurrentUser)
            {
                throw new Exception(ResourcesHelper.GetValue("_General_UserDoesNotHaveTableWithName_0", tableName));
            }

            await using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync();
            await using var cmd = new SqlCommand("SELECT COUNT(1) FROM variablelist." + DataTableHelper.QuoteIdentifier(tableName), conn);
            var sqlRowsCount = await cmd.ExecuteScalarAsync();
            // The cast assumes COUNT fits in int; COUNT itself fails above int range.
            return (int)sqlRowsCount;
        }


        /// <summary>
        /// This method is responsible for creating a new table in a SQL database.
        /// </summary>
        /// <param name="tableName">tablename to create new table</param>
        /// <param name="description">description of new table</param>
        /// <param name="userId">user id</param>
        /// <param name="columns"> column data</param>
        /// <param name="userGroupId">user group id</param>
        /// <param name="createValidations"> should shared variable list creation with default 'check... constraints' or not</param>
        /// <returns>List Id</returns>
        public async Task<int> CreateNewTableAsync(string tableName, string description, int? userId, List<SharedVariableListSchemaColumnData> columns, int? userGroupId = null, bool? createValidations = true)
        {
            return await this.CreateSharedVariableListBySchemaAsync(tableName, columns, description, userId, userGroupId, createValidations);
        }


        /// <summary>
        /// This method is responsible for creating a new table in a SQL database and optionally populating the table with existing rows.
        /// </summary>
        /// <param name="tableName">tablename to create new table</param>
        /// <param name="description">description of new table</param>
        /// <param name="userId">user id</param>
        /// <param name="columns"> column data</param>
        /// <param name="rows"> rows that need to be added to this table </param>
        /// <returns>(Variable List Id, row ids)</returns>
        public async Task<(int, List<long>)> CreateNewTableWithRowsAsync(string tableName, string description, int? userId, List<SharedVariableListSchemaColumnData> columns, Dictionary<long, List<SharedVariableListDataRowItemModel>> rows)
        {
            return await this.CreateAndFillListAsync(tableName, columns, rows, description, userId);
        }

        /// <summary>
        /// A row count that the count query alone tells, without reading the table: a query that
        /// selects a whole number ("SELECT 0"). For any other query, or none, null: the caller counts.
        /// </summary>
        private static Task<int?> TryGetConstantCountAsync(string countQuery)
        {
            var match = countQuery == null ? null : System.Text.RegularExpressions.Regex.Match(countQuery.Trim(), @"^SELECT\s+(\d+)\s*;?$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return Task.FromResult(match is { Success: true } && int.TryParse(match.Groups[1].Value, out var count) ? count : (int?)null);
        }
    }

    /// <summary>
    /// Count queries of list filters that can be written without the list's column types: only the
    /// empty filter's, which counts every row. A filter with conditions gives null.
    /// </summary>
    internal static class TableFilterHelper
    {
        public static string GetSqlServerCountQuery(string tableName, string filterParams)
            => string.IsNullOrWhiteSpace(filterParams)
                ? $"SELECT COUNT(*) FROM [variablelist].{DataTableHelper.QuoteIdentifier(tableName)}"
                : null;
    }
}
