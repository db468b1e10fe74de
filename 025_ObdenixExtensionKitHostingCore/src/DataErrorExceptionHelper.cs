namespace Obdenix.ExtensionKit.Hosting.Core;

using System.Text;

/// <summary>
/// Contains helper methods for exception handling.
/// </summary>
public static class DataErrorExceptionHelper
{
    /// <summary>
    /// Returns a string representation of the specified exception and adds error and warning messages of the result to it if present.
    /// </summary>
    /// <param name="exception">The exception.</param>
    /// <param name="prefixText">The first lines that should be added to the string representation.</param>
    /// <returns>The string representation of the specified exception.</returns>
    public static string GetMessage(Exception exception, string prefixText = null)
    {
        // If a DataErrorException is thrown and the result contains messages, let's show the corresponding lines.
        if (exception is DataErrorException dataErrorException)
        {
            string message;
            bool hasErrors, hasWarnings;
            // Only a DataErrorException whose Result has errors or warnings gets the composed
            // text. A null Result makes CreateMessageOrContinue return false, so the plain
            // exception message is used instead.
            if (dataErrorException.Result.CreateMessageOrContinue(prefixText ?? string.Empty, out message, out hasErrors, out hasWarnings) && (hasErrors || hasWarnings))
                return message;
        }

        // A null exception yields the fixed text "ERROR" rather than throwing.
        return exception?.Message ?? "ERROR";
    }

    /// <summary>
    /// Creates a message string if this instance has any error messages or warnings, otherwise the method returns false.
    /// </summary>
    /// <param name="prefixText">The first lines.</param>
    /// <param name="message">The result message.</param>
    /// <param name="hasErrors">If errors present.</param>
    /// <param name="hasWarnings">If warnings present.</param>
    /// <returns>True if message string created.</returns>
    public static bool CreateMessageOrContinue(this Result result, string prefixText, out string message, out bool hasErrors, out bool hasWarnings)
    {
        // A null result reports no errors and no warnings, and the message is null.
        if (result != null)
        {
            hasErrors = result.HasErrors();
            hasWarnings = result.HasWarnings();
            if (hasErrors || hasWarnings)
            {
                var sb = new StringBuilder();
                // A null or empty prefix falls back to a generic header line.
                if (!string.IsNullOrEmpty(prefixText))
                    sb.AppendLine(prefixText);
                else
                    sb.AppendLine($"The following errors and warnings were reported by the {nameof(DataErrorException)} from the custom list:");
                if (hasErrors)
                    sb.Append(result.Errors.ToCombinedString("*** ").Replace("    at ", "\n    at "));
                if (result.HasWarnings())
                {
                    // The "Additional warnings:" heading appears only when error lines come before
                    // the warnings.
                    if (hasErrors)
                        sb.AppendLine("Additional warnings:");
                    sb.Append(result.Warnings.ToCombinedString("*** ").Replace("    at ", "\n    at "));
                }

                message = sb.ToString();
                return true;
            }
        }
        else
            hasErrors = hasWarnings = false;
        message = null;
        return false;
    }
}
