/*
 * Groups a rule set name, the rules to test and the actions to apply when they all hold, and
 * writes them as name#rules#actions for the block collection's text format.
 */
using System.Diagnostics;
using System.Text;

namespace Obdenix.Designer.Controls
    {
    [DebuggerDisplay("{RuleSetName}, {Rules.Count}")]
    public class ObdenixRuleChangerDataBlock
        {
        public string RuleSetName { get; set; }

        public ObdenixRuleChangerDataCollection Rules { get; set; }

        public ObdenixRuleChangerDataActionCollection Actions { get; set; }

        /// <summary>
        /// Starts with a placeholder name and empty lists, so a new block can be written at once;
        /// the writer below also turns null lists set later into empty sections.
        /// </summary>
        public ObdenixRuleChangerDataBlock()
            {
            RuleSetName = "RuleSet";
            Rules = new ObdenixRuleChangerDataCollection();
            Actions = new ObdenixRuleChangerDataActionCollection();
            }

        public string ToStringRepresentation()
            {
            StringBuilder builder = new StringBuilder();
            builder.Append(RuleSetName ?? string.Empty).Append("#");
            builder.Append(Rules?.ToStringRepresentation() ?? string.Empty).Append("#");
            builder.Append(Actions?.ToStringRepresentation() ?? string.Empty);
            return builder.ToString();
            }
        }
    }
