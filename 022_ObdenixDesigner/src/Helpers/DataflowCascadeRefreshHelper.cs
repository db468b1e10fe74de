/*
 * Re-runs every Query-List element that depends on a changed element, whether directly or through
 * other queries. RefreshDescendantsOf collects that set from the package's query elements through
 * repeated IsDataElementUsed checks. TopologicalSort then orders the set so that dependencies run
 * first. RefreshInPlace evaluates each query's scripts against a clone of the package data. The
 * changed element itself is never re-run, and a failing query refresh does not stop the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Scripting;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// Keeps downstream Query-List preview caches in sync when one element
    /// is refreshed.
    /// </summary>
    internal static class DataflowCascadeRefreshHelper
    {
        /// <summary>
        /// Walk the Query-List graph starting at every element that
        /// transitively depends on <paramref name="changedElement"/> and
        /// run each in-place.
        /// </summary>
        public static void RefreshDescendantsOf(DataElementInfo? changedElement)
        {
            if (changedElement == null)
            {
                return;
            }

            var package = ObdenixProject.Package;
            if (package?.Data?.Elements == null)
            {
                return;
            }

            var allQueries = package.Data.Elements.OfType<QueryListElementInfo>().ToList();
            if (allQueries.Count == 0)
            {
                return;
            }

            // Directly dependent first, then transitively.
            var affected = new HashSet<QueryListElementInfo>();
            // The first pass gathers direct dependents, skipping the changed element even when it
            // is itself a query.
            foreach (var q in allQueries)
            {
                if (ReferenceEquals(q, changedElement))
                {
                    continue;
                }
                if (q.IsDataElementUsed(changedElement, false))
                {
                    affected.Add(q);
                }
            }

            bool grew;
            // Repeats until a full pass adds nothing. Example: with A changed, where B uses A and
            // C uses B, the first pass finds B, this loop adds C, and the next pass adds nothing
            // and ends.
            do
            {
                grew = false;
                foreach (var q in allQueries)
                {
                    if (affected.Contains(q) || ReferenceEquals(q, changedElement))
                    {
                        continue;
                    }
                    foreach (var dep in affected)
                    {
                        if (q.IsDataElementUsed(dep, false))
                        {
                            // The break right after Add is required because the inner loop
                            // enumerates affected, and continuing that enumeration after the set
                            // changes would throw.
                            affected.Add(q);
                            grew = true;
                            break;
                        }
                    }
                }
            } while (grew);

            if (affected.Count == 0)
            {
                return;
            }

            foreach (var query in TopologicalSort(affected))
            {
                RefreshInPlace(query);
            }
        }

        /// <summary>
        /// Re-run a single query in place. Failures are ignored.
        /// </summary>
        private static void RefreshInPlace(QueryListElementInfo query)
        {
            if (query == null)
            {
                return;
            }

            try
            {
                // Parameters are added before the scripts are built and before their final values
                // are read for the execution context.
                query.AddParameters();
                var (script, funcName, scriptsTillApplied) = query.CreateScriptsUntilAppliedStep(null, false);

                // Evaluation runs on a clone of the package data, exposed to scripts as the global
                // Data, so the interpreter does not receive the live package data object.
                var evalData = ObdenixProject.Package.Data.Clone() as DataInfo;
                var executionContext = new QueryListElementExecutionContext(
                    query.Name,
                    query.Parameters.GetFinalValues(null, true));

                var evaluator = new ScriptEvaluator().Initialize(interpreter =>
                {
                    interpreter.AddToGlobals("Data", new MainUserData(evalData));
                });
                var scripts = new List<string>();
                // Scripts up to the applied step are loaded into the evaluator before the query
                // function is evaluated.
                scripts.AddRange(scriptsTillApplied);
                scripts.ForEach(s => evaluator.AddScript(s));
                evaluator.EvalFunction(script, funcName, false, null,
                    new QueryListElementUserData(query),
                    executionContext);
            }
            catch
            {
                // A failed downstream refresh is ignored.
            }
        }

        /// <summary>
        /// Order queries so every element is refreshed after the elements
        /// it depends on. Residual cycles are appended as-is.
        /// </summary>
        private static List<QueryListElementInfo> TopologicalSort(HashSet<QueryListElementInfo> set)
        {
            var result = new List<QueryListElementInfo>(set.Count);
            var remaining = new HashSet<QueryListElementInfo>(set);

            while (remaining.Count > 0)
            {
                var readyThisPass = new List<QueryListElementInfo>();
                // Readiness is judged against the remaining set as it stood at the start of the
                // pass; removal waits until after this loop because remaining is being enumerated.
                // A candidate is ready when it uses no other remaining query. Example: if C uses
                // B, B is taken in the first pass and C in the second.
                foreach (var candidate in remaining)
                {
                    var blocked = false;
                    foreach (var other in remaining)
                    {
                        if (ReferenceEquals(other, candidate))
                        {
                            continue;
                        }
                        if (candidate.IsDataElementUsed(other, false))
                        {
                            blocked = true;
                            break;
                        }
                    }
                    if (!blocked)
                    {
                        readyThisPass.Add(candidate);
                    }
                }

                if (readyThisPass.Count == 0)
                {
                    // A cycle in the Query-List graph. Refresh remainder
                    // in arbitrary order rather than looping forever.
                    result.AddRange(remaining);
                    // For example, when B and C use each other, neither is ever ready, so both are
                    // appended in the set's enumeration order.
                    break;
                }

                foreach (var q in readyThisPass)
                {
                    result.Add(q);
                    remaining.Remove(q);
                }
            }

            return result;
        }
    }
}
