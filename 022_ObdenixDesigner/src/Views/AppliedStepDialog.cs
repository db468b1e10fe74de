/*
 * Dialogs that edit one applied step of a query build on a base window that holds the step model,
 * the query, its name and its column list, all captured once at construction. The generic layer
 * casts the model to its step type and offers helpers that fill pickers for columns, data types,
 * sort orders and other tabular data sources. Each helper falls back to the first entry when the
 * preset value is absent. Before the dialog closes, TryValidateColumnsComboBox writes the chosen
 * column name back into the model.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Obdenix.Designer.Views
{
    internal abstract class AppliedStepDialog<T> : AppliedStepDialog
        where T : QueryListElementAppliedStepInfo, new()
    {
        /// <summary>
        /// Yields null when the model passed to the constructor is not of type T.
        /// </summary>
        public new T Model => base.Model as T;

        protected AppliedStepDialog(object model, QueryListElementInfo query)
            : base(model, query)
        {
        }

        /// <summary>
        /// This overload binds plain column names, optionally narrowed by selectFunction. It does
        /// nothing unless the model is column-based.
        /// </summary>
        protected void InitializeColumnsComboBox(ComboBox columnsComboBox, Button okButton, Button cancelButton, bool focusComboBox, Func<ListElementColumnInfo, bool> selectFunction = null)
        {
            if (Model is QueryListElementAppliedStepColumnBasedInfo qlei)
            {
                string[] columnNames = null;
                if (selectFunction is null)
                {
                    columnNames = Columns?.Select(c => c.Name).ToArray();
                }
                else
                {
                    columnNames = Columns?.Where(selectFunction).Select(c => c.Name).ToArray();
                }

                // With no usable columns, both the picker and OK are disabled, so Cancel is the
                // only way out.
                if (columnNames is null || columnNames.Length == 0)
                {
                    columnsComboBox.IsEnabled = false;
                    okButton.IsEnabled = false;
                    cancelButton.Focus();
                }
                else
                {
                    columnsComboBox.ItemsSource = columnNames;
                    if (qlei.ColumnName.IsNullOrEmpty())
                    {
                        columnsComboBox.SelectedIndex = 0;
                    }
                    else
                    {
                        columnsComboBox.SelectedItem = qlei.ColumnName;
                    }

                    // A saved name that is no longer among the columns leaves the index at -1. For
                    // example, if "Price" was removed from the query, the picker falls back to the
                    // first column.
                    if (columnsComboBox.SelectedIndex < 0)
                    {
                        columnsComboBox.SelectedIndex = 0;
                    }
                }

                // This runs after either branch, so when there are no columns and focusComboBox is
                // true, focus moves from Cancel back to the disabled picker.
                if (focusComboBox)
                {
                    columnsComboBox.Focus();
                }
            }
        }

        /// <summary>
        /// Unlike the overload above, this binds the column objects themselves and locates the
        /// saved name by index.
        /// </summary>
        protected void InitializeColumnsComboBox(ComboBox columnsComboBox, Button okButton, Button cancelButton)
        {
            if (Model is QueryListElementAppliedStepColumnBasedInfo qlei)
            {
                if (Columns == null || Columns.Count == 0)
                {
                    columnsComboBox.IsEnabled = false;
                    okButton.IsEnabled = false;
                    cancelButton.Focus();
                }
                else
                {
                    columnsComboBox.ItemsSource = Columns;
                    if (qlei.ColumnName.IsNullOrEmpty())
                    {
                        columnsComboBox.SelectedIndex = 0;
                    }
                    else
                    {
                        // An unknown name yields -1 here, which the check below replaces with 0.
                        columnsComboBox.SelectedIndex = GetIndexForColumnName(Columns, qlei.ColumnName);
                    }

                    if (columnsComboBox.SelectedIndex < 0)
                    {
                        columnsComboBox.SelectedIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Offers a fixed three-item list. A preset value outside it falls back to String at index
        /// 0.
        /// </summary>
        protected void InitializeColumnDataTypesComboBox(ComboBox columnDataTypesComboBox, DataElementInfoTypes selectedDataType = DataElementInfoTypes.String)
        {
            columnDataTypesComboBox.ItemsSource = new[]
                                            {
                                                DataElementInfoTypes.String,
                                                DataElementInfoTypes.Number,
                                                DataElementInfoTypes.Boolean
                                            };

            columnDataTypesComboBox.SelectedItem = selectedDataType;
            if (columnDataTypesComboBox.SelectedIndex < 0)
            {
                columnDataTypesComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Offers only Ascending and Descending, selecting the preset value if it is one of them
        /// and otherwise the first.
        /// </summary>
        protected void InitializeColumnSortOrdersComboBox(ComboBox columnSortOrdersComboBox, ListElementColumnInfoSortOrders selectedSortOrder = ListElementColumnInfoSortOrders.Ascending)
        {
            columnSortOrdersComboBox.ItemsSource = new[]
                                     {
                                         ListElementColumnInfoSortOrders.Ascending,
                                         ListElementColumnInfoSortOrders.Descending
                                     };

            columnSortOrdersComboBox.SelectedItem = selectedSortOrder;
            if (columnSortOrdersComboBox.SelectedIndex < 0)
            {
                columnSortOrdersComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Returns false when no other tabular data source exists, leaving the picker empty.
        /// </summary>
        protected bool InitializeDataSourceNamesComboBox(ComboBox lookupDataSourceNamesComboBox, string selectedDataSourceName)
        {
            // The base source name is read from the shared object context and defaults to empty,
            // in which case only the query's own name is excluded.
            var baseSourceName = ObjectContext.Get("BaseSourceName", string.Empty);
            lookupDataSourceNamesComboBox.ItemsSource =
                ObdenixProject.Package.Data.Elements.Where(e => e.GetElementCategory() == DataElementInfoCategories.Tabular && !e.Name.Equals(QName) && !e.Name.Equals(baseSourceName))
                                                          .Select(e => e.Name);

            if (lookupDataSourceNamesComboBox.Items.Count > 0)
            {
                lookupDataSourceNamesComboBox.SelectedItem = selectedDataSourceName;
                if (lookupDataSourceNamesComboBox.SelectedIndex < 0)
                {
                    lookupDataSourceNamesComboBox.SelectedIndex = 0;
                }

                return true;
            }

            return false;
        }

        protected bool TryValidateColumnsComboBox(ComboBox columnsComboBox)
        {
            if (Model is QueryListElementAppliedStepColumnBasedInfo qlei)
            {
                // The name is taken from the column object or the string item, so this works with
                // either InitializeColumnsComboBox overload.
                var columnName = columnsComboBox.SelectedItem is ListElementColumnInfo column ? column.Name : columnsComboBox.SelectedItem as string;
                // Checking the index rather than the name works for pickers bound to names and
                // for those bound to column objects.
                if (columnsComboBox.SelectedIndex < 0)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("AppliedStepDialog_SelectAColumnFromTheColumnList_"));
                    columnsComboBox.Focus();
                    return false;
                }

                // The model is updated only after a selection has been confirmed, so a failed
                // check leaves the stored column name unchanged.
                qlei.ColumnName = columnName;
                return true;
            }

            // Non-column-based models reach this point because they have no column name to
            // validate.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the position of the first column whose name equals columnName, or -1 when the
        /// list is null.
        /// </summary>
        protected int GetIndexForColumnName(IList<ListElementColumnInfo> columns, string columnName)
        {
            if (columns is null)
            {
                return -1;
            }

            return columns.IndexOf(c => c.Name.Equals(columnName));
        }
    }

    internal abstract class AppliedStepDialog : ObdenixWindow
    {
        private IList<string> _customScripts;

        public object Model { get; }

        public string QName { get; }

        public QueryListElementInfo Query { get; }

        public ListElementColumnInfoCollection Columns { get; }

        protected AppliedStepDialog(object model, QueryListElementInfo query)
        {
            // A null model or query throws here. The query's name and columns are copied into
            // properties, so later calls read these captured references.
            Model = model.GetOrThrowIfNull(nameof(model));
            Query = query.GetOrThrowIfNull(nameof(query));
            QName = query.Name;
            Columns = query.Columns;
        }

        protected ObjectElementUserData GetItemUserData()
        {
            var objectElementInfo = new ObjectElementInfo();
            // When the query already has rows, the first row's properties define the shape and are
            // cloned. Otherwise each column is turned into a property.
            if (Query.Items.Count > 0)
            {
                foreach (var item in Query.Items.First().Properties)
                {
                    objectElementInfo.AddOrIgnore((DataElementInfo)item.Clone());
                }
            }
            else
            {
                Columns.ForEach(c => objectElementInfo.AddOrIgnore(c.CreateProperty()));
            }

            return new ObjectElementUserData(objectElementInfo, false);
        }
    }

}
