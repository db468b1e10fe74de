using System.Data;

namespace Obdenix.HUB.BLL.DTO.Response.SharedVariableLists
{
    /// <summary>
    /// API Response for the column definitions and data within a shared variable list
    /// </summary>
    /// <remarks>
    /// Created: 6/10/2024
    /// </remarks>
    public class SharedVariableListDataResponse
    {
        /// <summary>
        /// This constructor is used by the MQTT API to build the information model from an active db connection with a potentially
        /// filled data table.
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        /// <param name="dataTable">Database table object to take the information from</param>
        public SharedVariableListDataResponse(DataTable dataTable)
        {
            // Both lists are created before the loops, so an empty table still gives empty lists
            // rather than null.
            this.Columns = new();
            this.Rows = new();

            // Loop through colums and add each to the object
            foreach (DataColumn col in dataTable.Columns)
                this.Columns.Add(new SharedVariableListDataColumnResponse(col));

            // Loop through rows and add them to the object
            foreach (DataRow row in dataTable.Rows)
                this.Rows.Add(new SharedVariableListDataRowResponse(row));
        }

        /// <summary>
        /// Columns (variables) present
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        public List<SharedVariableListDataColumnResponse> Columns { get; set; }

        /// <summary>
        /// The data rows
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        public List<SharedVariableListDataRowResponse> Rows { get; set; }

        /// <summary>
        /// The total number of rows in this list
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        public int RowsCount { get; set; }
    }
}
