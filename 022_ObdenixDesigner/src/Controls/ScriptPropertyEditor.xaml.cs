/*
 * Edits a control's event script: the delete button empties the script and the open button runs a
 * script dialog, creating a new script entry first when none exists. The event name comes from the
 * editor's property name with "Event" removed. When the control's Events collection changes, a
 * clone taken before the change and one taken after are handed to the undo manager, and the Events
 * change is then raised inside a scope that suppresses undo creation. Both paths finish by
 * refreshing the script list in the package explorer tree.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for ScriptPropertyEditor.xaml
    /// </summary>
    internal partial class ScriptPropertyEditor : ScriptPropertyEditorBase
    {
        public ScriptPropertyEditor()
        {
            InitializeComponent();
        }

        private void OnDeleteButtonClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).TryRunWithDispatcher(() =>
            {
                if (MessageBoxHelper.Confirm(null, ResourcesHelper.GetValue("ScriptPropertyEditor_AreYouSureYouWantToRemoveScriptForThisEvent_")))
                {
                    var controlInfo = BoundedObject as ControlInfo;
                    // Cloned before Value is replaced, so this snapshot holds the events as they
                    // were; the state after the assignment is cloned when the undo action is
                    // added.
                    var clonedEvents = controlInfo?.Events?.Clone() as EventScriptInfoCollection<ControlEventScriptInfo>;
                    var previousScriptInfo = Value;;
                    // Example: a property named "ClickEvent" yields the name "Click"; the old
                    // parameter type is kept so the emptied entry still matches its event.
                    Value = new ControlEventScriptInfo { Script = string.Empty, Name = EditorPropertyName.Replace("Event", string.Empty), ParameterType = previousScriptInfo?.ParameterType };

                    if (controlInfo != null && clonedEvents != null)
                    {
                        App.UndoManager.AddPropertyUndoAction(controlInfo, nameof(ControlInfo.Events), clonedEvents, controlInfo.Events.Clone());
                        // The undo action has already been recorded above, so the change
                        // notification is raised where no further undo action is created.
                        using (ObjectContext.BeginScopeWithNoUndoActionCreation())
                        {
                            controlInfo.RaisePropertyChanged(nameof(ControlInfo.Events));
                        }
                    }
                    MainWindow.Current.ViewModel.UpdateScriptsInPackageExplorer(false);
                    ((CollectionView)MainWindow.Current.PackageExplorerTreeView.Items).Refresh();
                }
            });
        }

        private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).TryRunWithDispatcher(() =>
            {
                // This is the same object as Value, not a copy; it is replaced only when no script
                // exists yet.
                var copyOfCurrentValue = Value;
                var newEvent = copyOfCurrentValue == null;
                var controlInfo = BoundedObject as ControlInfo;
                if (Value == null)
                {
                    var eventName = EditorPropertyName.Replace("Event", string.Empty);
                    // Finds the AssociatedEventAttribute on the control's type whose Name equals
                    // the event name; the parameter type is its mock type name with "Mock"
                    // removed, for example "XMock" becomes "X".
                    var associatedEvent = controlInfo?.GetType().GetCustomAttributes(typeof(AssociatedEventAttribute), true).Cast<AssociatedEventAttribute>().FirstOrDefault(a => a.Name == eventName);
                    var parameterType = associatedEvent?.MockType?.Name?.Replace("Mock", string.Empty);
                    copyOfCurrentValue = new ControlEventScriptInfo { Script = string.Empty, Name = eventName, ParameterType = parameterType };
                }

                // Only a new event takes a snapshot, so editing an existing script records no undo
                // action here.
                var clonedEvents = newEvent ? controlInfo?.Events?.Clone() as EventScriptInfoCollection<ControlEventScriptInfo> : null;
                var dialog = new EditScriptDataDialog(copyOfCurrentValue, null, controlInfo, true) { Owner = MainWindow.Current };
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    // A new event whose script is still empty or whitespace is not assigned, so
                    // Value stays null.
                    if (newEvent && !copyOfCurrentValue.Script.IsNullOrWhiteSpace())
                    {
                        Value = copyOfCurrentValue;

                        if (controlInfo != null && clonedEvents != null)
                        {
                            App.UndoManager.AddPropertyUndoAction(controlInfo, nameof(ControlInfo.Events), clonedEvents, controlInfo.Events.Clone());
                            using (ObjectContext.BeginScopeWithNoUndoActionCreation())
                            {
                                controlInfo.RaisePropertyChanged(nameof(ControlInfo.Events));
                            }
                        }
                    }
                    // The explorer refresh runs after any true dialog result, for new and existing
                    // scripts alike.
                    MainWindow.Current.ViewModel.UpdateScriptsInPackageExplorer(false);
                    ((CollectionView)MainWindow.Current.PackageExplorerTreeView.Items).Refresh();

                }

            });
        }
    }
}
