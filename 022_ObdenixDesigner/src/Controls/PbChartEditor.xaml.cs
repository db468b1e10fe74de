/*
 * Hosts the chart-specific editor for a chart InfoObject and keeps the selected tab when editors
 * are swapped. Setting ChartInfo reads the PbChartEditorAttribute on the info object's type and
 * creates the editor type it names, or EmptyChartInfoEditor when none fits, inside
 * SelectionContent. Before the old editor is replaced, a key for its selected tab is recorded.
 * When the new editor loads, the tab with the same key is selected again. Tab keys come from the
 * automation id suffix, or else from the header text.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls;

public partial class PbChartEditor : INotifyPropertyChanged
{
    private const string TabItemAutomationIdSeparator = "_TabItem_";
    /// <summary>
    /// Kept across editor replacements, and updated only when the old editor had a selected
    /// TabItem.
    /// </summary>
    private string _selectedTabKey;
    public static readonly DependencyProperty ChartInfoProperty = DependencyProperty.Register(
        nameof(ChartInfo), typeof(InfoObject), typeof(PbChartEditor),
        new FrameworkPropertyMetadata(default(InfoObject), ChartInfoPropertyChangedCallback));

    public InfoObject ChartInfo
    {
        get => (InfoObject)GetValue(ChartInfoProperty);
        set => SetValue(ChartInfoProperty, value);
    }

    private static void ChartInfoPropertyChangedCallback(DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        ((PbChartEditor)d).FormDataObjectFromInfoObject();
    }

    private ObservableCollection<InfoObject> ChartSeries { get; set; }

    public PbChartEditor()
    {
        DataContext = this;

        InitializeComponent();
    }

    private void FormDataObjectFromInfoObject()
    {
        if (ChartInfo is null)
        {
            return;
        }

        // This has to run before Content is replaced, while the old editor can still be searched
        // for its TabControl.
        RememberSelectedTab(SelectionContent.Content as ChartEditorBase);

        PbChartEditorAttribute chartEditorAttr =
            ChartInfo.GetType().GetCustomAttributes(true).OfType<PbChartEditorAttribute>().FirstOrDefault();

        // A missing attribute, an attribute without Editor, or an Editor type not based on
        // ChartEditorBase all fall back to the empty editor. The empty editor gets no PropertyInfo
        // and no tab restore.
        if (chartEditorAttr?.Editor is null || !chartEditorAttr.Editor.InheritsOrImplements(typeof(ChartEditorBase)))
        {
            if (Activator.CreateInstance(typeof(EmptyChartInfoEditor)) is not ChartEditorBase emptyEditor)
            {
                return;
            }

            SelectionContent.Content = emptyEditor;
            return;
        }

        if (Activator.CreateInstance(chartEditorAttr.Editor) is not ChartEditorBase editor)
        {
            return;
        }

        editor.PropertyInfo = ChartInfo;
        editor.IsHitTestVisible = true;
        // The tab is restored on Loaded, once the new editor's descendants can be searched.
        editor.Loaded += OnEditorLoaded;

        SelectionContent.Content = editor;
    }

    private void RememberSelectedTab(ChartEditorBase editor)
    {
        if (editor is null)
        {
            return;
        }

        TabItem currentTab = editor.GetDescendantsBasedOn<TabControl>().FirstOrDefault()?.SelectedItem as TabItem;
        if (currentTab is not null)
        {
            _selectedTabKey = GetTabKey(currentTab);
        }
    }

    private void OnEditorLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not ChartEditorBase editor)
        {
            return;
        }

        // Unsubscribes so a later reload of the same editor does not select the remembered tab
        // again.
        editor.Loaded -= OnEditorLoaded;

        if (string.IsNullOrEmpty(_selectedTabKey))
        {
            return;
        }

        TabControl tabControl = editor.GetDescendantsBasedOn<TabControl>().FirstOrDefault();
        TabItem tabToSelect = tabControl?.Items.OfType<TabItem>().FirstOrDefault(item => GetTabKey(item) == _selectedTabKey);

        if (tabToSelect is not null)
        {
            tabControl.SelectedItem = tabToSelect;
        }
    }

    private static string GetTabKey(TabItem tabItem)
    {
        string automationId = AutomationProperties.GetAutomationId(tabItem);
        int separatorIndex = automationId?.IndexOf(TabItemAutomationIdSeparator, StringComparison.Ordinal) ?? -1;
        // Example: the id "Chart_TabItem_Axes" yields "Axes". An id without the separator, or no
        // id at all, uses the header text instead.
        return separatorIndex >= 0 ? automationId[(separatorIndex + TabItemAutomationIdSeparator.Length)..] : tabItem.Header?.ToString();
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
