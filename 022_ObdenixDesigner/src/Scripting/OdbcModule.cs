/*
 * Keeps the old Lua "odbc" functions so that scripts calling them fail with a readable message.
 * Each function throws a MessageException naming the connection-object call to use instead,
 * whatever arguments it gets.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Common.Exceptions;

namespace Obdenix.Designer.Scripting
{
    /// <summary>
    /// ODBC
    /// </summary>
    // ReSharper disable once IdentifierTypo
    [MoonSharpModule(Namespace = "odbc")]
    internal class OdbcModule
    {
        /// <summary>
        /// Registration hook; the module adds nothing to the tables.
        /// </summary>
        public static void MoonSharpInit(Table globalTable, Table ioTable)
        {
        }


        [MoonSharpModuleMethod(Name = "createconnection")]
        public static DynValue CreateConnection(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // The message's second slot holds the replacement, here connections.getfromid with a
            // connection id.
            throw new MessageException(ResourcesHelper.GetValue("General_Method_0_DeprecatedUse_1_Instead", "odbc.createconnection(..)", "connections.getfromid(\"<connectionId>\")"));
        }


        [MoonSharpModuleMethod(Name = "execute")]
        public static DynValue Execute(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Throws before any argument is read, so even a correctly formed old call fails.
            throw new MessageException(ResourcesHelper.GetValue("General_Method_0_DeprecatedUse_1_Instead", "odbc.execute(..)", "connections.getfromid(\"<connectionId>\").execute()"));
        }


        [MoonSharpModuleMethod(Name = "executenonquery")]
        public static DynValue ExecuteNonQuery(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            throw new MessageException(ResourcesHelper.GetValue("General_Method_0_DeprecatedUse_1_Instead", "sql.executenonquery(..)", "connections.getfromid(\"<connectionId>\").executenonquery()"));
        }
    }
}
