/*
 * Edits the format of a number formatting step. When the window loads it fills the column picker
 * with string columns and shows the model's current format in the format box. OK checks the column
 * choice, then, if a format was entered, parses it with FormatConverter and rejects formats that
 * cannot be parsed, are empty, or are neither Number nor TimeSpan, each with its own message. Only
 * after all checks pass is Model.Format written and the dialog closed.
 */
using System.Windows;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer;

internal partial class EditQueryAppliedStepFormatNumberDialog
{
    public EditQueryAppliedStepFormatNumberDialog(QueryListElementAppliedStepFormatNumberInfo model, QueryListElementInfo query) :
        base(model, query)
    {
        InitializeComponent();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            // Only String columns are offered; the OK and Cancel buttons are passed so the helper
            // can manage them along with the combo box.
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

            // An empty format skips all checks and is saved as it is.
            if (format.IsNotNullOrEmpty())
            {
                if (!FormatConverter.TryParse(format, out var converter) || converter == null)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("_General_YouNeedToDefineAValidFormatToContinue_"));
                    return;
                }

                // The empty custom case comes first so it gets its more specific message; the
                // general empty check below would otherwise catch it.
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

                // Two converter types are accepted here, Number and TimeSpan, so a parsed DateTime
                // format is still rejected.
                if ((converter.Type != FormatConverterTypes.Number) &&
                    (converter.Type != FormatConverterTypes.TimeSpan))
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditQueryAppliedStepFormatNumberDialog_InvalidNumberOrTimestampFormat_"));
                    return;
                }
            }

            // Model.Format changes only on this path; Cancel leaves it as it was.
            Model.Format = format;
            DialogResult = true;
        });
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() => DialogResult = false);
    }
}
