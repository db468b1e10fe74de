using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Obdenix.HUB.BLL.BackgroundOperations;
using Obdenix.HUB.BLL.SignalR.Hubs;
using Serilog;

namespace Obdenix.HUB.BLL.SignalR.Services.BackgroundOperations;

/// <summary>
/// Pushes "OperationCompleted" over SignalR. The envelope is a single JSON string so web clients
/// can route on operationType without juggling typed objects.
/// </summary>
internal sealed class SignalrOperationNotificationService : ISignalrOperationNotificationService
{
    private readonly IHubContext<LiveUpdatesHub> _hubContext;

    // camelCase property names, enums written as strings.
    private static readonly JsonSerializerSettings JsonSettings = new()
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        Converters = { new StringEnumConverter() }
    };

    public SignalrOperationNotificationService(IHubContext<LiveUpdatesHub> hubContext)
    {
        _hubContext = hubContext;
    }

    public async Task SendCompletedAsync(
        int userId,
        int orgId,
        Guid operationId,
        BackgroundOperationType operationType,
        OperationStatus status,
        object result,
        string error,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var wrapper = new
            {
                operationId = operationId,
                operationType = operationType,
                status = status.ToString(),
                result = result,
                error = error
            };

            // Serialized by hand so the client receives one JSON string with camelCase names;
            // operationType goes through StringEnumConverter, while status is already turned into
            // a string.
            var wrapperJson = JsonConvert.SerializeObject(wrapper, JsonSettings);
            // Group name uses the naming the client expects; see BackgroundOperationGroupKey.
            var groupName = BackgroundOperationGroupKey.For(orgId, userId);

            // Sent only to the group for this user and organisation; if no connection has joined
            // it, the message is dropped and nothing is retried.
            await _hubContext.Clients.Group(groupName).SendAsync("OperationCompleted", wrapperJson, cancellationToken);
        }
        catch (Exception ex)
        {
            // Only the operation ID is logged, and exceptions are swallowed so a failed push never
            // fails the operation itself.
            Log.Error(ex, "Failed to send OperationCompleted notification for {OperationId}", operationId);
        }
    }
}
