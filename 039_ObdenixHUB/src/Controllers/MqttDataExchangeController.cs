using Microsoft.AspNetCore.Mvc;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.MqttDataExchange;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Web.Common.Attributes;

namespace Obdenix.HUB.Controllers
{
    /// <summary>
    /// Controller for MQTT2HUB data exchange configuration.
    /// </summary>
    [HUBAuthorize(new[] { AccessRightEnum.InUseByServer, AccessRightEnum.AllowNotAssignedUserAccessProcesses })]
    public class MqttDataExchangeController : BaseApiAuthController
    {
        // All endpoints delegate to this service; the controller adds no validation, so every rule
        // on the request bodies lives behind this interface.
        private readonly IMqttDataExchangeService _service;

        /// <summary>
        /// Initializes a new instance of the <see cref="MqttDataExchangeController"/> class.
        /// </summary>
        /// <param name="service">Service for MQTT2HUB config management.</param>
        /// <param name="session">Authorized session handling.</param>
        /// <param name="security">Security handling.</param>
        public MqttDataExchangeController(
            IMqttDataExchangeService service,
            IAuthSessionService session,
            ISecurityService security)
            : base(session, security)
        {
            _service = service;
        }

        /// <summary>
        /// Gets the current MQTT2HUB configuration including subscription status.
        /// </summary>
        /// <returns>Configuration data or error.</returns>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> GetConfig()
        {
            // Every endpoint here is POST, even reads, so clients must send POST with no body for
            // the parameterless calls.
            var result = await _service.GetConfigAsync();
            return result;
        }

        /// <summary>
        /// Saves MQTT2HUB configuration (enabled, clientId, brokerSecret) to the project XML.
        /// </summary>
        /// <param name="request">Configuration request.</param>
        /// <returns>Success or error.</returns>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> SaveConfig([FromBody] MqttDataExchangeConfigRequest request)
        {
            // The service result is returned as the action result directly, so its success or
            // failure state reaches the client unchanged.
            var result = await _service.SaveConfigAsync(request);
            return result;
        }

        /// <summary>
        /// Enables or disables the MQTT2HUB client. On enable: connects and subscribes.
        /// </summary>
        /// <param name="enabled">Whether to enable the client.</param>
        /// <returns>Success or error.</returns>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> SetEnabled([FromBody] bool enabled)
        {
            // The body is a bare JSON boolean (true or false), not an object; a wrapped value such
            // as {"enabled": true} will not bind.
            var result = await _service.SetEnabledAsync(enabled);
            return result;
        }

        /// <summary>
        /// Disconnects the MQTT2HUB client and clears active subscriptions (in memory only).
        /// </summary>
        /// <returns>Success or error.</returns>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> Disconnect()
        {
            // Only the in-memory client state is affected here; any saved enabled flag is left to
            // the service.
            var result = await _service.DisconnectAsync();
            return result;
        }

        /// <summary>
        /// Gets the current connection status (isConnected, connectionStatus message, timestamp).
        /// </summary>
        /// <returns>Connection status or error.</returns>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> GetConnectionStatus()
        {
            var result = await _service.GetConnectionStatusAsync();
            return result;
        }

        /// <summary>
        /// Gets the pending server certificate (from TLS handshake) for identity display.
        /// </summary>
        /// <returns>Pending certificate data if present, otherwise ResponseResult.Failed.</returns>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> GetPendingServerCertificate()
        {
            // Fails when no certificate is pending, so clients should treat a failure as "nothing
            // to confirm", not as a fault.
            var result = await _service.GetPendingServerCertificateAsync();
            return result;
        }

        /// <summary>
        /// Accepts the pending certificate: persists fingerprint to XML so it becomes pinned for future connections.
        /// </summary>
        /// <returns>Success or error.</returns>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> AcceptServerCertificate()
        {
            // Must follow GetPendingServerCertificate in the client flow: only the certificate
            // pending at call time is pinned, and no fingerprint is sent in the request.
            var result = await _service.AcceptServerCertificateAsync();
            return result;
        }

        /// <summary>
        /// Removes the stored server certificate fingerprint so the next connection will treat any certificate as new.
        /// </summary>
        /// <returns>Success or error.</returns>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> RemoveServerCertificate()
        {
            // After removal, the next connection presents its certificate as pending again and
            // must be accepted anew before it is trusted.
            var result = await _service.RemoveServerCertificateAsync();
            return result;
        }

        /// <summary>
        /// Saves a variable-to-topic config (Variable in). Creates or updates.
        /// </summary>
        /// <param name="request">Config request with VariableId, Topic, and optional payload/retained.</param>
        /// <returns>Save result.</returns>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> SaveVariableConfig([FromBody] MqttDataExchangeVariableConfigRequest request)
        {
            // Creates or updates, so a second save for the same variable replaces its binding
            // instead of adding another.
            var result = await _service.SaveVariableConfigAsync(request);
            return result;
        }

        /// <summary>
        /// Gets the variable-to-topic config for a variable.
        /// </summary>
        /// <param name="mqttVariableId">Variable ID.</param>
        /// <returns>Config data.</returns>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> GetVariableConfig([FromBody] int mqttVariableId)
        {
            // The body is a bare JSON integer id, not an object.
            var result = await _service.GetVariableConfigAsync(mqttVariableId);
            return result;
        }

        /// <summary>
        /// Removes the variable-to-topic config (unbinds the variable from the topic).
        /// </summary>
        /// <param name="mqttVariableId">Variable ID.</param>
        /// <returns>Remove result.</returns>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> RemoveVariableConfig([FromBody] int mqttVariableId)
        {
            // The body is a bare JSON integer; removal unbinds the variable, and any clearing of
            // retained messages is left to ClearVariableRetained.
            var result = await _service.RemoveVariableConfigAsync(mqttVariableId);
            return result;
        }

        /// <summary>
        /// Saves a list-to-topic config (List in). Creates or updates.
        /// </summary>
        /// <param name="request">Config request with ListId, BaseTopic, and optional retained.</param>
        /// <returns>Save result.</returns>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> SaveListConfig([FromBody] MqttDataExchangeListConfigRequest request)
        {
            // Creates or updates per list, keyed by the list id in the request.
            var result = await _service.SaveListConfigAsync(request);
            return result;
        }

        /// <summary>
        /// Gets the list-to-topic config for a list.
        /// </summary>
        /// <param name="sharedVariableListId">Shared variable list ID.</param>
        /// <returns>Config data.</returns>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> GetListConfig([FromBody] int sharedVariableListId)
        {
            var result = await _service.GetListConfigAsync(sharedVariableListId);
            return result;
        }

        /// <summary>
        /// Removes the list-to-topic config (unbinds the list from the topic).
        /// </summary>
        /// <param name="sharedVariableListId">Shared variable list ID.</param>
        /// <returns>Remove result.</returns>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> RemoveListConfig([FromBody] int sharedVariableListId)
        {
            // The body is a bare JSON integer list id.
            var result = await _service.RemoveListConfigAsync(sharedVariableListId);
            return result;
        }

        /// <summary>
        /// Clears the retained message for the variable's MQTT topic (publishes null payload).
        /// Variable must have so2https; retained is set false after clearing.
        /// </summary>
        /// <param name="mqttVariableId">Variable ID with so2https.</param>
        /// <returns>Success or error.</returns>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> ClearVariableRetained([FromBody] int mqttVariableId)
        {
            // The variable must have so2https; a null payload is published to its topic, and
            // retained is then set false.
            var result = await _service.ClearVariableRetainedAsync(mqttVariableId);
            return result;
        }

        /// <summary>
        /// Clears the retained message for the list topic (baseTopic) and all item topics. List must have so2https.
        /// </summary>
        /// <param name="sharedVariableListId">List ID with so2https.</param>
        /// <returns>Success or error.</returns>
        [HttpPost]
        public async Task<ActionResult<Web.Common.DTO.ResponseResult>> ClearListRetained([FromBody] int sharedVariableListId)
        {
            // Clears the list's base topic and each item topic, so the number of publishes grows
            // with the item count.
            var result = await _service.ClearListRetainedAsync(sharedVariableListId);
            return result;
        }
    }
}
