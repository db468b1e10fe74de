/*
 * Connects runtime events, timers and controls to script code, and runs global event scripts. The
 * AddScriptFor methods build a descriptive function name from a format and its arguments and
 * register the script through ScriptHelper. Control events instead get a delegate from the current
 * RuntimeScriptEvaluator. EvalGlobalEventFuncAsync lets the MoonSharp debugger processor claim an
 * event first and otherwise calls the event's registered function.
 * UpdateOldReloadFlowExecutionUsedInScripts rewrites legacy reload-flow calls in the definition's
 * scripts into a data reload followed by a flow start.
 */
using System.Linq;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime
{
    internal static class RuntimeScriptHelper
    {
        public static System.Threading.Tasks.Task<string> AddScriptForGlobalEvent(string eventName, string script, bool addEventParameter)
        {
            // With addEventParameter set, the script function receives one parameter named e;
            // otherwise it takes none.
            var paramNames = addEventParameter ? new[] { "e" } : null;

            // The format and its arguments form the function name; for example, event "Start"
            // gives "Event: Start".
            return ScriptHelper.AddScriptAsync("Event: {0}", new[] { eventName }, paramNames, script, null);
        }

        public static System.Threading.Tasks.Task<string> AddScriptForGlobalTimer(string timerName, string script)
        {
            // Timer scripts receive the timer as a parameter named timer.
            return ScriptHelper.AddScriptAsync("Timer: {0}", new[] { timerName }, new[] { "timer" }, script, null);
        }

        public static string AddScriptForScreenActivation(string screenTitle, string script)
        {
            // Unlike the global variants, screen scripts are registered synchronously and return
            // their result string directly.
            return ScriptHelper.AddScript("Screen activation: {0}", new[] { screenTitle }, null, script, null);
        }

        public static string AddScriptForScreenTimer(string screenTitle, string timerName, string script)
        {
            return ScriptHelper.AddScript("Screen timer: {0} {1}", new[] { screenTitle, timerName }, new[] { "timer" }, script, null);
        }

        public static System.Delegate AddScriptForScreenControlEvent(string screenTitle, string controlTypeName, string controlName, string eventName, string script, System.Type eventHandlerType, object control)
        {
            var funcName = ScriptHelper.GetFuncName("Screen: {0} Control: {1} {2} {3}", new[] { screenTitle, controlTypeName, controlName, eventName });
            // The evaluator comes from the current runtime page. If there is no page, or the
            // evaluator is of another type, the method throws instead of returning null.
            var evaluator = RuntimePage.Current?.ViewerEngine?.ScriptEvaluator as RuntimeScriptEvaluator;

            if (evaluator != null)
            {
                return evaluator.CreateEventHandlerDelegate(funcName, script, eventHandlerType, control);
            }

            throw new System.InvalidProgramException("Script evaluator is not fo type RuntimeScriptEvaluator.");
        }

        public static System.Delegate AddScriptForScreenControlTemplateEvent(string screenTitle, string controlTypeName, string controlName, string templateName, string containerName, string eventName, string script, System.Type eventHandlerType, object control)
        {
            // Template events add the template and container names to the function name, so the
            // same event in different templates gets distinct names.
            var funcName = ScriptHelper.GetFuncName("Screen: {0} Control: {1} {2} Template: {3} Container: {4} Event: {5}", new[] { screenTitle, controlTypeName, controlName, templateName, containerName, eventName });
            var evaluator = RuntimePage.Current?.ViewerEngine?.ScriptEvaluator as RuntimeScriptEvaluator;

            if (evaluator != null)
            {
                return evaluator.CreateEventHandlerDelegate(funcName, script, eventHandlerType, control);
            }

            throw new System.InvalidProgramException("Script evaluator is not fo type RuntimeScriptEvaluator.");
        }

        public static System.Threading.Tasks.Task<bool> EvalGlobalEventFuncAsync(string globalEventName)
        {
            return RuntimeScriptHelper.EvalGlobalEventFuncAsync(globalEventName, null);
        }

        public static async System.Threading.Tasks.Task<bool> EvalGlobalEventFuncAsync(string globalEventName, IUserDataType userData)
        {
            var viewerEngine = RuntimePage.Current?.ViewerEngine;
            // If the debugger processor takes the event, it counts as handled and the script is
            // not run here.
            if (MoonsharpDebuggerProcessor.Current.CheckAndAttachToGlobalEvent(globalEventName, userData))
            {
                return true;
            }

            if (viewerEngine != null && viewerEngine.ScriptEvaluator != null)
            {
                // The method returns false when there is no engine, no evaluator or no event entry
                // with this name.
                var evt = viewerEngine.Obdenix?.Events?[globalEventName];
                if (evt != null)
                {
                    if (userData == null)
                    {
                        // ConfigureAwait(false) lets the rest of the method continue off the
                        // caller's context, and true is returned only after the script function
                        // finishes.
                        await ScriptHelper.EvalFuncAsync(evt.ScriptFuncName).ConfigureAwait(false);
                    }
                    else
                    {
                        await ScriptHelper.EvalFuncAsync(evt.ScriptFuncName, userData).ConfigureAwait(false);
                    }

                    return true;
                }
            }

            return false;
        }

        public static bool GlobalEventScriptDefined(string globalEventName)
        {
            var viewerEngine = RuntimePage.Current?.ViewerEngine;
            if (viewerEngine != null)
            {
                var evt = viewerEngine.Obdenix?.Events?[globalEventName];
                // An event counts as defined only when its script text is non-empty; whether a
                // function was registered for it is not checked.
                if (evt != null && !evt.Script.IsNullOrEmpty())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Updates the "old" reload flow execution within scripts: calls of the form "reloadflows.{flow}.load()"
        /// are replaced by "data.{trigger}.reloadandawait(); flows.{flow}.start()", where the trigger is the
        /// list trigger of the flow.
        /// </summary>
        public static void UpdateOldReloadFlowExecutionUsedInScripts(ref ObdenixDef visualization)
        {
            // Definitions that have no flows are left untouched.
            if (visualization != null && visualization.Flows.Count > 0)
            {
                var flows = visualization.Flows;
                // The callback returns null for a script that has nothing to rewrite.
                visualization.IterateScripts(script => TryReplaceOldReloadFlow(flows, script, out var newScript) ? newScript : null, true, true, true, true, true, true);
            }
        }

        private static bool TryReplaceOldReloadFlow(FlowCollection flows, string script, out string newScript)
        {
            if (script.IsNotNullOrWhiteSpace())
            {
                // Group 2 holds the flow name, which starts with a letter or underscore; matching
                // ignores case.
                var regex = new System.Text.RegularExpressions.Regex(@"(reloadflows).((_|[a-z]|[A-Z])(\w+)*).(load\(\))", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                var matches = regex.Matches(script);

                var updated = new System.Collections.Generic.List<string>();

                foreach(System.Text.RegularExpressions.Match match in matches)
                {
                    var flowName = default(string);
                    if (match.Groups.Count > 2)
                    {
                        var group = match.Groups[2]; // the group index starts with one!
                        if (group != null)
                        {
                            flowName = group.Value;
                        }
                    }

                    // a flow name has to be found within the reload-flow function.
                    if (flowName.IsNotNullOrWhiteSpace())
                    {
                        // The flow is looked up ignoring case, and the flow's own spelling of its
                        // name is used in the new call.
                        var flow = flows.FirstOrDefault(f => (f?.Name ?? string.Empty).Equals(flowName, System.StringComparison.OrdinalIgnoreCase));
                        // Each flow is rewritten only once, because string.Replace already changes
                        // every occurrence of that exact matched text.
                        if (flow != null  && !updated.Contains(flow.Name))
                        {
                            var listFlowTrigger = flow.Triggers.FirstOrDefault(t => t is ListFlowTrigger) as ListFlowTrigger;
                            // A flow without a list trigger is left unchanged.
                            if (listFlowTrigger != null)
                            {
                                // Take "ReloadFlows.MyFlow.Load()" with flow MyFlow and list
                                // trigger Items. The lowered text "reloadflows.myflow.load()"
                                // becomes "data.Items.reloadandawait(); flows.MyFlow.start()".
                                var oldReloadFlow = match.Value.ToLowerInvariant();

                                // update the script
                                var updatedReloadFlowAwaitScript = "data." + listFlowTrigger.Name + ".reloadandawait(); " + oldReloadFlow
                                    .Replace("reloadflows.", "flows.")
                                    .Replace(flowName.ToLowerInvariant(), flow.Name)
                                    .Replace("load()", "start()");

                                script = script.Replace(match.Value, updatedReloadFlowAwaitScript);

                                updated.Add(flow.Name);
                            }
                        }
                    }
                }

                // The method returns true only when at least one call was rewritten.
                if (updated.Count > 0)
                {
                    newScript = script;
                    return true;
                }
            }

            newScript = null;
            return false;
        }
    }
}
