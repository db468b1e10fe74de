/*
 * Helpers that judge a Result by its errors and warnings and react to them: by returning a flag,
 * throwing a MessageException, writing to the log, or showing message boxes. Most paths go through
 * CreateMessageOrContinue, which builds one message text and reports whether errors and warnings
 * exist. The callers then decide by a flag whether warnings alone count as failure. Short
 * overloads forward to fuller ones, defaulting to errors-only checks and no prefix.
 */
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Helpers;
using Obdenix.ExtensionKit;
using System;
using System.Text;
using System.Windows;

namespace Obdenix.Designer
{
    internal static class ResultExtensions
    {
        /// <summary>
        /// These overloads forward with checkOnErrorsOnly true, so warnings alone still count as
        /// valid.
        /// </summary>
        public static bool IsValid(this Result result)
        {
            return result.IsValid(true, out _);
        }

        public static bool IsValid(this Result result, bool checkOnErrorsOnly)
        {
            return result.IsValid(checkOnErrorsOnly, out _);
        }

        /// <summary>
        /// A null result counts as valid. When the result is invalid, message holds the built text;
        /// when valid, it is null, even if warnings were ignored under checkOnErrorsOnly.
        /// </summary>
        public static bool IsValid(this Result result, bool checkOnErrorsOnly, out string message)
        {
            if (result != null && result.CreateMessageOrContinue(null, out message, out bool hasErrors, out bool hasWarnings))
            {
                if (checkOnErrorsOnly)
                {
                    if (hasErrors) return false;
                }
                else if (hasErrors || hasWarnings) return false;
            }

            message = null;
            return true;
        }

        public static bool IsValid<TResult>(this Result<TResult> result)
        {
            return result.IsValid(true, out _);
        }

        public static bool IsValid<TResult>(this Result<TResult> result, bool checkOnErrorsOnly)
        {
            return result.IsValid(checkOnErrorsOnly, out _);
        }

        /// <summary>
        /// Same decision as the non-generic IsValid, for results carrying a value.
        /// </summary>
        public static bool IsValid<TResult>(this Result<TResult> result, bool checkOnErrorsOnly, out string message)
        {
            if (result != null && result.CreateMessageOrContinue(null, out message, out bool hasErrors, out bool hasWarnings))
            {
                if (checkOnErrorsOnly)
                {
                    if (hasErrors) return false;
                }
                else if (hasErrors || hasWarnings) return false;
            }

            message = null;
            return true;
        }

        /// <summary>
        /// The ThrowIfFailed overloads discard the result and keep only the throwing behaviour of
        /// GetOrThrowIfFailed, with errors-only as the default.
        /// </summary>
        public static void ThrowIfFailed(this Result result)
        {
            result.GetOrThrowIfFailed(null, true);
        }

        public static void ThrowIfFailed(this Result result, bool throwOnErrorsOnly)
        {
            result.GetOrThrowIfFailed(null, throwOnErrorsOnly);
        }

        public static void ThrowIfFailed(this Result result, string prefixText, bool throwOnErrorsOnly)
        {
            result.GetOrThrowIfFailed(prefixText, throwOnErrorsOnly);
        }

        public static void ThrowIfFailed<TResult>(this Result<TResult> result)
        {
            result.GetOrThrowIfFailed(null, true);
        }

        public static void ThrowIfFailed<TResult>(this Result<TResult> result, bool throwOnErrorsOnly)
        {
            result.GetOrThrowIfFailed(null, throwOnErrorsOnly);
        }

        public static void ThrowIfFailed<TResult>(this Result<TResult> result, string prefixText, bool throwOnErrorsOnly)
        {
            result.GetOrThrowIfFailed(prefixText, throwOnErrorsOnly);
        }

        public static Result GetOrThrowIfFailed(this Result result)
        {
            return result.GetOrThrowIfFailed(null, true);
        }

        public static Result GetOrThrowIfFailed(this Result result, bool throwOnErrorsOnly)
        {
            return result.GetOrThrowIfFailed(null, throwOnErrorsOnly);
        }

        /// <summary>
        /// Throws MessageException with the built message on errors, or on warnings too when
        /// throwOnErrorsOnly is false. Otherwise it returns the same result, null included, so
        /// calls can be chained.
        /// </summary>
        public static Result GetOrThrowIfFailed(this Result result, string prefixText, bool throwOnErrorsOnly)
        {
            if (result != null && result.CreateMessageOrContinue(prefixText, out string message, out bool hasErrors, out bool hasWarnings))
            {
                if (throwOnErrorsOnly)
                {
                    if (hasErrors) throw new MessageException(message);
                }
                else if (hasErrors || hasWarnings) throw new MessageException(message);
            }
            return result;
        }

        public static Result<TResult> GetOrThrowIfFailed<TResult>(this Result<TResult> result)
        {
            return result.GetOrThrowIfFailed(null, true);
        }

        public static Result<TResult> GetOrThrowIfFailed<TResult>(this Result<TResult> result, bool throwOnErrorsOnly)
        {
            return result.GetOrThrowIfFailed(null, throwOnErrorsOnly);
        }

        public static Result<TResult> GetOrThrowIfFailed<TResult>(this Result<TResult> result, string prefixText, bool throwOnErrorsOnly)
        {
            if (result != null && result.CreateMessageOrContinue(prefixText, out string message, out bool hasErrors, out bool hasWarnings))
            {
                if (throwOnErrorsOnly)
                {
                    if (hasErrors) throw new MessageException(message);
                }
                else if (hasErrors || hasWarnings) throw new MessageException(message);
            }
            return result;
        }

        /// <summary>
        /// Only errors trigger logging: a result with warnings alone returns true and nothing is
        /// written. When errors exist, any warnings are appended after them, and the default header
        /// is used when no prefix is given. False tells the caller the result was logged.
        /// </summary>
        public static bool IgnoreOrWriteErrorsToLog(this Result result, string prefixText)
        {
            if (result != null && result.HasErrors())
            {
                StringBuilder sb = new StringBuilder();
                if (!string.IsNullOrEmpty(prefixText)) sb.AppendLine(prefixText);
                else sb.AppendLine("Errors occurred while communicating with external unit:");
                sb.Append(result.Errors.ToCombinedString("- "));
                if (result.HasWarnings())
                {
                    sb.AppendLine("Additional warnings:");
                    sb.Append(result.Warnings.ToCombinedString("- "));
                }

                LogHelper.Error(sb.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the Value only when there are no errors, otherwise default(TResult); a null
        /// result also gives default.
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
        /// Picks a prefix template by ID and fills its placeholders from args. The CustomList
        /// template needs two args, and string.Format throws FormatException if fewer are passed.
        /// Other IDs leave the prefix null, so the default log header is used.
        /// </summary>
        public static TResult GetOrWriteErrorsToLog<TResult>(this Result<TResult> result, ResultTextIDs resultTextID, params string[] args)
        {
            string prefixText = null;
            string foundErrorsText = "The following error(s) got reported by the extension:";
            if (resultTextID is ResultTextIDs.NoExtensionDefinition) prefixText = string.Format("Unable to retrieve the definition from the extension with ID '{0}'. " + foundErrorsText, args);
            else if (resultTextID is ResultTextIDs.NoCustomListDefinition) prefixText = string.Format("Unable to retrieve the definition of the CustomList with ID '{0}' from the extension with ID '{1}'. " + foundErrorsText, args);
            else if (resultTextID is ResultTextIDs.NoCustomListDefinitions) prefixText = string.Format("Unable to retrieve all the CustomList definitions from the extension with ID '{0}'. " + foundErrorsText, args);

            return result.GetOrWriteErrorsToLog(prefixText);
        }

        /// <summary>
        /// Errors show an error box and stop. Warnings ask the user to confirm and return the
        /// answer, unless throwOnErrorsOnly is set, in which case they pass silently. A null result
        /// yields true, since CreateMessageOrContinue handles null.
        /// </summary>
        public static bool ShowMessageOrContinue(this Result result, Window window, bool throwOnErrorsOnly)
        {
            bool @continue = true;
            if (result.CreateMessageOrContinue(ResourcesHelper.GetValue("ResultExtensions_PleaseCheckTheFollowingIssuesReportedByTheCustomList_"), out string message, out bool hasErrors, out bool hasWarnings))
            {
                if (hasErrors)
                {
                    MessageBoxHelper.ShowError(window, message);
                    @continue = false;
                }
                else if (hasWarnings && !throwOnErrorsOnly)
                {
                    message += "\r\n" + ResourcesHelper.GetValue("ResultExtensions_DoYouStillWantToContinue_");
                    @continue = MessageBoxHelper.Confirm(window, message);
                }
            }
            return @continue;
        }

        /// <summary>
        /// The shorter overloads discard the error and warning flags.
        /// </summary>
        public static bool CreateMessageOrContinue(this Result result, out string message)
        {
            return result.CreateMessageOrContinue(null, out message, out _, out _);
        }

        public static bool CreateMessageOrContinue(this Result result, string prefixText, out string message)
        {
            return result.CreateMessageOrContinue(prefixText, out message, out _, out _);
        }

        public static bool CreateMessageOrContinue(this Result result, string prefixText, out string message, out bool hasErrors, out bool hasWarnings)
        {
            // The non-short-circuit '|' evaluates both checks, so hasErrors and hasWarnings are
            // both assigned before the branch; with '||', hasWarnings would stay unassigned
            // whenever errors exist.
            if (result != null && ((hasErrors = result.HasErrors()) | (hasWarnings = result.HasWarnings())))
            {
                StringBuilder sb = new StringBuilder();
                bool hasPrefixText = !string.IsNullOrEmpty(prefixText);
                if (hasPrefixText) sb.AppendLine(prefixText);
                // Entries are marked with '*** ', and each '    at ' gets a line break before it,
                // so stack-trace frames start on their own lines.
                if (hasErrors) sb.Append(result.Errors.ToCombinedString("*** ").Replace("    at ", "\n    at "));
                if (result.HasWarnings())
                {
                    sb.Append(result.Warnings.ToCombinedString("*** ").Replace("    at ", "\n    at "));
                }
                message = sb.ToString();
                return true;
            }
            // A null result or one without issues resets all outputs and returns false, meaning
            // there is nothing to report.
            message = null;
            hasErrors = false;
            hasWarnings = false;
            return false;
        }
    }
}
