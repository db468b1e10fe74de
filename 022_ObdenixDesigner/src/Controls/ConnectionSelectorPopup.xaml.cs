/*
 * A WPF popup lets the user pick one of the current package's connections and writes the chosen
 * connection's Id into a named property of a ControlInfo. TogglePopup records the target object
 * and property name, loads the property's current value into Value and opens the popup. On
 * opening, unless template designer mode is active and not ignored, the list is rebuilt from the
 * package's connections, filtered by AllowedConnectionTypes and sorted by name. The Opened routed
 * event is then raised, and either the selector or a "no source found" message is shown. On
 * closing, the selected item's Id is written back through reflection, and the Closed routed event
 * reports whether a value was written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using MoonSharp.Interpreter.Interop;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for ConnectionSelectorPopup.xaml
/// </summary>
public partial class ConnectionSelectorPopup
{
    public bool IgnoreTemplateDesignerActivity { get; set; }
    public Func<string, int, string, string> ValueTemplateFormatHandler { get; set; }
    public Func<string, Tuple<string, int, string>> DataBindingTemplateParserHandler { get; set; }
        
    public Popup PopupControl => ConnectionSelectionPopup;

    /// <summary>
    /// Each read queries ObjectContext again and overwrites the cached field, so the cache never
    /// saves a lookup and the result tracks the current context.
    /// </summary>
    public bool TemplateDesignerActive
    {
        get
        {
            var active = ObjectContext.Get<bool>(ObjectContextID.TemplateDesignerActive, false);
            _templateDesignerActive = active;
            return _templateDesignerActive.Value;
        }
    }

    /// <summary>
    /// Only a non-null result is cached; while the context returns null, every read queries it
    /// again.
    /// </summary>
    private ListElementInfo TemplateListElementInfo
    {
        get
        {
            if (_templateListElementInfo != null) return _templateListElementInfo;
            var templateListElementInfo = ObjectContext.Get<ListElementInfo>(ObjectContextID.TemplateDesignerSource, null);
            _templateListElementInfo = templateListElementInfo;
            return _templateListElementInfo;
        }
    }

    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(ConnectionSelectorPopup), new PropertyMetadata(null, OnValueChanged));
    public string Value
    {
        get => (string)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }
    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ConnectionSelectorPopup)d).OnValueChanged((string)e.OldValue, (string)e.NewValue);
    private void OnValueChanged(string oldValue, string newValue)
    {
    }

    public static readonly DependencyProperty ValueTypeProperty = DependencyProperty.Register("ValueType", typeof(DataElementInfoTypes?), typeof(ConnectionSelectorPopup), new PropertyMetadata(null, OnValueTypeChanged));
    public DataElementInfoTypes? ValueType
    {
        get => (DataElementInfoTypes?)GetValue(ValueTypeProperty);
        set => SetValue(ValueTypeProperty, value);
    }
    private static void OnValueTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ConnectionSelectorPopup)d).OnValueTypeChanged((DataElementInfoTypes?)e.OldValue, (DataElementInfoTypes?)e.NewValue);
    private void OnValueTypeChanged(DataElementInfoTypes? oldValue, DataElementInfoTypes? newValue)
    {
    }

    /// <summary>
    /// A null or empty sequence means no filtering. Matching compares exact runtime types, so a
    /// subclass of a listed type is excluded.
    /// </summary>
    public static readonly DependencyProperty AllowedConnectionTypesProperty = DependencyProperty.Register("AllowedConnectionTypes", typeof(IEnumerable<Type>), typeof(ConnectionSelectorPopup));

    public IEnumerable<Type> AllowedConnectionTypes
    {
        get => (IEnumerable<Type>)GetValue(AllowedConnectionTypesProperty);
        set => SetValue(AllowedConnectionTypesProperty, value);
    }

    private DispatcherTimer _focusTimerConnectionList;
    private DispatcherTimer _focusTimerConnectionColumns;
    private bool? _templateDesignerActive;
    private ListElementInfo _templateListElementInfo;
    /// <summary>
    /// This bubbling event is raised after the list is rebuilt but before the empty check, so items
    /// a handler adds to ConnectionList count toward showing the selector.
    /// </summary>
    public static readonly RoutedEvent ConnectionSelectorPopupOpenedEvent = EventManager.RegisterRoutedEvent("ConnectionSelectorPopupOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ConnectionSelectorPopup));
    public event RoutedEventHandler ConnectionSelectorPopupOpened
    {
        add => AddHandler(ConnectionSelectorPopupOpenedEvent, value);
        remove => RemoveHandler(ConnectionSelectorPopupOpenedEvent, value);
    }

    /// <summary>
    /// Carries ConnectionSelectorPopupClosedEventArgs, whose UpdateValues flag tells handlers
    /// whether a selection existed when the popup closed.
    /// </summary>
    public static readonly RoutedEvent ConnectionSelectorPopupClosedEvent = EventManager.RegisterRoutedEvent("ConnectionSelectorPopupClosed", RoutingStrategy.Bubble, typeof(ConnectionSelectorPopupClosedHandler), typeof(ConnectionSelectorPopup));
    public event ConnectionSelectorPopupClosedHandler ConnectionSelectorPopupClosed
    {
        add => AddHandler(ConnectionSelectorPopupClosedEvent, value);
        remove => RemoveHandler(ConnectionSelectorPopupClosedEvent, value);
    }

    public string ForceUseRowIndexConnectionName { get; set; }

    public string DefaultConnectionName { get; set; }

    public DataElementInfo ExternalConnection { get; set; }
        
    /// <summary>
    /// The same instance stays the selector's AutoCompleteSource and is cleared and refilled on
    /// each opening, so no rebinding is needed.
    /// </summary>
    public ObservableCollection<ConnectionBinding> ConnectionList { get; } = new();
        
    public ConnectionSelectorPopup()
    {
        InitializeComponent();
        Loaded += ConnectionSelectorPopup_Loaded;
        Unloaded += ConnectionSelectorPopup_Unloaded;
    }

    private void ConnectionSelectorPopup_Unloaded(object sender, RoutedEventArgs e)
    {
        // Releases the selector's resources on unload; a later Loaded calls LoadData again to
        // reattach the list.
        CmbConnectionSelector.CleanupAndDispose();
    }

    private void ConnectionSelectorPopup_Loaded(object sender, RoutedEventArgs e)
    {
        LoadData();
    }

    /// <summary>
    /// In active template designer mode the selector is collapsed and gets no source, unless
    /// IgnoreTemplateDesignerActivity is set.
    /// </summary>
    public void LoadData()
    {
        if (TemplateDesignerActive && !IgnoreTemplateDesignerActivity)
        {
            CmbConnectionSelector.Visibility = Visibility.Collapsed;
            return;
        }

        CmbConnectionSelector.AutoCompleteSource = ConnectionList;
    }

    private void ConnectionSelectionPopup_Opened(object sender, EventArgs e)
    {
        string bindingConnectionName = null;

        DesignerBinding.Parse(Value, true);

        var pbValue = Value;

        // The template branch skips both populating the list and raising the Opened event; it only
        // shows the selector block.
        if (TemplateDesignerActive && !IgnoreTemplateDesignerActivity)
        {
            CmbConnectionSelectorBlock.Visibility = Visibility.Visible;
        }
        else
        {
            PopulateConnectionList();

            var arg = new RoutedEventArgs(ConnectionSelectorPopupOpenedEvent);
            RaiseEvent(arg);

            var bindingConnectionItem = CmbConnectionSelector.AutoCompleteSource.Cast<ConnectionBinding>()
                .FirstOrDefault(a => a.Name.Equals(bindingConnectionName, StringComparison.InvariantCultureIgnoreCase));

            // With zero connections, for example an empty package or a type filter that matches
            // none, the selector block is hidden and the message block is shown instead.
            if (ConnectionList.Count == 0)
            {
                CmbConnectionSelectorBlock.Visibility = Visibility.Collapsed;
                NoSourceFoundMessageBlock.Visibility = Visibility.Visible;
            }
            else
            {
                CmbConnectionSelectorBlock.Visibility = Visibility.Visible;
                NoSourceFoundMessageBlock.Visibility = Visibility.Collapsed;
            }
        }

        // Auto-focus only happens for an empty value, a visible selector with a source, and no
        // current selection, so an existing choice is not disturbed.
        if (pbValue.IsNullOrEmpty() &&
            CmbConnectionSelector.Visibility == Visibility.Visible && CmbConnectionSelector.AutoCompleteSource != null && CmbConnectionSelector.SelectedItem == null)
        {
            // ContextIdle priority plus the 200 ms interval delays the Focus call until the
            // dispatcher is idle after the popup opens.
            _focusTimerConnectionList = new DispatcherTimer(DispatcherPriority.ContextIdle);
            _focusTimerConnectionList.Interval = TimeSpan.FromMilliseconds(200);
            _focusTimerConnectionList.Tick += OnFocusTimerConnectionListTick;
            _focusTimerConnectionList.Start();
        }
    }

    /// <summary>
    /// Example: connections "B" of type X and "A" of type Y with AllowedConnectionTypes = [X] give
    /// the single item B; with no filter they give A then B.
    /// </summary>
    private void PopulateConnectionList()
    {
        ConnectionList.Clear();

        var connections = GetConnections();

        if (AllowedConnectionTypes != null && AllowedConnectionTypes.Any())
            connections = connections.Where(c => AllowedConnectionTypes.Contains(c.GetType())).ToList();

        foreach (var con in connections.OrderBy(e => e.Name))
        {
            // Only Id and Name are copied; IsTemplate keeps its default false.
            ConnectionList.Add(new ConnectionBinding { Id = con.Id, Name = con.Name });
        }
    }

    /// <summary>
    /// Requires MainWindow.Current and its package to exist; ToList takes a snapshot, so filtering
    /// never touches the package's collection.
    /// </summary>
    private List<ConnectionInfo> GetConnections() => MainWindow.Current.ViewModel.Package.Connections.ToList();

    private void OnFocusTimerConnectionListTick(object sender, EventArgs e)
    {
        // Stopping and clearing the timer makes each focus request fire once.
        _focusTimerConnectionList.Stop();
        _focusTimerConnectionList = null;
        CmbConnectionSelector.Focus();
    }

    private void OnFocusTimerConnectionColumnsTick(object sender, EventArgs e)
    {
        _focusTimerConnectionColumns.Stop();
        _focusTimerConnectionColumns = null;
    }
        
    private void OnSourceListSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var value = CmbConnectionSelector.SelectedItem;
    }

    /// <summary>
    /// Without a ConnectionBinding selection, the Closed event is still raised, with UpdateValues
    /// false, and the bound property is left unchanged.
    /// </summary>
    private void ConnectionSelectionPopup_Closed(object sender, EventArgs e)
    {
        var connection = CmbConnectionSelector.SelectedItem as ConnectionBinding;
        if (connection == null)
        {
            UpdateValues(false);
            return;
        }

        UpdateValues(true);

        void UpdateValues(bool updateValues)
        {
            var args = new ConnectionSelectorPopupClosedEventArgs(ConnectionSelectorPopupClosedEvent) { UpdateValues = updateValues };
            // The property is matched by exact, case-sensitive name. If none matches, nothing is
            // written, yet the event still reports UpdateValues true.
            if (updateValues &&
                _boundedObject != null &&
                _boundedObjectPropertyName.IsNotNullOrEmpty() &&
                _boundedObject.GetType().GetProperties().Where(prop => prop.Name.Equals(_boundedObjectPropertyName)).FirstOrDefault() is { } boundedObjectProperty)
            {
                // Writes the string Id; a target property of another type makes reflection throw.
                boundedObjectProperty.SetValue(_boundedObject, connection.Id);
            }

            RaiseEvent(args);
        }
    }

    private ControlInfo _boundedObject;
    private string _boundedObjectPropertyName;


    /// <summary>
    /// Sets IsOpen to true on every call rather than flipping it, so it never closes an open popup.
    /// boundedObject must not be null, since its type is read at once.
    /// </summary>
    internal void TogglePopup(ControlInfo boundedObject, string boundedObjectPropertyName)
    {
        _boundedObject = boundedObject;
        _boundedObjectPropertyName = boundedObjectPropertyName;

        var boundedObjectProperty = boundedObject.GetType().GetProperties().FirstOrDefault(prop => prop.Name.Equals(boundedObjectPropertyName));
        // Value becomes the property's current value as text, or null when the property is missing
        // or holds null; an empty value triggers the auto-focus on opening.
        Value = boundedObjectProperty?.GetValue(boundedObject)?.ToString();

        if (boundedObjectProperty != null)
            boundedObjectProperty.GetCustomAttributes(true).OfType<ControlPropertiesDialogAttribute>().FirstOrDefault();

        ConnectionSelectionPopup.IsOpen = true;
    }
}

/// <summary>
/// Routed event data for ConnectionSelectorPopupClosed; UpdateValues is true only when a connection
/// was selected at close.
/// </summary>
public class ConnectionSelectorPopupClosedEventArgs : RoutedEventArgs
{
    public bool UpdateValues { get; set; }

    public ConnectionSelectorPopupClosedEventArgs(RoutedEvent routedEvent) : base(routedEvent)
    {
    }
}

/// <summary>
/// A list entry for the selector, built from a ConnectionInfo; Name is the text matched
/// case-insensitively on opening and Id is the value written to the bound property.
/// </summary>
public class ConnectionBinding
{
    public bool IsTemplate { get; set; }
    public string Name { get; set; }

    public string Id { get; set; }
}
