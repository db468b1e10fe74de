/*
 * Script wrapper for EthernetIp connections whose ReadTag and WriteTag let scripts read and write
 * tags by program and tag name. Both block on the connection's async calls and rethrow failures as
 * ScriptRuntimeException.
 */
using System;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime.Scripting
{
    public class EthernetIpConnectionUserData<TConnection> : ConnectionUserData<TConnection>
        where TConnection : EthernetIpConnection
    {
        public EthernetIpConnectionUserData(TConnection connectionInfo)
        : base(connectionInfo)
        {
        }

        [MoonSharpVisible(true)]
        public DynValue ReadTag(string programName, string tagName, int[] arrayDimension = null)
        {
            try
            {
                // This check sits inside the try, so the bad-argument error reaches the script
                // wrapped in a new ScriptRuntimeException; .Result also wraps async failures in
                // AggregateException.
                if (string.IsNullOrWhiteSpace(tagName)) throw ScriptRuntimeException.BadArgument(1, "ReadTag", "Tag name must be specified.");
                var val = Value.ReadTagAsync(programName, tagName, arrayDimension).Result;
                return val.ToDynValue();
            }
            catch (Exception ex)
            {
                throw new ScriptRuntimeException(ex);
            }
        }

        [MoonSharpVisible(true)]
        public void WriteTag(string programName, string tagName, object value)
        {
            // Unlike ReadTag, the check is outside the try, so this error propagates unwrapped.
            if (string.IsNullOrWhiteSpace(tagName)) throw ScriptRuntimeException.BadArgument(1, "WriteTag", "Tag name must be specified.");
            try
            {
                Value.WriteTagAsync(programName, tagName, value).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                throw new ScriptRuntimeException(ex);
            }
        }
    }
}
