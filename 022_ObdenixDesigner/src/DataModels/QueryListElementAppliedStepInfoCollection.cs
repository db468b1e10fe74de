/*
 * Ordered list of applied steps that can clone itself step by step and turn its enabled steps into
 * one script block. ToScriptCode wraps the step lines in query.beginEdit(context) and
 * query.endEdit(). It can stop at a given step, including or excluding it, to build the script up
 * to that point in the list.
 */
using Obdenix.Designer.Core;
using System.Linq;
using System.Text;

namespace Obdenix.Designer.DataModels
{
    internal class QueryListElementAppliedStepInfoCollection : InfoObjectCollection<QueryListElementAppliedStepInfo>
    {
        /// <summary>
        /// Each step is cloned through its own Clone, so the new collection holds copies, not the
        /// same step objects.
        /// </summary>
        protected override object CloneOverride()
        {
            var result = new QueryListElementAppliedStepInfoCollection();

            foreach (var item in this)
            {
                result.Add(item.Clone() as QueryListElementAppliedStepInfo);
            }

            return result;
        }

        public void AddParameters(QueryListElementVariableInfoCollection variables)
        {
            variables.ThrowIfNull(nameof(variables));

            if (Count > 0)
            {
                foreach (var appliedStep in this)
                {
                    appliedStep.AddParameters(variables);
                }
            }
        }

        /// <summary>
        /// Example: steps A, B (disabled), C, D with untilAppliedStep C give A only when exclusive,
        /// and A then C when inclusive. A disabled untilAppliedStep is filtered out before the
        /// comparison, so every enabled step is written. An empty collection returns an empty
        /// string with no begin/end lines.
        /// </summary>
        public string ToScriptCode(QueryListElementVariableInfoCollection variables, QueryListElementAppliedStepInfo untilAppliedStep = null, bool excludeUntilAppliedStep = false)
        {
            variables.ThrowIfNull(nameof(variables));

            StringBuilder code = new StringBuilder();

            if (Count > 0)
            {
                code.AppendLine("query.beginEdit(context)");

                foreach (var appliedStep in this.Where(s => s.IsEnabled))
                {
                    if (appliedStep == untilAppliedStep && excludeUntilAppliedStep)
                    {
                        break;
                    }

                    appliedStep.ToScriptCode(variables, code);

                    if (appliedStep == untilAppliedStep)
                    {
                        break;
                    }
                }

                code.AppendLine("query.endEdit()");
            }

            return code.ToString();
        }
    }
}
