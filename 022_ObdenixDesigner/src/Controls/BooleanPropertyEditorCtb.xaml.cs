/*
 * Edits a boolean property as free text in a code text box and writes every text change straight
 * to Value. A dialog can also pick a boolean data binding and place it in the box.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// Interaction logic for BooleanPropertyEditorCtb.xaml
    /// </summary>
    public partial class BooleanPropertyEditorCtb : StringPropertyEditor
    {
        /// <summary>Initializes a new instance of the <see cref="BooleanPropertyEditorCtb"/> class.</summary>
        public BooleanPropertyEditorCtb()
        {
            this.InitializeComponent();
            Loaded += OnLoaded;
            CodeTextBox.TextChanged += OnCodeTextBoxTextChanged;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // With a null Value, the box keeps its initial text and no ThisArgument is set.
            if (this.Value != null)
            {
                CodeTextBox.ThisArgument = BoundedObject;
                var value = (string?)this.Value;
                // Setting Text raises TextChanged, which writes the same string back into Value.
                CodeTextBox.Text = value ?? string.Empty;
            }
        }

        private void OnCodeTextBoxTextChanged(object? sender, TextChangedEventArgs e)
        {
            this.Value = CodeTextBox.Text;
        }

        private void OnOpenDialogButtonClick(object? sender, RoutedEventArgs e)
        {
            this.TryRunWithDispatcher(() =>
            {
                var selectDataDialog = new SelectDataDialog((string?)this.Value, DataElementInfoTypes.Boolean, false);
                selectDataDialog.Owner = MainWindow.Current;

                var dialogResult = selectDataDialog.ShowDialog();
                // A null dialog result counts as cancel, so Value and the text stay unchanged.
                if (dialogResult.GetValueOrDefault())
                {
                    this.Value = selectDataDialog.BindingString;
                    CodeTextBox.Text = selectDataDialog.BindingString;
                }
            });
        }
    }
}
