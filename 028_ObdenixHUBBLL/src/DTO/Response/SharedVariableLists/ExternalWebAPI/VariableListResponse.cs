namespace Obdenix.HUB.BLL.DTO.Response.SharedVariableLists.ExternalWebAPI
{
    /// <summary>
    /// Response for a variable list.
    /// </summary>
    /// <remarks>
    /// Created: 10/06/2024
    /// </remarks>
    public class VariableListResponse
    {
        /// <summary>
        /// The id of the table model
        /// </summary>
        /// <remarks>
        /// Created: 10/06/2024
        /// </remarks>
        public int Id { get; set; }

        /// <summary>
        /// The actual name
        /// </summary>
        /// <remarks>
        /// Created: 10/06/2024
        /// </remarks>
        public string Name { get; set; }
    }
}
