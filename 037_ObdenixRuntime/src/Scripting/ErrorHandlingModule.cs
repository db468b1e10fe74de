/*
 * Gives scripts protected calls in the style of Lua's pcall. trycatch runs a function in a fresh
 * coroutine of the owning script and turns any .NET exception into an error userdata built by
 * ErrorHelper.CreateError; trycatchfn also passes that error to a handler function first. Both
 * build their result through MakeReturnTuple, which puts a success flag first and flattens
 * returned tuples behind it.
 */
namespace Obdenix.Runtime.Scripting
{
    using System;
    using System.Collections.Generic;
    using MoonSharp.Interpreter;
    using Obdenix.Designer.Scripting;

    [MoonSharpModule]
    public class ErrorHandlingModule
    {
        /// <summary>
        /// These script-visible names are shared by the attributes and the argument errors below.
        /// </summary>
        public const string TryCatchFuncName = "trycatch";
        public const string TryCatchFnFuncName = "trycatchfn";

        [MoonSharpModuleMethod(Name = TryCatchFuncName)]
        public static DynValue TryCatch(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count == 0)
                throw ScriptRuntimeException.BadArgumentValueExpected(0, TryCatchFuncName);

            var function = args[0];
            if (function.Type != DataType.Function)
                throw new ScriptRuntimeException("attempt to trycatch a non-function");

            // Every argument after the function is passed on to it, and with only the function
            // given the array is empty.
            var restOfArgs = new DynValue[args.Count - 1];
            for (var i = 1; i < args.Count; i++)
            {
                restOfArgs[i - 1] = args[i];
            }

            try
            {
                // The function runs as a new coroutine, and an error raised inside it arrives here
                // as an exception that the catch turns into a false result instead of ending the
                // calling script.
                var executionResult = executionContext.OwnerScript.CreateCoroutine(function).Coroutine.Resume(restOfArgs);
                return MakeReturnTuple(true, new[] { executionResult });
            }
            catch (Exception ex)
            {
                var exernalException = UserData.Create(ErrorHelper.CreateError(ex));

                return MakeReturnTuple(false, new[] { exernalException });
            }
        }

        // alternative version of trycatch (above function), allows for a second parameter: an error handler function
        // errorHandler is called on error before the value returned from catch is returned
        // parameters expected: try-function, error-handler-function, [function parameters, ...]
        [MoonSharpModuleMethod(Name = TryCatchFnFuncName)]
        public static DynValue TryCatchFn(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count == 0)
                throw ScriptRuntimeException.BadArgumentValueExpected(0, TryCatchFnFuncName);

            // With no handler, or with a second argument that is not a function, the call falls
            // back to trycatch with all arguments, so that second value becomes the function's
            // first parameter.
            if (args.Count == 1)
            {
                return TryCatch(executionContext, args);
            }

            var errorHandlerFunc = args[1];
            if (errorHandlerFunc.Type != DataType.Function)
            {
                return TryCatch(executionContext, args);
            }

            var function = args[0];
            if (function.Type != DataType.Function)
                throw new ScriptRuntimeException("attempt to trycatchfn a non-function");

            var restOfArgs = new DynValue[args.Count - 2];
            for (var i = 2; i < args.Count; i++)
            {
                restOfArgs[i - 2] = args[i];
            }

            try
            {
                var executionResult = executionContext.OwnerScript.CreateCoroutine(function).Coroutine.Resume(restOfArgs);
                return MakeReturnTuple(true, new[] { executionResult });
            }
            catch (Exception ex)
            {
                var exernalException = UserData.Create(ErrorHelper.CreateError(ex));
                // The handler's return value is ignored. If the handler itself throws, that
                // exception leaves this method because it is raised inside the catch block.
                executionContext.Call(errorHandlerFunc, exernalException);
                return MakeReturnTuple(false, new[] { exernalException });
            }
        }

        public static DynValue MakeReturnTuple(bool retstat, DynValue[] values)
        {
            // Flattening first means a function that returns several values yields them as
            // separate results: returning 1, "void" gives the tuple true, 1, nil.
            values = FlattenTuples(values);

            var dyn = new DynValue[values.Length + 1];

            for (var i = 0; i < values.Length; i++)
            {
                var value = values[i];
                // Nil, NaN and the string "void" are all passed on as nil.
                if (value.IsNilOrNan() || (value.Type == DataType.String && value.String == "void"))
                {
                    dyn[i + 1] = DynValue.Nil;
                }
                else
                {
                    dyn[i + 1] = value;
                }
            }

            // Slot 0 holds the status flag, so results start at index 1.
            dyn[0] = DynValue.NewBoolean(retstat);

            return DynValue.NewTuple(dyn);
        }

        public static DynValue[] FlattenTuples(DynValue[] values)
        {
            if (values != null)
            {
                var newValues = new List<DynValue>();

                foreach (var val in values)
                {
                    // Only one level is flattened: a tuple nested inside a tuple stays as one
                    // value, and null entries are copied as they are.
                    if (val != null && val.Type == DataType.Tuple)
                    {
                        newValues.AddRange(val.Tuple);
                    }
                    else
                    {
                        newValues.Add(val);
                    }
                }
                return newValues.ToArray();
            }
            else
                return values;
        }
    }
}
