namespace Obdenix.HUB.BLL.DTO.Response.SharedVariableLists.ExternalWebAPI
{
    using System;

    /// <summary>
    /// Single data point in a data row of a shared variable list
    /// </summary>
    /// <remarks>
    /// Created: 10/06/2024
    /// </remarks>
    public class VariableListDataRowItemResponse
    {
        /// <summary>
        /// This constructor is used by the MQTT API to build the information model from an active db connection with a potentially
        /// filled data table and corresponding column objects.
        /// </summary>
        /// <remarks>
        /// Created: 10/06/2024
        /// </remarks>
        /// <param name="value">The actual value in the cell</param>
        /// <param name="column">The belonging column name</param>
        public VariableListDataRowItemResponse(object value,
            string column)
        {
            // The value is stored as given. A database NULL arrives here as null because the row
            // builder converts DBNull.
            this.Value = value;
            // Only the column name is kept, unlike the shared variable list item, which holds a
            // full column description.
            this.Column = column;
        }

        /// <summary>
        /// The belonging variable 
        /// </summary>
        /// <remarks>
        /// Created: 10/06/2024
        /// </remarks>
        public string Column { get; set; }

        /// <summary>
        /// Value in the cell
        /// </summary>
        /// <remarks>
        /// Created: 10/06/2024
        /// </remarks>
        public object Value { get; set; }
    }
}
