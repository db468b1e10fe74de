using System;
using System.Collections.Generic;
using Obdenix.Runtime.Scripting;
using MoonSharp.Interpreter;
using Obdenix.Runtime;

namespace Obdenix.Runtime.Scripting
{
	// We need an empty module in case the interpreter isn't the one calling the init code to perform
	// the registration of the globals
	[MoonSharpModule(Namespace="__internal__")]
	internal class InternalModule
	{
		public static void MoonSharpInit(Table globalTable, Table ioTable)
		{
		}

		[MoonSharpModuleMethod(Name = "__checkfuncparams__")]
		public static DynValue __CheckFuncParams__(ScriptExecutionContext executionContext, CallbackArguments args)
		{
			// The first argument must be a Lua string naming the function; any other type makes
			// MoonSharp raise a script error here.
			string functionName = args.AsType(0, "__checkfuncparams__", DataType.String).String;

			var function = RuntimePage.Current.ViewerEngine.Obdenix.FunctionScriptCollection[functionName];
			// An unknown function name skips the check and returns nil.
			if (function != null)
			{
				var parameterNames = new List<string>();
				var parameterValues = new Dictionary<string, object>();
				// Every declared parameter starts as null, so parameters the script did not pass
				// are still checked as null values.
				foreach (var param in function.Parameters)
				{
					parameterNames.Add(param.ParameterName);
					parameterValues.Add(param.ParameterName, null);
				}
				if (args.Count > 1)
				{
					// Arguments after the name map by position onto declared parameters; an extra
					// argument beyond the declared count throws an index error.
					for (int i = 1; i < args.Count; i++)
					{
						object val = args[i].ToObject();
						parameterValues[parameterNames[i - 1]] = val;
					}
				}

				string errMsg;
				if (!function.CheckFunctionParameters(parameterValues, out errMsg))
				{
					// ShowMessageOnly is set so the check message is shown by itself, tagged with
					// the function name.
					throw new MessageException($"{errMsg} [Function={functionName}]")
					{
						ShowMessageOnly = true
					};
				}
			}

			return DynValue.Nil;
		}

		[MoonSharpModuleMethod(Name = "__checkflowtriggers__")]
		public static DynValue __CheckFlowTriggers__(ScriptExecutionContext executionContext, CallbackArguments args)
		{
			string functionName = args.AsType(0, "__checkflowtriggers__", DataType.String).String;

			var function = RuntimePage.Current.ViewerEngine.Obdenix.FunctionScriptCollection[functionName];
			// Flows are started only for a function found in the collection; unknown names do
			// nothing.
			if (function != null)
			{
				RuntimePage.Current.ViewerEngine.FlowManager.StartFlowsTriggeredByFunction(function.Name);
			}

			return DynValue.Nil;
		}

		// Function scripts with flow triggers wrap their body in this: the body's result is
		// returned, and the second function runs after the body even when the body fails.
		[MoonSharpModuleMethod(Name = "__with_finally__")]
		public static DynValue __WithFinally__(ScriptExecutionContext executionContext, CallbackArguments args)
		{
			DynValue body = args.AsType(0, "__with_finally__", DataType.Function);
			DynValue finallyFunction = args.AsType(1, "__with_finally__", DataType.Function);

			try
			{
				return executionContext.Call(body);
			}
			finally
			{
				executionContext.Call(finallyFunction);
			}
		}
	}
}
