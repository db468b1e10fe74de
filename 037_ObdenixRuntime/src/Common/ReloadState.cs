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
        // The names the Designer's reload indicators, converters, data models and package loading use.
        Always, AwaitFirstTrigger, Calculated, DISABLE, ENABLE, HandledByClient, HandledByClientAndDisabled,
        Immediate, Immediately, Invalidation, Manual, NoReload, None, NotYetCalculated,
        NotYetCalculatedBecauseTreeDisabled, Off, Offline, OnDemand, Periodic, Push, PushOnly, QueryChanged,
        Ready, ReloadEverything, ReloadOnTimer, ReloadWhenSourceRefreshed, Source, Startup, Stopped,
        Subscription, Timer, TriggeredByFlow, TriggeredBySource, Unknown,
    }
}
