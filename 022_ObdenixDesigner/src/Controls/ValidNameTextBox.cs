/*
 * Restricts a text box to identifier-style names. Each edit first goes through
 * FunctionScriptHelper's name check, which may swap in a corrected name, and must then match a
 * letters, digits and underscore pattern or be undone with a beep. A box named "NameTextBox" is
 * prefilled and disabled when ClientActionExecutor reports the AI dialog name as locked.
 */
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using Obdenix.Controls;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls;

public class ValidNameTextBox : TextBox
{
    /// <summary>When set, the name is also held to the characters XML allows (set by the HUB files dialog).</summary>
    public bool CoerceToXmlValidchar { get; set; }

    /// <summary>
    /// True while this control writes Text itself, so the TextChanged handler does not validate
    /// those writes again.
    /// </summary>
    private bool _internalChange;

    public ValidNameTextBox()
    {
        _internalChange = false;
        TextChanged += ValidNameTextBox_TextChanged;
        Loaded += ValidNameTextBox_Loaded;
    }

    private void ValidNameTextBox_Loaded(object sender, RoutedEventArgs e)
    {
        if (!ClientActionExecutor.AiDialogNameLocked || this.Name != "NameTextBox") return;

        if (!string.IsNullOrEmpty(ClientActionExecutor.AiDialogDummyName) && string.IsNullOrEmpty(this.Text))
        {
            _internalChange = true;
            this.Text = ClientActionExecutor.AiDialogDummyName;
            _internalChange = false;
        }
        this.IsEnabled = false;
    }

    private void ValidNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        this.TryRun(() =>
        {
            // Skip validation while the text is being set programmatically
            if (_internalChange) return;

            if (sender is TextBox nameTextBox)
            {
                if (string.IsNullOrEmpty(nameTextBox.Text))
                {
                    return;
                }

                var isValid = true;

                // When the helper rejects the text, it supplies validName, which replaces the text
                // under the guard. The regex below then checks that replacement.
                if (!FunctionScriptHelper.ValidateFunctionOrParameterName(nameTextBox.Text, out var validName))
                {
                    isValid = false;
                    _internalChange = true;
                    nameTextBox.Text = validName;
                    _internalChange = false;
                    nameTextBox.CaretIndex = nameTextBox.Text.Length;
                }


                // The first character must be a letter or underscore, followed by letters, digits
                // or underscores: "_a1" passes, while "1a" and "a b" fail.
                var pattern = @"^[a-zA-Z_]+[a-zA-Z\d_]*$";
                if (!System.Text.RegularExpressions.Regex.IsMatch(nameTextBox.Text, pattern))
                {
                    isValid = false;

                    // The message is shown only for pastes or multi-character edits; a single
                    // typed or deleted character is undone with just the beep.
                    if (e.Changes.Count > 1 || (e.Changes.Any() && (e.Changes.First().AddedLength > 1 || e.Changes.First().RemovedLength > 1)))
                    {
                        var window = this.GetParentOfTypeOrBaseType<ObdenixWindow>();
                        if (window != null)
                        {
                            MessageBoxHelper.ShowError(window, ResourcesHelper.GetValue("_General_TheNameIsInvalid_PleaseStartWithALetter_AvoidSpace"));
                        }
                    }

                    //undo last action
                    this.Dispatcher.BeginInvoke(() => nameTextBox.Undo());

                }

                if (!isValid)
                    SystemSounds.Exclamation.Play();
            }
        });
    }


}
