using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Common.Resources;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Common.Models.VariableListFilterOptionModels;
using Obdenix.HUB.Data.Models;
using Serilog;

namespace Obdenix.HUB.Data.Repositories
{
    public partial class HubFlowOutputListRepository : Repository<HubFlowOutputList>
    {
        // Another version's list grid: the filter strings, column settings and converters it needs
        // stand nowhere in this one. Left out of the build; see the project file.

        public async Task<Tuple<DataTable, int, Dictionary<string, List<object>>>> GetDataTableAsync(string tableName, int userId, int pageSize, int pageIndex, string filterParams, List<Tuple<string, bool>> sortingParams)
        {
            var hubFlowOutputList = await Context.HubFlowOutputLists.FirstOrDefaultAsync(x => x.DataName.Equals(tableName)).ConfigureAwait(false);

            if (hubFlowOutputList == null)
            {
                throw new Exception(ResourcesHelper.GetValue("_General_TableNotFound"));
            }

            var hubFlowOutputListUserSetting = hubFlowOutputList.HubFlowOutputListUserSettings.FirstOrDefault(x => x.User?.UserId == userId);

            if (hubFlowOutputListUserSetting != null)
            {
                hubFlowOutputListUserSetting.RowsPerPage = pageSize;
                await Context.SaveChangesAsync().ConfigureAwait(false);
            }

            var columnSettings = hubFlowOutputList.HubFlowOutputListColumnUserSettings
                .Where(x => x.UserId == userId)
                .Select(x => new
                {
                    x.ColumnName,
                    x.IsHidden
                }).ToDictionary(x => x.ColumnName, x => x.IsHidden);

            var tableStructure = await GetDataTableStructureAsync(tableName, hubFlowOutputList.DbObjectName).ConfigureAwait(false);

            var rowCount = 0;

            await using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync().ConfigureAwait(false);

            #region Execute SQL statement for filter options

            var innerTableName = $"# FlowInnerTable_{DataTableHelper.QuoteIdentifier(hubFlowOutputList.DbObjectName)}";
            var hasPBIdColumn = false;
            int whereParamNr;

            var columns = "";
            var cols = "";
            var groupBy = "";
            var selectPBId = "";
            var fromInnerTable = "*";
            var whereClause = "WHERE ";
            var sortParamsString = "";

            foreach (DataColumn dc in tableStructure.Columns)
            {
                if (dc.ColumnName == InternalIdColName)
                {
                    hasPBIdColumn = true;
                    cols += $",{InternalIdColName}";
                    continue;
                }

                if (dc.DataType.Equals(typeof(String)))
                {
                    columns += $" , Max(LEFT({DataTableHelper.QuoteIdentifier(dc.ColumnName)}, {DefaultFlowListStringLength})) as {DataTableHelper.QuoteIdentifier(dc.ColumnName)}";
                }
                else
                {
                    columns += $" , Max({DataTableHelper.QuoteIdentifier(dc.ColumnName)}) as {DataTableHelper.QuoteIdentifier(dc.ColumnName)}";
                }

                cols += $",[{dc.ColumnName}]";
            }

            if (!string.IsNullOrEmpty(columns))
            {
                columns = columns.Substring(2);
                cols = cols.Substring(1);
            }

            if (hasPBIdColumn)
            {
                whereClause += $"{InternalIdColName} = b.{InternalIdColName}";
                groupBy = $"GROUP BY {InternalIdColName}";
                selectPBId = $"{InternalIdColName}";
            }
            else
            {
                whereClause = "";
                fromInnerTable = string.IsNullOrEmpty(columns) ? $"SELECT DISTINCT {cols}" : $"SELECT {columns}";
            }

            if (filterParams != null)
            {
                whereParamNr = 0;
                ApplyWhereClause(ref whereClause, innerTableName, ref whereParamNr, filterParams, tableStructure, columnSettings, ref fromInnerTable);
            }

            if (sortingParams != null)
            {
                sortParamsString = "ORDER BY";

                foreach (var sortingParam in sortingParams)
                {
                    ApplySortingParams(tableStructure, ref sortParamsString, sortingParam);
                }

                if (sortParamsString.Equals("ORDER BY"))
                {
                    sortParamsString += $" {InternalIdColName} DESC";
                }
            }

            var statementTemp = $"CREATE TABLE {innerTableName} ({cols}); INSERT INTO {innerTableName} ({cols}) {fromInnerTable} FROM flowlist.{hubFlowOutputList.DbObjectName}";
            var statementCountRows = $"SELECT count (*) as number FROM flowlist.{hubFlowOutputList.DbObjectName}";
            var statement =
                $" SELECT {columns} FROM (SELECT row_number () OVER ({sortParamsString}) AS RowNr, * FROM {innerTableName})  as a, flowlist.{hubFlowOutputList.DbObjectName} as b {whereClause} {groupBy} {sortParamsString} {selectPBId}";

            if (pageSize != -1)
            {
                var firstRowToShow = pageIndex * pageSize;

                statement = $"{statement} OFFSET {firstRowToShow} ROWS FETCH NEXT {pageSize} ROWS ONLY";
            }

            Log.Information($"GetDataTableAsync:: Count statement: {statement}");

            await using var cmdTemp = new SqlCommand(statementTemp, conn);
            await cmdTemp.ExecuteNonQueryAsync().ConfigureAwait(false);

            await using var cmd = new SqlCommand(statement, conn);
            await using var reader = await cmd.ExecuteReaderAsync().ConfigureAwait(false);

            #endregion

            #region Creation of DataTable

            var dataTable = new DataTable();
            var columnTypes = new List<Type>();

            foreach (DataColumn column in tableStructure.Columns)
            {
                if (!column.ColumnName.Equals(InternalIdColName))
                {
                    var columnName = column.ColumnName;
                    var columnIndex = 0;

                    while (dataTable.Columns.Contains(columnName))
                    {
                        columnIndex++;
                        columnName = $"{column.ColumnName}_{columnIndex}";
                    }

                    var columnSetting = columnSettings.ContainsKey(column.ColumnName) ? columnSettings[column.ColumnName] : false;

                    dataTable.Columns.Add(new DataColumn($"{columnName}", typeof(string))
                    {
                        Caption = column.ColumnName,
                        Prefix = column.ColumnName,
                        AllowDBNull = true,
                        ExtendedProperties =
                        {
                            { SharedConstants.HubFlowOutputListColumnUserSettingsVisibility, columnSetting },
                            { SharedConstants.HubFlowOutputListColumnTypeInternalNameKey, column.DataType.Name }
                        }
                    });

                    columnTypes.Add(column.DataType);
                }
            }

            while (await reader.ReadAsync().ConfigureAwait(false))
            {
                var row = dataTable.NewRow();

                var index = 0;
                string itemToAdd;

                foreach (DataColumn column in tableStructure.Columns)
                {
                    if (!column.ColumnName.Equals(InternalIdColName))
                    {
                        if (!Convert.IsDBNull(reader[$"{column.ColumnName}"]))
                        {
                            if (columnTypes[index] == typeof(DateTime))
                            {
                                var dateAndTime = (DateTime)reader[$"{column.ColumnName}"];

                                if (DateTime.UtcNow.Year.Equals(dateAndTime.Year) && DateTime.UtcNow.DayOfYear.Equals(dateAndTime.DayOfYear))
                                {
                                    itemToAdd = dateAndTime.ToString("t");
                                }
                                else
                                {
                                    itemToAdd = dateAndTime.ToString("d");
                                }
                            }

                            // string texts need to be shortend
                            else if (reader[$"{column.ColumnName}"].ToString().Length <= DefaultFlowListStringLength)
                            {
                                itemToAdd = reader[$"{column.ColumnName}"].ToString();
                            }
                            else
                            {
                                itemToAdd = reader[$"{column.ColumnName}"].ToString()[..DefaultFlowListStringLength];
                            }
                        }
                        else
                        {
                            itemToAdd = "";
                        }

                        row[index] = itemToAdd;
                        index++;
                    }
                }

                dataTable.Rows.Add(row);
            }

            #endregion

            #region Get Filtered Data Rows Counter

            reader.Close();

            var rowReader = await new SqlCommand(statementCountRows, conn).ExecuteReaderAsync().ConfigureAwait(false);

            if (rowReader.Read())
            {
                rowCount = (int)rowReader["number"];

                if (pageIndex * pageSize > rowCount)
                {
                    pageIndex = 0;
                }
            }

            rowReader.Close();

            var drop = $"DROP TABLE IF EXISTS {innerTableName}";
            await using var cmdDrop = new SqlCommand(drop, conn);
            await cmdDrop.ExecuteNonQueryAsync().ConfigureAwait(false);

            #endregion

            var filterValues = GetColumnFilterValues();

            return new Tuple<DataTable, int, Dictionary<string, List<object>>>(dataTable, rowCount, filterValues);

            #region Local Function

            Dictionary<string, List<object>> GetColumnFilterValues()
            {
                var filterValuesForColumns = new Dictionary<string, List<object>>();

                foreach (DataColumn column in tableStructure.Columns)
                {
                    var innerTableSelect = $"# FlowInnerTableSelect_{DataTableHelper.QuoteIdentifier(hubFlowOutputList.DbObjectName)}";

                    if (!column.ColumnName.Equals(InternalIdColName) && !column.DataType.Name.Equals(nameof(Byte)) && !column.DataType.Name.Equals(typeof(Byte[]).Name))
                    {
                        if (column.DataType.Name.Equals(typeof(String).Name))
                        {
                            filterValuesForColumns.Add(column.ColumnName, GetFilterValuesFromDataBase(innerTableSelect, $"LEFT({DataTableHelper.QuoteIdentifier(column.ColumnName)}, {DefaultFlowListStringLength}) AS {DataTableHelper.QuoteIdentifier(column.ColumnName)}", column.ColumnName));
                        }
                        else
                        {
                            filterValuesForColumns.Add(column.ColumnName, GetFilterValuesFromDataBase(innerTableSelect, $"{DataTableHelper.QuoteIdentifier(column.ColumnName)}", column.ColumnName));
                        }
                    }
                }

                return filterValuesForColumns;
            }

            List<object> GetFilterValuesFromDataBase(string innerTableSelect, string selectAs, string columnName)
            {
                var dropTable = $"DROP TABLE IF EXISTS {innerTableSelect};";
                using var cmd = new SqlCommand(dropTable, conn);
                cmd.ExecuteNonQuery();

                var filterValues = new List<object>();

                var appliedWhereClausesToFilterValue = "";

                if (filterParams != null)
                {
                    var countMatches = Regex.Matches(filterParams, "\"");

                    if (columnName != null && countMatches.Count >= 9)
                    {
                        var indexForFilteredParam = GetWhereParams(filterParams.ToList(), columnName, out var nbrForFilteredParams);

                        if (indexForFilteredParam != -1)
                        {
                            filterParams = filterParams.Remove(indexForFilteredParam, nbrForFilteredParams - indexForFilteredParam);
                        }
                    }

                    if (!filterParams.Equals("[],[],-1,-1,-1"))
                    {
                        if (columns.Length > 0)
                        {
                            appliedWhereClausesToFilterValue += $"WHERE {innerTableName}.{selectAs} IN (SELECT {columns} FROM (SELECT row_number () OVER ({sortParamsString}) AS RowNr, * FROM {innerTableName})  as a, flowlist.{hubFlowOutputList.DbObjectName} as b";
                        }
                        else
                        {
                            appliedWhereClausesToFilterValue += $"WHERE {innerTableName}.{selectAs} IN (SELECT {selectAs} FROM FromInnerTable_{DataTableHelper.QuoteIdentifier(hubFlowOutputList.DbObjectName)} as b";
                        }

                        var hasPBIdColumnSelect = false;

                        foreach (DataColumn dc in tableStructure.Columns)
                        {
                            if (dc.ColumnName == InternalIdColName)
                            {
                                hasPBIdColumnSelect = true;
                                break;
                            }
                        }

                        if (hasPBIdColumnSelect)
                        {
                            appliedWhereClausesToFilterValue += $" WHERE {innerTableName}.{InternalIdColName} = b.{InternalIdColName}";
                        }

                        var whereParamNrSelect = 0;
                        string fromInnerTableSelect = null;
                        ApplyWhereClause(ref appliedWhereClausesToFilterValue, innerTableName, ref whereParamNrSelect, filterParams, tableStructure, columnSettings, ref fromInnerTableSelect);

                        appliedWhereClausesToFilterValue += ")";
                    }
                }

                var statementValues = $"SELECT {selectAs} INTO {innerTableSelect} FROM {innerTableName} {appliedWhereClausesToFilterValue}; SELECT {DataTableHelper.QuoteIdentifier(columnName)} FROM {innerTableSelect}";
                using var cmdValues = new SqlCommand(statementValues, conn);
                using var readerValues = cmdValues.ExecuteReader();

                while (readerValues.Read())
                {
                    if (!Convert.IsDBNull(readerValues[$"{columnName}"]))
                    {
                        filterValues.Add(readerValues[$"{columnName}"]);
                    }
                    else
                    {
                        filterValues.Add("");
                    }
                }

                readerValues.Close();

                using var cmdDropNew = new SqlCommand(dropTable, conn);
                cmdDropNew.ExecuteNonQuery();

                return filterValues;
            }

            #endregion
        }

        public async Task<DataTable> GetDataTableAsync(string name, int? hubFlowOutputListId, bool isAscendingOrder, int? maxRows, string userGroupKey, VariableListFilterOptionModel filterOptionModel, int? skipRows = null)
        {
            await UpdateHubFlowOutputListDBObjectIDsAsync().ConfigureAwait(false);

            HubFlowOutputList hubFlowOutputList;

            if (userGroupKey != null)
            {
                hubFlowOutputList = await CheckIfUserGroupHasOutputListWithId(hubFlowOutputListId, userGroupKey).ConfigureAwait(false);
            }
            else
            {
                hubFlowOutputList = await Context.HubFlowOutputLists.Where(list => list.HubFlowOutputListId == hubFlowOutputListId).SingleAsync().ConfigureAwait(false);
            }

            var tableStructure = await GetDataTableStructureAsync(name, hubFlowOutputList.DbObjectName, null).ConfigureAwait(false);

            await using var conn = new SqlConnection(_connectionString);
            await conn.OpenAsync().ConfigureAwait(false);

            var innerTableName = $"# FlowListInnerTable_{DataTableHelper.QuoteIdentifier(hubFlowOutputList.DbObjectName)}";

            var columns = "";
            var cols = "";
            var groupBy = "";

            var statementFillTable = $"Create Table {innerTableName} (";

            var hasPBIdColumn = false;

            // creation of the statement with the columns
            foreach (DataColumn dc in tableStructure.Columns)
            {
                if (dc.ColumnName == InternalIdColName)
                {
                    hasPBIdColumn = true;
                    cols = $"{groupBy} ,{InternalIdColName}";

                    if (groupBy.Length > 1)
                    {
                        groupBy = $"{groupBy} , {InternalIdColName}";
                    }
                    else
                    {
                        groupBy = $"{InternalIdColName}";
                    }

                    continue;
                }

                if (dc.DataType.Equals(typeof(String)))
                {
                    columns = $"{columns} , Max(LEFT({DataTableHelper.QuoteIdentifier(dc.ColumnName)}, {DefaultFlowListStringLength})) as {DataTableHelper.QuoteIdentifier(dc.ColumnName)}";
                    cols = $"{cols} ,[{dc.ColumnName}]";
                    statementFillTable = $"{statementFillTable} {dc.ColumnName} nvarchar(255), ";
                }
                else
                {
                    columns = $"{columns} , Max({DataTableHelper.QuoteIdentifier(dc.ColumnName)}) as {DataTableHelper.QuoteIdentifier(dc.ColumnName)}";
                    cols = $"{cols} ,[{dc.ColumnName}]";
                    statementFillTable = $"{statementFillTable} {dc.ColumnName} {dc.DataType.Name.ToLower().Replace("int32", "int")}, ";
                }
            }

            if (!string.IsNullOrEmpty(columns))
            {
                columns = columns[2..];
                cols = cols[1..];
            }

            // Applying filter for columns with datatype time. Removing the Ticks for a more accurate data (Removing ticks result in Get Values of one time to get the entire minute)

            if (filterOptionModel is not null)
            {
                for (var i = 0; i < filterOptionModel.FilterParams.Count; i++)
                {
                    // Removing the Ticks for a more accurate sorting on time
                    if (tableStructure.Columns.Contains(filterOptionModel.FilterParams[i].TableColumnIntName) && tableStructure.Columns[filterOptionModel.FilterParams[i].TableColumnIntName]?.DataType == typeof(DateTime))
                    {
                        var column = filterOptionModel.FilterParams[i].TableColumnIntName;
                        var value = filterOptionModel.FilterParams[i].Value;
                        var fromType = filterOptionModel.FilterParams[i].FromType;

                        if (value != null)
                        {
                            var dateTime = new DateTime((long)value);

                            filterOptionModel.FilterParams.RemoveAt(i);

                            var filterParam = new VariableListFilterOption
                            {
                                TableColumnIntName = column,
                                Operator = EnumExtensions.GetDescription(fromType == ColumnFilter.FromType.To ? FilterItemOperator.LessThan : FilterItemOperator.GreaterThan),
                                Value = dateTime.Ticks
                            };

                            filterOptionModel.FilterParams.Insert(i, filterParam);
                        }
                    }
                }
            }

            if (hasPBIdColumn)
            {
                statementFillTable += $"{InternalIdColName} int )";
            }
            else
            {
                // adding the _pb_id to the table to create better working and retrievable staatements. the for example removal of duable entries works better
                statementFillTable += $" {InternalIdColName} int identity(1,1) )";
            }

            var statementInsertDataToNewTab = $"insert into {innerTableName} ({cols},{InternalIdColName}) select {columns} from flowlist.{hubFlowOutputList.DbObjectName}";

            if (hasPBIdColumn)
            {
                groupBy = $"group by {groupBy}";
            }

            var paramNr = 0;
            var whereStatement = "";
            string fromInnerTable = null;

            ApplyWhereClause(ref whereStatement, innerTableName, ref paramNr, JsonHelper.ConvertToFilterParams(filterOptionModel), tableStructure, null, ref fromInnerTable);

            var orderByStatement = ApplyOrderBy();
            var topStatement = ApplyTopStatement();

            var limitStatement = ApplyLimitStatement();

            await using var cmdTemp = new SqlCommand($"{statementFillTable}; {statementInsertDataToNewTab};", conn);
            cmdTemp.ExecuteNonQuery();

            var statement = $"Select {topStatement} {columns} from {innerTableName} {whereStatement} {groupBy} {orderByStatement} {limitStatement}";

            if (filterOptionModel is not null)
            {
                var filterNames = string.Join(",", filterOptionModel.FilterParams.Select(f => f.TableColumnIntName));
                if (filterNames.Contains(EventTimestampColumnConstants.Name))
                {
                    var timestampStatement = $"create index TempVarListIdx1 ON {innerTableName} ({InternalIdColName});\n create index TempVarListIdx2 Nonclustered ON {innerTableName} ({EventTimestampColumnConstants.Name})";
                    statement = $@"{statementFillTable}; {statementInsertDataToNewTab}; {timestampStatement}; {statement}; drop index TempVarListIdx1 on {innerTableName};";
                    Log.Information($"Statements for Variable List with EventTimeStamp:: {statement}");
                }
                else
                {
                    var indexStatement = $"create index TempVarListIdx1 ON {innerTableName} ({InternalIdColName})";
                    statement = $@"{statementFillTable}; {statementInsertDataToNewTab}; {indexStatement}; {statement}; drop index TempVarListIdx1 on {innerTableName};";
                    Log.Information($"Statements for Variable List without EventTimeStamp:: {statement}");
                }
            }

            var table = new DataTable();

            try
            {
                await using var cmd = new SqlCommand(statement, conn);
                var tableLoaderProcess1 = new Process1DataTableToListConverter(cmd, null, null);
                var gigaList = tableLoaderProcess1.GetList();

                var tableLoaderProcess2 = new Process2ListerToTableConverter(gigaList, tableLoaderProcess1.ColumnTypeList);
                table = tableLoaderProcess2.Execute();
            }
            catch (Exception ex)
            {
                Log.Error($"GetDataTableAsync:: Table {name}:: SQL Error. HubFlowOutputListId: {hubFlowOutputListId}, UserGroupKey: {userGroupKey}, FilterOption: {JsonHelper.Serialize(filterOptionModel)}, SkipRows: {skipRows}", ex);
            }
            finally
            {
                var ilistCleanUp = "drop table if exists #listclean";
                await using var cmdClean = new SqlCommand(ilistCleanUp, conn);
                cmdClean.ExecuteNonQuery();
            }

            return table;

            string ApplyLimitStatement()
            {
                var result = "";
                if (maxRows != null && maxRows > 0 && skipRows != null)
                {
                    result = $"OFFSET {skipRows.Value} ROWS FETCH NEXT {maxRows.Value} ROWS ONLY";
                }

                return result;
            }

            string ApplyTopStatement()
            {
                var result = "";
                if (maxRows != null && maxRows > 0 && skipRows == null)
                {
                    result = $"Top {maxRows}";
                }

                return result;
            }

            string ApplyOrderBy()
            {
                var result = "";
                if (!hasPBIdColumn)
                {
                    result = $"order by {InternalIdColName}";
                    result += isAscendingOrder ? " asc" : " desc";
                }

                return result;
            }
        }
    }
}
