/*
 * Builds the messages that tell clients about changes to variables and sends them to the Variable
 * group of the variable's user group under the client method "VariableUpdated". Every public
 * method wraps an anonymous object holding variableId, an action name taken from
 * VariableActionEnum and a value, then funnels it through
 * SendVariableUpdateNotificationToGroupAsync into the base group send. Failures are logged and
 * swallowed, so a notification problem never propagates to the code that changed the variable.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BLL.SignalR.Core;
using Obdenix.HUB.BLL.SignalR.Hubs;
using Obdenix.HUB.Common.SignalR;
using Serilog;

namespace Obdenix.HUB.BLL.SignalR.Services.Variable;

internal class SignalrVariableNotificationService : SignalrNotificationServiceBase, ISignalrVariableNotificationService
{
    public SignalrVariableNotificationService(IHubContext<LiveUpdatesHub> hubContext, IHttpContextAccessor httpContextAccessor)
        : base(hubContext, httpContextAccessor)
    { }

    /// <summary>
    /// The value is nested with its timestamp, so a client sees JSON shaped like
    /// {"variableId":5,"action":"ValueUpdate","value":{"value":21.5,"dateTime":...}}.
    /// </summary>
    public async Task SendVariableValueUpdatedNotificationAsync(int variableId, object value, DateTime dateTime, int userGroupId)
    {
        try
        {
            var variable = new
            {
                variableId = variableId,
                action = VariableActionEnum.ValueUpdate.ToString(),
                value = new { value, dateTime }
            };

            await SendVariableUpdateNotificationToGroupAsync(variable, userGroupId).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to send variable value updated notification. Error: {Error}", ex.Message);
        }
    }
    
    public async Task SendVariableDeleteNotificationAsync(int variableId, int userGroupId)
    {
        try
        {
            // A delete has nothing to carry, so value is just true, keeping the three-field shape
            // every variable message shares.
            var variable = new
            {
                variableId = variableId,
                action = VariableActionEnum.Delete.ToString(),
                value = true,
            };

            await SendVariableUpdateNotificationToGroupAsync(variable, userGroupId).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to send variable delete notification. Error: {Error}", ex.Message);
        }
    }
    
    public async Task SendVariableAddNotificationAsync(MqttVariableResponse variable)
    {
        try
        {
            // The whole response object travels as value, and its UserGroupId picks the group, so
            // the variable reaches only the group it belongs to.
            var notificationObj = new
            {
                variableId = variable.MqttVariableId,
                action = VariableActionEnum.Add.ToString(),
                value = variable
            };

            await SendVariableUpdateNotificationToGroupAsync(notificationObj, variable.UserGroupId).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to send variable add notification. Error: {Error}", ex.Message);
        }
    }
    
    /// <summary>
    /// Same message shape as an add, but with the Update action.
    /// </summary>
    public async Task SendVariableUpdateNotificationAsync(MqttVariableResponse variable)
    {
        try
        {
            var notificationObj = new
            {
                variableId = variable.MqttVariableId,
                action = VariableActionEnum.Update.ToString(),
                value = variable
            };

            await SendVariableUpdateNotificationToGroupAsync(notificationObj, variable.UserGroupId).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to send variable add notification. Error: {Error}", ex.Message);
        }
    }

    /// <summary>
    /// userGroupId becomes the keyword of the group name; when called during a request from a
    /// connected client, that client is left out of the send.
    /// </summary>
    private Task SendVariableUpdateNotificationToGroupAsync(object payload, int userGroupId)
    {
        return SendNotificationToGroupAsync(SignalrEntityEnum.Variable, userGroupId, payload, "VariableUpdated");
    }
}
