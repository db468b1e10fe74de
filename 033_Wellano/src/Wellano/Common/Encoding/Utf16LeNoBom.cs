using System.Text;

namespace Wellano.Common.Encoding
{
    /// <summary>
    /// Represents a UTF-16 encoding (little endian) of Unicode characters without the BOM.
    /// </summary>
    internal sealed class Utf16LeNoBom : UnicodeEncoding
    {
        /// <summary>
        /// The first false selects little-endian and the second omits the byte-order mark from
        /// GetPreamble.
        /// </summary>
        private Utf16LeNoBom() : base(false, false) { }

        /// <summary>
        /// Gets a singleton instance of the <see cref="Utf16LeNoBom"/> class.
        /// </summary>
        public static Utf16LeNoBom Instance { get; } = new Utf16LeNoBom();

        /// <summary>
        /// Gets the human-readable description of the current encoding.
        /// </summary>
        public override string EncodingName => "UTF-16 LE without BOM";
        /// <summary>
        /// Gets the name registered with the Internet Assigned Numbers Authority (IANA) for the current encoding.
        /// </summary>
        public override string WebName => "utf-16LE";
    }
}
