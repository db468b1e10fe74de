/*
 * Defines the Lua "mail" module for MoonSharp scripts, whose functions here only check how they
 * are called. send, sendwithscreenshot and sendwithscreenshotinbody validate the argument count
 * and return Void. The old four-argument connection-id forms of the first two, and all three
 * remaining functions, throw a MessageException that names the replacement call. Messages come
 * from ResourcesHelper by key, with the method names filled into the format slots. No state is
 * kept between calls.
 */
using System;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Common.Exceptions;

namespace Obdenix.Designer.Scripting
{
    /// <summary>
    /// Mail
    /// </summary>
    // ReSharper disable once IdentifierTypo
    [MoonSharpModule(Namespace = "mail")]
    internal class MailModule
    {
        /// <summary>
        /// MoonSharp calls this when the module is registered; it adds nothing to the global or
        /// module table.
        /// </summary>
        public static void MoonSharpInit(Table globalTable, Table ioTable)
        {
        }


        [MoonSharpModuleMethod(Name = "send")]
        public static DynValue Send(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Four arguments mean the old form with a connection id. This is tested before the
            // count check below because 4 is not an accepted count and would otherwise give only
            // the generic wrong-count error.
            if (args.Count == 4)
            {
                throw new MessageException(ResourcesHelper.GetValue("General_Method_0_DeprecatedUse_1_Instead", "mail.send(\"<connectionId>\", ..)",
                        "connections.getfromid(\"<connectionId>\").send(..)"));
            }

            // Accepted counts are 3, 5 and 6; for example, 2 or 7 arguments raise a script error
            // naming 'send'.
            if (args.Count is not (3 or 5 or 6))
            {
                throw new ScriptRuntimeException(ResourcesHelper.GetValue("HttpModule_WrongNumberOfArgumentsTo_0_", "send"));
            }


            return DynValue.Void;

        }


        [MoonSharpModuleMethod(Name = "sendwithscreenshot")]
        public static DynValue SendWidthScreenshot(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count == 4)
            {
                throw new MessageException(ResourcesHelper.GetValue("General_Method_0_DeprecatedUse_1_Instead", "mail.sendwithscreenshot(\"<connectionId>\", ..)",
                        "connections.getfromid(\"<connectionId>\").sendwithscreenshot(..)"));
            }

            if (args.Count != 3)
            {
                throw new ScriptRuntimeException(ResourcesHelper.GetValue("HttpModule_WrongNumberOfArgumentsTo_0_", "sendwithscreenshot"));
            }


            return DynValue.Void;

        }


        [MoonSharpModuleMethod(Name = "sendwithscreenshotinbody")]
        public static DynValue SendWidthScreenshotInBody(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Both 3 and 4 arguments are accepted here; unlike send and sendwithscreenshot, four
            // arguments are not treated as the deprecated form.
            if (args.Count != 3 && args.Count != 4)
            {
                throw new ScriptRuntimeException(ResourcesHelper.GetValue("HttpModule_WrongNumberOfArgumentsTo_0_", "sendwithscreenshotinbody"));
            }


            return DynValue.Void;
        }

        [MoonSharpModuleMethod(Name = "sendasync")]
        public static DynValue SendAsync(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Throws for any arguments, pointing scripts at the send method of a connection
            // object.
            throw new MessageException(ResourcesHelper.GetValue("General_Method_0_DeprecatedUse_1_Instead", "mail.sendasync(..)", "connections.getfromid(\"<connectionId>\").send(..)"));
        }


        /// <summary>
        /// Send a mail over the given custom SMTP server
        /// </summary>
        [MoonSharpModuleMethod(Name = "sendviacustomsmtp")]
        public static DynValue SendViaCustomSmtp(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            throw new MessageException(ResourcesHelper.GetValue("General_Method_0_DeprecatedUse_1_Instead", "mail.sendviacustomsmtp(..)", "mail.send(..)"));
        }


        /// <summary>
        /// Send a mail over the given custom SMTP server AS A BACKGROUND TASK
        /// </summary>        
        [MoonSharpModuleMethod(Name = "sendviacustomsmtpasync")]
        public static DynValue SendViaCustomSmtpAsync(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            throw new MessageException(ResourcesHelper.GetValue("General_Method_0_DeprecatedUse_1_Instead", "mail.sendviacustomsmtpasync(..)", "mail.send(..)"));
        }
    }
}
