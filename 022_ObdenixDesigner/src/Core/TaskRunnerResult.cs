using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using ActiproSoftware.Text;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Represents Runner result.
    /// </summary>
    internal class TaskRunnerResult
    {
        #region members

        private readonly Task _task;
        private readonly Window _window;
        private readonly ISplashScreen _splashScreen;

        #endregion

        #region properties

        /// <summary>
        /// Gets flag if internal task is faulted
        /// </summary>
        public bool IsFaulted => _task.IsFaulted;

        /// <summary>
        /// Gets flag if internal task is canceled
        /// </summary>
        public bool IsCanceled => _task.IsCanceled;

        /// <summary>
        /// Gets flag if internal task is canceled by user
        /// </summary>
        public bool IsUserCanceled { get; private set; }

        /// <summary>
        /// Gets flag if internal task is completed
        /// </summary>
        public bool IsCompleted => _task.IsCompleted;

        /// <summary>
        /// Gets exception or null value of internal task
        /// </summary>
        public Exception Error => _task.Exception;

        /// <summary>
        /// Gets exceptions or null value of internal task
        /// </summary>
        public ReadOnlyCollection<Exception> Errors => _task.Exception?.Flatten().InnerExceptions;

        #endregion

        #region constructor

        public TaskRunnerResult(Task task, Window window, bool isUserCanceled = false)
        {
            // The task is required; window may be null, in which case messages are shown without
            // an owner.
            _task = task.GetOrThrowIfNull(nameof(task));
            _window = window;
            IsUserCanceled = isUserCanceled;
        }

        public TaskRunnerResult(Task task, ISplashScreen splashScreen, bool isUserCanceled = false)
        {
            _task = task.GetOrThrowIfNull(nameof(task));
            _splashScreen = splashScreen;
            IsUserCanceled = isUserCanceled;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Handle a result action and show a message on error.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="showMessageIfNotCompleted"></param>
        /// <param name="showMessageIfCanceled"></param>
        /// <param name="showMessageIfUserCanceled"></param>
        /// <param name="showMessageIfFaulted"></param>
        /// <param name="notCompletedMessage"></param>
        /// <param name="canceledMessage"></param>
        /// <param name="handleErrorsFunc"></param>
        /// <returns></returns>
        /// <param name="throwExceptions">A fault is thrown on to the caller (the first inner exception of the task's aggregate) instead of shown.</param>
        /// <param name="logExceptionToFile">A fault is also written to the log.</param>
        /// <param name="closeParentDialog">After a fault is shown, the window the work ran for is closed.</param>
        public bool Handle(Action action = null, bool showMessageIfNotCompleted = true,
            bool showMessageIfCanceled = true, bool showMessageIfFaulted = true, bool showMessageIfUserCanceled = false,
            string notCompletedMessage = "", string canceledMessage = "", Func<bool> handleErrorsFunc = null,
            bool throwExceptions = false, bool logExceptionToFile = false, bool closeParentDialog = false)
        {
            // A task that is still running yields false without running the action, so callers
            // must await the task before handling the result.
            if (IsCompleted == false)
            {
                if (showMessageIfNotCompleted)
                {
                    MessageBoxHelper.Show(_window,
                        notCompletedMessage == string.Empty
                            ? ResourcesHelper.GetValue("TaskRunnerResult_RequestHasNotBeenCompleted_")
                            : notCompletedMessage);
                }

                return false;
            }

            // Checked before IsFaulted because a canceled task is never faulted; a cancellation
            // the user did not request is reported as a timeout.
            if (IsCanceled)
            {
                if (showMessageIfCanceled && IsUserCanceled == false)
                {
                    MessageBoxHelper.Show(_window,
                        canceledMessage == string.Empty
                            ? ResourcesHelper.GetValue("TaskRunnerResult_RequestTimedOut")
                            : canceledMessage);
                }
                else if (showMessageIfCanceled && showMessageIfUserCanceled)
                {
                    MessageBoxHelper.Show(_window,
                        canceledMessage == string.Empty
                            ? ResourcesHelper.GetValue("TaskRunnerResult_RequestGotCanceled")
                            : canceledMessage);
                }

                return false;
            }

            if (IsFaulted)
            {
                // handleErrorsFunc runs first and can suppress the message by returning false; it
                // is not called when showMessageIfFaulted matters only afterwards, so it always
                // runs for a faulted task.
                if (logExceptionToFile)
                    LogHelper.Error(Error);

                if (throwExceptions)
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(Error.InnerException ?? Error).Throw();

                if (((handleErrorsFunc == null || handleErrorsFunc()) && showMessageIfFaulted))
                {
                    MessageBoxHelper.ShowErrorForProgressDialog(_window, Error);

                    if (closeParentDialog)
                        _window?.Close();
                }

                return false;
            }

            // The action runs only on successful completion, never after a timeout, cancellation
            // or fault.
            action?.Invoke();
            return true;
        }

        /// <summary>
        /// Handle a specific exception.
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public bool HandleError<TError>(Action<TError> action) where TError : Exception
        {
            // Only a faulted task carries an exception; completed, canceled or still-running tasks
            // return false without calling the action.
            if (IsCompleted && IsCanceled == false && IsFaulted)
            {
                // Error is the task's AggregateException, so this matches only when TError is
                // AggregateException or a base type of it.
                if (Error is TError error)
                {
                    action?.Invoke(error);
                    return true;
                }

                // Searches the wrapped exceptions depth-first and passes the first match to the
                // action.
                if (GetInnerException<TError>(Error) is TError innerError)
                {
                    action?.Invoke(innerError);
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Gets inner exception of specific type or null value.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private Exception GetInnerException<TError>(Exception e) where TError : Exception
        {
            if (e is TError specificException)
            {
                return specificException;
            }

            // Every inner exception of an aggregate is searched in order; the first match wins and
            // none found yields null.
            if (e is AggregateException aggregateException)
            {
                foreach (var innerException in aggregateException.InnerExceptions)
                {
                    var specificInnerException = GetInnerException<TError>(innerException);
                    if (specificInnerException != null)
                    {
                        return specificInnerException;
                    }
                }

                return null;
            }

            // A non-aggregate exception is followed along its InnerException chain until a match
            // or the end.
            if (e.InnerException == null)
            {
                return null;
            }

            return GetInnerException<TError>(e.InnerException);
        }

        #endregion
    }
}
