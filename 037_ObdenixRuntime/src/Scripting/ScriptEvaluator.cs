using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Loaders;
using MoonSharp.Interpreter.Interop.RegistrationPolicies;
using Obdenix.Common.Logging;
using Obdenix.Runtime.SessionRecording;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Common;
using System.Diagnostics;

namespace Obdenix.Runtime.Scripting
{
    public class ScriptEvaluator
    {
        /// <summary>
        /// Types that scripts can use. The value is the global name the type gets in the scripts,
        /// and null keeps the CLR type name.
        /// </summary>
        private static readonly Dictionary<Type, string> _knownTypes = new Dictionary<Type, string>
        {
            { typeof(DateTime), null },
            { typeof(TimeSpan), null },
            { typeof(Math), "Math2" },
            { typeof(Random), null },
            { typeof(Convert), null },
            { typeof(AggregateTypes), null },
            { typeof(ListElementColumnDataType), "ColumnType" },
            { typeof(ListElementColumnSortOrders), "SortOrder" },
            { typeof(QueryListElementAppliedStepJoinTypes), "JoinType" }
        };

        protected bool Initialized { get; private set; }

        protected Data Data { get; }
        protected FlowCollection Flows { get; }
        public InterpreterManager InterpreterManager { get; }

        static ScriptEvaluator()
        {
            // Types are registered once per process, before the registration policy is replaced,
            // so these types are registered under the default policy.
            _knownTypes.ForEach(kvp => UserData.RegisterType(type: kvp.Key, accessMode: InteropAccessMode.Default));
            UserData.RegistrationPolicy = new ScriptRegistrationPolicy();
        }

        public ScriptEvaluator(Data data, FlowCollection flows)
        {
            InterpreterManager = new InterpreterManager();
            Data = data;
            Flows = flows;
        }

        /// <summary>
        /// This method initializes the ScriptEvaluator. Only after this method is called, use method
        /// like EvalFunc and/or EvalAsync is allowed.
        /// </summary>
        public ScriptEvaluator Initialize() => Initialize((ScriptEvaluator evaluator, InterpreterManager interpreter) => { });

        public ScriptEvaluator Initialize(Action<InterpreterManager> initializeOperation) => Initialize((ScriptEvaluator evaluator, InterpreterManager interpreter) => initializeOperation?.Invoke(interpreter));

        public ScriptEvaluator Initialize(Action<ScriptEvaluator, InterpreterManager> initializeOperation)
        {
            // A second Initialize call does nothing, and its callback is not invoked.
            if (Initialized) return this;

            InitializeInternal();
            initializeOperation?.Invoke(this, InterpreterManager);

            // The flag is set only after the callback has finished, so an exception in the
            // callback leaves the evaluator uninitialized and a later call runs the setup again.
            Initialized = true;

            return this;
        }

        protected virtual void InitializeInternal()
        {
            // A null name in the known-type table means the type is exposed to scripts under its
            // own CLR type name; for example DateTime becomes "DateTime" and Math becomes "Math2".
            _knownTypes.ForEach(kvp => AddToGlobals(kvp.Value ?? kvp.Key.Name, UserData.CreateStatic(kvp.Key)));

            AddToGlobals("Log", new Action<string>(DebugPrint));

            // Without data, scripts get no Data, Flows or Reloadflows globals. A missing flow
            // collection is replaced by an empty one, so scripts never see nil there.
            if (Data != null)
            {
                AddToGlobals("Data", new MainUserData(Data));
                AddToGlobals("Flows", new FlowCollectionUserData(Flows ?? new FlowCollection()));
                // Reloadflows and Flows wrap the same collection in separate wrapper objects.
                AddToGlobals("Reloadflows", new FlowCollectionUserData(Flows ?? new FlowCollection()));
            }
        }

        /// <summary>
        /// This method loads the script into the interpreters under the given id.
        /// </summary>
        /// <param name="script">Script to add.</param>
        /// <param name="additionallyAddedScriptlinesCount">This parameter is needed to calculate the correct row number
        /// in case that additional lines have been added around the code.</param>
        public virtual void AddScript(string id, string script, int additionallyAddedScriptlinesCount = 0)
        {
            // An empty script or an id that is only white space is skipped silently, and nothing
            // is loaded.
            if (script.IsNullOrEmpty() || id.IsNullOrWhiteSpace()) return;

            InterpreterManager.LoadScript(id, script, additionallyAddedScriptlinesCount);
        }

        public virtual async Task AddScriptAsync(string id, string script, int additionallyAddedScriptlinesCount = 0)
        {
            if (script.IsNullOrEmpty() || id.IsNullOrWhiteSpace()) return;

            await InterpreterManager.LoadScriptAsync(id, script, additionallyAddedScriptlinesCount).ConfigureAwait(false);
        }

        /// <summary>
        /// Adds the refenced data to the globals of all interpreters.
        /// </summary>
        /// <param name="name">Attribute name which shal be changed to a public variable used in all scripts.</param>
        /// <param name="data">Data which is affected by the value setting in the script.</param>
        public virtual void AddToGlobals(string name, object data) => InterpreterManager.AddToGlobals(name, data);

        /// <summary>
        /// print message to the user log
        /// </summary>
        /// <param name="message">text to log</param>
        public virtual void DebugPrint(string message)
        {
            if (message != null)
            {
                Common.Logging.Log.User(message);
            }
        }

        public virtual void Warning(string message)
        {
            if (message != null)
            {
                Common.Logging.Log.Warning(message);
            }
        }

        /// <summary>
        /// This method evaluates the funcName on the main interpreter and returns a System.object.
        /// If the script function is defined to have a return value then you can specify the type.
        /// Errors are reported to the error handling of the runtime application.
        /// </summary>
        /// <param name="funcName">Function-name used to identify the spedific called fnction</param>
        /// <param name="returnNeeded">is the return value needed and shell be checked afterwards.</param>
        /// <param name="returnType">type the return value is converted to. If null the default conversion is used.</param>
        /// <param name="allowVoidResult">allow no return result that the return object is null.</param>
        /// <param name="args">Arguments for calling the function</param>
        /// <returns>Returns an object if return value is necessary.
        /// If there is no return value or an error occurred then the result is null.</returns>
        public virtual object EvalFunc(string funcName, bool returnNeeded, Type returnType, bool allowVoidResult = false, params object[] args)
        {
            ScriptHolder script = null;
            using SessionOperation operation = SessionRecorder.BeginScript(funcName);
            try
            {
                // Every call before Initialize fails here and is reported like a script error;
                // null is returned.
                if (!Initialized) throw new ScriptRuntimeException("The evaluator is not initialized. Before calling the method, the Initialize method must be called.");
                if (funcName.IsNullOrWhiteSpace()) throw new ScriptRuntimeException("Function name is not defined.");

                var scriptInterpreter = InterpreterManager.MainInterpreter;
                script = InterpreterManager.GetScriptHolder(funcName);

                var func = scriptInterpreter.Globals.Get(funcName);
                if (func == null || func == DynValue.Nil) throw new ScriptRuntimeException(message: $"Function '{funcName}' is not available.");

                // The main interpreter is called on the dispatcher without taking its semaphore;
                // this synchronous path relies on the dispatcher to serialize calls.
                var result = DispatcherHelper.Run(() => func.Function.Call(args));

                if (returnNeeded)
                {
                    // When no result is allowed, a void result yields null; any other type outside
                    // string, number, boolean and userdata is an error, tables included.
                    if (result.Type == DataType.Void && allowVoidResult) return null;

                    if (result.Type != DataType.String && result.Type != DataType.Number && result.Type != DataType.Boolean && result.Type != DataType.UserData)
                    {
                        throw new ScriptRuntimeException("Nothing returned or return type is not valid.");
                    }

                    if (returnType != null) return result.ToObject(returnType);
                    return result.ToObject();
                }

                return null;
            }
            catch (Exception ex)
            {
                // Only script runtime errors carry the line offset, so reported line numbers can
                // be moved back to the user's own script; other exceptions get just the script id.
                if (ex is ScriptRuntimeException)
                {
                    ex.Data.Add("AdditionallyAddedScriptlinesCount", script?.AdditionallyAddedScriptlinesCount);
                }
                ex.Data?.Add("ScriptId", funcName);
                operation.Fail(ex);

                // Error reporting needs the error-handling access right before the handler runs on
                // the dispatcher.
                RuntimeApplication.Current.CheckAccess(RA.ErrorHandling);
                DispatcherHelper.Run(() => RuntimeApplication.Current.HandleScriptErrorAction(ex, funcName));
            }

            return null;
        }

        /// <summary>
        /// This method evaluates the <paramref name="script">script</paramref> as a function, chunk, lambda without a calling
        ///  function name
        /// </summary>
        /// <param name="script">Script to evaluate</param>
        /// <returns>this method is a task to be awiatible</returns>
        public async Task EvalAsync(string script, string id = null)
        {
            Interpreter interpreter = null;
            bool? semaphoresReleased = null;
            var funcScript = $"function({string.Empty})\n{script ?? string.Empty}\nend";
            using SessionOperation operation = SessionRecorder.BeginOperation(new SessionEvent { Category = SessionEventCategory.Script, Name = id ?? "Script", Trigger = "Script run" });
            try
            {
                interpreter = await InterpreterManager.GetAvailableInterpreterAsync().ConfigureAwait(false);
                // If the pooled interpreter cannot be entered within 100 ms, a new interpreter is
                // added and awaited without a timeout, so a busy pool grows instead of blocking
                // the script.
                if (!await interpreter.Semaphore.WaitAsync(100).ConfigureAwait(false))
                {
                    interpreter = await Task.Run(InterpreterManager.AddInterpreterAsync).ConfigureAwait(false);
                    await interpreter.Semaphore.WaitAsync().ConfigureAwait(false);
                }
                // From here the interpreter semaphore is held; the catch block releases it only
                // while this flag is false, so an exception thrown before the wait succeeded never
                // releases a semaphore it does not own.
                semaphoresReleased = false;
                // The script is wrapped in a parameterless function, so its statements run as one
                // call; the extra first line is why the error data records one added script line.
                interpreter.LoadFunction(funcScript, null, id).Function.Call();
                interpreter.Semaphore.Release();
                semaphoresReleased = true;
            }
            catch (Exception ex)
            {
                if (semaphoresReleased.HasValue && !semaphoresReleased.Value)
                {
                    interpreter?.Semaphore.Release();
                }
                ex.Data.Add("AdditionallyAddedScriptlinesCount", 1);
                ex.Data?.Add("ScriptId", id);
                ex.Data?.Add("Script", script);
                operation.Fail(ex);

                RuntimeApplication.Current.CheckAccess(RA.ErrorHandling);
                DispatcherHelper.Run(() => RuntimeApplication.Current.HandleScriptErrorAction(ex, id));
            }
        }

        /// <summary>
        /// Evaluate a function and return the result of the function without a <paramref name="flowID">flowID</paramref>. See EvalFuncAsync
        /// for further information.
        /// </summary>
        public Task<object> EvalFuncAsync(string funcName, bool returnNeeded, Type returnType, bool allowVoidResult = false, params object[] args) => EvalFuncAsync(funcName: funcName, returnNeeded: returnNeeded,
            returnType: returnType, allowVoidResult: allowVoidResult, flowID: null, args: args);

        /// <summary>
        /// Runs a function without checking its result; with <paramref name="contextFlowID"/> the
        /// flow continues with the function's return value. The call always goes through the
        /// interpreter pool, so a function may call Load() or Send() again without blocking
        /// (<paramref name="executeBodyBlocks"/> is false for such flow steps).
        /// </summary>
        public Task<object> EvalFuncAsync(string funcName, bool executeBodyBlocks = true, Guid? contextFlowID = null, params object[] args) =>
            EvalFuncAsync(funcName, false, null, true, contextFlowID, args);

        /// <summary>
        /// This method evaluates the funcName and returns a System.object.
        /// If the script function is defined to have a return value then you can specify the type.
        /// Errors are reported to the error handling of the runtime application.
        /// </summary>
        /// <param name="funcName">Function-name used to identify the spedific called fnction</param>
        /// <param name="returnNeeded">is the return value needed and shell be checked afterwards.</param>
        /// <param name="returnType">type the return value is converted to. If null the default conversion is used.</param>
        /// <param name="allowVoidResult">allow no return result that the return object is null.</param>
        /// <param name="args">Arguments for calling the function</param>
        /// <param name="flowID">If it is assigned to a flow then the flow is continued with the result of the function,
        /// or cancelled if the function fails.</param>
        /// <returns>Returns an object if return value is necessary.
        /// If there is no return value or an error occurred then the result is null.</returns>
        public async Task<object> EvalFuncAsync(string funcName, bool returnNeeded, Type returnType, bool allowVoidResult, Guid? flowID, params object[] args)
        {
            Interpreter interpreter = null;
            ScriptHolder scriptHolder = null;
            List<SemaphoreSlim> sharedVariablesSemaphores = null;
            bool? semaphoresReleased = null;

            using SessionOperation operation = SessionRecorder.BeginScript(funcName, flowID == null || flowID == Guid.Empty ? null : "Flow step", SessionFlowRecorder.GetFlowCause(flowID));
            var stopwatch = Stopwatch.StartNew();

            try
            {
                if (!Initialized) throw new ScriptRuntimeException("The evaluator is not initialized. Before calling the method, the Initialize method must be called.");
                if (funcName.IsNullOrWhiteSpace()) throw new ScriptRuntimeException("Function name is not defined.");

                // Scripts that share variables get semaphores; all of them are awaited before an
                // interpreter is taken, so two such scripts never run at the same time. If an
                // exception is thrown during this wait, the flag is still null and nothing is
                // released.
                sharedVariablesSemaphores = InterpreterManager.GetScriptSemaphores(funcName);
                if (sharedVariablesSemaphores != null)
                {
                    await InterpreterManager.WaitScriptSemaphoresAsync(sharedVariablesSemaphores).ConfigureAwait(false);
                }

                interpreter = await InterpreterManager.GetAvailableInterpreterAsync().ConfigureAwait(false);
                // Same pool rule as in EvalAsync: wait at most 100 ms for the chosen interpreter,
                // otherwise add a new one and wait for it without a timeout.
                if (!await interpreter.Semaphore.WaitAsync(100).ConfigureAwait(false))
                {
                    interpreter = await Task.Run(InterpreterManager.AddInterpreterAsync).ConfigureAwait(false);
                    await interpreter.Semaphore.WaitAsync().ConfigureAwait(false);
                }

                // Both the shared-variable semaphores and the interpreter semaphore are held from
                // here until they are released after the call; the flag tells the catch block
                // whether it still has to release them.
                semaphoresReleased = false;

                scriptHolder = InterpreterManager.GetScriptHolder(funcName);

                var func = interpreter.Globals.Get(funcName);
                if (func == null || func == DynValue.Nil) throw new ScriptRuntimeException(message: $"Function '{funcName}' is not available.");

                // A non-empty flow id means a valid result continues that flow right after the call on
                // the same worker; a null or empty Guid means a plain call with no flow handling.
                var result = flowID != null && flowID != Guid.Empty ?
                    await Task.Run(async () =>
                    {
                        var res = func.Function.Call(args);
                        if (!returnNeeded || (res.Type == DataType.Void && allowVoidResult) || res.Type == DataType.String || res.Type == DataType.Number || res.Type == DataType.Boolean || res.Type == DataType.UserData)
                            FlowManager.Current.ContinueFlow((Guid)flowID, res);
                        return res;
                    }).ConfigureAwait(false) :
                    await Task.Run(async () =>
                    {
                        var res = func.Function.Call(args);
                        return res;
                    }).ConfigureAwait(false);

                // The locks are released before the return value is checked, so an invalid return
                // type raises an error after release and the catch block does not release them
                // twice.
                sharedVariablesSemaphores?.ForEach(a => a.Release());
                interpreter.Semaphore.Release();
                semaphoresReleased = true;

                if (returnNeeded)
                {
                    if (result.Type == DataType.Void && allowVoidResult) return null;

                    if (result.Type != DataType.String && result.Type != DataType.Number && result.Type != DataType.Boolean && result.Type != DataType.UserData)
                    {
                        throw new ScriptRuntimeException("Nothing returned or return type is not valid.");
                    }

                    if (returnType != null) return result.ToObject(returnType);
                    return result.ToObject();
                }
            }
            catch (Exception ex)
            {
                if (semaphoresReleased.HasValue && !semaphoresReleased.Value)
                {
                    sharedVariablesSemaphores?.ForEach(a => a.Release());
                    interpreter?.Semaphore.Release();
                }
                if (ex is ScriptRuntimeException)
                {
                    ex.Data.Add("AdditionallyAddedScriptlinesCount", scriptHolder?.AdditionallyAddedScriptlinesCount);
                }
                ex.Data?.Add("ScriptId", funcName);
                operation.Fail(ex);

                // A failed call, including a wrong return type, cancels the flow it belongs to, so
                // the flow does not wait for a result that never comes.
                if (flowID != null && flowID != Guid.Empty) FlowManager.Current.CancelFlow((Guid)flowID, ex);

                RuntimeApplication.Current.CheckAccess(RA.ErrorHandling);
                DispatcherHelper.Run(() => RuntimeApplication.Current.HandleScriptErrorAction(ex, funcName));
            }
            finally
            {
                // Timing is always logged, also on failure and for early returns, because it sits
                // in the finally block.
                stopwatch.Stop();
                FunctionStatsManager.LogExecution(funcName, stopwatch.Elapsed);
            }

            return null;
        }

        /// <summary>
        /// This method calls the given closure on the interpreter that owns it and awaits the evaluation.
        /// Errors are reported to the error handling of the runtime application.
        /// </summary>
        /// <param name="function">Closure to call</param>
        /// <returns>this method is a task to be awiatible.</returns>
        public async Task EvalFuncAsync(Closure function)
        {
            // The closure must run on the interpreter that created it, so that interpreter's
            // semaphore is taken and not a pooled one.
            var scriptInterpreter = (Interpreter)function.OwnerScript;
            using SessionOperation operation = SessionRecorder.BeginOperation(new SessionEvent { Category = SessionEventCategory.Script, Name = "Callback", Trigger = "Script callback" });
            try
            {
                await scriptInterpreter.Semaphore.WaitAsync().ConfigureAwait(false);
                await Task.Run(() => function.Call()).ConfigureAwait(false);
                scriptInterpreter.Semaphore.Release();
            }
            catch (Exception ex)
            {
                operation.Fail(ex);
                // The release in the catch block assumes the wait succeeded; if the call fails
                // after the release in the try block, the semaphore is released a second time.
                scriptInterpreter?.Semaphore.Release();
                RuntimeApplication.Current.CheckAccess(RA.ErrorHandling);
                RuntimeApplication.Current.HandleScriptErrorAction(ex, string.Empty);
            }
        }
    }
}
