/*
 * Loads the rows of a named output list for a user group as a DataTable, along with a row count
 * and optional distinct-column values. The list record is found by user group key and name, and
 * optionally narrowed by id. Lists with no code-behind are served by GetDataFromCodeAsync. For the
 * others, a SQL script is built and validated from the filter options, then run against the list's
 * own connection string through a SqlDataAdapter. Errors while running the script are traced and
 * produce an empty table instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Obdenix.HUB.Data.Common.Models.VariableListFilterOptionModels;
using Obdenix.HUB.Data.Common.Helpers;
using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.Data.Repositories;

public partial class HubFlowOutputListRepository : Repository<HubFlowOutputList>
{
    public async Task<Tuple<DataTable, int, Dictionary<string, List<object>>>> GetListData(string userGroupKey, string name,
      int? hubFlowOutputListId, VariableListFilterOptionModel filterOptionModel, 
      bool isAscendingOrder, int? maxRows, int? skipRows)
    {
        var userGroup = await Context.UserGroups
          .Where(userGroup => userGroup.Key == userGroupKey)
          .FirstOrDefaultAsync()
          .ConfigureAwait(false);
        var query = Context.HubFlowOutputLists
          .Where(list => list.Name == name && list.UserGroupId == userGroup.UserGroupId);
        // The optional id picks one record when several lists in the group share this name;
        // without it, the first match is used.
        if (hubFlowOutputListId.HasValue)
        {
            query = query.Where(list => list.HubFlowOutputListId == hubFlowOutputListId.Value);
        }
        var hubFlowOutputList = await query
          .FirstOrDefaultAsync()
          .ConfigureAwait(false);
        // With no distinct column the third tuple item is null; otherwise it starts as one key
        // mapped to an empty list.
        var distinctResult = filterOptionModel.DistinctColumn == null
            ? null
            : new Dictionary<string, List<object>>() { { filterOptionModel.DistinctColumn, new List<object>() } };
        if (string.IsNullOrEmpty(hubFlowOutputList.CodeBehind))
        {
            var dataTable = await GetDataFromCodeAsync(name, filterOptionModel, isAscendingOrder, maxRows, skipRows)
              .ConfigureAwait(false);
            return new Tuple<DataTable, int, Dictionary<string, List<object>>>(dataTable, 0, distinctResult);
        }
        // The validation result supplies both the script to run and whether it is T-SQL; a failed
        // validation stops here with its message as the exception text.
        ValidateHubListFilterSqlScriptResult validationResult = hubFlowOutputList
          .ValidateListFilterSqlScriptFromVariableListContent(filterOptionModel, maxRows, skipRows, isAscendingOrder);
        if (validationResult.Success == false)
        {
            throw new Exception(validationResult.Message);
        }
        SqlConnection cnn = null;
        SqlCommand cmd = null;
        var totalRows = 0;
        try
        {
            cnn = new SqlConnection(hubFlowOutputList.ConnectionString);
            cmd = new SqlCommand(validationResult.Script, cnn);
            await cnn.OpenAsync()
              .ConfigureAwait(false);
            var scriptDataAdapter = new SqlDataAdapter(cmd);
            var dataTable = new DataTable();
            scriptDataAdapter.Fill(dataTable);
            // IndexOf returns -1 when the result has no such column, and then the empty one-key
            // dictionary from above is returned unchanged.
            var findDistincting = dataTable.Columns.IndexOf(filterOptionModel.DistinctColumn);
            if (findDistincting >= 0)
            {
                distinctResult = Repositories.DistinctPaginationRepository.UseDistinctColumnBehaviour(dataTable.AsEnumerable(),
                  skipRows, maxRows, filterOptionModel);
            }
            if (validationResult.IsTsql)
            {
                // Iterating backwards keeps the indexes of unvisited columns stable while a column
                // is removed.
                for (int i = dataTable.Columns.Count - 1; i >= 0; i--)
                {
                    var column = dataTable.Columns[i];
                    if (column.ColumnName == "__peak_paging")
                    {
                        dataTable.Columns.Remove(column);
                    }
                }
            }
            return new Tuple<DataTable, int, Dictionary<string, List<object>>>(dataTable, totalRows, distinctResult);
        }
        catch (Exception exception)
        {
            Trace.WriteLine($"HubFlowOutputListName '{name}'. " +
              $"{exception}");
            // The caller receives an empty table here, which looks the same as a query that
            // matched no rows.
            return new Tuple<DataTable, int, Dictionary<string, List<object>>>(new DataTable(), totalRows, distinctResult);
        }
        finally
        {
            // This runs on both the return and the error path, disposing the command and then
            // closing and disposing the connection.
            if (cmd != null)
            {
                cmd.Dispose();
            }
            if (cnn != null)
            {
                if (cnn.State == ConnectionState.Open)
                {
                    await cnn.CloseAsync()
                      .ConfigureAwait(false);
                }
                await cnn.DisposeAsync();
            }
        }
    }
}
