using Obdenix.HUB.Common.PipeCommunication;
using MessageType = Obdenix.HUB.Flows.Common.PipeCommunication.MessageType;
using Serilog;

namespace Obdenix.HUB.Flows.PipeCommunication;

/// <summary>
/// The hub's client of one flow runtime service process. That process serves its requests on the
/// pipe "{hub process id}_{application id}", named from the -parentprocess and -appid arguments the
/// hub starts it with.
/// </summary>
public class HubFlowPipeService
{
    private readonly NamedPipeClient _pipeClient;

    public HubFlowPipeService(string applicationId)
    {
        ApplicationId = applicationId;
        PipeName = $"{Environment.ProcessId}_{applicationId}";
        _pipeClient = new NamedPipeClient(PipeName, $"Flow runtime service {applicationId}");
    }

    public string ApplicationId { get; }

    public string PipeName { get; }

    public Task<PipeServerResponse> StartFlowManuallyAsync(string flowId, CancellationToken cancellationToken) =>
        RequestOrThrowAsync(MessageType.StartFlow, flowId, cancellationToken);

    public Task<PipeServerResponse> StartFlowWithTriggerAsync(string flowId, string triggerFunctionName, Dictionary<string, object> parameters, CancellationToken cancellationToken) =>
        RequestOrThrowAsync(MessageType.StartFlowWithTrigger, new { FlowId = flowId, TriggerFunctionName = triggerFunctionName, Parameters = parameters }, cancellationToken);

    public Task<PipeServerResponse> DeleteLogFilesAsync(CancellationToken cancellationToken) =>
        RequestOrThrowAsync(MessageType.DeleteLogFiles, null, cancellationToken);

    /// <summary>The response content holds the executed steps of the flow.</summary>
    public async Task<object> GetFlowStepStatesAsync(string flowId, CancellationToken cancellationToken) =>
        await RequestAsync(MessageType.GetFlowStepStates, flowId, cancellationToken).ConfigureAwait(false);

    public Task<PipeServerResponse> SetFlowUpdateFlagAsync(string flowId, bool enabled, string hubPipeName, CancellationToken cancellationToken) =>
        RequestAsync(MessageType.SetFlowUpdateFlag, new { FlowId = flowId, Enabled = enabled, HubPipeName = hubPipeName }, cancellationToken);

    /// <summary>Sent without waiting; a failure is logged.</summary>
    public void SetMqttState(bool state) => _ = RequestAsync(MessageType.SetMqttState, state.ToString(), CancellationToken.None);

    /// <summary>The port goes as text, which the runtime service parses. Sent without waiting; a failure is logged.</summary>
    public void SetMqttBrokerPort(int port) => _ = RequestAsync(MessageType.SetMqttBrokerPort, port.ToString(), CancellationToken.None);

    public Task<PipeServerResponse> ShutdownAsync(CancellationToken cancellationToken) =>
        RequestAsync(MessageType.Shutdown, null, cancellationToken);

    private async Task<PipeServerResponse> RequestAsync(string messageType, object content, CancellationToken cancellationToken)
    {
        var response = await _pipeClient.Request(new PipeServerRequest { MessageType = messageType, Content = content }, cancellationToken: cancellationToken).ConfigureAwait(false);
        if (response == null || response.HasError)
        {
            Log.Warning("Flow runtime service {ApplicationId}: {MessageType} failed: {Error}", ApplicationId, messageType, response?.ErrorMessage);
        }
        return response;
    }

    /// <summary>
    /// For callers that answer from the exception: a request the runtime service refuses (its
    /// answer has a status code) throws <see cref="ArgumentException"/> with its error, one it does
    /// not answer <see cref="InvalidOperationException"/>.
    /// </summary>
    private async Task<PipeServerResponse> RequestOrThrowAsync(string messageType, object content, CancellationToken cancellationToken)
    {
        var response = await RequestAsync(messageType, content, cancellationToken).ConfigureAwait(false);
        if (response == null || response.HasError)
        {
            throw response?.StatusCode == null ? new InvalidOperationException(response?.ErrorMessage ?? $"Flow runtime service {ApplicationId} did not answer.") : new ArgumentException(response.ErrorMessage);
        }

        return response;
    }
}
