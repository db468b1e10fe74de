/*
 * Wraps a MoonSharp script as a sandboxed Lua interpreter, several of which the interpreter
 * manager keeps in a pool. The constructor drops the loading, os-system, io and debug modules,
 * registers the application's module types into the globals, and fills the gaps left in os and io
 * with stubs. AddScript and AddScriptAsync run a script once per id and record where its chunk
 * landed in the source list, so GetScript can return its text later. LoadFunction compiles
 * function bodies into a cache keyed by their code. The manager reads the Semaphore's counts when
 * it chooses an interpreter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Obdenix.Common.Logging;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Debugging;

namespace Obdenix.Runtime.Scripting
{
    public class Interpreter : Script
	{
        /// <summary>
        /// Maps a script id to the source index its chunk got, taken from SourceCodeCount just
        /// before loading; with two chunks already loaded, the next id maps to 2.
        /// </summary>
        private readonly Dictionary<string, int> _iDSourceMap;
        /// <summary>
        /// Admits one holder at a time; AddScriptAsync takes it itself, and other callers are
        /// expected to take it around their own use.
        /// </summary>
        public InterpreterSemaphoreSlim Semaphore { get; } = new InterpreterSemaphoreSlim(1,1);
        /// <summary>
        /// Keyed by script code rather than id, so two ids with the same code share one compiled
        /// function, named after whichever id compiled it first.
        /// </summary>
        private readonly Dictionary<string, DynValue> _loadedFunctions = new Dictionary<string, DynValue>();

		/// <summary>
		/// The mask removes the four listed module groups from the complete preset before any
		/// module type is registered.
		/// </summary>
		public Interpreter() : base(CoreModules.Preset_Complete & ~(CoreModules.LoadMethods | CoreModules.OS_System | CoreModules.IO | CoreModules.Debug))
		{
            _iDSourceMap = new Dictionary<string, int>();

            ModuleRegister.RegisterModuleType<ErrorHandlingModule>(Globals);
            ModuleRegister.RegisterModuleType<DateModule>(Globals);
            ModuleRegister.RegisterModuleType<StringModule>(Globals);
            ModuleRegister.RegisterModuleType<XqlModule>(Globals);
            ModuleRegister.RegisterModuleType<SapModule>(Globals);
            ModuleRegister.RegisterModuleType<SqlModule>(Globals);
            ModuleRegister.RegisterModuleType<TypeConversionModule>(Globals);
            ModuleRegister.RegisterModuleType<OdbcModule>(Globals);
            ModuleRegister.RegisterModuleType<OracleModule>(Globals);
            ModuleRegister.RegisterModuleType<ConnectionsModule>(Globals);
            ModuleRegister.RegisterModuleType<ConversionModule>(Globals);
            ModuleRegister.RegisterModuleType<JsonModule>(Globals);
            ModuleRegister.RegisterModuleType<HttpModule>(Globals);
            ModuleRegister.RegisterModuleType<FunctionModule>(Globals);
            ModuleRegister.RegisterModuleType<MailModule>(Globals);
            ModuleRegister.RegisterModuleType<FileModule>(Globals);

            // Runs after the registrations, so it only fills names in os and io that are still nil
            // at that point.
            ExplainWhatTheSandboxLeftOut();
        }

        // Board scripts run without access to the operating system. The missing os and io functions are kept as
        // stubs that explain this, so a script author learns about it with the error message.
        private void ExplainWhatTheSandboxLeftOut()
        {
            Explain("os", "exit", "getenv", "remove", "rename", "setlocale", "tmpname");
            Explain("io", "close", "flush", "input", "lines", "open", "output", "popen", "read", "tmpfile", "type", "write");

            Table operatingSystem = NamespaceTable("os");
            if (operatingSystem.Get("execute").IsNil())
            {
                // os.execute does not throw: every call returns 0, and the first one is logged as a warning.
                operatingSystem["execute"] = DynValue.NewCallback((context, args) =>
                {
                    string command = args.Count > 0 ? args[0].CastToString() : string.Empty;
                    // HashSet.Add returns false for a key already present, so only the first call
                    // on this interpreter logs; each interpreter keeps its own set.
                    if (_reportedSandboxCalls.Add("os.execute"))
                        Log.Warning($"os.execute does nothing: board scripts run without access to the operating system. The call was '{command}'.");
                    return DynValue.NewNumber(0);
                });
            }
        }

        private void Explain(string moduleName, params string[] functionNames)
        {
            Table module = NamespaceTable(moduleName);

            foreach (string functionName in functionNames)
            {
                // A name that already holds a value keeps it; only missing functions get a stub.
                if (!module.Get(functionName).IsNil())
                    continue;

                string reason = $"{moduleName}.{functionName} is not available: board scripts run without access to the operating system, so there are no processes, no files and no environment variables. Of the os functions only time, date, clock and difftime remain.";
                // The ScriptRuntimeException reaches the script as a Lua error carrying the
                // reason, which names the exact function called.
                module[functionName] = DynValue.NewCallback((context, args) => throw new ScriptRuntimeException(reason));
            }
        }

        // Reported only once, otherwise a polling script would fill the log with the same line every few seconds.
        private readonly HashSet<string> _reportedSandboxCalls = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns the global table under that name, or creates and registers an empty one when the
        /// global is nil or not a table, so the stubs always have a table to go into.
        /// </summary>
        private Table NamespaceTable(string moduleName)
        {
            if (Globals.Get(moduleName).Type == DataType.Table)
                return Globals.Get(moduleName).Table;

            var table = new Table(this);
            Globals[moduleName] = table;
            return table;
        }

        /// <summary>
        /// Compiles each distinct code text once; later calls with the same code return the cached
        /// function even if scriptId differs.
        /// </summary>
        public DynValue LoadFunction(string scriptId, string scriptCode)
        {
            if (!_loadedFunctions.TryGetValue(scriptCode, out var dynValue))
            {
                dynValue = base.LoadFunction(scriptCode, null, scriptId);
                _loadedFunctions.Add(scriptCode, dynValue);
            }

            return dynValue;
        }

        public DynValue GetFunction(string scriptId)
        {
            // Resolves the code through the manager's singleton, so a holder must be registered
            // for scriptId before this is called.
            ScriptHolder scriptHolder = InterpreterManager.Instance.GetScriptHolder(scriptId);
            _loadedFunctions.TryGetValue(scriptHolder.ScriptCode, out var r);
            return r ?? LoadFunction(scriptId, scriptHolder.ScriptCode);
        }

        public virtual void AddScript(string id, string scriptCode)
        {
            // Only the first call per id loads and runs the code; a later call with the same id
            // but new code does nothing until RemoveScript forgets the id.
            if (!_iDSourceMap.ContainsKey(id))
            {
                // Recorded before LoadString, because SourceCodeCount is the index the chunk about
                // to be loaded will take.
                _iDSourceMap.Add(id, SourceCodeCount);

                var dynamicValue = LoadString(scriptCode, null, id);
                // Calling the chunk runs its top-level statements, so globals it defines exist
                // here afterwards; errors propagate to the caller.
                Call(dynamicValue);
            }
        }

        public virtual async Task AddScriptAsync(string id, string scriptCode, bool showError)
        {
            if (!_iDSourceMap.ContainsKey(id))
            {
                // The id is recorded before waiting on the semaphore, so a concurrent call for the
                // same id returns at once instead of loading the code twice.
                _iDSourceMap.Add(id, SourceCodeCount);

                await Semaphore.WaitAsync().ConfigureAwait(false);

                try
                {
                    var dynamicValue = LoadString(scriptCode, null, id);
                    Call(dynamicValue);
                }
                catch (Exception ex)
                {
                    // Failures are swallowed either way; showError only decides whether one is
                    // logged.
                    if (showError)
                    {
                        Log.Error(ex, $"Could not add script {id}.");
                    }
                }
                finally
                {
                    Semaphore.Release();
                }
            }
        }

        public virtual bool IsScriptDefined(string id)
        {
            return !id.IsNullOrWhiteSpace() && _iDSourceMap.ContainsKey(id);
        }

        public virtual string GetScript(string id)
        {
            if (IsScriptDefined(id))
            {
                SourceCode sc = GetSourceCode(_iDSourceMap[id]);

                // The name check confirms that the chunk at the stored index is the one loaded
                // under this id, ignoring case; otherwise null is returned.
                if (sc != null && sc.Name.Equals(id, StringComparison.OrdinalIgnoreCase))
                {
                    return sc.Code;
                }
            }

            return null;
        }

        public void RemoveScript(string id)
        {
            // Only the id mapping is dropped; nothing else in this interpreter is undone, and
            // AddScript with the same id will run the code again.
            _iDSourceMap.Remove(id);
        }
    }
}
