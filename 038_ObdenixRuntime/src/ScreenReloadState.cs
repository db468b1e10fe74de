namespace Obdenix.Common.DataReload
{
    /// <summary>
    /// When a screen's data is reloaded and whether the screen advances by its duration. Stored by
    /// name in the package's screen list ("ScreenReloadState" attribute).
    /// </summary>
    public enum ScreenReloadState
    {
        /// <summary>Data is loaded each time the screen opens.</summary>
        OnScreenOpening,

        /// <summary>The screen advances after its duration.</summary>
        On,

        /// <summary>The screen is reloaded by its scheduled screen timer.</summary>
        ScreenTimer,

        /// <summary>The screen waits until its data has loaded; the default of packages older than 4.2.</summary>
        UntilDataLoadingDone,

        /// <summary>The screen stays until its duration has elapsed.</summary>
        UntilDurationElapsed,

        // The names the Designer's screen settings use.
        Enabled,

        OnDesignerLoad,

        ReloadOnQueryListReloaded,

        ReloadOnTimer,

        RepeatAt,

        RepeatEvery
    }
}
