/*
 * Boolean editor that copies Value into a checkbox when loaded and writes the checkbox state back
 * when its handler runs, with no validation.
 */
using System.Windows;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for VisibilityPropertyEditor.xaml
    /// </summary>
    public partial class VisibilityPropertyEditor : TrueFalsePropertyEditor
    {
        public VisibilityPropertyEditor()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(this.OnLoaded);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Synced only on load; later changes to Value are not pushed to the checkbox by this
            // code.
            this.InputCheckBox.IsChecked = new bool?(this.Value);
        }

        private void OnInputCheckBoxUnChecked(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) checkbox state is stored as false.
            this.Value = this.InputCheckBox.IsChecked.GetValueOrDefault();
        }
    }
}
