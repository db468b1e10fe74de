namespace Obdenix.Common.Types
{
    /// <summary>
    /// The procedure an <see cref="IpcMessage"/> asks the other process to run.
    /// </summary>
    public enum IpcMessageType
    {
        GetWlanNetworks,
        DefaultWlanConnect,
        EnterpriseWlanConnect,
        WpsWlanConnect,
        Restart,
        Shutdown,
        Disconnect
    }
}
