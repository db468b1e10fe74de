/*
 * Gives Lua scripts the same four PLC write methods as the S7 connection wrapper, but reaches the
 * PLC through the wrapped list element's own Connection. The write is awaited synchronously, and
 * failures are rethrown as ScriptRuntimeException. If either the element or its connection is
 * null, nothing is written and no error is raised.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix;
using Obdenix.S7;
using System;
using DataType = Obdenix.S7.DataType;

namespace Obdenix.Runtime.Scripting
{
    public class S7ListElementUserData : ReloadableListElementUserData<S7ListElement>
    {
        public S7ListElementUserData(S7ListElement value) : base(value)
        {
        }

        [MoonSharpVisible(true)]
        public void SetDataBlockVar(ushort dbNr, string offset, string varType, string value)
        {
            try
            {
                // Both null-conditionals short-circuit the rest of the chain, so a missing element
                // or connection skips both the write and the wait.
                Value?.Connection?.SetVariableAsync(DataType.DataBlock, dbNr, offset, varType, value).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                throw new ScriptRuntimeException(ex);
            }
        }

        [MoonSharpVisible(true)]
        public void SetMemoryVar(string offset, string varType, string value)
        {
            try
            {
                // Memory, input and output writes pass block number 0, because only data blocks
                // are numbered.
                Value?.Connection?.SetVariableAsync(DataType.Memory, 0, offset, varType, value).GetAwaiter().GetResult();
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
                Value?.Connection?.SetVariableAsync(DataType.Input, 0, offset, varType, value).GetAwaiter().GetResult();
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
                Value?.Connection?.SetVariableAsync(DataType.Output, 0, offset, varType, value).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                throw new ScriptRuntimeException(ex);
            }
        }
    }
}
