using System.ComponentModel;

namespace Obdenix.Designer
{
    /// <summary>
    /// The comparisons a dataflow filter condition offers; the description is the text shown.
    /// </summary>
    public enum FilterChangerOperators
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
