using System.ComponentModel;

namespace Obdenix.Designer.Controls;

public partial class PasswordPropertyEditor : StringPropertyEditor
{
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// The box shows one asterisk per character, never the stored text.
    /// </summary>
    public string Password
    {
        get
        {
            if (string.IsNullOrEmpty(Value))
            {
                return string.Empty;
            }

            return new string('*', Value.Length);
        }
        set
        {
            // Typing in the box replaces the whole value with what the box now holds.
            Value = value;
            OnPropertyChanged(nameof(PasswordPropertyEditor.Value));
            SetValue(PasswordPropertyEditor.ValueProperty, value);
        }
    }

    public PasswordPropertyEditor()
    {
        InitializeComponent();
    }
}
