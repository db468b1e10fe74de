/*
 * Edits a query's row-filter step in one of two modes: a condition builder whose model is stored
 * as JSON in DataFilter, or a script editor whose text is stored in RowFilterCode. The constructor
 * picks the starting mode from the stored model. ShowScriptEditor and ShowFilterEditor switch
 * modes after confirmation, and OK saves from whichever editor is visible. In filter mode the
 * script is regenerated from the conditions on load and on save, so both stored fields agree.
 * IsCustomFilterActive raises PropertyChanged so that bindings can follow the current mode.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Views;

namespace Obdenix.Designer
{
    internal partial class EditQueryAppliedStepFilterDialog : AppliedStepDialog<QueryListElementAppliedStepFilterInfo>, INotifyPropertyChanged
    {
        /// <summary>
        /// Current script editor; SetScriptControl replaces it whenever the script model is
        /// swapped.
        /// </summary>
        private EditScriptDataUserControl _scriptEditorControl;

        public bool IsCustomFilterActive
        {
            get => _isCustomFilterActive;
            set
            {
                _isCustomFilterActive = value;
                OnPropertyChanged(nameof(IsCustomFilterActive));
            }
        }

        /// <summary>
        /// Starts true, so the condition builder is the default mode.
        /// </summary>
        private bool _isCustomFilterActive = true;

        public EditQueryAppliedStepFilterDialog(QueryListElementAppliedStepFilterInfo model, QueryListElementInfo query) : base(model, query)
        {
            InitializeComponent();

            this.TryRun(() =>
            {
                // Guarantees a named script object exists before any branch reads or edits it.
                Model.RowFilterCode ??= new SimpleScriptInfo();

                if (Model.RowFilterCode.Name.IsNullOrEmpty())
                {
                    Model.RowFilterCode.Name = "RowFilterScript";
                }

                SetScriptControl(Model.RowFilterCode);

                var filterModel = (FilterStepConditionalFilterModel) null;
                // A null DataFilter leaves the filter control with a null model. A parse failure
                // also yields null, because the converter swallows errors.
                if (Model.DataFilter != null)
                {
                   filterModel = FilterStepConditionalConverter.FromJsonRepresentation(Model.DataFilter);
                }
                filterControl.SetFilterModel(filterModel);
                filterControl.ViewModel.Columns = new System.Collections.ObjectModel.ObservableCollection<ListElementColumnInfo>(query.Columns);
                filterControl.ViewModel.Query = query;
                // Stored conditions take precedence: the script is rebuilt from them so that it
                // matches the filter.
                if (Model.DataFilter.IsNotNullOrEmpty())
                {
                    Model.RowFilterCode.Script = filterControl.GetScriptString();
                    IsCustomFilterActive = true;
                }
                else
                {
                    if (Model.RowFilterCode.Script.IsNullOrWhiteSpace())
                    {
                        // Default script used when nothing is stored. It keeps rows whose index is
                        // even, so index 2 passes and 3 does not, and the dialog stays in filter
                        // mode.
                        string isPair = "return (index % 2) == 0";
                        Model.RowFilterCode.Script = isPair;
                    }
                    else
                    {
                        // A stored script with no conditions opens straight in script mode,
                        // maximized for editing.
                        IsCustomFilterActive = false;
                        WindowState = WindowState.Maximized;
                    }
                }
            });
        }

        private void SetScriptControl(SimpleScriptInfo script)
        {
            // The editor receives the item's user data, a Boolean result type and the query, so
            // the script is expected to produce a Boolean.
            var tuple = new Tuple<ObjectElementUserData, DataElementInfoTypes, QueryListElementInfo>(GetItemUserData(), DataElementInfoTypes.Boolean, Query);

            // The footer is detached from the old editor first, because a WPF element can have
            // only one logical parent.
            if (_scriptEditorControl != null)
            {
                _scriptEditorControl.AfterScriptFooterContent = null;
            }
            _scriptEditorControl = new EditScriptDataUserControl(this, script, LuaSnippetsAdditionalDataTypes.Dataflow, tuple);

            if (AfterScriptFooterContent != null)
            {
                // If the footer still sits in a panel, it is removed from that panel before being
                // handed to the new editor.
                if (AfterScriptFooterContent.Parent is Panel panel)
                {
                    panel.Children.Remove(AfterScriptFooterContent);
                }
                _scriptEditorControl.AfterScriptFooterContent = AfterScriptFooterContent;
            }
            scriptControlContainer.Content = _scriptEditorControl;
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Visibility of the filter control decides which editor's content is saved.
                if (filterControl.IsVisible)
                {
                    if (filterControl.HasConditions() == false)
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepFilterDialog_FilterConditionsAreEmpty_"));
                        return;
                    }

                    if (!filterControl.AreConditionsValid())
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepFilterDialog_OneOrAllConditionsAreNotValid_"));
                        return;
                    }

                    // Converting to JSON also reparses every condition's left and right values
                    // before serializing.
                    var model = FilterStepConditionalConverter.ToJsonRepresentation(filterControl.GetFilterModel());
                    SaveChanges(model);
                }
                else
                {
                    // Save runs before the emptiness check, so an empty script is reported even
                    // when Save succeeded; a failed Save simply keeps the dialog open.
                    var isSaved = _scriptEditorControl.Save();

                    if (_scriptEditorControl.Script.Script.IsNullOrEmpty())
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepFilterDialog_FilterScriptIsMissing_"));
                        return;
                    }

                    if (isSaved == false)
                    {
                        return;
                    }

                    Model.RowFilterCode.Script = _scriptEditorControl.Script.Script;
                }

                DialogResult = true;
            });
           
        }

        private void SaveChanges(string model)
        {
            Model.DataFilter = model;
            // The script is regenerated from the conditions so that both stored forms agree.
            Model.RowFilterCode = new SimpleScriptInfo() {Name = "RowFilterScript", Script = filterControl.GetScriptString()};
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // Saving is offered only in filter mode with conditions, and the prompt appears
                // only when a previous DataFilter exists and differs from the current JSON. The
                // dialog closes with a false result either way.
                if (IsCustomFilterActive && filterControl.HasConditions())
                {
                    var newFilter = FilterStepConditionalConverter.ToJsonRepresentation(filterControl.GetFilterModel());
                    if (Model.DataFilter != null && !Model.DataFilter.Equals(newFilter))
                    {
                        if (MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("_General_DoYouWantToSaveYourChanges_")))
                        {
                            SaveChanges(newFilter);
                        }
                    }
                }

                DialogResult = false;
            });
        }

        private void ShowScriptEditor(object sender, RoutedEventArgs e)
        {
            if (!MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("EditQueryAppliedStepFilterDialog_AreYouSureYouWantToSwitchToScript_")))
            {
                return;
            }

            IsCustomFilterActive = false;
            // The current conditions are turned into script text before the filter is cleared, so
            // the switch keeps the same filtering logic.
            Model.RowFilterCode = new SimpleScriptInfo() { Name = "RowFilterScript" , Script = filterControl.GetScriptString()};
            SetScriptControl(Model.RowFilterCode);
            Model.DataFilter = string.Empty;
            filterControl.ClearConditions();

            WindowState = WindowState.Maximized;
        }

        private void ShowFilterEditor(object sender, RoutedEventArgs e)
        {
            if (!MessageBoxHelper.Confirm(this, ResourcesHelper.GetValue("EditQueryAppliedStepFilterDialog_AreYouSureYouWantToSwitchToFilter_")))
            {
                return;
            }

            IsCustomFilterActive = true;

            // Switching to the filter editor discards the script and starts from an empty filter.
            Model.RowFilterCode = new SimpleScriptInfo() { Name = "RowFilterScript", Script = string.Empty };

            Model.DataFilter = string.Empty;
            SetScriptControl(Model.RowFilterCode);

            WindowState = WindowState.Normal;
        }

        #region PropertyChanged combo code

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
