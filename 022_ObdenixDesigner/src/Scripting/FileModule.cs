/*
 * Registers file.writebase64 for scripts; the function requires exactly three arguments and then
 * returns nil without using them.
 */
using MoonSharp.Interpreter;

namespace Obdenix.Designer.Scripting
{
    [MoonSharpModule(Namespace = "file")]
    internal class FileModule
    {
        public static void MoonSharpInit(Table globalTable, Table ioTable) { }

        [MoonSharpModuleMethod(Name = "writebase64")]
        public static DynValue WriteBase64(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count != 3)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'writebase64'");
            }

            return DynValue.Nil;
        }
    }
}
