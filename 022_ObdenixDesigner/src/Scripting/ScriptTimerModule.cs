/*
 * Defines the Lua "timer" module, whose create function wraps a number interval and a Lua function
 * in a ScriptTimerUserData and returns it to the script as userdata.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting
{
    [MoonSharpModule(Namespace = "timer")]
    internal class ScriptTimerModule
    {
        public static void MoonSharpInit(Table globalTable, Table ioTable)
        {
        }


        [MoonSharpModuleMethod(Name = "create")]
        public static DynValue Create(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count != 2)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'create'");
            }

            var interval = args.AsType(0, "create", DataType.Number).Number;
            // Both argument types are enforced by AsType; for example, a table passed as the
            // interval raises a script error.
            var closure = args.AsType(1, "create", DataType.Function).Function;

            return UserData.Create(new ScriptTimerUserData(interval, closure));
        }
    }
}
