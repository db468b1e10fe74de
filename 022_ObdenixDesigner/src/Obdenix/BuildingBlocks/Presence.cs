namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Whether a function a block lists must have parameters or a return value (Mandatory,
    /// Required), must not have them (None, Forbidden), or may (Optional).
    /// </summary>
    public enum Presence
    {
        Optional,
        None,
        Mandatory,
        Required = Mandatory,
        Forbidden = None
    }
}
