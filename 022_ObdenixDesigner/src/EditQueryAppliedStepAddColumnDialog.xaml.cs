/*
 * Edits an add-column step, whose new column's values come from a Lua script. The constructor
 * makes sure the model has a script object with a name and a sample body. It then builds an
 * embedded script editor around it, passing the item user data, the column's data type and the
 * query. The column name and data type fields are filled on load. OK saves and checks the script,
 * then checks the column name before writing name and type back to the model. Changing the data
 * type updates the return type the editor expects.
 */
using Newtonsoft.Json.Linq;
using Opc.Ua;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using Obdenix.Designer.Views;
using Obdenix.Localization;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer
{
    [ExcludeFromCodeCoverage]
    [AvoidLocalization]
    partial class EditQueryAppliedStepAddColumnDialog : AppliedStepDialog<QueryListElementAppliedStepAddColumnInfo>
    {
        EditScriptDataUserControl _scriptEditorControl;

        public EditQueryAppliedStepAddColumnDialog(
            QueryListElementAppliedStepAddColumnInfo model,
            QueryListElementInfo query)
            : base(model, query)
        {
            InitializeComponent();
            this.TryRun(() =>
            {
                if (Model.ColumnCreationCode == null)
                    Model.ColumnCreationCode = new SimpleScriptInfo();

                if (Model.ColumnCreationCode.Name.IsNullOrEmpty())
                    Model.ColumnCreationCode.Name = "ColumnCreationScript";

                // A blank script is replaced by a short example that returns a text value built
                // from the row index, so the editor never opens empty.
                if (Model.ColumnCreationCode.Script.IsNullOrWhiteSpace())
                {
                    var codeExample = "local columnValue = 'Row index ' .. index\n\nreturn columnValue";
                    Model.ColumnCreationCode.Script = codeExample;
                }

                var scriptHostUserData = new Tuple<ObjectElementUserData, DataElementInfoTypes, QueryListElementInfo>(GetItemUserData(), Model.ColumnDataType, Query);
                _scriptEditorControl  = new EditScriptDataUserControl(this, Model.ColumnCreationCode, LuaSnippetsAdditionalDataTypes.Dataflow,
                    scriptHostUserData);

                // HeaderContent and BeforeScriptHeaderContent are detached from the panels holding
                // them, since a WPF element can have only one logical parent, and handed to the
                // editor to show in its own layout; either one without a Panel parent is left
                // where it is.
                var headerContainer = HeaderContent?.Parent as Panel;
                if (headerContainer != null)
                {
                    headerContainer.Children.Remove(HeaderContent);
                    _scriptEditorControl.HeaderContent = HeaderContent; 
                }

                var beforeScriptHeaderContainer = BeforeScriptHeaderContent?.Parent as Panel;
                if (beforeScriptHeaderContainer != null)
                {
                    beforeScriptHeaderContainer.Children.Remove(BeforeScriptHeaderContent);
                    _scriptEditorControl.BeforeScriptHeaderContent = BeforeScriptHeaderContent;
                }

                scriptControlContainer.Content = _scriptEditorControl;
            });
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                InitializeColumnDataTypesComboBox(ColumnDataTypesComboBox, Model.ColumnDataType);
                ColumnNameTextBox.Text = Model.ColumnName;
            });
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // The editor's Save result decides validity, but an empty script is reported first
                // with its own message.
                var scriptIsValid = _scriptEditorControl.Save();
                if (_scriptEditorControl.Script.Script.IsNullOrEmpty())
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepAddColumnDialog_TheColumnCreationCodeIsMissing_"));
                    return;
                }

                if (!scriptIsValid)
                    return;

                // check column name 
                var columnName = ColumnNameTextBox.Text;
                if (columnName.IsNullOrEmpty())
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_ColumnNameIsMissing_"));
                    ColumnNameTextBox.Focus();
                    return;
                }

                if (!DataSourceHelper.IsValidColumnName(columnName))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_ColumnNameIsNotValid_"));
                    ColumnNameTextBox.Focus();
                    return;
                }

                // Ignores case, so Amount is rejected when a column AMOUNT already exists.
                if (Columns.Any(c => c.Name.Equals(columnName, StringComparison.OrdinalIgnoreCase)))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_ColumnNameAlreadyExistsInCurrentList_"));
                    ColumnNameTextBox.Focus();
                    return;
                }

                Model.ColumnName = columnName;
                // The combo box items are DataElementInfoTypes values, so the selected item is
                // cast back directly.
                Model.ColumnDataType = (DataElementInfoTypes)ColumnDataTypesComboBox.SelectedItem;

                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                DialogResult = false;
            });
        }

        private void ColumnDataTypesComboBox_SelectionChanged(
            object sender, 
            System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Passes the newly selected type to the editor so its script checks expect that return
            // type.
            _scriptEditorControl.ExpectedScriptReturnType = (DataElementInfoTypes)e.AddedItems[0];
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Lets the editor recompute its column layout whenever the dialog is resized.
            _scriptEditorControl.UpdateMainLayoutColumnsToFit();
        }
    }
}
