/*
 * Wraps the application's dialog windows (yes/no, yes/no with checkbox, selection and message box)
 * behind static calls that choose the dialog, its owner and the shape of its result. The ShowError
 * overload that takes an exception sends each known exception type to a localized text built
 * through ResourcesHelper. Anything it does not recognize goes to the text-plus-exception dialog.
 * Every message box path ends in Show or ShowError(owner, text, error, ...), and both pass the new
 * dialog through SetWindowOwner before ShowDialog, so owner selection lives in one place.
 */
using ERPConnect.XtractQL;
using Newtonsoft.Json;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.RestClient;
using Obdenix.Designer.UserControls;
using Obdenix.Designer.ViewModels;
using Obdenix.ExtensionKit;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;

namespace Obdenix.Designer.Helpers
{
    internal static class MessageBoxHelper
    {
        /// <summary>
        /// Formats the text with the arguments through ReplaceWith, then delegates to the
        /// plain-text Confirm, so the same result rules apply.
        /// </summary>
        public static bool Confirm(Window window, string format, params object[] arg)
        {
            return Confirm(window, format.ReplaceWith(arg));
        }

        public static bool Confirm(Window window, string text)
        {
            var result = YesNoDialog.Call(window, text, false, false);
            // A null result counts as "no", so true comes back only when the dialog reports true.
            return result != null && result.Value;
        }

        public static bool ConfirmWarning(Window window, string text)
        {
            // Differs from Confirm only in the last argument passed to YesNoDialog.Call; the
            // result is reduced to bool in the same way.
            var result = YesNoDialog.Call(window, text, false, true);

            return result != null && result.Value;
        }

        public static bool? ConfirmOrClose(Window window, string text)
        {
            // Passes true as the third argument and returns the nullable result unchanged, so
            // callers can tell null apart from false, unlike the Confirm overloads.
            var result = YesNoDialog.Call(window, text, true, false);

            return result;
        }

        public static bool Confirm(Window window, string text, string checkBoxText, out bool checkBoxValue)
        {
            var dialog = new YesNoDialogWithCheckbox(text, checkBoxText, null, null) { Owner = window };
            // The `is true` test treats both false and null from ShowDialog as not confirmed; the
            // checkbox value is still copied out in both branches, so the out parameter is always
            // set.
            if (dialog.ShowDialog() is true)
            {
                checkBoxValue = dialog.CheckBoxValue;
                return true;
            }

            checkBoxValue = dialog.CheckBoxValue;
            return false;
        }

        /// <summary>
        /// Returns the dialog's Result only when ShowDialog returns true, otherwise -1; a button
        /// mapped to -1 in the dictionary could not be told apart from a cancel.
        /// </summary>
        public static int Select(Window window, string text, Dictionary<string, int> buttons)
        {
            var dialog = new SelectionDialog(text, buttons) { Owner = window };
            if (dialog.ShowDialog() is true)
            {
                return dialog.Result;
            }

            return -1;
        }

        public static void ShowNotImplemented(Window window)
        {
            // Looks up the localized text by key and shows it as an informational box that is not
            // topmost.
            Show(ResourcesHelper.GetValue("MessageBoxHelper_ThisFeatureIsNotImplementedYet_"), MessageBoxDialog.MessageBoxType.Info, window, false);
        }

        /// <summary>
        /// Displays an informational message box over the specified owner window.
        /// </summary>
        public static void Show(Window window, string text)
        {
            Show(text, MessageBoxDialog.MessageBoxType.Info, window, false);
        }

        /// <summary>
        /// Displays an informational message box over the specified owner window.
        /// </summary>
        public static void Show(Window window, string format, params object[] arg)
        {
            Show(format.ReplaceWith(arg), MessageBoxDialog.MessageBoxType.Info, window, false);
        }

        /// <summary>
        /// Displays a warning message box over the specified owner window.
        /// </summary>
        public static void ShowWarning(Window window, string text)
        {
            Show(text, MessageBoxDialog.MessageBoxType.Warning, window, false);
        }

        /// <summary>
        /// Displays a warning message box.
        /// </summary>
        /// <param name="showOnTop">Whether the window should be displayed always above all other windows, regardless of focus.</param>
        /// <remarks>
        /// Only the <paramref name="showOnTop"/> parameter distinguishes this method from the
        /// <see cref="ShowWarning(System.Windows.Window,string)"/> method.
        /// </remarks>
        public static void ShowWarning(Window window, bool showOnTop, string text)
        {
            Show(text, MessageBoxDialog.MessageBoxType.Warning, window, showOnTop);
        }

        /// <summary>
        /// Displays a warning message box over the specified owner window.
        /// </summary>
        public static void ShowWarning(Window window, string format, params object[] arg)
        {
            Show(format.ReplaceWith(arg), MessageBoxDialog.MessageBoxType.Warning, window, false);
        }

        /// <summary>
        /// Displays an error message box over the specified owner window.
        /// </summary>
        public static void ShowError(Window window, string text)
        {
            Show(text, MessageBoxDialog.MessageBoxType.Error, window, false);
        }

        /// <summary>
        /// Displays an error message box.
        /// </summary>
        /// <param name="showOnTop">Whether the window should be displayed always above all other windows, regardless of focus.</param>
        /// <remarks>
        /// Only the <paramref name="showOnTop"/> parameter distinguishes this method from the
        /// <see cref="ShowError(System.Windows.Window,string)"/> method.
        /// </remarks>
        public static void ShowError(Window window, string text, bool showOnTop)
        {
            Show(text, MessageBoxDialog.MessageBoxType.Error, window, showOnTop);
        }

        /// <summary>
        /// Displays an error message box over the specified owner window.
        /// </summary>
        public static void ShowError(Window window, string format, params object[] arg)
        {
            Show(format.ReplaceWith(arg), MessageBoxDialog.MessageBoxType.Error, window, false);
        }

        /// <summary>
        /// Displays an error message box over the specified owner window.
        /// </summary>
        public static void ShowError(Window window, Exception error)
        {
            // A null exception shows nothing.
            if (error == null)
            {
                return;
            }

            // Cases are tested top to bottom and the first matching type wins, so a type listed
            // later is reached only when no earlier case matches.
            switch (error)
            {
                case IoTDeviceUnauthorizedException _:
                    ShowError(window, ResourcesHelper.GetValue("_General_TheObdenixBoxCredentialsAreNotValidOrYouAreNotAuthorizedTo"));
                    break;
                case IoTDeviceUpdateException _:
                    ShowError(window, ResourcesHelper.GetValue("MessageBoxHelper_AnErrorOccurredWhileUpdatingThisBox_UpdateWasCancelled_Reaso", error.Message));
                    break;
                case RestClientException restClientException:
                    // Only a message that starts with "{" and ends with "}" is tried as JSON; any
                    // other message goes straight to the generic text with the raw message.
                    if (restClientException.Message.StartsWith("{") && restClientException.Message.EndsWith("}"))
                    {
                        //Probably a PPX error message                        
                        try
                        {
                            // For a body such as {"ErrorCode":"E1","Status":"Failed"}, "Failed"
                            // fills the first placeholder, and the localized error-code label
                            // followed by " E1" fills the second.
                            var result = JsonHelper.DeserializeObject<RestClientErrorResult>(restClientException.Message);
                            ShowError(window, ResourcesHelper.GetValue("_General_AnErrorOccurredDuringExecutingTheRequestedOperation_0_1_")
                                .ReplaceWith(result.Status, ResourcesHelper.GetValue("MessageBoxHelper_ErrorCode") + " " + result.ErrorCode));
                        }
#pragma warning disable CA1031 // Do not catch general exception types
                        catch
#pragma warning restore CA1031 // Do not catch general exception types
                        {
                            // Reached when the JSON cannot be parsed or the formatting throws; it
                            // falls back to the raw message with the "no additional information"
                            // text, like the non-JSON path.
                            ShowError(window, ResourcesHelper.GetValue("_General_AnErrorOccurredDuringExecutingTheRequestedOperation_0_1_")
                                .ReplaceWith(restClientException.Message, ResourcesHelper.GetValue("MessageBoxHelper_NoAdditionalInformationAvailable_")));
                        }
                    }
                    else
                    {
                        ShowError(window, ResourcesHelper.GetValue("_General_AnErrorOccurredDuringExecutingTheRequestedOperation_0_1_")
                            .ReplaceWith(restClientException.Message, ResourcesHelper.GetValue("MessageBoxHelper_NoAdditionalInformationAvailable_")));
                    }
                    break;
                case DataErrorException dataErrorException:
                    {
                        // When CreateMessageOrContinue returns true, an error takes precedence
                        // over a warning, and if neither flag is set nothing is shown. When it
                        // returns false, the exception message and its type name fill the generic
                        // text.
                        if (dataErrorException.Result.CreateMessageOrContinue(string.Empty, out var dialogMessage, out bool isError, out bool isWarning))
                        {
                            if (isError)
                            {
                                // Wraps the built message in a MessageException and passes true
                                // for both addExceptionMessageText and showHorizontalScrollBar.
                                ShowError(window, ResourcesHelper.GetValue("_General_AnErrorOccurredDuringExecutingTheRequestedOperationForTheCustomList"), new MessageException(dialogMessage), true, true);
                            }
                            else if (isWarning)
                            {
                                // Warnings are shown as plain text: the localized heading, a blank
                                // line, then the built message.
                                ShowWarning(window, ResourcesHelper.GetValue("_General_WarningsOccurredDuringExecutingTheRequestedOperationForTheCustomList") + "\n\n" + dialogMessage);
                            }
                        }
                        else
                        {
                            ShowError(window, ResourcesHelper.GetValue("_General_AnErrorOccurredDuringExecutingTheRequestedOperation_0_1_")
                                .ReplaceWith(dataErrorException.Message, dataErrorException.GetType().Name));
                        }
                    }
                    break;
                case MessageException messageException:
                    // The inner-exception branch is checked before ShowWarningBox, so a
                    // MessageException with both flags set shows an error with the innermost
                    // message, not a warning.
                    if (messageException.ShowInnerExceptionMessage && messageException.InnerException != null)
                    {
                        var innerMessage = messageException.GetMostInnerMessage();
                        ShowError(window, ResourcesHelper.GetValue("_General__0_Error_1_").ReplaceWith(messageException.Message, innerMessage));
                    }
                    else if (messageException.ShowWarningBox)
                    {
                        ShowWarning(window, messageException.Message);
                    }
                    else
                    {
                        ShowError(window, messageException.Message);
                    }
                    break;
                case AggregateException _:
                case TargetInvocationException _:
                    {
                        // Unwraps one level. If that exception has its own inner exception, the
                        // two messages are combined into one text. Otherwise the unwrapped
                        // exception goes back through this method so its own case applies; for
                        // example, a TargetInvocationException wrapping a MessageException reaches
                        // the MessageException case.
                        var ex = error.InnerException;
                        if (ex.InnerException != null)
                        {
                            ShowError(window, ResourcesHelper.GetValue("_General__0_Error_1_").ReplaceWith(ex.Message, ex.InnerException.Message));
                        }
                        else
                        {
                            ShowError(window, ex);
                        }
                    }
                    break;
                case global::ERPConnect.XQLException :
                    // XQL errors use their own message as the dialog heading and hand the
                    // exception to the dialog.
                    ShowError(window, error.Message, error);
                    break;
                default:
                    // Unrecognized exceptions get a generic localized heading, with the exception
                    // passed to the dialog.
                    ShowError(window, 
                        ResourcesHelper.GetValue("MessageBoxHelper_AnUnexpectedErrorOccurredWhileProcessingTheOperation_"),
                        error);
                    break;
            }
        }


        /// <summary>
        /// Does nothing when error is null. Unlike Show, exceptions from creating or showing the
        /// dialog are not caught here.
        /// </summary>
        public static void ShowError(Window owner, string text, Exception error, bool addExceptionMessageText = false, bool showHorizontalScrollBar = false)
        {
            if (error != null)
            {
                var dialog = new MessageBoxDialog(text, error, addExceptionMessageText, showHorizontalScrollBar);
                SetWindowOwner(owner, dialog);
                dialog.ShowDialog();
            }
        }

        public static void ShowErrorForProgressDialog(Window window, Exception error)
        {
            if (error != null)
            {
                // A MessageException goes through the full routing above, so its flags are
                // honored.
                if (error is MessageException mex)
                {
                    ShowError(window, error);
                }
                else if (error is AggregateException aex)
                {
                    // AggregateException.InnerException is its first inner exception, so only that
                    // one is routed and shown.
                    ShowError(window, aex.InnerException);
                }
                else
                {
                    string innerMessage = error.Message;
                    string innerStackTrace = string.Empty;
                    // Prefers a stack trace stored in Data under "OriginalStackTrace", used only
                    // if it is a string. A missing, non-string or blank entry falls back to the
                    // exception's own StackTrace.
                    if (error.Data != null)
                    {
                        if (error.Data.Contains("OriginalStackTrace"))
                        {
                            innerStackTrace = error.Data["OriginalStackTrace"] as string;
                        }
                    }

                    if (innerStackTrace.IsNullOrWhiteSpace())
                    {
                        innerStackTrace = error.StackTrace;
                    }

                    // The message and the stack trace fill the two placeholders of the generic
                    // text, so the stack trace appears in the dialog body.
                    ShowError(window, ResourcesHelper.GetValue("_General_AnErrorOccurredDuringExecutingTheRequestedOperation_0_1_")
                        .ReplaceWith(innerMessage, innerStackTrace));
                }
            }
        }

        /// <summary>
        /// Any exception while creating, owning or showing the dialog is swallowed, so a failing
        /// message box never reaches the caller.
        /// </summary>
        public static void Show(string text, MessageBoxDialog.MessageBoxType type, Window owner, bool showOnTop = false, bool showHorizontalScrollBar = false)
        {
            try
            {
                var dialog = new MessageBoxDialog(text, type, null, showHorizontalScrollBar)
                {
                    Topmost = showOnTop
                };
                // Topmost is set before the owner is chosen, so SetWindowOwner sees a caller's
                // topmost request and leaves it as is.
                SetWindowOwner(owner, dialog);
                dialog.ShowDialog();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Picks the owner: the given window if it is active, else the main window if that is
        /// active, else the given window. A null window always yields the main window. Any
        /// exception is swallowed, leaving the dialog without an owner.
        /// </summary>
        private static void SetWindowOwner(Window window, Window dialog)
        {
            try
            {
                if (dialog == null) return;

                if (window != null)
                {
                    if (window.IsActive)
                    {
                        // A collapsed active owner with a visible splash screen makes a
                        // non-topmost MessageBoxDialog topmost, so the dialog is not hidden behind
                        // the splash screen.
                        if (window.Visibility == Visibility.Collapsed && App.SplashScreen != null)
                        {
                            var splashWin = App.SplashScreen as Window;
                            if (splashWin != null
                                && splashWin.Visibility == Visibility.Visible
                                && dialog is MessageBoxDialog && !dialog.Topmost)
                            {
                                //Fix z-order for splash screen
                                dialog.Topmost = true;
                            }
                        }
                        dialog.Owner = window;
                    }
                    else if (MainWindow.Current.IsActive)
                    {
                        dialog.Owner = MainWindow.Current;
                    }
                    else
                    {
                        // Window is non-null in this branch, so it becomes the owner even though
                        // it is inactive.
                        dialog.Owner = window ?? MainWindow.Current;
                    }
                }
                else
                {
                    dialog.Owner = MainWindow.Current;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Target of the JSON parse in the RestClientException case; only ErrorCode and Status are
        /// read from the body.
        /// </summary>
        private class RestClientErrorResult
        {
            public string ErrorCode { get; set; }
            public string Status { get; set; }
        }
    }
}
