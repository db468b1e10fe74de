using System;
using System.Threading.Tasks;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Progress reports are routed to whichever dialog attaches later. Messages and progress
    /// reported before that are replayed when it attaches.
    /// </summary>
    internal class TaskRunnerProgress : Progress<string>
    {
        private string? _lastMessage;
        private Action<string>? _action;
        private double? _lastProgress;
        private Action<double?>? _progressAction;

        public Action<string>? Action
        {
            get { return _action; }
            set
            {
                _action = value;
                // Replays the last message. If none was reported yet, the new action receives
                // null.
                value?.Invoke(_lastMessage);
            }
        }

        public Action<double?>? ProgressAction
        {
            get { return _progressAction; }
            set
            {
                _progressAction = value;
                // A cleared progress value is not replayed, so a newly attached handler only sees
                // actual numbers.
                if (_progressAction != null && _lastProgress != null)
                {
                    _progressAction(_lastProgress);
                }
            }
        }

        public Action? HideAction { get; set; }
        public Action? ShowAction { get; set; }
        public Action? DoneAction { get; set; }
        public Func<int, Task>? DoneAsyncAction { get; set; }

        public TaskRunnerProgress()
        {
            // Progress<T> posts to the context captured at construction, so build this on the UI
            // thread for the handler to run there.
            ProgressChanged += OnProgressChanged;
        }

        public void Hide()
        {
            HideAction?.Invoke();
        }

        public void Show()
        {
            ShowAction?.Invoke();
        }

        public void Done()
        {
            DoneAction?.Invoke();
        }

        public async Task DoneAsync(int millisecondsDelay = 5 * 1000)
        {
            try
            {
                // Zero or negative falls back to the 5-second default.
                if (millisecondsDelay <= 0)
                    millisecondsDelay = 5 * 1000;

                if (DoneAsyncAction != null)
                {
                    await DoneAsyncAction(millisecondsDelay);
                }
            }
            catch (OperationCanceledException)
            { }
        }

        public void Report(string message)
        {
            ((IProgress<string>)this).Report(message);
        }

        public void ReportProgress(double? percent)
        {
            if (percent != null)
            {
                // caller may send values that are <0 or >100.
                // make sure the values are valid.
                var percentValue = Math.Max(0, Math.Min(100, percent.Value));

                // Clamped to 0..100, e.g. 130 becomes 100 and -5 becomes 0. Null stays null.
                percent = percentValue;
            }

            _lastProgress = percent;
            _progressAction?.Invoke(percent);
        }

        private void OnProgressChanged(object? sender, string message)
        {
            // Warning: Handle could be null. If the worker operation is finished (in a different thread),
            // the progress dialog is closed and its handle is set to 0.
            // What could happen now is, that this method will preempt before _action is set to null.
            // We do not have enough information to ensure failsafe process here.
            // See RunAsync()...
            if (_action != null)
                _action(message);
            else
                _lastMessage = message ?? string.Empty;
        }
    }
}
