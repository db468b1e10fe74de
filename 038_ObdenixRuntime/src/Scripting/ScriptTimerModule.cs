/*
 * Gives scripts a timer constructor: timer.create(seconds, function) requires exactly two
 * arguments and returns them to the script wrapped in a ScriptTimerUserData.
 */
using System;
using MoonSharp.Interpreter;

namespace Obdenix.Runtime.Scripting
{
    [Obsolete]
    [MoonSharpModule(Namespace="timer")]
    class ScriptTimerModule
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

            // The seconds value is not validated, so zero, negative or fractional numbers reach
            // ScriptTimerUserData unchanged.
            var seconds = args.AsType(0, "create", DataType.Number, false).Number;
            var closure = args.AsType(1, "create", DataType.Function, false).Function;

            return UserData.Create(new ScriptTimerUserData(seconds, closure));
        }
    }
}
