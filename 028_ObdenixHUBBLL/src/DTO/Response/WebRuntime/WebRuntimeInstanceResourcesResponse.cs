namespace Obdenix.HUB.BLL.DTO.Response.WebRuntime;

/// <summary>
/// Aktuelle CPU- und Speicher-Last einer Webruntime-Instanz.
/// Wird vom Resources-Modal per Polling abgerufen.
/// </summary>
public class WebRuntimeInstanceResourcesResponse
{
    /// <summary>
    /// Routing key of the instance being polled.
    /// </summary>
    public string InstanceId { get; set; }

    /// <summary>
    /// Ob im Cluster-Snapshot ein laufender Prozess fuer diese Instanz gefunden wurde.
    /// </summary>
    public bool IsRunning { get; set; }

    /// <summary>
    /// CPU-Auslastung als Prozentwert (0..100*Cores). Kann bei Multi-Core-Auslastung Werte > 100 haben.
    /// </summary>
    public double CpuPercent { get; set; }

    /// <summary>
    /// Speicherverbrauch in Bytes (Working Set).
    /// </summary>
    public long MemoryBytes { get; set; }
}
