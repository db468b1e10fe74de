namespace Obdenix.HUB.BLL.DTO.Response.SharedVariableLists
{
    /// <summary>
    /// Single data point in a data row of a shared variable list (variable column/ value)
    /// </summary>
    /// <remarks>
    /// Created: 6/10/2024
    /// </remarks>
    public class SharedVariableListDataRowItemResponse
    {
        /// <summary>
        /// This constructor is used by the MQTT API to build the information model from an active db connection with a potentially
        /// filled data table and corresponding column objects.
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        /// <param name="value">The actual value in the cell</param>
        /// <param name="column">The belonging column definition</param>
        public SharedVariableListDataRowItemResponse(object value,
            SharedVariableListDataColumnResponse column)
        {
            // The value is stored as given, so null stands for a database NULL once the row
            // builder has converted DBNull.
            this.Value = value;
            // The column object is held by reference. Each row builder creates its own column
            // objects, so changing one cell's column does not affect the other rows.
            this.Column = column;
        }

        /// <summary>
        /// The belonging variable (column) 
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        public SharedVariableListDataColumnResponse Column { get; set; }

        /// <summary>
        /// Value in the cell
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        public object Value { get; set; }
    }
}
