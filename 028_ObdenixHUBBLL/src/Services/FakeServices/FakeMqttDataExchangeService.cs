/*
 * Satisfies the MQTT data exchange contract without any MQTT behaviour: each of its methods throws
 * NotImplementedException when invoked. This covers initialization, configuration, connection,
 * certificate handling, publishing and clearing retained messages. No state is kept and no
 * ResponseResult is ever produced. A caller therefore gets the exception at the call instead of a
 * result or a faulted Task to inspect.
 */
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.MqttDataExchange;
using Obdenix.HUB.Data.Common.Enums;
using Obdenix.HUB.Data.Models;
using Obdenix.HUB.Web.Common.DTO;

namespace Obdenix.HUB.BLL.Services.FakeServices;

public class FakeMqttDataExchangeService : IMqttDataExchangeService
{
    public Task InitializeAsync() => throw new NotImplementedException();

    public Task<ResponseResult> GetConfigAsync() => throw new NotImplementedException();

    public Task<ResponseResult> SaveConfigAsync(MqttDataExchangeConfigRequest request) => throw new NotImplementedException();

    public Task<ResponseResult> SetEnabledAsync(bool enabled) => throw new NotImplementedException();

    public Task<ResponseResult> GetConnectionStatusAsync() => throw new NotImplementedException();

    public Task<ResponseResult> ConnectAsync() => throw new NotImplementedException();

    public Task<ResponseResult> DisconnectAsync() => throw new NotImplementedException();

    public Task<ResponseResult> GetPendingServerCertificateAsync() => throw new NotImplementedException();

    public Task<ResponseResult> AcceptServerCertificateAsync() => throw new NotImplementedException();

    public Task<ResponseResult> RemoveServerCertificateAsync() => throw new NotImplementedException();

    public Task<ResponseResult> SaveVariableConfigAsync(MqttDataExchangeVariableConfigRequest request) => throw new NotImplementedException();

    /// <summary>
    /// The id-based lookups never read their id, so every value, valid or not, ends in the same
    /// exception.
    /// </summary>
    public Task<ResponseResult> GetVariableConfigAsync(int mqttVariableId) => throw new NotImplementedException();

    public Task<ResponseResult> RemoveVariableConfigAsync(int mqttVariableId) => throw new NotImplementedException();

    public Task<ResponseResult> SaveListConfigAsync(MqttDataExchangeListConfigRequest request) => throw new NotImplementedException();

    public Task<ResponseResult> GetListConfigAsync(int sharedVariableListId) => throw new NotImplementedException();

    public Task<ResponseResult> RemoveListConfigAsync(int sharedVariableListId) => throw new NotImplementedException();

    /// <summary>
    /// The publish methods return a plain Task rather than a ResponseResult, but they still throw
    /// synchronously on call.
    /// </summary>
    public Task PublishVariableValueAsync(MqttVariable variable, string value) => throw new NotImplementedException();

    public Task PublishListChangesAsync(int sharedVariableListId, string listName, MqttDataExchangeAction action, string? jsonData = null) => throw new NotImplementedException();

    public Task<ResponseResult> ClearVariableRetainedAsync(int mqttVariableId) => throw new NotImplementedException();

    public Task<ResponseResult> ClearListRetainedAsync(int sharedVariableListId) => throw new NotImplementedException();

    /// <summary>
    /// No bool is ever returned; the exception takes the place of any connected or not-connected
    /// answer.
    /// </summary>
    public Task<bool> CheckConnectionAsync(MqttDataExchangeEntityType entityType, int entityId) => throw new NotImplementedException();
}
