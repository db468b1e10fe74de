/*
 * Provides a variable SignalR notifier whose methods, both value-update overloads included, return
 * an already completed task without sending anything. Callers can await them in a process where no
 * SignalR clients exist.
 */
using Obdenix.HUB.BLL.DTO.Response;
using Obdenix.HUB.BLL.SignalR.Services.Variable;
using System;
using System.Threading.Tasks;

namespace Obdenix.HUB.BLL.Services.FakeServices;

public class FakeSignalrVariableNotificationService : ISignalrVariableNotificationService
{
    public Task SendVariableValueUpdatedNotificationAsync(int variableId, object value, int userGroupId)
    {
        return Task.CompletedTask;
    }

    public Task SendVariableDeleteNotificationAsync(int variableId, int userGroupId)
    {
        return Task.CompletedTask;
    }

    public Task SendVariableAddNotificationAsync(MqttVariableResponse variable)
    {
        return Task.CompletedTask;
    }

    public Task SendVariableUpdateNotificationAsync(MqttVariableResponse variable)
    {
        return Task.CompletedTask;
    }

    public Task SendVariableValueUpdatedNotificationAsync(int variableId, object value, DateTime dateTime, int userGroupId)
    {
        return Task.CompletedTask;
    }
}
