/*
 * Keeps an embedded code text box and the editor's string Value in step, and lets a binding be
 * picked from a data selection dialog that writes back to both.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for TextPropertyEditorCtb.xaml
/// </summary>
public partial class TextPropertyEditorCtb : StringPropertyEditor
{
    public TextPropertyEditorCtb()
    {
        InitializeComponent();

        Loaded += OnLoaded;
        CodeTextBox.TextChanged += OnCodeTextBoxTextChanged;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // The code box is filled only when a value exists, and writing its text raises
        // TextChanged, which assigns the same text back to Value.
        if (Value != null)
        {
            this.CodeTextBox.ThisArgument = this.BoundedObject;
            this.CodeTextBox.Text = Value ?? string.Empty;
        }
    }

    private void OnCodeTextBoxTextChanged(object sender, TextChangedEventArgs e)
    {
        Value = this.CodeTextBox.Text;
    }


    private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
    {
        Window.GetWindow(this)
            .TryRunWithDispatcher(() =>
            {
                var categories = DataElementInfoCategories.Values;

                // Text tickers may bind to lists and data sources instead of the default plain
                // values category.
                if (this.BoundedObject is TextTickerInfo textTickerInfo)
                {
                    categories = DataElementInfoCategories.Lists | DataElementInfoCategories.Datasources;
                }

                var dialog = new SelectDataDialog(Value, categories);
                dialog.Owner = MainWindow.Current;

                if (dialog.ShowDialog() == true)
                {
                    this.Value = dialog.BindingString;
                    this.CodeTextBox.Text = dialog.BindingString;
                }
            });
    }
}
