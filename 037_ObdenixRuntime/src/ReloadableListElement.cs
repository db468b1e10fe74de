/*
 * Base for list elements whose items are loaded from an external source, with the loading itself
 * left to derived types through Validate and ReloadOverrideAsync. Setup validates the
 * configuration and, depending on ReloadState, starts a periodic timer plus an initial load, or
 * waits for explicit reloads. Each reload goes through ReloadAsync, which limits concurrent calls
 * per source name, serializes the admitted ones with an async lock, records load-time statistics
 * and a session operation, and routes failures either to flow cancellation or to rate-limited
 * logging. Cleanup disposes the timer, and reloads that start or resume after cleanup return
 * without loading.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Obdenix.Common;
using Obdenix.Common.Core.ThreadHandling;
using Obdenix.Common.DataReload;
using Obdenix.Common.Exceptions;
using Obdenix.Common.Logging;
using Obdenix.Runtime.SessionRecording;

namespace Obdenix.Runtime;

public abstract class ReloadableListElement : ConnectionListElement
{
    // Shared across element types: counts in-flight reloads per data source name so a slow or
    // unresponsive external system cannot pile up an unbounded number of reload calls.
    private static readonly ConcurrentDictionary<string, int> _runCounts = new();

    /// <summary>
    /// Serializes reloads of this instance; a second call let through by the run counter waits here
    /// until the first one finishes.
    /// </summary>
    private readonly AsyncLock _lock = new();
    /// <summary>
    /// Guards the load statistics below, which ReloadAsync writes from pool threads while the
    /// public properties read them.
    /// </summary>
    private readonly object _reloadStatsLock = new();
    /// <summary>
    /// Created in setup only for timed reload states with a usable interval, and disposed in
    /// cleanup.
    /// </summary>
    private Timer _timer;
    private bool _isEnabled;
    private int _reloadCount;
    private TimeSpan _totalLoadTime = TimeSpan.Zero;
    private TimeSpan _lastLoadTime = TimeSpan.Zero;
    private DateTime? _lastReloadTime;
    /// <summary>
    /// State for LogFailure: the last message actually logged, when it was logged, and how many
    /// identical failures were skipped since then.
    /// </summary>
    private string _lastFailureMessage;
    private DateTime _lastFailureLoggedUtc;
    private int _suppressedFailureCount;

    // Repeated reload failures (e.g. a cron job failing every 7 seconds) would flood the logfile
    // and drown out genuinely relevant messages. Identical failures are logged at most once per
    // interval, followed by a summary of how often the failure occurred in the meantime.
    private static readonly TimeSpan FailureLogInterval = TimeSpan.FromMinutes(5);

    public int MaxItems { get; set; }
    /// <summary>
    /// Seconds as a number or TimeSpan text; setup reads it only for the Cyclic, Interval and
    /// OnTimer states.
    /// </summary>
    public string ReloadInterval { get; set; }
    /// <summary>
    /// When true, reloads call Update on the current items and skip ReloadOverrideAsync.
    /// </summary>
    public bool IsDebugMode { get; set; }

    public bool IsEnabled
    {
        get => _isEnabled;
        set => SetProperty(value, ref _isEnabled);
    }

    public bool UseUnicodeColumNames { get; set; }
    public ReloadState ReloadState { get; set; }

    public TimeSpan AverageLoadTime
    {
        get
        {
            lock (_reloadStatsLock)
            {
                // Integer tick division: a total of 3 s over 2 reloads gives 1.5 s, and no reloads
                // gives zero instead of a division by zero.
                return _reloadCount == 0 ? TimeSpan.Zero : TimeSpan.FromTicks(_totalLoadTime.Ticks / _reloadCount);
            }
        }
    }

    public TimeSpan LastLoadTime
    {
        get
        {
            lock (_reloadStatsLock)
            {
                return _lastLoadTime;
            }
        }
    }

    public DateTime? LastReloadTime
    {
        get
        {
            lock (_reloadStatsLock)
            {
                return _lastReloadTime;
            }
        }
    }

    public ReloadableListElement() : base()
    {
        // Elements start enabled; LoadDataFromXml can turn this off.
        IsEnabled = true;
    }

    protected override async Task SetupOverrideAsync()
    {
        await base.SetupOverrideAsync();

        try
        {
            // A configuration error stops setup here: it is logged, reported through the failure
            // event, and no timer or initial load is started.
            Validate();
        }
        catch (Exception e)
        {
            var message = RuntimeApplication.Current.GetFinalErrorMessageFunc?.Invoke(e) ?? e.Message;
            LogFailure(e, $"Unable to setup data source of type '{GetType().FullName}' " +
                          $"with name '{Name ?? "Unknown"}'. Message: {message}");
            // Inform the outer world that a data source cannot be loaded within the setup.
            await RaiseDataSourceUpdateFailedAsync(e.Message).ConfigureAwait(false);

            return;
        }

        switch (ReloadState)
        {
            // The Designer's Interval and the migrated packages' OnTimer reload on ReloadInterval too.
            case ReloadState.Cyclic:
            case ReloadState.Interval:
            case ReloadState.OnTimer:
            {
                TimeSpan reloadSpan = TimeSpan.Zero;
                bool valid = false;

                // Plain numbers are seconds and a comma is accepted as the decimal separator, so
                // "1,5" becomes 1.5 s and a 1500 ms timer.
                if (ReloadInterval.IsNotNullOrWhiteSpace() &&
                    double.TryParse(ReloadInterval.Replace(',', '.'), NumberStyles.Any,
                        CultureInfo.InvariantCulture, out var interval))
                {
                    // Values above 0.05 s are used; 0.05 s or less starts no timer, and zero and
                    // -188.72 are rejected without the error log.
                    if (interval > 0.05)
                    {
                        reloadSpan = reloadSpan.Add(TimeSpan.FromSeconds(interval));
                        valid = true;
                    }
                    else if (interval != -188.72 && interval != 0)
                    {
                        Log.Error($"Data source '{Name}' cannot have a refresh time smaller than 51 ms.");
                    }
                }
                else if (TimeSpan.TryParse(ReloadInterval, out reloadSpan))
                {
                    valid = true;
                }
                else
                {
                    // Unparsable text still counts as valid, but reloadSpan stays zero, so no
                    // timer is created and only the initial load below runs.
                    valid = true;
                    Log.Warning($"Unable to parse reload interval for data source '{Name}'. Interval has been set to 0.");
                }

                if (valid && reloadSpan.TotalMilliseconds > 50)
                {
                    // Due time and period are equal, so the first timed reload comes one interval
                    // after setup; the cast to int drops fractional milliseconds.
                    _timer = new Timer(OnReloadTimerCalled, null,
                        (int)reloadSpan.TotalMilliseconds, (int)reloadSpan.TotalMilliseconds);
                }

                // Every timed state gets an initial load, with or without a timer; the task is not
                // awaited, so setup finishes before the data arrives.
                ReloadAsync();
                break;
            }
            case ReloadState.Trigger:
            case ReloadState.RealtimeDataSupport:
            case ReloadState.Manually:
                // These states load only on demand, so change notifications are switched on now
                // instead of at the end of a reload.
                Items.TriggerChangedEvent = true;
                break;
            default:
                // Any other state loads once at setup without a timer.
                ReloadAsync();
                break;
        }
    }

    protected override async Task CleanupOverrideAsync()
    {
        await base.CleanupOverrideAsync();
        if (_timer != null)
        {
            _timer.Dispose();
            // Clearing the field lets a second cleanup skip disposal.
            _timer = null;
        }
    }

    private void OnReloadTimerCalled(object state)
    {
        // Ticks are not skipped while a reload is still running; overlapping calls are limited by
        // the run counter and the lock in ReloadAsync.
        DispatcherHelper.Run(() => ReloadAsync());
    }

    /// <summary>
    /// Asynchronously gets the elements for this data source. It should not be called from the UI thread!
    /// </summary>
    /// <param name="flowId">The flow start parameterId that calls the reload.</param>
    /// <returns></returns>
    public async Task ReloadAsync(Guid? flowId = null)
    {
        // Checked before the run counter is touched, so a cleaned-up element adds no dictionary
        // entries.
        if (IsCleanedUp)
        {
            return;
        }

        var key = Name ?? "<unnamed>";
        // The counter admits two calls per name, one loading and one waiting on the lock. With two
        // in flight, a third call raises the count to 3, undoes its increment and returns without
        // loading or recording anything.
        if (_runCounts.AddOrUpdate(key, 1, (_, c) => c + 1) > 2)
        {
            _runCounts.AddOrUpdate(key, 0, (_, c) => Math.Max(0, c - 1));
            return;
        }

        // The stopwatch and session operation start before the lock is taken, so time spent
        // waiting behind another reload counts toward the measured load time.
        var sw = Stopwatch.StartNew();
        var didReload = false;
        var operation = BeginSessionReload(flowId);
        try
        {
            using (await _lock.LockAsync().ConfigureAwait(false))
            {
                // Checked again because cleanup may have run while this call waited for the lock.
                if (IsCleanedUp)
                {
                    operation.Complete(null, "Skipped: the project was closed");
                    return;
                }

                // Change events are muted while items are replaced, and finally turns them back on
                // even after a failure.
                Items.TriggerChangedEvent = false;
                if (IsEnabled && IsDebugMode)
                {
                    // Debug mode skips the external load and calls Update on the items already
                    // held, such as those read from XML.
                    Update(flowId);
                    didReload = true;
                    operation.Complete(Items?.Count, "Debug mode: data was not reloaded");
                }
                else if (IsEnabled && await ReloadOverrideAsync(flowId).ConfigureAwait(false))
                {
                    // Update runs only after ReloadOverrideAsync reports that items were loaded.
                    Update(flowId);
                    didReload = true;
                    CompleteSessionReload(operation);
                }
                else if (!IsEnabled && ReloadState == ReloadState.Trigger && flowId.HasValue &&
                         flowId != Guid.Empty)
                {
                    // A disabled Trigger source called from a flow fails the session operation and
                    // logs a warning; it does not count as a reload.
                    RuntimeApplication.Current.CheckAccess(false, RA.FlowManager);
                    // If the flow lookup yields no name, the id text is used in the messages.
                    var flowName = RuntimeApplication.Current.FlowManager.Flows[flowId.Value]?.Name ??
                                   flowId.ToString();
                    Log.Warning($"Cannot load disabled datasource '{Name}'. " +
                                $"Flow '{flowName}' stopped.");
                    operation.Fail($"The data source is disabled. Flow '{flowName}' stopped.");
                }
                else
                {
                    // Reached when the element is disabled outside a triggered flow or when
                    // ReloadOverrideAsync returns false; both count as a reload for statistics and
                    // reset failure suppression, without calling Update.
                    didReload = true;
                    CompleteSessionReload(operation);
                }
            }
        }
        catch (Exception e)
        {
            operation.Fail(e);
            // The stack trace is appended unless the error is a MessageException marked
            // ShowMessageOnly.
            var includeStackTrace = !(e is MessageException messageException) || !messageException.ShowMessageOnly;

            // GetFinalErrorMessageFunc may rewrite the message; without it the raw exception
            // message is used.
            var message = RuntimeApplication.Current.GetFinalErrorMessageFunc?.Invoke(e) ?? e.Message;
            var final = $"Unable to reload data source of type '{GetType().FullName}' " +
                        $"with name '{Name ?? "Unknown"}'. Message: {message}";

            if (ReloadState == ReloadState.Trigger && flowId.HasValue && flowId != Guid.Empty)
            {
                RuntimeApplication.Current.CheckAccess(false, RA.FlowManager);
                final += $" Flow '{RuntimeApplication.Current.FlowManager.Flows[flowId.Value]?.Name ?? flowId.ToString()}' stopped.";
            }

            if (includeStackTrace && !string.IsNullOrEmpty(e.StackTrace))
            {
                final += $" Stacktrace: {e.StackTrace}";
            }

            // A failure in a flow-triggered reload cancels that flow with the exception instead of
            // being logged here, so the composed message above is used only for reloads without a
            // flow.
            if (flowId.HasValue && flowId != Guid.Empty)
            {
                try
                {
                    FlowManager.Current.CancelFlow(flowId.Value, e);
                }
                catch (Exception innerE)
                {
                    Log.Error(innerE, $"Unable to cancel flow with ID '{flowId}'");
                }
            }
            else
            {
                LogFailure(e, final);
            }

            // Listeners receive the raw exception message, not the composed one, and are notified
            // for flow and non-flow failures alike.
            await RaiseDataSourceUpdateFailedAsync(e.Message).ConfigureAwait(false);
        }
        finally
        {
            // Undoes this call's increment; the entry is removed at zero so the shared dictionary
            // does not keep names of idle sources.
            if (_runCounts.AddOrUpdate(key, 0, (_, c) => Math.Max(0, c - 1)) == 0)
            {
                _runCounts.TryRemove(key, out _);
            }

            if (didReload)
            {
                // A completed or skipped reload resets failure suppression, so the next failure is
                // logged at once even if its message matches the last one.
                _lastFailureMessage = null;
                _suppressedFailureCount = 0;
                lock (_reloadStatsLock)
                {
                    // Elapsed covers lock waiting and Update as well as ReloadOverrideAsync.
                    _lastLoadTime = sw.Elapsed;
                    _totalLoadTime += sw.Elapsed;
                    _reloadCount++;
                    _lastReloadTime = DateTime.Now;

                    if (RuntimeApplication.Current.IsInDebugMode)
                    {
                        // AverageLoadTime and LastLoadTime take the same lock again; lock is
                        // reentrant for the owning thread, so this does not block.
                        var average = AverageLoadTime.TotalSeconds.ToString("0.000");
                        var last = LastLoadTime.TotalSeconds.ToString("0.000");
                        Log.Verbose($"DATA: \"{Name}\" was loaded in {last} seconds, " +
                                    $"with an average loading time of {average} seconds.");
                    }
                }
            }

            // Runs on every path inside the try, including the early return after cleanup and
            // failures.
            Items.TriggerChangedEvent = true;
            operation.Dispose();
        }
    }

    /// <summary>
    /// Returns a failure of the reload that just completed which was not thrown, or null.
    /// </summary>
    protected virtual Exception TakeSilentReloadFailure()
    {
        // The base returns null, so the session operation is completed normally unless an override
        // reports a failure.
        return null;
    }

    private SessionOperation BeginSessionReload(Guid? flowId)
    {
        if (!SessionRecorder.IsRecording)
        {
            // Without recording, the None operation is returned and callers use it the same way as
            // a real one.
            return SessionOperation.None;
        }

        string trigger;
        // The trigger text prefers the flow name when a flow id is given and the access check
        // passes, then a script or event cause, then the reload state name.
        if (flowId.HasValue && flowId.Value != Guid.Empty && RuntimeApplication.Current.CheckAccess(false, false, RA.FlowManager))
        {
            trigger = $"Flow '{RuntimeApplication.Current.FlowManager.Flows[flowId.Value]?.Name ?? flowId.Value.ToString()}'";
        }
        else if (SessionRecorder.CurrentCause.HasValue)
        {
            trigger = "Script or event";
        }
        else
        {
            trigger = ReloadState.ToString();
        }

        return SessionRecorder.BeginOperation(new SessionEvent
        {
            Category = this is QueryListElement ? SessionEventCategory.ReloadQuery : SessionEventCategory.ReloadData,
            Name = "Reload",
            DataSource = Name,
            ComponentType = GetType().Name,
            Trigger = trigger,
            CauseSequence = SessionFlowRecorder.GetFlowCause(flowId),
            Details = IsEnabled ? null : "Data source is disabled"
        });
    }

    private void CompleteSessionReload(SessionOperation operation)
    {
        // Taken right after a reload that did not throw; a reported failure marks the session
        // operation failed even though ReloadAsync still counts the reload.
        var silentFailure = TakeSilentReloadFailure();
        if (silentFailure != null)
        {
            operation.Fail(silentFailure);
        }
        else
        {
            // A disabled element records a skip note instead of a failure.
            operation.Complete(Items?.Count, IsEnabled ? null : "Skipped: the data source is disabled");
        }
    }

    /// <summary>
    /// Logs a reload failure while avoiding flooding the logfile with identical messages.
    /// </summary>
    private void LogFailure(Exception error, string message)
    {
        var now = DateTime.UtcNow;
        var loggedMessage = message;

        // Only exact repeats of the last logged message are throttled; any other message is logged
        // at once and becomes the new reference, and the suppressed count of the previous message
        // is not reported.
        if (string.Equals(_lastFailureMessage, message, StringComparison.Ordinal))
        {
            // Example: logged at 10:00, repeats at 10:01 and 10:03 are only counted; a repeat at
            // 10:06 is logged with "(repeated 2 more times since 10:00:00)" and opens a new
            // five-minute window.
            if (now - _lastFailureLoggedUtc < FailureLogInterval)
            {
                _suppressedFailureCount++;
                return;
            }

            if (_suppressedFailureCount > 0)
            {
                loggedMessage += $" (repeated {_suppressedFailureCount} more times since {_lastFailureLoggedUtc.ToLocalTime():HH:mm:ss})";
            }
        }

        Log.Error(error, loggedMessage);
        _lastFailureMessage = message;
        _lastFailureLoggedUtc = now;
        _suppressedFailureCount = 0;
    }

    private async Task RaiseDataSourceUpdateFailedAsync(string message)
    {
        try
        {
            // Any failure here, including the access check or a throwing handler, is logged and
            // swallowed, so reporting a failed reload cannot throw out of setup or out of
            // ReloadAsync's catch block.
            RuntimeApplication.Current.CheckAccess(false, RA.Events);
            if (RuntimeApplication.Current.CallDataSourceUpdateFailedEventAsyncFunc != null)
            {
                await RuntimeApplication.Current.CallDataSourceUpdateFailedEventAsyncFunc(Name, message)
                    .ConfigureAwait(false);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Event DataSourceUpdateFailed failed to run");
        }
    }

    public virtual async Task<ObjectElementCollection> WaitForInitialLoadAndGetItemsAsync(int timeoutInMilliseconds)
    {
        // Continuations run asynchronously, so the awaiting caller does not resume inline on the
        // watchdog continuation's thread.
        var initialLoadTCS = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var watchdog = Task.Run(async () =>
        {
            // Polls every 200 ms until the first reload finishes; the do-while runs retries + 1
            // delays, so 10000 ms allows 51 polls (about 10.2 s), and any timeout below 4000 ms
            // still waits up to about 4.2 s.
            int retries = Math.Max(20, timeoutInMilliseconds / 200);
            do
            {
                await Task.Delay(200);
            } while (--retries >= 0 && LastReloadTime == null);
        });

        _ = watchdog.ContinueWith(task =>
        {
            // Items are returned whether or not a load happened; a timeout only adds a warning.
            if (LastReloadTime == null)
            {
                Log.Warning($"Waiting for initial loading of items of the data source '{Name}' has been stopped. No items are available.");
            }
            initialLoadTCS.SetResult();
        });
        await initialLoadTCS.Task;
        return Items;
    }
    
    public void ReloadOnBackgroundThreadAsync(Guid? flowId = null)
    {
        // One-shot timer with a 15 ms delay and period 0, so ReloadAsync runs once on a pool
        // thread and the caller returns at once with no task to await.
        var t = new Timer(_ => ReloadAsync(flowId));
        t.Change(15, 0);
    }
    

    public override void LoadDataFromXml(XElement element)
    {
        // Base settings are read first, then this type's child elements are matched by local name.
        base.LoadDataFromXml(element);

        foreach (var el in element.Elements())
        {
            if (el.Name.LocalName.Equals("MaxItems", StringComparison.Ordinal))
            {
                // Text is converted by AsInteger with 100 passed as the fallback.
                MaxItems = (el?.Value ?? string.Empty).AsInteger(100);
            }
            else if (el.Name.LocalName.Equals("ReloadInterval", StringComparison.Ordinal))
            {
                ReloadInterval = el?.Value ?? string.Empty;
            }
            else if (el.Name.LocalName.Equals("ReloadState", StringComparison.InvariantCultureIgnoreCase))
            {
                // Names match case-insensitively; an unknown name makes Enum.Parse throw, which
                // ends the load before later elements are read.
                ReloadState = (ReloadState)Enum.Parse(typeof(ReloadState), el?.Value ?? ReloadState.Manually.ToString(), true);
            }
            else if (el.Name.LocalName.Equals("UseUnicodeColumNames", StringComparison.Ordinal))
            {
                if (el?.Value != null)
                {
                    // bool.Parse accepts only "true" or "false" in any casing, ignoring
                    // surrounding whitespace; other text throws.
                    UseUnicodeColumNames = bool.Parse(el?.Value);
                }
            }
            else if (el.Name.LocalName.Equals("IsDebugMode", StringComparison.Ordinal))
            {
                if (el?.Value != null)
                {
                    IsDebugMode = bool.Parse(el?.Value);
                }
            }
            else if (el.Name.LocalName.Equals("IsEnabled", StringComparison.InvariantCulture))
            {
                IsEnabled = bool.Parse(el?.Value);
            }
        }

        // Items are read in a second pass so that IsDebugMode applies even when it comes after the
        // Items element; outside debug mode, stored items are ignored.
        if (IsDebugMode)
        {
            foreach (var el in element.Elements())
            {
                if (el.Name.LocalName.Equals("Items", StringComparison.InvariantCulture))
                {
                    Items = ObjectElementCollection.FromXml(el);
                }
            }
        }
    }

    /// <summary>
    /// Checks the configuration of the derived element.
    /// Throws an exception if the element is not configured correctly.
    /// </summary>
    protected abstract void Validate();

    /// <summary>
    /// Overriden method that loads asynchronously the data. It should not be called from the UI thread!
    /// </summary>
    /// <param name="flowId">The flow parameterId that calls the reload.</param>
    /// <returns>A task that represents the asynchronous reload operation. True, if the items were loaded.</returns>
    protected abstract Task<bool> ReloadOverrideAsync(Guid? flowId = null);
}
