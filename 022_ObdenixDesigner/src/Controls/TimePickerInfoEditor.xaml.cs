/*
 * Builds the editor from XAML, then fills the OutputLanguageBox choices from
 * OutputLanguageHelper.GetLanguageItems.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for TimePickerInfoEditor.xaml
    /// </summary>
    public partial class TimePickerInfoEditor
    {
        
        public TimePickerInfoEditor()
        {
            InitializeComponent();
            // Runs after InitializeComponent, which is what creates the OutputLanguageBox element.
            this.OutputLanguageBox.ItemsSource = OutputLanguageHelper.GetLanguageItems();
        }
    }
}
