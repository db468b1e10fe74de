using System;
using System.Linq;

namespace Obdenix.Runtime.SessionRecording
{
    /// <summary>Decides which values stay out of a recorded session.</summary>
    public static class SessionRedactor
    {
        private static readonly string[] _sensitiveParts = { "password", "passwd", "pwd", "secret", "token", "apikey", "api_key", "credential" };

        /// <summary>True for names that contain a part such as "password", "secret" or "token".</summary>
        public static bool IsSensitiveName(string name) =>
            !string.IsNullOrEmpty(name) && _sensitiveParts.Any(p => name.Contains(p, StringComparison.OrdinalIgnoreCase));
    }
}
