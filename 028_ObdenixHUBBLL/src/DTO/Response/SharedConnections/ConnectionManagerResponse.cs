namespace Obdenix.HUB.BLL.DTO.Response.SharedConnections
{
    /// <summary>
    /// Connection Info (ConnectionManager API)
    /// </summary>
    public class ConnectionManagerResponse
    {
        /// <summary>
        /// Shared Connection ID
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Shared Connection Type ID
        /// </summary>
        public int SharedConnectionTypeID { get; set; }

        /// <summary>
        /// Shared Connection Type Name
        /// </summary>
        public string SharedConnectionTypeName { get; set; }

        /// <summary>
        /// Name 
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Object with specific properties. 
        /// For OAuth needs to be "modified" with authorization and token endpoint, resource, authorization params and resource params
        /// </summary>
        public string PropertiesJSONBase64 { get; set; }
    }
}
