using System;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Core
{
    /// <summary>
    /// Carries the script the script editor added or changed.
    /// </summary>
    public class SyntaxEditorDialogScriptActionsEventArgs : EventArgs
    {
        public SyntaxEditorDialogScriptActionsEventArgs(ScriptInfo script)
        {
            Script = script;
        }

        public ScriptInfo Script { get; }
    }

    /// <summary>
    /// Carries the script the script editor saved, and whether it was new.
    /// </summary>
    public class SyntaxEditorDialogScriptUpdatedOrAddedEventArgs : EventArgs
    {
        public SyntaxEditorDialogScriptUpdatedOrAddedEventArgs(ScriptInfo script, bool isAdded)
        {
            Script = script;
            IsAdded = isAdded;
        }

        public ScriptInfo Script { get; }

        public bool IsAdded { get; }
    }

    /// <summary>
    /// Asks the script editor to open the script the search found a match in, keeping the search
    /// in find or replace mode.
    /// </summary>
    public class SyntaxEditorSearchViewDialogRequestToChangeScriptEventArgs : EventArgs
    {
        public SyntaxEditorSearchViewDialogRequestToChangeScriptEventArgs((ScreenInfo screenInfo, object dataInfo, ScriptInfo scriptInfo) script, bool isReplaceVisible)
        {
            Script = script;
            IsReplaceVisible = isReplaceVisible;
        }

        public (ScreenInfo screenInfo, object dataInfo, ScriptInfo scriptInfo) Script { get; }

        public bool IsReplaceVisible { get; }
    }
}
