/*
 * Answers named-pipe requests from the host process. Each request is dispatched on its message
 * type to the runtime worker's managers or to the shutdown and log-deletion callbacks. The outcome
 * comes back as a response carrying a success flag or an error message with a 400 or 500 status
 * code. Flow update flags that arrive before the worker's FlowStepStateManager exists are queued
 * under a lock. They are replayed once, when a worker with that manager is assigned. Start creates
 * the pipe loop, and StopAsync only cancels the token that loop was given.
 */
using Newtonsoft.Json.Linq;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Logging;
using Obdenix.HUB.Common.PipeCommunication;
using Obdenix.HUB.Flows.Common.Models;
using Obdenix.HUB.Flows.Common.PipeCommunication;
using Obdenix.HUB.RuntimeWrapper;
using Obdenix.HUB.RuntimeWrapper.Core;
using System.Xml;

namespace Obdenix.HUB.RuntimeService.PipeCommunication
{
    internal class PipeServer
    {
        /// <summary>
        /// Written only through the RuntimeWorker property. It stays null until the host assigns a
        /// worker, and the request handlers rely on it being set.
        /// </summary>
        private RuntimeWorker? _runtimeWorker;
        private NamedPipeServer? _pipeServer;
        private CancellationTokenSource? _pipeServerCancellation;
        /// <summary>
        /// Supplied by the hosting worker; awaited by ShutdownAsync when a Shutdown request
        /// arrives.
        /// </summary>
        private Func<Task> _applicationShutdownAction;
        private Func<Task> _deleteLogsAsync;
        /// <summary>
        /// Becomes true after the first replay of queued flags and is never reset here. Until then,
        /// every incoming flag is queued, even when a manager already exists, so the queued flags
        /// keep their arrival order.
        /// </summary>
        private bool _flowUpdateFlagsApplied;

        public RuntimeWorker? RuntimeWorker
        {
            get
            {
                return _runtimeWorker;
            }
            set
            {
                // Take the same lock as SetFlowUpdateFlag / ApplyPendingFlowUpdateFlags so the
                // assignment does not race the handling of queued update flags.
                lock (_pendingFlowUpdateFlagsSync)
                {
                    _runtimeWorker = value;
                }

                // Update flags may arrive before the worker's FlowStepStateManager exists.
                // They are queued until it is ready and then replayed once.
                if (value?.FlowStepStateManager != null)
                {
                    ApplyPendingFlowUpdateFlags();
                }
            }
        }

        /// <summary>
        /// Flags received before the replay. The list is read and written only while holding
        /// _pendingFlowUpdateFlagsSync.
        /// </summary>
        private readonly List<FlowUpdateFlagPipeContent> _pendingFlowUpdateFlags = new List<FlowUpdateFlagPipeContent>();
        private readonly object _pendingFlowUpdateFlagsSync = new object();

        public PipeServer(Func<Task> applicationShutdownAction, Func<Task> deleteLogsAsync, RuntimeWorker? runtimeWorker)
        {
            _applicationShutdownAction = applicationShutdownAction;
            _deleteLogsAsync = deleteLogsAsync;
            // Assigning through the setter, not the field, matters. A worker that already has a
            // FlowStepStateManager replays the (still empty) queue at once and marks it applied,
            // so later flags go straight to the manager.
            RuntimeWorker = runtimeWorker;
        }

        public void Start(string pipeServerName)
        {
            // Every incoming request is routed to HandleClientRequestAsync.
            _pipeServer = new NamedPipeServer(pipeServerName, pipeServerName, HandleClientRequestAsync);
            _pipeServerCancellation = new CancellationTokenSource();
            // The returned task is discarded; the loop is stopped only through the token that
            // StopAsync cancels.
            _ = _pipeServer.RunAsync(_pipeServerCancellation.Token);
        }

        public async Task StopAsync()
        {
            // Before Start the source is null, so this call does nothing.
            _pipeServerCancellation?.Cancel();
            Log.Verbose("The runtime pipe server server has stopped.");
        }

        /// <summary>
        /// Maps failures to status codes. XmlException, ArgumentException (including its
        /// subclasses) and ParameterMissingException give 400. InvalidOperationException gives 500
        /// and is logged as an error. Any other exception gives 500 and is logged as critical. For
        /// example, SetMqttState with the text "yes" makes bool.Parse throw a FormatException,
        /// which is not an ArgumentException and so lands in the last catch as 500.
        /// </summary>
        public async Task<PipeServerResponse> HandleClientRequestAsync(PipeServerRequest pipeServerRequest)
        {
            var response = new PipeServerResponse();
            try
            {
                object? result = null;

                switch (pipeServerRequest.MessageType)
                {
                    // Answers at once without touching the runtime worker, so it works even before
                    // a worker exists.
                    case "PingData":
                        response.IsSuccessful = true;
                        return response;

                    case "StartFlow":
                        await StartFlowAsync(pipeServerRequest.Content);
                        break;

                    case "StartFlowWithTrigger":
                        await StartFlowWithTriggerAsync(pipeServerRequest.Content);
                        break;

                    case "DeleteLogFiles":
                        await DeleteLogFilesAsync();
                        break;

                    case "GetFlowStepStates":
                        result = GetFlowStepStates(pipeServerRequest.Content);
                        break;

                    case "SetMqttState":
                        await SetMqttState(pipeServerRequest.Content);
                        break;

                    case "SetMqttBrokerPort":
                        await SetMqttBrokerPort(pipeServerRequest.Content);
                        break;

                    case "SetFlowUpdateFlag":
                        SetFlowUpdateFlag(pipeServerRequest.Content);
                        break;

                    case "Shutdown":
                        await ShutdownAsync();
                        break;

                    default:
                        // An unknown message type throws a plain Exception, which the last catch
                        // turns into a 500.
                        throw new Exception($"The method '{pipeServerRequest.MessageType}' does not exist.");
                }

                // Only GetFlowStepStates sets a result; every other command succeeds with null
                // content.
                response.Content = result;
                response.IsSuccessful = true;
                return response;
            }
            catch (Exception exc) when (exc is XmlException || exc is ArgumentException || exc is ParameterMissingException)
            {
                Log.Warning(exc.ToString());
                response.StatusCode = 400;
                response.HasError = true;
                response.ErrorMessage = exc.Message;
            }
            catch (InvalidOperationException exc)
            {
                Log.Error(exc.ToString());
                response.StatusCode = 500;
                response.HasError = true;
                response.ErrorMessage = exc.Message;
            }
            catch (Exception exc)
            {
                Log.Critical(exc.ToString());
                response.StatusCode = 500;
                response.HasError = true;
                response.ErrorMessage = exc.Message;
            }

            // Reached only after one of the catch blocks has filled in the error fields.
            return response;
        }

        public async Task StartFlowAsync(object? requestContent)
        {
            // Content that is not a string, such as a number or a JObject, becomes null here and
            // is rejected as a missing flow ID (400).
            var flowIdText = requestContent as string;
            if (flowIdText != null && !string.IsNullOrEmpty(flowIdText))
            {
                RuntimeWorker.ExternalFunctionManager.StartFlow(flowIdText);
            }
            else
            {
                throw new ArgumentException("Flow ID missing.");
            }
        }

        public async Task StartFlowWithTriggerAsync(object? requestContent)
        {
            FlowTriggerPipeContent flowTriggerContent = null;

            // The content arrives either as a JSON object to convert or as an already typed
            // object. Anything else leaves the content null and is rejected below.
            if (requestContent is JObject jObject)
            {
                flowTriggerContent = jObject.ToObject<FlowTriggerPipeContent>();
            }
            else if (requestContent is FlowTriggerPipeContent reqFlowTriggerContent)
            {
                flowTriggerContent = reqFlowTriggerContent;
            }

            if (flowTriggerContent == null || string.IsNullOrEmpty(flowTriggerContent.FlowId))
            {
                throw new ArgumentException("Flow ID missing.");
            }

            // With no trigger function name, the flow is started as in StartFlowAsync and
            // Parameters are ignored.
            if (string.IsNullOrEmpty(flowTriggerContent.TriggerFunctionName))
            {
                RuntimeWorker.ExternalFunctionManager.StartFlow(flowTriggerContent.FlowId);
            }
            else
            {
                // Parameters must actually be a Dictionary<string, object> or null; the cast
                // passes null through unchanged.
                await RuntimeWorker.ExternalFunctionManager.StartFlowWithFunctionTriggerAsync(flowTriggerContent.FlowId, flowTriggerContent.TriggerFunctionName, (Dictionary<string, object>)flowTriggerContent.Parameters);
            }
        }

        public async Task DeleteLogFilesAsync()
        {
           // The delegate comes from the constructor and is awaited, so the response is sent only
           // after the files are handled.
           await _deleteLogsAsync.Invoke();
        }

        public FlowStepExecutionModelCollection GetFlowStepStates(object? requestContent)
        {
            var flowIdText = requestContent as string;
            if (flowIdText != null && !string.IsNullOrEmpty(flowIdText))
            {
                // A missing worker, a missing manager and a null state collection each throw a
                // plain Exception, so all three are answered with 500, not 400.
                if (RuntimeWorker == null)
                {
                    throw new Exception("Runtimeworker not found");
                }
                if (RuntimeWorker?.FlowStepStateManager == null)
                {
                    throw new Exception("FlowStepStateManager not found");
                }
                var result = RuntimeWorker.FlowStepStateManager.GetFlowStepStates(flowIdText);

                if (result == null)
                {
                    throw new Exception("FlowStepStates not found");
                }

                return result;
            }
            else
            {
                throw new ArgumentException("Flow ID missing.");
            }
        }
        public async Task SetMqttState(object? requestContent)
        {
            // Accepts a bool, or a string that bool.Parse understands, such as "true" or "False".
            // Null, an empty string or any other type leaves state null, which ends in the plain
            // exception below (500).
            bool? state = null;

            if (requestContent is bool)
            {
                bool boolContent = (bool)requestContent;
                state = boolContent;
            }
            else if (requestContent is string stringContent)
            {
                if (!string.IsNullOrEmpty(stringContent))
                {
                    state = bool.Parse(stringContent);
                }
            }

            if (state != null)
            {
                var boolState = (bool)state;

                if (RuntimeWorker == null)
                {
                    throw new Exception("Runtimeworker not found");
                }
                if (RuntimeWorker?.ExternalFunctionManager == null)
                {
                    throw new Exception("ExternalFunctionManager not found");
                }
                RuntimeWorker.ExternalFunctionManager.SetMqttState(boolState);
            }
            else
            {
                throw new Exception("Could not set mqtt state. Necessary state content missing.");
            }
        }
        public async Task SetMqttBrokerPort(object? requestContent)
        {
            // The value -1 marks "no port given". The check below therefore accepts 0 and upward:
            // "8883" becomes 8883, while "-5" parses but is refused. Text that is not a number
            // throws FormatException, and a value too large for int throws OverflowException; both
            // end as 500.
            int port = -1;

            if (requestContent is int)
            {
                int intPort = (int)requestContent;
                port = intPort;
            }
            else if (requestContent is string stringContent)
            {
                if (!string.IsNullOrEmpty(stringContent))
                {
                    port = int.Parse(stringContent);
                }
            }

            // No upper bound is checked here; a value such as 70000 is passed on unchanged.
            if (port > -1)
            {
                if (RuntimeWorker == null)
                {
                    throw new Exception("Runtimeworker not found");
                }
                if (RuntimeWorker?.ExternalFunctionManager == null)
                {
                    throw new Exception("ExternalFunctionManager not found");
                }
                RuntimeWorker.ExternalFunctionManager.SetMqttBrokerPort(port);
            }
            else
            {
                throw new Exception("Could not set mqtt port. Necessary port content missing.");
            }
        }

        public void SetFlowUpdateFlag(object? requestContent)
        {
            FlowUpdateFlagPipeContent updateFlagContent = null;

            // Content is converted from JObject or taken as an already typed object, as in
            // StartFlowWithTriggerAsync.
            if (requestContent is JObject jObject)
            {
                updateFlagContent = jObject.ToObject<FlowUpdateFlagPipeContent>();
            }
            else if (requestContent is FlowUpdateFlagPipeContent reqFlowUpdateFlagContent)
            {
                updateFlagContent = reqFlowUpdateFlagContent;
            }

            if (updateFlagContent == null || string.IsNullOrEmpty(updateFlagContent.FlowId))
            {
                throw new ArgumentException("Flow ID missing.");
            }

            FlowStepStateManager? flowStepStateManager;
            // The FlowStepStateManager can be null while the flow app is still starting, so queue
            // the flag until the worker is ready instead of rejecting the request.
            lock (_pendingFlowUpdateFlagsSync)
            {
                flowStepStateManager = _runtimeWorker?.FlowStepStateManager;
                // Queuing also while the replay has not yet happened keeps the order intact. A
                // flag that arrives between the worker assignment and ApplyPendingFlowUpdateFlags
                // is appended behind the older ones instead of overtaking them.
                if (flowStepStateManager == null || !_flowUpdateFlagsApplied)
                {
                    _pendingFlowUpdateFlags.Add(updateFlagContent);
                    // A null local tells the code after the lock that the flag was queued.
                    flowStepStateManager = null;
                }
            }

            if (flowStepStateManager == null)
            {
                Log.Verbose("RuntimeWorker not ready yet, queuing SetFlowUpdateFlag for flow {0}", updateFlagContent.FlowId);
                return;
            }

            // The manager reference was captured under the lock, and the call itself runs outside
            // it.
            flowStepStateManager.SetFlowUpdateEnabled(updateFlagContent.FlowId, updateFlagContent.Enabled, updateFlagContent.HubPipeName);
        }

        /// <summary>
        /// Replays the queue at most once. It returns early, leaving the queue untouched and the
        /// flag false, when the replay has already happened or no manager exists yet, so a later
        /// assignment can try again. Each flag is applied separately, so one failing flag does not
        /// stop the rest. The failures are logged only after the lock is released.
        /// </summary>
        private void ApplyPendingFlowUpdateFlags()
        {
            var failures = new List<string>();

            lock (_pendingFlowUpdateFlagsSync)
            {
                if (_flowUpdateFlagsApplied)
                {
                    return;
                }

                var flowStepStateManager = _runtimeWorker?.FlowStepStateManager;
                if (flowStepStateManager == null)
                {
                    return;
                }

                foreach (var pendingFlowUpdateFlag in _pendingFlowUpdateFlags)
                {
                    try
                    {
                        flowStepStateManager.SetFlowUpdateEnabled(pendingFlowUpdateFlag.FlowId, pendingFlowUpdateFlag.Enabled, pendingFlowUpdateFlag.HubPipeName);
                    }
                    catch (Exception exc)
                    {
                        failures.Add($"{pendingFlowUpdateFlag.FlowId}: {exc.Message}");
                    }
                }

                // Failed flags are dropped along with the successful ones; they are not retried.
                _pendingFlowUpdateFlags.Clear();
                _flowUpdateFlagsApplied = true;
            }

            foreach (var failure in failures)
            {
                Log.Error("Failed to apply pending flow update flag - {Failure}", failure);
            }
        }

        public async Task ShutdownAsync()
        {
            // The delegate supplied by the host is awaited, so the Shutdown response is returned
            // only after it completes.
            await _applicationShutdownAction.Invoke();
        }
    }
}
