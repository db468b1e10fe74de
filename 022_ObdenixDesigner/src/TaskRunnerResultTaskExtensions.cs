using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Lets a caller handle the result of a task runner call in one chain: the task is awaited and
    /// its <see cref="TaskRunnerResult"/> handled with <see cref="TaskRunnerResult.Handle"/>.
    /// </summary>
    internal static class TaskRunnerResultTaskExtensions
    {
        public static async Task<bool> Handle(this Task<TaskRunnerResult> task, Action action = null, bool showMessageIfNotCompleted = true,
            bool showMessageIfCanceled = true, bool showMessageIfFaulted = true, bool showMessageIfUserCanceled = false,
            string notCompletedMessage = "", string canceledMessage = "", Func<bool> handleErrorsFunc = null,
            bool throwExceptions = false, bool logExceptionToFile = false, bool closeParentDialog = false)
        {
            return (await task).Handle(action, showMessageIfNotCompleted, showMessageIfCanceled, showMessageIfFaulted,
                showMessageIfUserCanceled, notCompletedMessage, canceledMessage, handleErrorsFunc, throwExceptions, logExceptionToFile, closeParentDialog);
        }

        public static async Task<bool> Handle(this ConfiguredTaskAwaitable<TaskRunnerResult> task, Action action = null, bool showMessageIfNotCompleted = true,
            bool showMessageIfCanceled = true, bool showMessageIfFaulted = true, bool showMessageIfUserCanceled = false,
            string notCompletedMessage = "", string canceledMessage = "", Func<bool> handleErrorsFunc = null,
            bool throwExceptions = false, bool logExceptionToFile = false, bool closeParentDialog = false)
        {
            return (await task).Handle(action, showMessageIfNotCompleted, showMessageIfCanceled, showMessageIfFaulted,
                showMessageIfUserCanceled, notCompletedMessage, canceledMessage, handleErrorsFunc, throwExceptions, logExceptionToFile, closeParentDialog);
        }
    }
}
