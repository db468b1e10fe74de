/*
 * Adds two small value-picking helpers for scripts, registered without a namespace: alternate
 * chooses between two values by parity, and rndval returns one of its arguments at random.
 */
namespace Obdenix.Runtime.Scripting
{
    using System;
    using global::MoonSharp.Interpreter;
    using global::MoonSharp.Interpreter.Interop;

    [MoonSharpModule]
    public class FunctionModule
    {
        public static void MoonSharpInit(Table globalTable, Table ioTable)
        {
        }

        [MoonSharpModuleMethod(Name = "alternate")]
        public static DynValue Alternate(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count != 3)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'alternate'");
            }

            // Numbers and numeric strings convert directly; anything else falls back to
            // truthiness, so true counts as 1 and nil or false as 0. Example: alternate(3, "a",
            // "b") gives "b" and alternate(4, "a", "b") gives "a".
            var number = (double)(args[0].CastToNumber() ?? (args[0].CastToBool() ? 1 : 0));
            var first = args[1];
            var second = args[2];

            return number % 2 != 0 ? second : first;
        }

        [MoonSharpModuleMethod(Name = "rndval")]
        public static DynValue Rndval(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count == 0)
            {
                return DynValue.Nil;
            }

            if (args.Count == 1)
            {
                return args[0];
            }

            // With n arguments the draw lies in 0 to 4n-2 and the modulo maps it onto an index;
            // for n = 3 the draw is 0 to 10.
            var seed = new Random().Next(0, args.Count * 4 - 1);
            return args[seed % args.Count];
        }
    }
}
