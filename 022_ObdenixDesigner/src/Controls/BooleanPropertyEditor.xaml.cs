/*
 * Edits a boolean property that is stored as a string, and switches between two modes. In
 * check-box mode the box writes the literals "True" or "False". Text-block mode is for values
 * wrapped in braces, such as a binding. The mode is picked once on load from the current value,
 * switches to text mode when the data-source popup closes with new values, and goes back to
 * check-box mode through the delete button, which restores "True".
 */
using System.Windows;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for BooleanPropertyEditor.xaml
    /// </summary>
    public partial class BooleanPropertyEditor : StringPropertyEditor
    {
        /// <summary>Initializes a new instance of the <see cref="BooleanPropertyEditor"/> class.</summary>
        public BooleanPropertyEditor()
        {
            this.InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this.Value != null)
            {
                // Text mode is used only when the value both starts with "{" and ends with "}":
                // "{x}" qualifies, "{x" does not.
                var value = (string)this.Value;

                if (value.StartsWith("{") && value.EndsWith("}"))
                {
                    ShowInputTextBlock();
                }
                else
                {
                    ShowInputCheckBox();

                    // Text other than "true" or "false", in any letter case, leaves the check box
                    // in the state set by XAML.
                    if (bool.TryParse(value, out var booleanValue))
                    {
                        this.InputCheckBox.IsChecked = booleanValue;
                    }
                }
            }
        }

        // Define event handlers
        private void OnInputCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            // The value is written only when the stored text differs, so checking a value that is
            // already "True" raises no extra change; a lowercase "true" is rewritten as "True".
            if (this.Value == null || this.Value != "True")
            {
                this.Value = "True";
            }
        }

        private void OnInputCheckBoxUnchecked(object sender, RoutedEventArgs e)
        {
            if (this.Value == null || this.Value != "False")
            {
                this.Value = "False";
            }
        }

        private void OnDeleteButtonClick(object? sender, RoutedEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                // Value is set before IsChecked, so the Checked event that follows already finds
                // "True" and writes nothing.
                this.Value = "True";
                this.InputCheckBox.IsChecked = true;

                ShowInputCheckBox();
            });
        }

        private void OnOpenDialogButtonClick(object? sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                this.DataSourceSelectorPopup.TogglePopup((ControlInfo)BoundedObject, EditorPropertyName);
            });
        }

        private void OnOpenDataSourceDialogButtonClick(object? sender, RoutedEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                MainWindow.OpenDataSourceDialogForBinding((string?)this.Value);
            });
        }

        private void DataSourceSelectorPopup_DataSourceSelectorPopupClosed(object sender, DataSourceSelectorPopupClosedEventArgs e)
        {
            if (e.UpdateValues)
            {
                this.ShowInputTextBlock();
            }
        }

        private void ShowInputCheckBox()
        {
            this.DeleteButton.Visibility = System.Windows.Visibility.Collapsed;
            this.OpenDataSourceDialogButton.Visibility = System.Windows.Visibility.Collapsed;

            this.InputCheckBox.Visibility = System.Windows.Visibility.Visible;

            this.InputTextBlock.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void ShowInputTextBlock()
        {
            this.DeleteButton.Visibility = System.Windows.Visibility.Visible;
            // The data-source button shows only when the value parses as a designer binding; other
            // braced text shows with just the delete button.
            this.OpenDataSourceDialogButton.Visibility = DesignerBinding.TryParse((string?)this.Value, out _)
                ? System.Windows.Visibility.Visible
                : System.Windows.Visibility.Collapsed;

            this.InputCheckBox.Visibility = System.Windows.Visibility.Collapsed;

            this.InputTextBlock.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
