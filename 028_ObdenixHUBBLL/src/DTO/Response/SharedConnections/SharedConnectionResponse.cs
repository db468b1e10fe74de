using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response.SharedConnections
{
    /// <summary>
    /// Connection Info Response
    /// </summary>
    /// <remarks>
    /// Created: 17/02/2020
    /// Updated: 17/01/2022
    /// </remarks>
    public class SharedConnectionResponse
    {
        /// <summary>
        /// Shared Connection ID
        /// </summary>
        public int SharedConnectionID { get; set; }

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
        /// Model with specific elements. 
        /// For OAuth needs to be "modified" with authorization and token endpoint, resource, authorization params and resource params
        /// </summary>
        public string PropertiesJSON { get; set; }

        /// <summary>
        /// Database ID of the user who created the shared connection.
        /// </summary>
        public int? OwnerUserID { get; set; }

        /// <summary>
        /// A comma delimited list of user group IDs the shared connection is shared for.
        /// </summary>
        public string UserGroupsCommaString { get; set; }

        /// <summary>
        /// Contructor 
        /// </summary>
        /// <remarks>
        /// Used by the ConfigurationAPI
        /// </remarks>
        public SharedConnectionResponse(SharedConnection dbModel)
        {
            // Only the ID and name are copied. The type, PropertiesJSON, owner and user groups
            // stay at their defaults, so the caller must fill them if they are needed.
            this.SharedConnectionID = dbModel.SharedConnectionId;
            this.Name = dbModel.Name;
        }

        /// <summary>
        /// Empty Constructor
        /// </summary>
        public SharedConnectionResponse()
        {
        }
    }
}
