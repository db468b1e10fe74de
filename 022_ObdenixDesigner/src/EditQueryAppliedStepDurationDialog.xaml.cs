/*
 * A WPF dialog that edits a duration applied step on a query list. OnLoaded fills its controls
 * from Model and from the Columns the base class provides. OnOKButtonClick checks the timestamp
 * column, the format and the new column name, then asks ConfirmTimestampOrder to scan the query
 * rows. Only after all of that does it copy every control value back into Model and set
 * DialogResult. Both handlers run their bodies through TryRun, and FormatList raises
 * PropertyChanged so bindings pick up the list once OnLoaded assigns it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;

namespace Obdenix.Designer;

internal partial class EditQueryAppliedStepDurationDialog : AppliedStepDialog<QueryListElementAppliedStepDurationInfo>, INotifyPropertyChanged
{
    /// <summary>
    /// Stays null until OnLoaded runs past its empty-columns check.
    /// </summary>
    private IList<string> _formatList;

    public IList<string> FormatList
    {
        get => _formatList;
        set
        {
            _formatList = value;
            // The name passed here must match the property name, or bindings to FormatList will
            // not refresh.
            OnPropertyChanged("FormatList");
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public EditQueryAppliedStepDurationDialog(QueryListElementAppliedStepDurationInfo model, QueryListElementInfo query)
        : base(model, query)
    {
        InitializeComponent();
    }

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        this.TryRun(delegate
        {
            // With no columns, OK is disabled and the method returns before any control is filled,
            // so Model can never be overwritten from this dialog.
            if (Columns == null || Columns.Count == 0)
            {
                OkButton.IsEnabled = false;
                CancelButton.Focus();
                return;
            }

            FormatList = new List<string>
            {
                "dd.MM.yyyy HH:mm:ss",
                "dd.MM.yyyy HH:mm",
                "dd.MM.yyyy",
                "yyyy-MM-dd HH:mm:ss",
                "yyyyMMddHHmmss",
                "yyyyMMddHHmm",
                "yyyyMMdd",
                "HH:mm:ss",
                "MM/dd/yyyy HH:mm:ss",
                "MM/dd/yyyy hh:mm:ss tt"
            };

            var columnNames = Columns.Select((ListElementColumnInfo c) => c.Name).ToArray();
            TimestampColumnComboBox.ItemsSource = columnNames;
            // If the saved name is not among the current columns, the combo ends with no selection
            // and index -1. The check below then falls back to the first column, and index 0
            // exists because Columns is non-empty here.
            TimestampColumnComboBox.SelectedItem = !Model.TimestampColumnName.IsNullOrEmpty()
                ? Model.TimestampColumnName
                : columnNames.FirstOrDefault();
            if (TimestampColumnComboBox.SelectedIndex < 0)
            {
                TimestampColumnComboBox.SelectedIndex = 0;
            }

            ReferenceColumnComboBox.ItemsSource = columnNames;
            ReferenceColumnComboBox.SelectedItem = !Model.ReferenceColumnName.IsNullOrEmpty()
                ? Model.ReferenceColumnName
                : columnNames.FirstOrDefault();
            if (ReferenceColumnComboBox.SelectedIndex < 0)
            {
                ReferenceColumnComboBox.SelectedIndex = 0;
            }

            // The format combo's Text is free text, so a saved format missing from FormatList is
            // still shown. An empty saved format falls back to the first list entry.
            FormatComboBox.Text = !Model.InputFormat.IsNullOrEmpty() ? Model.InputFormat : FormatList.First();

            if (!Model.NewColumnName.IsNullOrEmpty())
            {
                ColumnNameTextBox.Text = Model.NewColumnName;
            }
            else
            {
                // For example, if columns Duration and Duration1 exist, this yields Duration2.
                ColumnNameTextBox.Text = GenerateUniqueColumnName("Duration");
            }

            UseReferenceColumnCheckBox.IsChecked = Model.UseReferenceColumn;

            // End-time sources come from every TimeElementInfo in the project package, sorted by
            // name, not from the query's columns.
            var timeSources = ObdenixProject.Package.Data.Elements
                .Where((DataElementInfo i) => i is TimeElementInfo)
                .OrderBy((DataElementInfo i) => i.Name)
                .ToArray();
            EndTimeSourceComboBox.ItemsSource = timeSources;
            EndTimeSourceComboBox.SelectedItem = Model.EndTimeSourceName.IsNullOrEmpty()
                ? timeSources.FirstOrDefault()
                : timeSources.FirstOrDefault((DataElementInfo i) => i.Name == Model.EndTimeSourceName);
            // A saved source name that no longer matches leaves no selection, so the first source
            // is picked. The length check guards the case with no sources at all.
            if (EndTimeSourceComboBox.SelectedIndex < 0 && timeSources.Length != 0)
            {
                EndTimeSourceComboBox.SelectedIndex = 0;
            }

            // Without any time source the checkbox is forced unchecked and disabled, so OK saves
            // UseEndTimeSource as false.
            UseEndTimeSourceCheckBox.IsChecked = Model.UseEndTimeSource && timeSources.Length != 0;
            UseEndTimeSourceCheckBox.IsEnabled = timeSources.Length != 0;

            TimestampColumnComboBox.Focus();
        });
    }

    private bool ColumnNameAlreadyExist(string columnName)
    {
        // The comparison lowercases both sides, so "duration" clashes with an existing "Duration".
        return Columns.Any((ListElementColumnInfo x) => x.Name.ToLower().Equals(columnName.ToLower()));
    }

    private string GenerateUniqueColumnName(string baseName)
    {
        if (!ColumnNameAlreadyExist(baseName))
        {
            return baseName;
        }

        // Suffixes 1 through 1000 are tried. If all of them are taken, the bare base name comes
        // back, and ValidateColumnName then rejects it as a duplicate.
        for (int i = 1; i <= 1000; i++)
        {
            string candidate = $"{baseName}{i}";
            if (!ColumnNameAlreadyExist(candidate))
            {
                return candidate;
            }
        }

        return baseName;
    }

    /// <summary>
    /// Checks run in order: blank, then duplicate, then the DataSourceHelper naming rule. The first
    /// failure shows its message and returns false.
    /// </summary>
    private bool ValidateColumnName(string columnName)
    {
        if (columnName.IsNullOrWhiteSpace())
        {
            MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_DefineColumnName_"));
            return false;
        }

        if (ColumnNameAlreadyExist(columnName))
        {
            MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_ThisColumnNameIsAlreadyInUse") + ": " + columnName, ResourcesHelper.GetValue("_General_InvalidName_"));
            return false;
        }

        if (!DataSourceHelper.IsValidColumnName(columnName))
        {
            MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_InvalidName_"));
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns true to proceed when there are fewer than two rows or when timestamps never decrease
    /// within a reference group. Otherwise it shows a warning and returns the user's answer.
    /// </summary>
    private bool ConfirmTimestampOrder(string timestampColumnName, string format, string referenceColumnName)
    {
        if (Query.Items == null || Query.Items.Count < 2)
        {
            return true;
        }

        bool useReferenceColumn = !referenceColumnName.IsNullOrEmpty();
        // Keyed by the reference column's value. Without a reference column every row shares one
        // key, so the whole list is checked as a single sequence.
        var lastTimestampByReference = new Dictionary<string, DateTime>();
        bool anyReset = false;

        foreach (ObjectElementInfo item in Query.Items)
        {
            var timestampRaw = item.Properties[timestampColumnName]?.Value;
            DateTime? timestamp = QueryListElementInfo.ParseTimestamp(timestampRaw, format);
            if (timestamp == null)
            {
                // Rows whose timestamp does not parse with the given format are skipped and do not
                // update the last-seen value.
                continue;
            }

            string referenceValue = useReferenceColumn
                ? item.Properties[referenceColumnName]?.Value?.ToString() ?? string.Empty
                : string.Empty;

            // For example, rows in one group at 10:00, 10:05 and 09:58: the third is earlier than
            // 10:05, so a reset is flagged and the scan stops. Equal timestamps are not flagged.
            if (lastTimestampByReference.TryGetValue(referenceValue, out DateTime lastTimestamp) && timestamp.Value < lastTimestamp)
            {
                anyReset = true;
                break;
            }

            lastTimestampByReference[referenceValue] = timestamp.Value;
        }

        if (!anyReset)
        {
            return true;
        }

        string message = string.Format(
            ResourcesHelper.GetValue("EditQueryAppliedStepDurationDialog_TimestampsNotAscending"),
            timestampColumnName);
        return MessageBoxHelper.ConfirmWarning(this, message);
    }

    private void OnOKButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(delegate
        {
            // Each failed check shows a message and returns, which leaves the dialog open with
            // Model unchanged.
            if (TimestampColumnComboBox.SelectedItem == null)
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("AppliedStepDialog_SelectAColumnFromTheColumnList_"));
                return;
            }

            string format = FormatComboBox.Text;
            if (format.IsNullOrEmpty())
            {
                MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_YouNeedToDefineAValidFormat_notEmpty_ToContinue_"));
                return;
            }

            if (!ValidateColumnName(ColumnNameTextBox.Text))
            {
                return;
            }

            string timestampColumnName = TimestampColumnComboBox.SelectedItem as string;
            // The reference column is passed only when its checkbox is checked. Null makes
            // ConfirmTimestampOrder treat all rows as one group.
            string referenceColumnName = UseReferenceColumnCheckBox.IsChecked == true
                ? ReferenceColumnComboBox.SelectedItem as string
                : null;

            if (!ConfirmTimestampOrder(timestampColumnName, format, referenceColumnName))
            {
                return;
            }

            Model.TimestampColumnName = timestampColumnName;
            Model.InputFormat = format;
            Model.NewColumnName = ColumnNameTextBox.Text;
            Model.UseReferenceColumn = UseReferenceColumnCheckBox.IsChecked == true;
            // The selected reference column is stored whatever the checkbox state. Whether it is
            // used is saved separately in UseReferenceColumn.
            Model.ReferenceColumnName = ReferenceColumnComboBox.SelectedItem as string;
            Model.UseEndTimeSource = UseEndTimeSourceCheckBox.IsChecked == true;
            // Null when no time source is selected, for example when the project has none.
            Model.EndTimeSourceName = (EndTimeSourceComboBox.SelectedItem as DataElementInfo)?.Name;
            base.DialogResult = true;
        });
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(delegate
        {
            // Setting DialogResult to false reports cancellation to the caller. Model is never
            // written on this path.
            base.DialogResult = false;
        });
    }
}
