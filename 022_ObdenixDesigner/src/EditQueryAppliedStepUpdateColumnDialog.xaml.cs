/*
 * Edits an applied query step whose Lua script computes a new value for one column. The
 * constructor fills in a missing script object, name and body, seeding the body from the chosen
 * column's data type. It then hosts a script editor and moves the dialog's header elements into
 * that editor. On load the column combo box is filled, and each new selection changes the editor's
 * expected return type. OK saves the editor, rejects an empty script or a failed column check,
 * copies the script back to the model and closes with a true result.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Views;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer
{
    internal partial class EditQueryAppliedStepUpdateColumnDialog : AppliedStepDialog<QueryListElementAppliedStepUpdateColumnInfo>
    {
        /// <summary>
        /// Created in the constructor and used later by the OK and selection handlers.
        /// </summary>
        private EditScriptDataUserControl _scriptEditorControl;

        public EditQueryAppliedStepUpdateColumnDialog(QueryListElementAppliedStepUpdateColumnInfo model, QueryListElementInfo query)
            : base(model, query)
        {
            InitializeComponent();

            WindowExtensions.TryRun(this, () =>
            {
                if (Model.ColumnUpdateCode == null)
                {
                    Model.ColumnUpdateCode = new SimpleScriptInfo();
                }

                if (StringExtensions.IsNullOrEmpty(Model.ColumnUpdateCode.Name))
                {
                    Model.ColumnUpdateCode.Name = "UpdateColumnScript";
                }

                if (StringExtensions.IsNullOrWhiteSpace(Model.ColumnUpdateCode.Script))
                {
                    string defaultScript = string.Empty;

                    if (Columns.Count > 0)
                    {
                        // An empty column name falls back to the first column. For example, a
                        // String column named Name seeds "local columnValue = item.Name .. '-' ..
                        // index". Data types other than String, Number and Boolean leave the
                        // seeded script empty.
                        ListElementColumnInfo defaultColumn = StringExtensions.IsNullOrEmpty(Model.ColumnName) ? Columns[0] : Columns[Model.ColumnName];

                        if (defaultColumn.DataType == DataElementInfoTypes.String)
                        {
                            defaultScript = "local columnValue = item." + defaultColumn.Name + " .. '-' .. index\n\nreturn columnValue";
                        }
                        else if (defaultColumn.DataType == DataElementInfoTypes.Number)
                        {
                            defaultScript = "local columnValue = item." + defaultColumn.Name + " + index\n\nreturn columnValue";
                        }
                        else if (defaultColumn.DataType == DataElementInfoTypes.Boolean)
                        {
                            defaultScript = "local columnValue = not item." + defaultColumn.Name + "\nreturn columnValue";
                        }
                    }

                    Model.ColumnUpdateCode.Script = defaultScript;
                }

                // The column is resolved again here because an existing script skips the block
                // above. The tuple passes the item user data, the column's type and the query to
                // the editor as extra data.
                ListElementColumnInfo column = StringExtensions.IsNullOrEmpty(Model.ColumnName) ? Columns[0] : Columns[Model.ColumnName];
                var additionalData = new Tuple<ObjectElementUserData, DataElementInfoTypes, QueryListElementInfo>(GetItemUserData(), column.DataType, Query);

                _scriptEditorControl = new EditScriptDataUserControl(this, Model.ColumnUpdateCode, LuaSnippetsAdditionalDataTypes.Dataflow, additionalData, null, null, true, true, null, true);

                // Header elements from this dialog's markup are first removed from their panel,
                // because a WPF element can have only one logical parent.
                if (HeaderContent?.Parent is Panel headerParent)
                {
                    headerParent.Children.Remove(HeaderContent);
                    _scriptEditorControl.HeaderContent = HeaderContent;
                }

                if (BeforeScriptHeaderContent?.Parent is Panel beforeScriptHeaderParent)
                {
                    beforeScriptHeaderParent.Children.Remove(BeforeScriptHeaderContent);
                    _scriptEditorControl.BeforeScriptHeaderContent = BeforeScriptHeaderContent;
                }

                scriptControlContainer.Content = _scriptEditorControl;
            });
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // Save pushes the editor text into its Script before the empty check below reads
                // it.
                _scriptEditorControl.Save();

                if (StringExtensions.IsNullOrEmpty(_scriptEditorControl.Script.Script))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepUpdateColumnDialog_ColumnUpdateScriptisMissing_"));
                    return;
                }

                if (!TryValidateColumnsComboBox(ColumnsComboBox))
                {
                    return;
                }

                // This line runs only after both checks pass. On a rejected OK, DialogResult stays
                // unset and the dialog remains open.
                Model.ColumnUpdateCode.Script = _scriptEditorControl.Script.Script;
                DialogResult = true;
            });
        }

        private void ColumnsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo items are column names, which serve as keys into Columns. AddedItems[0] is
            // the newly selected name.
            ListElementColumnInfo column = Columns[(string)e.AddedItems[0]];
            _scriptEditorControl.ExpectedScriptReturnType = column.DataType;
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // A false result closes the modal window, and this handler copies no editor text
                // back to the model.
                DialogResult = false;
            });
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // The combo box is filled once the window has loaded. The base helper also
                // receives the OK and Cancel buttons.
                InitializeColumnsComboBox(ColumnsComboBox, OkButton, CancelButton, true, null);
            });
        }
    }
}
