
namespace Obdenix.HUB.BLL.DTO.Response.WebRuntime;

/// <summary>
/// Eine Aufruf-URL einer Projekt-Instanz. Ein Projekt hat typischerweise zwei Instanzen: eine Live-Instanz
/// (immer an) und eine Test-Instanz (an/aus)
/// </summary>
public class WebRuntimeInstanceResponse
{
    /// <summary>
    /// Numeric database key of the instance, distinct from the string InstanceId used for cluster
    /// routing.
    /// </summary>
    public int WebRuntimeInstanceId { get; set; }

    public string InstanceId { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// Ob die Instanz als aufrufbar markiert ist — Live ist immer an; Test ist umschaltbar (IsActive=false = „Test Offline").
    /// </summary>
    public bool IsActive { get; set; }

    /// <summary>
    /// Ob im aktuellen Cluster-Snapshot ein laufender Prozess für diese Instanz existiert.
    /// </summary>
    public bool IsRunning { get; set; }

    /// <summary>
    /// Count of viewers currently attached; read together with IsRunning, since a stopped instance
    /// has none.
    /// </summary>
    public int ConnectedViewers { get; set; }

    /// <summary>
    /// True, wenn die Instanz gerade im Prozess-Start ist — d.h. Marker existiert, Prozess läuft aber noch nicht.
    /// </summary>
    public bool IsStarting { get; set; }

    public bool AccessCodeEnabled { get; set; }

    /// <summary>
    /// Full address the board is opened under.
    /// </summary>
    public string BoardUrl { get; set; }

    /// <summary>
    /// Preformatted text rather than a DateTime, so the front end shows it without parsing.
    /// </summary>
    public string CreatedAt { get; set; }
}
