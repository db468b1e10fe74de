/*
 * Gives scripts two global functions, keytostring and modifiertostring, that turn a VKeys or
 * VKeyModifiers userdata value into the .NET ToString text of that value. Both return an empty
 * string when called with no arguments or with userdata that wraps some other type.
 */
namespace Obdenix.Runtime.Scripting
{
    using MoonSharp.Interpreter;

    [MoonSharpModule]
    public class ConversionModule
    {
        public static void MoonSharpInit(Table globalTable, Table ioTable)
        {
        }

        [MoonSharpModuleMethod(Name = "keytostring")]
        public static DynValue KeyToString(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            var result = string.Empty;
            if (args.Count > 0)
            {
                // AsType raises a script error when the first argument is not userdata, and nil is
                // refused too because the last argument is false.
                var input = args.AsType(0, "keytostring", DataType.UserData, false)?.ToObjectValue();
                if (input is VKeys keys)
                    result = keys.ToString();
            }

            return DynValue.NewString(result);
        }

        [MoonSharpModuleMethod(Name = "modifiertostring")]
        public static DynValue ModifierToString(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            var result = string.Empty;
            if (args.Count > 0)
            {
                var input = args.AsType(0, "modifiertostring", DataType.UserData, false)?.ToObjectValue();
                if (input is VKeyModifiers modifiers)
                    result = modifiers.ToString();
            }

            return DynValue.NewString(result);
        }
    }
}
