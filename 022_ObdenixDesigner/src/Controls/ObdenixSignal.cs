/*
 * Describes a signal by a color, a default type and a list of rules, and writes them as
 * color$type$rules, with the color in the Color struct's own text form and the type as its enum
 * name.
 */
using Obdenix.Designer.Core;
using System.Diagnostics;
using System.Text;
using System.Windows.Media;

namespace Obdenix.Designer.Controls
    {
    [DebuggerDisplay("{Color}, {DefaultType}, Rules={Rules.Count}")]
    class ObdenixSignal : NotifyableObject
        {
        public Color Color { get; set; } = Colors.Green;

        public ObdenixSignalTypes DefaultType { get; set; }        

        public ObdenixSignalRuleCollection Rules { get; set; }

        public string RulesText
            {
            get
                {
                // Shows "0 rule(s) defined" when Rules is null instead of throwing.
                return $"{Rules?.Count ?? 0} rule(s) defined";
                }
            }

        public ObdenixSignal()
            {
            Rules = new ObdenixSignalRuleCollection();
            }

        public string ToStringRepresentation()
            {
            StringBuilder builder = new StringBuilder();
            builder.Append(Color.ToString()).Append("$");
            builder.Append(DefaultType.ToString()).Append("$");
            builder.Append(Rules?.ToStringRepresentation() ?? string.Empty);
            return builder.ToString();
            }
        }
    }
