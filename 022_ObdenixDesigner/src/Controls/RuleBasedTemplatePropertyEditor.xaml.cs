/*
 * Edits a collection of rule-based templates through a dialog that also receives the bound
 * control, and supplies a short summary text shown while the editor is collapsed. The summary
 * counts the templates in the current value, and a true dialog result replaces the value with the
 * dialog's collection.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for RuleBasedTemplatePropertyEditor.xaml
    /// </summary>
    public partial class RuleBasedTemplatePropertyEditor : ObjectPropertyEditor, IPropertyEditorValueTextReplacement
    {
        /// <summary>
        /// gets the text to be shown while collapsed next to the object name.
        /// </summary>
        public string ValueText
        {
            get
            {
                var text = "n/a";
                try
                {
                    // Example: three templates give "3 extra templates defined" and one gives "1
                    // extra template defined"; an empty collection or a value of another type
                    // gives "No extra template defined". "n/a" remains only when evaluating
                    // throws.
                    if (Value is RuleBasedTemplateInfoCollection collection && collection.Count > 0)
                        text = $"{(collection.Count > 1 ? $"{collection.Count} extra templates defined" : "1 extra template defined")}";
                    else
                        text = "No extra template defined";
                }
                catch
                {
                }

                return text;
            }
        }

        public RuleBasedTemplatePropertyEditor()
        {
            this.InitializeComponent();
        }

        private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).TryRunWithDispatcher(() =>
            {
                // Either cast can yield null, and the nulls are passed to the dialog unchanged.
                var propertyInfo = Value as RuleBasedTemplateInfoCollection;
                var controlInfo = BoundedObject as ControlInfo;
                var dialog = new EditRuleBasedTemplatesDialog(propertyInfo, controlInfo) { Owner = MainWindow.Current };
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    // Cancelling leaves Value untouched.
                    Value = dialog.RuleBasedTemplates;
                }
            });
        }
    }
}
