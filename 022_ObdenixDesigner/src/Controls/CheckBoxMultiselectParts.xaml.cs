/*
 * Updates a checkbox's label padding when the user picks a new label position in a combo box.
 * Selection changes only count if they come after the drop-down was opened. The flag is set when
 * the drop-down opens, and it is cleared when the drop-down closes or after one change has been
 * handled.
 */
using Obdenix.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

public partial class CheckBoxMultiselectParts : UserControl
{
    /// <summary>
    /// True only between opening the position drop-down and either its closing or the first
    /// selection change handled.
    /// </summary>
    private bool _userInitiated;

    public CheckBoxMultiselectParts()
    {
        InitializeComponent();
    }

    private void LabelPositionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_userInitiated)
            return;

        if (sender is ComboBox comboBox)
        {
            // Falls back to Left when the selected value is not a ControlLabelPlacement.
            var placement = comboBox.SelectedValue is ControlLabelPlacement p ? p : ControlLabelPlacement.Left;
            var checkBox = DataContext as CheckBoxInfo;
            var newPadding = ControlInfoHelper.FlipLabelPaddingOnLabelPositionChange(checkBox.LabelPadding, placement);
            checkBox.LabelPadding = newPadding;
        }

        _userInitiated = false;
    }

    private void LabelPositionDropDownOpened(object sender, System.EventArgs e)
    {
        _userInitiated = true;
        if (sender is ComboBox comboBox)
        {
            // Removing before adding keeps a single close handler attached, however often the
            // drop-down opens.
            comboBox.DropDownClosed -= LabelPositionDropDownClosedClearFlag;
            comboBox.DropDownClosed += LabelPositionDropDownClosedClearFlag;
        }
    }

    private void LabelPositionDropDownClosedClearFlag(object sender, System.EventArgs e)
    {
        _userInitiated = false;
    }
}
