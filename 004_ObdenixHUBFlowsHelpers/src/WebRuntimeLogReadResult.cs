using System.Collections.Generic;

namespace Obdenix.HUB.Flows.Helpers
{
    /// <summary>
    /// Ergebnis des Lesens der Log-Dateien einer Web-Laufzeit-Instanz.
    /// </summary>
    public class WebRuntimeLogReadResult
    {
        /// <summary>
        /// true, wenn der Log-Ordner existiert.
        /// </summary>
        public bool FolderExists { get; set; }

        /// <summary>
        /// Gesamtzahl der gefundenen Einträge — bei gesetzter Höchstzahl vor dem Abschneiden.
        /// </summary>
        public int TotalCount { get; set; }

        /// <summary>
        /// Einträge, sortiert nach Datum absteigend; bei gesetzter Höchstzahl auf die
        /// neusten Einträge begrenzt.
        /// </summary>
        public List<WebRuntimeLogEntry> Entries { get; set; } = new();
    }
}
