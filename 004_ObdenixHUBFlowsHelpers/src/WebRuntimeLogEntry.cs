using System;

namespace Obdenix.HUB.Flows.Helpers
{
    /// <summary>
    /// Ein Eintrag des Logs einer Web-Laufzeit-Instanz.
    /// </summary>
    public class WebRuntimeLogEntry
    {
        public DateTime Created { get; set; }

        /// <summary>
        /// Filled from the log text by name; it holds the enum default when the name cannot be
        /// parsed.
        /// </summary>
        public WebRuntimeLogLevel Level { get; set; }

        public string Message { get; set; } = string.Empty;

        // Exception-Details als formatierter Text (Typ, Name, Position) — gesetzt, wenn der
        // Eintrag eine Exception enthielt.
        public string? Details { get; set; }
    }
}
