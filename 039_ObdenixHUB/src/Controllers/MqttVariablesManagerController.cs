/*
 * Serves the MQTT variables of the calling user group under one action name, split by HTTP verb:
 * GET lists them, DELETE with an id in the route removes one, and POST adds one. Every action
 * passes the UserGroupKey from the base controller to IMqttVariablesService together with its own
 * input.
 */
using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.MqttVariables;
using Obdenix.HUB.Data;

namespace Obdenix.HUB.Controllers
{
    public class MqttVariablesManagerController : BaseApiUserGroupAuthController
    {
        #region Properties

        private readonly IMqttVariablesService _mqttVariablesService;

        #endregion

        #region Constructor

        /// <summary>
        /// Authentication comes through BaseApiUserGroupAuthController, which takes the database,
        /// not the session and security services used by the other MQTT controllers.
        /// </summary>
        public MqttVariablesManagerController(IMqttVariablesService mqttVariablesService, IObdenixHUBDatabase obdenixDatabase) : base(obdenixDatabase)
        {
            _mqttVariablesService = mqttVariablesService;
        }

        #endregion

        #region API calls

        /// <summary>
        /// Rückgabe aller mqtt-Variablen für eine Benutzergruppe
        /// </summary>
        [HttpGet]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> MqttVariables()
        {
            var response = await _mqttVariablesService.GetMqttVariablesByUserGroupKeyAsync(UserGroupKey);
            return response;
        }

        /// <inheritdoc cref="IMqttVariablesService.RemoveMqttVariableByUserGroupKeyAsync"/>
        [HttpDelete("{id}")]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> MqttVariables(int id)
        {
            // The id comes from the route segment. The group key is passed with it, so the service
            // gets both the variable and the calling group.
            var response = await _mqttVariablesService.RemoveMqttVariableByUserGroupKeyAsync(UserGroupKey, id);
            return response;
        }

        /// <inheritdoc cref="IMqttVariablesService.AddMqttVariableByUserGroupKeyAsync" />
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> MqttVariables([FromBody] MqttVariableAddEditRequest addParam)
        {
            // The add request type is the same one the other MQTT controller uses for add and
            // edit; here it is paired with the group key.
            var response = await _mqttVariablesService.AddMqttVariableByUserGroupKeyAsync(UserGroupKey, addParam);
            return response;
        }

        #endregion
    }
}
