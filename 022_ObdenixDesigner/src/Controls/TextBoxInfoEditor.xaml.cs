/*
 * Keeps a text box's input type, regex pattern, validation flag and sample text consistent while
 * they are edited. Choosing the numeric input type fills an empty pattern with a number pattern,
 * turns validation on and swaps the default "Text" for "1234". Choosing any other type undoes
 * these changes, but only where the values still equal those defaults, so values the user has
 * typed are kept. A regex dialog can also overwrite the pattern.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for TextBoxInfoEditor.xaml
/// </summary>
public partial class TextBoxInfoEditor : ControlEditorBase
{
    public TextBoxInfoEditor()
    {
        InitializeComponent();
    }

    private void OnRegexTemplatesButtonClick(object sender, RoutedEventArgs e)
    {
        var window = Window.GetWindow(this);
        
        var dialog = DialogHelper.GetRegexDialog(window);

        // The pattern changes only when the dialog reports success, so a cancelled dialog leaves
        // the current text as it is.
        if (dialog.PopupDialog())
        {
            RegexPatternBox.Text = dialog.ResultPayload.ToString();
        }
    }

    private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is ComboBox comboBox)
        {
            // selected = numeric -> Pre-fill default pattern when textbox is empty
            if (comboBox.SelectedValue as PBTextBoxInputType? == PBTextBoxInputType.Numeric)
            {
                if (string.IsNullOrEmpty(RegexPatternBox.Text))
                {
                    // An existing pattern is never replaced; this one accepts "12", "3.5" or "3,5"
                    // but not "3.".
                    RegexPatternBox.Text = "^\\d+([.,]\\d+)?$";
                    DataValidationBox.IsChecked = true;
                }

                if ((DataContext as TextBoxInfo).Text == "Text") // Only replace default text
                {
                    (DataContext as TextBoxInfo).Text = "1234";
                }
            }
            else
            {
                // selected = not numeric -> Reset default text
                if ((DataContext as TextBoxInfo).Text == "1234") // Only remove default numeric text
                {
                    (DataContext as TextBoxInfo).Text = "Text";
                }

                // Remove validation if number pattern was applied
                if (RegexPatternBox.Text == "^\\d+([.,]\\d+)?$")
                {
                    // Cleared only on an exact match, so an edited pattern keeps its validation.
                    DataValidationBox.IsChecked = false;
                    RegexPatternBox.Text = string.Empty;
                }
            }
        }
    }
}
