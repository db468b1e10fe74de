/*
 * Defines the Lua "sql" module. sqlescapestring takes exactly one argument and returns an empty
 * string whatever that argument is. The four other functions throw a MessageException that names
 * the connections.getfromid replacement, so old scripts stop with a readable message.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Common.Exceptions;

namespace Obdenix.Designer.Scripting
{
    /// <summary>
    /// SQL
    /// </summary>
    [MoonSharpModule(Namespace = "sql")]
    internal class SqlModule
    {
        /// <summary>
        /// Registration hook; nothing is added to the tables.
        /// </summary>
        public static void MoonSharpInit(Table globalTable, Table ioTable)
        {
        }


        [MoonSharpModuleMethod(Name = "sqlescapestring")]
        public static DynValue SqlEscapeString(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Only the count is checked; the argument itself is never read, so a number or nil
            // passes.
            if (args.Count != 1)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'sqlescapestring'");
            }

            return DynValue.NewString(string.Empty);
        }

        [MoonSharpModuleMethod(Name = "createconnection")]
        public static DynValue CreateConnection(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Throws for any arguments, including none.
            throw new MessageException(ResourcesHelper.GetValue("General_Method_0_DeprecatedUse_1_Instead", "sql.createconnection(..)", "connections.getfromid(\"<connectionId>\")"));
        }


        [MoonSharpModuleMethod(Name = "execute")]
        public static DynValue Execute(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            throw new MessageException(ResourcesHelper.GetValue("General_Method_0_DeprecatedUse_1_Instead", "sql.execute(..)", "connections.getfromid(\"<connectionId>\").execute()"));
        }


        [MoonSharpModuleMethod(Name = "executenonquery")]
        public static DynValue ExecuteNonQuery(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            throw new MessageException(ResourcesHelper.GetValue("General_Method_0_DeprecatedUse_1_Instead", "sql.executenonquery(..)", "connections.getfromid(\"<connectionId>\").executenonquery()"));
        }


        [MoonSharpModuleMethod(Name = "executestoredprocedure")]
        public static DynValue ExecuteStoredProcedure(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Each deprecated call maps to the method of the same name on the connection object,
            // here executestoredprocedure.
            throw new MessageException(ResourcesHelper.GetValue("General_Method_0_DeprecatedUse_1_Instead", "sql.executestoredprocedure(..)", "connections.getfromid(\"<connectionId>\").executestoredprocedure()"));
        }
    }
}
