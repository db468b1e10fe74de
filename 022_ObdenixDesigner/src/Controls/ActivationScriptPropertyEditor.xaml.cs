/*
 * Edits the activation script of the object the property grid is bound to, using two buttons.
 * Delete puts a blank script named "Activation" in place and refreshes the package explorer. The
 * open button shows a modal script dialog for the current script, or a new blank one, and a local
 * handler on the dialog's editor writes each added or updated script back to Value. Both handlers
 * run their work through TryRunWithDispatcher.
 */
using System.Windows;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for ActivationScriptPropertyEditor.xaml
    /// </summary>
    internal partial class ActivationScriptPropertyEditor : ActivationScriptPropertyEditorBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActivationScriptPropertyEditor"/> class.
        /// </summary>
        public ActivationScriptPropertyEditor()
        {
            InitializeComponent();
        }

        private void OnDeleteButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                // A blank object is stored instead of null, so Value stays non-null, and the base
                // ValueText reports "Not defined" because the script is whitespace.
                Value = new ActivationScriptInfo() { Script = string.Empty, Name = "Activation" };

                // update list of scripts in explorer
                MainWindow.Current.ViewModel.UpdateScriptsInPackageExplorer();
            });
        }

        private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                // With no script yet, a blank one is made so the dialog always has an object to
                // edit; it only reaches Value when the dialog reports it as added.
                var activationScriptInfo = Value ?? new ActivationScriptInfo { Script = string.Empty, Name = "Activation" };
                // Null when the bound object is not an InfoObject.
                var owner = BoundedObject as InfoObject;
                var syntaxEditorDialog = new EditScriptDataDialog(activationScriptInfo, null, null, true, false, owner) { Owner = MainWindow.Current };

                void ScriptEditorControlOnUpdatedOrAddedScript(object scriptEditorControl, Core.SyntaxEditorDialogScriptUpdatedOrAddedEventArgs eventArgs)
                {
                    // A blank script counts as removal: an update clears Value, and a blank added
                    // script is ignored.
                    if (eventArgs.Script.Script.IsNotNullOrWhiteSpace())
                    {
                        if (eventArgs.IsAdded)
                        {
                            Value = eventArgs.Script as ActivationScriptInfo;

                            // update list of scripts in explorer
                            MainWindow.Current.ViewModel.UpdateScriptsInPackageExplorer();
                        }
                        else if (eventArgs.Script.Equals(activationScriptInfo))
                        {
                            // Setting null and then the edited object makes two distinct
                            // assignments, even when the object is the one Value already holds.
                            Value = null; // force property changed
                            Value = eventArgs.Script as ActivationScriptInfo;
                        }
                    }
                    else if (eventArgs.IsAdded == false)
                    {
                        Value = null;
                    }
                }

                // The handler is subscribed before ShowDialog, which blocks until the modal dialog
                // closes, so every add or update made while it is open reaches it.
                syntaxEditorDialog.ScriptEditorControl.UpdatedOrAddedScript += ScriptEditorControlOnUpdatedOrAddedScript;
                syntaxEditorDialog.ShowDialog();
            });
        }
    }
}
