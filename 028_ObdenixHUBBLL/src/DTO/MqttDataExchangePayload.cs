using Newtonsoft.Json;

namespace Obdenix.HUB.BLL.DTO;

/// <summary>
/// Represents the payload of an MQTT change data exchange message. The payload is embedded into a message
/// which consists of a <see cref="Obdenix.HUB.Data.Model.Base.CustomStringType"/> with the key 'text' 
/// and the data set in the value.<br></br>
/// It is used by Box and Hub to transfer changes of entities.<br></br>
/// It contains detailed information about the change such as the type of change, the type of entity that was changed,
/// the entity that was changed and the new value of the entity.<br></br>
/// Its format is fixed to: <br></br>
/// { "timestamp": "2019-01-01T00:00:00Z", "type": "ChangeType", "entity": "EntityType", "name": "EntityName", "value": "EntityValue" }<br></br>
/// The value is optional and can be null for e.g. delete events. The problem is the value itself can be an array.<br></br>
/// Notes::
/// Value could be a JSON array or string hence string is enough. JSON is a subset of the Obdenix custom string type as long
/// as there are no escape sequences. In this case, the structure is a subset of a JSON entity.
/// </summary>
public class MqttDataExchangePayload
{
    /// <summary>
    /// Gets or sets the timestamp of the event
    /// </summary>
    public string Timestamp { get; set; }

    /// <summary>
    /// Gets or sets the type of the change.
    /// </summary>
    public string Action { get; set; }

    /// <summary>
    /// Gets or sets the type of the entity that was changed e.g. 'FlowProject'.
    /// </summary>
    public string EntityType { get; set; }

    /// <summary>
    /// Gets or sets the name of the entity that was changed.
    /// </summary>
    public string EntityName { get; set; }

    /// <summary>
    /// Gets or sets the new value of the entity.
    /// </summary>
    [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
    public string? Value { get; set; }
}
