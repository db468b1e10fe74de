namespace Obdenix.Runtime.Web;

/// <summary>Antwort auf runtime/getControlGroupBounds: gemeinsames Bounding-Rect der Gruppe in Design-Pixeln.</summary>
public sealed record GroupBoundsResult(string RequestId, double Left, double Top, double Width, double Height);
