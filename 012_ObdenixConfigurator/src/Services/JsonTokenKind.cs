using System;

namespace Obdenix.Configurator.Services
{
    /// <summary>The semantic class of a JSON token; styling belongs to the view layer.</summary>
    public enum JsonTokenKind
    {
        /// <summary>
        /// Plain is the default value, 0, for a token kind that is never assigned.
        /// </summary>
        Plain,
        PropertyName,
        String,
        Number,
        Literal,
        Punctuation,
        Comment
    }
}
