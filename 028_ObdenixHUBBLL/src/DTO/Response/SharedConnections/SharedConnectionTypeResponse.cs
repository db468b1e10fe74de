namespace Obdenix.HUB.BLL.DTO.Response.SharedConnections
{
    /// <summary>
    /// Response for available data source name
    /// </summary>
    public class SharedConnectionTypeResponse
    {
        /// <summary>
        /// Shared Connection ID
        /// </summary>
        public int SharedConnectionTypeID { get; set; }

        /// <summary>
        /// Name of Shared Connection type name
        /// </summary>
        public string TypeName { get; set; }
    }
}
