/*
 * Gives scripts an Oracle connection object whose execute and executeNonQuery functions check
 * their arguments and return fixed results: a wrapper around a new, empty list and the number 0.
 */
namespace Obdenix.Designer.Scripting
{
    using MoonSharp.Interpreter;
    using MoonSharp.Interpreter.Interop;
    using Obdenix.Designer.ConnectionManager;
    using Obdenix.Designer.DataModels;

    internal class OracleConnectionUserData : ConnectionUserData<OracleConnectionInfo>
    {
        [MoonSharpVisible(true)]
        public string ConnectionString { get; }

        public OracleConnectionUserData(OracleConnectionInfo oracleConnectionInfo)
            : base(oracleConnectionInfo)
        {
        }

        [MoonSharpVisible(true)]
        public void Open()
        {
        }

        [MoonSharpVisible(true)]
        public void Close()
        {
        }

        [MoonSharpVisible(true)]
        public static DynValue Execute(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // Arguments arrive raw, so the count is checked here: exactly one is allowed, and
            // anything else raises a ScriptRuntimeException with a localized text.
            if (args.Count != 1)
            {
                throw new ScriptRuntimeException(ResourcesHelper.GetValue("_General_WrongNumberOfArgumentsTo_execute_"));
            }

            // This statement makes sure the first argument is a string.
            args.AsType(0, "execute", DataType.String);
            // Reached only when AsType above did not throw a bad-argument error, that is, when the
            // single argument is a string.
            ListElementInfo listElementInfo = new();
            return UserData.Create(new ListElementUserData(listElementInfo));
        }

        [MoonSharpVisible(true)]
        public static DynValue ExecuteNonQuery(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count != 1)
            {
                throw new ScriptRuntimeException(ResourcesHelper.GetValue("_General_WrongNumberOfArgumentsTo_executeNonQuery_"));
            }

            // This statement makes sure the first argument is a string.
            args.AsType(0, "executeNonQuery", DataType.String);
            return DynValue.NewNumber(0);
        }
    }
}
