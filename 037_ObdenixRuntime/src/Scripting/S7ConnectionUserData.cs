/*
 * Lets Lua scripts write PLC variables through a wrapped S7Connection. Each method picks one
 * memory area (data block, memory, input or output) and passes the offset, type name and value
 * text to SetVariableAsync. It then blocks until the write finishes. Any exception is rethrown as
 * a ScriptRuntimeException, so the script sees a Lua error instead of a host crash.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix;
using Obdenix.Runtime;
using Obdenix.Runtime.ConnectionManager;
using Obdenix.S7;
using System;
using DataType = Obdenix.S7.DataType;

namespace Obdenix.Runtime.Scripting
{
    public class S7ConnectionUserData : ConnectionUserData<S7Connection>
    {
        public S7ConnectionUserData(S7Connection connection) : base(connection)
        {

        }

        [MoonSharpVisible(true)]
        public void SetDataBlockVar(ushort dbNr, string offset, string varType, string value)
        {
            try
            {
                // When no connection is wrapped, the null-conditional skips the whole chain,
                // including the wait, so the call silently does nothing.
                Value?.SetVariableAsync(DataType.DataBlock, dbNr, offset, varType, value).GetAwaiter().GetResult();
            }
            catch(Exception ex)
            {
                // The original exception becomes the inner cause, so its message stays available
                // to the script error.
                throw new ScriptRuntimeException(ex);
            }
        }

        [MoonSharpVisible(true)]
        public void SetMemoryVar(string offset, string varType, string value)
        {
            try
            {
                // Areas other than data blocks have no block number, so 0 is passed in its place.
                Value?.SetVariableAsync(DataType.Memory, 0, offset, varType, value).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                throw new ScriptRuntimeException(ex);
            }
        }

        [MoonSharpVisible(true)]
        public void SetInputVar(string offset, string varType, string value)
        {
            try
            {
                Value?.SetVariableAsync(DataType.Input, 0, offset, varType, value).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                throw new ScriptRuntimeException(ex);
            }
        }

        [MoonSharpVisible(true)]
        public void SetOutputVar(string offset, string varType, string value)
        {
            try
            {
                Value?.SetVariableAsync(DataType.Output, 0, offset, varType, value).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                throw new ScriptRuntimeException(ex);
            }
        }
    }
}
