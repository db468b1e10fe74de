/*
 * Implements MoonSharp's IDebugger so that one named script source can be stepped line by line
 * from outside the interpreter thread. At each pause the interpreter calls GetAction, which starts
 * a task running RefreshCodeView and then blocks until DebugAction hands over the next action;
 * DebugAction in turn waits up to 30 seconds for that handover to be acknowledged. RefreshCodeView
 * either reports the line through UpdatedExecutionLine or answers the pause itself with StepIn or
 * StepOut, for example to leave other sources. Locals passed to Update are turned into
 * DebuggerVariable lists, with HTML views for tables and some user data, and raised through
 * UpdateVariables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Debugging;
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime
{
    /// <summary>
    /// An instance is shared between the interpreter thread, which blocks in GetAction, and the
    /// threads that call DebugAction, including the refresh task; the two AutoResetEvents pair one
    /// action with one pause.
    /// </summary>
    public class MoonsharpCustomDebugger : IDebugger, IDisposable
    {
        private bool _stepedInFunctionBody;
        /// <summary>
        /// Set when a pause lands in a source other than SourceCode; the next refresh then answers
        /// with StepIn instead of highlighting.
        /// </summary>
        private bool _stepInAfterStepOut;
        /// <summary>
        /// Written by DebugAction and read then cleared by GetAction, so each action is consumed by
        /// a single pause.
        /// </summary>
        private DebuggerAction _nextAction;
        private DebugService _debugService;
        /// <summary>
        /// Indexed by casting WatchType to int in GetWatches, so only values 0 to 5 have a list;
        /// each list starts with capacity 64.
        /// </summary>
        private readonly List<WatchItem>[] _watchItems;
        /// <summary>
        /// Makes ExecutionStarted fire only on the first pause of a run; SignalExecutionEnded
        /// clears it for the next run.
        /// </summary>
        private bool _executionStarted;
        

        private readonly string _sourceCodeName;
        /// <summary>
        /// Subtracted from SourceCode.Lines.Length in RefreshCodeView to find the trailing line
        /// that is stepped over rather than reported.
        /// </summary>
        private readonly int _endLineIndexCorrector;

        /// <summary>
        /// Compared by reference, so a second pause with the same SourceRef object raises no second
        /// line update.
        /// </summary>
        private SourceRef _prevRef;
        /// <summary>
        /// Set by DebugAction to release GetAction; an AutoResetEvent releases one waiter per Set.
        /// </summary>
        private readonly AutoResetEvent _waitLock = new(false);
        /// <summary>
        /// Set by GetAction once it has taken the action, releasing the DebugAction caller.
        /// </summary>
        private readonly AutoResetEvent _waitBack = new(false);

        public event EventHandler<List<DebuggerVariable>> UpdateVariables;
        public event EventHandler ExecutionEnded;
        public event EventHandler ExecutionStarted;
        public event EventHandler<ScriptRuntimeException> ScriptRuntimeException;
        public event EventHandler<SourceRef> UpdatedExecutionLine;

        public SourceCode SourceCode { get; private set; }
        public bool PauseRequested { get; set; }

        public MoonsharpCustomDebugger(string sourceCodeName, int endLineIndexCorrector)
        {
            _endLineIndexCorrector = endLineIndexCorrector;
            _sourceCodeName = sourceCodeName;
            _watchItems = new List<WatchItem>[6];
            for (var watchItemIndex = 0; watchItemIndex < _watchItems.Length; ++watchItemIndex)
            {
                _watchItems[watchItemIndex] = new List<WatchItem>(64);
            }
        }

        // Ist für das Highlighten der aktuellen Zeile
        private void RefreshCodeView(SourceRef sourceCodeRef)
        {
            // Runs on a Task.Run thread while the interpreter waits in GetAction, so every
            // DebugAction call here answers that pause directly, and a plain return leaves the
            // answer to the UI; the pause after an automatic StepOut is answered with StepIn
            // wherever it lands.
            if (_stepInAfterStepOut)
            {
                _stepInAfterStepOut = false;
                DebugAction(new DebuggerAction { Action = DebuggerAction.ActionType.StepIn });
                return;
            }
            // SourceCode stays null until SetSourceCode sees the matching name, and no source
            // check is made until then; for example, SourceID 0 against SourceIdx 2 triggers
            // StepOut and sets the flag.
            if (SourceCode != null && sourceCodeRef != null && SourceCode.SourceID != sourceCodeRef.SourceIdx)
            {
                _stepInAfterStepOut = true;
                DebugAction(new DebuggerAction { Action = DebuggerAction.ActionType.StepOut });
                return;
            }

            if (sourceCodeRef == _prevRef)
            {
                return;
            }
            _prevRef = sourceCodeRef;
            if (sourceCodeRef != null)
            {
                // The first reported stop of the debugger's life is skipped with a StepIn so that
                // highlighting starts inside the function body.
                if (!_stepedInFunctionBody)
                {
                    DebugAction(new DebuggerAction { Action = DebuggerAction.ActionType.StepIn });
                    _stepedInFunctionBody = true;
                    return;
                }
                // Neue Zeilenumbrüche hinzugefügt, dadurch ist die From- und ToLine am Ende größer als das array ist.
                // UI Crash - Workaround
                if (sourceCodeRef.FromLine == sourceCodeRef.ToLine && sourceCodeRef.ToLine == SourceCode.Lines.Length - _endLineIndexCorrector)
                {
                    DebugAction(new DebuggerAction { Action = DebuggerAction.ActionType.StepIn });
                    return;
                }

                // Raised on the refresh task thread, not the UI thread, so handlers must marshal
                // to the dispatcher themselves.
                if (UpdatedExecutionLine != null)
                {
                    UpdatedExecutionLine(this, sourceCodeRef);
                }
            }
        }

        /// <summary>
        /// Builds one display string per local: tables and enumerable user data become HTML views,
        /// list elements show their debug string with a count, ObjectElementUserData gets an HTML
        /// view and the dictionary flag, and anything still empty falls back to the debug print
        /// string.
        /// </summary>
        private void UpdateCallStack(IEnumerable<WatchItem> items)
        {
            var variables = new List<DebuggerVariable>();
            foreach (var item in items)
            {
                var name = item.Name;
                var value = string.Empty;
                var isObjElDictionary = false;

                if (item.Value?.Table != null)
                {
                    value = VariablesViewHelper.IEnumerableToHtmlView(item.Value.Table.Values, item.Value.Table.Length);
                }
                else
                {
                    if (item.Value?.UserData?.Object != null)
                    {
                        var ud = item.Value.UserData.Object;
                        // IEnumerable is tested first, so an object that is also
                        // IListElementUserData gets the enumerable view.
                        if (ud is IEnumerable enumerable)
                        {
                            value = VariablesViewHelper.IEnumerableToHtmlView(enumerable);
                        }
                        else if (ud is IListElementUserData listUserData)
                        {
                            if (listUserData.ListElement != null)
                            {
                                value = item.Value.ToDebugPrintString() + " ... - List count: " + listUserData.ListElement.Items.Count;
                            }
                        }
                        else if (item.Value.UserData.Object != null)
                        {
                            if (item.Value.UserData.Object is ObjectElementUserData objElement)
                            {
                                value = VariablesViewHelper.ObjectElementUserDataToHtmlView(objElement);
                                if (value != null)
                                {
                                    isObjElDictionary = true;
                                }
                            }
                        }
                    }
                    // Also catches a helper that returned null or empty; a null Value prints as
                    // DynValue.Void.
                    if (string.IsNullOrEmpty(value))
                    {
                        value = (item.Value ?? DynValue.Void).ToDebugPrintString();
                    }
                }
                variables.Add(new DebuggerVariable(name, value, isObjElDictionary, 0));
            }
            UpdateVariables?.Invoke(this, variables);
        }

        public List<WatchItem> GetWatches(WatchType watchType)
        {
            // Returns the stored list itself, so callers see and change the same instance.
            return _watchItems[(int)watchType];
        }

        /// <summary>
        /// Blocks the caller until GetAction acknowledges, up to 30000 ms; on timeout a message box
        /// is shown and both the action and the set _waitLock remain for the next pause to take.
        /// </summary>
        public void DebugAction(DebuggerAction action)
        {
            _nextAction = action;
            _waitLock.Set();
            if (!_waitBack.WaitOne(30000))
            {
                MessageBox.Show("Operation timed out", "Timeout");
            }
        }

        public void UpdateBreakPoints(IEnumerable<int> breakpoints)
        {
            // Distinct is needed because ToDictionary throws on duplicate keys; every breakpoint
            // gets a null condition, and nothing happens before SetDebugService.
            _debugService?.ResetBreakPoints(SourceCode, breakpoints.Distinct().ToDictionary(line => line, line => (DynamicExpression)null));
        }

        #region IDebugger

        DebuggerAction IDebugger.GetAction(int ip, SourceRef sourceCodeRef)
        {
            // Called on the interpreter thread at each pause; this call blocks without a timeout
            // until DebugAction supplies an action.
            PauseRequested = false;

            if (!_executionStarted)
            {
                ExecutionStarted?.Invoke(this, new EventArgs());
                _executionStarted = true;
            }

            // Must run on another task: RefreshCodeView may call DebugAction, which waits for
            // _waitBack, and only this thread sets _waitBack after its own wait, so an inline call
            // would deadlock.
            Task.Run(() => { RefreshCodeView(sourceCodeRef); });

            _waitLock.WaitOne();

            var tmpAction = _nextAction;
            _nextAction = null;

            _waitBack.Set();

            return tmpAction;
        }

        bool IDebugger.SignalRuntimeException(ScriptRuntimeException ex)
        {
            // Set before raising so a handler may clear PauseRequested and change the returned
            // value.
            PauseRequested = true;
            if (ScriptRuntimeException != null)
            {
                ScriptRuntimeException(this, ex);
            }
            return PauseRequested;
        }

        List<DynamicExpression> IDebugger.GetWatchItems()
        {
            return new List<DynamicExpression>();
        }

        void IDebugger.SetDebugService(DebugService debugService)
        {
            _debugService = debugService;
        }

        void IDebugger.SetSourceCode(SourceCode sourceCode)
        {
            // Sources with any other name are ignored and the previously matched SourceCode is
            // kept.
            if (sourceCode.Name == _sourceCodeName)
            {
                SourceCode = sourceCode;
            }
        }

        void IDebugger.SetByteCode(string[] byteCode)
        {
        }

        DebuggerCaps IDebugger.GetDebuggerCaps()
        {
            return DebuggerCaps.CanDebugSourceCode | DebuggerCaps.HasLineBasedBreakpoints;
        }

        void IDebugger.Update(WatchType watchType, IEnumerable<WatchItem> items, int stackFrameIndex)
        {
            // Only locals reach UpdateVariables; other watch types are dropped.
            if (watchType == WatchType.Locals)
            {
                UpdateCallStack(items);
            }
        }

        bool IDebugger.IsPauseRequested()
        {
            return PauseRequested;
        }

        void IDebugger.SignalExecutionEnded()
        {
            _executionStarted = false;
            ExecutionEnded?.Invoke(this, new EventArgs());
        }

        void IDebugger.RefreshBreakpoints(IEnumerable<SourceRef> refs)
        {
        }

        #endregion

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
                _waitLock.Dispose();
                _waitBack.Dispose();
            }
        }

        #endregion
    }
}
