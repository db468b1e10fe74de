/*
 * Validates user Lua scripts for the designer in two ways: it runs them through a ScriptEvaluator
 * whose globals are mock objects built from cloned project data, and it makes a static pass over
 * MoonSharp bytecode. Each public TryValidate variant builds a fresh evaluator (which clears
 * Logs), runs CheckUndefinedGlobals, then evaluates the script with its handler-specific argument
 * and id. A thrown exception becomes a line-adjusted message, and a grown error count returns the
 * static summary. The static pass compiles the script in a separate probe Script and walks its
 * instructions through reflection on non-public MoonSharp members. It compares reads against
 * writes, shared-script definitions, built-ins and evaluator globals. The line adjustment values
 * apply to one validation call and are reset afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting.Mocks;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Debugging;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting
{
    /// <summary>
    /// Holds the state for one validation session: cloned project data, shared scripts, the log
    /// collection and the line offsets. The shared-script bytecode analysis is cached per instance.
    /// The last static-analysis results are kept between a CheckUndefinedGlobals call and the
    /// error-count check that follows it.
    /// </summary>
    internal class ScriptValidator
    {
        // Result of walking the compiled MoonSharp bytecode of a script: which globals and members
        // are written, which globals and member chains are read, and which literal strings occur.
        private sealed class ProbeWalkState
        {
            // Case-sensitive, as Lua names are.
            public HashSet<string> DefinedMembers { get; } = new HashSet<string>(StringComparer.Ordinal);

            /// <summary>
            /// Names written directly on _ENV, that is, globals the walked code assigns; always
            /// also present in DefinedMembers.
            /// </summary>
            public HashSet<string> SetGlobals { get; } = new HashSet<string>(StringComparer.Ordinal);

            // String values seen as `Literal` instructions; they count as known member names.
            public HashSet<string> LiteralStrings { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// Set when an IndexSet with no readable name writes to something other than _ENV, such
            /// as a write under a computed key. While set, CheckUndefinedGlobals skips every
            /// member-read check, since any member name could then exist.
            /// </summary>
            public bool HasDynamicMemberWrite { get; set; }

            /// <summary>
            /// Set when AddOrUpdate or AddOrIgnore is read without a non-empty string literal as
            /// the very next instruction. While set, member reads on user data globals are not
            /// checked, because such calls may add elements whose names the walk never saw.
            /// </summary>
            public bool HasUnprovenElementCreation { get; set; }

            // (globalName, source line of the read)
            public List<(string, int)> ReadGlobals { get; } = new List<(string, int)>();

            // (globalName, firstMemberName, optionalSecondMemberName, firstMemberGetLine, secondMemberGetLine)
            // Captures the `_ENV.<global>.<first>` and `_ENV.<global>.<first>.<second>` read shapes.
            public List<(string Global, string FirstMember, string SecondMember, int FirstLine, int SecondLine)> MemberReads { get; } = new List<(string, string, string, int, int)>();
        }

        /// <summary>
        /// Non-public processor field of ScriptExecutionContext, resolved once so DebugPrint can
        /// reach the running code list.
        /// </summary>
        private static readonly FieldInfo _processorField;
        /// <summary>
        /// Non-public root chunk field of that processor's type; DebugPrint reads it to map return
        /// addresses to source lines.
        /// </summary>
        private static readonly FieldInfo _rootChunkField;

        /// <summary>
        /// Runs once before first use. It registers every known mock type with MoonSharp's UserData
        /// so their instances can be exposed to scripts, then resolves both reflection fields. If
        /// either field is missing, the throw makes the type initializer fail, so no
        /// ScriptValidator can be created.
        /// </summary>
        static ScriptValidator()
        {
            KnownTypes.KnownMockTypes.Values
                .ForEach(t => UserData.RegisterType(t, InteropAccessMode.Default));

            _processorField = typeof(ScriptExecutionContext).GetField("m_Processor", BindingFlags.Instance | BindingFlags.NonPublic)
                ?? throw new System.InvalidOperationException("Unable to reference m_Processor field in ScriptExecutionContext class.");

            _rootChunkField = _processorField.FieldType.GetField("m_RootChunk", BindingFlags.Instance | BindingFlags.NonPublic)
                ?? throw new System.InvalidOperationException("Unable to reference m_RootChunk field in Processor class.");
        }

        /// <summary>
        /// When true, CreateEvaluator also exposes Screen, Screens and Timers to scripts.
        /// </summary>
        protected bool UIProject { get; }

        protected DataInfo Data { get; }

        protected FlowInfoCollection Flows { get; }

        protected ScreenInfo Screen { get; }

        protected ScreenInfoCollection Screens { get; }

        /// <summary>
        /// Shared scripts added to every evaluator and analysed once for defined names; stored as
        /// given, not copied, and an empty list when null was passed.
        /// </summary>
        protected IList<string> Scripts { get; }

        protected TimerScriptInfoCollection Timers { get; }

        /// <summary>
        /// Collects log and error entries; each CreateEvaluator call clears it before a validation
        /// run.
        /// </summary>
        public Logs Logs { get; }

        /// <summary>
        /// Offset subtracted from source lines reported by Log calls and the static analysis. The
        /// default of 1 leaves static-analysis lines unchanged and shifts Log lines down by one.
        /// </summary>
        public int LineNumberAdjustment { get; protected set; }

        /// <summary>
        /// Extra offset for runtime error lines in CreateErrorMessage, which subtracts 1 plus this
        /// value; 0 by default.
        /// </summary>
        public int LineNumberAdjustmentError { get; protected set; }

        /// <summary>
        /// Column definitions handed to the Screen and Screens user data in UI projects; read when
        /// the evaluator is created, so set it before validating.
        /// </summary>
        public ListElementColumnInfoCollection ViewItemColumns { get; set; }

        // Names of the offending globals and members found by the last CheckUndefinedGlobals run,
        // in the order they are reported. Empty when the analysis is skipped or nothing is found.
        private List<string> _lastStaticUndefinedGlobals = new List<string>();

        // The error summary of the last CheckUndefinedGlobals run, returned as the validation error message.
        private string _lastStaticErrorSummary;

        /// <summary>
        /// Binding flags used when reading source lines from instructions; they include non-public
        /// members.
        /// </summary>
        private const BindingFlags ProbeFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // Cached analysis of the shared scripts, reused by every CheckUndefinedGlobals run of this instance.
        private ProbeWalkState _sharedProbeAnalysis;

        /// <summary>
        /// Data, Flows and Screen are cloned, so the evaluator works on copies rather than the
        /// caller's instances, and null ones are replaced by empty instances. Screens and Timers
        /// are kept by reference.
        /// </summary>
        public ScriptValidator(bool uiProject, DataInfo data, FlowInfoCollection flows, ScreenInfo screen, ScreenInfoCollection screens, TimerScriptInfoCollection timers, IList<string> scripts)
        {
            UIProject = uiProject;
            Data = data?.Clone() as DataInfo ?? new DataInfo();
            Flows = flows?.Clone() as FlowInfoCollection ?? new FlowInfoCollection();
            Screen = screen?.Clone() as ScreenInfo ?? new ScreenInfo();
            Screens = screens;
            Scripts = scripts ?? new List<string>();
            Timers = timers;
            Logs = new Logs();

            ResetLineNumberAdjustment();
        }

        /// <summary>
        /// Sets both offsets for the next validation only. Every TryValidate variant resets them in
        /// its finally block, so call this before each call that needs them.
        /// </summary>
        public void SetLineNumberAdjustment(int normal, int error)
        {
            LineNumberAdjustment = normal;
            LineNumberAdjustmentError = error;
        }

        public void ResetLineNumberAdjustment()
        {
            LineNumberAdjustment = 1;
            LineNumberAdjustmentError = 0;
        }

        /// <summary>
        /// Common path for plain and parameterized scripts: it creates a fresh evaluator, runs the
        /// static check with argumentName exempt, then evaluates. Static findings do not stop
        /// evaluation. If evaluation throws, the exception message is returned and the static error
        /// still stays in Logs. Otherwise any rise in the error count since evaluator creation
        /// fails the call with the static summary as the message.
        /// </summary>
        public bool TryValidate(string script, out string errorMessage, bool returnNeeded = false, Type returnType = null, string argumentName = null, object argument = null, string id = null)
        {
            try
            {
                var evaluator = CreateEvaluator();
                // Counted after CreateEvaluator has cleared Logs, so the baseline covers only
                // entries logged after the clear.
                var errorsBefore = CountErrors(Logs);

                // Static analysis (see CheckUndefinedGlobals); the argument is bound at call time, so it is exempt.
                CheckUndefinedGlobals(script, evaluator, argumentName);

                // A null script is evaluated as an empty string; returnNeeded and returnType are
                // passed on for the evaluator to enforce a return value.
                evaluator.Eval(script ?? string.Empty, returnNeeded, returnType, argumentName, argument, id);

                // Any new error entry, whether from the static check or logged during evaluation,
                // fails the validation.
                if (CountErrors(Logs) - errorsBefore > 0)
                {
                    errorMessage = _lastStaticErrorSummary;
                    return false;
                }

                errorMessage = null;
                return true;
            }
            catch (Exception e)
            {
                // A thrown exception is turned into a message and a line number (-1 when none can
                // be read), which is both logged as an error and returned.
                errorMessage = CreateErrorMessage(e, out var lineNumber);
                Logs.AddError(errorMessage, lineNumber);
                return false;
            }
            finally
            {
                // Restores the default offsets whether validation passed, failed or threw.
                ResetLineNumberAdjustment();
            }
        }

        /// <summary>
        /// Validates a function script, returns what it evaluated to, and checks that value against
        /// the declared return type.
        /// </summary>
        public bool TryValidateFunctionScript(string script, FunctionScriptInfo functionScript, out string errorMessage, out object returnValue)
        {
            try
            {
                // Throws inside the try, so a null functionScript ends as a logged error and false
                // rather than an escaping exception.
                functionScript.ThrowIfNull(nameof(functionScript));

                // A return value is demanded only for String, Number and Boolean return types; any
                // other type evaluates without one and always passes the type check.
                bool returnNeeded = functionScript.ReturnType == FunctionScriptParameterType.String || functionScript.ReturnType == FunctionScriptParameterType.Number || functionScript.ReturnType == FunctionScriptParameterType.Boolean;
                Type returnType = returnNeeded ? functionScript.ReturnType switch
                {
                    FunctionScriptParameterType.String => typeof(string),
                    FunctionScriptParameterType.Number => typeof(double),
                    FunctionScriptParameterType.Boolean => typeof(bool),
                    _ => null
                } : null;

                var evaluator = CreateEvaluator();
                var errorsBefore = CountErrors(Logs);

                // Static analysis (see CheckUndefinedGlobals)
                CheckUndefinedGlobals(script, evaluator);

                returnValue = evaluator.Eval(script ?? string.Empty, returnNeeded, returnType, null, null, null);

                bool valid = false;
                if (returnNeeded)
                {
                    if (functionScript.ReturnType == FunctionScriptParameterType.String)
                    {
                        // String accepts a missing value: null or an exact string passes.
                        if (returnValue == null || returnValue.GetType() == typeof(string)) { valid = true; }
                    }
                    else if (functionScript.ReturnType == FunctionScriptParameterType.Number)
                    {
                        // Number requires a non-null value whose runtime type is exactly double; a
                        // value boxed as int, for example, would fail.
                        if (returnValue != null && returnValue.GetType() == typeof(double)) { valid = true; }
                    }
                    else if (functionScript.ReturnType == FunctionScriptParameterType.Boolean)
                    {
                        if (returnValue != null && returnValue.GetType() == typeof(bool)) { valid = true; }
                    }
                }
                else { valid = true; }

                if (!valid)
                {
                    // Thrown so the catch builds, logs and returns the message like any other
                    // failure; returnValue is then null.
                    throw new MessageException($"The return value is not a {functionScript.ReturnType}.");
                }

                if (CountErrors(Logs) - errorsBefore > 0)
                {
                    errorMessage = _lastStaticErrorSummary;
                    return false;
                }

                errorMessage = null;
                return true;
            }
            catch (Exception e)
            {
                errorMessage = CreateErrorMessage(e, out var lineNumber);
                returnValue = null;

                Logs.AddError(errorMessage, lineNumber);
                return false;
            }
            finally
            {
                ResetLineNumberAdjustment();
            }
        }

        /// <summary>
        /// Activation scripts take no argument and no id, so they use the plain path.
        /// </summary>
        public bool TryValidateActivationScript(string script, out string errorMessage)
        {
            return TryValidate(script, out errorMessage);
        }

        public bool TryValidateEdgeRefreshedScript(string script, IScriptEventArgs argument, out string errorMessage)
        {
            return TryValidateRefreshedScript(script, argument, "RefreshedEdgeScript", out errorMessage);
        }

        public bool TryValidateMqttRefreshedScript(string script, RefreshedMqttListElementInfoContext argument, out string errorMessage)
        {
            return TryValidateRefreshedScript(script, argument, "RefreshedMqttScript", out errorMessage);
        }

        public bool TryValidateOpcUaRefreshedScript(string script, IScriptEventArgs argument, out string errorMessage)
        {
            return TryValidateRefreshedScript(script, argument, "RefreshedOpcUaScript", out errorMessage);
        }

        /// <summary>
        /// The argument's own ArgName is the name under which the script sees it, and that name is
        /// exempt from the undefined-global check.
        /// </summary>
        public bool TryValidateRefreshedScript(string script, IScriptEventArgs argument, string id, out string errorMessage)
        {
            return TryValidateParameterizedScript(script, argument.ArgName, argument, id, out errorMessage);
        }

        public bool TryValidateTimerScript(string script, out string errorMessage)
        {
            // Timer scripts see a fresh TimerContext mock as the global timer.
            return TryValidateParameterizedScript(script, "timer", new TimerContext(), "TimerScript", out errorMessage);
        }

        public bool TryValidateAzureIoTHubMessageHandlerScript(string script, out string errorMessage)
        {
            // Each handler variant passes a new mock context under a fixed argument name and a
            // fixed id. The IoT Hub and Event Hub message handlers share the name message but use
            // different mocks.
            return TryValidateParameterizedScript(script, "message", new AzureIoTHubMessageContext(), "AzureIoTHubMessageHandlerScript", out errorMessage);
        }

        public bool TryValidateAzureEventHubMessageHandlerScript(string script, out string errorMessage)
        {
            return TryValidateParameterizedScript(script, "message", new AzureEventHubMessageContext(), "AzureEventHubMessageHandlerScript", out errorMessage);
        }

        public bool TryValidateAzureIoTHubDirectMethodHandlerScript(string script, out string errorMessage)
        {
            return TryValidateParameterizedScript(script, "payload", new AzureIoTHubDirectMethodContext(), "AzureIoTHubDirectMethodHandlerScript", out errorMessage);
        }

        public bool TryValidateMailMessageHandlerScript(string script, out string errorMessage)
        {
            return TryValidateParameterizedScript(script, "message", new MailMessageContext(), "MailMessageHandlerScript", out errorMessage);
        }

        public bool TryValidateOpcUAMessageHandlerScript(string script, out string errorMessage)
        {
            return TryValidateParameterizedScript(script, "message", new OpcUAMessageContext(), "OpcUAMessageHandlerScript", out errorMessage);
        }

        /// <summary>
        /// Dataflow steps use an evaluator overload that binds item, index and the step parameters
        /// and checks the result against returnType.
        /// </summary>
        public bool TryValidateDataflowAppliedStepScript(string script, ObjectElementUserData item, double index, IDictionary<string, object> parameters, DataElementInfoTypes? returnType, out string errorMessage)
        {
            try
            {
                var evaluator = CreateEvaluator();
                var errorsBefore = CountErrors(Logs);

                // Static analysis (see CheckUndefinedGlobals); `item`, `index` and the step parameters are
                // bound by the evaluator at run time, so they are exempt.
                var exemptNames = new List<string> { "item", "index" };
                if (parameters != null)
                {
                    exemptNames.AddRange(parameters.Keys);
                }
                CheckUndefinedGlobals(script, evaluator, exemptNames.ToArray());

                evaluator.Eval(script ?? string.Empty, item, index, parameters, returnType, "DataflowAppliedStepScript");

                if (CountErrors(Logs) - errorsBefore > 0)
                {
                    errorMessage = _lastStaticErrorSummary;
                    return false;
                }

                errorMessage = null;
                return true;
            }
            catch (Exception e)
            {
                errorMessage = CreateErrorMessage(e, out var lineNumber);
                Logs.AddError(errorMessage, lineNumber);
                return false;
            }
            finally
            {
                ResetLineNumberAdjustment();
            }
        }

        public bool TryValidateGlobalEventScript(string script, out string errorMessage)
        {
            // Without an argument, the global event script runs on the plain path with its id; the
            // overload below binds the argument as e.
            return TryValidate(script, out errorMessage, id: "GlobalEventScript");
        }

        public bool TryValidateGlobalEventScript(string script, object argument, out string errorMessage)
        {
            return TryValidateParameterizedScript(script, "e", argument, "GlobalEventScript", out errorMessage);
        }

        public bool TryValidateParameterizedScript(string script, string argumentName, object argument, string id, out string errorMessage)
        {
            return TryValidate(script, out errorMessage, argumentName: argumentName, argument: argument, id: id);
        }

        /// <summary>
        /// Creates the control and event-args mocks from their types with parameterless
        /// construction, then delegates. A failure to construct either is logged and returned like
        /// a script error.
        /// </summary>
        public bool TryValidateEventScript(string script, Type controlMockType, Type eventArgsMockType, out string errorMessage)
        {
            try
            {
                var controlMock = Activator.CreateInstance(controlMockType);
                var eventArgsMock = Activator.CreateInstance(eventArgsMockType);

                return TryValidateEventScript(script, controlMock, eventArgsMock, out errorMessage);
            }
            catch (Exception e)
            {
                errorMessage = CreateErrorMessage(e, out var lineNumber);
                Logs.AddError(errorMessage, lineNumber);
                return false;
            }
            finally
            {
                ResetLineNumberAdjustment();
            }
        }

        /// <summary>
        /// Same as above, except the event-args mock is supplied as an instance and only the
        /// control mock is constructed.
        /// </summary>
        public bool TryValidateEventScript(string script, Type controlMockType, object eventArgsMock, out string errorMessage)
        {
            try
            {
                var controlMock = Activator.CreateInstance(controlMockType);
                return TryValidateEventScript(script, controlMock, eventArgsMock, out errorMessage);
            }
            catch (Exception e)
            {
                errorMessage = CreateErrorMessage(e, out var lineNumber);
                Logs.AddError(errorMessage, lineNumber);
                return false;
            }
            finally
            {
                ResetLineNumberAdjustment();
            }
        }

        public bool TryValidateEventScript(string script, object controlMock, object eventArgsMock, out string errorMessage)
        {
            try
            {
                var evaluator = CreateEvaluator();
                var errorsBefore = CountErrors(Logs);

                // Static analysis (see CheckUndefinedGlobals); the event handler parameters are exempt.
                CheckUndefinedGlobals(script, evaluator, "sender", "e", "this");

                // Binds the control and event-args mocks through the event overload of Eval, with
                // the id EventScript.
                evaluator.Eval(script ?? string.Empty, controlMock, eventArgsMock, "EventScript");

                if (CountErrors(Logs) - errorsBefore > 0)
                {
                    errorMessage = _lastStaticErrorSummary;
                    return false;
                }

                errorMessage = null;
                return true;
            }
            catch (Exception e)
            {
                errorMessage = CreateErrorMessage(e, out var lineNumber);
                Logs.AddError(errorMessage, lineNumber);
                return false;
            }
            finally
            {
                ResetLineNumberAdjustment();
            }
        }

        /// <summary>
        /// Resource scripts are run with DoString instead of Eval, so no return value or argument
        /// is involved.
        /// </summary>
        public bool TryValidateResourceScript(string script, out string errorMessage)
        {
            try
            {
                var evaluator = CreateEvaluator();
                var errorsBefore = CountErrors(Logs);

                // Static analysis (see CheckUndefinedGlobals)
                CheckUndefinedGlobals(script, evaluator);

                evaluator.DoString(script);

                if (CountErrors(Logs) - errorsBefore > 0)
                {
                    errorMessage = _lastStaticErrorSummary;
                    return false;
                }

                errorMessage = null;
                return true;
            }
            catch (Exception e)
            {
                errorMessage = CreateErrorMessage(e, out var lineNumber);
                Logs.AddError(errorMessage, lineNumber);
                return false;
            }
            finally
            {
                ResetLineNumberAdjustment();
            }
        }

        /// <summary>
        /// Builds a new evaluator per validation so state from an earlier script does not carry
        /// over. The globals registered in the Initialize callback are what the static check later
        /// treats as defined names.
        /// </summary>
        public ScriptEvaluator CreateEvaluator()
        {
            try
            {
                var evaluator = new ScriptEvaluator()
                    .Initialize(interpreter =>
                    {
                        // Each known mock type is exposed under its key as a static user-data
                        // object.
                        KnownTypes.KnownMockTypes.ForEach(kvp => interpreter.AddToGlobals(kvp.Key, UserData.CreateStatic(kvp.Value)));

                        // Log calls land in DebugPrint, which receives the execution context and
                        // attaches a source line.
                        interpreter.AddToGlobals("Log", (Action<ScriptExecutionContext, string>)DebugPrint);
                        interpreter.AddToGlobals("Data", new MainUserData(Data));
                        interpreter.AddToGlobals("Flows", new FlowCollectionUserData(Flows ?? new FlowInfoCollection()));
                        // ReloadFlows gets its own wrapper over the same Flows collection as the
                        // Flows global.
                        interpreter.AddToGlobals("ReloadFlows", new FlowCollectionUserData(Flows ?? new FlowInfoCollection()));
                        // Screen, Screens and Timers exist only in UI projects. In other projects,
                        // reads of them are reported as undefined globals unless a script assigns
                        // them.
                        if (UIProject)
                        {
                            var screenUserData = new ScreenUserData(Screen);
                            screenUserData.ViewItemColumns = ViewItemColumns;
                            interpreter.AddToGlobals("Screen", screenUserData);

                            interpreter.AddToGlobals("Screens", new ScreenListUserData(Screens, ViewItemColumns));
                            interpreter.AddToGlobals("Timers", new TimerCollectionUserData(Timers));
                        }
                    });

                // Shared scripts are added after initialization, in list order.
                Scripts.ForEach(script => evaluator.AddScript(script));

                // Clearing here discards anything logged while the evaluator was set up, so later
                // error counts start from the validation run.
                Logs.Clear();
                return evaluator;
            }
            catch (Exception e)
            {
                // Any setup failure is rethrown wrapped with the original message; the callers'
                // catch then reports it as the validation error.
                throw new System.InvalidOperationException($"Unable to create script evaluator. ({e.Message})", e);
            }
        }

        /// <summary>
        /// Counts entries at Error level; the validation methods compare counts before and after a
        /// run rather than checking for any error at all.
        /// </summary>
        private static int CountErrors(Logs logs)
        {
            var count = 0;
            foreach (LogEntry entry in logs)
            {
                if (entry.Level == LogLevel.Error)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Detects reads of undefined globals and of invalid members of known globals in the given script,
        /// including reads in branches that the evaluation never reaches. The compiled bytecode of the script
        /// is walked for `_ENV` reads; names written by the script or the shared scripts, exempt names, Lua
        /// built-ins and names present in the evaluator's globals count as defined. Member reads of known
        /// global tables and user data objects are checked against their values. All offenses are logged
        /// together as one error.
        /// </summary>
        private void CheckUndefinedGlobals(string scriptText, ScriptEvaluator evaluator, params string[] exemptNames)
        {
            // Reset first, so an early return or a swallowed failure leaves no findings from an
            // earlier run.
            _lastStaticUndefinedGlobals = new List<string>();
            _lastStaticErrorSummary = null;

            // Blank scripts skip the analysis; the evaluator run still reports whatever they do.
            if (string.IsNullOrWhiteSpace(scriptText))
            {
                return;
            }

            // Null or empty exempt names are dropped; matching is case-sensitive.
            var exempt = new HashSet<string>(exemptNames?.Where(n => !string.IsNullOrEmpty(n)) ?? Enumerable.Empty<string>(), StringComparer.Ordinal);
            try
            {
                // The shared scripts are analysed once per validator instance.
                var sharedAnalysis = _sharedProbeAnalysis ?? (_sharedProbeAnalysis = AnalyzeSharedScripts());

                // A separate bare Script is used, so compiling here neither runs the code nor
                // touches the evaluator's globals.
                var probe = new Script();
                // Loaded before the script, this records where the code of the next load begins,
                // so the walk can start there.
                var probeEntryPoint = GetBaselineEntry(probe);
                DynValue compiled;
                try
                {
                    // LoadString only compiles; the result wraps the closure whose entry point
                    // marks the script's first instruction.
                    compiled = probe.LoadString(scriptText, null, null);
                }
                catch
                {
                    // Compile failures are reported by the real evaluator run.
                    return;
                }

                var probeClosure = compiled?.Function;
                if (probeClosure == null)
                {
                    return;
                }
                var probeEntry = GetEntryPoint(probeClosure);
                var probeCode = GetCompiledCode(probeClosure);
                // A missing code list or an unreadable entry point means the bytecode cannot be
                // located, so the analysis stops without reporting.
                if (probeCode == null || probeEntry < 0)
                {
                    return;
                }

                var probeScript = new ProbeWalkState();
                // Writes and literals are collected from the baseline onward, reads only from the
                // script's own entry point.
                WalkCompiledCode(probeCode, probeEntryPoint, probeEntry, probeScript);

                var scriptSets = probeScript.SetGlobals;

                // Members and literals from the shared scripts count as known for this script;
                // member names compare case-sensitively here, literals case-insensitively.
                var combinedMembers = new HashSet<string>(probeScript.DefinedMembers, StringComparer.Ordinal);
                combinedMembers.UnionWith(sharedAnalysis.DefinedMembers);
                var combinedLiterals = new HashSet<string>(probeScript.LiteralStrings, StringComparer.OrdinalIgnoreCase);
                combinedLiterals.UnionWith(sharedAnalysis.LiteralStrings);

                var hasDynamicMemberWrite = probeScript.HasDynamicMemberWrite || sharedAnalysis.HasDynamicMemberWrite;
                var hasUnprovenAddOrUpdateMember = probeScript.HasUnprovenElementCreation || sharedAnalysis.HasUnprovenElementCreation;

                // Reads come from the validated script alone; the shared analysis records none
                // because it is walked with readFrom set to int.MaxValue.
                var combinedReads = probeScript.ReadGlobals;
                var combinedMemberReads = probeScript.MemberReads;

                // Detected by name only: any read of these globals anywhere in the script counts,
                // whether or not it is ever called.
                var hasPCall = combinedReads.Any(r => r.Item1 == "pcall" || r.Item1 == "xpcall" || r.Item1 == "trycatch" || r.Item1 == "trycatchfn");

                var globalsTable = evaluator?.Interpreter?.Globals;

                // DistinctBy keeps the first read of each name, so each undefined global is
                // reported once, at the line where it is first read.
                var mergedReads = combinedReads.DistinctBy(r => r.Item1).ToList();

                var undefinedGlobals = new List<(string Name, int Line)>();
                foreach (var read in mergedReads)
                {
                    var name = read.Item1;
                    var line = read.Item2;

                    // A name counts as defined if this script or the shared scripts write it, if
                    // it is exempt, or if it is a listed built-in. For example, a script that
                    // assigns count = 0 and later reads count never reports it.
                    if (scriptSets.Contains(name) || sharedAnalysis.SetGlobals.Contains(name) || exempt.Contains(name) || IsLuaBuiltin(name))
                    {
                        continue;
                    }

                    // A global that exists in the evaluator's globals table is defined.
                    if (globalsTable != null)
                    {
                        // A name bound to nil still counts as undefined.
                        var entry = globalsTable.RawGet(name);
                        if (entry != null && entry.Type != DataType.Nil)
                        {
                            continue;
                        }
                    }

                    undefinedGlobals.Add((name, line));
                }

                // Used below to skip member checks on globals already reported, so a single
                // misspelt global yields one entry.
                var undefinedNames = new HashSet<string>(undefinedGlobals.Select(u => u.Name), StringComparer.Ordinal);

                // Stays 0 while findings are collected; it is set just before the report is
                // formatted, which is when AdjustLine reads it.
                int lineShift = 0;
                int AdjustLine(int line)
                {
                    if (lineShift <= 0 || line <= lineShift)
                    {
                        return line;
                    }

                    return line - lineShift;
                }

                var interpreter = evaluator?.Interpreter;
                var memberLevelErrors = new List<(string Path, int Line, string Reason)>();

                // Member reads are only checked when no member is written under a computed name and no
                // protected call could hide the error.
                if (globalsTable != null && !hasDynamicMemberWrite && !hasPCall)
                {
                    // Member names are matched without regard to case from here on.
                    var definedMembersIgnoreCase = new HashSet<string>(combinedMembers, StringComparer.OrdinalIgnoreCase);

                    // A member name is known if some walked code writes it or uses it as a string
                    // literal, in its own spelling or its Camelify form. Known names are never
                    // reported as missing.
                    bool IsKnownMemberName(string name)
                    {
                        return definedMembersIgnoreCase.Contains(name)
                            || definedMembersIgnoreCase.Contains(DescriptorHelpers.Camelify(name))
                            || combinedLiterals.Contains(name)
                            || combinedLiterals.Contains(DescriptorHelpers.Camelify(name));
                    }

                    // Each global.member path is reported once, with the line of its first read.
                    var reportedPaths = new HashSet<string>(StringComparer.Ordinal);
                    foreach (var memberRead in combinedMemberReads)
                    {
                        var globalName = memberRead.Global;
                        var firstMemberName = memberRead.FirstMember;
                        var secondMemberName = memberRead.SecondMember;
                        var firstLine = memberRead.FirstLine;
                        var secondLine = memberRead.SecondLine;

                        // The values of globals the script assigns itself, of ones already
                        // reported and of exempt ones are not in the evaluator's table, so their
                        // members are not checked.
                        if (scriptSets.Contains(globalName) || undefinedNames.Contains(globalName) || exempt.Contains(globalName))
                        {
                            continue;
                        }

                        var globalValue = globalsTable.RawGet(globalName);
                        // A null lookup leaves nothing to check against, so the read is skipped.
                        if (globalValue == null)
                        {
                            continue;
                        }

                        // Plain tables are checked by a raw lookup of the first member only.
                        // Tables with a metatable are skipped, since a metamethod could supply the
                        // member.
                        if (globalValue.Type == DataType.Table)
                        {
                            if (!IsKnownMemberName(firstMemberName))
                            {
                                var table = globalValue.Table;
                                if (table.MetaTable == null)
                                {
                                    var memberValue = table.RawGet(firstMemberName);
                                    // Reported only when the raw value is absent or nil and the
                                    // path has not been reported already.
                                    if ((memberValue == null || memberValue.Type == DataType.Nil) && reportedPaths.Add(globalName + "." + firstMemberName))
                                    {
                                        memberLevelErrors.Add((globalName + "." + firstMemberName, firstLine, "member does not exist"));
                                    }
                                }
                            }
                        }
                        else if (interpreter != null && !hasUnprovenAddOrUpdateMember && globalValue.Type == DataType.UserData)
                        {
                            // Of user data globals, only those wrapping MainUserData are checked,
                            // such as the Data global created in CreateEvaluator. This branch is
                            // off when element creation under unknown names was detected.
                            var mainData = globalValue.UserData?.Object as MainUserData;
                            if (mainData != null)
                            {
                                DynValue firstValue;
                                try
                                {
                                    // A throw from the lookup abandons this read only, and the
                                    // loop moves on to the next one.
                                    firstValue = mainData.Index(interpreter, DynValue.NewString(firstMemberName), true);
                                }
                                catch
                                {
                                    continue;
                                }

                                // A null result means the member was not found; the report is
                                // suppressed if the name is known from walked code.
                                if (firstValue == null)
                                {
                                    if (!IsKnownMemberName(firstMemberName) && reportedPaths.Add(globalName + "." + firstMemberName))
                                    {
                                        memberLevelErrors.Add((globalName + "." + firstMemberName, firstLine, "the field '" + firstMemberName + "' does not exist"));
                                    }
                                }
                                else if (!string.IsNullOrEmpty(secondMemberName) && !IsKnownMemberName(secondMemberName) && firstValue.Type == DataType.UserData)
                                {
                                    // The second member is looked up only when it is present, is
                                    // not a known name, and the first value wraps DynamicUserData.
                                    // For example, Data.Tank.Levl would be checked against the
                                    // fields of the Tank element.
                                    var dynamicData = firstValue.UserData?.Object as DynamicUserData;
                                    if (dynamicData != null)
                                    {
                                        DynValue secondValue;
                                        try
                                        {
                                            secondValue = dynamicData.Index(interpreter, DynValue.NewString(secondMemberName), true);
                                        }
                                        catch
                                        {
                                            continue;
                                        }

                                        if (secondValue == null && reportedPaths.Add($"{globalName}.{firstMemberName}.{secondMemberName}"))
                                        {
                                            memberLevelErrors.Add(($"{globalName}.{firstMemberName}.{secondMemberName}", secondLine, "the field '" + secondMemberName + "' does not exist"));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // With nothing to report, the summary stays null and Logs is untouched.
                if (undefinedGlobals.Count == 0 && memberLevelErrors.Count == 0)
                {
                    return;
                }

                // The shift is one less than LineNumberAdjustment, so the default of 1 reports raw
                // probe lines.
                lineShift = LineNumberAdjustment - 1;

                // Undefined globals come first, then member paths, each in detection order; the
                // same order is used for the quoted, comma-separated name list.
                _lastStaticUndefinedGlobals = undefinedGlobals.Select(u => u.Name).Concat(memberLevelErrors.Select(u => u.Path)).ToList();
                var nameList = string.Join(", ", _lastStaticUndefinedGlobals.Select(n => "'" + n + "'"));
                // The summary, for example Undefined global(s) (including in unreachable
                // branches): 'foo', 'bar'., is what the validation methods return when the error
                // count grows.
                _lastStaticErrorSummary = memberLevelErrors.Count > 0
                    ? "Undefined global(s) or invalid member(s) (including in unreachable branches): " + nameList + "."
                    : "Undefined global(s) (including in unreachable branches): " + nameList + ".";

                var lineList = new List<string>();
                foreach (var (name, line) in undefinedGlobals)
                {
                    lineList.Add($"  - '{name}' at line {AdjustLine(line)}");
                }
                foreach (var (path, line, reason) in memberLevelErrors)
                {
                    lineList.Add($"  - '{path}' at line {AdjustLine(line)} ({reason})");
                }

                var heading = memberLevelErrors.Count > 0 ? "Undefined global(s) or invalid member(s)" : "Undefined global(s)";
                // The whole report is logged as one error at the line of the first undefined
                // global, or of the first member error when there are no undefined globals.
                var errorLine = AdjustLine(undefinedGlobals.Count > 0 ? undefinedGlobals[0].Line : memberLevelErrors[0].Line);
                var errorText = $"{heading}: {nameList}{System.Environment.NewLine}{string.Join(System.Environment.NewLine, lineList)}";
                // Adding this entry raises the error count that the caller checks after
                // evaluation.
                Logs.AddError(errorText, errorLine);
            }
            catch
            {
                // Analysis failures do not mask the real evaluator's errors - let the real run report.
            }
        }

        // Loads the shared scripts into one probe script and walks their compiled bytecode, so that
        // globals and members they define count as defined for the validated script.
        private ProbeWalkState AnalyzeSharedScripts()
        {
            // Returned empty when no shared script compiles.
            var result = new ProbeWalkState();
            try
            {
                // All shared scripts are loaded into one probe Script, so their compiled code
                // follows the baseline in one code list.
                var probe = new Script();

                var sharedEntryPoint = GetBaselineEntry(probe);

                DynValue zalveLix = null;
                foreach (var script in Scripts)
                {
                    if (string.IsNullOrWhiteSpace(script))
                    {
                        continue;
                    }
                    try
                    {
                        // A failed load keeps the last successful result. Only the last closure is
                        // kept, and it serves only to reach the owner script's code list.
                        zalveLix = probe.LoadString(script, null, null) ?? zalveLix;
                    }
                    catch
                    {
                        // A shared script with a syntax error does not abort the analysis of the rest.
                    }
                }

                var setupClosure = zalveLix?.Function;
                if (setupClosure == null)
                {
                    return result;
                }

                var sharedCode = GetCompiledCode(setupClosure);
                if (sharedCode != null)
                {
                    // With readFrom at int.MaxValue, only writes, literals and the
                    // element-creation flag are collected; no reads are recorded.
                    WalkCompiledCode(sharedCode, sharedEntryPoint, int.MaxValue, result);
                }
            }
            catch
            {
                // Without a shared analysis, member reads are not checked.
                result.HasDynamicMemberWrite = true;
            }

            return result;
        }

        /// <summary>
        /// Loads a trivial chunk to find the code index where the next load will start. It returns
        /// 0 when that cannot be read, so the walk then starts at the beginning of the code list.
        /// </summary>
        private static int GetBaselineEntry(Script probe)
        {
            try
            {
                var baseline = probe.LoadString("return", null, null);
                var baselineClosure = baseline?.Function;
                var entry = baselineClosure != null ? GetEntryPoint(baselineClosure) : 0;
                return entry >= 0 ? entry : 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Reads the closure's public EntryPointByteCodeLocation through reflection; returns -1
        /// when the property is absent.
        /// </summary>
        private static int GetEntryPoint(Closure closure)
        {
            var prop = closure?.GetType().GetProperty("EntryPointByteCodeLocation", BindingFlags.Public | BindingFlags.Instance);
            return prop != null ? (int)prop.GetValue(closure) : -1;
        }

        /// <summary>
        /// Follows the owner script's main processor to its root chunk and returns its instruction
        /// list; returns null when any link in that chain cannot be found.
        /// </summary>
        private static IList GetCompiledCode(Closure closure)
        {
            var ownerScript = closure?.OwnerScript;
            var processor = ownerScript?.GetType().GetField("m_MainProcessor", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(ownerScript);
            var rootChunk = processor?.GetType().GetField("m_RootChunk", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(processor);
            return rootChunk?.GetType().GetField("Code", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(rootChunk) as IList;
        }

        private static string OpOf(object instr)
        {
            // The opcode name as a string, or null on any failure, which WalkCompiledCode treats
            // as an instruction to skip.
            try { return instr?.GetType().GetField("OpCode", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(instr)?.ToString(); }
            catch { return null; }
        }

        // True for every field-read opcode (Index and its variants), but not for IndexSet.
        private static bool IsIndexGet(string op) => op != null && op.StartsWith("Index", StringComparison.Ordinal) && !op.StartsWith("IndexSet", StringComparison.Ordinal);

        /// <summary>
        /// The string carried by the instruction's Value, such as an Index member name or a
        /// Literal; null when there is none or it cannot be read.
        /// </summary>
        private static string StringValueOf(object instr)
        {
            try
            {
                var valueField = instr?.GetType().GetField("Value", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(instr);
                return valueField?.GetType().GetProperty("String", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(valueField)?.ToString();
            }
            catch { return null; }
        }

        /// <summary>
        /// The name of the symbol an instruction refers to, used to recognise _ENV and named
        /// IndexSet targets; null on failure.
        /// </summary>
        private static string SymbolNameOf(object instr)
        {
            try
            {
                var symbolField = instr?.GetType().GetField("Symbol", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(instr);
                return symbolField?.GetType().GetField("i_Name", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(symbolField)?.ToString();
            }
            catch { return null; }
        }

        /// <summary>
        /// Makes one linear pass over code from index from to the end. Instructions are matched by
        /// opcode name and their immediate neighbours only, with no control-flow analysis, so
        /// unreachable branches are checked as well. Reads are recorded only at indices at or
        /// beyond readFrom.
        /// </summary>
        private static void WalkCompiledCode(IList code, int from, int readFrom, ProbeWalkState state)
        {
            for (int j = from; j < code.Count; j++)
            {
                var instr = code[j];
                if (instr is null) continue;
                var op = OpOf(instr);
                if (op == null) continue;

                // Literals are gathered regardless of readFrom.
                if (op == "Literal")
                {
                    var memberName = StringValueOf(instr);
                    if (!string.IsNullOrEmpty(memberName))
                    {
                        state.LiteralStrings.Add(memberName);
                    }
                }

                // AddOrUpdate / AddOrIgnore not followed by a literal may create elements with unknown names.
                if (IsIndexGet(op))
                {
                    var memberGetName = StringValueOf(instr);
                    // Matched case-insensitively; only the instruction right after the read is
                    // examined.
                    if (memberGetName != null && (memberGetName.Equals("addorupdate", StringComparison.OrdinalIgnoreCase) ||
                                                   memberGetName.Equals("addorignore", StringComparison.OrdinalIgnoreCase)))
                    {
                        var hasLiteralList = false;
                        if (j + 1 < code.Count)
                        {
                            var nextInstr = code[j + 1];
                            hasLiteralList = OpOf(nextInstr) == "Literal" && !string.IsNullOrEmpty(StringValueOf(nextInstr));
                        }
                        if (!hasLiteralList)
                        {
                            state.HasUnprovenElementCreation = true;
                        }
                    }
                }

                // Writes with a fixed name define a member; when the subject is `_ENV` they define a global.
                // Writes under a computed name to anything but `_ENV` are recorded as dynamic member writes.
                if (op.StartsWith("IndexSet", StringComparison.Ordinal))
                {
                    // The symbol name is used when present, otherwise the Value string.
                    var memberSetName = SymbolNameOf(instr) is { Length: > 0 } symbolName ? symbolName : StringValueOf(instr);
                    bool isEnvSubject = false;
                    // The j > from guard keeps the subject lookup inside the walked range, so the
                    // first walked instruction never counts as an _ENV write.
                    if (j > from)
                    {
                        var subject = code[j - 1];
                        var subjectOp = OpOf(subject);
                        if (subjectOp == "Local" || subjectOp == "Upvalue")
                        {
                            isEnvSubject = SymbolNameOf(subject) == "_ENV";
                        }
                    }
                    // A named write always defines a member, and an _ENV write also defines a
                    // global. A nameless write to _ENV is ignored.
                    if (!string.IsNullOrEmpty(memberSetName))
                    {
                        state.DefinedMembers.Add(memberSetName);
                        if (isEnvSubject)
                        {
                            state.SetGlobals.Add(memberSetName);
                        }
                    }
                    else if (!isEnvSubject)
                    {
                        state.HasDynamicMemberWrite = true;
                    }
                }

                // Global reads compile to [Local/Upvalue _ENV][Index "name"], optionally followed by up to two
                // further field reads for `_ENV.<name>.<first>` and `_ENV.<name>.<first>.<second>`.
                if (op == "Local" || op == "Upvalue")
                {
                    // Only the opcode Index directly after _ENV starts a global read; the member
                    // reads that follow may be any Index variant.
                    if (j >= readFrom && j + 1 < code.Count && SymbolNameOf(instr) == "_ENV")
                    {
                        var next = code[j + 1];
                        if (OpOf(next) == "Index")
                        {
                            var name = StringValueOf(next);
                            if (!string.IsNullOrEmpty(name))
                            {
                                var globalGetLine = ExtractSourceLine(next, ProbeFlags);
                                // Every read is recorded, duplicates included;
                                // CheckUndefinedGlobals deduplicates them by name.
                                state.ReadGlobals.Add((name, globalGetLine));

                                if (j + 2 < code.Count)
                                {
                                    var fourth = code[j + 2];
                                    if (IsIndexGet(OpOf(fourth)))
                                    {
                                        var firstMemberName = StringValueOf(fourth);
                                        if (!string.IsNullOrEmpty(firstMemberName))
                                        {
                                            // Without its own source line, the member read is placed on the line of the global read.
                                            var rootIndexLine = ExtractSourceLine(fourth, ProbeFlags);
                                            var firstLine = rootIndexLine >= 0 ? rootIndexLine : globalGetLine;
                                            string secondMemberName = null;
                                            // The second member falls back to the first member's
                                            // line when it has no line of its own.
                                            int secondLine = firstLine;
                                            if (j + 3 < code.Count)
                                            {
                                                var fifth = code[j + 3];
                                                if (IsIndexGet(OpOf(fifth)))
                                                {
                                                    secondMemberName = StringValueOf(fifth);
                                                    if (string.IsNullOrEmpty(secondMemberName))
                                                    {
                                                        secondMemberName = null;
                                                    }
                                                    else
                                                    {
                                                        var fifthLine = ExtractSourceLine(fifth, ProbeFlags);
                                                        if (fifthLine >= 0) secondLine = fifthLine;
                                                    }
                                                }
                                            }
                                            // The second member is null when only one level
                                            // follows, as in _ENV.Data.Foo.
                                            state.MemberReads.Add((name, firstMemberName, secondMemberName, firstLine, secondLine));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // Returns the source line of the instruction from its SourceCodeRef (property or field
        // `FromLine` or `From`); -1 if none can be read.
        private static int ExtractSourceLine(object instr, BindingFlags flags)
        {
            try
            {
                // Property names are tried before field names; a value that is not an int is
                // ignored and the next form is tried.
                var sourceRef = instr.GetType().GetField("SourceCodeRef", flags)?.GetValue(instr);
                if (sourceRef != null)
                {
                    var sProp = sourceRef.GetType().GetProperty("FromLine", flags) ?? sourceRef.GetType().GetProperty("From", flags);
                    if (sProp != null)
                    {
                        var value = sProp.GetValue(sourceRef);
                        if (value is int i) return i;
                    }
                    var sField = sourceRef.GetType().GetField("FromLine", flags) ?? sourceRef.GetType().GetField("From", flags);
                    if (sField != null)
                    {
                        var value = sField.GetValue(sourceRef);
                        if (value is int i) return i;
                    }
                }
            }
            catch { }
            return -1;
        }

        /// <summary>
        /// A fixed list of standard Lua names treated as defined; names outside it still pass when
        /// the evaluator's globals give them a non-nil value.
        /// </summary>
        private static bool IsLuaBuiltin(string name)
        {
            return name switch
            {
                "_G" or "os" or "io" or "_ENV" or "type" or "next" or "math" or "_VERSION" or "tostring" or "tonumber" or
                "rawequal" or "print" or "pairs" or "pcall" or "error" or "table" or "bit32" or "ipairs" or "select" or
                "xpcall" or "assert" or "rawget" or "rawset" or "rawlen" or "unpack" or "string" or "setmetatable" or "getmetatable" or
                "require" or "coroutine" => true,
                _ => false
            };
        }

        /// <summary>
        /// Bound to the Log global, this finds where the Log call came from so it can attach a
        /// source line and append the call chain to the message. When that fails, the message is
        /// logged without a line. It is virtual, so subclasses can change how messages are
        /// recorded.
        /// </summary>
        public virtual void DebugPrint(ScriptExecutionContext executionContext, string message)
        {
            var printToLogs = true;

            try
            {
                // Takes the stack trace from the calling location; the processor and root chunk
                // give the code list whose instructions carry source references.
                var stackTrace = executionContext.GetCallingCoroutine().GetStackTrace(0, executionContext.CallingLocation);
                var processor = _processorField.GetValue(executionContext);
                var rootChunk = _rootChunkField.GetValue(processor);
                var code = rootChunk.GetType().GetField("Code", BindingFlags.Instance | BindingFlags.Public).GetValue(rootChunk);
                // The list indexer, used to fetch an instruction by bytecode address.
                var codeProperty = code.GetType().GetMethod("get_Item", new Type[] { typeof(int) });

                if (stackTrace != null && stackTrace.Length > 0)
                {
                    WatchItem callerCall = null;
                    var ancestors = new List<WatchItem>();

                    for (int i = 0; i < stackTrace.Length; i++)
                    {
                        var item = stackTrace[i];

                        if (item.Name != null)
                        {
                            // The DebugPrint frame marks the Log call. Every other named frame,
                            // except a wrapper frame chosen as caller, is collected in stack order
                            // as an ancestor.
                            if (item.Name.Equals("DebugPrint", StringComparison.OrdinalIgnoreCase))
                            {
                                var nextItem = stackTrace[i + 1];

                                // When Log is reached through the obdenix.log wrapper, that
                                // wrapper frame is used as the caller. Its own frame is not listed
                                // as an ancestor.
                                callerCall = nextItem.Name != null && nextItem.Name.Equals("obdenix.log", StringComparison.OrdinalIgnoreCase) ? nextItem : item;
                                // When the wrapper was chosen, its frame is skipped so it does not
                                // also become an ancestor.
                                if (!ReferenceEquals(callerCall, item))
                                {
                                    // Skip obdenix.log intro.
                                    i++;
                                }
                            }
                            else
                            {
                                ancestors.Add(item);
                            }
                        }
                    }

                    if (callerCall is not null)
                    {
                        // Determine line number of calling DebugPrint script.
                        var returnAddress = callerCall.RetAddress;
                        // When there are ancestors, the line is taken from the last collected
                        // ancestor's return address instead of the caller's.
                        if (ancestors.Count > 0)
                        {
                            returnAddress = ancestors[ancestors.Count - 1].RetAddress;
                        }
                        // The instruction just before a return address is the call itself, and its
                        // SourceCodeRef gives the line.
                        var instruction = codeProperty.Invoke(code, new object[] { returnAddress - 1 });
                        var fieldSr = instruction.GetType().GetField("SourceCodeRef", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(instruction);
                        var fromLine = (int)fieldSr.GetType().GetProperty("FromLine", BindingFlags.Instance | BindingFlags.Public).GetValue(fieldSr);
                        // A line of 0 or less leaves the message to the fallback below, which logs
                        // it without a line.
                        if (fromLine > 0)
                        {
                            // Complete message with stack trace.
                            message ??= string.Empty;
                            var item = callerCall;
                            foreach (var ancestorItem in ancestors)
                            {
                                instruction = codeProperty.Invoke(code, new object[] { item.RetAddress - 1 });
                                fieldSr = instruction.GetType().GetField("SourceCodeRef", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(instruction);
                                var fromLineTmp = (int)fieldSr.GetType().GetProperty("FromLine", BindingFlags.Instance | BindingFlags.Public).GetValue(fieldSr);
                                message += $"\nFunction {ancestorItem.Name}, Line {fromLineTmp - 1}";

                                item = ancestorItem;
                            }

                            lock (Logs)
                            {
                                Logs.Add(message, fromLine - LineNumberAdjustment);
                            }

                            // Success suppresses the fallback entry below.
                            printToLogs = false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures go to the application log rather than to Logs; the message itself still
                // reaches Logs below.
                LogHelper.Error("Could not determine caller stack to define line number in script.", e);
            }

            if (printToLogs)
            {
                lock (Logs)
                {
                    Logs.Add(message ?? string.Empty);
                }
            }
        }

        /// <summary>
        /// Runtime script errors with a decorated message are reduced to their text and a line
        /// number; any other exception yields its Message and line -1.
        /// </summary>
        private string CreateErrorMessage(Exception e, out int lineNumber)
        {
            lineNumber = -1;

            if (e is ScriptRuntimeException && !((ScriptRuntimeException)e).DoNotDecorateMessage && !((ScriptRuntimeException)e).DecoratedMessage.IsNullOrEmpty())
            {
                var msg = ((ScriptRuntimeException)e).DecoratedMessage;

                try
                {
                    var split = msg.Split(':');
                    if (e.Data["Script"] is string && split.Length == 3 && split[1].Length > 1 && split[1].StartsWith("(") && Int32.TryParse(split[1].Split(',')[0].TrimStart('('), out var lnr))
                    {
                        var txt = split[2];
                        // The field name is the text after the prefix, up to the next space. If
                        // there is no space, Substring throws and the text stays with only the
                        // prefix removed.
                        if (txt.StartsWith(" cannot access field "))
                        {
                            try
                            {
                                txt = txt.Replace(" cannot access field ", string.Empty);
                                var n = txt.IndexOf(" ");
                                var fieldName = txt.Substring(0, n);
                                txt = fieldName.Length > 0 ? $"The field '{fieldName}' does not exist." : $"The field does not exist.";
                            }
                            catch
                            {
                            }
                        }
                        else if (txt.StartsWith(" attempt to index a nil value"))
                        {
                            // Known runtime phrases are replaced by designer-oriented sentences;
                            // other texts pass through unchanged.
                            txt = "The name of the property, control or data element appears to be invalid, or an attempt is being made to address a list with an index that does not exist.";
                        }
                        else if (txt.StartsWith(" attempt to concatenate a userdata value"))
                        {
                            txt = "The string concatenate cannot be used with the object.";
                        }

                        lnr = lnr - (1 + LineNumberAdjustmentError);

                        // Trims the leading space left by the colon split.
                        msg = (txt ?? string.Empty).TrimStart();
                        lineNumber = lnr;
                    }
                }
                catch
                {
                }

                // If parsing fails, the full decorated message is returned and the line stays -1.
                return msg;
            }
            else
            {
                return e.Message;
            }
        }
    }
}
