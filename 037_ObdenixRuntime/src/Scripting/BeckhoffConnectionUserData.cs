/*
 * Lets Lua scripts read and write Beckhoff PLC variables synchronously. It blocks on the
 * connection's asynchronous calls and turns any failure into a ScriptRuntimeException.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Runtime.ConnectionManager;
using System;

namespace Obdenix.Runtime.Scripting
{
    public class BeckhoffConnectionUserData : ConnectionUserData<BeckhoffConnection>
    {
        public BeckhoffConnectionUserData(BeckhoffConnection connection) : base(connection)
        {
        }

        [MoonSharpVisible(true)]
        public DynValue ReadVariable(string programName, string variableName)
        {
            try
            {
                // This check sits inside the try, so its BadArgument error is re-wrapped by the
                // catch below.
                if (string.IsNullOrWhiteSpace(variableName))
                {
                    throw ScriptRuntimeException.BadArgument(1, "ReadVariable", "Variable name must be specified.");
                }

                // .Result blocks the script until the read finishes and reports failures wrapped
                // in an AggregateException.
                return Value.ReadVariableAsync(programName, variableName).Result.ToDynValue();
            }
            catch (Exception ex)
            {
                throw new ScriptRuntimeException(ex);
            }
        }

        [MoonSharpVisible(true)]
        public void WriteVariable(string programName, string variableName, object value)
        {
            if (string.IsNullOrWhiteSpace(variableName))
            {
                throw ScriptRuntimeException.BadArgument(1, "WriteVariable", "Variable name must be specified.");
            }

            try
            {
                // GetResult also blocks but rethrows the original exception unwrapped; the name
                // check above sits outside the try and reaches the script as is.
                Value.WriteVariableAsync(programName, variableName, value).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                throw new ScriptRuntimeException(ex);
            }
        }
    }
}
