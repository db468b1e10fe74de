/*
 * Edits the date/time format of a formatting step. On load it fills the column picker with string
 * columns and shows the model's current format in the format box. OK first checks the column
 * choice, then, if a format was entered, parses it with FormatConverter and rejects formats that
 * cannot be parsed, are empty, or are not DateTime formats, each with its own message. Only after
 * all checks pass is Model.Format written and the dialog closed.
 */
using System.Windows;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer;

internal partial class EditQueryAppliedStepFormatDateTimeDialog
{
    public EditQueryAppliedStepFormatDateTimeDialog(QueryListElementAppliedStepFormatDateTimeInfo model, QueryListElementInfo query) :
        base(model, query)
    {
        InitializeComponent();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            // Only String columns are offered; the remaining arguments hand the helper the OK and
            // Cancel buttons, as the filter dialog does when it has no columns.
            InitializeColumnsComboBox(ColumnsComboBox, OkButton, CancelButton, true, c => c.DataType == DataElementInfoTypes.String);

            FormatSelectionBox.Format = Model.Format;
            FormatSelectionBox.DialogWindow = this;
            FormatSelectionBox.Focus();
        });
    }

    private void OnOKButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            if (!TryValidateColumnsComboBox(ColumnsComboBox))
            {
                return;
            }

            var format = FormatSelectionBox.Format;

            // An empty format skips every check below and is stored as it is.
            if (format.IsNotNullOrEmpty())
            {
                if (!FormatConverter.TryParse(format, out var converter) || converter == null)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_YouNeedToDefineAValidFormatToContinue_"));
                    return;
                }

                // An empty custom format gets its own message and is checked before the general
                // empty case; the order matters because the next check would catch it too.
                if (converter.IsEmpty && converter.IsCustom)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_YouNeedToDefineAValidFormatAsCustomFormatToContinue_"));
                    return;
                }

                if (converter.IsEmpty)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_YouNeedToDefineAValidFormat_notEmpty_ToContinue_"));
                    return;
                }

                // Number or TimeSpan formats parse fine but are rejected here; only DateTime is
                // accepted.
                if (converter.Type != FormatConverterTypes.DateTime)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepFormatDateTimeDialog_InvalidDate_timeFormat_"));
                    return;
                }
            }

            // Model is written only once validation passes; Cancel leaves it untouched.
            Model.Format = format;
            DialogResult = true;
        });
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() => DialogResult = false);
    }
}
