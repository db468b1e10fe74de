/*
 * Edits a step that reads a table out of XML text stored in one string cell of the query's source
 * rows. On load the column picker is filled with the string-typed columns, the row index is shown,
 * and the XML control gets the model plus GetRawXmlAsync as its way to fetch data. GetRawXml
 * validates the form through FormToModel, then parses the chosen row's cell as one XElement. OK
 * closes the dialog only when that parse succeeds, and this dialog computes no columns itself.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;
using Syncfusion.Windows.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;

namespace Obdenix.Designer
{
    internal partial class EditQueryAppliedStepParseTableFromXmlDialog : AppliedStepDialog<QueryListElementAppliedStepParseTableFromXmlInfo>
    {
        public EditQueryAppliedStepParseTableFromXmlDialog(QueryListElementAppliedStepParseTableFromXmlInfo model, QueryListElementInfo query)
            : base(model, query)
        {
            InitializeComponent();
            // The rows come from the shared object context under "QueryItems". GetRawXml indexes
            // them by Model.RowIndex.
            _items = ObjectContext.Get<ObjectElementInfoCollection>("QueryItems");
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                var stringColumns = new List<string>();
                stringColumns.AddRange(this.Columns
                                           .Where(c => c.DataType == DataElementInfoTypes.String)
                                           .Select(c => c.Name));
                SelectedColumnComboBox.ItemsSource = stringColumns;
                if (string.IsNullOrEmpty(this.Model.ColumnName))
                {
                    // With no saved column, the first string column is preselected.
                    SelectedColumnComboBox.SelectedIndex = 0;
                }
                else
                {
                    SelectedColumnComboBox.SelectedItem = this.Model.ColumnName;
                }
                this.SelectedRowTextBox.Text = this.Model.RowIndex.ToString();
                this.SpecifyXmlControl.XmlDataObject = this.Model;
                this.SpecifyXmlControl.FetchRawXmlFuncAsync = GetRawXmlAsync;
            });
        }

        void OnOKButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (!FormToModel())
                {
                    return;
                }
                // GetRawXml repeats the form validation and then checks that the cell parses. The
                // parsed element is discarded here; the call only serves as a check.
                if (GetRawXml() is null)
                {
                    return;
                }
                this.DialogResult = true;
            });
        }

        void OnCancelButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                this.DialogResult = false;
            });
        }

        /// <summary>
        /// Each check writes its value into the model as soon as it passes, so a failure partway
        /// leaves earlier values already saved. There is no path check here; the XML control's own
        /// FormToModel handles its fields.
        /// </summary>
        bool FormToModel()
        {
            if (! this.SelectedColumnComboBox.HasItems)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepParseTableFromXmlDialog_NoColumnAvailableThatCanContainJsonValues"));
                return false;
            }

            if (SelectedColumnComboBox.SelectedItem is null)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepParseTableFromXmlDialog_NoColumnSelected"));
                return false;
            }
            this.Model.ColumnName = this.SelectedColumnComboBox.SelectedItem as string;

            if (!int.TryParse(this.SelectedRowTextBox.Text, out var rowIndex) || rowIndex < 0)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepParseTableFromXmlDialog_PleaseDefineAValidRowIndex"));
                return false;
            }
            this.Model.RowIndex = rowIndex;

            this.SpecifyXmlControl.FormToModel();

            return true;
        }

        XElement? GetRawXml()
        {
            // Every fetch saves the current form first, so the row and column read below are the
            // ones on screen.
            if(!FormToModel())
            {
                return null;
            }

            if (!this._items.Any())
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("General_SourceDoesNotContainAnyData"));
                return null;
            }

            // RowIndex is already non-negative because FormToModel passed. This check only rejects
            // indexes past the last row, such as 5 when there are 5 rows.
            if (this.Model.RowIndex >= this._items.Count)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("General_ThereIsNoRow_0_FirstRowIsAtIndex0", this.Model.RowIndex));
                return null;
            }

            // A cell value that is not a string gives null. The Replace call inside the try then
            // throws, and the user sees the invalid-XML message.
            string? xmlString = this._items[this.Model.RowIndex].Properties[this.Model.ColumnName].Value as string;
            try
            {
                // The literal escaped text backslash-r-backslash-n is removed. XElement.Parse
                // accepts only a single root element, so a fragment with several top-level
                // elements goes to the catch.
                return XElement.Parse(xmlString.Replace("\\r\\n", ""));
            }
            catch
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepParseTableFromXmlDialog_SelectedCellDoesNotContainValidXml"));
                return null;
            }
        }

        /// <summary>
        /// This wraps GetRawXml to fit the XML control's async callback. Nothing is awaited, so it
        /// returns an already-completed task.
        /// </summary>
        async System.Threading.Tasks.Task<XElement?> GetRawXmlAsync()
        {
            return GetRawXml();
        }

        ObjectElementInfoCollection _items;
    }
}
