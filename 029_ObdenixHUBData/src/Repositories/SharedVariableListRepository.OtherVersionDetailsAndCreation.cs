using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Common.Models;
using Obdenix.HUB.Data.Models;
using Serilog;
using Obdenix.HUB.Common;
using Newtonsoft.Json.Linq;

namespace Obdenix.HUB.Data.Repositories
{
    using ColumnDefinitionMap = Dictionary<(SharedVariableListColumnTypeEnum, int?), string>;

    public partial class SharedVariableListRepository : Repository<SharedVariableList>
    {
        /// <summary>
        /// Fetches shared variable list statistics and refreshes column metadata.
        /// </summary>
        /// <param name="model">Shared variable list details with statistical updates.</param>
        /// <returns>Updated shared variable list details with refreshed statistics.</returns>
        public override SharedVariableListDetailModel? GetDetails(SharedVariableListDetailModel model)
        {
            if(model == null)
            {
                return null;
            }
            this.UpdateVariableListDBObjectIDsAsync().GetAwaiter().GetResult();

            var sharedVariableListId = model.Id;
            SharedVariableListDataDetailModel? totalData = null;
            var totalDataString = "";

            var selectedRows = Context.SharedVariableListDataRows
                .Include((svldr) => svldr.Items.OrderBy(i => i.Id))
                .Where((svldr) => svldr.SharedVariableListId == sharedVariableListId);
            var dataRows = new List<SharedVariableListDataDetailModel>();
            List<string> stringColumnsInTable = new List<string>();
            if (selectedRows.Any())
            {
                {
                    var totalDataRows = selectedRows
                    .Select(dataRow => new SharedVariableListDataRowDetailModel
                    {
                        Items = dataRow.Items.Select(item => new SharedVariableListDataRowItemModel
                        {
                            Id = item.Id,
                            ColumnName = item.ColumnName,
                            Type = item.Type,
                            DateCreated = item.DateCreated,
                            DateModified = item.DateModified,
                            Value = (item.BitValue ??
                                        ((object?)item.DateValue ??
                                        ((object?)item.DecimalValue ??
                                        ((object?)item.IntValue ??
                                        ((object?)item.IpAddressValue ??
                                        ((object?)item.GeometryValue ??
                                        ((object?)item.NullableStringValue ??
                                        ((object?)item.NonNullableStringValue)))))))),
                        }).ToList(),
                        Id = dataRow.Id,
                        DateCreated = dataRow.DateCreated,
                        DateModified = dataRow.DateModified,
                    }).ToList();


                    this.GetStatistics(totalDataRows, totalData,
                        model);
                    totalDataString = StatisticHelper.RenderXML(totalData ?? new SharedVariableListDataDetailModel());

                    stringColumnsInTable = this.Context.GetStringColumnListInTable(StatementConstants.VariableListSchemaName, model.Name);
                    var indexedStringColumnsInTable = this.Context.GetIndexedStringColumnListInTable(StatementConstants.VariableListSchemaName, model.Name);

                    if (stringColumnsInTable != null)
                    {
                        foreach (var columnName in stringColumnsInTable)
                        {
                            if (dataRows != null)
                            {
                                int maxStringValueLength = dataRows
                                    .SelectMany(r => r.Data.Where(d => d.ColumnName == columnName && d.Type == SharedVariableListColumnTypeEnum.String))
                                    .Select(d => d.Value as string)
                                    .Where(v => !string.IsNullOrEmpty(v))
                                    .DefaultIfEmpty("")
                                    .Max(v => v!.Length);

                                model.Columns.Where(c => c.OriginalName.Equals(columnName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault()!.MaxStringValueLength = maxStringValueLength;
                            }
                        }
                    }

                    if (indexedStringColumnsInTable != null)
                    {
                        foreach (var columnName in indexedStringColumnsInTable.Keys)
                        {
                            if(model.Columns.Any(c => !string.IsNullOrEmpty(c.OriginalName) && c.OriginalName.Equals(columnName, StringComparison.OrdinalIgnoreCase)))
                                model.Columns.Where(c => !string.IsNullOrEmpty(c.OriginalName) && c.OriginalName.Equals(columnName, StringComparison.OrdinalIgnoreCase)).First()!.NextSharedListIndexColumnNames = indexedStringColumnsInTable[columnName].ToList();
                        }
                    }
                }

                // update row count
                var sql = "select COUNT(*) count from " + Context.GetFullTableName(StatementConstants.VariableListSchemaName, model.Name);
                int rowCounter = 0;
                using (var cmd = Context.Database.GetDbConnection().CreateCommand())
                {
                    if(((DatabaseTypeSync)this.Context.GetDatabaseType()) == DatabaseTypeSync.SqlServer)
                    {
                        SqlConnection sqlConn = (SqlConnection)((dynamic)cmd).Connection;
                        if (sqlConn.State == System.Data.ConnectionState.Closed)
                            sqlConn.Open();
                        cmd.CommandText = sql;
                        rowCounter = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
                model.NumberOfRows = rowCounter;
                model.TotalData = totalData;
                model.TotalDataString = totalDataString;
                model.StringColumns = stringColumnsInTable;
            }

            if (model != null)
                model.HasMultipleUserGroups = SharedHelpers.HasMultipleUserGroups(model.Users);

            return model;
        }

        /// <summary>
        /// Checks whether a user group is within the list of restricted user groups for the specified Shared variable list.
        /// </summary>
        /// <param name="userId">The ID of the User whose access is being checked.</param>
        /// <returns>A boolean indicating whether the Shared variable list table is accessible or not.</returns>
        private async Task<bool> HasAccessToSharedVariableListTableAsync(int userId)
        {
            List<int> groupsWithAccess = (await Context.UserGroupSharedVariableLists
                .Where(lgnt => lgnt.SharedVariableListId == this.Details!.Id)
                .Select(ugsvl => ugsvl.UserGroupId)
                .ToListAsync())
                .ToList();

            return (await GetParentUserGroups(groupsWithAccess)).Any(gId => Context.UserGroupUsers!.Any(ugu => ugu.UserId == userId && ugu.UserGroupId == gId));
        }

        public async Task<bool> HasAccessToSharedVariableListTableAsync(string tableName, int userId)
        {
            if (IsRootUser)
            {
                return true;
            }

            List<int> groupsWithAccess = (await Context.UserGroupSharedVariableLists
                .Where(lgnt => lgnt.SharedVariableList!.Name == tableName)
                .Select(ugsvl => ugsvl.UserGroupId)
                .ToListAsync())
                .ToList();

            return (await GetParentUserGroups(groupsWithAccess)).Any(gId => Context.UserGroupUsers!.Any(ugu => ugu.UserId == userId && ugu.UserGroupId == gId));
        }

        /// <summary>
        /// Create a new shared variable list based on its schema.
        /// </summary>
        /// <param name="tableName">The table name of the variable list.</param>
        /// <param name="description">The optional table description of the variable list.</param>
        /// <param name="userId">The id of the user who will own the variable list.</param>
        /// <returns>-1 if the creation was not successful, otherwise the id of the created variable list.</returns>
        public async Task<(int insertedSharedVariableListId, List<long> ids)> CreateSharedVariableListBySchemaAndInsertRowsAsync(string tableName, List<SharedVariableListSchemaColumnData> columns, Dictionary<long, List<SharedVariableListDataRowItemModel>> rows, string? description, int? userId)
        {
            using var connection = new SqlConnection(this._connectionString);

            await connection.OpenAsync();

            using (var transaction = await connection.BeginTransactionAsync())
            {
                try
                {
                    StringBuilder sb = new();

                    sb.AppendLine("BEGIN TRY");

                    sb.AppendLine($"CREATE TABLE [variablelist].{DataTableHelper.QuoteIdentifier(tableName)}(");

                    sb.AppendLine($"[ID] [bigint] IDENTITY(1,1) NOT NULL ");

                    foreach (var column in columns)
                    {
                        string defaultSql = "DEFAULT ";

                        defaultSql += column.DefaultValue != null ? $"(({DataTableHelper.GetSqlValueFromString(column.DefaultValue, column.Type)}))" : DataTableHelper.GetSqlServerColumnTypeDefinitionDefault(column.Type);

                        sb.AppendLine($",{DataTableHelper.QuoteIdentifier(column.Name)} {DataTableHelper.GetSqlServerColumnTypeDefinition(column.Type, column.MaxLength)} NOT NULL " + defaultSql);
                    }
                    sb.AppendLine($"CONSTRAINT [PK_{tableName!.Replace("]", "]]")}_{IdentifierHelper.GenerateID()}] PRIMARY KEY CLUSTERED");

                    sb.AppendLine("([ID] ASC) WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]");

                    sb.AppendLine(") ON [PRIMARY]");

                    /* Set object ID into system table */
                    sb.AppendLine("DECLARE @ObjectID INT");
                    sb.AppendLine($"SET @ObjectID = OBJECT_ID(N'[variablelist].{DataTableHelper.QuoteIdentifier(tableName).Replace("'", "''")}')");

                    sb.AppendLine($"INSERT INTO [dbo].[SharedVariableLists] ([SharedVariableListDBObjectID], [Description], [OwnerUserID]) " +
                        $"VALUES (@ObjectID, N'{description?.Replace("'", "''")}', {(userId == null ? "null" : userId)})");

                    sb.AppendLine("DECLARE @SharedVariableList INT");
                    sb.AppendLine("SET @SharedVariableList = SCOPE_IDENTITY();");

                    sb.AppendLine("DECLARE @UserGroupID INT");
                    sb.AppendLine($"SELECT TOP 1 @UserGroupID = UserGroupID FROM UserGroupUsers Where UserId = {userId}");
                    sb.AppendLine($"INSERT INTO [dbo].[UserGroupSharedVariableLists]([UserGroupID],[SharedVariableListID]) VALUES (@UserGroupID, @SharedVariableList)");


                    #region Add Rows
                    foreach (Dictionary<long, List<SharedVariableListDataRowItemModel>> rowChunk in rows.GetChunksWithByteLimitWithDependentFixedValue<KeyValuePair<long, List<SharedVariableListDataRowItemModel>>, List<SharedVariableListDataRowItemModel>, string>(
                               x => x.Value,
                               tableName.Length,
                               ConfigurationManagerHelper.BatchSize + 10,
                               ri => ri.Where(ri => ri.Type == SharedVariableListColumnTypeEnum.String && ri.Value != null).Select(ri => new ValueTuple<string, int>(ri.ColumnName, Convert.ToString(ri.Value)?.Length ?? 0)),
                               columnName => $"(N'{columnName.Replace("'", "''")}', DATALENGTH([{columnName.Replace("]", "]]")}]) / 2)"
                            ))

                    {
                        sb.AppendLine($"INSERT INTO [variablelist].{DataTableHelper.QuoteIdentifier(tableName)}({GetRowColumnsSql(rowChunk!.Select(kvp => kvp.Value).First())}) ");

                        var count = 0;
                        var total = rowChunk.Count;

                        foreach (var kvp in rowChunk)
                        {
                            sb.Append($" VALUES({GetRowValuesSql(kvp.Value)})");
                            if (count < total - 1)
                            {
                                sb.AppendLine(",");
                            }
                            else
                            {
                                sb.AppendLine();
                            }

                            count++;
                        }
                    }

                    sb.AppendLine($"DECLARE @Ids TABLE (ID BIGINT)");
                    sb.AppendLine($"INSERT INTO [variablelist].{DataTableHelper.QuoteIdentifier(tableName)} OUTPUT Inserted.ID INTO @Ids  ({DataTableHelper.QuoteIdentifier(columns.First().Name)}) VALUES (NULL)");
                    sb.AppendLine($"SELECT * FROM @Ids");
                    #endregion

                    // Finish
                    sb.AppendLine("COMMIT");
                    sb.AppendLine("END TRY");
                    sb.AppendLine("BEGIN CATCH");
                    sb.AppendLine("ROLLBACK;");
                    sb.AppendLine("THROW;");
                    sb.AppendLine("END CATCH");
                    sb.AppendLine("SELECT @SharedVariableList AS InsertedSharedVariableListID");

                    string sql = sb.ToString();

                    using (var command = new SqlCommand(sql, connection, (SqlTransaction)transaction))
                    {
                        int? insertedSharedVariableListId = null;
                        List<long> ids = new List<long>();
                        try
                        {
                            using (var reader = await command.ExecuteReaderAsync())
                            {
                                bool isFirstRead = true;

                                while (await reader.ReadAsync())
                                {
                                    if (isFirstRead)
                                    {
                                        insertedSharedVariableListId = (int?)reader.GetValue(0);
                                        isFirstRead = false;
                                        continue;
                                    }

                                    ids.Add((long)reader.GetValue(0));
                                }
                            }


                            await this.UpdateVariableListDBObjectIDsAsync();


                            return (insertedSharedVariableListId ?? -1, ids);
                        }
                        catch (Exception e)
                        {
                            throw;
                        }
                    }
                }
                catch (Exception e)
                {
                    throw;
                }
            }
        }
    }
}
