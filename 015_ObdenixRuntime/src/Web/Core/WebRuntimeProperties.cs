using Obdenix.Runtime.Web.Management;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obdenix.Runtime.Web.Core
{
    /// <summary>
    /// Snapshot of the operator-supplied runtime properties, resolved through the host's reader when one is set and
    /// from the user environment otherwise, and re-resolved on every <see cref="RefreshAsync"/>.
    /// </summary>
    internal static class WebRuntimeProperties
    {
        private static readonly IReadOnlyDictionary<string, string> _empty =
            new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Host-side async source of the raw property string. Null when the environment read is the whole story.
        /// </summary>
        private static System.Func<Task<string>> _reader;

        public static void ReadThrough(System.Func<Task<string>> reader) => _reader = reader;

        /// <summary>
        /// Resolve the raw property string and decode it into <see cref="Values"/>.
        /// </summary>
        public static async Task RefreshAsync()
        {
            // A set reader always replaces the environment read; the variable is read from the
            // user scope, not the process scope.
            var raw = _reader != null
                ? await _reader().ConfigureAwait(false)
                : System.Environment.GetEnvironmentVariable("OBDENIX", System.EnvironmentVariableTarget.User);
            var decoded = WebEnvironmentService.DecodeObdenixValues(raw);
            // The copy is case-insensitive, so "boxid" finds "BoxID"; nothing decoded puts back
            // the shared empty instance.
            Values = decoded.Count == 0 ? _empty : new Dictionary<string, string>(decoded, System.StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Decoded properties. Empty dictionary when nothing was decoded.
        /// </summary>
        public static IReadOnlyDictionary<string, string> Values { get; private set; } = _empty;
    }
}
