/*
 * Runs a loopback TCP debug server that connects one MoonSharp script to a single external
 * debugger client. Start opens the listener and starts two background threads: one accepts a
 * client and reads JSON commands line by line, the other drains a queue of outgoing actions and
 * writes each as one JSON line. AttachToScript attaches a MoonsharpCustomDebugger, subscribes to
 * its events and runs the target function on its own thread. The event handlers turn debugger
 * events into actions and enqueue them. The queue, the client writer and the current debugger are
 * shared between these threads. Step, continue and breakpoint commands reach the debugger only
 * after AttachToScript has set it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Obdenix.Common.Logging;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Debugging;

namespace Obdenix.Runtime;

internal class MoonsharpDebuggerServer : IDisposable
{
    #region Fields

    /// <summary>
    /// Set when a debug run is attached and cleared when execution ends or DebugMain returns. While
    /// it is set, AttachToScript does nothing.
    /// </summary>
    public bool IsInDebugProcess { get; private set; }
    /// <summary>
    /// Replaced on each attach. RunSession sends step, continue and breakpoint commands to
    /// whichever instance is current.
    /// </summary>
    private MoonsharpCustomDebugger _moonsharpDebugger;
    private readonly Script _script;
    private bool _started;
    private readonly int _port;
    /// <summary>
    /// Cleared when a session starts and set only by a StopDebugging command, which ends the read
    /// loop.
    /// </summary>
    private bool _stopRequested;
    /// <summary>
    /// Assigned by the listener thread once a client connects. UpdateVariables and ExecutionStarted
    /// are only enqueued after that.
    /// </summary>
    private TcpClient _tcpDebuggerClent;
    /// <summary>
    /// Created on the listener thread and used from the queue thread. Every outgoing action goes
    /// through this writer.
    /// </summary>
    private StreamWriter _tcpClentStreamWriter;
    private TcpListener _serverSocket;
    /// <summary>
    /// Filled by the debugger event handlers and emptied by the ActionsQueue thread. Both sides
    /// take a lock on it.
    /// </summary>
    private readonly Queue<DebuggerActionBase> _debuggerActionsQueue;
    /// <summary>
    /// Volatile because the queue thread reads it in its loop while Dispose sets it from another
    /// thread.
    /// </summary>
    private volatile bool _disposed;

    #endregion Fields

    #region DebuggerServer EventHandlers

    private void Debugger_ScriptRuntimeException(object sender, ScriptRuntimeException e)
    {
        var scriptrange = e.DecoratedMessage.Split(':')[1].Split(':')[0];
        int lineIndex = Convert.ToInt32(scriptrange.Split('-')[0].TrimStart('(').Split(',')[0]);
        int fromChar = Convert.ToInt32(scriptrange.Split('-')[0].TrimStart('(').Split(',')[1]);
        int toChar = Convert.ToInt32(scriptrange.Split('-')[1].TrimEnd(')'));

        var debuggerAction = new DebuggerScriptRuntimeExceptionAction
        {
            ActionType = DebuggerActionType.ScriptRuntimeException,
            Message = e.Message,
            LineIndex = lineIndex - 2,
            FromChar = fromChar,
            ToChar = toChar
        };
        SendTcpDataToDebuggerClient(debuggerAction);
    }

    private void Debugger_UpdateVariables(object sender, List<DebuggerVariable> variables)
    {
        if (_tcpDebuggerClent != null)
        {
            var debuggerAction = new DebuggerUpdateVariablesAction()
            {
                Variables = variables,
                ActionType = DebuggerActionType.UpdateVariables
            };

            SendTcpDataToDebuggerClient(debuggerAction);
        }
    }

    private void Debugger_ExecutionEnded(object sender, EventArgs e)
    {
        var debuggerAction = new DebuggerActionBase
        {
            ActionType = DebuggerActionType.ExecutionEnded
        };
        SendTcpDataToDebuggerClient(debuggerAction);
        // Clearing the flag here lets a new AttachToScript start once the client has been told
        // execution ended.
        IsInDebugProcess = false;
    }

    private void Debugger_ExecutionStarted(object sender, EventArgs e)
    {
        if (_tcpDebuggerClent != null)
        {
            var debuggerAction = new DebuggerActionBase
            {
                ActionType = DebuggerActionType.ExecutionStarted
            };
            SendTcpDataToDebuggerClient(debuggerAction);
        }
    }

    private void Debugger_OnUpdateExecutionLine(object sender, SourceRef sourceCodeRef)
    {
        var debuggerAction = new DebuggerUpdateExecutionLineAction()
        {
            ActionType = DebuggerActionType.UpdateExecutionLine,
        };
        var lineIndex = sourceCodeRef.FromLine;
        // FromLine indexes SourceCode.Lines directly, while the client receives it shifted down by
        // two.
        debuggerAction.LineIndex = lineIndex - 2;
        // LineCode is the FromChar..ToChar slice when the range is non-empty, otherwise the whole
        // line. For example, FromChar 4 and ToChar 10 give the 6 characters starting at index 4.
        var debuggingLineCode = sourceCodeRef.ToChar > sourceCodeRef.FromChar ? _moonsharpDebugger.SourceCode.Lines[lineIndex].Substring(sourceCodeRef.FromChar, sourceCodeRef.ToChar - sourceCodeRef.FromChar) : _moonsharpDebugger.SourceCode.Lines[lineIndex];
        debuggerAction.LineCode = debuggingLineCode;
        debuggerAction.LineFullCode = _moonsharpDebugger.SourceCode.Lines[lineIndex];
        debuggerAction.FromChar = sourceCodeRef.FromChar;
        debuggerAction.ToChar = sourceCodeRef.ToChar;
        SendTcpDataToDebuggerClient(debuggerAction);
    }

    #endregion DebuggerServer EventHandlers

    #region Constructor

    /// <summary>
    /// Creates a new instance of DebuggerServer instance and a new dedicated port
    /// Each Script or Subscript will be represented with ScriptId
    /// </summary>
    internal MoonsharpDebuggerServer(Script script, int port = 41913)
    {
        // Only stores settings. No socket is opened until Start is called.
        _port = port;
        _script = script;
        _debuggerActionsQueue = new Queue<DebuggerActionBase>();
    }

    #endregion Constructor

    #region Public Methods

    /// <summary>
    /// start to listen on a port and spawn threads for TCP data requests and action queue processing.
    /// </summary>
    /// <exception cref="InvalidOperationException"></exception>
    public MoonsharpDebuggerServer Start()
    {
        // A second call throws, so each instance listens on its port once.
        if (_started)
        {
            throw new InvalidOperationException("Cannot start; server has already been started.");
        }
        // Bound to the loopback address, so only local clients can connect.
        _serverSocket = new TcpListener(IPAddress.Loopback, _port);
        _serverSocket.Start();

        // start listen for TCP data requests
        SpawnThread("MoonsharpDebugServer_" + _port,
                       () => ListenTcpClient());
        // start action queue thread processing
        SpawnThread("MoonsharpDebugServer_ActionsQueue", () => ActionsQueue());

        _started = true;

        return this;
    }

    /// <param name="script">Bindable script </param> 
    public void AttachToScript(object[] args = null, string script = null, string debugScriptName = null)
    {
        // A second attach while a run is active is ignored rather than queued.
        if (IsInDebugProcess)
        {
            return;
        }

        // Locking the script serializes attaches and the debugger swap that follows.
        lock (_script)
        {
            DynValue fn = null;
            string scriptName = string.Empty;
            int debugType = 0;

            // debug bind script
            if (script != null)
            {
                // The GUID makes the chunk name unique, so repeated debug runs of bind scripts do
                // not share a name.
                scriptName = "Debug_" + System.Guid.NewGuid().ToString() + "_function";
                // Wraps the bind script body as a function with the parameters sender, e and this.
                // The body therefore starts on the second line of the chunk.
                string scriptCode = "function(sender, e, this)\n" + (script ?? string.Empty) + "\nend";
                fn = _script.LoadFunction(scriptCode, null, scriptName);
                // The debugger receives the name with the "libfunc_" prefix, while the chunk was
                // loaded under the unprefixed name.
                scriptName = "libfunc_" + scriptName;
                // function to Debug
                debugType = 1;
            }

            // debug function from lib
            else
            {
                scriptName = debugScriptName;
                // In library mode the function is looked up by name in the script globals.
                fn = _script.Globals.Get(debugScriptName);

                debugType = 2;
            }

            // Handlers are subscribed on the new instance only, so events from an earlier debugger
            // are not wired here.
            _moonsharpDebugger = null;
            IsInDebugProcess = true;
            var debugger = new MoonsharpCustomDebugger(scriptName, debugType);
            _script.AttachDebugger(debugger);

            _moonsharpDebugger = debugger;
            _moonsharpDebugger.UpdateVariables += Debugger_UpdateVariables;
            _moonsharpDebugger.ExecutionEnded += Debugger_ExecutionEnded;
            _moonsharpDebugger.ExecutionStarted += Debugger_ExecutionStarted;
            _moonsharpDebugger.UpdatedExecutionLine += Debugger_OnUpdateExecutionLine;
            _moonsharpDebugger.ScriptRuntimeException += Debugger_ScriptRuntimeException;
            Thread debugT;
            // With no arguments, DebugMain receives an empty params array.
            if (args == null)
            {
                // The call blocks while the debugger is paused, so it runs on its own background
                // thread instead of the caller's.
                debugT = new Thread(() => DebugMain(fn));// need to run in a separate thread to avoid dead locks
            }
            else
            {
                debugT = new Thread(() => DebugMain(fn, args)); // need to run in a separate thread to avoid dead locks
            }
            debugT.Name = "MoonSharp Execution Thread";
            debugT.IsBackground = true;
            debugT.Start();

            RuntimePage.Current.WindowState = System.Windows.WindowState.Maximized;
        }
    }

    #endregion

    #region Help Methods

    private void DebugMain(DynValue fn, params object[] args)
    {
        try
        {
            // Runs until the function returns or throws. Pauses at breakpoints happen inside this
            // call.
            _script.Call(fn, args);
        }
        catch (ScriptRuntimeException mex)
        {
            Log.Error(mex);

        }
        catch (Exception ex)
        {
            Log.Error(ex);

        }
        finally
        {
            // The flag is cleared even when the script throws, so a failed run does not block
            // later attaches.
            IsInDebugProcess = false;
        }
    }

    private void ActionsQueue()
    {
        // Keeps polling until Dispose sets the flag.
        while (!_disposed)
        {
            DebuggerActionBase action = null;
            // The lock covers only the dequeue, so handlers can enqueue while a network write is
            // in progress.
            lock (_debuggerActionsQueue)
            {
                if (_debuggerActionsQueue.Count > 0)
                    // dequeue the action then handle it
                    action = _debuggerActionsQueue.Dequeue();
            }
            if (action != null)
            {

                try
                {
                    // One JSON object per line, matching the line-based reading used for incoming
                    // commands.
                    _tcpClentStreamWriter.WriteLine(JsonConvert.SerializeObject(action));
                    _tcpClentStreamWriter.Flush();
                }
                catch (Exception ex)
                {
                    // A failed write is logged and that action is not retried.
                    Log.Error(ex);

                }
                // After each sent action the thread pauses 50 ms before taking the next one.
                Thread.Sleep(50);
            }
        }
    }

    private void ListenTcpClient()
    {

        try
        {
            // Blocks until one client connects. Only this one client is ever accepted.
            _tcpDebuggerClent = _serverSocket.AcceptTcpClient();

            using (var tcpClentStream = _tcpDebuggerClent.GetStream())
            {
                // ASCII is used for both writing here and reading in RunSession.
                _tcpClentStreamWriter = new StreamWriter(tcpClentStream, Encoding.ASCII);

                if (_tcpDebuggerClent != null)
                {
                    try
                    {
                        // Returns when a StopDebugging command arrives or reading throws. Either
                        // way the writer and client are then closed.
                        RunSession(tcpClentStream);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);

                    }

                    _tcpClentStreamWriter.Close();
                    _tcpDebuggerClent.Close();
                }
            } // Networkstream

        }
        catch (Exception ex)
        {
            Log.Error(ex);

        }
        finally
        {
            // The listener is stopped after the single session, so a new client needs a new server
            // instance.
            if (_serverSocket != null)
                _serverSocket.Stop();
        }
    }

    private void RunSession(NetworkStream tcpClentStream)
    {
        _stopRequested = false;
        using (var readerStream = new StreamReader(tcpClentStream, Encoding.ASCII))
        {
            while (!_stopRequested)
            {
                // Each request is one JSON line. It is deserialized first as the base type only to
                // read ActionType.
                string reqData = readerStream.ReadLine();
                var baseAction = JsonConvert.DeserializeObject<DebuggerActionBase>(reqData);
                var actionType = baseAction.ActionType;
                switch (actionType)
                {
                    case DebuggerActionType.StepIn:
                        StepIn();
                        break;
                    case DebuggerActionType.StepOver:
                        StepOver();
                        break;
                    case DebuggerActionType.Continue:
                        StepContinue();
                        break;
                    case DebuggerActionType.UpdateBreakPoints:
                        // Deserialized again as the full type to get the breakpoint line list.
                        var updateBreakPointsAction = JsonConvert.DeserializeObject<DebuggerUpdateBreakPointsAction>(reqData);

                        for (int i = 0; i < updateBreakPointsAction.Lines.Count; i++)
                        {
                            //Increment all lines by 1
                            updateBreakPointsAction.Lines[i] = updateBreakPointsAction.Lines[i] + 1;
                                 
                        }
                        _moonsharpDebugger.UpdateBreakPoints(updateBreakPointsAction.Lines);
                        break;
                    case DebuggerActionType.AttachToRuntime:
                        // The reply goes through the queue, like every other outgoing message.
                        SendTcpDataToDebuggerClient(new DebuggerActionBase() { ActionType = DebuggerActionType.Attached });
                        break;
                    case DebuggerActionType.StopDebugging:
                        _stopRequested = true;
                        break;
                }
            }
        }
    }

    private static void SpawnThread(string name, Action threadProc)
    {
        // Background threads do not keep the process alive when the application exits.
        new Thread(() => threadProc()) { IsBackground = true, Name = name }.Start();
    }
    private void StepIn()
    {
        _moonsharpDebugger.DebugAction(new DebuggerAction { Action = DebuggerAction.ActionType.StepIn });
    }
    private void StepOver()
    {
        _moonsharpDebugger.DebugAction(new DebuggerAction { Action = DebuggerAction.ActionType.StepOver });
    }

    private void StepContinue()
    {
        // Run resumes execution until the next breakpoint or the end of the script.
        _moonsharpDebugger.DebugAction(new DebuggerAction { Action = DebuggerAction.ActionType.Run });
    }

    #endregion Help Methods

    #region Data Methods

    /// <summary>
    /// Only enqueues, so handlers running on the script thread never wait on the network. The
    /// ActionsQueue thread does the write.
    /// </summary>
    private void SendTcpDataToDebuggerClient(DebuggerActionBase debuggerActionBase)
    {
        lock (_debuggerActionsQueue)
            _debuggerActionsQueue.Enqueue(debuggerActionBase);
    }

    #endregion Data Methods

    #region IDisposable

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Setting this first stops the ActionsQueue loop.
            _disposed = true;

            // Stopping the listener makes a pending AcceptTcpClient throw. ListenTcpClient logs
            // that exception.
            if (_serverSocket != null)
                _serverSocket.Stop();

            if (_tcpClentStreamWriter != null)
                _tcpClentStreamWriter.Close();

            if (_tcpDebuggerClent != null)
                _tcpDebuggerClent.Close();
        }
    }

    #endregion
}
