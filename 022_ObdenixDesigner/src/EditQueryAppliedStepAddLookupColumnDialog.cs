/*
 * Edits a query step that adds a lookup column. On load it fills combo boxes for the lookup list,
 * the new column's data type and the source column, restoring the model's saved choices or falling
 * back to the first item. Choosing another lookup list refills the target and result column boxes
 * from that list's columns. On OK the entries are checked in a fixed order: the name must be
 * present, valid and not already in Columns, all four selections must be made, the source and
 * target types must match, and the result type must match the new column's type. Only then is the
 * model written and DialogResult set.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Obdenix.Common.Core;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for EditQueryAppliedStepAddLookupColumnDialog.xaml
    /// </summary>
    internal partial class EditQueryAppliedStepAddLookupColumnDialog : Obdenix.Designer.Views.AppliedStepDialog<QueryListElementAppliedStepAddLookupColumnInfo>
    {
        #region Properties

        /// <summary>
        /// Gets or sets the flag that indicates that the dialog is
        /// currently initializing and that events should be ignored.
        /// </summary>
        protected bool Initializing { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="EditQueryAppliedStepAddLookupColumnDialog"/> class.
        /// </summary>
        /// <param name="model">The applied step that should be manipulated in the dialog.</param>
        /// <param name="query">The query with its metadata.</param>
        public EditQueryAppliedStepAddLookupColumnDialog(QueryListElementAppliedStepAddLookupColumnInfo model, QueryListElementInfo query)
            : base(model, query)
        {
            InitializeComponent();
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Perform all loaded logic.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, async () =>
            {
                // Initializing stays set for the whole block, so selection changes raised while
                // the combo boxes are filled are ignored by
                // OnLookupDataSourceNamesComboBoxSelectionChanged; the saved target and result
                // names are passed explicitly further down instead.
                using (DisposableSwitch.Set(value => { Initializing = value; }))
                {
                    // A false result means no usable lookup list could be offered, so the dialog
                    // tells the user and closes without touching the model.
                    if (!this.InitializeDataSourceNamesComboBox(LookupDataSourceNamesComboBox, Model.LookupDataSourceName))
                    {
                        // The message is queued on the dispatcher and awaited, so Close runs only
                        // after the modal message box has been dismissed.
                        await this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            Obdenix.Designer.Helpers.MessageBoxHelper.Show(this, ResourcesHelper.GetValue("EditQueryAppliedStepAddLookupColumnDialog_NoListAvailableThatMightBeUsedToAddALookupColumn_"));
                        }));
                        this.Close();
                        return;
                    }

                    // The data type box is filled before the columns so that OnOKButtonClick can
                    // read a DataElementInfoTypes value from it.
                    this.InitializeColumnDataTypesComboBox(ColumnDataTypesComboBox, Model.ColumnDataType);
                    this.InitializeColumnsComboBox(LookupSourceColumnNamesComboBox, OkButton, CancelButton);

                    // With no source columns to choose from, a lookup cannot be defined, so all
                    // four lookup boxes are disabled; OK then stops at the missing source column
                    // check because SelectedIndex stays -1.
                    if (LookupSourceColumnNamesComboBox.Items.Count == 0)
                    {
                        LookupSourceColumnNamesComboBox.IsEnabled = false;
                        LookupDataSourceNamesComboBox.IsEnabled = false;
                        LookupTargetColumnNamesComboBox.IsEnabled = false;
                        LookupResultColumnNamesComboBox.IsEnabled = false;
                    }
                    else
                    {
                        // A negative index means the saved source column was not found in Columns,
                        // so the first column is selected instead.
                        LookupSourceColumnNamesComboBox.SelectedIndex = this.GetIndexForColumnName(Columns, Model.LookupSourceColumnName);
                        if (LookupSourceColumnNamesComboBox.SelectedIndex < 0)
                        {
                            LookupSourceColumnNamesComboBox.SelectedIndex = 0;
                        }

                        // An empty string stands in when no lookup list is selected, and the saved
                        // target and result names are passed on so they can be reselected.
                        var dataSourceNamesForLookup = LookupDataSourceNamesComboBox.SelectedItem as string ?? string.Empty;
                        SetLookupDataSourceColumns(dataSourceNamesForLookup, Model.LookupTargetColumnName, Model.LookupResultColumnName);
                    }

                    // The name is set last, after the combo boxes, and gets the focus so the user
                    // can type straight away.
                    ColumnNameTextBox.Text = Model.ColumnName;
                    ColumnNameTextBox.Focus();
                }
            });
        }

        private void OnLookupDataSourceNamesComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // During OnLoaded the column boxes are already filled with the saved names, so a
                // rebuild here would replace those choices with the defaults.
                if (!this.Initializing)
                {
                    var dataSourceNamesForLookup = this.LookupDataSourceNamesComboBox.SelectedItem as string ?? string.Empty;
                    // No preferred names are passed, so both boxes end up on the first column of
                    // the newly chosen list.
                    SetLookupDataSourceColumns(dataSourceNamesForLookup);
                }
            });
        }

        /// <summary>
        /// Perform OK button click logic.
        /// </summary>
        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                var columnName = this.ColumnNameTextBox.Text;
                // Each failed check shows its own message, focuses the control at fault and leaves
                // the model unchanged.
                if (columnName.IsNullOrEmpty())
                {
                    Obdenix.Designer.Helpers.MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_ColumnNameIsMissing_"));
                    this.ColumnNameTextBox.Focus();
                    return;
                }

                if (!DataSourceHelper.IsValidColumnName(columnName))
                {
                    Obdenix.Designer.Helpers.MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_ColumnNameIsNotValid_"));
                    this.ColumnNameTextBox.Focus();
                    return;
                }

                // The comparison ignores case, so "amount" is rejected when a column named
                // "Amount" already exists.
                if (this.Columns.Any(c => c.Name.Equals(columnName, StringComparison.OrdinalIgnoreCase)))
                {
                    Obdenix.Designer.Helpers.MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_ColumnNameAlreadyExistsInCurrentList_"));
                    this.ColumnNameTextBox.Focus();
                    return;
                }

                // These four index checks guarantee that each of the three column selections read
                // below holds an item.
                if (this.LookupSourceColumnNamesComboBox.SelectedIndex < 0)
                {
                    Obdenix.Designer.Helpers.MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepAddLookupColumnDialog_SourceColumnIsMissing_"));
                    this.LookupSourceColumnNamesComboBox.Focus();
                    return;
                }
                if (this.LookupDataSourceNamesComboBox.SelectedIndex < 0)
                {
                    Obdenix.Designer.Helpers.MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepAddLookupColumnDialog_LookupDataSourceIsMissing_"));
                    this.LookupDataSourceNamesComboBox.Focus();
                    return;
                }
                if (this.LookupTargetColumnNamesComboBox.SelectedIndex < 0)
                {
                    Obdenix.Designer.Helpers.MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepAddLookupColumnDialog_LookupTargetColumnIsMissing_"));
                    this.LookupTargetColumnNamesComboBox.Focus();
                    return;
                }
                if (this.LookupResultColumnNamesComboBox.SelectedIndex < 0)
                {
                    Obdenix.Designer.Helpers.MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepAddLookupColumnDialog_LookupReturningColumnIsMissing_"));
                    this.LookupResultColumnNamesComboBox.Focus();
                    return;
                }
                var lookupSourceColumnName = this.LookupSourceColumnNamesComboBox.SelectedItem as ListElementColumnInfo;
                var lookupTargetColumnName = this.LookupTargetColumnNamesComboBox.SelectedItem as ListElementColumnInfo;
                var lookupResultColumnName = this.LookupResultColumnNamesComboBox.SelectedItem as ListElementColumnInfo;
                // The source column comes from this query and the target column from the lookup
                // list; their types must be equal for the two to be compared.
                if (lookupSourceColumnName.DataType != lookupTargetColumnName.DataType)
                {
                    Obdenix.Designer.Helpers.MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepAddLookupColumnDialog_TheDataTypesOfTheSourceAndLookupTargetColumnAreNotMatching_"));
                    this.LookupTargetColumnNamesComboBox.Focus();
                    return;
                }

                // The unboxing cast requires the data type box to hold DataElementInfoTypes
                // values.
                var columnDataType = (DataElementInfoTypes)this.ColumnDataTypesComboBox.SelectedItem;
                // The new column takes the lookup result's values, so its declared type must equal
                // the result column's type.
                if (lookupResultColumnName.DataType != columnDataType)
                {
                    Obdenix.Designer.Helpers.MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepAddLookupColumnDialog_TheDataTypesOfTheNewColumnAndTheLookupResultColumnAreNotMatc"));
                    this.LookupResultColumnNamesComboBox.Focus();
                    return;
                }
                // The model is written only after every check has passed, so a rejected or
                // cancelled edit leaves it as it was.
                Model.ColumnName = columnName;
                Model.ColumnDataType = columnDataType;
                Model.LookupDataSourceName = this.LookupDataSourceNamesComboBox.SelectedItem as string;
                Model.LookupSourceColumnName = lookupSourceColumnName.Name;
                Model.LookupTargetColumnName = lookupTargetColumnName.Name;
                Model.LookupResultColumnName = lookupResultColumnName.Name;

                // Setting DialogResult closes a window shown with ShowDialog and reports success
                // to the caller.
                this.DialogResult = true;
            });
        }

        /// <summary>
        /// Perform Cancel button click logic.
        /// </summary>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // False tells the caller to discard the edit; the model has not been touched.
                this.DialogResult = false;
            });
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Looks up the named element in the project package; if it is not a ListElementInfo or has
        /// no columns, both boxes get a null source, end up empty and are disabled.
        /// </summary>
        private void SetLookupDataSourceColumns(string dataSourceName, string selectedTargetColumnName = null, string selectedResultColumnName = null)
        {
            var queryTargetColumnNames = ((ObdenixProject.Package.Data.Elements[dataSourceName] as ListElementInfo)?.Columns?.ToArray());
            // The same array feeds both boxes, so the target and result boxes always offer
            // identical columns.
            var queryResultColumnNames = queryTargetColumnNames;

            this.LookupTargetColumnNamesComboBox.ItemsSource = queryTargetColumnNames;
            this.LookupResultColumnNamesComboBox.ItemsSource = queryResultColumnNames;

            this.LookupTargetColumnNamesComboBox.IsEnabled = this.LookupTargetColumnNamesComboBox.Items.Count > 0;
            this.LookupResultColumnNamesComboBox.IsEnabled = this.LookupResultColumnNamesComboBox.Items.Count > 0;

            // A preferred name is looked up only when one was given; from the selection-changed
            // handler none is given.
            if (!selectedTargetColumnName.IsNullOrEmpty())
            {
                this.LookupTargetColumnNamesComboBox.SelectedIndex = this.GetIndexForColumnName(queryTargetColumnNames, selectedTargetColumnName);
            }

            // When the preferred name was not found, or no selection exists yet, the first column
            // is used.
            if (this.LookupTargetColumnNamesComboBox.SelectedIndex < 0)
            {
                this.LookupTargetColumnNamesComboBox.SelectedIndex = 0;
            }

            if (!selectedResultColumnName.IsNullOrEmpty())
            {
                this.LookupResultColumnNamesComboBox.SelectedIndex = this.GetIndexForColumnName(queryResultColumnNames, selectedResultColumnName);
            }

            if (this.LookupResultColumnNamesComboBox.SelectedIndex < 0)
            {
                this.LookupResultColumnNamesComboBox.SelectedIndex = 0;
            }
        }

        #endregion
    }
}
