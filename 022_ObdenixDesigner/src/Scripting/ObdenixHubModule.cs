/*
 * Defines the Lua "obdenixhub" module, whose functions read none of their arguments and return
 * fixed values. checkconnection, sendinfo, sendwarning and sendproblem return true, and geturl
 * returns the string "test". The setters, the two join functions and savebase64 return nil.
 * Nothing is stored, so a value passed to seturl is not seen by a later geturl.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting
{
    /// <summary>
    /// ObdenixHub
    /// </summary>
    [MoonSharpModule(Namespace = "obdenixhub")]
    internal class ObdenixHubModule
    {
        /// <summary>
        /// Registration hook; it leaves the tables unchanged.
        /// </summary>
        public static void MoonSharpInit(Table globalTable, Table ioTable)
        {
        }

        /// <summary>
        /// Always true, so scripts that branch on the connection check take the connected path.
        /// </summary>
        [MoonSharpModuleMethod(Name = "checkconnection")]
        public static DynValue CheckHubConnection(ScriptExecutionContext executionContext, CallbackArguments arguments)
        {
            return DynValue.NewBoolean(true);
        }

        [MoonSharpModuleMethod(Name = "geturl")]
        public static DynValue GetVisualizationHubUrl(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return DynValue.NewString("test");
        }

        [MoonSharpModuleMethod(Name = "seturl")]
        public static DynValue SetVisualizationHubUrl(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Returns nil rather than a status, so a script cannot tell success from failure by
            // the result.
            return DynValue.Nil;
        }


        [MoonSharpModuleMethod(Name = "setgroupkey")]
        public static DynValue SetVisualizationHubGroupKey(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return DynValue.Nil;
        }


        [MoonSharpModuleMethod(Name = "joinobdenixhub")]
        public static DynValue JoinObdenixHub(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return DynValue.Nil;
        }


        [MoonSharpModuleMethod(Name = "joinobdenixhubonline")]
        public static DynValue JoinObdenixHubOnline(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return DynValue.Nil;
        }


        /// <summary>
        /// Accepts any arguments and returns nil without decoding anything.
        /// </summary>
        [MoonSharpModuleMethod(Name = "savebase64")]
        public static DynValue SaveBase64(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return DynValue.Nil;
        }


        /// <summary>
        /// Reports success for any message, including a call with no arguments.
        /// </summary>
        [MoonSharpModuleMethod(Name = "sendinfo")]
        public static DynValue SendInfo(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return DynValue.NewBoolean(true);
        }


        [MoonSharpModuleMethod(Name = "sendwarning")]
        public static DynValue SendWarning(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return DynValue.NewBoolean(true);
        }


        [MoonSharpModuleMethod(Name = "sendproblem")]
        public static DynValue SendProblem(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            return DynValue.NewBoolean(true);
        }
    }
}
