/*
 * Registers json.parse and json.getvaluefrompath for scripts. parse takes exactly one argument and
 * returns a new empty table owned by the calling script. getvaluefrompath checks for two or three
 * string arguments and returns the string "OK".
 */
using MoonSharp.Interpreter;

namespace Obdenix.Designer.Scripting
{
    [MoonSharpModule(Namespace = "json")]
    public class JsonModule
    {
        public const string GetValueFromPathName = "getvaluefrompath";

        [MoonSharpModuleMethod(Name = "parse")]
        public static DynValue Parse(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count != 1)
            {
                // The count error here is an ArgumentException, while getvaluefrompath uses
                // ScriptRuntimeException.
                throw new System.ArgumentException("json.parse expects one parameter.");
            }

            return DynValue.NewTable(executionContext.GetScript());
        }

        [MoonSharpModuleMethod(Name = GetValueFromPathName)]
        public static DynValue GetValueFromPath(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count is not 2 and not 3)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'getvaluefrompath'");
            }
            // AsType raises a script error for a non-string argument; the values themselves are
            // discarded.
            _ = args.AsType(0, GetValueFromPathName, DataType.String, false).String;
            _ = args.AsType(1, GetValueFromPathName, DataType.String, false).String;
            if (args.Count == 3)
            {
                _ = args.AsType(2, GetValueFromPathName, DataType.String, false).String;
            }

            return DynValue.NewString("OK");
        }
    }
}
