namespace Obdenix.HUB.BLL.DTO.Response.WebRuntime;

/// <summary>
/// One page of log entries for an instance, plus the total before the limit was applied.
/// </summary>
public class WebRuntimeInstanceLogsResponse
{
    /// <summary>
    /// Routing key of the instance the logs belong to.
    /// </summary>
    public string InstanceId { get; set; }

    /// <summary>
    /// Ob zur Instanz überhaupt ein Log-Ordner existiert.
    /// </summary>
    public bool LogFolderExists { get; set; }

    /// <summary>
    /// Vollständige Anzahl gefundener Log-Einträge (vor Clamping auf Take). Erlaubt dem Frontend, "von X"
    /// einzublenden wenn das Ergebnis durch das Limit gekappt wurde.
    /// </summary>
    public int TotalCount { get; set; }

    /// <summary>
    /// Log-Einträge der Instanz.
    /// </summary>
    public List<WebRuntimeLogItemResponse> Items { get; set; } = [ ];
}

/// <summary>
/// A single log line as shown in the log table.
/// </summary>
public class WebRuntimeLogItemResponse
{
    /// <summary>
    /// Entry id, usable as a stable row key.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Zeitstempel des Log-Eintrags.
    /// </summary>
    public DateTime Created { get; set; }

    /// <summary>
    /// Numerisches Serilog-Level (0=verbose, 1=debug, …). Reihenfolge stabil — UI sortiert nach Severity.
    /// </summary>
    public int Level { get; set; }

    /// <summary>
    /// Kürzel für sichtbare Tabellen-Anzeige.
    /// </summary>
    public string LevelName { get; set; }

    /// <summary>
    /// Gerenderter Text aus dem Serilog-Aufruf.
    /// </summary>
    public string Message { get; set; }

    /// <summary>
    /// Optionaler zweiter Text-Block, z.B. Exception-Details.
    /// Roh gespeichert, das Frontend filtert/highlightet was es anzeigt.
    /// </summary>
    public string Details { get; set; }
}
