using System.Text;

namespace Wellano.Common.Encoding
{
    /// <summary>
    /// Represents a UTF-8 encoding of Unicode characters without the preamble.
    /// </summary>
    internal sealed class Utf8NoPreamble : UTF8Encoding
    {
        /// <summary>
        /// The false argument leaves the UTF-8 byte-order mark out of GetPreamble.
        /// </summary>
        private Utf8NoPreamble() : base(false) { }

        /// <summary>
        /// Gets a singleton instance of the <see cref="Utf8NoPreamble"/> class.
        /// </summary>
        public static Utf8NoPreamble Instance { get; } = new Utf8NoPreamble();

        /// <summary>
        /// Gets the human-readable description of the current encoding.
        /// </summary>
        public override string EncodingName => "UTF-8 without preamble";
    }
}
