/*
 * Lua helpers under the __internal__ namespace used around function scripts. One checks call
 * arguments against a function script's declared parameters, one starts the flows a function
 * triggers, and one runs a body with a cleanup call that always follows it. The check and trigger
 * helpers look the function up by name in RuntimeApplicationData.FunctionScriptCollection; an
 * unknown name makes them do nothing and return nil.
 */
using System;
using System.Collections.Generic;
using MoonSharp.Interpreter;
using Obdenix.HUB.RuntimeWrapper.Core;
using Obdenix.Runtime;

namespace Obdenix.HUB.RuntimeWrapper.Scripting.Modules;

[MoonSharpModule(Namespace = "__internal__")]
internal class InternalModule
{
    /// <summary>
    /// MoonSharp calls this when the module is registered; there is nothing to set up.
    /// </summary>
    public static void MoonSharpInit(Table globalTable, Table ioTable)
    {
    }

    [MoonSharpModuleMethod(Name = "__checkfuncparams__")]
    public static DynValue CheckFuncParams(ScriptExecutionContext executionContext,
        CallbackArguments args)
    {
        string functionName = args.AsType(0, "__checkfuncparams__", DataType.String).String;

        FunctionScript? script = RuntimeApplicationData.FunctionScriptCollection[functionName];

        if (script is not null)
        {
            List<string> parameterNames = new();
            // Every declared parameter starts as null, so any parameter the caller leaves out is
            // checked as null.
            Dictionary<string, object?> parameterDictionary = new();

            foreach (FunctionScriptParameter parameter in script.Parameters)
            {
                parameterNames.Add(parameter.ParameterName);
                parameterDictionary.Add(parameter.ParameterName, null);
            }

            if (args.Count > 1)
            {
                // Argument 0 is the function name, so argument i fills declared parameter i-1: for
                // f(a, b) called with ("f", 5), a is 5 and b stays null.
                for (int i = 1; i < args.Count; i++)
                {
                    object? parameterValue = args[i].ToObject();

                    parameterDictionary[parameterNames[i - 1]] = parameterValue;
                }
            }

            // A failed check becomes a script error that carries the function name.
            if (!script.CheckFunctionParameters(parameterDictionary, out string errorMessage))
            {
                throw new Exception(errorMessage + $" [Function={functionName}]");
            }
        }

        return DynValue.Nil;
    }

    [MoonSharpModuleMethod(Name = "__checkflowtriggers__")]
    public static DynValue CheckFlowTriggers(ScriptExecutionContext executionContext,
        CallbackArguments args)
    {
        string functionName = args.AsType(0, "__checkflowtriggers__", DataType.String).String;

        FunctionScript? script = RuntimeApplicationData.FunctionScriptCollection[functionName];
        if (script is not null)
        {
            // Run for one flow, the function starts only that flow; the mark is taken off first, so the steps the
            // flow dispatches from here do not carry it.
            var triggered = ExternalFunctionManager.TriggeredFlow.Value;
            // When no triggered mark matches this function, a null flow id is passed, and
            // StartFlowsTriggeredByFunction decides which flows to start.
            Guid? flowId = null;
            if (triggered?.FunctionName == script.Name)
            {
                flowId = triggered.Value.FlowId;
                ExternalFunctionManager.TriggeredFlow.Value = null;
            }

            RuntimeApplication.Current.FlowManager.StartFlowsTriggeredByFunction(script.Name, flowId);
        }

        return DynValue.Nil;
    }

    /// <summary>
    /// Runs the body function, then the finally function even when the body fails; returns the
    /// body's result. Function scripts with flow triggers wrap their body in it.
    /// </summary>
    [MoonSharpModuleMethod(Name = "__with_finally__")]
    public static DynValue WithFinally(ScriptExecutionContext executionContext,
        CallbackArguments args)
    {
        DynValue body = args.AsType(0, "__with_finally__", DataType.Function);
        DynValue finallyFunction = args.AsType(1, "__with_finally__", DataType.Function);

        try
        {
            return executionContext.Call(body);
        }
        finally
        {
            // If the finally function throws, its error replaces any error from the body.
            executionContext.Call(finallyFunction);
        }
    }
}
