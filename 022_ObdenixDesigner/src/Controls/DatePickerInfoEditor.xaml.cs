using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Property editor for the date picker control (multiselect-aware).
/// </summary>
public partial class DatePickerInfoEditor : ControlEditorBase
{
    public DatePickerInfoEditor()
    {
        InitializeComponent();

        // Filled after InitializeComponent, since OutputLanguageBox exists only once the XAML is
        // loaded.
        OutputLanguageBox.ItemsSource = OutputLanguageHelper.GetLanguageItems();
    }
}
