namespace Obdenix.Common.Logging
{
    /// <summary>
    /// Where a log entry comes from.
    /// </summary>
    public enum LogSource
    {
        Runtime,
        Web,
        MessageBroker,
        Management,
        WebServer,
        Box,
        Device,
        IoTDevice,
        InstancePreview,
        User,
        Other,
        Auto,
        All
    }
}
