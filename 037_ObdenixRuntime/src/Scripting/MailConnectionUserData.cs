/*
 * Wraps a mail connection for scripts and exposes four send methods. Each checks the argument
 * count, reads string arguments, then starts the actual send on a thread-pool task that is never
 * awaited. The returned true therefore means only that the send was started; a failure inside the
 * helper never reaches the script. A wrong argument count, or an exception thrown before the task
 * starts, is logged and returns false rather than raising a script error.
 */
namespace Obdenix.Runtime.Scripting
{
    using System;
    using System.Threading.Tasks;
    using MailBee;
    using MoonSharp.Interpreter;
    using MoonSharp.Interpreter.Interop;
    using Obdenix.Common.Logging;
    using Obdenix.Runtime.ConnectionManager;

    /// <summary>
    /// The connection user data for mails.
    /// </summary>
    public class MailConnectionUserData : ConnectionUserData<MailConnection>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MailConnectionUserData"/> class.
        /// </summary>
        /// <param name="connection">The mail connection.</param>
        public MailConnectionUserData(MailConnection connection)
            : base(connection)
        {
            // The license key is a static setting on MailBee's Global class and is assigned again
            // each time a wrapper is constructed, so it is set before any send can run.
            Global.LicenseKey = "YOUR-MAILBEE-LICENSE-KEY";
        }

        /// <summary>
        /// Sends mail.
        /// </summary>
        /// <returns>True.</returns>
        /// <exception cref="System.Exception">Wrong number of arguments.</exception>
        [MoonSharpVisible(true)]
        public DynValue Send(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            try
            {
                // A non-string argument makes AsType throw, and the catch below turns that into a
                // logged false instead of a script error.
                if (args.Count == 3)
                {
                    var mailTo = args.AsType(0, "send", DataType.String).String;
                    var subject = args.AsType(1, "send", DataType.String).String;
                    var body = args.AsType(2, "send", DataType.String).String;
                    // The task is discarded, so exceptions raised while sending stay on that task
                    // and are not caught by the surrounding try.
                    Task.Run(async () =>
                    {
                        // Value, inherited from the base wrapper, is the connection passed to the
                        // constructor; the closure reads it when the task runs.
                        return MailHelper.SendMailUsingConnection(Value, mailTo, subject, body);
                    });
                }
                else
                {
                    Log.Error("Wrong number of arguments to 'send'");
                    return DynValue.NewBoolean(false);
                }

                // Returned as soon as the task is scheduled, before the mail is sent.
                return DynValue.NewBoolean(true);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Unable to send mail.");
            }

            // Reached only after an exception was caught.
            return DynValue.NewBoolean(false);
        }

        /// <summary>
        /// Sends mail with a file attachment.
        /// </summary>
        /// <returns>True.</returns>
        /// <exception cref="System.Exception">Wrong number of arguments.</exception>
        [MoonSharpVisible(true)]
        public DynValue SendWithAttachment(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            try
            {
                // The attachment arrives as base64 text plus a file name; decoding is left to the
                // helper, so bad base64 is not detected here.
                if (args.Count == 5)
                {
                    var mailTo = args.AsType(0, "sendwithattachment", DataType.String).String;
                    var subject = args.AsType(1, "sendwithattachment", DataType.String).String;
                    var body = args.AsType(2, "sendwithattachment", DataType.String).String;
                    var base64Content = args.AsType(3, "sendwithattachment", DataType.String).String;
                    var fileName = args.AsType(4, "sendwithattachment", DataType.String).String;

                    // Unlike the other send methods this lambda is not async and returns the
                    // helper's result directly; the task is still not awaited.
                    Task.Run(() =>
                    {
                        return MailHelper.SendMailWithAttachmentUsingConnection(
                            this.Value, 
                            mailTo, 
                            subject, 
                            body,
                            base64Content,
                            fileName);
                    });
                }
                else
                {
                    Log.Error("Wrong number of arguments to 'sendwithattachment'");
                    return DynValue.NewBoolean(false);
                }

                return DynValue.NewBoolean(true);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Unable to send mail with attachment.");
            }

            return DynValue.NewBoolean(false);
        }

        /// <summary>
        /// Sends mail with screenshot.
        /// </summary>
        /// <returns>True.</returns>
        /// <exception cref="System.Exception">Wrong number of arguments.</exception>
        [MoonSharpVisible(true)]
        public DynValue SendWithScreenshot(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            try
            {
                if (args.Count == 3)
                {
                    var mailTo = args.AsType(0, "sendwithscreenshot", DataType.String).String;
                    var subject = args.AsType(1, "sendwithscreenshot", DataType.String).String;
                    var body = args.AsType(2, "sendwithscreenshot", DataType.String).String;
                    Task.Run(async () =>
                    {
                        // Null is passed as the helper's fifth argument.
                        return MailHelper.SendMailWithScreenshotUsingConnection(Value, mailTo, subject, body, null);
                    });
                }
                else
                {
                    Log.Error("Wrong number of arguments to 'sendwithscreenshot'");
                    return DynValue.NewBoolean(false);
                }

                return DynValue.NewBoolean(true);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Unable to send mail.");
            }

            return DynValue.NewBoolean(false);
        }

        /// <summary>
        /// Sends mail with screenshot.
        /// </summary>
        /// <returns>True.</returns>
        /// <exception cref="System.Exception">Wrong number of arguments.</exception>
        [MoonSharpVisible(true)]
        public DynValue SendWithScreenshotInBody(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            try
            {
                if (args.Count == 3)
                {
                    // The argument labels and the error log below reuse "sendwithscreenshot", so
                    // messages from this method cannot be told apart from SendWithScreenshot's.
                    var mailTo = args.AsType(0, "sendwithscreenshot", DataType.String).String;
                    var subject = args.AsType(1, "sendwithscreenshot", DataType.String).String;
                    var body = args.AsType(2, "sendwithscreenshot", DataType.String).String;
                    Task.Run(async () =>
                    {
                        // The only difference from SendWithScreenshot is the helper called here.
                        return MailHelper.SendMailWithScreenshotInBodyUsingConnection(Value, mailTo, subject, body, null);
                    });
                }
                else
                {
                    Log.Error("Wrong number of arguments to 'sendwithscreenshot'");
                    return DynValue.NewBoolean(false);
                }

                return DynValue.NewBoolean(true);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Unable to send mail.");
            }

            return DynValue.NewBoolean(false);
        }
    }
}
