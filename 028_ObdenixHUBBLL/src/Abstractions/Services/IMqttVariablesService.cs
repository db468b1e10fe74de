using Obdenix.HUB.BLL.DTO.Request.MqttVariables;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.Abstractions.Services;

/// <summary>
/// Contract for managing MQTT variables and binding them to lists.
/// </summary>
public interface IMqttVariablesService
{
    Task<ResponseResult> AddEditMqttVariableAsync(MqttVariableAddEditRequest getParam);
    Task<ResponseResult> GetMqttVariablesAsync();
    Task<ResponseResult> RemoveMqttVariableAsync(MqttVariableDeleteRequest getParam);
    /// <summary>
    /// Broker host and port come from the caller rather than from stored settings.
    /// </summary>
    Task<ResponseResult> UpdateMqttVariableAsync(MqttVariableUpdateRequest getParam, string mqttServer, int mqttPort);
    /// <summary>
    /// Binding needs the broker host and port; unbinding only needs the id.
    /// </summary>
    Task<ResponseResult> BindMqttVariableAsync(MqttVariableBindRequest bindParam, string mqttServer, int mqttPort);
    Task<ResponseResult> UnbindMqttVariableAsync(int id);

    /// <summary>
    /// Gets all MQTT variables that have a specific data type
    /// </summary>
    /// <param name="dataType">The data type to filter by (e.g., "xlist", "int", "string")</param>
    /// <returns>Response containing list of MqttVariableInfoResponse</returns>
    Task<ResponseResult> GetMqttVariablesWithTypeAsync(string dataType);

    /// <summary>
    /// isFlowList tells whether listId refers to a flow output list or a shared list, as the two
    /// use separate id spaces.
    /// </summary>
    Task<ResponseResult> GetMqttVariablesByListBindingAsync(int listId, bool isFlowList = false);

    #region External Web API methods

    /// <summary>
    /// These external API variants are scoped by user group key instead of the logged-in user.
    /// </summary>
    Task<ResponseResult> GetMqttVariablesByUserGroupKeyAsync(string groupKey);
    Task<ResponseResult> AddMqttVariableByUserGroupKeyAsync(string groupKey, MqttVariableAddEditRequest addParam);
    Task<ResponseResult> RemoveMqttVariableByUserGroupKeyAsync(string groupKey, int id);
    #endregion
}
