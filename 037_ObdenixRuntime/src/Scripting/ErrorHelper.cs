using System;
using MoonSharp.Interpreter;

namespace Obdenix.Runtime.Scripting
{
    /// <summary>Turns exceptions into the error objects scripts receive from trycatch.</summary>
    public static class ErrorHelper
    {
        /// <summary>
        /// The error object for the exception: its script message (line numbers corrected), its
        /// type name, its HResult as code and its stack trace.
        /// </summary>
        public static ErrorUserData CreateError(Exception exception)
        {
            exception.ThrowIfNull(nameof(exception));

            return new ErrorUserData(new Error
            {
                Message = exception.GetErrorMessage() ?? exception.Message,
                Type = exception.GetType().Name,
                Code = exception.HResult.ToString(System.Globalization.CultureInfo.InvariantCulture),
                StackTrace = exception.StackTrace
            });
        }

        /// <summary>
        /// True when the calling script runs inside trycatch/trycatchfn: those run the protected
        /// function in a coroutine of its own, while scripts otherwise run on the main coroutine.
        /// </summary>
        public static bool IsCalledInTryCatch(ScriptExecutionContext executionContext)
            => executionContext?.GetCallingCoroutine()?.Type == Coroutine.CoroutineType.Coroutine;
    }
}
