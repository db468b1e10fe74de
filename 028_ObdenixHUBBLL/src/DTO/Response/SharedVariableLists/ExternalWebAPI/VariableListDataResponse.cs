using System.Data;

namespace Obdenix.HUB.BLL.DTO.Response.SharedVariableLists.ExternalWebAPI
{
    /// <summary>
    /// API Response for the column definitions and data within a table model
    /// </summary>
    /// <remarks>
    /// Created: 25/05/2023
    /// </remarks>
    public class VariableListDataResponse
    {
        /// <summary>
        /// This constructor is used by the MQTT API to build the information model from an active db connection with a potentially
        /// filled data table.
        /// </summary>
        /// <remarks>
        /// Created: 25/05/2023
        /// </remarks>
        /// <param name="dataTable">Database table object to take the information from</param>
        public VariableListDataResponse(DataTable dataTable)
        {
            // Both lists always exist, even for a table with no columns or no rows.
            this.Columns = new();
            this.Items = new();

            // Loop through colums and add each to the object
            foreach (DataColumn col in dataTable.Columns)
                this.Columns.Add(new VariableListDataColumnResponse(col));

            // Loop through rows and add them to the object
            foreach (DataRow row in dataTable.Rows)
                this.Items.Add(new VariableListDataRowResponse(row));
        }

        /// <summary>
        /// Columns present
        /// </summary>
        /// <remarks>
        /// Created: 25/05/2023
        /// </remarks>
        public List<VariableListDataColumnResponse> Columns { get; set; }

        /// <summary>
        /// The data rows
        /// </summary>
        /// <remarks>
        /// Created: 25/05/2023
        /// </remarks>
        public List<VariableListDataRowResponse> Items { get; set; }
    }
}
