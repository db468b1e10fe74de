using System;
using System.Threading.Tasks;
using System.Windows;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Represents a resource usage scope for async tasks.
    /// </summary>
    internal class TaskRunnerScope : IAsyncDisposable
    {
        private readonly bool _showOnSplashScreen;
        private readonly Window _owner;

        private TaskRunnerProgressDialog? _progressDialog;

        private System.Windows.Threading.DispatcherOperation? _dialogTask;

        /// <summary>
        /// Creates an instance of TaskRunnerScope based on the settings provided
        /// </summary>
        /// <param name="owner">The owning window of the scope</param>
        /// <param name="showOnSplashScreen">Show the progress on the splash screen or in a progress dialog</param>
        /// <param name="initialLabel">The initial label for the first scope step</param>
        /// <returns>An asynchronous task that may contain the created scope value</returns>
        public static async Task<TaskRunnerScope> CreateAsync(Window? owner, bool showOnSplashScreen, string? initialLabel)
        {
            // With the splash screen, no dialog is created and every step label goes to the splash
            // screen instead.
            var scope = new TaskRunnerScope(owner, showOnSplashScreen);

            if (showOnSplashScreen)
            {
                App.SplashScreen?.AddMessage(initialLabel);
            }
            else
            {
                scope._progressDialog = new TaskRunnerProgressDialog(null, null)
                {
                    Label = initialLabel,
                    Owner = owner
                };

                // attempt to position the progress dialog on top of the owning window, with every side having
                // a 10 pixel margin
                if (owner != null)
                {
                    // Example: an 800x600 owner at (100, 50) gives an 820x620 dialog at (90, 40),
                    // covering the owner with 10 pixels on every side.
                    scope._progressDialog.Width = owner.ActualWidth + 20;
                    scope._progressDialog.Height = owner.ActualHeight + 20;
                    scope._progressDialog.Left = owner.Left - 10;
                    scope._progressDialog.Top = owner.Top - 10;
                }

                // if the owning window is active but not visible and the splashscreen is visible,
                // the progress dialog will be shown with topmost set to true
                if (owner != null && owner.IsActive && owner.Visibility != Visibility.Visible)
                {
                    if (App.SplashScreen is SplashScreenWindow splashScreenWindow && splashScreenWindow.Visibility == Visibility.Visible)
                    {
                        scope._progressDialog.Topmost = true;
                    }
                }

                // Lets CreateAsync return only after the dialog is loaded, so later Label updates
                // and Close reach a shown window.
                var dialogLoadedTc = new TaskCompletionSource<bool>();

                scope._progressDialog.Loaded += (s, e) =>
                {
                    dialogLoadedTc.SetResult(true);
                };

                scope._progressDialog.Closing += (s, e) =>
                {
                    // is not using owner.OwnedWindows because some instances sometimes does not exist anymore.
                    try
                    {
                        // Activate can throw once the owner has been closed, so the failure is
                        // ignored and closing still proceeds.
                        owner?.Activate();
                    }
                    catch
                    {
                        // eat execption
                    }
                };

                // ShowDialog blocks until the dialog closes, so it is queued on the dispatcher
                // instead of awaited; the operation is kept so DisposeAsync can wait for it.
                scope._dialogTask = System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeAsync(() => scope._progressDialog.ShowDialog());

                await dialogLoadedTc.Task;
            }

            return scope;
        }

        private TaskRunnerScope(Window? owner, bool showOnSplashScreen)
        {
            _owner = owner;
            _showOnSplashScreen = showOnSplashScreen;
        }

        public async Task<TaskRunnerResult> RunStepAsync(string? label, Func<Task> operation)
        {
            if (_showOnSplashScreen)
            {
                App.SplashScreen?.AddMessage(label);
            }
            else if (_progressDialog != null)
            {
                _progressDialog.Label = label;
            }

            // The operation runs on a thread pool thread so the dispatcher stays free to update
            // the dialog.
            var workerTask = Task.Run(operation);

            try
            {
                // Failures and cancellations are not rethrown here; they are read from the task by
                // the returned TaskRunnerResult.
                await workerTask;
            }
            catch
            {
                // exceptions are handled in TaskRunnerResult, here we only want to ensure the usage until completion
            }

            return new TaskRunnerResult(workerTask, _owner);
        }

        public Task<TaskRunnerResult> RunStepAsync(string? label, Action operation)
        {
            return RunStepAsync(label, () => { operation(); return Task.CompletedTask; });
        }

        public async ValueTask DisposeAsync()
        {
            if (_progressDialog != null)
            {
                // Closing at Background priority lets pending UI work such as label updates finish
                // first, then waits for ShowDialog to return.
                await System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeAsync(
                    async () =>
                    {
                        _progressDialog.Close();
                        await _dialogTask;
                    },
                    System.Windows.Threading.DispatcherPriority.Background);

                // Cleared so a second DisposeAsync call does nothing.
                _progressDialog = null;
            }
        }
    }
}
