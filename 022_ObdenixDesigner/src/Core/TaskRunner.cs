using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Runs work while a progress dialog or splash message appears only if the work outlasts the
    /// configured delay.
    /// </summary>
    internal static class TaskRunner
    {
        #region Public API - RunOnCurrentThreadAsync-Methods

        // Runs an asynchronous operation with a progress dialog.
        // Prevents that the GUI is blocked by long-running operations on the current thread.
        public static Task<TaskRunnerResult> RunOnCurrentThreadAsync(Window owner, string label, Func<Task> operation)
        {
            return RunOnCurrentThreadAsync(owner, new TaskRunnerSettings(label), operation);
        }

        public static Task<TaskRunnerResult> RunOnCurrentThreadAsync(Window owner, TaskRunnerSettings settings, Func<Task> operation)
        {
            // The operation is invoked synchronously on the calling thread. Only the awaited
            // remainder after its first await is monitored.
            return RunAsync(owner, operation(), null, null, settings);
        }

        // Runs an asynchronous operation with a progress dialog.
        // Prevents that the GUI is blocked by long-running operations on the current thread.
        public static Task<TaskRunnerResult> RunOnCurrentThreadAsync(Window owner, string label, Func<TaskRunnerProgress, Task> operation)
        {
            return RunOnCurrentThreadAsync(owner, new TaskRunnerSettings(label, null), operation);
        }

        public static Task<TaskRunnerResult> RunOnCurrentThreadAsync(Window owner, TaskRunnerSettings settings, Func<TaskRunnerProgress, Task> operation)
        {
            var progress = new TaskRunnerProgress();
            return RunAsync(owner, operation(progress), null, progress, settings);
        }

        // Runs an asynchronous operation with a progress dialog.
        // Prevents that the GUI is blocked by long-running operations on the current thread.
        public static Task<TaskRunnerResult> RunOnCurrentThreadAsync(Window owner, string label, Func<CancellationToken, Task> operation)
        {
            return RunOnCurrentThreadAsync(owner, new TaskRunnerSettings(label, null), operation);
        }

        public static Task<TaskRunnerResult> RunOnCurrentThreadAsync(Window owner, TaskRunnerSettings settings, Func<CancellationToken, Task> operation)
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            // The token source is disposed by RunAsync once the work is done, so the operation
            // must not keep using the token after that.
            return RunAsync(owner, operation(cancellationTokenSource.Token), cancellationTokenSource, null, settings);
        }

        // Runs an asynchronous operation with a progress dialog.
        // Prevents that the GUI is blocked by long-running operations on the current thread.
        public static Task<TaskRunnerResult> RunOnCurrentThreadAsync(Window owner, string label, Func<TaskRunnerProgress, CancellationToken, Task> operation)
        {
            return RunOnCurrentThreadAsync(owner, new TaskRunnerSettings(label, null), operation);
        }

        public static Task<TaskRunnerResult> RunOnCurrentThreadAsync(Window owner, TaskRunnerSettings settings, Func<TaskRunnerProgress, CancellationToken, Task> operation)
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            TaskRunnerProgress progress = new TaskRunnerProgress();
            return RunAsync(owner, operation(progress, cancellationTokenSource.Token), cancellationTokenSource, progress, settings);
        }

        #endregion

        #region Public API - RunAsync-Methods

        // Runs an asynchronous operation with a progress dialog.
        // Prevents that the GUI is blocked by long-running operations on the current thread.
        public static Task<TaskRunnerResult> RunAsync(Window owner, string label, Action operation)
        {
            return RunAsync(owner, new TaskRunnerSettings(label), operation);
        }

        public static Task<TaskRunnerResult> RunAsync(Window owner, TaskRunnerSettings settings, Action operation)
        {
            // Synchronous work goes to the thread pool so the UI thread can keep pumping the
            // dialog.
            var actualWorkerTask = Task.Run(() => operation());
            return RunAsync(owner, actualWorkerTask, null, null, settings);
        }

        // Runs an asynchronous operation with a progress dialog.
        // Prevents that the GUI is blocked by long-running operations on the current thread.
        public static Task<TaskRunnerResult> RunAsync(Window owner, string label, Action<TaskRunnerProgress> operation)
        {
            return RunAsync(owner, new TaskRunnerSettings(label, null), operation);
        }

        public static Task<TaskRunnerResult> RunAsync(Window owner, TaskRunnerSettings settings, Action<TaskRunnerProgress> operation)
        {
            TaskRunnerProgress progress = new TaskRunnerProgress();
            var actualWorkerTask = Task.Run(() => operation(progress));
            return RunAsync(owner, actualWorkerTask, null, progress, settings);
        }

        // Runs an asynchronous operation with a progress dialog.
        // Prevents that the GUI is blocked by long-running operations on the current thread.
        public static Task<TaskRunnerResult> RunAsync(Window owner, string label, Action<CancellationToken> operation)
        {
            return RunAsync(owner, new TaskRunnerSettings(label, null), operation);
        }

        public static Task<TaskRunnerResult> RunAsync(Window owner, TaskRunnerSettings settings, Action<CancellationToken> operation)
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            // If the token is already cancelled before the pool starts the task, the delegate
            // never runs and the task ends as cancelled.
            var actualWorkerTask = Task.Run(() => operation(cancellationTokenSource.Token), cancellationTokenSource.Token);
            return RunAsync(owner, actualWorkerTask, cancellationTokenSource, null, settings);
        }

        // Runs an asynchronous operation with a progress dialog.
        // Prevents that the GUI is blocked by long-running operations on the current thread.
        public static Task<TaskRunnerResult> RunAsync(Window owner, string label, Action<TaskRunnerProgress, CancellationToken> operation)
        {
            return RunAsync(owner, new TaskRunnerSettings(label, null), operation);
        }

        public static Task<TaskRunnerResult> RunAsync(Window owner, TaskRunnerSettings settings, Action<TaskRunnerProgress, CancellationToken> operation)
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            TaskRunnerProgress progress = new TaskRunnerProgress();
            var actualWorkerTask = Task.Run(() => operation(progress, cancellationTokenSource.Token), cancellationTokenSource.Token);
            return RunAsync(owner, actualWorkerTask, cancellationTokenSource, progress, settings);
        }

        // Runs an asynchronous operation with a progress dialog.
        // Prevents that the GUI is blocked by long-running operations on the current thread.
        public static Task<TaskRunnerResult> RunAsync(Window owner, string label, Func<Task> operation)
        {
            return RunAsync(owner, new TaskRunnerSettings(label, null), operation);
        }

        public static Task<TaskRunnerResult> RunAsync(Window owner, TaskRunnerSettings settings, Func<Task> operation)
        {
            var actualWorkerTask = Task.Run(() => operation());
            return RunAsync(owner, actualWorkerTask, null, null, settings);
        }

        // Runs an asynchronous operation with a progress dialog.
        // Prevents that the GUI is blocked by long-running operations on the current thread.
        public static Task<TaskRunnerResult> RunAsync(Window owner, string label, Func<TaskRunnerProgress, Task> operation)
        {
            return RunAsync(owner, new TaskRunnerSettings(label, null), operation);
        }

        public static Task<TaskRunnerResult> RunAsync(Window owner, TaskRunnerSettings settings, Func<TaskRunnerProgress, Task> operation)
        {
            TaskRunnerProgress progress = new TaskRunnerProgress();
            var actualWorkerTask = Task.Run(() => operation(progress));
            return RunAsync(owner, actualWorkerTask, null, progress, settings);
        }

        // Runs an asynchronous operation with a progress dialog.
        // Prevents that the GUI is blocked by long-running operations on the current thread.
        // Can be cancelled using a CancellationToken.
        public static Task<TaskRunnerResult> RunAsync(Window owner, string label, Func<CancellationToken, Task> operation, int millisecondsTimeout = 0)
        {
            return RunAsync(owner, new TaskRunnerSettings(label, null), operation, millisecondsTimeout);
        }

        public static Task<TaskRunnerResult> RunAsync(Window owner, TaskRunnerSettings settings, Func<CancellationToken, Task> operation, int millisecondsTimeout = 0)
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            // Zero or a negative value means no timeout. Otherwise the token cancels by itself,
            // e.g. 30000 cancels after 30 seconds.
            if (millisecondsTimeout > 0)
            {
                cancellationTokenSource.CancelAfter(millisecondsTimeout);
            }
            var actualWorkerTask = Task.Run(() => operation(cancellationTokenSource.Token), cancellationTokenSource.Token);
            return RunAsync(owner, actualWorkerTask, cancellationTokenSource, null, settings);
        }

        // Runs an asynchronous operation with a progress dialog.
        // Prevents that the GUI is blocked by long-running operations on the current thread.
        // Can be cancelled using a CancellationToken.
        public static Task<TaskRunnerResult> RunAsync(Window parentWindow, string text, Func<TaskRunnerProgress, CancellationToken, Task> action)
        {
            return RunAsync(parentWindow, new TaskRunnerSettings(text, null), action);
        }

        public static Task<TaskRunnerResult> RunAsync(Window owner, TaskRunnerSettings settings, Func<TaskRunnerProgress, CancellationToken, Task> operation)
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            TaskRunnerProgress progress = new TaskRunnerProgress();
            var actualWorkerTask = Task.Run(() => operation(progress, cancellationTokenSource.Token), cancellationTokenSource.Token);
            return RunAsync(owner, actualWorkerTask, cancellationTokenSource, progress, settings);
        }

        #endregion

        [SuppressMessage("Usage", "CODEASYNC007:Await both sides of await statement when awaiting ValueTasks/generic Task", Justification = "Await one side required to express.")]
        public static async Task<TaskRunnerResult> RunAsync(Window owner, Task workerTask, CancellationTokenSource cancellationTokenSource, TaskRunnerProgress? progress, TaskRunnerSettings settings)
        {
            bool cancelledByUser = false;
            // Show a progress dialog if the worker task could not be completed within the given timeout.

            try
            {
                // Negative delays are clamped to 0. The minimum-display timer starts now, so a
                // delay of 500 and a minimum of 1000 keep the dialog open until at least 1500 ms
                // after the start.
                settings = settings ?? new();
                int okDelayMiliseconds = settings.ProgressDialogDelayTimeInMilliseconds > 0 ? settings.ProgressDialogDelayTimeInMilliseconds : 0;
                int okMinDisplayMiliseconds = settings.ProgressDialogMinimumDisplayTimeInMilliseconds > 0 ? settings.ProgressDialogMinimumDisplayTimeInMilliseconds : 0;
                var delayTimerTask = okDelayMiliseconds > 0 ? Task.Delay(okDelayMiliseconds) : Task.FromResult(true);
                var minimumDisplayTimerTask = okMinDisplayMiliseconds > 0 ? Task.Delay(okDelayMiliseconds + okMinDisplayMiliseconds) : Task.FromResult(true);

                // The result of this call is used to test if is not completed within the timeout
                var completedTask = await Task.WhenAny(workerTask, delayTimerTask).ConfigureAwait(true);

                // The dialog path is taken only when the delay elapses first. Fast work returns
                // without any UI.
                if (completedTask == delayTimerTask)
                {
                    if (settings.ShowOnSplashScreen)
                    {
                        // a) show on splash screen
                        if (App.SplashScreen != null)
                            App.SplashScreen.AddMessage(settings.Label);

                        // Await the task. This will now throw if the task throws
                        await Task.WhenAll(workerTask, minimumDisplayTimerTask).ConfigureAwait(true);
                    }
                    else
                    {
                        // b) Show progress dialog
                        var dlg = new TaskRunnerProgressDialog(cancellationTokenSource, progress)
                        {
                            Label = settings.Label,
                            SubLabel = settings.SubLabel,
                            Owner = owner
                        };

                        // Make sure the task only returns once the progress dialog is finished loading.
                        // Otherwise, we might close the dialog before it's ready.
                        var dlgLoadedTc = new TaskCompletionSource<bool>();
                        // The dialog is only made topmost if the splash screen is visible, so the
                        // splash cannot cover it.
                        if (owner != null && owner.IsActive && owner.Visibility != Visibility.Visible)
                        {
                            if (App.SplashScreen is SplashScreenWindow screen && screen.Visibility == Visibility.Visible)
                            {
                                dlg.Topmost = true;
                            }
                        }
                        dlg.Loaded += (s, e) => dlgLoadedTc.SetResult(true);
                        // Closing the dialog by any means other than finishing normally acts as a
                        // Cancel click while the work is still running.
                        dlg.Closing += (s, e) =>
                        {
                            if (!dlg.UserFinished)
                            {
                                if (!workerTask.IsCompleted)
                                {
                                    // User clicked Cancel button -> perform cancel
                                    ButtonExtensions.PerformClick(dlg.CancelButton);
                                }
                            }
                            // bring owner to front
                            try
                            {
                                owner?.Activate();
                            }
                            catch { }
                        };
                        // ShowDialog runs a nested loop, so it is queued instead of called,
                        // letting this method continue to the awaits below.
                        var dlgTask = Dispatcher.CurrentDispatcher.InvokeAsync(() => dlg.ShowDialog());

                        // Block until dialog has been loaded or dialog is closed manually
                        await dlgLoadedTc.Task.ConfigureAwait(true);

                        // Exceptions from the worker are swallowed by the outer catch. Callers
                        // read the outcome from the task inside the result.
                        try
                        {
                            // Block until the task is completed
                            await Task.WhenAll(workerTask, minimumDisplayTimerTask).ConfigureAwait(true);
                            // Task is finished....
                        }
                        finally
                        {
                            // Read before closing, because Close runs the Closing handler, which
                            // could otherwise alter the cancel state.
                            cancelledByUser = dlg.UserCanceled;
                            // Close the progress dialog.
                            await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
                            {
                                // Background priority lets pending progress updates render before
                                // the dialog goes away.
                                dlg.Close();
                                await dlgTask;
                            }, DispatcherPriority.Background);
                        }
                    }
                }
            }
            catch { }

            // Always runs, even after failure, so the token source is never left undisposed.
            try
            {
                // Dispose cancellationTokenSource, always. No longer needed now.
                cancellationTokenSource?.Dispose();
            }
            catch { }

            return new TaskRunnerResult(workerTask, owner, cancelledByUser);
        }

        // Wait for ...ms if the task has not yet passed overallDelay milliseconds.
        // This can be used for a UI, that has made a short-running operation during which a wait cursor should be shown...
        public static Task DelayUntilRemainTimeElapsedAsync(DateTime startTime)
        {
            return DelayUntilRemainTimeElapsedAsync(1000, startTime);
        }

        // Wait for ...ms if the task has not yet passed overallDelay milliseconds.
        // This can be used for a UI, that has made a short-running operation during which a wait cursor should be shown...
        public static async Task DelayUntilRemainTimeElapsedAsync(int overallDelay, DateTime startTime)
        {
            // Measured against local wall-clock time. A start in the future gives a longer wait; a
            // negative remainder means no wait.
            int remainingMilliseconds = overallDelay - (int)(DateTime.Now - startTime).TotalMilliseconds;

            if (remainingMilliseconds > 0)
            {
                await Task.Delay(remainingMilliseconds);
            }
        }
    }
}
