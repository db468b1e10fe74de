/*
 * Pushes variable changes: value updates and deletes go to a user group by variable id, while adds
 * and updates carry a full MqttVariableResponse and take no group argument.
 */
using Obdenix.HUB.BLL.DTO.Response;
using System;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.SignalR.Services.Variable
{
    public interface ISignalrVariableNotificationService
    {
        Task SendVariableValueUpdatedNotificationAsync(int variableId, object value, DateTime dateTime, int userGroupId);

        Task SendVariableDeleteNotificationAsync(int variableId, int userGroupId);

        Task SendVariableAddNotificationAsync(MqttVariableResponse variable);
        Task SendVariableUpdateNotificationAsync(MqttVariableResponse variable);
    }
}
