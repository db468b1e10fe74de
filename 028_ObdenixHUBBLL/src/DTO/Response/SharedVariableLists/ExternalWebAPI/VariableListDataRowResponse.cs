using System.Data;

namespace Obdenix.HUB.BLL.DTO.Response.SharedVariableLists.ExternalWebAPI
{
    /// <summary>
    /// Single row of data in a table
    /// </summary>
    /// <remarks>
    /// Created: 10/06/2024
    /// </remarks>
    public class VariableListDataRowResponse : List<VariableListDataRowItemResponse>
    {
        /// <summary>
        /// This constructor is used by the MQTT API to build the information model from an active db connection with a potentially
        /// filled data table row.
        /// </summary>
        /// <remarks>
        /// Created: 10/06/2024
        /// </remarks>
        /// <param name="row">The actual data row from the ADO database</param>
        public VariableListDataRowResponse(DataRow row)
        {
            // Loop through the columns and create a new entry
            for (int i = 0; i < row.ItemArray.Length; i++)
            {
                // Index i in ItemArray matches Columns[i] of the owning table, so each value is
                // paired with its own column name.
                string column = row.Table.Columns[i].ColumnName;
                // DBNull is mapped to null so that it serializes as JSON null.
                object value = row.ItemArray[i] is DBNull ? null : row.ItemArray[i];

                // The row is built by adding to itself, because this type derives from List.
                this.Add(new VariableListDataRowItemResponse(value, column));
            }
        }
    }
}
