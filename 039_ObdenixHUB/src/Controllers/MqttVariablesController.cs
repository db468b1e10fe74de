/*
 * Exposes the MQTT variable operations as POST endpoints. Each one hands its request body, or one
 * field of it, to IMqttVariablesService and returns the service's ResponseResult unchanged. Update
 * and bind also pass the MQTT server host and port, read from the injected IMqttHubServer at the
 * moment of the call. Add and edit make the identical AddEditMqttVariableAsync call. The
 * list-binding lookup chooses between two optional list ids before calling the service.
 */
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.MqttVariables;

namespace Obdenix.HUB.Controllers
{
    /// <summary>
    /// API-Request-Punkt für alle MQTT-Variablen bezogenen Methoden
    /// </summary>
    public class MqttVariablesController : BaseApiAuthController
    {
        #region properties

        /// <summary>
        /// All the real work happens in this service; each action only forwards to it and returns
        /// what it gives back.
        /// </summary>
        private readonly IMqttVariablesService _mqttVariablesService;

        /// <summary>
        /// Supplies the MQTTServer host and MQTTServerPort values that the update and bind calls
        /// need. They are read from this object on each call, not copied into fields.
        /// </summary>
        private readonly BLL.Abstractions.IMqttHubServer _mqttServer;

        #endregion

        #region constructor

        public MqttVariablesController(IMqttVariablesService mqttVariablesService,
            IAuthSessionService session, ISecurityService security, BLL.Abstractions.IMqttHubServer mqttServer) : base(session, security)
        {
            _mqttVariablesService = mqttVariablesService;
            _mqttServer = mqttServer;
        }

        #endregion

        /// <summary>
        /// Rückgabe aller mqtt-Variablen
        /// </summary>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> GetMqttVariables()
        {
            var serviceResponse = await _mqttVariablesService.GetMqttVariablesAsync();
            return serviceResponse;
        }

        /// <inheritdoc cref="IMqttVariablesService.RemoveMqttVariableAsync"/>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> RemoveMqttVariable([FromBody] MqttVariableDeleteRequest getParam)
        {
            var serviceResponse = await _mqttVariablesService.RemoveMqttVariableAsync(getParam);
            return serviceResponse;
        }

        /// <inheritdoc cref="IMqttVariablesService.AddEditMqttVariableAsync" />
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> AddMqttVariable([FromBody] MqttVariableAddEditRequest addParam)
        {
            var serviceResponse = await _mqttVariablesService.AddEditMqttVariableAsync(addParam);
            return serviceResponse;
        }

        /// <inheritdoc cref="IMqttVariablesService.UpdateMqttVariableAsync" />
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> UpdateMqttVariable([FromBody] MqttVariableUpdateRequest getParam)
        {
            // Besides the request, the service receives the hub server's current host and port as
            // separate arguments, read from _mqttServer right here.
            var serviceResponse = await _mqttVariablesService.UpdateMqttVariableAsync(getParam, _mqttServer.MQTTServer, _mqttServer.MQTTServerPort);
            return serviceResponse;
        }

        /// <inheritdoc cref="IMqttVariablesService.AddEditMqttVariableAsync" />
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> EditMqttVariable([FromBody] MqttVariableAddEditRequest editParam)
        {
            // This is the same call with the same kind of request as AddMqttVariable. Any
            // difference between adding and editing is decided inside the service from the request
            // contents.
            var serviceResponse = await _mqttVariablesService.AddEditMqttVariableAsync(editParam);
            return serviceResponse;
        }

        /// <inheritdoc cref="IMqttVariablesService.BindMqttVariableAsync" />
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> BindMqttVariable([FromBody] MqttVariableBindRequest bindParam)
        {
            // Like the update call, binding gets the host and port from _mqttServer in addition to
            // the request.
            var serviceResponse = await _mqttVariablesService.BindMqttVariableAsync(bindParam, _mqttServer.MQTTServer, _mqttServer.MQTTServerPort);
            return serviceResponse;
        }

        /// <inheritdoc cref="IMqttVariablesService.UnbindMqttVariableAsync" />
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> UnbindMqttVariable([FromBody] MqttVariableUnbindRequest unbindParam)
        {
            // Only mqttVariableId is taken from the request; any other fields of the unbind
            // request are not used by this action.
            var serviceResponse = await _mqttVariablesService.UnbindMqttVariableAsync(unbindParam.mqttVariableId);
            return serviceResponse;
        }

        #region get by method

        /// <inheritdoc cref="IMqttVariablesService.GetMqttVariablesWithTypeAsync" />
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> GetMqttVariablesWithType([FromBody] MqttVariableGetByTypeRequest getByTypeParam)
        {
            // Only the dataType field of the request is passed on to the service.
            var serviceResponse = await _mqttVariablesService.GetMqttVariablesWithTypeAsync(getByTypeParam.dataType);
            return serviceResponse;
        }

        /// <inheritdoc cref="IMqttVariablesService.GetMqttVariablesByListBindingAsync" />
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> GetMqttVariablesByListBinding([FromBody] MqttVariableGetByListBindingRequest getByListBindingParam)
        {
            // sharedVariableListId is checked first, so a request that sets both ids is answered
            // for the shared list, and hubFlowOutputListId is ignored. The second argument tells
            // the service which kind of list the id refers to; it is false for a shared variable
            // list.
            if (getByListBindingParam.sharedVariableListId != null)
            {
                var response = await _mqttVariablesService.GetMqttVariablesByListBindingAsync(getByListBindingParam.sharedVariableListId.Value, false);
                return response;
            }

            if (getByListBindingParam.hubFlowOutputListId != null)
            {
                // Here true marks the id as a hub flow output list id.
                var response = await _mqttVariablesService.GetMqttVariablesByListBindingAsync(getByListBindingParam.hubFlowOutputListId.Value, true);
                return response;
            }

            // With neither id set, the service is not called. This error result is built directly
            // and returned through the same ActionResult conversion as service results.
            return new Web.Common.DTO.ResponseResult("Error getting MqttVariables. List id missing.");
        }

        #endregion
    }
}
