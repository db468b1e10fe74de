/*
 * Holds debugger state for the editor: the latest variables, the current script runtime exception,
 * whether a debug run is active, and a loopback TCP port for the debugger. The most recently
 * constructed instance is reachable through a static property.
 */
namespace Obdenix.Designer.SyntaxEditor.Debugger;

using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

internal class DebuggerContext
{
    /// <summary>
    /// Every constructor call sets this, so it refers to the last instance created.
    /// </summary>
    internal static DebuggerContext Current { get; private set; }

    internal List<DebuggerVariable> Variables { get; } = [];
    internal DebuggerScriptRuntimeExceptionAction RuntimeException { get; private set; }

    internal int FreeTcpPortForDebugger { get; private set; }

    public bool IsDebugProcess { get; internal set; }

    public DebuggerContext()
    {
        Current = this;
    }

    internal void Flush()
    {
        Variables.Clear();
        RuntimeException = null;
    }

    internal void UpdateVariables(List<DebuggerVariable> variables)
    {
        Variables.Clear();
        Variables.AddRange(variables);
    }

    internal void UpdateRuntimeException(DebuggerScriptRuntimeExceptionAction scriptRuntimeExceptionAction)
    {
        RuntimeException = scriptRuntimeExceptionAction;
    }

    internal void UpdateFreeTcpPortForDebugger()
    {
        // Binding to port 0 lets the OS choose a free loopback port. The listener is stopped right
        // away, so the port is only known to be free as of this call. Any failure falls back to
        // the fixed port.
        try
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();

            FreeTcpPortForDebugger = port;
        }
        catch
        {
            FreeTcpPortForDebugger = 41913;
        }

    }
}
