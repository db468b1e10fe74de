/*
 * Keeps a pool of Lua interpreters that all hold the same globals, functions and scripts, plus one
 * main interpreter outside the pool. The constructor fills the pool with one interpreter per
 * processor and publishes itself as Instance, which interpreters use to look up script holders.
 * Each load or removal is recorded here and applied to every pooled interpreter and to the main
 * one. AddInterpreterAsync replays these records in the order globals, functions, async scripts,
 * scripts, so a new interpreter catches up. Script holders carry the data variables a script reads
 * or modifies, and scripts modifying the same name share one semaphore, taken through
 * WaitScriptSemaphoresAsync.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obdenix.Common;
using Obdenix.Common.Logging;
using MoonSharp.Interpreter;

namespace Obdenix.Runtime.Scripting
{
    public sealed class InterpreterManager
    {
        /// <summary>
        /// Null means a plain Interpreter; any other type must derive from Interpreter and have a
        /// public parameterless constructor, or CreateInterpreter throws.
        /// </summary>
        public static Type InterpreterTypeToCreate { get; set; }
        public static InterpreterManager Instance { get; private set; }
        public Interpreter MainInterpreter { get; }
        internal Interpreter DebuggerInterpreter { get; private set; }
        public SemaphoreSlim SemaphoreAddInterpreter { get; } = new SemaphoreSlim(1,1);
        /// <summary>
        /// Serialises the choice only; it does not reserve the interpreter that is returned.
        /// </summary>
        public SemaphoreSlim SemaphoreGetInterpreter { get; } = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim _semaphoreWaitScriptSemaphores = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Enumerated in insertion order, so older interpreters come first when several are free.
        /// </summary>
        private readonly BlockingCollection<Interpreter> _interpreters;
        /// <summary>
        /// One interpreter per logical processor at start; AddInterpreterAsync adds more until the
        /// pool holds 32.
        /// </summary>
        private readonly int _interpretersMinCount = Environment.ProcessorCount;
        private readonly int _interpretersMaxCount = 32;
        /// <summary>
        /// Script id to holder; ids whose code and added line count match point to the same holder
        /// object.
        /// </summary>
        private readonly Dictionary<string, ScriptHolder> _scriptHolders = new Dictionary<string, ScriptHolder>();
        /// <summary>
        /// Every alias ever registered, copied onto each new interpreter.
        /// </summary>
        private readonly Dictionary<string, object> _globals = new Dictionary<string, object>();
        private readonly object _locker = new object();
        /// <summary>
        /// Variable analysis cached by code text, so every holder built from that code reuses the
        /// same Variable objects and the semaphores set on them.
        /// </summary>
        private readonly Dictionary<string, List<Variable>> _scriptVariables = new Dictionary<string, List<Variable>>();
        /// <summary>
        /// One record per load method, keyed by id, so AddInterpreterAsync can replay each kind the
        /// same way it was first loaded.
        /// </summary>
        private readonly Dictionary<string, string> _functions = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _scriptsAsync = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _scripts = new Dictionary<string, string>();

        internal InterpreterManager()
        {
            _interpreters = new BlockingCollection<Interpreter>();
            // Instance is static, so a second manager would replace this one as the one
            // interpreters look up.
            Instance = this;

            for (var i = 0; i < _interpretersMinCount; i++)
            {
                _interpreters.Add(CreateInterpreter());
            }

            // The main interpreter is not in the pool, so pool selection never returns it, but
            // every load and removal also applies to it.
            MainInterpreter = CreateInterpreter();
            Script.WarmUp();
        }

        internal Interpreter CreateInterpreter()
        {
            return InterpreterTypeToCreate == null ? new Interpreter() : (Interpreter)Activator.CreateInstance(InterpreterTypeToCreate);
        }

        public void AddToGlobals(string name, object data)
        {
            // Lua globals are case-sensitive, so every value is also registered under its name with a lower
            // first letter and under its name in lower case.
            if (!name.IsNullOrEmpty())
            {
                var aliases = new List<string> { name };
                foreach (string alias in new[] { name.LowerFirstLetter(), name.ToLowerInvariant() })
                {
                    if (!aliases.Contains(alias))
                        aliases.Add(alias);
                }

                foreach (var alias in aliases)
                {
                    _globals[alias] = data;
                }
            }

            // All stored globals are pushed again, not only the new ones, so an empty name still
            // re-applies the existing set.
            foreach (var item in _globals)
            {
                foreach (var interpreter in _interpreters)
                {
                    interpreter.Globals[item.Key] = item.Value;
                }

                MainInterpreter.Globals[item.Key] = item.Value;
            }
        }

        public List<Variable> GetVariables(string scriptCode)
        {
            var variables = LuaScriptHelper.GetModifiedAndIndexingCustomVariables(scriptCode);
            var modifiableVariables = new List<Variable>();

            foreach (var variable in variables)
            {
                // Keeps the first entry of each name and action pair, so a name that is both
                // indexed and modified yields two entries.
                if (!modifiableVariables.Any(a => a.ActionType == variable.ActionType && a.Name == variable.Name))
                {
                    modifiableVariables.Add(variable);
                }
            }

            return modifiableVariables;
        }

        public void AddScriptHolder(string id, string scriptCode, int additionallyAddedScriptLinesCount)
        {
            lock (_locker)
            {
                // The analysis runs once per distinct code text.
                if (!_scriptVariables.TryGetValue(scriptCode, out var customVariables))
                {
                    customVariables = GetVariables(scriptCode);
                    _scriptVariables.Add(scriptCode, customVariables);
                }

                // An existing holder for the same code and line count is reused, so two ids with
                // identical code share one holder and its variables.
                var scriptHolder = _scriptHolders.FirstOrDefault(a => a.Value.ScriptCode == scriptCode && a.Value.AdditionallyAddedScriptlinesCount == additionallyAddedScriptLinesCount).Value
                                   ?? new ScriptHolder(scriptCode, customVariables, additionallyAddedScriptLinesCount);

                if (!_scriptHolders.ContainsKey(id))
                {
                    _scriptHolders.Add(id, scriptHolder);
                }
                else
                {
                    _scriptHolders[id] = scriptHolder;
                }

                // Example: script A assigns data.orders and script B calls data.orders.add(x);
                // both yield a Modifying variable named orders, so this loop gives them one shared
                // semaphore.
                foreach (var variable in scriptHolder.CustomVariables.Where(a => a.ActionType == VariableActionType.Modifying))
                {
                    var variablesModifyingTheSameVariable = _scriptHolders
                                                            .Where(a => a.Key != id)
                                                            .SelectMany(a => a.Value.CustomVariables)
                                                            .Where(a => a.ActionType == VariableActionType.Modifying && variable.Name == a.Name)
                                                            .ToList();

                    if (variablesModifyingTheSameVariable.Count > 0)
                    {
                        // A semaphore already in the group is reused, so scripts linked earlier
                        // stay on it; a new one is made only when none has one yet.
                        var internalVariable = variablesModifyingTheSameVariable.FirstOrDefault(a => a.Semaphore != null);
                        var usedSemaphore = internalVariable?.Semaphore ?? new SemaphoreSlim(1, 1);

                        variablesModifyingTheSameVariable.ForEach(a =>
                        {
                            a.Semaphore = usedSemaphore;
                        });

                        // The variable gets a semaphore only when another script modifies the same
                        // name; a name modified by one script alone keeps a null semaphore.
                        variable.Semaphore = usedSemaphore;
                    }
                }
            }
        }

        public ScriptHolder GetScriptHolder(string id)
        {
            _scriptHolders.TryGetValue(id, out var result);

            return result;
        }

        public List<SemaphoreSlim> GetScriptSemaphores(string id)
        {
            _scriptHolders.TryGetValue(id, out var scriptHolder);

            // Null, not an empty list, comes back both for an unknown id and for a script with no
            // shared modified variables, so callers must check for null.
            if (scriptHolder != null)
            {
                var semaphores = scriptHolder
                       .CustomVariables
                       .Where(a => a.ActionType == VariableActionType.Modifying && a.Semaphore != null)
                       .Select(a => a.Semaphore)
                       .ToList();

               if (semaphores.Count >0)
                {
                    return semaphores;
                }
            }

            return null;
        }

        /// <summary>
        /// Takes the semaphores one after another while holding one gate, so two callers never
        /// each hold one of them and wait for the other.
        /// </summary>
        public async Task WaitScriptSemaphoresAsync(List<SemaphoreSlim> semaphores)
        {
            // Each semaphore is awaited in list order while the gate is held; the gate is released
            // on return, but the semaphores stay taken until the caller releases them.
            await _semaphoreWaitScriptSemaphores.WaitAsync().ConfigureAwait(false);
            try
            {
                foreach (var semaphore in semaphores) await semaphore.WaitAsync().ConfigureAwait(false);
            }
            finally
            {
                _semaphoreWaitScriptSemaphores.Release();
            }
        }

        public async Task<Interpreter> GetAvailableInterpreterAsync()
        {
            try
            {
                await SemaphoreGetInterpreter.WaitAsync();
                // CurrentCount 1 means nobody holds the interpreter's semaphore; it is returned
                // without being taken, so two callers can receive the same interpreter.
                var availableInterpreter = _interpreters.FirstOrDefault(a=>a.Semaphore.CurrentCount==1);

                if (availableInterpreter == null)
                {
                    // When all are busy, the one with the fewest callers counted on its semaphore
                    // wins; counts 3, 1 and 2 pick the second.
                    var byWaitingCount = _interpreters.OrderBy(a => a.Semaphore.WaitingCount);

                    availableInterpreter = byWaitingCount.FirstOrDefault();
                }

                return availableInterpreter;
            }
            finally
            {
                SemaphoreGetInterpreter.Release();
            }
        }

        public async Task<Interpreter> AddInterpreterAsync()
        {
            try
            {
                await SemaphoreAddInterpreter.WaitAsync();

                // At the cap nothing is created and an existing interpreter is returned instead.
                if (_interpreters.Count >= _interpretersMaxCount)
                {
                    return await GetAvailableInterpreterAsync().ConfigureAwait(false); 
                }

                var interpreter = CreateInterpreter();

                // Globals are copied before any code runs, so the replayed functions and scripts
                // see the same globals as in the other interpreters.
                foreach (var item in _globals)
                {
                    interpreter.Globals[item.Key] = item.Value;
                }

                foreach (var function in _functions)
                {
                    interpreter.LoadFunction(function.Key, function.Value);
                }

                foreach (var function in _scriptsAsync)
                {
                    // Replayed with showError false, so a failing async script is not logged again
                    // for this interpreter.
                    await interpreter.AddScriptAsync(function.Key, function.Value, false);
                }

                foreach (var function in _scripts)
                {
                    // A script that throws here skips the Add below, so the new interpreter is
                    // dropped and the catch returns an existing one.
                    interpreter.AddScript(function.Key, function.Value);
                }

                _interpreters.Add(interpreter);
                Log.Verbose($"Lua interpreter added. Current number of interpreters: {_interpreters.Count}.");

                // The new interpreter sits last in the pool, so a free older interpreter is
                // returned ahead of it.
                return await GetAvailableInterpreterAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Verbose("Lua interpreter failed to add. Getting next available");
                return await GetAvailableInterpreterAsync().ConfigureAwait(false);
            }
            finally
            {
                SemaphoreAddInterpreter.Release();
            }
        }

        public void RemoveScript(string id)
        {
            lock (_locker)
            {
                // Records go first, so an interpreter added afterwards will not replay the script;
                // each interpreter then forgets the id.
                _scriptHolders.Remove(id);
                _functions.Remove(id);
                _scripts.Remove(id);
                _scriptsAsync.Remove(id);
            }

            _interpreters.ForEach(a => a.RemoveScript(id));
            MainInterpreter.RemoveScript(id);
        }

        public void LoadFunction(string id, string scriptCode, int additionallyAddedScriptlinesCount = 0)
        {
            AddScriptHolder(id, scriptCode, additionallyAddedScriptlinesCount);

            _functions[id] = scriptCode;

            // Compiles in every pooled interpreter and in the main one, so each holds its own
            // compiled copy.
            _interpreters.ForEach(a => a.LoadFunction(id, scriptCode));
            MainInterpreter.LoadFunction(id, scriptCode);
        }

        public void LoadScript(string id, string scriptCode, int additionallyAddedScriptlinesCount = 0)
        {
            AddScriptHolder(id, scriptCode, additionallyAddedScriptlinesCount);

            _scripts[id] = scriptCode;

            // The top-level code runs once in each interpreter, pool plus main, so a script with
            // side effects runs that many times.
            _interpreters.ForEach(a => a.AddScript(id, scriptCode));
            MainInterpreter.AddScript(id, scriptCode);
        }

        public async Task LoadScriptAsync(string id, string scriptCode, int additionallyAddedScriptlinesCount = 0)
        {
            AddScriptHolder(id, scriptCode, additionallyAddedScriptlinesCount);

            _scriptsAsync[id] = scriptCode;

            // Only the first interpreter logs a load error, so a broken script is reported once;
            // with an empty pool the main interpreter reports it.
            var showError = true;
            
            foreach (var interpreter in _interpreters)
            {
                await interpreter.AddScriptAsync(id, scriptCode, showError).ConfigureAwait(false);
                showError = false;
            }

            MainInterpreter.AddScriptAsync(id, scriptCode, showError).ConfigureAwait(false);
        }
    }
}
