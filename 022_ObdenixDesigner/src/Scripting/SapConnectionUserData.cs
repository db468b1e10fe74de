/*
 * Represents a direct RFC connection to scripts, with connection details that scripts can read but
 * not assign, plus Open, Close and Execute members. Both constructors pass a fixed string to the
 * DynamicUserData base. Execute reads its arguments through CallbackArguments: a required string
 * naming the RFC and an optional parameter table. It answers with a TablePassThroughUserData
 * wrapped as a DynValue.
 */
using System;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Designer.Scripting
{
    internal class SapConnectionUserData : DynamicUserData
    {
        [MoonSharpVisible(true)]
        public string UserName { get; private set; }

        [MoonSharpVisible(true)]
        public string Password { get; private set; }

        [MoonSharpVisible(true)]
        public string AppServer { get; private set; }

        [MoonSharpVisible(true)]
        public string SystemNumber { get; private set; }

        [MoonSharpVisible(true)]
        public string Language { get; private set; }

        [MoonSharpVisible(true)]
        public string Client { get; private set; }

        public SapConnectionUserData(string appServer, string systemNo, string userName, string password, string language,
            string client) : base("DUMMY")
        {
        }

        public SapConnectionUserData(string connectionString) : base("DUMMY")
        {
        }

        /// <summary>
        /// Opens the connection.
        /// </summary>
        [MoonSharpVisible(true)]
        public void Open()
        {
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        [MoonSharpVisible(true)]
        public void Close()
        {
        }

        /// <summary>
        /// Execute RFC.
        /// </summary>
        /// <param name="executionContext">The execution context.</param>
        /// <param name="args">The arguments.</param>
        /// <returns>DynValue.</returns>
        [MoonSharpVisible(true)]
        public DynValue Execute(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            // AsType requires argument 0 to be a string and raises a script error naming 'execute'
            // otherwise, so rfc always holds a string value past this line.
            var rfc = args.AsType(0, "execute", DataType.String);
            // The trailing true lets the second argument be omitted or nil. When it is given, it
            // must be a table.
            var param = args.AsType(1, "execute", DataType.Table, true);

            // A name that passes the string type check but is empty is rejected here with its own
            // script error.
            if (rfc.String.IsNullOrEmpty())
            {
                throw new ScriptRuntimeException("Arguments to 'execute' are invalid");
            }

            var result = UserData.Create(new TablePassThroughUserData());
            return result;
        }
    }
}
