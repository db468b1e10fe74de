/*
 * Base for event script editors, giving the collapsed summary text from whether a non-blank script
 * is set.
 */
using Obdenix.Designer.DataModels;
using System.ComponentModel;
using System.Windows;

namespace Obdenix.Designer.Controls
{
    internal abstract class ScriptPropertyEditorBase : PropertyEditor<ControlEventScriptInfo>, IPropertyEditorValueTextReplacement
    {
        public virtual string ValueText
        {
            get {
                // A null Value, or a script that is empty or whitespace, reads as "Not defined".
                if (Value != null && !Value.Script.IsNullOrWhiteSpace()) {
                    return "Defined";
                } else {
                    return "Not defined";
                }
            }
        }
    }
}
