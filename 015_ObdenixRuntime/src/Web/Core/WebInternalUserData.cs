using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Runtime.Scripting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Obdenix.Runtime.Web.Core
{
    /// <summary>
    /// Internal userdata object exposed to Lua page scripts as the global `__internal`. Provides host helpers
    /// (function parameter validation, flow triggers, <c>__with_finally__</c>) and arbitrary named values.
    /// Unknown members are stored per-Script, so values assigned in one Script are not visible in another.
    /// </summary>
    /// <remarks>
    /// Lifetime: keys are Script references held by a ConditionalWeakTable; a new Script gets a fresh dict and a
    /// collected Script frees its entries.
    /// </remarks>
    internal sealed class WebInternalUserData : DynamicUserData<Func<FunctionScriptCollection>>
    {
        /// <summary>
        /// Members assigned onto this userdata, kept per Script.
        /// </summary>
        private readonly ConditionalWeakTable<Script, System.Collections.Generic.Dictionary<string, DynValue>> _scriptMembers = new ConditionalWeakTable<Script, System.Collections.Generic.Dictionary<string, DynValue>>();

        public WebInternalUserData(Func<FunctionScriptCollection> functionScripts)
            : base(functionScripts)
        {
        }

        [MoonSharpVisible(true)]
        public void __CheckFuncParams__(string functionName, params object[] values)
        {
            // A null factory or a null result from it means there is nothing to check, and the
            // call returns quietly.
            var functionScripts = this.Value?.Invoke();
            var function = functionScripts?[functionName];
            if (function == null)
                return;

            // Parameters are matched by position, so their declared order decides which value
            // lands under which name.
            var parameterNames = function.Parameters.Select(p => p.ParameterName).ToList();
            var parameterMap = new System.Collections.Generic.Dictionary<string, object>();
            foreach (var name in parameterNames)
                parameterMap[name] = null;

            // Missing trailing values stay null in the map, and extra values beyond the parameter
            // count are dropped.
            var count = values?.Length ?? 0;
            for (int i = 0; i < count && i < parameterNames.Count; i++)
                parameterMap[parameterNames[i]] = values[i];

            if (!function.CheckFunctionParameters(parameterMap, out var reason))
                throw new MessageException($"{reason} [Function={functionName}]") { ShowMessageOnly = true };
        }

        [MoonSharpVisible(true)]
        public void __CheckFlowTriggers__(string functionName)
        {
            RuntimeApplication.Current?.FlowManager?.StartFlowsTriggeredByFunction(functionName);
        }

        /// <summary>
        /// Runs a body closure and guarantees that the finalizer closure runs exactly once afterwards, whether the body
        /// completes normally or raises an error. Errors propagate.
        /// </summary>
        [MoonSharpVisible(true)]
        public DynValue __With_Finally__(Closure body, Closure finalizer)
        {
            // With no body the finalizer is not run at all.
            if (body == null) return DynValue.Nil;
            DynValue result;
            try
            {
                result = body.Call();
            }
            catch
            {
                // The bare rethrow keeps the original exception and its stack after the finalizer
                // has run.
                TryRunFinalizer(finalizer);
                throw;
            }
            TryRunFinalizer(finalizer);
            return result;
        }

        /// <summary>
        /// Per-Script storage for arbitrary Lua-assigned members (`__internal.foo = ...`).
        /// </summary>
        protected override bool TrySetIndexUnknown(Script script, object obj, string indexName, DynValue value)
        {
            if (script == null || indexName == null) return false;
            // GetOrCreateValue gives each Script its own dictionary; the lock covers concurrent
            // writes from the same Script.
            var dict = _scriptMembers.GetOrCreateValue(script);
            lock (dict) { dict[indexName] = value; }
            return true;
        }

        protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
        {
            // Returning null leaves the lookup to the base class, which treats the name as
            // unknown.
            if (script == null || indexName == null) return null;
            if (_scriptMembers.TryGetValue(script, out var dict))
            {
                lock (dict)
                {
                    if (dict.TryGetValue(indexName, out var value)) return value;
                }
            }
            return null;
        }

        private static void TryRunFinalizer(Closure finalizer)
        {
            try { finalizer?.Call(); } catch { /* finalizer must not mask the body's result/exception */ }
        }
    }
}
