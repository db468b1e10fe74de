/*
 * Reads debug parameters, decides whether a given script call is the one chosen for debugging, and
 * hands it to a MoonsharpDebuggerServer. SetDebugInfo must run first, then RunServer creates and
 * starts the server when debug mode is on; the runtime then calls the CheckAndAttach methods at
 * each kind of script entry point. Most of these go through IsDebugScopeValid, which requires
 * debug mode, a matching script type and no session in progress, and then compare the stored name,
 * title or data name against the caller's. For control events, SetDebugControl picks the target
 * element and CheckAndAddDebugHandlerToControl subscribes DebugControlEventHandler through
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Obdenix.Runtime.Controls;
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime
{
    internal class MoonsharpDebuggerProcessor : IDisposable
    {
        private UIElement _debugControl;
        private MoonsharpDebuggerServer _moonSharpCustomDebugServer;
        private string _debugScriptName;
        private string _debugScreenTitle;
        private string _debugDataName;
        private DebugScriptType _debugScriptType;
        private int? _debugControlIndex;
        private int _debugTcpPort;

        /// <summary>
        /// Assigned by every constructor, so it refers to the most recently created instance.
        /// </summary>
        internal static MoonsharpDebuggerProcessor Current { get; private set; }
        internal bool IsDebugMode { get; private set; }

        // Hinweis: Nicht wirklich sexy. MoonsharpDebuggerProcessor sollte nicht mehr als eine Instanz gleichzeitig geben.
        public bool IsInDebugProcess
        {
            // False before RunServer has created a server, including whenever debug mode is off.
            get
            {
                if (_moonSharpCustomDebugServer == null)
                {
                    return false;
                }
                return _moonSharpCustomDebugServer.IsInDebugProcess;
            }
        }

        public MoonsharpDebuggerProcessor()
        {
            Current = this;
        }

        public void RunServer(Script interpreter)
        {
            // When debug mode is off no server is created, so the attach paths guarded by
            // IsDebugMode never reach the server.
            if (IsDebugMode)
            {
                _moonSharpCustomDebugServer = new MoonsharpDebuggerServer(interpreter, _debugTcpPort);
                _moonSharpCustomDebugServer.Start();
            }
        }

        // Debug Parameter: "DebugMode?true", "DebugScriptName?ScriptName", "DebugScriptType?dataEventScript", "DebugControlIndex?0"
        public void SetDebugInfo(string[] parameters)
        {
            // Each parameter is matched by case-insensitive prefix and its value is the text after
            // the first '?'; a matched parameter without '?' throws IndexOutOfRangeException. A
            // DebugMode parameter enables debug mode by its presence alone, and its value is not
            // read.
            var debugMode = false;
            string debugScriptName = null;
            string debugScreenTitle = null;
            var debugScriptType = DebugScriptType.Unknow;
            int? debugControlIndex = null;
            var debugTcpPort = 41913;
            string debugDataName = null;
            foreach (var parameter in parameters)
            {
                if (parameter.StartsWith("DebugMode", StringComparison.OrdinalIgnoreCase))
                {
                    debugMode = true;
                }

                if (parameter.StartsWith("DebugScriptName", StringComparison.OrdinalIgnoreCase))
                {
                    debugScriptName = parameter.Split('?')[1];
                }

                if (parameter.StartsWith("DebugScreenTitle", StringComparison.OrdinalIgnoreCase))
                {
                    debugScreenTitle = parameter.Split('?')[1];
                }

                if (parameter.StartsWith("DebugScriptType", StringComparison.OrdinalIgnoreCase))
                {
                    // On a failed parse TryParse yields default(DebugScriptType), which replaces
                    // the Unknow preset.
                    Enum.TryParse(parameter.Split('?')[1], true, out DebugScriptType type);
                    debugScriptType = type;
                }

                if (parameter.StartsWith("DebugControlIndex", StringComparison.OrdinalIgnoreCase))
                {
                    // Example: "DebugControlIndex?3" gives 3; non-numeric text throws
                    // FormatException.
                    debugControlIndex = Convert.ToInt32(parameter.Split('?')[1], CultureInfo.InvariantCulture);
                }

                if (parameter.StartsWith("DebugDataName", StringComparison.OrdinalIgnoreCase))
                {
                    debugDataName = parameter.Split('?')[1];
                }

                if (parameter.StartsWith("DebugTcpPort", StringComparison.OrdinalIgnoreCase))
                {
                    debugTcpPort = Convert.ToInt32(parameter.Split('?')[1], CultureInfo.InvariantCulture); // default 41913
                }
            }

            // Every field is replaced together, so settings missing from this call fall back to
            // their defaults, such as port 41913.
            IsDebugMode = debugMode;
            _debugTcpPort = debugTcpPort;
            _debugScriptName = debugScriptName;
            _debugScreenTitle = debugScreenTitle;
            _debugDataName = debugDataName;
            _debugScriptType = debugScriptType;
            _debugControlIndex = debugControlIndex;
        }

        internal bool CheckAndAttachToGlobalFunction(IEnumerable<Tuple<string, string>> scriptSources)
        {
            if (IsDebugScopeValid(DebugScriptType.FileScript))
            {
                // Picks the first source tuple whose Item1 equals the debug script name and
                // attaches its text directly.
                var scriptText = scriptSources.FirstOrDefault(a => a.Item1 == _debugScriptName).Item2;
                _moonSharpCustomDebugServer.AttachToScript(new object[] { 10, 10, 10 }, scriptText, null);
                return true;
            }
            return false;
        }

        public bool CheckAndAttachToDataEvent(string eventName, string dataName, string scriptFuncName)
        {
            if (IsDebugScopeValid(DebugScriptType.DataEventScript))
            {
                // Names are compared case-insensitively, and two nulls count as equal; dataName is
                // dereferenced without a null check.
                if (_debugScriptName?.ToUpperInvariant() == eventName?.ToUpperInvariant())
                {
                    if (_debugDataName?.ToUpperInvariant() == dataName.ToUpperInvariant())
                    {
                        _moonSharpCustomDebugServer.AttachToScript(null, null, scriptFuncName);
                        return true;
                    }
                }
            }
            return false;
        }

        public bool CheckAndAttachToActivationScript(string activationScriptFuncName, string screenTitle)
        {
            // The screen title is compared case-sensitively here, unlike the event and timer
            // names.
            if (IsDebugScopeValid(DebugScriptType.ActivationScript) && _debugScreenTitle == screenTitle)
            {
                _moonSharpCustomDebugServer.AttachToScript(null, null, activationScriptFuncName);
                return true;
            }
            return false;
        }

        public bool CheckAndAttachToGlobalEvent(string globalEventName, IUserDataType userData)
        {
            if (IsDebugScopeValid(DebugScriptType.GlobalEventScript))
            {
                if (_debugScriptName?.ToUpperInvariant() == globalEventName?.ToUpperInvariant())
                {
                    // The event is looked up on the current page's engine and its script function
                    // is started with the user data as the only argument.
                    if (RuntimePage.Current.ViewerEngine.Obdenix?.Events?[globalEventName] != null)
                    {
                        var e = RuntimePage.Current.ViewerEngine.Obdenix?.Events?[globalEventName];
                        _moonSharpCustomDebugServer.AttachToScript(new object[] { userData }, null, e.ScriptFuncName);
                        return true;
                    }
                }
            }
            return false;
        }

        public bool CheckAndAttachToGlobalTimer(TimerContextUserData userData , string timerName, string scriptFuncName)
        {
            if (IsDebugScopeValid(DebugScriptType.GlobalTimerScript))
            {
                if (_debugScriptName?.ToUpperInvariant() == timerName?.ToUpperInvariant())
                {
                    _moonSharpCustomDebugServer.AttachToScript(new object[] { userData }, null, scriptFuncName);
                    return true;
                }
            }
            return false;
        }

        public void SetDebugControl(Grid layoutGrid, string screenTitle)
        {
            if (IsDebugScopeValid(DebugScriptType.ControlEventScript))
            {
                if (_debugScreenTitle == screenTitle)
                {
                    if (_debugControlIndex != null)
                    {
                        // The index addresses the flattened descendant list in the order
                        // GetDescendentsBasedOn yields it and must be below its count, or the
                        // indexer throws.
                        var controlDescendants = layoutGrid.GetDescendentsBasedOn<UIElement>().ToList();
                        _debugControl = controlDescendants[_debugControlIndex.Value];
                    }
                }
            }
        }

        public bool CheckAndAddDebugHandlerToControl(UIElement control, string scriptDefinitionName, EventInfo eventInfo)
        {
            // Only debug mode is checked here, not the script type or a running session; the
            // control must equal the one chosen by SetDebugControl.
            if (IsDebugMode)
            {
                if (control.Equals(_debugControl))
                {
                    if (_debugScriptName == scriptDefinitionName)
                    {
                        var handlerType = eventInfo.EventHandlerType;
                        // The lookup uses BindingFlags.Public, so DebugControlEventHandler must
                        // stay a public instance method, and CreateDelegate needs the event's
                        // handler type to accept (object, RoutedEventArgs).
                        var mi = GetType().GetMethod(nameof(DebugControlEventHandler), BindingFlags.Instance | BindingFlags.Public);
                        var handler = Delegate.CreateDelegate(handlerType, this, mi);
                        // GetAddMethod returns the event's add accessor, so invoking it subscribes
                        // the handler to the control.
                        var eventRemoverMethodInfo = eventInfo.GetAddMethod();
                        eventRemoverMethodInfo.Invoke(control, new object[] { handler });
                        return true;
                    }
                }
            }
            return false;
        }

        public void DebugControlEventHandler(object sender, RoutedEventArgs e)
        {
            // Events raised while a session runs are ignored, so a nested trigger does not start a
            // second attach.
            if (_moonSharpCustomDebugServer.IsInDebugProcess)
            {
                return;
            }
            var scriptDefinitions = ScriptCollection.Parse(ObdenixXaml.GetEventScripts(sender as UIElement));
            // Picks the control's script whose name equals the routed event name, then attaches it
            // with sender, args and sender as the arguments.
            var script = scriptDefinitions.FirstOrDefault(a => a.Name == e.RoutedEvent.Name).Script;
            _moonSharpCustomDebugServer.AttachToScript(new object[] { sender, e, sender }, script, null);
        }

        private bool IsDebugScopeValid(DebugScriptType debugScriptType)
        {
            // _debugScriptType ist DebugScriptType.Unknow falls man auf "Run script" geklickt hat und somit nicht zu debuggen brauch
            if (IsDebugMode && _debugScriptType == debugScriptType && !_moonSharpCustomDebugServer.IsInDebugProcess)
            {
                return true;
            }
            return false;
        }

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
                // Disposing the server is the only cleanup; a null server is skipped.
                _moonSharpCustomDebugServer?.Dispose();
            }
        }

        #endregion
    }
}
