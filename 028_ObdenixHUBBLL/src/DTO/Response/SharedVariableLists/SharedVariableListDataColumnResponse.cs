using Obdenix.HUB.Data.Common.Enums;
using System.Data;
using System.Text.Json.Serialization;

namespace Obdenix.HUB.BLL.DTO.Response.SharedVariableLists
{
    /// <summary>
    /// This response object is a description of a table column (a "variable"/column in a shared variable list)
    /// </summary>
    /// <remarks>
    /// Created: 6/10/2024
    /// </remarks>
    public class SharedVariableListDataColumnResponse
    {
        /// <summary>
        /// Empty constructor
        /// </summary>
        public SharedVariableListDataColumnResponse()
        {
        }

        /// <summary>
        /// This constructor is used by the MQTT API to build the information model from an active db connection with a potentially
        /// filled data table.
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        /// <param name="column">Column that will be turned in to a column db object</param>
        public SharedVariableListDataColumnResponse(DataColumn column)
        {
            // Name and OriginalName both start as the column name, so they only differ if a caller
            // changes one afterwards.
            this.Name = column.ColumnName;
            this.OriginalName = column.ColumnName;

            // Set the data type
            if (column.DataType != null)
            {
                // Only Int64, bool, string and Double are mapped. Any other column type, such as
                // Int32 or DateTime, keeps the enum's default value for Type.
                if (column.DataType == typeof(Int64))
                    this.Type = SharedVariableListColumnTypeEnum.Identifier;
                else if (column.DataType == typeof(bool))
                    this.Type = SharedVariableListColumnTypeEnum.Boolean;
                else if (column.DataType == typeof(string))
                    this.Type = SharedVariableListColumnTypeEnum.String;
                else if (column.DataType == typeof(Double))
                    this.Type = SharedVariableListColumnTypeEnum.Number;
            }
        }

        /// <summary>
        /// The name of the column
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        public string Name { get; set; }

        /// <summary>
        /// The name of this column in the backend database
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        public string OriginalName { get; set; }

        /// <summary>
        /// The default value for missing data cells of this column (or missing columns)
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        public object DefaultValue { get; set; }

        /// <summary>
        /// The datatype of the column
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public SharedVariableListColumnTypeEnum Type { get; set; }
    }
}
