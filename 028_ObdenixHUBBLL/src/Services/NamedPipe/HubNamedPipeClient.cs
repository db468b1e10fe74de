/*
 * Client side of a named pipe link to the main HUB process. It derives the pipe name from a GUID
 * stored in the database settings, builds one NamedPipeClient, and sends requests for ping, flow
 * triggers, loaded boxes and MQTT list changes. Setup is tried in the constructor and again by
 * each public request through EnsureInitialized, so this object can exist before the HUB has
 * written its setting. Every request passes through ClientRequestAsync, which wraps it in a
 * PipeServerRequest, logs errors and turns exceptions into null. Each public method then
 * interprets that null or response in its own way.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Obdenix.HUB.Common.PipeCommunication;
using Obdenix.HUB.Common.PipeCommunication.PipeRequestModels;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Models.InstructionModels;
using Serilog;

namespace Obdenix.HUB.BLL.Services.NamedPipe;

public class HubNamedPipeClient
{
    /// <summary>
    /// Settings row read by TryInitialize; if the row is absent or its value empty, initialization
    /// throws.
    /// </summary>
    private const string PipeServerGuidSettingName = "HubPipeServerGuid";

    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Null until TryInitialize succeeds; volatile so a client assigned on one thread is visible to
    /// requests running on others.
    /// </summary>
    private volatile NamedPipeClient? _client;

    public bool IsInitialized => _client is not null;

    /// <summary>
    /// Creates the pipe client. If the pipe server GUID setting is not yet available, the
    /// initialization failure is logged and retried on the first request.
    /// </summary>
    public HubNamedPipeClient(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        try
        {
            // The catch below covers both the missing-setting exception and any database error,
            // since the whole lookup runs inside TryInitialize.
            TryInitialize();
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "HubNamedPipeClient could not be initialized on startup. Will retry on first request.");
        }
    }

    private void TryInitialize()
    {
        // The database is resolved from a short-lived scope disposed when this method returns, so
        // no scoped service is kept after initialization.
        using var scope = _serviceProvider.CreateScope();

        // The async query is blocked on because this method is synchronous;
        // GetAwaiter().GetResult() rethrows the original exception rather than an
        // AggregateException.
        var hubPipeServerGuidSetting = scope.ServiceProvider
            .GetRequiredService<IObdenixHUBDatabase>()
            .Settings
            .FirstOrDefaultAsync(x => x.SettingName == PipeServerGuidSettingName)
            .GetAwaiter().GetResult();

        // A missing row and an empty value are treated alike: both throw and leave _client null.
        if (hubPipeServerGuidSetting is null || string.IsNullOrEmpty(hubPipeServerGuidSetting.SettingValue))
        {
            throw new InvalidOperationException($"The setting '{PipeServerGuidSettingName}' was not found in the database. Ensure the Obdenix HUB is running and has initialized the named pipe server.");
        }

        // Example: a setting value of abc gives the pipe name OnPremHubServerPipeName_hubpipe_abc.
        var pipeName = $"OnPremHubServerPipeName_hubpipe_{hubPipeServerGuidSetting.SettingValue}";
        const string clientName = "OnPrem Hub Pipe Server";

        _client = new NamedPipeClient(pipeName, clientName, 5000);
        Log.Information("HubNamedPipeClient initialized with pipe name: {PipeName}", pipeName);
    }

    /// <summary>
    /// Exceptions from TryInitialize propagate from here; each public method decides whether its
    /// own try block catches them.
    /// </summary>
    private void EnsureInitialized()
    {
        if (_client is not null)
        {
            return;
        }

        // Hub may have come up after the worker started — late-bind once the pipe is reachable.
        TryInitialize();
    }

    public async Task<bool> SendPingAsync()
    {
        try
        {
            // Initialization runs inside the try, so a missing setting or database failure yields
            // false instead of an exception.
            EnsureInitialized();

            // Passing returnPipeResponse as true makes ClientRequestAsync return the whole
            // PipeServerResponse, hence the cast; null means the request threw.
            var response = (PipeServerResponse?)await ClientRequestAsync("PingData", returnPipeResponse: true).ConfigureAwait(false);

            // Only IsSuccessful counts; an unsuccessful response, a null or any exception all fall
            // through to false.
            if (response is not null && response.IsSuccessful) return true;
        }
        catch (Exception e)
        {
            Log.Error(e, "An error occurred while sending ping request.");
        }

        return false;
    }

    /// <summary>
    /// Manual start: forwards with no trigger function name and no parameters, and returns a
    /// message string instead of the tuple.
    /// </summary>
    public async Task<string> StartFlowManuallyAsync(int hubFlowId, string? userGroupKey)
    {
        return await StartFlowManuallyAsync(hubFlowId, userGroupKey, null, null).ConfigureAwait(false);
    }

    /// <summary>
    /// Sends a flow trigger request (e.g. webhook) to the main HUB over the pipe.
    /// Returns success flag, message and optional HTTP-ish status code so the caller can forward the response.
    /// </summary>
    public async Task<(bool success, string message, int? statusCode)> StartFlowWithTriggerAsync(int hubFlowId, string? userGroupKey, string? triggerFunctionName = null, Dictionary<string, object?>? parameters = null)
    {
        // EnsureInitialized sits outside the try, so an initialization failure is thrown to the
        // caller rather than becoming a (false, message, 500) result.
        EnsureInitialized();
        try
        {
            var pipeRequest = new HubFlowPipeRequest
            {
                HubFlowId = hubFlowId,
                UserGroupKey = userGroupKey,
                TriggerFunctionName = triggerFunctionName,
                Parameters = parameters
            };

            var response = (PipeServerResponse?)await ClientRequestAsync("TriggerFlow", pipeRequest, returnPipeResponse: true).ConfigureAwait(false);
            if (response is not null && response.IsSuccessful)
            {
                return (true, "Flow started", 200);
            }

            // When the server failed but supplied an error message, that message and the server's
            // status code are passed through unchanged.
            if (response is not null && !string.IsNullOrEmpty(response.ErrorMessage))
            {
                return (false, response.ErrorMessage!, response.StatusCode);
            }

            // A null response, which means the request threw inside ClientRequestAsync, and a
            // failure without a message both end here with 500.
            return (false, "Flow could not be started, reason unknown", 500);
        }
        catch (Exception e)
        {
            Log.Error(e, "An error occurred while sending hub flow trigger request.");
            return (false, $"Flow could not be started.\r\n{e.Message}", 500);
        }
    }

    private async Task<string> StartFlowManuallyAsync(int hubFlowId, string? userGroupKey, string? triggerFunctionName, Dictionary<string, object?>? parameters)
    {
        var result = await StartFlowWithTriggerAsync(hubFlowId, userGroupKey, triggerFunctionName, parameters).ConfigureAwait(false);
        // Example: a failure with message X returns "Flow could not be started", a CRLF, then X; a
        // success returns "Flow started".
        return result.success ? result.message : $"Flow could not be started\r\n{result.message}";
    }

    public async Task<List<int>?> GetLoadedBoxes()
    {
        // As with flow triggers, an initialization failure here is thrown before the try and is
        // not logged by its catch.
        EnsureInitialized();
        try
        {
            var response = (PipeServerResponse?)await ClientRequestAsync("GetLoadedBoxes", returnPipeResponse: true).ConfigureAwait(false);

            if (response is null || !response.IsSuccessful)
            {
                // A null or unsuccessful response becomes an exception carrying the server's
                // message when present; the catch below logs it and rethrows.
                throw new InvalidOperationException(response?.ErrorMessage ?? "Failed load boxes");
            }

            // No content gives an empty list; otherwise the content's string form is parsed as a
            // JSON integer array, so [3,7] yields a list of 3 and 7.
            return response.Content is null ? new List<int>() : JsonConvert.DeserializeObject<List<int>>(response.Content.ToString()!);
        }
        catch (Exception e)
        {
            Log.Error(e, "An error occurred while getting loaded boxes.");
            throw;
        }
    }

    /// <summary>
    /// Failures after initialization are only logged, never returned or thrown; an initialization
    /// failure still propagates because EnsureInitialized is outside the try.
    /// </summary>
    public async Task SendMqttListChangesAsync(string instructionSetJson, string? insertedRecordIdsJson)
    {
        EnsureInitialized();
        try
        {
            var request = new ListChangesPipeRequest
            {
                InstructionSetJson = instructionSetJson,
                InsertedRecordIdsJson = insertedRecordIdsJson
            };

            var response = (PipeServerResponse?)await ClientRequestAsync("PublishListChanges", request, returnPipeResponse: true).ConfigureAwait(false);

            // Only HasError is checked; a null response has already been logged inside
            // ClientRequestAsync.
            if (response is not null && response.HasError)
            {
                Log.Error("Failed to forward MQTT list changes via pipe: {Error}", response.ErrorMessage);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "An error occurred while sending MQTT list changes via pipe.");
        }
    }

    /// <summary>
    /// Relies on EnsureInitialized having set _client; if it is still null, the dereference throws,
    /// and the catch turns that into a logged null.
    /// </summary>
    private async Task<object?> ClientRequestAsync(string messageType, object? parameters = null, bool returnPipeResponse = false)
    {
        try
        {
            var request = new PipeServerRequest
            {
                MessageType = messageType,
                Content = parameters
            };

            var response = await _client!.Request(request).ConfigureAwait(false);

            if (response.HasError)
            {
                // A response with HasError is logged but still returned, so the caller decides
                // what the failure means.
                Log.Error(response.ErrorMessage);
            }

            // With returnPipeResponse false only Content would come back; every caller in this
            // class passes true.
            return returnPipeResponse ? response : response.Content;
        }
        catch (Exception e)
        {
            Log.Error(e, "Exception was thrown in the pipe client");
        }

        return null;
    }
}
