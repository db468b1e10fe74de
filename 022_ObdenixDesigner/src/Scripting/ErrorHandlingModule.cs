/*
 * Adds global trycatch and trycatchfn functions that run a script function in a fresh coroutine
 * and turn any exception into a return value instead of stopping the script. Both return a tuple
 * built by MakeReturnTuple: a success flag, then either the function's results or an error
 * userdata from ErrorHelper.CreateError. trycatchfn also hands that error to a handler function
 * before returning.
 */
using MoonSharp.Interpreter;
using System;
using System.Collections.Generic;

namespace Obdenix.Designer.Scripting
{
    [MoonSharpModule()]
    public class ErrorHandlingModule
    {
        public const string TryCatchFuncName = "trycatch";
        public const string TryCatchFnFuncName = "trycatchfn";

        [MoonSharpModuleMethod(Name = TryCatchFuncName)]
        public static DynValue TryCatch(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count == 0)
                throw ScriptRuntimeException.BadArgumentValueExpected(0, TryCatchFuncName);

            DynValue function = args[0];

            if (function.Type != DataType.Function)
                throw new ScriptRuntimeException("attempt to trycatch a non-function");

            // Every argument after the function is passed on in order, so trycatch(f, 1, 2) calls
            // f(1, 2).
            DynValue[] passAlongArgs = new DynValue[args.Count - 1];

            for (int i = 1; i < args.Count; i++)
                passAlongArgs[i - 1] = args[i];

            try
            {
                // A tuple returned by Resume is spread by MakeReturnTuple, so f returning 1, 2
                // gives true, 1, 2.
                DynValue result = executionContext.OwnerScript.CreateCoroutine(function).Coroutine.Resume(passAlongArgs);

                return MakeReturnTuple(true, result);
            }
            catch (Exception ex)
            {
                // Catching Exception covers both script runtime errors and other .NET exceptions
                // raised during the call.
                return MakeReturnTuple(false, UserData.Create(ErrorHelper.CreateError(ex)));
            }
        }


        [MoonSharpModuleMethod(Name = "trycatchfn")]
        public static DynValue TryCatchFn(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count == 0)
                throw ScriptRuntimeException.BadArgumentValueExpected(0, TryCatchFnFuncName);
            else if (args.Count == 1)
                return TryCatch(executionContext, args);

            DynValue catchFunction = args[1];

            if (catchFunction.Type != DataType.Function)
                return TryCatch(executionContext, args);

            DynValue tryFunction = args[0];

            if (tryFunction.Type != DataType.Function)
                throw new ScriptRuntimeException("attempt to trycatchfn a non-function");

            DynValue[] passAlongArgs = new DynValue[args.Count - 2];

            for (int i = 2; i < args.Count; i++)
                passAlongArgs[i - 2] = args[i];

            try
            {
                DynValue result = executionContext.OwnerScript.CreateCoroutine(tryFunction).Coroutine.Resume(passAlongArgs);

                return MakeReturnTuple(true, result);
            }
            catch (Exception ex)
            {
                DynValue error = UserData.Create(ErrorHelper.CreateError(ex));

                // The handler runs in the current context before the failure tuple is returned. An
                // exception thrown by the handler is not caught here and leaves trycatchfn.
                executionContext.Call(catchFunction, error);

                return MakeReturnTuple(false, error);
            }
        }



        /// <summary>
        /// Flattens tuples one level, maps nil, NaN and the string "void" to nil, and puts the flag
        /// first. For example, true with 1 and "void" becomes true, 1, nil.
        /// </summary>
        static public DynValue MakeReturnTuple(bool retstat, params DynValue[] values)
        {
            values = FlattenTuples(values);
            DynValue[] output = new DynValue[values.Length + 1];

            for (int i = 0; i < values.Length; i++)
            {
                var value = values[i];
                if (value.IsNilOrNan() || (value.Type == DataType.String && value.String == "void"))
                {
                    output[i + 1] = DynValue.Nil;
                }
                else
                {
                    output[i + 1] = value;
                }
            }

            output[0] = DynValue.NewBoolean(retstat);
            return DynValue.NewTuple(output);
        }

        /// <summary>
        /// Tuple contents are spread one level only; null entries and a null array pass through
        /// unchanged.
        /// </summary>
        public static DynValue[] FlattenTuples(DynValue[] values)
        {
            if (values != null)
            {
                List<DynValue> result = new List<DynValue>();

                foreach (var val in values)
                {
                    if (val != null && val.Type == DataType.Tuple)
                        result.AddRange(val.Tuple);
                    else
                        result.Add(val);
                }

                return result.ToArray();
            }
            else
            {
                return values;
            }
        }
    }
}
