// Stand-in for Syncfusion.Shared.WPF's combo box (namespace Syncfusion.Windows.Tools.Controls of that
// assembly; paid licence, not served): a plain WPF combo box with the members the code and XAML use.
// With AllowMultiSelect it draws a ListBox of its items instead (Themes/Generic.xaml), whose
// selection it keeps in SelectedItems. No licence logic.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Tools.Controls")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Syncfusion.Windows.Tools.Controls;

public class ComboBoxItemAdv : ComboBoxItem
{
}

/// <summary>Combo box that can select several items.</summary>
public class ComboBoxAdv : ComboBox
{
    private ListBox _list;
    private bool _showingSelectedItems;

    static ComboBoxAdv() => DefaultStyleKeyProperty.OverrideMetadata(typeof(ComboBoxAdv), new FrameworkPropertyMetadata(typeof(ComboBoxAdv)));

    protected override DependencyObject GetContainerForItemOverride() => new ComboBoxItemAdv();

    public static readonly DependencyProperty AllowMultiSelectProperty = DependencyProperty.Register(nameof(AllowMultiSelect), typeof(bool), typeof(ComboBoxAdv));
    public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(nameof(SelectedItems), typeof(IEnumerable), typeof(ComboBoxAdv),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, _) => ((ComboBoxAdv)d).ShowSelectedItems()));

    public bool AllowMultiSelect { get => (bool)GetValue(AllowMultiSelectProperty); set => SetValue(AllowMultiSelectProperty, value); }
    public IEnumerable SelectedItems { get => (IEnumerable)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        if (_list != null) _list.SelectionChanged -= OnListSelectionChanged;
        _list = GetTemplateChild("PART_ListBox") as ListBox;
        if (_list != null) _list.SelectionChanged += OnListSelectionChanged;
        ShowSelectedItems();
    }

    /// <summary>Selects in the multi-select list the items that SelectedItems holds.</summary>
    private void ShowSelectedItems()
    {
        if (_list == null) return;
        _showingSelectedItems = true;
        _list.SelectedItems.Clear();
        foreach (var item in SelectedItems ?? Array.Empty<object>())
            if (_list.Items.Contains(item)) _list.SelectedItems.Add(item);
        _showingSelectedItems = false;
    }

    /// <summary>Writes the user's change of the list's selection into SelectedItems (a new list when it holds none).</summary>
    private void OnListSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_showingSelectedItems) return;
        if (SelectedItems is not IList items)
        {
            SelectedItems = new ObservableCollection<object>(_list.SelectedItems.Cast<object>());
            return;
        }
        foreach (var item in e.RemovedItems) items.Remove(item);
        foreach (var item in e.AddedItems)
            if (!items.Contains(item)) items.Add(item);
    }
}
