/*
 * Pairs a template name with the rules that select it, and writes both as the name, a '#', then
 * the rules' '~'-joined text. A null name or null rule list is written as empty text. The
 * constructor starts with an empty rule list.
 */
using System.Diagnostics;
using System.Text;

namespace Obdenix.Designer.Controls;

[DebuggerDisplay("{TemplateName}, {Rules.Count}")]
internal class ObdenixTemplateSelectorBlock
{
    public ObdenixTemplateSelectorBlock()
    {
        this.Rules = new ObdenixTemplateSelectorRuleCollection();
    }

    public string TemplateName { get; set; }
    public ObdenixTemplateSelectorRuleCollection Rules { get; set; }

    public string ToStringRepresentation()
    {
        var sb = new StringBuilder();
        sb.Append(TemplateName ?? string.Empty).Append("#");
        sb.Append(Rules?.ToStringRepresentation() ?? string.Empty);
        return sb.ToString();
    }
}
