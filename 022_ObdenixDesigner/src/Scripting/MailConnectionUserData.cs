/*
 * Gives Lua scripts a mail connection object with send and sendwithscreenshot module methods. Each
 * reads exactly three string arguments in the order recipients, subject, body. Each reports its
 * outcome as a boolean instead of raising a script error: a wrong count or a failed argument check
 * is logged and gives false, otherwise the result is true.
 */
using System;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Common.Logging;
using Obdenix.Designer.ConnectionManager;

namespace Obdenix.Designer.Scripting
{
    internal class MailConnectionUserData : ConnectionUserData<MailConnectionInfo>
    {
        public MailConnectionUserData(MailConnectionInfo connectionInfo)
            : base(connectionInfo)
        {
        }

        [MoonSharpModuleMethod(Name = "send")]
        public DynValue Send(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            try
            {
                string subject, body, recipients;

                // Exactly three arguments are accepted. For example, send(to, subject) logs an
                // error and returns false.
                if (args.Count == 3)
                {
                    // With nil not allowed, AsType throws for nil or any non-string argument, and
                    // the catch below turns that into false.
                    recipients = args.AsType(0, "send", DataType.String, false).String;
                    subject = args.AsType(1, "send", DataType.String, false).String;
                    body = args.AsType(2, "send", DataType.String, false).String;
                }
                else
                {
                    Log.Error("Wrong number of arguments to 'send'");
                    return DynValue.NewBoolean(false);
                }

                return DynValue.NewBoolean(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to send mail.");
                // Do nothing on error. Don't interrupt control flow.
                return DynValue.NewBoolean(false);
            }
        }

        [MoonSharpModuleMethod(Name = "sendwithscreenshot")]
        public DynValue SendWithScreenshot(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            try
            {
                string subject, body, recipients;

                // Same argument rules as send, with its own name in the error messages.
                if (args.Count == 3)
                {
                    recipients = args.AsType(0, "sendwithscreenshot", DataType.String, false).String;
                    subject = args.AsType(1, "sendwithscreenshot", DataType.String, false).String;
                    body = args.AsType(2, "sendwithscreenshot", DataType.String, false).String;
                }
                else
                {
                    Log.Error("Wrong number of arguments to 'sendwithscreenshot'");
                    return DynValue.NewBoolean(false);
                }

                return DynValue.NewBoolean(true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to send mail.");
                // Do nothing on error. Don't interrupt control flow.
                return DynValue.NewBoolean(false);
            }
        }
    }
}
