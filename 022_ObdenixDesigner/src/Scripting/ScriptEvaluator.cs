/*
 * Hosts a MoonSharp Lua interpreter for designer scripts and runs code snippets against it. The
 * static constructor installs a lowercase registration policy and registers a fixed set of CLR
 * types. Each instance first runs the project's function scripts into its globals, then Initialize
 * adds modules, logging, runtime helpers and the static types. Every evaluation entry point
 * refuses to run until Initialize has completed. Snippets are wrapped as the body of an anonymous
 * Lua function whose parameters carry the caller's arguments, and all snippets share one
 * interpreter, so globals defined by any script stay visible to later ones.
 */
using MoonSharp.Interpreter;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting.Modules;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using System.Text;

namespace Obdenix.Designer.Scripting
{
    internal class ScriptEvaluator
    {
        /// <summary>
        /// Maps each CLR type exposed statically to scripts to its Lua global name; a null value
        /// means the type's own Name is used, so Random stays Random while System.Math becomes
        /// Math2.
        /// </summary>
        private static readonly Dictionary<Type, string> _knownTypes;
        static ScriptEvaluator()
        {
            _knownTypes = new Dictionary<Type, string>
            {
                { typeof(DateTime), null },
                { typeof(TimeSpan), null },
                { typeof(System.Math), "Math2" },
                { typeof(Random), null },
                { typeof(Convert), null },
                { typeof(VKeys), null },
                { typeof(VKeyModifiers), null },
                { typeof(OpcUADataTypes), null },
                { typeof(ListElementColumnInfoDataType), "ColumnType" },
                { typeof(ListElementColumnInfoSortOrders), "SortOrder" },
                { typeof(QueryListElementAppliedStepJoinInfoJoinTypes), "JoinType" },
            };

            // The policy must be set before the RegisterType calls below so that these types, and
            // any registered later, get the lowercase-dispatching descriptors.
            UserData.RegistrationPolicy = new ScriptRegistrationPolicy();
            _knownTypes.ForEach(kvp => UserData.RegisterType(kvp.Key));
        }

        protected bool Initialized { get; private set; }
        internal Script Interpreter { get; }

        public ScriptEvaluator()
        {
            // DefaultOptions is shared by every Script created afterwards; the empty handler
            // silences Lua print, while the Log global set up in InitializeInternal is the route
            // to the application log.
            Script.DefaultOptions.DebugPrint = s => { };
            this.Interpreter = new Script();

            // Function scripts run here, before Initialize, so their top-level code can't yet see
            // module globals; function bodies resolve globals only when called and may use them
            // then.
            var functionScripts = ObdenixProject.Package?.FunctionScripts?.GetExecutableScripts();

            if (functionScripts != null)
            {
                foreach (var functionScript in functionScripts)
                {
                    this.AddScript(functionScript);
                }
            }
        }

        public ScriptEvaluator Initialize() => this.Initialize(null);
        /// <summary>
        /// Runs once per instance: later calls return at once without invoking the callback. The
        /// callback runs after the built-in globals are added, so it can add to or replace them,
        /// and Initialized is set only if both finish without throwing.
        /// </summary>
        public ScriptEvaluator Initialize(Action<Script> initializeOperation)
        {
            if (this.Initialized) return this;

            InitializeInternal();

            initializeOperation?.Invoke(this.Interpreter);

            this.Initialized = true;

            return this;
        }


        protected virtual void InitializeInternal()
        {

            ModuleRegister.RegisterModuleType<ErrorHandlingModule>(this.Interpreter.Globals);
            ModuleRegister.RegisterModuleType<DateModule>(this.Interpreter.Globals);
            ModuleRegister.RegisterModuleType<StringModule>(this.Interpreter.Globals);
            ModuleRegister.RegisterModuleType<XqlModule>(this.Interpreter.Globals);
            ModuleRegister.RegisterModuleType<SapModule>(this.Interpreter.Globals);
            ModuleRegister.RegisterModuleType<SqlModule>(this.Interpreter.Globals);
            ModuleRegister.RegisterModuleType<OdbcModule>(this.Interpreter.Globals);
            ModuleRegister.RegisterModuleType<OracleModule>(this.Interpreter.Globals);
            ModuleRegister.RegisterModuleType<ConnectionsModule>(this.Interpreter.Globals);
            ModuleRegister.RegisterModuleType<ConversionModule>(this.Interpreter.Globals);
            ModuleRegister.RegisterModuleType<JsonModule>(this.Interpreter.Globals);
            ModuleRegister.RegisterModuleType<HttpModule>(this.Interpreter.Globals);
            ModuleRegister.RegisterModuleType<FunctionModule>(this.Interpreter.Globals);
            ModuleRegister.RegisterModuleType<MailModule>(this.Interpreter.Globals);
            ModuleRegister.RegisterModuleType<ScriptTimerModule>(this.Interpreter.Globals);
            ModuleRegister.RegisterModuleType<TypeConversionModule>(this.Interpreter.Globals);
            ModuleRegister.RegisterModuleType<SystemModule>(this.Interpreter.Globals);
            ModuleRegister.RegisterModuleType<ObdenixHubModule>(this.Interpreter.Globals);
            ModuleRegister.RegisterModuleType<FileModule>(this.Interpreter.Globals);

            // Log forwards to DebugPrint, which drops null messages and writes the rest to the log
            // as info.
            this.Interpreter.AddToGlobals("Log", (Action<string>)this.DebugPrint);
            this.Interpreter.AddToGlobals("Runtime", new RuntimeElementUserData());
            this.Interpreter.AddToGlobals("Brushes", new BrushesUserData());

            // Publishes each known type as a static userdata global, e.g.
            // ListElementColumnInfoSortOrders becomes SortOrder and DateTime stays DateTime.
            _knownTypes.ForEach(kvp => this.Interpreter.AddToGlobals(kvp.Value ?? kvp.Key.Name, UserData.CreateStatic(kvp.Key)));
        }

        public virtual void AddScript(string script)
        {
            if (!script.IsNullOrWhiteSpace())
            {
                // Try to execute the script to add a new global script task that can be used from other scripts.
                try
                {
                    // Errors are swallowed so one broken function script doesn't stop the rest
                    // from loading; statements that ran before the error may still have defined
                    // globals.
                    this.Interpreter.DoString(script);
                }
                catch
                {
                    // Noop
                }
            }
        }

        public virtual void DebugPrint(string message)
        {
            if (message != null)
            {
                LogHelper.Info(message);
            }
        }

        /// <summary>
        /// Forces returnNeeded so the result is converted to typeof(T) before the cast.
        /// </summary>
        public virtual T Eval<T>(string script, string id = null) => (T)this.Eval(script, true, typeof(T), id: id);

        public virtual object Eval(string script, bool returnNeeded = false, Type returnType = null, string argumentName = null, object argument = null, string id = null)
        {
            if (!this.Initialized) throw new ScriptRuntimeException(ResourcesHelper.GetValue("_General_TheEvaluatorIsNotInitialized_BeforeCallingTheMethod_The_Init"));

            // For script "return x * 2" and argumentName "x" this yields function(x), the script
            // on its own line, then end; without a name the function takes no parameters.
            var fullScript = $"function({argumentName ?? string.Empty})\n{script ?? string.Empty}\nend";

            try
            {
                var closure = this.Interpreter.LoadFunction(fullScript, null, id).Function;
                // The argument is passed, wrapped as userdata, only when a parameter name was
                // given; with no name any argument is ignored.
                var result = argumentName.IsNullOrEmpty()
                    ? closure.Call()
                    : closure.Call(UserData.Create(argument));

                if (returnNeeded)
                {
                    if (result.Type == DataType.Void) return null;

                    // Only string, number, boolean and userdata results are accepted; an explicit
                    // nil or a table raises instead of returning null.
                    if (result.Type != DataType.String && result.Type != DataType.Number && result.Type != DataType.Boolean && result.Type != DataType.UserData) throw new ScriptRuntimeException(ResourcesHelper.GetValue("_General_NothingReturnedOrReturnTypeIsNotValid_"));

                    return returnType == null
                        ? result.ToObject()
                        : result.ToObject(returnType);

                }
                else return null;
            }
            catch (ScriptRuntimeException ex)
            {
                // Attaches the wrapped source so callers can show which generated function failed,
                // then rethrows keeping the original stack.
                ex.Data.Add("Script", fullScript);

                throw;
            }
        }

        public virtual object Eval(Closure function)
        {
            if (!this.Initialized) throw new ScriptRuntimeException(ResourcesHelper.GetValue("_General_TheEvaluatorIsNotInitialized_BeforeCallingTheMethod_The_Init"));

            // The closure's result is discarded; this overload always returns null.
            function.Call();

            return null;
        }

        public virtual object Eval(string script, object controlMock, object eventArgsMock, string id = null)
        {
            if (!this.Initialized) throw new ScriptRuntimeException(ResourcesHelper.GetValue("_General_TheEvaluatorIsNotInitialized_BeforeCallingTheMethod_The_Init"));

            // The control mock is bound to both sender and this, so snippets may use either name;
            // the result is converted without a target type.
            var fullScript = $"function(sender, e, this)\n{script ?? string.Empty}\nend";

            try
            {
                var result = this.Interpreter.LoadFunction(fullScript, null, id).Function.Call(new object[] { controlMock, eventArgsMock, controlMock });

                return result.ToObject();
            }
            catch (ScriptRuntimeException ex)
            {
                ex.Data.Add("Script", fullScript);

                throw;
            }
        }

        public virtual object Eval(string script, ObjectElementUserData item, double index, IDictionary<string, object> parameters, DataElementInfoTypes? returnType, string id)
        {
            if (!this.Initialized) throw new ScriptRuntimeException(ResourcesHelper.GetValue("_General_TheEvaluatorIsNotInitialized_BeforeCallingTheMethod_The_Init"));

            StringBuilder parameterNames = new StringBuilder();
            if (parameters != null && parameters.Count > 0)
            {
                // The index 0 is the item value - more parameter must follow....
                parameterNames.Append(", ");

                foreach (var expressionName in parameters.Keys)
                {
                    parameterNames.Append(expressionName).Append(", ");
                }
            }

            // With keys a and b the builder holds ", a, b, ", trimmed to ", a, b", giving
            // function(item, index, a, b); with no parameters the header is just function(item,
            // index).
            var fullScript = $"function(item, index{parameterNames.ToString().TrimEnd(new char[] { ',', ' ' })})\n{script ?? string.Empty}\nend";

            try
            {
                var closure = this.Interpreter.LoadFunction(fullScript, null, id ?? "EvalScript").Function;
                // Values must enumerate in the same order as Keys above so each value lands on its
                // named parameter.
                var arguments = parameters?.Values.ToArray() ?? Array.Empty<object>();

                // call with "item" and "index" and additional named values...
                var result = closure.Call(new object[] { item, index }.Concat(arguments).ToArray());

                if (returnType.HasValue)
                {
                    // If no result is expected - error will be returned...
                    if (result.Type == DataType.Void) throw new ScriptRuntimeException($"Nothing returned by the script, result should be of type '{returnType.Value}'.");
                    // Unlike the other overloads, a void result fails here, and the Lua type must
                    // match the expected one exactly, with no coercion such as number to string.
                    if (result.Type != returnType.Value.ToDataType()) throw new ScriptRuntimeException($"Return type is not valid, result should be of type '{returnType.Value}'.");

                    return result.ToObject(returnType.Value.ToType());
                }
                else
                {
                    return null;
                }
            }
            catch (ScriptRuntimeException ex)
            {
                ex.Data.Add("Script", fullScript);
                throw;
            }

        }

        public virtual object EvalFunction(string script, string functionName, bool returnNeeded = false, Type returnType = null, params object[] arguments)
        {
            if (!this.Initialized) throw new ScriptRuntimeException(ResourcesHelper.GetValue("_General_TheEvaluatorIsNotInitialized_BeforeCallingTheMethod_The_Init"));

            try
            {
                // Running the script defines the function as a global in the shared interpreter,
                // where it stays after this call; it is then looked up by name and called with the
                // given arguments.
                this.Interpreter.DoString(script);
                if (!(this.Interpreter.Globals[functionName] is Closure closure)) throw new ScriptRuntimeException(ResourcesHelper.GetValue("ScriptEvaluator_TheRequestedFunction_0_DoesNotExist_", functionName));

                DynValue result = closure.Call(arguments ?? Array.Empty<object>());

                if (returnNeeded)
                {
                    // Removed a check for "void" because some functions might not return any value. So we need to handle this and return NULL instead.
                    if (result.Type == DataType.Void) return null;
                    if (result.Type != DataType.String && result.Type != DataType.Number && result.Type != DataType.Boolean && result.Type != DataType.UserData) throw new ScriptRuntimeException(ResourcesHelper.GetValue("_General_NothingReturnedOrReturnTypeIsNotValid_"));
                    return returnType == null
                        ? result.ToObject()
                        : result.ToObject(returnType);
                }

                return null;
            }
            catch (ScriptRuntimeException ex)
            {
                ex.Data.Add("Script", script);

                throw;
            }
        }

        public virtual void DoString(string script)
        {
            if (!this.Initialized) throw new ScriptRuntimeException(ResourcesHelper.GetValue("_General_TheEvaluatorIsNotInitialized_BeforeCallingTheMethod_The_Init"));

            try
            {
                // A null script runs as an empty chunk, which does nothing.
                this.Interpreter.DoString(script ?? string.Empty);
            }
            catch (ScriptRuntimeException ex)
            {
                ex.Data.Add("Script", script ?? string.Empty);

                throw;
            }
        }
    }
}
