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
        // The reload options of the definition (the web runtime writes them when it updates older packages).
        OnStartup,
        OnReloadFlow,
        OnDataflowSource,
        Interval,
        // The names the WPF runtime migrates older packages to (3.10.0.0): OnStartup -> OnPackageLoading,
        // OnReloadFlow -> OnTriggerReloadFlow, a non-zero reload interval -> OnTimer.
        OnPackageLoading,
        OnTimer,
        OnTriggerReloadFlow,
    }
}
