/*
 * Hosts an EditScriptDataUserControl inside a window, creating it from the script and the editing
 * options given to the constructor. The dialog passes itself to the control and asks the control
 * to refit its columns whenever the window is resized.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Scripting;


namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for EditScriptDataDialog.xaml
    /// </summary>
    public partial class EditScriptDataDialog
    {
        /// <summary>
        /// Chains to the full constructor with no additional data type and no additional data.
        /// </summary>
        internal EditScriptDataDialog(ScriptInfo script, string scriptFileName = null, ControlInfo eventControl = null, bool updateUndoActionList = true, bool oneScriptMode = false, InfoObject infoObject = null)
            : this(script, LuaSnippetsAdditionalDataTypes.None, null, scriptFileName, eventControl, updateUndoActionList, oneScriptMode, infoObject)
        {
        }

        internal EditScriptDataDialog(ScriptInfo script, LuaSnippetsAdditionalDataTypes additionalDataType, object additionalData = null, string scriptFileName = null, ControlInfo eventControl = null, bool updateUndoActionList = true, bool oneScriptMode = false, InfoObject infoObject = null)
        {
            InitializeComponent();

            // Passes this window as the control's first argument, with every other argument
            // forwarded as received.
            ScriptEditorControl = new EditScriptDataUserControl(this, script, additionalDataType, additionalData, scriptFileName, eventControl, updateUndoActionList, oneScriptMode, infoObject);

            // The control is attached here, so ScriptEditorControl is non-null once construction
            // ends.
            Border.Child = ScriptEditorControl;
        }


        public EditScriptDataUserControl ScriptEditorControl { get; private set; }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Relies on the constructor having set ScriptEditorControl.
            ScriptEditorControl.UpdateMainLayoutColumnsToFit();
        }
    }
}
