using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Obdenix.Designer;

internal static class WindowExtensions
{
    public static Rectangle GetCurrentWorkingArea(this Window value)
    {
        return value.GetCurrentWorkingArea(out _);
    }

    public static Rectangle GetCurrentWorkingArea(this Window value, out Screen screen)
    {
        try
        {
            if (value != null)
            {
                // With one monitor the primary screen is used without touching the window handle,
                // so this also works before the window has a handle.
                if (SystemInformation.MonitorCount == 1)
                {
                    screen = Screen.PrimaryScreen;
                    return Screen.PrimaryScreen.WorkingArea;
                }

                // With several monitors the screen is picked from the window handle;
                // WindowInteropHelper yields a zero handle until the window has been shown.
                screen = Screen.FromHandle(new WindowInteropHelper(value).Handle);
                if (screen != null)
                {
                    return screen.WorkingArea;
                }
            }
        }
        catch
        {
            // Ignore
        }

        // Any failure, including a null window, ends here: screen is null and the area is
        // Rectangle.Empty, which callers read as "unknown".
        screen = null;
        return Rectangle.Empty;
    }

    /// <summary>
    /// Succeeds only when a real area was found, since Rectangle.Empty doubles as the failure
    /// marker.
    /// </summary>
    public static bool TryGetCurrentWorkingArea(this Window value, out Rectangle workingArea)
    {
        workingArea = value.GetCurrentWorkingArea();
        return workingArea != Rectangle.Empty;
    }

    /// <summary>
    /// Runs the given action in the try-catch block
    /// </summary>
    /// <param name="value">the window object</param>
    /// <param name="action">the action to executed</param>
    public static void TryRun(this Window value, Action action)
    {
        // Errors are shown in a message box owned by this window rather than propagated to the
        // caller.
        value.TryRunIfNotNull(action, e => Helpers.MessageBoxHelper.ShowError(value, e));
    }

    /// <summary>
    /// Runs the given function in the try-catch block
    /// </summary>
    /// <param name="value">the window object</param>
    /// <param name="function">the function to executed</param>
    public static Task TryRunAsync(this Window value, Func<Task> function)
    {
        return value.TryRunAsync(function, e => Helpers.MessageBoxHelper.ShowError(value, e));
    }

    /// <summary>
    /// Runs the given action in the try-catch block with an invoke on the UI thread
    /// </summary>
    /// <param name="value">the window object</param>
    /// <param name="action">the action to executed</param>
    public static void TryRunWithDispatcher(this Window value, Action action)
    {
        // Invoke blocks the calling thread until the action and any error dialog have finished on
        // the window's thread; a null window or dispatcher does nothing.
        value?.Dispatcher?.Invoke(() => value.TryRunIfNotNull(action, e => Helpers.MessageBoxHelper.ShowError(value, e)));
    }

    /// <summary>
    /// Runs the given action in the try-catch block with an invoke on the UI thread
    /// </summary>
    /// <param name="value">the window object</param>
    /// <param name="action">the action to executed</param>
    /// <param name="priority">with which dispatcher priority should the action executed</param>
    public static void TryRunWithDispatcher(this Window value, Action action, DispatcherPriority priority)
    {
        value?.Dispatcher?.Invoke(() => value.TryRunIfNotNull(action, e => Helpers.MessageBoxHelper.ShowError(value, e)), priority);
    }

    /// <summary>
    /// Runs the given action in the try-catch block with an invoke on the UI thread
    /// </summary>
    /// <param name="value">the window object</param>
    /// <param name="action">the action to executed</param>
    public static void TryRunWithDispatcherAsync(this Window value, Action action)
    {
        // Queues the work and returns at once, so errors surface only as a dialog and the caller
        // cannot observe completion.
        value?.Dispatcher?.InvokeAsync(() => value.TryRun(action, e => Helpers.MessageBoxHelper.ShowError(value, e)));
    }

    /// <summary>
    /// Runs the given function in the try-catch block with an invoke on the UI thread
    /// </summary>
    /// <param name="value">the window object</param>
    /// <param name="function">the function to executed</param>
    /// <param name="priority">with which dispatcher priority should the function executed</param>
    public static Task TryRunWithDispatcherAsync(this Window value, Func<Task> function, DispatcherPriority priority)
    {
        // Returns null when the window or dispatcher is null, so callers awaiting this must check
        // for null first.
        return value?.Dispatcher?.InvokeAsync(() => value.TryRunAsync(function, e => Helpers.MessageBoxHelper.ShowError(value, e)), priority).Task.Unwrap();
    }

    /// <summary>
    /// Runs the given function in the try-catch block with an invoke on the UI thread
    /// </summary>
    /// <param name="value">the window object</param>
    /// <param name="function">the function to executed</param>
    public static Task TryRunWithDispatcherAsync(this Window value, Func<Task> function)
    {
        // The returned Task completes once the inner function's Task has finished;
        // it is null when the window or dispatcher is null.
        return value?.Dispatcher?.InvokeAsync(() =>
            value.TryRunAsync(function, e => Helpers.MessageBoxHelper.ShowError(value, e))).Task.Unwrap();
    }

    /// <summary>
    /// Runs the given function on the UI thread and returns its result once it has finished; an
    /// error is shown and gives the default value.
    /// </summary>
    /// <param name="value">the window object</param>
    /// <param name="function">the function to executed</param>
    public static async Task<T> TryRunWithDispatcherAsync<T>(this Window value, Func<Task<T>> function)
    {
        if (value?.Dispatcher == null)
        {
            return default;
        }

        return await value.Dispatcher.InvokeAsync(async () =>
        {
            try
            {
                return await function().ConfigureAwait(true);
            }
            catch (Exception e)
            {
                Helpers.MessageBoxHelper.ShowError(value, e);
                return default;
            }
        }).Task.Unwrap().ConfigureAwait(true);
    }

    /// <summary>
    /// Runs the given action in the try-catch block with an invoke on the UI thread
    /// </summary>
    /// <param name="value">the window object</param>
    /// <param name="action">the action to executed</param>
    public static void TryRunWithDispatcherAndIgnoreExceptions(this Window value, Action action)
    {
        // Exceptions are swallowed without any dialog, for work whose failure must not interrupt
        // the user.
        value?.Dispatcher?.Invoke(() => value.TryRunIfNotNull(action));
    }

    /// <summary>
    /// Runs the help action to open Help browser pointing to the Help page
    /// </summary>
    public static void ExecuteHelp(this Window value)
    {
        if (value is null)
        {
            return;
        }

        value.TryRun(() =>
        {
            // The help address is read from resources, so it can change per build or language
            // without code edits.
            Common.Helpers.ProcessHelper.OpenPath(ResourcesHelper.GetValue("_General_Https_help_obdenix_com_en_"));
        });
    }

    /// <summary>
    /// Runs the action in a try-catch block when the window exists; a null window does nothing.
    /// An exception goes to <paramref name="actionOnCatchedException"/>, or is dropped without it.
    /// </summary>
    private static void TryRunIfNotNull(this Window value, Action action, Action<Exception> actionOnCatchedException = null)
    {
        if (value != null)
        {
            ObjectExtensions.TryRun(value, action, actionOnCatchedException);
        }
    }
}
