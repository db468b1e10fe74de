/*
 * Shows a stored string as asterisks and maps edits made to that mask back onto the real text.
 */
using System.ComponentModel;

namespace Obdenix.Designer.Controls;

public partial class PasswordPropertyEditor : StringPropertyEditor
{
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public string Password
    {
        get
        {
            if (string.IsNullOrEmpty(Value))
            {
                return string.Empty;
            }

            // One asterisk per stored character, so the mask length equals Value's length.
            return new string('*', Value.Length);
        }
        set
        {
            // Masked characters in the box stand for the stored text; only typed characters are new.
            string mask = Password;
            // If the box text starts with the full mask, only the added tail is new, so a stored
            // "abc" with box text "***d" becomes "abcd".
            if (mask.Length > 0 && value != null && value.StartsWith(mask, System.StringComparison.Ordinal))
            {
                value = Value + value.Substring(mask.Length);
            }
            else if (value != null && value.Length > 0 && value.Length < mask.Length && mask.StartsWith(value, System.StringComparison.Ordinal))
            {
                value = Value.Substring(0, value.Length);
            }
            Value = value;
            // Notifies listeners under the name Value, not Password.
            OnPropertyChanged(nameof(PasswordPropertyEditor.Value));
            SetValue(PasswordPropertyEditor.ValueProperty, value);
        }
    }

    public PasswordPropertyEditor()
    {
        InitializeComponent();
    }
}
