/*
 * Reads every row and column of one named table into a DataTable, but only after a permission
 * check for the given user. A null result means the user may not view the table. The returned
 * tuple pairs the table with an integer flag code and a dictionary slot.
 */
using Obdenix.HUB.Data.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
namespace Obdenix.HUB.Data.Repositories
{
    public partial class SharedVariableListRepository : Repository<SharedVariableList>
    {
        public async Task<Tuple<DataTable, int, Dictionary<string, List<object>>>> GetSharedVariableListData(
            string tableName,
            int userId,
            string filterParams,
            List<Tuple<string, bool>> sortingParams,
            int pageIndex,
            int pageSize)
        {
            SqlConnection connection = null;
            string sql = null;
            string includedColumns = "*";
            bool hasChildColumn = false;
            bool hasMultiChildColumn = false;

            // The check runs before any connection is opened, so a denied request never queries
            // the table.
            if (!(await BusinessRepositories.SharedVariableListRepository.CanViewTableAsync(tableName, userId)))
            {
                return null;
            }

            // The connection string comes from the EF context, and the using declaration below
            // disposes the connection when the method returns.
            connection = new SqlConnection(this.context.Database.GetConnectionString());
            using SqlConnection ownedConnection = connection;
            StringBuilder queryBuilder = new StringBuilder();
            queryBuilder.AppendLine("SELECT " + includedColumns);
            // Doubling each ']' keeps the name inside the bracketed identifier; for example, "a]b"
            // becomes dbo.[a]]b].
            queryBuilder.AppendLine("FROM dbo.[" + tableName?.Replace("]", "]]") + "]");

            sql = queryBuilder.ToString();

            connection.Open();
            using SqlCommand command = new SqlCommand(sql.ToString(), connection);            
            using SqlDataReader reader = await command.ExecuteReaderAsync();
            DataTable dataTable = new DataTable();
            // Load reads the whole result set into memory.
            dataTable.Load(reader);
            reader.Close();

            // The second item is 0 without a child column and 1 with one; the dictionary stays
            // null.
            Tuple<DataTable, int, Dictionary<string, List<object>>> result = new Tuple<DataTable, int, Dictionary<string, List<object>>>(dataTable, hasChildColumn ? 1 : 0, null);
            
            if(hasChildColumn == true)
            {
                if (hasMultiChildColumn == true)
                {
                    result = new Tuple<DataTable, int, Dictionary<string, List<object>>>(dataTable, 3, null);
                }

            }

            return result;
        }

    }
}
