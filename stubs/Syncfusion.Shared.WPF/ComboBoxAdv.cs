// Stand-in for Syncfusion.Shared.WPF's combo box (namespace Syncfusion.Windows.Tools.Controls of that
// assembly; paid licence, not served): a plain WPF combo box with the members the code and XAML use.
// It draws nothing of its own. No licence logic.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Tools.Controls")]

namespace Syncfusion.Windows.Tools.Controls;

public class ComboBoxItemAdv : ComboBoxItem
{
}

/// <summary>Combo box that can select several items.</summary>
public class ComboBoxAdv : ComboBox
{
    protected override DependencyObject GetContainerForItemOverride() => new ComboBoxItemAdv();

    public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(nameof(SelectedItems), typeof(IEnumerable), typeof(ComboBoxAdv), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public bool AllowMultiSelect { get; set; }
    public IEnumerable SelectedItems { get => (IEnumerable)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }
}
