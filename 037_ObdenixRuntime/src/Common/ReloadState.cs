namespace Obdenix.Common.DataReload
{
    /// <summary>
    /// How a data source reloads (Cyclic, Trigger, Manually, RealtimeDataSupport, ForAlways,
    /// Disabled) and where its reloading stands at run time.
    /// </summary>
    public enum ReloadState
    {
        Initial,
        Manually,
        Cyclic,
        Trigger,
        RealtimeDataSupport,
        ForAlways,
        Automatic,
        Disabled,
        RuntimeDisabled,
        Reloading,
        Reloaded,
        InitialReloadExecuted,
        ReloadExecuted,
        ReloadPause,
        Invalid,
    }
}
