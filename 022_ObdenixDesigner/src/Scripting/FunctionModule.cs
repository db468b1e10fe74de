/*
 * Registers two global helpers: alternate picks between two values by the parity of a condition,
 * and rndval returns one of its arguments at random.
 */
using MoonSharp.Interpreter;
using System;

namespace Obdenix.Designer.Scripting
{
    [MoonSharpModule()]
    internal class FunctionModule
    {
        public static void MoonSharpInit(Table globalTable, Table ioTable) { }

        [MoonSharpModuleMethod(Name = "alternate")]
        public static DynValue Alternate(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count != 3)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'alternate'");
            }

            DynValue value1;
            DynValue value2;
            // Numbers are used as they are; other values become 1 when truthy and 0 otherwise. So
            // 4 or false picks the second argument, while 3, 2.5 or true picks the third.
            var condition = args[0].CastToNumber() ?? (args[0].CastToBool() ? 1 : 0);
            value1 = args[1];
            value2 = args[2];

            return condition % 2 == 0 ? value1 : value2;
        }

        [MoonSharpModuleMethod(Name = "rndval")]
        public static DynValue RndVal(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count == 0)
            {
                return DynValue.Nil;
            }
            else if (args.Count == 1)
            {
                return args[0];
            }

            var rnd = new Random();
            // Next returns 0 to 4n - 2, which is reduced modulo the argument count n. With two
            // arguments, the draws 0 to 6 map to indices 0, 1, 0, 1, 0, 1, 0.
            var parity = rnd.Next(0, (args.Count * 4) - 1);
            var result = parity % args.Count;

            return args[result];
        }
    }
}
