using System;
using System.Net;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Windows;
using Obdenix.Common.Exceptions;
using Obdenix.ExtensionKit.Hosting.Core;

namespace Obdenix.Designer.Helpers;

/// <summary>
/// Helper class for error handling and exception processing.
/// </summary>
internal static class ExceptionHelper
{
    /// <summary>
    /// Prepares an exception for re-throwing while preserving its original stack trace.
    /// This allows rethrowing the exception with its original call stack information intact.
    /// </summary>
    /// <param name="error">The exception to prepare for re-throwing.</param>
    /// <returns>The same exception that was passed in, now prepared for re-throwing.</returns>
    /// <remarks>
    /// Common usage:
    /// <code>
    /// try 
    /// {
    ///     // Some operation that might throw
    /// }
    /// catch (Exception ex)
    /// {
    ///     throw ex.PrepareForRethrow();
    /// }
    /// </code>
    /// </remarks>
    public static Exception PrepareForRethrow(Exception error)
    {
        // Throw always raises the captured exception with its original stack trace kept, so
        // control never goes past this line.
        ExceptionDispatchInfo.Capture(error).Throw();

        // Never reached; the return value only lets callers write "throw PrepareForRethrow(ex)" so
        // the compiler sees the catch block end in a throw.
        return error;
    }


    /// <summary>
    /// Displays readable error messages for network-related exceptions.
    /// </summary>
    /// <param name="error">The exception to process and display</param>
    /// <param name="window">The window owner for the message box</param>
    /// <returns>True if an error message was displayed, false otherwise</returns>
    public static bool ShowReadableErrorMessage(Exception error, Window window)
    {
        // Only an HttpRequestException that wraps a WebException gets a readable message; every
        // other exception leaves the caller to report it.
        if (error is HttpRequestException httpError && httpError.InnerException is WebException webError)
        {
            // The WebException message is shown alone, without the outer exception's text or
            // stack.
            MessageBoxHelper.ShowError(window, new MessageException(webError.Message));

            return true;
        }

        return false;
    }

    /// <summary>
    /// Formats a base message and an exception into a single readable string.
    /// </summary>
    /// <param name="message">The base message to prefix.</param>
    /// <param name="error">The exception to be formatted.</param>
    /// <returns>The formatted message string that includes the base message and exception details.</returns>
    /// <remarks>
    /// This method:
    /// - Returns only the base message if error is null
    /// - Does not modify messages from ExtensionExceptions such as connection related messages
    /// - Otherwise concatenates the message with the exception's inner message string representation (and its inner exceptions)
    /// </remarks>
    public static string Format(string message, Exception error)
    {
        // Null error or an ExtensionException returns the message unchanged, so the final null
        // check below is only a second guard.
        if (error == null || error is ExtensionException)
        {
            return message; // Extension Messages are by-design readable -> Avoid appending to error message
        }
        else if (message?.EndsWith(".") == true)
        {
            message += "\n";
        }
        else if (message?.EndsWith("\n") != true)
        {
            message += ".\n";
        }
        
        return error != null ? message + error.GetInnerMessagesAsString() : message;
    }

}
