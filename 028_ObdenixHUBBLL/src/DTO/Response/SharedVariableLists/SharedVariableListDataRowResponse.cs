using System.Data;

namespace Obdenix.HUB.BLL.DTO.Response.SharedVariableLists
{
    /// <summary>
    /// Single row of data in a shared variable list
    /// </summary>
    /// <remarks>
    /// Created: 6/10/2024
    /// </remarks>
    public class SharedVariableListDataRowResponse
    {
        /// <summary>
        /// This constructor is used by the MQTT API to build the information model from an active db connection with a potentially
        /// filled data table row.
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        /// <param name="row">The actual data row from the ADO database</param>
        public SharedVariableListDataRowResponse(DataRow row)
        {
            // There is one item per entry in ItemArray, in column order, so an empty table row
            // gives an empty Items list.
            this.Items = new List<SharedVariableListDataRowItemResponse>();

            // Loop through the columns and create a new entry
            for (int i = 0; i < row.ItemArray.Length; i++)
            {
                // A new column description is built for every cell. A table with 100 rows and 5
                // columns therefore serializes 500 column objects, separate from those in the
                // parent's Columns list.
                var column = new SharedVariableListDataColumnResponse(row.Table.Columns[i]);
                // DBNull is replaced by null so that the JSON contains null rather than a
                // serialized DBNull object.
                object value = row.ItemArray[i] is DBNull ? null : row.ItemArray[i];

                // Add the object to the list
                this.Items.Add(new SharedVariableListDataRowItemResponse(value, column));
            }
        }

        /// <summary>
        /// Data "variables" (column + value)
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        public List<SharedVariableListDataRowItemResponse> Items { get; set; }
    }
}
