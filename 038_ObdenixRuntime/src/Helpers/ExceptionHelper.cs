using System.Reflection;
using MoonSharp.Interpreter;
using Obdenix.ExtensionKit.Hosting.Core;

namespace Obdenix.Runtime
{
    /// <summary>
    /// Builds the error text shown and logged for an exception of a script, data source or
    /// extension call.
    /// </summary>
    internal static class ExceptionHelper
    {
        /// <summary>
        /// Unwraps single-inner aggregate and reflection wrappers, gives a script error with its
        /// script position, and an extension's data error with the messages of its result.
        /// </summary>
        public static string GetMessage(Exception error)
        {
            while ((error is AggregateException aggregate && aggregate.InnerExceptions.Count == 1) || (error is TargetInvocationException && error.InnerException != null))
            {
                error = error.InnerException;
            }

            if (error is InterpreterException interpreterException && !string.IsNullOrEmpty(interpreterException.DecoratedMessage))
            {
                return interpreterException.DecoratedMessage;
            }

            return DataErrorExceptionHelper.GetMessage(error);
        }
    }
}
