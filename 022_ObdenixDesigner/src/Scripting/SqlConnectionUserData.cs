/*
 * Exposes a SQL Server connection description to Lua scripts. The read-only properties forward to
 * the wrapped SqlServerConnectionInfo. The static execute methods check only the number and types
 * of their arguments and then return fixed results: Execute gives a new empty list element,
 * ExecuteNonQuery the number 0, and ExecuteStoredProcedure a TablePassThroughUserData.
 */
using Obdenix.Localization;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Properties;
using System;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Common.Exceptions;

namespace Obdenix.Designer.Scripting
{
    /// <summary>
    /// Provides user accessible functions and properties
    /// </summary>
    [MoonSharpUserData]
    internal class SqlConnectionUserData : ConnectionUserData<SqlServerConnectionInfo>
    {
        public SqlConnectionUserData(SqlServerConnectionInfo sqlConnectionInfo)
            : base(sqlConnectionInfo)
        {
        }

        [MoonSharpVisible(true)]
        public string ServerName => Value.Server;

        [MoonSharpVisible(true)]
        public string UserName => Value.UserName;

        [MoonSharpVisible(true)]
        public string Password => Value.Password;

        [MoonSharpVisible(true)]
        public string DatabaseName => Value.Catalog;

        [MoonSharpVisible(true)]
        public void Open()
        {
        }

        [MoonSharpVisible(true)]
        public void Close()
        {
        }

        /// <summary>
        /// The ScriptExecutionContext and CallbackArguments signature makes MoonSharp hand the raw
        /// script arguments to this method, so the method checks count and types itself.
        /// </summary>
        [MoonSharpVisible(true)]
        public static DynValue Execute(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count != 1)
            {
                throw new ScriptRuntimeException(ResourcesHelper.GetValue("_General_WrongNumberOfArgumentsTo_execute_"));
            }
            // With allowNil false this throws a script error unless the single argument is a
            // string, so nil is rejected too.
            args.AsType(0, "execute", DataType.String, false);
            var list = new ListElementUserData(new ListElementInfo());
            return UserData.Create(list); 
        }

        [MoonSharpVisible(true)]
        public static DynValue ExecuteNonQuery(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count != 1)
            {
                throw new ScriptRuntimeException(ResourcesHelper.GetValue("_General_WrongNumberOfArgumentsTo_executeNonQuery_"));
            }
            args.AsType(0, "executeNonQuery", DataType.String, false);

            return DynValue.NewNumber(0);
        }
        
        [MoonSharpVisible(true)]
        public static DynValue ExecuteStoredProcedure(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Takes the procedure name, then an optional parameter table, then an optional flag,
            // so calls with 0 or with 4 or more arguments fail here.
            if (args.Count < 1 || args.Count > 3)
            {
                throw new ScriptRuntimeException($"{ResourcesHelper.GetValue("SqlModule_WrongNumberOfArgumentsTo_executeStoredProcedure_")}");
            }

            var storedProcedureName = args.AsType(0, "executeStoredProcedure", DataType.String, false);

            // With allowNil true the second and third arguments may be nil. Any other value must
            // have the stated type, or AsType throws a script error.
            var tableListParameter = args.AsType(1, "executeStoredProcedure", DataType.Table, true);

            var returnValueIsESTable = args.AsType(2, "executeStoredProcedure", DataType.Boolean, true);

            // The returned user data is the same whatever name, table or flag the script passed.
            var passThroughResult = new TablePassThroughUserData();
            return UserData.Create(passThroughResult);
        }

    }
}
