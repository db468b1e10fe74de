/*
 * Lists filter operators for hub data, each carrying a System.ComponentModel Description with its
 * symbol or phrase, such as "<=" for LE or "Contains" for Contains.
 */
using System.ComponentModel;

namespace Obdenix.Runtime
{
    public enum ObdenixHubDataFilterChangerOperators
    {
        [Description("==")]
        EQ,
        [Description("<")]
        LT,
        [Description("<=")]
        LE,
        [Description(">=")]
        GE,
        [Description(">")]
        GT,
        [Description("!=")]
        NE,
        [Description("Start with")]
        StartWith,
        [Description("Ends with")]
        EndsWith,
        [Description("Contains")]
        Contains,
    }
}
