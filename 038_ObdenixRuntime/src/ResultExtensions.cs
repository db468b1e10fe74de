/*
 * Turns a Result's errors and warnings into text and then reports validity, throws
 * MessageException, or logs. CreateMessageOrContinue is the shared core: it returns true only when
 * errors or warnings exist and builds the message text. The other methods pick a policy from that
 * flag. checkOnErrorsOnly or throwOnErrorsOnly ignores warnings, and false treats warnings as
 * failures. A null result counts as valid and is returned unchanged.
 */
using Obdenix.Common.Logging;
using Obdenix.ExtensionKit;
using System.Text;

namespace Obdenix.Runtime;

internal static class ResultExtensions
{
    public static bool IsValid(this Result result)
    {
        return IsValid(result, true, out _);
    }

    public static bool IsValid(this Result result, bool checkOnErrorsOnly)
    {
        return IsValid(result, checkOnErrorsOnly, out _);
    }

    /// <summary>
    /// Returns false only when the selected kind of issue exists. When it returns true, message is
    /// null, even if warnings were found and ignored because checkOnErrorsOnly was true.
    /// </summary>
    public static bool IsValid(this Result result, bool checkOnErrorsOnly, out string message)
    {
        if (result != null && CreateMessageOrContinue(result, null, out message, out var hasErrors, out var hasWarnings))
        {
            if (checkOnErrorsOnly)
            {
                if (hasErrors)
                {
                    return false;
                }
            }
            else
            {
                if (hasErrors | hasWarnings)
                {
                    return false;
                }
            }
        }

        message = null;
        return true;
    }

    public static bool IsValid<TResult>(this Result<TResult> result)
    {
        return IsValid(result, true, out _);
    }

    public static bool IsValid<TResult>(this Result<TResult> result, bool checkOnErrorsOnly)
    {
        return IsValid(result, checkOnErrorsOnly, out _);
    }

    /// <summary>
    /// Same decision as the non-generic overload. The only difference is the parameter type.
    /// </summary>
    public static bool IsValid<TResult>(this Result<TResult> result, bool checkOnErrorsOnly, out string message)
    {
        if (result != null && CreateMessageOrContinue(result, null, out message, out var hasErrors, out var hasWarnings))
        {
            if (checkOnErrorsOnly)
            {
                if (hasErrors)
                {
                    return false;
                }
            }
            else
            {
                if (hasErrors | hasWarnings)
                {
                    return false;
                }
            }
        }

        message = null;
        return true;
    }

    public static void ThrowIfFailed(this Result result)
    {
        GetOrThrowIfFailed(result, null, true);
    }

    public static void ThrowIfFailed(this Result result, bool throwOnErrorsOnly)
    {
        GetOrThrowIfFailed(result, null, throwOnErrorsOnly);
    }

    public static void ThrowIfFailed(this Result result, string prefixText, bool throwOnErrorsOnly)
    {
        GetOrThrowIfFailed(result, prefixText, throwOnErrorsOnly);
    }

    public static void ThrowIfFailed<TResult>(this Result<TResult> result)
    {
        GetOrThrowIfFailed(result, null, true);
    }

    public static void ThrowIfFailed<TResult>(this Result<TResult> result, bool throwOnErrorsOnly)
    {
        GetOrThrowIfFailed(result, null, throwOnErrorsOnly);
    }

    public static void ThrowIfFailed<TResult>(this Result<TResult> result, string prefixText, bool throwOnErrorsOnly)
    {
        GetOrThrowIfFailed(result, prefixText, throwOnErrorsOnly);
    }

    public static Result GetOrThrowIfFailed(this Result result)
    {
        return GetOrThrowIfFailed(result, null, true);
    }

    public static Result GetOrThrowIfFailed(this Result result, bool throwOnErrorsOnly)
    {
        return GetOrThrowIfFailed(result, null, throwOnErrorsOnly);
    }

    /// <summary>
    /// Returns the same result instance when it passes, so calls can be chained. The exception text
    /// is the message built by CreateMessageOrContinue, with prefixText as its first line.
    /// </summary>
    public static Result GetOrThrowIfFailed(this Result result, string prefixText, bool throwOnErrorsOnly)
    {
        if (result != null && CreateMessageOrContinue(result, prefixText, out var message, out var hasErrors, out var hasWarnings))
        {
            if (throwOnErrorsOnly)
            {
                if (hasErrors)
                {
                    throw new MessageException(message);
                }
            }
            else
            {
                if (hasErrors | hasWarnings)
                {
                    throw new MessageException(message);
                }
            }
        }

        return result;
    }

    public static Result<TResult> GetOrThrowIfFailed<TResult>(this Result<TResult> result)
    {
        return GetOrThrowIfFailed(result, null, true);
    }

    public static Result<TResult> GetOrThrowIfFailed<TResult>(this Result<TResult> result, bool throwOnErrorsOnly)
    {
        return GetOrThrowIfFailed(result, null, throwOnErrorsOnly);
    }

    public static Result<TResult> GetOrThrowIfFailed<TResult>(this Result<TResult> result, string prefixText, bool throwOnErrorsOnly)
    {
        if (result != null && CreateMessageOrContinue(result, prefixText, out var message, out var hasErrors, out var hasWarnings))
        {
            if (throwOnErrorsOnly)
            {
                if (hasErrors)
                {
                    throw new MessageException(message);
                }
            }
            else
            {
                if (hasErrors | hasWarnings)
                {
                    throw new MessageException(message);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Logs and returns false only when errors exist. Warnings alone return true without logging,
    /// and warnings appear in the log only together with errors. Without a prefix, a default header
    /// line is used.
    /// </summary>
    public static bool IgnoreOrWriteErrorsToLog(this Result result, string prefixText)
    {
        if (result != null && result.HasErrors())
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(prefixText))
            {
                sb.AppendLine(prefixText);
            }
            else
            {
                sb.AppendLine("Errors occurred while communicating with external unit:");
            }

            sb.Append(result.Errors.ToCombinedString("- "));

            if (result.HasWarnings())
            {
                sb.AppendLine("Additional warnings:");
                sb.Append(result.Warnings.ToCombinedString("- "));
            }

            Log.Error(sb.ToString());

            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns result.Value when there are no errors, even if warnings exist. Otherwise it logs and
    /// returns default.
    /// </summary>
    public static TResult GetOrWriteErrorsToLog<TResult>(this Result<TResult> result, string prefixText = null)
    {
        if (result != null && result.IgnoreOrWriteErrorsToLog(prefixText))
        {
            return result.Value;
        }

        return default;
    }

    /// <summary>
    /// Builds the log prefix from the ID. args must supply the values the chosen format needs: one
    /// for NoExtensionDefinition and NoCustomListDefinitions, two for NoCustomListDefinition. Any
    /// other ID leaves prefixText null, so the default header is used.
    /// </summary>
    public static TResult GetOrWriteErrorsToLog<TResult>(this Result<TResult> result, ResultTextIDs resultTextID, params string[] args)
    {
        string prefixText = null;

        var unintelligableText = "The following error(s) got reported by the extension:";
        if (resultTextID == ResultTextIDs.NoExtensionDefinition)
        {
            prefixText = string.Format("Unable to retrieve the definition from the extension with ID '{0}'. " + unintelligableText, args);
        }
        else if (resultTextID == ResultTextIDs.NoCustomListDefinition)
        {
            prefixText = string.Format("Unable to retrieve the definition of the CustomList with ID '{0}' from the extension with ID '{1}'. " + unintelligableText, args);
        }
        else if (resultTextID == ResultTextIDs.NoCustomListDefinitions)
        {
            prefixText = string.Format("Unable to retrieve all the CustomList definitions from the extension with ID '{0}'. " + unintelligableText, args);
        }

        return GetOrWriteErrorsToLog(result, prefixText);
    }

    public static bool CreateMessageOrContinue(this Result result, out string message)
    {
        return CreateMessageOrContinue(result, null, out message, out _, out _);
    }

    public static bool CreateMessageOrContinue(this Result result, string prefixText, out string message)
    {
        return CreateMessageOrContinue(result, prefixText, out message, out _, out _);
    }

    /// <summary>
    /// hasErrors and hasWarnings are always assigned. With no issues, or a null result, all outputs
    /// are null or false and it returns false.
    /// </summary>
    public static bool CreateMessageOrContinue(this Result result, string prefixText, out string message, out bool hasErrors, out bool hasWarnings)
    {
        if (result != null)
        {
            hasErrors = result.HasErrors();
            hasWarnings = result.HasWarnings();

            if (hasErrors | hasWarnings)
            {
                var sb = new StringBuilder();

                // Without a prefix, the sentence begins "The communication with the CustomList "
                // and is finished by "failed with errors:" or "succeeded with warnings:". With a
                // prefix, that line replaces the opening and both endings.
                var haveHeaderText = !string.IsNullOrEmpty(prefixText);
                if (haveHeaderText)
                {
                    sb.AppendLine(prefixText);
                }
                else
                {
                    sb.Append("The communication with the CustomList ");
                }

                if (hasErrors)
                {
                    if (!haveHeaderText)
                    {
                        sb.AppendLine("failed with errors:");
                        sb.AppendLine();
                    }
                    // Inserts a line break before each "    at " so that stack frames inside an
                    // error text start on their own lines.
                    sb.Append(result.Errors.ToCombinedString("*** ").Replace("    at ", "\n    at "));
                }

                if (result.HasWarnings())
                {
                    // When errors were written first, a blank line and the "Additional warnings:"
                    // heading separate the two lists.
                    if (hasErrors)
                    {
                        sb.AppendLine();
                        sb.AppendLine("Additional warnings:");
                    }
                    else if (!haveHeaderText)
                    {
                        sb.AppendLine("succeeded with warnings:");
                        sb.AppendLine();
                    }
                    sb.Append(result.Warnings.ToCombinedString("*** ").Replace("    at ", "\n    at "));
                }

                message = sb.ToString();

                return true;
            }
        }

        message = null;
        hasErrors = false;
        hasWarnings = false;

        return false;
    }
}
