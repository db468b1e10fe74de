/*
 * Registers a Lua module named oracle whose three functions each throw a MessageException. The
 * exception carries a localized deprecation text naming the replacement call through
 * connections.getfromid.
 */
using MoonSharp.Interpreter;
using Obdenix.Common.Exceptions;

namespace Obdenix.Designer.Scripting.Modules
{
    [MoonSharpModule(Namespace = "oracle")]
    internal class OracleModule
    {
        /// <summary>
        /// Called by MoonSharp on registration; the module keeps no state.
        /// </summary>
        public static void MoonSharpInit(Table globalTable, Table ioTable)
        {
            // Nothing to do here!
        }

        [MoonSharpModuleMethod(Name = "createconnection")]
        public static DynValue CreateConnection(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // The resource text is given two arguments: the old call and its replacement, here
            // "oracle.createconnection(..)" and "connections.getfromid(\"<connectionId>\")".
            throw new MessageException(ResourcesHelper.GetValue("General_Method_0_DeprecatedUse_1_Instead", "oracle.createconnection(..)", "connections.getfromid(\"<connectionId>\")"));
        }

        [MoonSharpModuleMethod(Name = "execute")]
        public static DynValue Execute(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Same pattern; the replacement named here is the execute method on the object
            // returned by connections.getfromid.
            throw new MessageException(ResourcesHelper.GetValue("General_Method_0_DeprecatedUse_1_Instead", "oracle.execute(..)", "connections.getfromid(\"<connectionId>\").execute()"));
        }

        [MoonSharpModuleMethod(Name = "executenonquery")]
        public static DynValue ExecuteNonQuery(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            throw new MessageException(ResourcesHelper.GetValue("General_Method_0_DeprecatedUse_1_Instead", "oracle.executenonquery(..)", "connections.getfromid(\"<connectionId>\").executenonquery()"));
        }
    }
}
