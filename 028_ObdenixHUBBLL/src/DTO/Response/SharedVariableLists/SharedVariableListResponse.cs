using Obdenix.HUB.Data.Models;

namespace Obdenix.HUB.BLL.DTO.Response.SharedVariableLists
{
    /// <summary>
    /// Shared variable list information
    /// </summary>
    /// <remarks>
    /// Created: 6/10/2024
    /// </remarks>
    public class SharedVariableListResponse
    {
        /// <summary>
        /// Database ID
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        public int SharedVariableListID { get; set; }

        /// <summary>
        /// The UI relevant name of the shared variable list
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        public string Name { get; set; }

        /// <summary>
        /// Possible descriptive string filled out by the user about the purpose of this list.
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        public string Description { get; set; }

        /// <summary>
        /// Database ID of the user who created the model
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        public int? OwnerUserID { get; set; }

        /// <summary>
        /// Database ID of the group the variable list belongs to.
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        public int? SharedVariableListGroupId { get; set; }

        /// <summary>
        /// Column definition of the list
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        public List<SharedVariableListDataColumnResponse> Columns { get; set; }

        /// <summary>
        /// Number of data lines in the list
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        public int RowsCount { get; set; }

        /// <summary>
        /// A comma delimited list of user group IDs the variable list is shared for.
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        public string UserGroupsCommaString { get; set; }

        /// <summary>
        /// If the list is configured for MQTT data exchange, this object contains the necessary details
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        public MqttDataExchangeListConfigResponse MqttDataExchangeConfig { get; set; }

        /// <summary>
        /// This constructor is used by the MQTT API to build the information model from an active db connection without a
        /// filled datatable.
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        /// <param name="dbModel">The database object to use</param>
        public SharedVariableListResponse(SharedVariableList dbModel)
        {
            // Only the ID, name, description and MQTT config are copied. OwnerUserID,
            // SharedVariableListGroupId, Columns, RowsCount and UserGroupsCommaString keep their
            // defaults: null, 0 or an empty value.
            this.SharedVariableListID = dbModel.SharedVariableListId;
            this.Name = dbModel.Name;
            this.Description = dbModel.Description;

            // If config is available, use it
            if (dbModel.MqttDataExchangeConfig != null)
            {
                // When the list has no MQTT config, MqttDataExchangeConfig stays null. Clients can
                // use null to mean the list is not set up for MQTT exchange.
                this.MqttDataExchangeConfig = new MqttDataExchangeListConfigResponse
                {
                    Topic = dbModel.MqttDataExchangeConfig.Topic,
                    QoS = dbModel.MqttDataExchangeConfig.QoS,
                    Retain = dbModel.MqttDataExchangeConfig.Retain
                };
            }
        }

        /// <summary>
        /// Empty constructor
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        public SharedVariableListResponse()
        {
        }
    }

    /// <summary>
    /// This response object describes the configuration needed for MQTT data exchange
    /// </summary>
    /// <remarks>
    /// Created: 6/10/2024
    /// </remarks>
    public class MqttDataExchangeListConfigResponse
    {
        /// <summary>
        /// The topic path on which the data should be (or is) published.
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        public string Topic { get; set; }

        /// <summary>
        /// The quality of service value for the publish (0-2)
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        public int QoS { get; set; }

        /// <summary>
        /// Whether the payload should be retained or not by the MQTT broker
        /// </summary>
        /// <remarks>
        /// Created: 6/10/2024
        /// </remarks>
        public bool Retain { get; set; }
    }
}
