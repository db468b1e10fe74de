using System.Data;

namespace Obdenix.HUB.BLL.DTO.Response.SharedVariableLists.ExternalWebAPI
{
    /// <summary>
    /// This response object is a description of a table column
    /// </summary>
    /// <remarks>
    /// Created: 25/05/2023
    /// </remarks>
    public class VariableListDataColumnResponse
    {
        /// <summary>
        /// This constructor is used by the MQTT API to build the information model from an active db connection with a potentially
        /// filled data table.
        /// </summary>
        /// <remarks>
        /// Created: 25/05/2023
        /// </remarks>
        /// <param name="column">Column that will be turned in to a column db object</param>
        public VariableListDataColumnResponse(DataColumn column)
        {
            // ElementName gets the same value as Name here. It is the column name used for
            // SourceProperty.
            this.Name = column.ColumnName;
            this.ElementName = column.ColumnName;

            // Set the data type
            if (column.DataType != null)
            {
                // Int16, Int32, Int64 and Double all map to the single string "Number", so clients
                // cannot tell whole numbers from decimals. Any other data type leaves Type null.
                if (column.DataType == typeof(bool))
                    this.Type = "Boolean";
                else if (column.DataType == typeof(string))
                    this.Type = "String";
                else if (column.DataType == typeof(Double)
                    || column.DataType == typeof(Int64)
                    || column.DataType == typeof(Int32)
                    || column.DataType == typeof(Int16))
                    this.Type = "Number";
            }
        }

        /// <summary>
        /// The name of the column
        /// </summary>
        /// <remarks>
        /// Created: 10/06/2024
        /// </remarks>
        public string Name { get; set; }

        /// <summary>
        /// The name of the column (SourceProperty)
        /// </summary>
        /// <remarks>
        /// Created: 25/05/2023
        /// </remarks>
        public string ElementName { get; set; }

        /// <summary>
        /// The datatype of the column
        /// </summary>
        /// <remarks>
        /// Created: 25/05/2023
        /// </remarks>
        public string Type { get; set; }
    }
}
