/*
 * Edits a step that reads a table out of JSON text stored in one string cell of the query's source
 * rows. On load the column picker is filled with the string-typed columns, the row index is shown,
 * the dialog subscribes to the model's property changes, and the JSON control gets the model plus
 * GetTokenAsync as its way to fetch data. A JPath change on the model, or the OK button, runs
 * GetToken to parse and narrow the cell's JSON, and then CalculateColumns rebuilds Model.Columns
 * from the result. The shared _ignoreModelPropertyChanges flag is raised while FormToModel copies
 * form values into the model, so a JPath write made there does not start a recalculation partway
 * through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;
using Syncfusion.Windows.Shared;
using Newtonsoft.Json.Linq;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;

namespace Obdenix.Designer
{
    internal partial class EditQueryAppliedStepParseTableFromJsonDialog : AppliedStepDialog<QueryListElementAppliedStepParseTableFromJsonInfo>
    {
        public EditQueryAppliedStepParseTableFromJsonDialog(QueryListElementAppliedStepParseTableFromJsonInfo model, QueryListElementInfo query)
            : base(model, query)
        {
            InitializeComponent();
            _ignoreModelPropertyChanges = false;
            // The rows come from the shared object context under "QueryItems". GetToken later
            // indexes them by Model.RowIndex.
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
                    // The saved name only becomes the selection if it is one of the string
                    // columns. Otherwise FormToModel later reports that no column is selected.
                    SelectedColumnComboBox.SelectedItem = this.Model.ColumnName;
                }
                this.SelectedRowTextBox.Text = this.Model.RowIndex.ToString();
                // Subscribing here, after the picker and row box are set up, means their initial
                // values cannot trigger a recalculation.
                this.Model.PropertyChanged += this.OnModelPropertyChanged;
                this.SpecifyJsonControl.ShowErrorMessages = false;
                this.SpecifyJsonControl.JsonDataObject = this.Model;
                // The JSON control calls back into GetTokenAsync to get the token it should work
                // with, so it sees the same row, column and path as this dialog.
                this.SpecifyJsonControl.FetchTokenFuncAsync = GetTokenAsync;
            });
        }

        void OnSelectedColumnComboBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var columnName = this.SelectedColumnComboBox.SelectedItem as string;
            // The model is written only on a real change, so reselecting the same column raises no
            // model change.
            if (this.Model.ColumnName != columnName)
            {
                this.Model.ColumnName = columnName;
            }
        }

        void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            this.TryRun(() =>
            {
                if (this._ignoreModelPropertyChanges)
                {
                    return;
                }
                // Only JPath edits recompute the columns. Changes to ColumnName, RowIndex or other
                // properties leave Model.Columns as it is.
                if (args.PropertyName.Equals(nameof(this.Model.JPath)))
                {
                    var tokenAndProperties = this.GetToken();
                    if (tokenAndProperties != null)
                    {
                        CalculateColumns(tokenAndProperties.Item1, tokenAndProperties.Item2);
                    }
                }
            });
        }

        void OnOKButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                try
                {
                    // The flag keeps FormToModel's model writes from firing the JPath handler,
                    // which would otherwise run GetToken twice and could show its errors twice.
                    // The finally block lowers the flag again even when validation fails.
                    this._ignoreModelPropertyChanges = true;
                    if (! FormToModel())
                    {
                        return;
                    }
                }
                finally
                {
                    this._ignoreModelPropertyChanges = false;
                }
                // Columns are recomputed from the current cell before closing, so the saved step
                // carries columns that match the path. If GetToken fails, the dialog stays open.
                var tokenAndProperties = GetToken();
                if (tokenAndProperties == null)
                {
                    return;
                }
                CalculateColumns(tokenAndProperties.Item1, tokenAndProperties.Item2);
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
        /// Each check writes its value into the model as soon as it passes. For example, a valid
        /// column with row text "-1" updates ColumnName, leaves RowIndex unchanged and returns
        /// false.
        /// </summary>
        bool FormToModel()
        {
            if (!this.SelectedColumnComboBox.HasItems)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepParseTableFromJsonDialog_NoColumnAvailableThatCanContainJsonValues"));
                return false;
            }

            if (SelectedColumnComboBox.SelectedItem is null)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepParseTableFromJsonDialog_NoColumnSelected"));
                return false;
            }
            this.Model.ColumnName = this.SelectedColumnComboBox.SelectedItem as string;

            if (!int.TryParse(this.SelectedRowTextBox.Text, out var rowIndex) || rowIndex < 0)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepParseTableFromJsonDialog_PleaseDefineAValidRowIndex"));
                return false;
            }
            this.Model.RowIndex = rowIndex;

            // The JSON control copies its own fields into the model first. The path check below
            // then reads the control's text box directly.
            this.SpecifyJsonControl.FormToModel();
            if (this.SpecifyJsonControl.JPathTextBox.Text.IsNullOrWhiteSpace())
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepParseTableFromJsonDialog_PleaseDefineAValidPath"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Column names come from JsonDataHelper, using the model's naming flag and source column
        /// name. Every column gets one shared type: String, unless the props from GetToken carry
        /// "_obdenix_datatype_". Each name fills both Name and ElementName, and the whole Columns
        /// collection is replaced.
        /// </summary>
        void CalculateColumns(JToken jToken, JObject? properties = null)
        {
            var columnNames = JsonDataHelper.GetColumnNames(jToken, this.Model.UseFullPathForColumnNaming, this.Model.ColumnName);

            var columns = new ListElementColumnInfoCollection();
            DataElementInfoTypes columnType = DataElementInfoTypes.String;
            if (properties is not null && properties.ContainsKey("_obdenix_datatype_"))
            {
                // GetToken stores this marker as a string, and Value<int> reads it back as an
                // integer before it is cast to the enum.
                columnType = (DataElementInfoTypes) properties.Value<int>("_obdenix_datatype_");
            }
            foreach (var columnName in columnNames)
            {
                columns.Add(new ListElementColumnInfo()
                {
                    Name = columnName,
                    ElementName = columnName,
                    DataType = columnType
                });
            }
            this.Model.Columns = columns;
        }

        /// <summary>
        /// Returns the selected token paired with the marker properties taken from the cell, or
        /// null after showing an error.
        /// </summary>
        Tuple<JToken, JObject>? GetToken()
        {
            if (!this._items.Any())
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("General_SourceDoesNotContainAnyData"));
                return null;
            }

            if (this.Model.RowIndex >= this._items.Count)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("General_ThereIsNoRow_0_FirstRowIsAtIndex0", this.Model.RowIndex));
                return null;
            }

            // A cell value that is not a string gives null. The Replace call inside the try then
            // throws, and the user sees the invalid-JSON message.
            string? jsonString = this._items[this.Model.RowIndex].Properties[this.Model.ColumnName].Value as string;
            try
            {
                // The pattern is the four literal characters backslash, r, backslash, n, as
                // escaped text. Real line breaks are left in place.
                var token = JToken.Parse(jsonString.Replace("\\r\\n", ""));
                JObject props = new JObject();
                // A wrapper object holding "_obdenix_value_" is swapped for its inner value. The
                // datatype check below still reads the wrapper, because jObject keeps pointing to
                // it. For example, a wrapper with an array value and a datatype entry yields that
                // array as the token, plus props holding the datatype.
                if (token is JObject jObject)
                {
                    if (jObject.ContainsKey("_obdenix_value_"))
                    {
                        token = JToken.Parse(jObject.GetValue("_obdenix_value_").ToString(Newtonsoft.Json.Formatting.None));
                    }

                    if (jObject.ContainsKey("_obdenix_datatype_"))
                    {
                        props.Add("_obdenix_datatype_", jObject.Value<string>("_obdenix_datatype_"));
                    }
                }
                var path = this.Model.JPath;
                // The path may contain script code, which is evaluated to plain path text before
                // selection.
                if (ScriptHelper.ContainsCode(path))
                {
                    path = ScriptHelper.EvalText(path);
                }
                // SelectToken gives null when the path matches nothing. That null is returned
                // inside the tuple, and GetTokenAsync reports it.
                token = token.SelectToken(path);
                // The token is passed by reference, so SkipJsonItems can replace it based on
                // Model.SkipRows.
                JsonDataHelper.SkipJsonItems(ref token, this.Model.SkipRows);
                return Tuple.Create(token, props);
            }
            catch
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepParseTableFromJsonDialog_SelectedCellDoesNotContainValidJson"));
                return null;
            }
        }

        /// <summary>
        /// Validates and saves the form the same way the OK button does, then returns only the
        /// token and drops the props. Nothing inside is awaited, so it runs synchronously.
        /// </summary>
        async System.Threading.Tasks.Task<JToken?> GetTokenAsync()
        {
            try
            {
                this._ignoreModelPropertyChanges = true;
                if (!this.FormToModel())
                {
                    return null;
                }
            }
            finally
            {
                this._ignoreModelPropertyChanges = false;
            }

            var jToken = this.GetToken()?.Item1;
            if (jToken is null)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("SpecifyJsonControl_NoJsonDataCouldBeLoaded"));
            }
            return jToken;
        }

        /// <summary>
        /// When true, OnModelPropertyChanged returns at once. It is set only while FormToModel
        /// runs.
        /// </summary>
        bool _ignoreModelPropertyChanges;
        ObjectElementInfoCollection _items;
    }
}
