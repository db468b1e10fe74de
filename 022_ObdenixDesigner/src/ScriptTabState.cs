/*
 * Holds the per-tab state of one open script: its script data, the editor text or block-mode XML,
 * the caret and scroll position, and the modified, active and add-state flags. Property setters go
 * through SetProperty, which raises PropertyChanged only when the value really changes. IsModified
 * and DisplayName also notify DisplayTitle, because that title is computed from both. TabIcon and
 * MatchesScript look only at the script's runtime type and identity.
 */
using Obdenix.Designer.DataModels;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Obdenix.Designer
{
    internal class ScriptTabState : INotifyPropertyChanged
    {
        private string _editorText = string.Empty;
        private string _blocksXmlBase64;
        private bool _isBlockMode;
        private int _caretLine;
        private int _caretCharacter;
        private int _firstVisibleLine;
        private bool _isModified;
        private bool _isActive;
        private string _displayName = string.Empty;
        private bool _isAddState;

        public ScriptTabState((ScreenInfo, object, ScriptInfo) scriptData)
        {
            ScriptData = scriptData;
            // A tab built for a null script starts with an empty display name instead of throwing.
            _displayName = scriptData.Item3?.Name ?? string.Empty;
        }

        public (ScreenInfo ScreenInfo, object Context, ScriptInfo ScriptInfo) ScriptData { get; set; }

        public ScriptInfo ScriptInfo => ScriptData.ScriptInfo;

        public string EditorText
        {
            get => _editorText;
            set => SetProperty(ref _editorText, value);
        }

        public string BlocksXmlBase64
        {
            get => _blocksXmlBase64;
            set => SetProperty(ref _blocksXmlBase64, value);
        }

        public bool IsBlockMode
        {
            get => _isBlockMode;
            set => SetProperty(ref _isBlockMode, value);
        }

        public int CaretLine
        {
            get => _caretLine;
            set => SetProperty(ref _caretLine, value);
        }

        public int CaretCharacter
        {
            get => _caretCharacter;
            set => SetProperty(ref _caretCharacter, value);
        }

        public int FirstVisibleLine
        {
            get => _firstVisibleLine;
            set => SetProperty(ref _firstVisibleLine, value);
        }

        public bool IsModified
        {
            get => _isModified;
            set
            {
                if (SetProperty(ref _isModified, value))
                    OnPropertyChanged(nameof(DisplayTitle));
            }
        }

        public bool IsAddState
        {
            get => _isAddState;
            set => SetProperty(ref _isAddState, value);
        }

        public bool IsActive
        {
            get => _isActive;
            set => SetProperty(ref _isActive, value);
        }

        public string DisplayName
        {
            get => _displayName;
            set
            {
                if (SetProperty(ref _displayName, value))
                    OnPropertyChanged(nameof(DisplayTitle));
            }
        }

        /// <summary>
        /// Example: a DisplayName of Main with IsModified true shows as "Main *".
        /// </summary>
        public string DisplayTitle => IsModified ? DisplayName + " *" : DisplayName;

        public string TabIcon
        {
            get
            {
                // Arms are tried from top to bottom and the first matching type wins. File scripts
                // share the function icon, and a global event script gets an icon chosen by its
                // name.
                return ScriptInfo switch
                {
                    TimerScriptInfo _ => "pb_icon_timer",
                    FunctionScriptInfo _ => "pb_icon_function",
                    FileScriptInfo _ => "pb_icon_function",
                    GlobalEventScriptInfo geScript => GlobalEventScriptInfo.GetIconOfGlobalEvent(geScript.Name),
                    ActivationScriptInfo _ => "pb_icon_play",
                    DataEventScriptInfo _ => "pb_icon_synchronize",
                    ControlEventScriptInfo _ => "pb_icon_finger",
                    _ => "pb_icon_script"
                };
            }
        }

        public bool MatchesScript(ScriptInfo scriptInfo)
        {
            // A null on either side never matches, so FindTab never finds a tab that has no
            // script.
            if (scriptInfo == null || ScriptInfo == null)
                return false;

            // Two file scripts match on name alone, using ordinal string equality, so a different
            // FileScriptInfo object with the same name finds the existing tab. All other cases
            // defer to ScriptInfo.Equals.
            if (ScriptInfo is FileScriptInfo && scriptInfo is FileScriptInfo)
                return ScriptInfo.Name == scriptInfo.Name;

            return ScriptInfo.Equals(scriptInfo);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // The static object.Equals handles null fields and values. The bool result lets
            // IsModified and DisplayName raise the extra DisplayTitle notification only after a
            // real change.
            if (Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
