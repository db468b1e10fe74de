using MoonSharp.Interpreter;
using Obdenix.Common;
using Obdenix.Common.Logging;
using Obdenix.Runtime.Scripting;
using Obdenix.Runtime.SessionRecording;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Manages the flows; providing information about flows and starting them.
    /// </summary>
    public sealed class FlowManager
    {
        /// <summary>
        /// Filled on the first read of Current and never refreshed. A later change to
        /// RuntimeApplication.Current.FlowManager is not seen through Current.
        /// </summary>
        private static FlowManager _current;

        /// <summary>
        /// Guards only the Running/ReadyToRun status transitions. The trigger maps and
        /// PendingFlowsToStart are used without it.
        /// </summary>
        private readonly object _syncLock;

        /// <summary>
        /// Initializes a new instance of the <see cref="FlowManager" /> class.
        /// </summary>
        /// <param name="flows">The flows.</param>
        /// <param name="data">The data.</param>
        public FlowManager(FlowCollection flows, Data data)
        {
            _syncLock = new object();
            Flows = flows;
            Data = data;
        }

        /// <summary>
        /// Gets the current instance.
        /// </summary>
        /// <returns>Current instance.</returns>
        public static FlowManager Current
        {
            get
            {
                if (_current == null)
                {
                    RuntimeApplication.Current.CheckAccess(RA.FlowManager);
                    _current = RuntimeApplication.Current.FlowManager;
                }

                return _current;
            }
        }

        /// <summary>
        /// Gets the flows.
        /// </summary>
        /// <value>
        /// The flows.
        /// </value>
        public FlowCollection Flows { get; private set; }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public Data Data { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is initialized; otherwise, <c>false</c>.
        /// </value>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is activated.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is activated; otherwise, <c>false</c>.
        /// </value>
        public bool IsActivated { get; private set; }

        /// <summary>
        /// Gets the schedule timer.
        /// </summary>
        /// <value>
        /// The schedule timer or null.
        /// </value>
        protected Timer ScheduleTimer { get; private set; }

        /// <summary>
        /// Gets the triggering schedules.
        /// </summary>
        /// <value>
        /// The triggering schedules or null.
        /// </value>
        protected List<ScheduleFlowTrigger> TriggeringSchedules { get; private set; }

        /// <summary>
        /// Gets the triggering lists.
        /// </summary>
        /// <value>
        /// The triggering lists or null.
        /// </value>
        protected Dictionary<string, Dictionary<Flow, FlowTrigger>> TriggeringLists { get; private set; }

        /// <summary>
        /// Gets the triggering functions.
        /// </summary>
        /// <value>
        /// The triggering functions or null.
        /// </value>
        protected Dictionary<string, Dictionary<Flow, FlowTrigger>> TriggeringFunctions { get; private set; }

        /// <summary>
        /// Gets the pending flows to start.
        /// </summary>
        /// <value>
        /// The pending flows to start or null.
        /// </value>
        protected Dictionary<System.Guid, Tuple<FlowTrigger, string>> PendingFlowsToStart { get; private set; }

        /// <summary>
        /// Setups this instance.
        /// </summary>
        public void Setup()
        {
            // Runs on every call, even when already initialized. Queued starts from before this
            // call are discarded, and new starts are queued until Activate.
            IsActivated = false;

            PendingFlowsToStart = new Dictionary<System.Guid, Tuple<FlowTrigger, string>>();

            // The trigger maps and the schedule timer are built only once. Cleanup clears
            // IsInitialized so that the next Setup rebuilds them.
            if (!IsInitialized)
            {
                if (Flows != null)
                {
                    if (TriggeringSchedules == null) { TriggeringSchedules = []; }
                    if (TriggeringLists == null) { TriggeringLists = []; }
                    if (TriggeringFunctions == null) { TriggeringFunctions = []; }

                    foreach (var flow in Flows)
                    {
                        foreach (var listeningTrigger in flow.Triggers.OfType<ListFlowTrigger>())
                        {
                            // Keyed by trigger name, with one entry per flow. A flow with two list
                            // triggers of the same name makes Add throw, which leaves Setup before
                            // IsInitialized is set.
                            if (!TriggeringLists.TryGetValue(listeningTrigger.Name, out var triggeringTriggers))
                            {
                                TriggeringLists.Add(listeningTrigger.Name, triggeringTriggers = []);
                            }

                            triggeringTriggers.Add(flow, listeningTrigger);
                        }

                        foreach (var functionTrigger in flow.Triggers.OfType<FunctionFlowTrigger>())
                        {
                            // Same keying and duplicate rule as for list triggers.
                            if (!TriggeringFunctions.TryGetValue(functionTrigger.Name, out var triggeringTriggers))
                            {
                                TriggeringFunctions.Add(functionTrigger.Name, triggeringTriggers = []);
                            }

                            triggeringTriggers.Add(flow, functionTrigger);
                        }

                        // Schedules are kept flat, one entry per trigger. OnScheduleTimerCalled
                        // merges the ones that belong to the same flow.
                        foreach (var schedule in flow.Triggers.OfType<ScheduleFlowTrigger>())
                        {
                            TriggeringSchedules.Add(schedule);
                        }
                    }

                    foreach (var flow in Flows)
                    {
                        flow.Setup();
                    }

                    // Without schedule triggers no timer is created.
                    if (TriggeringSchedules.Count > 0)
                    {
                        // Timer to start at exact minute

                        var now = DateTime.Now;
                        // Aims the first tick at second 1 of a minute. At 12:00:20 the wait is (60
                        // - 20 + 1) * 1000 = 41000 ms, which reaches 12:01:01. The milliseconds of
                        // now are ignored, so the tick can land up to a second later. At second 58
                        // the wait grows from 3000 to 63000 ms.
                        var millisecondsToWait = (60 - now.Second + 1) * 1000;
                        if (now.Second >= 58) { millisecondsToWait += 60 * 1000; }

                        // Ticks every 60000 ms on a thread-pool thread, so scheduled starts can
                        // run at the same time as list- and function-triggered starts.
                        ScheduleTimer = new Timer(OnScheduleTimerCalled, null, millisecondsToWait, 60 * 1000);
                    }
                }

                // Set even when Flows is null. The trigger maps then stay null, which the start
                // methods check for.
                IsInitialized = true;
            }
        }

        /// <summary>
        /// Activates this instance.
        /// </summary>
        public void Activate()
        {
            // Set before draining so that the StartFlow calls below run the flows instead of
            // queuing them again.
            IsActivated = true;

            // Start pending flows
            if (PendingFlowsToStart != null && PendingFlowsToStart.Count > 0)
            {
                Log.Verbose("Starting pending flows during activation.");

                // Iterates over a snapshot because entries are removed inside the loop.
                foreach (var pending in PendingFlowsToStart.ToArray())
                {
                    var flowID = pending.Key;
                    var trigger = pending.Value.Item1;
                    var triggerType = pending.Value.Item2;

                    PendingFlowsToStart.Remove(flowID);             // Must be removed to prevent endless loop
                    StartFlow(flowID, trigger, triggerType);        // In case the trigger is re-triggering
                }
            }
        }

        /// <summary>
        /// Cleanups this instance.
        /// </summary>
        public void Cleanup()
        {
            // PendingFlowsToStart and IsActivated are left as they are; Setup resets them.
            if (IsInitialized)
            {
                if (ScheduleTimer != null)
                {
                    // Disposed before TriggeringSchedules is set to null, because the tick handler
                    // reads that list without a null check.
                    ScheduleTimer.Dispose();
                    ScheduleTimer = null;
                }

                if (Flows != null)
                {
                    foreach (var flow in Flows)
                    {
                        flow.Cleanup();
                    }
                }

                TriggeringSchedules?.Clear();
                TriggeringSchedules = null;
                TriggeringLists?.Clear();
                TriggeringLists = null;
                TriggeringFunctions?.Clear();
                TriggeringFunctions = null;

                IsInitialized = false;
            }
        }

        /// <summary>
        /// Starts the flows triggered by the list element.
        /// </summary>
        /// <param name="listElement">The list element.</param>
        /// <param name="dataChanged">Dfata changed.</param>
        public void StartFlowsTriggeredByList(ListElement listElement, bool dataChanged)
        {
            if (listElement != null)
            {
                var listElementName = listElement.Name;
                // A null or empty name, or a call before Setup, starts nothing.
                if (listElementName != null && listElementName.Length > 0 && TriggeringLists != null && TriggeringLists.TryGetValue(listElementName, out var triggeringFlows))
                {
                    foreach (var triggeringFlow in triggeringFlows)
                    {
                        var flow = triggeringFlow.Key;
                        var trigger = triggeringFlow.Value;

                        if (flow.IsEnabled)
                        {
                            var listTrigger = trigger as ListFlowTrigger;

                            // Without a data change, a flow starts only if its list trigger has
                            // TriggerOnlyOnDataChange switched off.
                            if (dataChanged || (listTrigger != null && !listTrigger.TriggerOnlyOnDataChange))
                            {
                                StartFlow(flow.ID, listTrigger, "list '" + listElement.Name + "'");
                            }
                            else
                            {
                                Log.Verbose("Flow '" + (flow.Name ?? flow.ID.ToString()) + "' did not start because data has not been changed and settings did not allow it to start");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the flows which are triggered by the function.
        /// </summary>
        /// <param name="functionName">Name of the function.</param>
        /// <param name="flowID">When given, only this flow starts (a start of one flow with its trigger function).</param>
        public void StartFlowsTriggeredByFunction(string functionName, System.Guid? flowID = null)
        {
            // Names match exactly (ordinal, case-sensitive), because the map uses the default
            // string comparer.
            if (functionName != null && TriggeringFunctions != null && TriggeringFunctions.TryGetValue(functionName, out var triggeringFlows))
            {
                foreach (var triggeringFlow in triggeringFlows)
                {
                    var flow = triggeringFlow.Key;
                    var trigger = triggeringFlow.Value;

                    if (flow.IsEnabled && (flowID == null || flow.ID == flowID))
                    {
                        StartFlow(flow.ID, trigger, "function '" + functionName + "'");
                    }
                }
            }
        }

        /// <summary>
        /// Starts the flow with the specified ID.
        /// </summary>
        /// <param name="flowID">The flow identifier.</param>
        /// <param name="trigger">Trigger which started the flow</param>
        public void StartFlow(System.Guid flowID, FlowTrigger trigger, string triggerType = null)
        {
            // An empty ID or a failed access check returns without starting or queuing the flow.
            if (flowID == System.Guid.Empty || !RuntimeApplication.Current.CheckAccess(false, RA.ObdenixHubMQTT))
            {
                return;
            }

            var flow = Flows[flowID];
            // A disabled flow does not start, whatever its trigger, as on the list and function paths.
            if (flow != null && flow.IsEnabled)
            {
                // Before Activate each flow is queued once. Later requests for the same flow are
                // dropped, so the first trigger is kept.
                if (!IsActivated)
                {
                    // Not activated, start pending flows during activation.

                    if (!PendingFlowsToStart.ContainsKey(flowID))
                    {
                        PendingFlowsToStart.Add(flowID, new Tuple<FlowTrigger, string>(trigger, triggerType));
                    }

                    return;
                }

                var executionContext = flow.ExecutionContext;

                try
                {
                    // A flow that is already running is not restarted, and this trigger is dropped
                    // without a log entry.
                    if (executionContext.Status == FlowStatus.ReadyToRun)
                    {
                        // Another thread may have made the same transition first. Only the
                        // caller that made it goes on.
                        if (SetFlowStatusToRunning(flow))
                        {
                            Log.Verbose("Flow '" + (flow.Name ?? flow.ID.ToString()) + "' started" +
                                (triggerType.IsNotNullOrWhiteSpace() ? ", triggered by " + triggerType : string.Empty));

                            if (RuntimeApplication.Current.CheckAccess(false, RA.LogFlowData))
                            {
                                RuntimeApplication.Current.LogFlowStartAction(flow, trigger, triggerType);
                            }

                            // Stays true unless HandleNextStep dispatched an asynchronous step. In
                            // that case the flow stays Running until ContinueFlow or CancelFlow.
                            var stopRun = true;
                            string message = null;

                            HandleNextStep(flow, executionContext, ref stopRun, ref message);
                            HandleStopRequest(flow, stopRun, message);
                        }
                    }
                }
                catch (Exception error)
                {
                    LogFlowStep(flow, null, error);

                    // Status is reset before the failure handler is queued, so the flow can be
                    // triggered again straight away. The error goes to the log only when no
                    // failure handler is named. The handler hears the step that failed, taken
                    // before the reset.
                    var failedStep = executionContext.CurrentStepIndex + 1;
                    SetFlowStatusToReadyToRun(flow);

                    if (flow.FailureFunctionName.IsNotNullOrEmpty())
                    {
                        RuntimeApplication.Current.CheckAccess(RA.ScriptEvaluator);
                        RuntimeApplication.Current.ScriptEvaluator.EvalFuncAsync(flow.FailureFunctionName,
                            args: [flow.Name, failedStep, error.Message]);
                    }
                    else
                    {
                        Log.Error(error, "Flow '" + (flow.Name ?? flow.ID.ToString()) + "' failed");
                    }
                }
            }
        }

        /// <summary>
        /// Continues the flow with the specified ID.
        /// </summary>
        /// <param name="flowID">The flow identifier.</param>
        /// <param name="dataChanged">Whether data has changed or not.</param>
        public void ContinueFlow(System.Guid flowID, bool dataChanged) => ContinueFlow(flowID, dataChanged, null);

        /// <summary>
        /// Continues the flow with the specified ID.
        /// </summary>
        /// <param name="flowID">The flow identifier.</param>
        /// <param name="funcRetVal">The function return value.</param>
        public void ContinueFlow(System.Guid flowID, DynValue funcRetVal) => ContinueFlow(flowID, dataChanged: null, funcRetVal);

        /// <summary>
        /// Continues the flow with the specified ID.
        /// </summary>
        /// <param name="flowID">The flow identifier.</param>
        /// <param name="dataChanged">Whether data has changed or not.</param>
        /// <param name="funcRetVal">The function return value.</param>
        private void ContinueFlow(System.Guid flowID, bool? dataChanged = null, DynValue funcRetVal = null)
        {
            if (flowID == System.Guid.Empty || !RuntimeApplication.Current.CheckAccess(false, RA.ObdenixHubMQTT))
            {
                return;
            }

            var flow = Flows[flowID];
            if (flow != null)
            {
                var executionContext = flow.ExecutionContext;

                try
                {
                    // Calls for a flow that is not running are ignored, for example one that
                    // CancelFlow has reset.
                    if (executionContext.Status == FlowStatus.Running)
                    {
                        var stopRun = true;
                        string message = null;

                        // CurrentStepIndex still points at the step that was dispatched and has
                        // now completed.
                        var step = flow.Steps[executionContext.CurrentStepIndex];
                        // With a single step no continuation rule is applied.
                        if (flow.Steps.Count > 1)
                        {
                            if (step is LoadListFlowStep loadListStep)
                            {
                                // A null dataChanged counts as changed. On the last step no stop
                                // message is set.
                                if (loadListStep.ContinueOnlyOnDataChange && !(dataChanged ?? true) && flow.Steps.IndexOf(step) < flow.Steps.Count - 1)
                                {
                                    message = $"Flow '{flow.Name ?? flow.ID.ToString()}' stopped after loading list '{loadListStep.Name}'; data has not changed";
                                }
                            }
                            else if (step is RunFunctionFlowStep funcStep && funcStep.Continuation != RunFunctionFlowStepContinuation.Always)
                            {
                                // A null return value is treated like void.
                                funcRetVal ??= DynValue.Void;
                                if (funcStep.Continuation == RunFunctionFlowStepContinuation.False)
                                {
                                    // Continues on nil, NaN, void, false or a number <= 0; true, a
                                    // number > 0, strings and tables stop the flow. Returning 0
                                    // continues and 1 stops. NaN is caught by IsNilOrNan, because
                                    // NaN <= 0 is false.
                                    if (!funcRetVal.IsNilOrNan() &&
                                        !funcRetVal.IsVoid() &&
                                        !(funcRetVal.Type == DataType.Boolean && !funcRetVal.Boolean) &&
                                        !(funcRetVal.Type == DataType.Number && funcRetVal.Number <= 0))
                                    {
                                        message = $"Flow '{flow.Name ?? flow.ID.ToString()}' stopped after executing function '{funcStep.Name}'; expected false, void, nil or number (<=0) to continue flow";
                                    }
                                }
                                else
                                {
                                    // Any other non-Always setting continues only on true or a
                                    // number > 0. So 0.5 continues, while 0, nil, void and strings
                                    // stop.
                                    if (!(funcRetVal.Type == DataType.Boolean && funcRetVal.Boolean) &&
                                        !(funcRetVal.Type == DataType.Number && funcRetVal.Number > 0))
                                    {
                                        message = $"Flow '{flow.Name ?? flow.ID.ToString()}' stopped after executing function '{funcStep.Name}'; expected true or number (>0) to continue flow";
                                    }
                                }
                            }
                        }

                        // A stop message skips the next step. stopRun is still true, so
                        // HandleStopRequest resets the flow and logs the message.
                        if (message == null)
                        {
                            HandleNextStep(flow, executionContext, ref stopRun, ref message);
                        }
                        HandleStopRequest(flow, stopRun, message);
                    }
                }
                catch (Exception error)
                {
                    // Same failure handling as in StartFlow.
                    LogFlowStep(flow, null, error);

                    var failedStep = executionContext.CurrentStepIndex + 1;
                    SetFlowStatusToReadyToRun(flow);

                    if (flow.FailureFunctionName.IsNotNullOrEmpty())
                    {
                        RuntimeApplication.Current.CheckAccess(RA.ScriptEvaluator);
                        RuntimeApplication.Current.ScriptEvaluator.EvalFuncAsync(flow.FailureFunctionName,
                            args: [flow.Name, failedStep, error.Message]);
                    }
                    else
                    {
                        Log.Error(error, "Flow '" + (flow.Name ?? flow.ID.ToString()) + "' failed");
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the flow with the specified ID.
        /// </summary>
        /// <param name="flowID">The flow identifier.</param>
        /// <param name="e">Exception.</param>
        public void CancelFlow(System.Guid flowID, Exception e)
        {
            // Gated by a different access check than StartFlow and ContinueFlow.
            if (flowID == System.Guid.Empty || !RuntimeApplication.Current.CheckAccess(false, RA.ScriptEvaluator))
            {
                return;
            }

            var flow = Flows[flowID];
            if (flow != null)
            {
                string message = null;

                var executionContext = flow.ExecutionContext;
                // Only a running flow is reset; any other flow just gets a log entry.
                if (executionContext.Status == FlowStatus.Running)
                {
                    message = "Flow '" + (flow.Name ?? flow.ID.ToString()) + "' canceled because of an error occurred";

                    LogFlowStep(flow, null, e);

                    var failedStep = executionContext.CurrentStepIndex + 1;
                    SetFlowStatusToReadyToRun(flow);

                    if (flow.FailureFunctionName.IsNotNullOrEmpty())
                    {
                        message += "; calling failure handler (" + flow.FailureFunctionName + ")";

                        RuntimeApplication.Current.CheckAccess(RA.ScriptEvaluator);
                        // A null exception is reported as "Failed".
                        RuntimeApplication.Current.ScriptEvaluator.EvalFuncAsync(flow.FailureFunctionName,
                            args: [flow.Name, failedStep, e?.Message ?? "Failed"]);
                    }
                    else
                    {
                        message += " Error: " + (e?.Message ?? "Failed");
                    }
                }
                else
                {
                    message = "Flow '" + (flow.Name ?? flow.ID.ToString()) + "' cannot be canceled because the flow has not started";
                }

                if (message.IsNotNullOrEmpty())
                {
                    Log.Verbose(message);
                }
            }
        }

        /// <summary>
        /// Handles the next step.
        /// </summary>
        /// <param name="flow">The flow.</param>
        /// <param name="executionContext">The execution context.</param>
        /// <param name="stopRun">Stop run.</param>
        /// <param name="message">Log message.</param>
        protected void HandleNextStep(Flow flow, FlowExecutionContext executionContext, ref bool stopRun, ref string message)
        {
            // Incremented first. After SetFlowStatusToRunning the index is -1, so the first call
            // reaches step 0.
            executionContext.CurrentStepIndex++;

            var step = flow.Steps[executionContext.CurrentStepIndex];
            if (step != null)
            {
                if (step is LoadListFlowStep loadListStep)
                {
                    // Looked up in RuntimeApplication.Current.Data, not in this manager's Data
                    // property.
                    var dataElement = RuntimeApplication.Current.Data.Elements[loadListStep.Name];
                    if (dataElement != null)
                    {
                        if (dataElement is ReloadableListElement reloadableListElement)
                        {
                            if (reloadableListElement.IsEnabled)
                            {
                                Log.Verbose("Flow '" + (flow.Name ?? flow.ID.ToString()) + "' started reload of list '" + loadListStep.Name + "'");
                                reloadableListElement.ReloadAsync(flow.ID);
                                // The flow stays Running until the reload ends and ContinueFlow is
                                // called.
                                stopRun = false;
                            }
                            else if (executionContext.CurrentStepIndex < flow.Steps.Count - 1)
                            {
                                message = "Flow '" + (flow.Name ?? flow.ID.ToString()) + "' stopped since list '" + loadListStep.Name + "' is disabled";
                            }
                        }
                        else
                        {
                            message = "Flow '" + (flow.Name ?? flow.ID.ToString()) + "' cannot load data for static lists";
                        }
                    }
                    else
                    {
                        message = "Flow '" + (flow.Name ?? flow.ID.ToString()) + "' cannot find list '" + loadListStep.Name + "'";
                    }
                }
                else if (step is RunFunctionFlowStep runFuncStep)
                {
                    if (runFuncStep.Name.IsNotNullOrEmpty())
                    {
                        Log.Verbose("Flow '" + (flow.Name ?? flow.ID.ToString()) + "' started execution of function '" + runFuncStep.Name + "'");

                        // Must be an asynchronous call instead of a synchronous call.
                        // The reason is that whithin the "internal-block", Load() or Send() is called again.
                        RuntimeApplication.Current.ScriptEvaluator.EvalFuncAsync(runFuncStep.Name, executeBodyBlocks: false, contextFlowID: flow.ID);
                        // The flow stays Running until ContinueFlow receives the function's return
                        // value.
                        stopRun = false;
                    }
                    else
                    {
                        message = "Flow '" + (flow.Name ?? flow.ID.ToString()) + "' cannot execute undefined function";
                    }
                }
                else if (step is HubFlowStep hubStep)
                {
                    string steppingMessage;
                    if (hubStep is OutputToListFlowStep outputToListStep)
                    {
                        steppingMessage = "to output to list ('" + outputToListStep.Name + "')";
                    }
                    else
                    {
                        steppingMessage = hubStep.GetType().Name;
                    }

                    Log.Verbose("Flow '" + (flow.Name ?? flow.ID.ToString()) + "' started execution " + steppingMessage);

                    RuntimeApplication.Current.HubFlowStepManager.RunAsync(hubStep, flow.ID, flow.Name);
                    // Hub steps always leave the flow Running.
                    stopRun = false;
                }

                // Logged for every step that is found. A set message is stored as a
                // MessageException; otherwise the step is logged without an error.
                LogFlowStep(flow, step, message);
            }
            else
            {
                // Reached when no step is found at the new index. stopRun stays true, so the flow
                // is reset.
                message = "Flow '" + (flow.Name ?? flow.ID.ToString()) + "' finished";
            }
        }

        /// <summary>
        /// Handles the stop request.
        /// </summary>
        /// <param name="flow">The flow.</param>
        /// <param name="stopRun">Stop run.</param>
        /// <param name="message">Log message.</param>
        protected void HandleStopRequest(Flow flow, bool stopRun, string message)
        {
            // With stopRun false the flow stays Running and nothing is recorded here.
            if (stopRun)
            {
                SetFlowStatusToReadyToRun(flow);
                SessionFlowRecorder.FlowStopped(flow, message);

                if (message.IsNotNullOrEmpty())
                {
                    Log.Verbose(message);
                }
            }
        }

        /// <summary>
        /// Logs the execution step of a flow and stores it in the database.
        /// </summary>
        /// <param name="flow">The flow.</param>
        /// <param name="step">The step or null.</param>
        /// <param name="message">The message or null, used for a message exception if not null and also.</param>
        protected void LogFlowStep(Flow flow, FlowStep step = null, string message = null)
        {
            Exception error = null;

            // A null message logs the step without an error.
            if (message != null)
            {
                error = new MessageException(message);
            }

            LogFlowStep(flow, step, error);
        }

        /// <summary>
        /// Logs the execution step of a flow and stores it in the database.
        /// </summary>
        /// <param name="flow">The flow.</param>
        /// <param name="step">The step or null.</param>
        /// <param name="error">The error while executing the step or null.</param>
        protected void LogFlowStep(Flow flow, FlowStep step = null, Exception error = null)
        {
            if (RuntimeApplication.Current.CheckAccess(false, false, RA.LogFlowData))
            {
                var executionContext = flow?.ExecutionContext;
                if (executionContext != null)
                {
                    // Without a step, index -1 (not started or just reset) resolves to the first
                    // step. An index past the end leaves step null.
                    if (step == null)
                    {
                        var idx = executionContext.CurrentStepIndex;
                        if (idx < 0)
                        {
                            if (flow.Steps.Count > 0)
                            {
                                step = flow.Steps[0];
                            }
                        }
                        else if (idx >= 0 && idx < flow.Steps.Count)
                        {
                            step = flow.Steps[idx];
                        }
                    }

                    RuntimeApplication.Current.LogFlowStepAction(flow, step, error);
                }
            }
        }

        /// <summary>
        /// Sets the flow status to ready to run.
        /// </summary>
        /// <param name="flow">The flow.</param>
        protected void SetFlowStatusToReadyToRun(Flow flow)
        {
            // The unlocked check is a fast path. It is repeated under the lock so that only one
            // caller performs the transition. Resetting the index to -1 lets the next run start at
            // step 0.
            if (flow != null && flow.ExecutionContext.Status == FlowStatus.Running)
            {
                lock (_syncLock)
                {
                    if (flow.ExecutionContext.Status == FlowStatus.Running)
                    {
                        flow.ExecutionContext.Status = FlowStatus.ReadyToRun;
                        flow.ExecutionContext.CurrentStepIndex = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the flow status to running.
        /// </summary>
        /// <param name="flow">The flow.</param>
        /// <returns>True when this call made the transition.</returns>
        protected bool SetFlowStatusToRunning(Flow flow)
        {
            // Same double check as SetFlowStatusToReadyToRun. A caller that loses the race leaves
            // the status unchanged and gets false.
            if (flow != null && flow.ExecutionContext.Status == FlowStatus.ReadyToRun)
            {
                lock (_syncLock)
                {
                    if (flow.ExecutionContext.Status == FlowStatus.ReadyToRun)
                    {
                        flow.ExecutionContext.Status = FlowStatus.Running;
                        flow.ExecutionContext.CurrentStepIndex = -1;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Runs on a timer thread once a minute.
        /// </summary>
        protected void OnScheduleTimerCalled(object state)
        {
            if (TriggeringSchedules.Count > 0)
            {
                var list = new Dictionary<System.Guid, FlowTrigger>();

                foreach (var schedule in TriggeringSchedules)
                {
                    // Several schedules of one flow that are due in the same minute start it only
                    // once. After a flow is in the list, IsTriggered is not evaluated for its
                    // remaining schedules.
                    if (!list.ContainsKey(schedule.FlowID) && schedule.IsTriggered())
                    {
                        list.Add(schedule.FlowID, schedule);
                    }
                }

                if (list.Count > 0)
                {
                    foreach (var pair in list)
                    {
                        var flowId = pair.Key;
                        var trigger = pair.Value;

                        // A FlowID of Guid.Empty, as before trigger Setup, makes StartFlow return
                        // at once.
                        StartFlow(flowId, trigger, "schedule");
                    }
                }
            }
        }
    }
}
