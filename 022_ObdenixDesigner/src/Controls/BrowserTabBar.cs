using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Obdenix.Designer.Controls;

/// <summary>
///     A tab bar built on a WPF <see cref="Control" />. It is deliberately independent of
///     <see cref="TabControl" />.
///     <para>
///         Design decisions:
///         <list type="bullet">
///             <item>
///                 <description>
///                     Every tab is a <c>ContentPresenter</c> in its own star-sized column of the template grid
///                     (<c>PART_TabsGrid</c>), limited by <see cref="MaxTabWidth" />; the active tab keeps at least
///                     <see cref="MinActiveTabWidth" />.
///                 </description>
///             </item>
///             <item>
///                 <description>
///                     Static routed events with <see cref="TabActionEventArgs" /> so the parent can stay in the MVVM layer without
///                     code-behind in the tab bar.
///                 </description>
///             </item>
///         </list>
///     </para>
/// </summary>
[TemplatePart(Name = PartTabsGrid, Type = typeof(Grid))]
internal class BrowserTabBar : Control
{
    #region Fields

    private const string PartTabsGrid = "PART_TabsGrid";
    private readonly List<INotifyPropertyChanged> _subscribedItems = [];

    private Grid? _tabsGrid;
    private INotifyCollectionChanged? _observedCollection;

    #endregion

    #region Constructor

    static BrowserTabBar()
    {
        // Points the default style lookup at this type so the control template from the theme
        // resources is applied.
        DefaultStyleKeyProperty.OverrideMetadata(
            typeof(BrowserTabBar),
            new FrameworkPropertyMetadata(typeof(BrowserTabBar)));
    }

    #endregion

    #region Dependency properties and events

    /// <summary>
    ///     Identifies the <see cref="ItemsSource" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty ItemsSourceProperty =
        DependencyProperty.Register(
            nameof(ItemsSource),
            typeof(IEnumerable),
            typeof(BrowserTabBar),
            new PropertyMetadata(
                defaultValue: null,
                propertyChangedCallback: OnItemsSourceChanged));


    private static void OnItemsSourceChanged(DependencyObject d,
                                             DependencyPropertyChangedEventArgs e)
    {
        if (d is BrowserTabBar bar)
        {
            // Subscriptions must be switched before rebuilding so the rebuild reads the new
            // source.
            bar.AttachItemsSource(e.OldValue as IEnumerable, e.NewValue as IEnumerable);
            bar.RebuildTabs();
        }
    }


    /// <summary>
    ///     Gets or sets the <see cref="IEnumerable" /> whose elements are rendered as tabs.
    /// </summary>
    public IEnumerable? ItemsSource
    {
        get => (IEnumerable?)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    /// <summary>
    ///     Identifies the <see cref="ItemTemplate" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty ItemTemplateProperty =
        DependencyProperty.Register(
            nameof(ItemTemplate),
            typeof(DataTemplate),
            typeof(BrowserTabBar),
            new PropertyMetadata(
                defaultValue: null,
                propertyChangedCallback: OnItemTemplateChanged));


    private static void OnItemTemplateChanged(DependencyObject d,
                                              DependencyPropertyChangedEventArgs e)
    {
        if (d is BrowserTabBar bar)
        {
            bar.RebuildTabs();
        }
    }


    /// <summary>
    ///     Gets or sets the <see cref="DataTemplate" /> applied to every tab item. The template should visualize the user
    ///     data (see
    ///     <see cref="TabActionEventArgs.UserData" />), so the tab bar itself stays generic.
    /// </summary>
    public DataTemplate? ItemTemplate
    {
        get => (DataTemplate?)GetValue(ItemTemplateProperty);
        set => SetValue(ItemTemplateProperty, value);
    }

    /// <summary>
    ///     Identifies the <see cref="MaxTabWidth" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty MaxTabWidthProperty =
        DependencyProperty.Register(
            nameof(MaxTabWidth),
            typeof(double),
            typeof(BrowserTabBar),
            new PropertyMetadata(
                240d,
                OnTabWidthChanged));

    /// <summary>
    ///     Gets or sets the maximum width of a normal tab.
    /// </summary>
    public double MaxTabWidth
    {
        get => (double)GetValue(MaxTabWidthProperty);
        set => SetValue(MaxTabWidthProperty, value);
    }

    /// <summary>
    ///     Identifies the <see cref="MinActiveTabWidth" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty MinActiveTabWidthProperty =
        DependencyProperty.Register(
            nameof(MinActiveTabWidth),
            typeof(double),
            typeof(BrowserTabBar),
            new PropertyMetadata(
                50d,
                OnTabWidthChanged));

    /// <summary>
    ///     Gets or sets the minimum width of the active tab (so it is always visible).
    /// </summary>
    public double MinActiveTabWidth
    {
        get => (double)GetValue(MinActiveTabWidthProperty);
        set => SetValue(MinActiveTabWidthProperty, value);
    }


    /// <summary>
    /// Only the constraints are refreshed; the tabs themselves do not need a rebuild when a width
    /// limit changes.
    /// </summary>
    private static void OnTabWidthChanged(DependencyObject d,
                                          DependencyPropertyChangedEventArgs e)
    {
        if (d is BrowserTabBar bar)
        {
            bar.UpdateColumnConstraints();
        }
    }

    /// <summary>
    ///     Routed event raised when a tab is selected by the user (left mouse button on the tab).
    /// </summary>
    public static readonly RoutedEvent TabSelectedEvent =
        EventManager.RegisterRoutedEvent(
            nameof(TabSelected),
            RoutingStrategy.Bubble,
            typeof(EventHandler<TabActionEventArgs>),
            typeof(BrowserTabBar));

    /// <summary>
    ///     Routed event raised when the close command of a tab is invoked by the user.
    /// </summary>
    public static readonly RoutedEvent TabClosedEvent =
        EventManager.RegisterRoutedEvent(
            nameof(TabClosed),
            RoutingStrategy.Bubble,
            typeof(EventHandler<TabActionEventArgs>),
            typeof(BrowserTabBar));

    /// <summary>
    ///     Routed event raised when a tab is middle-clicked (typically to close it, browser-like).
    /// </summary>
    public static readonly RoutedEvent TabMiddleClickedEvent =
        EventManager.RegisterRoutedEvent(
            nameof(TabMiddleClicked),
            RoutingStrategy.Bubble,
            typeof(EventHandler<TabActionEventArgs>),
            typeof(BrowserTabBar));

    /// <summary>Occurs when a tab is selected (e.g. by left-click).</summary>
    public event EventHandler<TabActionEventArgs> TabSelected
    {
        add => AddHandler(TabSelectedEvent, value);
        remove => RemoveHandler(TabSelectedEvent, value);
    }

    /// <summary>Occurs when a tab close action is requested (e.g. by clicking the close button).</summary>
    public event EventHandler<TabActionEventArgs> TabClosed
    {
        add => AddHandler(TabClosedEvent, value);
        remove => RemoveHandler(TabClosedEvent, value);
    }

    /// <summary>Occurs when a tab is middle-clicked.</summary>
    public event EventHandler<TabActionEventArgs> TabMiddleClicked
    {
        add => AddHandler(TabMiddleClickedEvent, value);
        remove => RemoveHandler(TabMiddleClickedEvent, value);
    }

    #endregion

    #region Overrides

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        _tabsGrid = GetTemplateChild(PartTabsGrid) as Grid;

        // Handlers also receive events already marked as handled by the tab templates.
        AddHandler(MouseLeftButtonDownEvent,
                   new MouseButtonEventHandler(OnItemMouseLeftButtonDown),
                   true);
        AddHandler(MouseDownEvent,
                   new MouseButtonEventHandler(OnItemMouseDown),
                   true);

        RebuildTabs();
    }

    #endregion

    #region Item handling

    private void AttachItemsSource(IEnumerable? oldValue, IEnumerable? newValue)
    {
        // Detach binding
        if (_observedCollection != null)
        {
            _observedCollection.CollectionChanged -= OnItemsCollectionChanged;
            _observedCollection = null;
        }

        // Attach binding
        if (newValue is INotifyCollectionChanged incc)
        {
            _observedCollection = incc;
            _observedCollection.CollectionChanged += OnItemsCollectionChanged;
        }
    }


    private void OnItemsCollectionChanged(object? sender,
                                          NotifyCollectionChangedEventArgs e)
    {
        RebuildTabs();
    }

    /// <summary>
    ///     Builds the tab items single column grid cells for the current <see cref="ItemsSource" />.
    ///     The number of columns is dynamically adapted based on how many tabs are defined.
    /// </summary>
    private void RebuildTabs()
    {
        // Before the template is applied there is no grid; OnApplyTemplate calls RebuildTabs again
        // once it exists.
        if (_tabsGrid == null)
        {
            return;
        }

        // Detach old subscriptions first (also if ItemsSource is null!)
        foreach (var item in _subscribedItems)
        {
            item.PropertyChanged -= OnItemPropertyChanged;
        }

        _subscribedItems.Clear();
        // Always clear children first (also if ItemsSource is null)
        _tabsGrid.Children.Clear();
        _tabsGrid.ColumnDefinitions.Clear();

        if (ItemsSource == null)
        {
            return;
        }

        // Determine count
        var count = 0;
        // Counted by enumeration because ItemsSource is only an IEnumerable; the count is needed
        // before the loop so the last tab can be flagged. Example: 3 items give lastIndex 2, so
        // the tabs get (first, not last), (neither), (not first, last).
        foreach (var _ in ItemsSource)
        {
            count++;
        }

        // With no items lastIndex is -1, which no column index matches, and the loop below does
        // not run.
        var lastIndex = count - 1;
        var columnIndex = 0;

        foreach (var item in ItemsSource)
        {
            // Column per tab with dynamic constraints
            var column = new ColumnDefinition
                         {
                             Width    = new(1, GridUnitType.Star),
                             MaxWidth = MaxTabWidth,
                             MinWidth = IsItemActive(item) ? MinActiveTabWidth : 0
                         };
            _tabsGrid.ColumnDefinitions.Add(column);

            // Each tab gets its own ContentPresenter per column
            var presenter =
                new ContentPresenter
                {
                    Content         = item,
                    ContentTemplate = ItemTemplate,
                    Tag             = new TabPosition(columnIndex == 0, columnIndex == lastIndex)
                };
            Grid.SetColumn(presenter, columnIndex);
            _tabsGrid.Children.Add(presenter);

            // Subscribe to PropertyChanged
            if (item is INotifyPropertyChanged any)
            {
                any.PropertyChanged += OnItemPropertyChanged;
                _subscribedItems.Add(any);
            }

            columnIndex++;
        }

        // Applies the ZIndex of the active tab, which the column setup above does not set.
        UpdateColumnConstraints();
    }

    /// <summary>
    ///     Checks whether the handed tab item is the currently active one.
    /// </summary>
    private static bool IsItemActive(object? item)
    {
        if (item == null)
        {
            return false;
        }

        // Looked up by reflection so any item type with a bool IsActive property works without a
        // shared interface; items without it, or with a non-bool IsActive, are never active.
        var prop = item.GetType().GetProperty("IsActive");
        if (prop?.PropertyType == typeof(bool))
        {
            // The value is unboxed through bool? so a null result falls back to false instead of
            // throwing.
            return prop.GetValue(item) as bool? ?? false;
        }

        return false;
    }

    /// <summary>
    ///     Reacts on model changes: if <c>IsActive</c> changes, MinWidth of the columns is updated.
    /// </summary>
    private void OnItemPropertyChanged(object? sender,
                                       PropertyChangedEventArgs e)
    {
        // A null or empty property name means "all properties changed" under the
        // INotifyPropertyChanged convention, so it is treated like an IsActive change.
        if (e.PropertyName is "IsActive" or
            null or
            "")
        {
            UpdateColumnConstraints();
        }
    }

    /// <summary>
    ///     Every active tab may have a minimum width to be recognizable and the Z order must mark the active tab
    ///     to be in the foreground, too.
    /// </summary>
    private void UpdateColumnConstraints()
    {
        if (_tabsGrid == null || ItemsSource == null)
        {
            return;
        }

        if (_tabsGrid.ColumnDefinitions.Count == 0)
        {
            return;
        }

        var index = 0;
        // The source is enumerated again instead of reading presenter contents, so the active
        // state always comes from the current items.
        foreach (var item in ItemsSource)
        {
            // Guards against a collection that grew since the last rebuild; the CollectionChanged
            // rebuild then brings columns and items back in step.
            if (index >= _tabsGrid.ColumnDefinitions.Count)
            {
                return;
            }

            var column   = _tabsGrid.ColumnDefinitions[index];
            var isActive = IsItemActive(item);

            // Column constraints
            column.MaxWidth = MaxTabWidth;
            column.MinWidth = isActive
                                  ? MinActiveTabWidth
                                  : 0;

            // ZIndex of related ContentPresenter
            if (index < _tabsGrid.Children.Count)
            {
                // Children and columns are added in the same order in RebuildTabs, so child index
                // equals column index; the active tab gets ZIndex 1 so overlapping edges of the
                // neighbours are drawn beneath it.
                Panel.SetZIndex(_tabsGrid.Children[index], isActive 
                                                               ? 1 
                                                               : 0);
            }

            index++;
        }
    }

    #endregion

    #region Mouse handling

    /// <summary>
    ///     Left click on a tab: raise <see cref="TabSelectedEvent" />.
    /// </summary>
    private void OnItemMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (e.OriginalSource is DependencyObject depObj)
        {
            var item = FindDataItem(depObj);
            if (item != null)
            {
                RaiseEvent(new TabActionEventArgs(TabSelectedEvent, this, item));
            }
        }
    }


    /// <summary>
    ///     Middle click: raise <see cref="TabMiddleClickedEvent" />.
    /// </summary>
    private void OnItemMouseDown(object sender, MouseButtonEventArgs e)
    {
        // MouseDown fires for every button; left clicks are already handled by the separate
        // left-button handler.
        if (e.ChangedButton != MouseButton.Middle)
        {
            return;
        }

        if (e.OriginalSource is DependencyObject depObj)
        {
            var item = FindDataItem(depObj);
            if (item != null)
            {
                RaiseEvent(new TabActionEventArgs(TabMiddleClickedEvent, this, item));
                // Marked handled so the middle click does not travel further up the tree after the
                // tab event was raised.
                e.Handled = true;
            }
        }
    }

    /// <summary>
    ///     Determines the corresponding data item of a visual element in the tab bar.
    ///     This can be the content presenter itself or an element in its subtree,
    ///     for example a control inside the template (like the close button).
    /// </summary>
    private object? FindDataItem(DependencyObject? source)
    {
        if (_tabsGrid == null)
        {
            return null;
        }

        // The walk stops at the bar itself, so a presenter from a nested tab bar inside a template
        // is never mistaken for one of this bar's tabs; only a presenter whose visual parent is
        // this grid counts.
        for (var current = source; current != null && current != this; current = VisualTreeHelper.GetParent(current))
        {
            // A ContentPresenter added directly to Children has the grid as its visual parent,
            // while presenters inside the item template do not, so nested presenters are skipped
            // and the walk continues upward.
            if (current is ContentPresenter presenter &&
                VisualTreeHelper.GetParent(presenter) == _tabsGrid)
            {
                return presenter.Content;
            }
        }

        return null;
    }

    #endregion

    #region Public scroll helpers

    /// <summary>
    ///     Scrolls a specific tab item into view (e.g. when a new tab is added, or the active one changes).
    /// </summary>
    public void ScrollItemIntoView(object item)
    {
        if (_tabsGrid == null)
        {
            return;
        }

        // The tab bar needs to be layouted to be able to determine the right position etc.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, () =>
            {
                // Find the presenter showing the given item
                foreach (UIElement child in _tabsGrid.Children)
                {
                    if (child is ContentPresenter presenter &&
                        Equals(presenter.Content, item))
                    {
                        presenter.BringIntoView();
                        break;
                    }
                }
            });
    }

    #endregion
}

/// <summary>POD to hand over the position bits of a tab.</summary>
internal readonly struct TabPosition(bool isFirst, 
                                     bool isLast)
{
    public bool IsFirst { get; } = isFirst;

    public bool IsLast { get; } = isLast;
}

#region Helper converter

/// <summary>
/// Returns LastValue for the last tab and NormalValue for all others, including a missing or
/// non-TabPosition value.
/// </summary>
internal sealed class LastTabSuppressConverter : IValueConverter
{
    #region Properties

    public Thickness NormalValue { get; set; }

    public Thickness LastValue { get; set; }

    #endregion

    #region Converters

    public object Convert(object value,
                          Type targetType,
                          object parameter,
                          CultureInfo culture)
        => value is TabPosition { IsLast: true }
               ? this.LastValue
               : this.NormalValue;


    /// <summary>
    /// One-way only; nothing is written back.
    /// </summary>
    public object ConvertBack(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        => Binding.DoNothing;

    #endregion
}

/// <summary>
/// Hides an element on the first tab, such as a leading separator; any other value, including a
/// missing Tag, yields Visible.
/// </summary>
internal sealed class NonFirstTabToVisibilityConverter : IValueConverter
{
    public object Convert(object value,
                          Type targetType,
                          object parameter,
                          CultureInfo culture) =>
        value is TabPosition { IsFirst: true }
            ? Visibility.Collapsed
            : Visibility.Visible;


    public object ConvertBack(object value,
                              Type targetType,
                              object parameter,
                              CultureInfo culture)
        => Binding.DoNothing;
}

#endregion
