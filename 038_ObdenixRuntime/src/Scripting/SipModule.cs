/*
 * Lets scripts drive the SIP manager of the current viewer engine: placing a call, answering or
 * ending the current call, sending text-to-speech and sending one DTMF digit. Each function
 * forwards its argument to the manager and returns nil. Calls to methods ending in Async are not
 * awaited, so the script continues without waiting for them.
 */
using System;
using MoonSharp.Interpreter;

namespace Obdenix.Runtime.Scripting
{
    [MoonSharpModule(Namespace = "sip")]
    class SipModule
    {
        public static void MoonSharpInit(Table globalTable, Table ioTable)
        {
        }

        [MoonSharpModuleMethod(Name = "call")]
        public static DynValue Call(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count != 1)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'callNumber'");
            }

            // The number must be a string, not a Lua number, so it is passed to CallAsync exactly
            // as written.
            var number = args.AsType(0, "call", DataType.String, false).String;

            RuntimePage.Current.ViewerEngine.SipManager.CallAsync(number);

            return DynValue.Nil;
        }

        [MoonSharpModuleMethod(Name = "acceptcall")]
        public static DynValue AcceptCall(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            RuntimePage.Current.ViewerEngine.SipManager.AnswerCallAsync();

            return DynValue.Nil;
        }

        [MoonSharpModuleMethod(Name = "declinecall")]
        public static DynValue DeclineCall(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            RuntimePage.Current.ViewerEngine.SipManager.EndCurrentCall();

            return DynValue.Nil;
        }

        [MoonSharpModuleMethod(Name = "sendtts")]
        public static DynValue SendTts(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count != 1)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'sendtts'");
            }

            var number = args.AsType(0, "sendtts", DataType.String, false).String;

            RuntimePage.Current.ViewerEngine.SipManager.SendTtsAsync(number);

            return DynValue.Nil;
        }

        [MoonSharpModuleMethod(Name = "sendnumbersignal")]
        public static DynValue SendDtmf(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count != 1)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'sendnumbersignal'");
            }

            var digit = args.AsType(0, "sendnumbersignal", DataType.Number, false).Number;
            // This starting value is always replaced, or the method throws, so it never reaches
            // SendDtmfAsync.
            var dtmfCode = (byte)0x10;

            try
            {
                // Convert.ToByte rounds to the nearest integer, sending halves to the even
                // neighbour, and throws for results outside 0 to 255: 3.6 becomes 4, 2.5 becomes 2
                // and -1 throws.
                dtmfCode = Convert.ToByte(digit);
                // Only 0 through 9 pass; a larger byte is rejected through the same catch as an
                // overflow.
                if (dtmfCode > 9)
                    throw new Exception();
            }
            catch
            {
                // Any failure in the conversion or the range check becomes this MessageException,
                // which replaces the original exception.
                throw new MessageException("Input value must be between 0 and 15.");
            }

            RuntimePage.Current.ViewerEngine.SipManager.SendDtmfAsync(dtmfCode);

            return DynValue.Nil;
        }
    }
}
