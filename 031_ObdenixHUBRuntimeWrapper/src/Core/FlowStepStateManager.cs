/*
 * Tracks which steps of each flow have executed and reports each trigger and step change to the
 * Hub over a named pipe, but only for flows that have a pipe registered. StartFlow must run for a
 * flow before FlowStepExecuted, because step results are recorded only against a started flow.
 * SetFlowUpdateEnabled decides which pipe each flow reports to, and flows with the same pipe name
 * share one client. One lock guards all four dictionaries. Sends happen after the lock is
 * released, on thread-pool tasks whose errors are only logged.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Obdenix.Common.Logging;
using Obdenix.HUB.Common.PipeCommunication;
using Obdenix.HUB.Flows.Common.Models;
using Obdenix.HUB.Flows.Common.PipeCommunication;

namespace Obdenix.HUB.RuntimeWrapper.Core;

public class FlowStepStateManager
{
    private const string HubPipeFriendlyName = "OnPrem Hub Pipe Server";

    private readonly string _applicationId;
    private readonly object _syncRoot = new();
    private readonly Dictionary<string, FlowStepExecutionModelCollection> _executedFlowSteps = new Dictionary<string, FlowStepExecutionModelCollection>();
    private readonly Dictionary<string, string> _flowHubPipeNames = new Dictionary<string, string>(); // flowId -> hubPipeName
    /// <summary>
    /// Holds one client per pipe name, shared by every flow mapped to that name in
    /// _flowHubPipeNames. A client is dropped once no flow maps to its name.
    /// </summary>
    private readonly Dictionary<string, NamedPipeClient> _hubPipeClients = new Dictionary<string, NamedPipeClient>(); // hubPipeName -> NamedPipeClient
    private readonly Dictionary<string, int> _flowTriggerIndices = new Dictionary<string, int>(); // flowId -> triggerIndex

    internal FlowStepStateManager() : this(null)
    {
    }

    /// <summary>
    /// A null or empty application id turns off all pipe messages, because both send methods return
    /// early without it.
    /// </summary>
    internal FlowStepStateManager(string applicationId)
    {
        _applicationId = applicationId;
    }

    public void FlowStepExecuted(string flowId, int index, Exception error = null)
    {
        FlowStepStateChangedPipeContent pipeContent = null;
        var flowFound = false;
        
        lock (_syncRoot)
        {
            if (_executedFlowSteps.TryGetValue(flowId, out var flowStepExecutions))
            {
                flowFound = true;
                // A message is built only when StepExecuted returns true. The trigger index stored
                // by StartFlow is copied in so the Hub can relate the step to its trigger.
                if (flowStepExecutions.StepExecuted(index, error))
                {
                    // Get trigger index from stored mapping
                    _flowTriggerIndices.TryGetValue(flowId, out var triggerIndex);
                    
                    pipeContent = new FlowStepStateChangedPipeContent
                    {
                        ApplicationId = _applicationId,
                        FlowId = flowId,
                        StepIndex = index,
                        IsTrigger = false,
                        ErrorMessage = error?.Message,
                        IsFlowStart = false, // false = step state change
                        TriggerIndex = triggerIndex // Store trigger index for reference
                    };
                }
            }
        }
        
        if (!flowFound)
        {
            Log.Error($"Flow {flowId} not started.");
            return;
        }
        
        // Send outside lock
        if (pipeContent != null)
        {
            SendStepStateChangedAsync(pipeContent);
        }
    }

    public void StartFlow(string flowId, int triggerIndex, DateTime? lastStarted = null)
    {
        FlowStepStateChangedPipeContent pipeContent = null;
        
        lock (_syncRoot)
        {
            if (!_executedFlowSteps.TryGetValue(flowId, out var flowStepExecutions))
            {
                flowStepExecutions = new FlowStepExecutionModelCollection();
                _executedFlowSteps.Add(flowId, flowStepExecutions);
            }
            else
            {
                // Restarting a flow reuses its collection but clears it, so GetFlowStepStates no
                // longer returns results from the previous run.
                flowStepExecutions.Clear();
            }

            // Store the trigger index for this flow
            _flowTriggerIndices[flowId] = triggerIndex;

            // A negative trigger index starts the flow with no trigger recorded and sends no
            // message. The index is still stored, so later step messages carry it.
            if (triggerIndex >= 0)
            {
                flowStepExecutions.TriggerExecuted(triggerIndex);
                // LastStarted has its kind reset to Unspecified, so the time is passed on as
                // given, without a UTC or local marker.
                pipeContent = new FlowStepStateChangedPipeContent
                {
                    ApplicationId = _applicationId,
                    FlowId = flowId,
                    StepIndex = triggerIndex,
                    IsTrigger = true,
                    ErrorMessage = null,
                    IsFlowStart = false, // false = step state change (trigger)
                    TriggerIndex = triggerIndex,
                    LastStarted = lastStarted.HasValue ? DateTime.SpecifyKind(lastStarted.Value, DateTimeKind.Unspecified) : null
                };
            }
        }
        
        // Send outside lock
        if (pipeContent != null)
        {
            SendStepStateChangedAsync(pipeContent);
        }
    }

    public FlowStepExecutionModelCollection GetFlowStepStates(string flowId)
    {
        // Copies each record under the lock, so the caller can read them while other threads keep
        // updating the flow. An unknown flow yields an empty collection.
        var result = new FlowStepExecutionModelCollection();
        lock (_syncRoot)
        {
            if (_executedFlowSteps.TryGetValue(flowId, out var flowStepExecutions))
            {
                foreach (var execution in flowStepExecutions)
                {
                    result.Add(new FlowStepExecutionModel
                    {
                        Index = execution.Index,
                        IsTrigger = execution.IsTrigger,
                        Error = execution.Error
                    });
                }
            }
        }
        return result;
    }
    
    public void SetFlowUpdateEnabled(string flowId, bool enabled, string hubPipeName)
    {
        lock (_syncRoot)
        {
            if (enabled && !string.IsNullOrEmpty(hubPipeName))
            {
                _flowHubPipeNames.TryGetValue(flowId, out var previousPipeName);
                // The new name is stored before the check below, so the flow's own old entry no
                // longer counts as a user of the previous pipe. Example: flows A and B use pipe P
                // and A moves to Q; P's client stays because B still maps to P. Had only A used P,
                // P's client would be removed.
                _flowHubPipeNames[flowId] = hubPipeName;
                if (previousPipeName != null && previousPipeName != hubPipeName && !_flowHubPipeNames.ContainsValue(previousPipeName))
                {
                    _hubPipeClients.Remove(previousPipeName);
                }
                if (!_hubPipeClients.ContainsKey(hubPipeName))
                {
                    // A client is created only the first time any flow uses this pipe name; later
                    // flows with the same name reuse it.
                    _hubPipeClients[hubPipeName] = new NamedPipeClient(hubPipeName, HubPipeFriendlyName, 2000);
                }
            }
            else
            {
                // Clean up when flow stops or Hub pipe name is lost
                if (_flowHubPipeNames.TryGetValue(flowId, out var oldPipeName))
                {
                    // Disabling updates, or enabling them without a pipe name, removes the flow's
                    // mapping, so its later step changes are no longer sent.
                    _flowHubPipeNames.Remove(flowId);
                    // Only remove the client if no other flows are using it
                    if (!_flowHubPipeNames.ContainsValue(oldPipeName))
                    {
                        _hubPipeClients.Remove(oldPipeName);
                    }
                }
            }
        }
    }
    
    public void SendFlowLogUpdatedAsync(string message, int level, string levelName, string error)
    {
        // Log messages need an application id and at least one flow with updates enabled;
        // otherwise they are dropped without notice.
        if (string.IsNullOrEmpty(_applicationId))
        {
            return;
        }
        
        NamedPipeClient pipeClient;
        lock (_syncRoot)
        {
            // Use any available pipe client since logging is app-scoped, not flow-scoped
            if (_flowHubPipeNames.Count == 0)
            {
                return; // No flows are enabled for updates
            }
            
            // When several pipes are registered, dictionary order decides which client is used,
            // and the log goes to that one only.
            pipeClient = _hubPipeClients.Values.FirstOrDefault();
        }

        if (pipeClient == null)
        {
            return;
        }

        var content = new FlowLogUpdatedPipeContent
        {
            ApplicationId = _applicationId,
            Message = message,
            Created = DateTime.Now,
            Level = level,
            LevelName = levelName,
            Error = error ?? string.Empty
        };

        // Send asynchronously without awaiting
        _ = Task.Run(async () =>
        {
            try
            {
                var request = new PipeServerRequest
                {
                    MessageType = "FlowLogUpdated",
                    Content = content
                };
                
                // The caller does not await this send, so failures appear only in the log, and
                // separate messages are not guaranteed to arrive in call order.
                await pipeClient.Request(request).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to send flow log updated to hub: {ex.Message}");
            }
        });
    }

    private void SendStepStateChangedAsync(FlowStepStateChangedPipeContent content)
    {
        if (string.IsNullOrEmpty(_applicationId))
        {
            return;
        }
        
        NamedPipeClient pipeClient;
        lock (_syncRoot)
        {
            // A flow without a registered pipe, or whose pipe client was removed, sends nothing,
            // but its step state is still kept locally.
            if (!_flowHubPipeNames.TryGetValue(content.FlowId, out var hubPipeName) || 
                !_hubPipeClients.TryGetValue(hubPipeName, out pipeClient))
            {
                // Flow updates not enabled for this flow (Hub not started or client disabled)
                return;
            }
        }

        // Send asynchronously without awaiting
        _ = Task.Run(async () =>
        {
            try
            {
                var request = new PipeServerRequest
                {
                    MessageType = "FlowStepStateChanged",
                    Content = content
                };
                
                await pipeClient.Request(request).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to send flow step state change to hub: {ex.Message}");
            }
        });
    }
}
