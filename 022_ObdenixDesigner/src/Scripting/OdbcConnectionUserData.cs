/*
 * Gives scripts an ODBC connection object whose execute and executeNonQuery functions validate
 * their arguments and return fixed results: an empty list wrapper and the number 0. Both take the
 * raw execution context and argument list, so they count the arguments themselves.
 */
namespace Obdenix.Designer.Scripting
{
    using MoonSharp.Interpreter;
    using MoonSharp.Interpreter.Interop;
    using Obdenix.Designer.ConnectionManager;
    using Obdenix.Designer.DataModels;

    internal class OdbcConnectionUserData : ConnectionUserData<OdbcConnectionInfo>
    {
        [MoonSharpVisible(true)]
        public string ConnectionString { get; }

        public OdbcConnectionUserData(OdbcConnectionInfo odbcConnectionInfo)
            : base(odbcConnectionInfo)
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
            // Exactly one argument is accepted; zero or two raise a ScriptRuntimeException with a
            // localized text.
            if (args.Count != 1)
            {
                throw new ScriptRuntimeException(ResourcesHelper.GetValue("_General_WrongNumberOfArgumentsTo_execute_"));
            }

            // This statement makes sure the first argument is a string.
            _ = args.AsType(0, "execute", DataType.String).String;
            // AsType above throws a bad-argument error for a non-string, so only a string query
            // reaches this point; the result wraps a new, empty list.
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
            _ = args.AsType(0, "executeNonQuery", DataType.String).String;
            return DynValue.NewNumber(0);
        }
    }
}
