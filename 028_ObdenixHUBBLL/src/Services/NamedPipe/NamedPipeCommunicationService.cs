/*
 * Server side of the named pipe link: HandleClientRequestAsync picks a handler by the request's
 * MessageType string and fills a PipeServerResponse. Pings and box listing are answered inline,
 * and flow triggers go to the flow management service. Flow step and log updates are sent over
 * SignalR to every user group linked to the application, and list changes go to the shared
 * variable list service. Request content arrives untyped, so each handler converts it from a
 * JObject or from its string form first. The notification and list handlers log and swallow their
 * own failures, so the sender still sees success.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.HUB.BLL.Abstractions.Services;
using Obdenix.HUB.BLL.DTO.Request.HubFlows;
using Obdenix.HUB.BLL.SignalR.Services.FlowProjects;
using Obdenix.HUB.BoxConnection;
using Obdenix.HUB.Common.PipeCommunication;
using Obdenix.HUB.Common.PipeCommunication.PipeRequestModels;
using Obdenix.HUB.Data;
using Obdenix.HUB.Data.Common.Models.InstructionModels;
using Obdenix.Designer.DataModels;
using Obdenix.HUB.Flows.Common.PipeCommunication;
using Serilog;

namespace Obdenix.HUB.BLL.Services.NamedPipe;

using Obdenix.HUB.Web.Common.DTO;
using System;


public class NamedPipeCommunicationService : INamedPipeCommunicationService
{
    private readonly IObdenixHUBDatabase _obdenixHUBDatabase;
    private readonly IFlowManagementService _flowManagementService;
    private readonly ISignalrFlowProjectsNotificationService _signalrFlowProjectsNotificationService;
    private readonly ISharedVariableListService _sharedVariableListService;

    public NamedPipeCommunicationService(IObdenixHUBDatabase obdenixHUBDatabase, IFlowManagementService flowManagementService, ISignalrFlowProjectsNotificationService signalrFlowProjectsNotificationService, ISharedVariableListService sharedVariableListService)
    {
        _obdenixHUBDatabase = obdenixHUBDatabase;
        _flowManagementService = flowManagementService;
        _signalrFlowProjectsNotificationService = signalrFlowProjectsNotificationService;
        _sharedVariableListService = sharedVariableListService;
    }

    public async Task<PipeServerResponse> HandleClientRequestAsync(PipeServerRequest pipeServerRequest)
    {
        var pipeServerResponse = new PipeServerResponse();
        // Matching is exact and case-sensitive; the names must equal those HubNamedPipeClient
        // sends, such as TriggerFlow or GetLoadedBoxes.
        switch (pipeServerRequest.MessageType)
        {
            case "PingData":
                pipeServerResponse.IsSuccessful = true;
                break;
            case "GetLoadedBoxes":
                // The Select is deferred, so Content is not a snapshot: the pool's keys are read
                // whenever the sequence is enumerated.
                pipeServerResponse.Content = ObdenixBoxesPool.Boxes.Select(p => p.Key);
                pipeServerResponse.IsSuccessful = true;
                break;
            case "TriggerFlow":
                var responseResult = await StartHubFlowManuallyAsync(pipeServerRequest.Content).ConfigureAwait(false);
                // Success is the negation of HasErrors; errors A and B are joined as "A; B" and
                // the status code is copied so the client can forward it.
                pipeServerResponse.IsSuccessful = !responseResult.HasErrors;
                if (responseResult.HasErrors)
                {
                    pipeServerResponse.HasError = true;
                    pipeServerResponse.ErrorMessage = string.Join("; ", responseResult.Errors);
                    pipeServerResponse.StatusCode = responseResult.StatusCode;
                }
                break;
            case "FlowStepStateChanged":
                // IsSuccessful is set afterwards regardless of outcome, because the handler
                // catches and logs its own exceptions.
                await HandleFlowStepStateChangedAsync(pipeServerRequest.Content).ConfigureAwait(false);
                pipeServerResponse.IsSuccessful = true;
                break;
            case "FlowLogUpdated":
                await HandleFlowLogUpdatedAsync(pipeServerRequest.Content).ConfigureAwait(false);
                pipeServerResponse.IsSuccessful = true;
                break;
            case "PublishListChanges":
                await HandlePublishMqttListChangesAsync(pipeServerRequest.Content).ConfigureAwait(false);
                pipeServerResponse.IsSuccessful = true;
                break;
            default:
                // An unknown type throws instead of producing an error response, leaving it to
                // whoever calls this method.
                throw new InvalidOperationException($"The method '{pipeServerRequest.MessageType}' does not exist.");
        }

        return pipeServerResponse;
    }

    private async Task HandleFlowStepStateChangedAsync(object? requestContent)
    {
        try
        {
            FlowStepStateChangedPipeContent? stepState;
            // Content may be a JObject from JSON deserialization or an object whose string form is
            // JSON; null content makes the else branch throw, and the catch logs it.
            if (requestContent is JObject jObj)
            {
                stepState = jObj.ToObject<FlowStepStateChangedPipeContent>();
            }
            else
            {
                stepState = JsonConvert.DeserializeObject<FlowStepStateChangedPipeContent>(requestContent!.ToString()!);
            }

            // Updates without an ApplicationId are dropped because no user groups can be looked up
            // for them.
            if (stepState is null || string.IsNullOrEmpty(stepState.ApplicationId))
            {
                return;
            }

            var userGroupIds = await _obdenixHUBDatabase.HubFlowProjectRepository.GetUserGroupIdsForApplicationIdAsync(stepState.ApplicationId).ConfigureAwait(false);
            // Groups are notified one at a time in order; an exception stops the remaining groups
            // and is logged by the catch.
            foreach (var userGroupId in userGroupIds)
            {
                await _signalrFlowProjectsNotificationService.SendFlowStepStateUpdatedNotificationAsync(userGroupId, stepState).ConfigureAwait(false);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to handle FlowStepStateChanged pipe message.");
        }
    }

    /// <summary>
    /// Same shape as the step-state handler: the same content conversion, the same drop on a
    /// missing ApplicationId, and the same per-group notification loop.
    /// </summary>
    private async Task HandleFlowLogUpdatedAsync(object? requestContent)
    {
        try
        {
            FlowLogUpdatedPipeContent? logUpdate;
            if (requestContent is JObject jObj)
            {
                logUpdate = jObj.ToObject<FlowLogUpdatedPipeContent>();
            }
            else
            {
                logUpdate = JsonConvert.DeserializeObject<FlowLogUpdatedPipeContent>(requestContent!.ToString()!);
            }

            if (logUpdate is null || string.IsNullOrEmpty(logUpdate.ApplicationId))
            {
                return;
            }

            var userGroupIds = await _obdenixHUBDatabase.HubFlowProjectRepository.GetUserGroupIdsForApplicationIdAsync(logUpdate.ApplicationId).ConfigureAwait(false);
            foreach (var userGroupId in userGroupIds)
            {
                await _signalrFlowProjectsNotificationService.SendFlowLogUpdatedNotificationAsync(userGroupId, logUpdate).ConfigureAwait(false);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to handle FlowLogUpdated pipe message.");
        }
    }

    /// <summary>
    /// Public and without a catch: non-JObject content, or content that converts to null, throws
    /// ArgumentException, and flow service exceptions reach HandleClientRequestAsync uncaught.
    /// </summary>
    public async Task<ResponseResult> StartHubFlowManuallyAsync(object? requestContent)
    {
        if (requestContent is JObject jObject)
        {
            var pipeRequest = jObject.ToObject<HubFlowPipeRequest>();
            if (pipeRequest is not null)
            {
                // SavePreference is fixed to false for pipe-triggered starts, and the user group
                // key travels as a separate argument rather than in the request.
                var triggerRequest = new HubFlowTriggerRequest
                {
                    HubFlowId = pipeRequest.HubFlowId,
                    TriggerFunctionName = pipeRequest.TriggerFunctionName,
                    Parameters = pipeRequest.Parameters,
                    SavePreference = false
                };

                return await _flowManagementService.StartFlowManuallyAsync(triggerRequest, pipeRequest.UserGroupKey).ConfigureAwait(false);
            }
        }

        throw new ArgumentException("The 'Start Flow' pipe request is missing information.");
    }

    private async Task HandlePublishMqttListChangesAsync(object? requestContent)
    {
        try
        {
            ListChangesPipeRequest? request;
            if (requestContent is JObject jObj)
            {
                request = jObj.ToObject<ListChangesPipeRequest>();
            }
            else
            {
                request = JsonConvert.DeserializeObject<ListChangesPipeRequest>(requestContent!.ToString()!);
            }

            if (request is null)
            {
                return;
            }

            var instructionSet = JsonConvert.DeserializeObject<ObdenixHUBDataInstructionSet>(request.InstructionSetJson);
            List<(string ListName, int InsertedRecordId)>? insertedRecordIds = null;

            // The inserted-record JSON is optional; when absent, insertedRecordIds stays null
            // rather than becoming an empty list.
            if (request.InsertedRecordIdsJson is not null)
            {
                var dtos = JsonConvert.DeserializeObject<List<InsertedRecordDto>>(request.InsertedRecordIdsJson);
                // Each DTO becomes a tuple, so ListName Orders with InsertedRecordId 12 gives
                // (Orders, 12); a null DTO list yields null.
                insertedRecordIds = dtos?.Select(r => (r.ListName, r.InsertedRecordId)).ToList();
            }

            // JSON parsing errors in either string and failures inside the list service are all
            // caught and logged below.
            await _sharedVariableListService.PublishListChangesFromPipeAsync(instructionSet!, insertedRecordIds).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to handle PublishMqttListChanges pipe message.");
        }
    }
}
