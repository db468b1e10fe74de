/*
 * Lets the user pick an output language from a list that is filled once at construction. On load
 * the list is set to the stored Value inside a scope that is given a setter for Initializing. The
 * selection handler writes the selected string back to Value only while Initializing is false.
 */
using System.Windows;
using System.Windows.Controls;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls;

public partial class OutputLanguagePropertyEditor : StringPropertyEditor
{
    protected bool Initializing { get; set; }

    public OutputLanguagePropertyEditor()
    {
        InitializeComponent();
        LanguageSelectionBox.ItemsSource = OutputLanguageHelper.GetLanguageItems();
        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        using (Obdenix.Common.Core.DisposableSwitch.Set(value => Initializing = value))
        {
            LanguageSelectionBox.SelectedValue = Value;
        }
    }

    private void OnLanguageSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!Initializing)
        {
            Value = LanguageSelectionBox.SelectedValue as string;
        }
    }
}
