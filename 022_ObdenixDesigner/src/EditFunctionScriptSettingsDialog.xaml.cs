/*
 * A modal WPF dialog that edits a function script's name, shared flag, return type and parameter
 * list, including each parameter's data type and value constraint. Edits go into a working copy
 * (InnerScript) and are written onto Script only when OK passes every check; if the name changed,
 * references in the package are then renamed. Two list boxes, one holding the function-settings
 * entry and one holding parameters, act as a single selection. Leaving either side first saves and
 * validates the form it showed, and a failure puts the selection back. A reentrancy flag and a
 * wait handle coordinate the nested selection-change events this causes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;
using FunctionScriptHelper = Obdenix.Designer.Helpers.FunctionScriptHelper;
using ValidationResult = Obdenix.Designer.Core.ValidationResult;

namespace Obdenix.Designer
{
    public partial class EditFunctionScriptSettingsDialog : ObdenixWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// The object passed in by the caller, or a new one; it is only written in OnOkButtonClick,
        /// so cancelling leaves it untouched.
        /// </summary>
        public FunctionScriptInfo Script { get; set; }
        /// <summary>
        /// Working copy bound to the form; parameters are added, removed and edited here until OK
        /// copies its values onto Script.
        /// </summary>
        public FunctionScriptInfo InnerScript { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set while a handler moves a list box selection back after failed validation, so the
        /// selection-change handlers this triggers return at once instead of validating again.
        /// </summary>
        private bool _internalChange;
        /// <summary>
        /// Mirrors the allow-untyped check box and decides whether Undefined is offered in the data
        /// type and return type combo boxes.
        /// </summary>
        private bool _allowUntyped;
        /// <summary>
        /// Signalled in the finally of both selection-change handlers; a handler that clears the
        /// other list box waits on it after the nested handler has run. It is closed and set to
        /// null when the window closes, which turns the null-conditional calls into no-ops.
        /// </summary>
        private AutoResetEvent _functionParameterListBoxSync;
        /// <summary>
        /// Result of the most recent selection-change handler, false when it refused to leave the
        /// current form; a handler that cleared the other list box reads it to decide whether to
        /// carry on.
        /// </summary>
        private bool _functionParameterListBoxSyncValue;
        /// <summary>
        /// True only when the edited script is already in the package's function script list, so a
        /// new script never triggers reference renaming on OK.
        /// </summary>
        private bool _mayCheckForRenaming;
        /// <summary>
        /// Backing field for SelectedConstraintType; None means the selected parameter's constraint
        /// is switched off.
        /// </summary>
        private ConstraintSingleVariableType _selectedConstraintType;

        internal EditFunctionScriptSettingsDialog() : this(null)
        {
        }

        internal EditFunctionScriptSettingsDialog(FunctionScriptInfo functionScript)
        {
            InitializeComponent();

            DataContext = this;

            _internalChange = false;
            _functionParameterListBoxSync = new AutoResetEvent(false);
            _functionParameterListBoxSyncValue = true;
            // Checked with the original argument, before the null fallback below, so a null
            // argument yields false.
            _mayCheckForRenaming = ObdenixProject.Package.FunctionScripts.Contains(functionScript);

            Script = functionScript ?? new FunctionScriptInfo();
            // Edits go to the object returned by Clone, which keeps them off Script until OK; a
            // null argument gives both properties separate new instances.
            InnerScript = functionScript?.Clone() as FunctionScriptInfo ?? new FunctionScriptInfo();
        }

        private void OnLoaded(object sender, RoutedEventArgs args) => WindowExtensions.TryRun(this, () =>
        {
            // Starting on the function-settings entry shows the general panel through
            // OnFunctionSelectionChanged; nothing is removed yet, so no validation runs.
            FunctionListBox.SelectedItem = FunctionSettingsItem;
            NameTextBox.Text = InnerScript.Name;
            SharedFunctionCheckBox.IsChecked = InnerScript.IsSharedFunction;
            ParameterListBox.ItemsSource = InnerScript.Parameters;

            // A script not usable as building blocks opens with untyped allowed. Setting IsChecked
            // can run the Checked or Unchecked handler, which may reset the box, so the field
            // below is read from the box's final state.
            AllowUntypedCheckBox.IsChecked = !InnerScript.IsBuildingBlocksUsable();
            _allowUntyped = AllowUntypedCheckBox.IsChecked ?? false;
            // The return type items are filled after _allowUntyped is known, so Undefined is
            // offered before the stored return type is selected.
            UpdateReturnTypeComboBox();
            ReturnTypeComboBox.SelectedItem = InnerScript.ReturnType;

            // The API call label and URL section are shown only for UI packages.
            var editingBuildingBlock = ObdenixProject.Package.Type != PackageInfoTypes.UI;
            APICallLabel.Visibility = editingBuildingBlock ? Visibility.Collapsed : Visibility.Visible;
            APICallUrlSection.Visibility = APICallLabel.Visibility;
        });

        private void OnListBoxIgnoreRightButtonSelect(object sender, MouseButtonEventArgs args)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // A right-click selection is undone by clearing the selection on the list box that
                // raised the event.
                var listBox = sender as ListBox;
                if (listBox != null)
                {
                    listBox.SelectedItem = null;
                }
            });
        }

        /// <summary>
        /// Bound from XAML; chooses whether the selected parameter's constraint is off (None) or
        /// used as a regex or a value list.
        /// </summary>
        public ConstraintSingleVariableType SelectedConstraintType
        {
            get => _selectedConstraintType;
            set
            {
                _selectedConstraintType = value;

                OnPropertyChanged(nameof(SelectedConstraintType));

                // The param info can be null here because set is also used by the xaml initialize comp routine.
                if (ParameterListBox.SelectedItem is FunctionScriptParameterInfo parameterInfo)
                {
                    // Any choice other than None turns the constraint on for the selected
                    // parameter.
                    parameterInfo.UseConstraint = (value != ConstraintSingleVariableType.None);

                    // Only a string constraint editor is told which kind, regex or values, was
                    // picked.
                    if (ConstraintViewContentControl.Content is EditFunctionScriptStringConstraint editFunctionScriptStringConstraint)
                    {
                        editFunctionScriptStringConstraint.SelectedConstraintType = value;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only when a parameter is selected and its name is null or empty; with no
        /// parameter selected it returns true.
        /// </summary>
        private bool CheckInputState()
        {
            if (ParameterListBox.SelectedItem is FunctionScriptParameterInfo info && string.IsNullOrEmpty(info.ParameterName))
            {
                return false;
            }

            return true;
        }

        private void OnFunctionSelectionChanged(object sender, SelectionChangedEventArgs args) => WindowExtensions.TryRun(this, () =>
        {
            try
            {
                // Selections moved back by this class must not be validated again.
                if (_internalChange)
                {
                    return;
                }

                // Reset so a parent handler waiting on this one sees success unless the branch
                // below fails.
                _functionParameterListBoxSyncValue = true;

                // Leaving the function-settings entry commits the form into InnerScript. If that
                // fails, the selection is forced back to the entry and the flag set to false, so a
                // waiting caller stops as well.
                if (args.RemovedItems.Count > 0 && !FormToInnerScript())
                {
                    _internalChange = true;
                    ParameterListBox.SelectedItem = null;
                    FunctionListBox.SelectedItem = FunctionSettingsItem;
                    _internalChange = false;

                    _functionParameterListBoxSyncValue = false;
                    return;
                }

                // No new item means the function side is cleared, so the general panel is hidden.
                if (args.AddedItems.Count == 0 || args.AddedItems[0] == null)
                {
                    GeneralAndSettingsStackPanel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Clearing the parameter selection runs OnParameterSelectionChanged right
                    // away; it validates the parameter being left and signals the handle in its
                    // finally, so WaitOne returns. If that validation failed, the flag is false
                    // and the panels stay as they are.
                    if (ParameterListBox.SelectedItem != null)
                    {
                        ParameterListBox.SelectedItem = null;
                        _functionParameterListBoxSync?.WaitOne();

                        if (!_functionParameterListBoxSyncValue)
                        {
                            return;
                        }
                    }

                    GeneralAndSettingsStackPanel.Visibility = Visibility.Visible;
                    ParameterStackPanel.Visibility = Visibility.Collapsed;
                }
            }
            finally
            {
                // Signalled on every exit path, early returns included, so a handler that
                // triggered this one is released.
                _functionParameterListBoxSync?.Set();
            }
        });

        private void OnParameterSelectionChanged(object sender, SelectionChangedEventArgs args) => WindowExtensions.TryRun(this, () =>
        {
            try
            {
                if (_internalChange)
                {
                    return;
                }

                _functionParameterListBoxSyncValue = true;

                // The parameter being left is validated and its type and constraint flag saved; on
                // failure it is selected again and the function list is cleared.
                if (args.RemovedItems.Count > 0)
                {
                    if (args.RemovedItems[0] is FunctionScriptParameterInfo parameterInfo && !UiToParameterInfo(ref parameterInfo))
                    {
                        _internalChange = true;
                        FunctionListBox.SelectedItem = null;
                        ParameterListBox.SelectedItem = parameterInfo;
                        _internalChange = false;

                        _functionParameterListBoxSyncValue = false;
                        return;
                    }
                }

                // Anything that is not a parameter, a cleared selection included, hides the
                // parameter panel and drops its constraint editor.
                if (args.AddedItems.Count == 0 || args.AddedItems[0] is not FunctionScriptParameterInfo newParameterInfo)
                {
                    ParameterStackPanel.Visibility = Visibility.Collapsed;
                    ConstraintViewContentControl.Content = null;
                }
                else
                {
                    // Mirror of the function handler: clearing the function list runs
                    // OnFunctionSelectionChanged, which first commits the general form. A false
                    // flag means that commit failed and this switch stops.
                    if (FunctionListBox.SelectedItem != null)
                    {
                        FunctionListBox.SelectedItem = null;
                        _functionParameterListBoxSync?.WaitOne();

                        if (!_functionParameterListBoxSyncValue)
                        {
                            return;
                        }
                    }

                    GeneralAndSettingsStackPanel.Visibility = Visibility.Collapsed;
                    ParameterStackPanel.Visibility = Visibility.Visible;

                    // The item list is rebuilt before the parameter is shown, so its data type can
                    // be selected from the current list.
                    UpdateParameterDataTypeComboBoxItems();

                    ParameterInfoToUi(newParameterInfo);
                }
            }
            finally
            {
                _functionParameterListBoxSync?.Set();
            }
        });

        private void OnAddParameterButtonClick(object sender, RoutedEventArgs args) => WindowExtensions.TryRun(this, () =>
        {
            // Picks the lowest free numbered name, compared without case: with MyParam1 and
            // myparam2 present, the new parameter is MyParam3. If every suffix from 1 to 4999 is
            // taken, the bare base name is used.
            var suggestedName = "MyParam";
            for (var i = 1; i < 5000; i++)
            {
                if (!InnerScript.Parameters.Any(p => p.ParameterName.Equals(suggestedName + i, StringComparison.InvariantCultureIgnoreCase)))
                {
                    suggestedName += i;
                    break;
                }
            }

            var newParameter = new FunctionScriptParameterInfo
            {
                ParameterName = suggestedName,
            };

            InnerScript.Parameters.Add(newParameter);

            // Selecting the new parameter runs OnParameterSelectionChanged, which validates the
            // previously selected item and shows the new one in the editor.
            ParameterListBox.SelectedItem = newParameter;

            ParameterNameTextBox.Focus();
        });

        private void OnRemoveParameterButtonClick(object sender, RoutedEventArgs args) => WindowExtensions.TryRun(this, () =>
        {
            // The parameter comes from the button's CommandParameter, so any row can be removed,
            // not just the selected one; nothing happens unless the user confirms.
            if (sender is Button button && button.CommandParameter is FunctionScriptParameterInfo toRemove && MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("_General_AreYouSureYouWantToDeleteThisParameter_"), MessageBoxButton.YesNo))
            {
                // Moving to the function-settings entry first hides the parameter panel so it does
                // not keep showing a removed item; this goes through the usual selection handlers.
                if (ReferenceEquals(ParameterListBox.SelectedItem, toRemove))
                {
                    FunctionListBox.SelectedItem = FunctionSettingsItem;
                }

                InnerScript.Parameters.Remove(toRemove);
            }
        });

        private void ParameterInfoToUi(FunctionScriptParameterInfo parameterInfo)
        {
            // Both option panels are hidden before anything else, so a null parameter leaves them
            // hidden.
            SetConstraintTypeDropDownVisibility(null);

            if (parameterInfo == null)
            {
                return;
            }

            ParameterNameTextBox.Text = parameterInfo.ParameterName;
            // Selecting a type can raise OnDataTypeComboBoxSelectionChanged for the selected
            // parameter; the editor built below replaces whatever that handler created.
            DataTypeComboBox.SelectedItem = parameterInfo.ParameterType;

            // The constraint's runtime type carries an AssociatedFunctionScriptControlAttribute
            // naming its editor control; a missing constraint or attribute leaves no editor.
            var type = (parameterInfo?.Constraint?.GetType().GetCustomAttributes(typeof(AssociatedFunctionScriptControlAttribute), false).FirstOrDefault()) as AssociatedFunctionScriptControlAttribute;
            if (type != null)
            {
                var controlType = type.ControlType;
                // The editor is built with the constraint and the current SelectedConstraintType.
                // The call below then recomputes that value, and its setter passes the value to a
                // string constraint editor.
                ConstraintViewContentControl.Content = Activator.CreateInstance(controlType, parameterInfo.Constraint, SelectedConstraintType);
            }
            else
            {
                ConstraintViewContentControl.Content = null;
            }

            SetConstraintTypeDropDownVisibility(parameterInfo);
        }

        private void SetConstraintTypeDropDownVisibility(FunctionScriptParameterInfo parameterInfo)
        {
            // Both panels start collapsed; only the one matching the constraint type is shown
            // again.
            StringConstraintSingleVariableTypeOptionsPanel.Visibility = Visibility.Collapsed;
            NumberConstraintSingleVariableTypeOptionsPanel.Visibility = Visibility.Collapsed;

            var constraintType = ConstraintSingleVariableType.None;
            if (parameterInfo == null)
            {
                return;
            }

            switch (parameterInfo.Constraint)
            {
                case StringElementConstraint stringElementConstraint:
                    StringConstraintSingleVariableTypeOptionsPanel.Visibility = Visibility.Visible;
                    // A string in Values means a regex constraint and a string array means a value
                    // list; with neither, the kind stays None.
                    if (stringElementConstraint.Values is string)
                    {
                        constraintType = ConstraintSingleVariableType.Regex;
                    }
                    else if (((string[])stringElementConstraint.Values) != null)
                    {
                        constraintType = ConstraintSingleVariableType.Values;
                    }

                    break;
                // Number constraints only have the value-list kind.
                case NumberElementConstraint numberElementConstraint:
                    NumberConstraintSingleVariableTypeOptionsPanel.Visibility = Visibility.Visible;
                    constraintType = ConstraintSingleVariableType.Values;
                    break;
            }

            var useConstraint = parameterInfo.UseConstraint;
            // The computed kind applies only when the parameter uses its constraint; otherwise
            // None is selected. The setter writes UseConstraint back either way.
            SelectedConstraintType = useConstraint ? constraintType : ConstraintSingleVariableType.None;
        }

        /// <summary>
        /// Commits the editor fields to the given parameter and returns false when its name is
        /// rejected; in that case the type and constraint flag are not written.
        /// </summary>
        private bool UiToParameterInfo(ref FunctionScriptParameterInfo parameterInfo)
        {
            if (parameterInfo == null)
            {
                return false;
            }

            if (!ValidateFunctionScriptParameterName(parameterInfo))
            {
                return false;
            }

            // No selected data type is stored as None.
            parameterInfo.ParameterType = (DataTypeComboBox.SelectedItem as FunctionScriptParameterType?) ?? FunctionScriptParameterType.None;
            parameterInfo.UseConstraint = (SelectedConstraintType != ConstraintSingleVariableType.None);

            return true;
        }

        private void OnDataTypeComboBoxSelectionChanged(object sender, SelectionChangedEventArgs args) => WindowExtensions.TryRun(this, () =>
        {
            // The option panels are hidden before deciding, so an unusable selection leaves them
            // hidden.
            SetConstraintTypeDropDownVisibility(null);

            if (args.AddedItems.Count == 0 || args.AddedItems[0] is not FunctionScriptParameterType newParameterType)
            {
                ConstraintViewContentControl.Content = null;
            }
            else if (ParameterListBox.SelectedItem is not FunctionScriptParameterInfo paramInfo)
            {
                ConstraintViewContentControl.Content = null;
            }
            else
            {
                // The type is written at once and the constraint reloaded for it, so switching
                // from String to Number gives a number constraint and its editor.
                paramInfo.ParameterType = newParameterType;

                paramInfo.LoadConstraint();

                SetConstraintTypeDropDownVisibility(paramInfo);

                var type = (paramInfo?.Constraint?.GetType().GetCustomAttributes(typeof(AssociatedFunctionScriptControlAttribute), false).FirstOrDefault()) as AssociatedFunctionScriptControlAttribute;
                if (type != null)
                {
                    var controlType = type.ControlType;
                    ConstraintViewContentControl.Content = Activator.CreateInstance(controlType, paramInfo.Constraint, SelectedConstraintType);
                }
                else
                {
                    ConstraintViewContentControl.Content = null;
                }
            }
        });

        private void UpdateParameterDataTypeComboBoxItems() => WindowExtensions.TryRun(this, () =>
        {
            // Undefined is offered only when untyped is allowed; unlike the return type list, None
            // is never offered for a parameter.
            DataTypeComboBox.Items.Clear();
            if (_allowUntyped)
            {
                DataTypeComboBox.Items.Add(FunctionScriptParameterType.Undefined);
            }

            DataTypeComboBox.Items.Add(FunctionScriptParameterType.String);
            DataTypeComboBox.Items.Add(FunctionScriptParameterType.Number);
            DataTypeComboBox.Items.Add(FunctionScriptParameterType.Boolean);
        });

        private void OnOkButtonClick(object sender, RoutedEventArgs args) => WindowExtensions.TryRun(this, () =>
        {
            // The general form is committed only when the function-settings entry is selected; an
            // open parameter is committed next.
            if (FunctionListBox.SelectedItem != null && !FormToInnerScript())
            {
                return;
            }

            if (ParameterListBox.SelectedItem is FunctionScriptParameterInfo parameterInfo)
            {
                if (!UiToParameterInfo(ref parameterInfo))
                {
                    return;
                }
            }

            // Every parameter with its constraint on is checked. The first failure selects that
            // parameter, shows the error and keeps the dialog open.
            foreach (FunctionScriptParameterInfo functionScriptParameterInfo in ParameterListBox.Items.Cast<FunctionScriptParameterInfo>())
            {
                if (functionScriptParameterInfo.UseConstraint)
                {
                    if (functionScriptParameterInfo.Constraint is NumberElementConstraint nec)
                    {
                        // Number constraints need Min no greater than Max, a positive tick size,
                        // and a tick no larger than Max minus Min; for example, Min 0, Max 10 and
                        // TickSize 20 fail the third check.
                        if (nec.Min > nec.Max)
                        {
                            ParameterListBox.SelectedItem = functionScriptParameterInfo;
                            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("FunctionScriptParameterInfo__0_Constraint_MinGtMax", functionScriptParameterInfo.ParameterName));
                            return;
                        }

                        if (nec.TickSize <= 0)
                        {
                            ParameterListBox.SelectedItem = functionScriptParameterInfo;
                            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("FunctionScriptParameterInfo__0_Constraint_TickSizeMustBePositiveAndNotNull", functionScriptParameterInfo.ParameterName));
                            return;
                        }

                        if (nec.TickSize > (nec.Max - nec.Min))
                        {
                            ParameterListBox.SelectedItem = functionScriptParameterInfo;
                            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("FunctionScriptParameterInfo__0_Constraint_TickSizeNotValid", functionScriptParameterInfo.ParameterName));
                            return;
                        }

                        if (nec.Min == nec.Max)
                        {
                            ParameterListBox.SelectedItem = functionScriptParameterInfo;
                            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("FunctionScriptParameterInfo__0_Constraint_MinEqMax", functionScriptParameterInfo.ParameterName));
                            return;
                        }
                    }
                    else if (functionScriptParameterInfo.Constraint is StringElementConstraint sec)
                    {
                        // A regex constraint needs non-blank text; a value-list constraint needs
                        // at least one entry.
                        if (sec.Values is string)
                        {
                            if (string.IsNullOrWhiteSpace(sec.Values as string))
                            {
                                ParameterListBox.SelectedItem = functionScriptParameterInfo;
                                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("FunctionScriptParameterInfo__0_Constraint_NoRegexDefined", functionScriptParameterInfo.ParameterName));
                                return;
                            }
                        }
                        else if (((sec.Values as string[]) == null) || ((sec.Values as string[]).Length == 0))
                        {
                            ParameterListBox.SelectedItem = functionScriptParameterInfo;
                            MessageBoxHelper.ShowError(
                                this, ResourcesHelper.GetValue("FunctionScriptParameterInfo__0_Constraint_NoStringValuesDefined", functionScriptParameterInfo.ParameterName));
                            return;
                        }
                    }
                }
            }

            // The old name is kept before Script is overwritten, so references can be renamed from
            // it below.
            var nameChanged = Script.Name != InnerScript.Name;
            var oldScriptName = Script.Name;
            Script.Name = InnerScript.Name;
            Script.Description = InnerScript.Description;
            Script.IsSharedFunction = InnerScript.IsSharedFunction;
            // Script receives InnerScript's Parameters object itself; no per-item copy is made
            // here.
            Script.Parameters = InnerScript.Parameters;
            Script.ReturnType = InnerScript.ReturnType;
            Script.CheckParametersInRuntime = true;

            // Renaming runs only for scripts already in the package, when the name changed and the
            // old name is not blank. A failure is shown, but the dialog still closes with true.
            if (_mayCheckForRenaming && nameChanged && oldScriptName.IsNotNullOrWhiteSpace())
            {
                try
                {
                    var package = ObdenixProject.Package;
                    package.UpdateFunctionScriptReferences(oldScriptName, Script.Name);
                    package.UpdateFunctionInScripts(oldScriptName, Script.Name);
                }
                catch (Exception e)
                {
                    MessageBoxHelper.ShowError(this, e);
                }
            }

            DialogResult = true;
        });

        private void OnCancelButtonClick(object sender, RoutedEventArgs args) => WindowExtensions.TryRun(this, () => { DialogResult = false; });

        /// <summary>
        /// Shared functions must stay typed, so ticking untyped while shared is ticked is refused;
        /// resetting the box raises the Unchecked handler.
        /// </summary>
        private void OnAllowUntypedCheckBoxChecked(object sender, RoutedEventArgs args) => WindowExtensions.TryRun(this, () =>
        {
            if (SharedFunctionCheckBox.IsChecked ?? false)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditFunctionScriptSettingsDialog_CannotUseUndefinedTypesForSharedFunctions_"));
                AllowUntypedCheckBox.IsChecked = false;
            }
            else
            {
                _allowUntyped = true;
                // While untyped is allowed the shared box is locked, which keeps the two options
                // exclusive.
                SharedFunctionCheckBox.IsEnabled = false;
                BuildingBlocksWarning.Visibility = Visibility.Visible;
                UpdateReturnTypeComboBox();
            }
        });

        private void OnAllowUntypedCheckBoxUnchecked(object sender, RoutedEventArgs args) => WindowExtensions.TryRun(this, () =>
        {
            // The current return type is written first, so IsBuildingBlocksUsable checks what the
            // user selected and not the last committed value.
            InnerScript.ReturnType = (FunctionScriptParameterType) ReturnTypeComboBox.SelectedItem;
            if (!InnerScript.IsBuildingBlocksUsable())
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditFunctionScriptSettingsDialog_ThereAreStillUndefinedParametersOrAnUndefinedReturnTypeUsed_"));
                // Untyped stays on while any parameter or the return type is still Undefined;
                // setting the box back raises the Checked handler again.
                AllowUntypedCheckBox.IsChecked = true;
            }
            else
            {
                _allowUntyped = false;
                SharedFunctionCheckBox.IsEnabled = true;
                BuildingBlocksWarning.Visibility = Visibility.Hidden;
                UpdateReturnTypeComboBox();
            }
        });

        private void CopyApiLink(object sender, MouseButtonEventArgs e) => WindowExtensions.TryRun(this, () =>
        {
            // Copies the function's API address, built from the current name text rather than the
            // committed name.
            Clipboard.SetText("https://[Obdenix Box IP]:40405/api/functions/" + NameTextBox.Text);
        });

        private void OnApiCopyButtonClick(object sender, RoutedEventArgs e) => WindowExtensions.TryRun(this, () =>
        {
            Clipboard.SetText("https://[Obdenix Box IP]:40405/api/functions/" + NameTextBox.Text);
        });

        private void HyperlinkRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Opens the link through ProcessHelper and marks the event handled, so the hyperlink
            // does no navigation of its own.
            ProcessHelper.OpenPath(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        /// <summary>
        /// Passes wheel scrolling from a nested panel or control up to its parent, so an inner
        /// element does not swallow scrolling of the surrounding view.
        /// </summary>
        private void HandoverMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                if (!e.Handled)
                {
                    // The original event is marked handled, and a new MouseWheel event with the
                    // same device, time and delta is raised on the parent. The parent of a Panel
                    // is tried before that of a Control.
                    e.Handled = true;
                    var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                    eventArg.RoutedEvent = MouseWheelEvent;
                    eventArg.Source = sender;
                    (((sender as Panel)?.Parent as UIElement) ?? ((sender as Control)?.Parent as UIElement))?.RaiseEvent(eventArg);
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Commits the general form to InnerScript; when the name or the script fails a check, it
        /// shows a message and returns false.
        /// </summary>
        private bool FormToInnerScript()
        {
            var functionScripts = ObdenixProject.Package.FunctionScripts;

            // Only the cleaned name is used; an empty result means the text held nothing usable.
            FunctionScriptHelper.ValidateFunctionOrParameterName(NameTextBox.Text, out string cleanedName);

            if (string.IsNullOrEmpty(cleanedName))
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditFunctionScriptSettingsDialog_TheInsertedFunctionNameIsInvalidOrIsEmpty_"));
                return false;
            }

            // Names are compared without case to every other package script, excluding Script
            // itself. So "Foo" clashes with an existing "foo", but keeping the script's own name
            // is accepted.
            if (!functionScripts.Where(e => !ReferenceEquals(e, Script))
                .ToList()
                .IsUnique(cleanedName, e => e.Name, StringComparison.OrdinalIgnoreCase))
            {
                // The cleaned name is put back in the text box so the user sees the value that was
                // checked.
                NameTextBox.Text = cleanedName;
                MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditFunctionScriptSettingsDialog_AFunctionWithTheSpecifiedNameIsAlreadyDefined_"));
                return false;
            }

            if (FunctionScriptHelper.IsReservedFunctionName(cleanedName))
            {
                NameTextBox.Text = cleanedName;
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditFunctionScriptSettingsDialog_TheInsertedFunctionNameIsReserved_", cleanedName));
                return false;
            }

            // Written only after the name checks pass; InnerScript.Validate then checks the whole
            // script with these values.
            InnerScript.Name = cleanedName;
            InnerScript.IsSharedFunction = SharedFunctionCheckBox.IsChecked ?? false;
            InnerScript.ReturnType = (FunctionScriptParameterType) ReturnTypeComboBox.SelectedItem;

            ValidationResultCollection validationResults = new ValidationResultCollection();
            InnerScript.Validate(validationResults);
            if (validationResults.Errors.Count > 0)
            {
                // All error messages are joined under one heading into a single message box.
                StringBuilder b = new StringBuilder();
                b.AppendLine(ResourcesHelper.GetValue("_General_TheFollowingIssuesAreDetected"));
                b.AppendLine();

                foreach (ValidationResult validationResult in validationResults.Errors)
                {
                    b.AppendLine(validationResult.Message);
                }

                MessageBoxHelper.ShowError(this, b.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// With notifyErrors false no message or sound is produced; the result is the same.
        /// </summary>
        private bool ValidateFunctionScriptParameterName(FunctionScriptParameterInfo parameterInfo, bool notifyErrors = true)
        {
            var isValid = true;

            var newName = ParameterNameTextBox.Text;
            var emptyProvided = string.IsNullOrEmpty(newName);

            FunctionScriptHelper.ValidateFunctionOrParameterName(newName, out var cleanedName);

            // Duplicates are looked for among the other parameters with the default,
            // case-sensitive string comparison.
            var newNameAlreadyExists = InnerScript.Parameters?.Where(p => !p.Equals(parameterInfo)).Any(p => p.ParameterName.Equals(cleanedName)) ?? false;

            isValid = !string.IsNullOrEmpty(cleanedName) && !newNameAlreadyExists;

            // The cleaned name is written to the parameter even when the result is false.
            parameterInfo.ParameterName = cleanedName;

            if (notifyErrors)
            {
                // Empty input and a duplicate name each get their own message; any other rejected
                // name only plays the exclamation sound.
                if (emptyProvided)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditFunctionScriptSettingsDialog_TheParameterNameCannotBeEmpty_"));
                }
                else if (newNameAlreadyExists)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditFunctionScriptSettingsDialog_TheSpecifiedNameIsAlreadyUsedForAnotherParameter_"));
                }
                else if (!isValid)
                {
                    System.Media.SystemSounds.Exclamation.Play();
                }
            }

            return isValid;
        }

        private void UpdateReturnTypeComboBox()
        {
            // The previous selection is kept when it is still offered. For example, Undefined
            // disappears when untyped is turned off, so InnerScript.ReturnType is selected
            // instead.
            var oldObj = ReturnTypeComboBox.SelectedItem;
            ReturnTypeComboBox.Items.Clear();
            if (_allowUntyped)
            {
                ReturnTypeComboBox.Items.Add(FunctionScriptParameterType.Undefined);
            }

            ReturnTypeComboBox.Items.Add(FunctionScriptParameterType.None);
            ReturnTypeComboBox.Items.Add(FunctionScriptParameterType.String);
            ReturnTypeComboBox.Items.Add(FunctionScriptParameterType.Number);
            ReturnTypeComboBox.Items.Add(FunctionScriptParameterType.Boolean);
            if (oldObj != null && ReturnTypeComboBox.Items.Contains(oldObj))
            {
                ReturnTypeComboBox.SelectedItem = oldObj;
            }
            else
            {
                ReturnTypeComboBox.SelectedItem = InnerScript.ReturnType;
            }
        }

        private void OnClosed(object sender, EventArgs args) => WindowExtensions.TryRun(this, () =>
        {
            _functionParameterListBoxSync?.Close();
            _functionParameterListBoxSync = null;
        });

        /// <summary>
        /// Raises PropertyChanged so XAML bindings to SelectedConstraintType refresh.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
