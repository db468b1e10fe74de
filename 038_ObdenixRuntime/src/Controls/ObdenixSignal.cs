/*
 * Describes a signal indicator as a colour, a default type and a collection of rules, with a
 * compact string form joined by dollar signs.
 */
using Obdenix.Common.Logging;
using System.Linq;
using System.Text;
using System.Windows.Media;

namespace Obdenix.Runtime.Controls
{
    [System.Diagnostics.DebuggerDisplay("{Color}, {DefaultType}, Rules={Rules.Count}")]
    public class ObdenixSignal
    {
        public ObdenixSignalTypes DefaultType { get; set; }
        public ObdenixSignalRuleCollection Rules { get; set; }
        public string RulesText => $"{this.Rules?.Count ?? 0} rule(s) defined";

        public Color Color
        {
            get; 
            set;
        } = Colors.Green;

        public ObdenixSignal()
        {
            this.Rules = new ObdenixSignalRuleCollection();
        }

        /// <summary>
        /// Joins colour, default type and rules text with "$"; with the default colour Green, the
        /// first field is "#FF008000". A null Rules collection gives an empty last field.
        /// </summary>
        public string ToStringRepresentation()
        {
            var builder = new StringBuilder();

            builder.Append(this.Color.ToString()).Append("$");
            builder.Append(this.DefaultType.ToString()).Append("$");
            builder.Append(this.Rules?.ToStringRepresentation() ?? string.Empty);

            return builder.ToString();
        }
    }
}
