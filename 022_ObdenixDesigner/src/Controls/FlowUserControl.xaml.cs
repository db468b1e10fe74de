/*
 * A WPF user control that edits one flow. SetFlow binds the flow's name, failure function,
 * triggers and steps to the controls, and SetData fills the name dictionaries and the
 * failure-function combo box. From the dictionaries that are not empty, SetData rebuilds the
 * trigger and step templates the user can pick. Renames are checked against the other flows in
 * Flows before they are pushed into the flow. Renames, removals of list-based triggers and steps,
 * and two button clicks are reported as bubbling routed events for ancestor elements to handle.
 * Rename commits read Flow and Flows, which only SetFlow assigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Obdenix.Common.Core;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls;

public partial class FlowUserControl : UserControl
{
    #region Events
    /// <summary>
    /// Bubbles up from this control, so any ancestor can react to the show-references button
    /// without holding a reference to the control.
    /// </summary>
    public static readonly RoutedEvent ShowFlowReferencesClickedEvent = EventManager.RegisterRoutedEvent(
            nameof(ShowFlowReferencesClicked), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FlowUserControl));

    public event RoutedEventHandler ShowFlowReferencesClicked
    {
        add => AddHandler(ShowFlowReferencesClickedEvent, value);
        remove => RemoveHandler(ShowFlowReferencesClickedEvent, value);
    }

    /// <summary>
    /// Each event follows the same pattern: a protected Raise method builds the arguments and
    /// passes them to a virtual On method, which a subclass can override to intercept or change the
    /// event before RaiseEvent.
    /// </summary>
    protected void RaiseShowFlowReferencesClicked()
    {
        OnShowFlowReferencesClicked(new RoutedEventArgs(ShowFlowReferencesClickedEvent, this));
    }

    protected virtual void OnShowFlowReferencesClicked(RoutedEventArgs e)
    {
        RaiseEvent(e);
    }

    public static readonly RoutedEvent CreateFailureFunctionClickedEvent = EventManager.RegisterRoutedEvent(
        nameof(CreateFailureFunctionClicked), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FlowUserControl));

    public event RoutedEventHandler CreateFailureFunctionClicked
    {
        add => AddHandler(CreateFailureFunctionClickedEvent, value);
        remove => RemoveHandler(CreateFailureFunctionClickedEvent, value);
    }

    protected void RaiseCreateFailureFunctionClicked()
    {
        OnCreateFailureFunctionClicked(new RoutedEventArgs(CreateFailureFunctionClickedEvent, this));
    }

    protected virtual void OnCreateFailureFunctionClicked(RoutedEventArgs e)
    {
        RaiseEvent(e);
    }

    // Name change event
    public static readonly RoutedEvent FlowNameChangedEvent = EventManager.RegisterRoutedEvent(
        nameof(FlowNameChanged), RoutingStrategy.Bubble, typeof(NameChangedEventHandler), typeof(FlowUserControl));

    public event NameChangedEventHandler FlowNameChanged
    {
        add => AddHandler(FlowNameChangedEvent, value);
        remove => RemoveHandler(FlowNameChangedEvent, value);
    }

    protected void RaiseFlowNameChanged(string oldName, string newName)
    {
        OnFlowNameChanged(new NameChangedEventArgs(FlowNameChangedEvent, this, oldName, newName));
    }

    protected virtual void OnFlowNameChanged(NameChangedEventArgs e)
    {
        RaiseEvent(e);
    }

    // Trigger change event
    public static readonly RoutedEvent TriggerListChangedEvent = EventManager.RegisterRoutedEvent(
        nameof(TriggerListChanged), RoutingStrategy.Bubble, typeof(FlowTriggerEventHandler), typeof(FlowUserControl));

    public event FlowTriggerEventHandler TriggerListChanged
    {
        add => AddHandler(TriggerListChangedEvent, value);
        remove => RemoveHandler(TriggerListChangedEvent, value);
    }

    /// <summary>
    /// The arguments carry the Flow assigned at the moment of raising, together with the trigger
    /// and the list name it used before the change.
    /// </summary>
    protected void RaiseTriggerListChanged(FlowTriggerInfo trigger, string oldListName)
    {
        OnTriggerListChanged(new FlowTriggerEventArgs(TriggerListChangedEvent, this, Flow, trigger, oldListName));
    }

    protected virtual void OnTriggerListChanged(FlowTriggerEventArgs e)
    {
        RaiseEvent(e);
    }

    // Step change event
    public static readonly RoutedEvent StepListChangedEvent = EventManager.RegisterRoutedEvent(
        nameof(StepListChanged), RoutingStrategy.Bubble, typeof(FlowStepEventHandler), typeof(FlowUserControl));

    public event FlowStepEventHandler StepListChanged
    {
        add => AddHandler(StepListChangedEvent, value);
        remove => RemoveHandler(StepListChangedEvent, value);
    }

    protected void RaiseStepListChanged(FlowStepInfo Step, string oldListName)
    {
        OnStepListChanged(new FlowStepEventArgs(StepListChangedEvent, this, Flow, Step, oldListName));
    }

    protected virtual void OnStepListChanged(FlowStepEventArgs e)
    {
        RaiseEvent(e);
    }

    // Trigger remove event
    public static readonly RoutedEvent TriggerListRemovedEvent = EventManager.RegisterRoutedEvent(
        nameof(TriggerListRemoved), RoutingStrategy.Bubble, typeof(FlowTriggerEventHandler), typeof(FlowUserControl));

    public event FlowTriggerEventHandler TriggerListRemoved
    {
        add => AddHandler(TriggerListRemovedEvent, value);
        remove => RemoveHandler(TriggerListRemovedEvent, value);
    }

    protected void RaiseTriggerListRemoved(FlowTriggerInfo trigger)
    {
        OnTriggerListRemoved(new FlowTriggerEventArgs(TriggerListRemovedEvent, this, Flow, trigger));
    }

    protected virtual void OnTriggerListRemoved(FlowTriggerEventArgs e)
    {
        RaiseEvent(e);
    }

    // Step remove event
    public static readonly RoutedEvent StepListRemovedEvent = EventManager.RegisterRoutedEvent(
        nameof(StepListRemoved), RoutingStrategy.Bubble, typeof(FlowStepEventHandler), typeof(FlowUserControl));

    public event FlowStepEventHandler StepListRemoved
    {
        add => AddHandler(StepListRemovedEvent, value);
        remove => RemoveHandler(StepListRemovedEvent, value);
    }

    protected void RaiseStepListRemoved(FlowStepInfo Step)
    {
        OnStepListRemoved(new FlowStepEventArgs(StepListRemovedEvent, this, Flow, Step));
    }

    protected virtual void OnStepListRemoved(FlowStepEventArgs e)
    {
        RaiseEvent(e);
    }
    #endregion

    #region Properties
    /// <summary>
    /// Registered under the name "Type" with a default of UI. Type decides whether a duplicate-name
    /// rename shows an error box and whether the output-to-list step is offered.
    /// </summary>
    public static readonly DependencyProperty TailPlacementProperty = DependencyProperty.Register(
            nameof(Type), typeof(FlowUserControlTypes), typeof(FlowUserControl), new FrameworkPropertyMetadata(FlowUserControlTypes.UI));

    public FlowUserControlTypes Type
    {
        get => (FlowUserControlTypes) GetValue(TailPlacementProperty);
        set => SetValue(TailPlacementProperty, value);
    }

    /// <summary>
    /// Flow and Flows are assigned only by SetFlow; Flows is the full set that a new name is
    /// checked against.
    /// </summary>
    public FlowInfo Flow { get; private set; }
    public FlowInfoCollection Flows { get; private set; }
        
    /// <summary>
    /// Each dictionary maps every name to itself, so key and value are the same string.
    /// </summary>
    public ObservableDictionary<string, string> ListNames { get; } = new();
    public ObservableDictionary<string, string> OutputListNames { get; } = new();
    public ObservableDictionary<string, string> TimeElementNames { get; } = new();
    public ObservableDictionary<string, string> ReloadableListNames { get; } = new();
    public ObservableDictionary<string, string> TriggerFunctionNames { get; } = new();
    public ObservableDictionary<string, string> ExecuteFunctionNames { get; } = new();
    #endregion

    #region Constructors
    public FlowUserControl()
    {
        InitializeComponent();
        DataContext = this;
    }
    #endregion

    #region Public methods
    public void SetData(IList<string> listNames, IList<string> outputListNames, IList<string> timeElementNames, IList<string> reloadableListNames, IList<string> failureFunctionNames, IList<string> triggerFunctionNames, IList<string> executeFunctionNames, string selectedFailureFunctionName = null)
    {
        // The current flow's failure function name takes precedence over the argument, which is
        // used only when no flow is set or the flow has none.
        SetData(failureFunctionNames, Flow?.FailureFunctionName ?? selectedFailureFunctionName);

        // Notifications are suppressed while the contents are replaced. ToDictionary throws if the
        // input holds a duplicate or null name, and a null list yields an empty dictionary.
        using (ListNames.BeginDisableNotifications())
        {
            ListNames.Clear();
            ListNames.AddRange((listNames ?? new List<string>()).ToDictionary(k => k, k => k));
        }

        using (OutputListNames.BeginDisableNotifications())
        {
            OutputListNames.Clear();
            OutputListNames.AddRange((outputListNames ?? new List<string>()).ToDictionary(k => k, k => k));
        }
        using (TimeElementNames.BeginDisableNotifications())
        {
            TimeElementNames.Clear();
            TimeElementNames.AddRange((timeElementNames ?? new List<string>()).ToDictionary(k => k, k => k));
        }

        using (ReloadableListNames.BeginDisableNotifications())
        {
            ReloadableListNames.Clear();
            ReloadableListNames.AddRange((reloadableListNames ?? new List<string>()).ToDictionary(k => k, k => k));
        }

        using (TriggerFunctionNames.BeginDisableNotifications())
        {
            TriggerFunctionNames.Clear();
            TriggerFunctionNames.AddRange((triggerFunctionNames ?? new List<string>()).ToDictionary(k => k, k => k));
        }

        using (ExecuteFunctionNames.BeginDisableNotifications())
        {
            ExecuteFunctionNames.Clear();
            ExecuteFunctionNames.AddRange((executeFunctionNames ?? new List<string>()).ToDictionary(k => k, k => k));
        }

        // These run after the dictionaries are filled because the templates offered depend on
        // which dictionaries have entries.
        SetSelectableFlowTriggers();
        SetSelectableFlowSteps();
    }

    public void SetData(IList<string> failureFunctionNames, string selectedFailureFunctionName = null)
    {
        // The first entry shows the localized "None" text and has a null value, so index 0 always
        // means no failure function. A real function name equal to that text would make Add throw
        // on the duplicate key.
        var failureFunctionNameDict = new Dictionary<string, string> {{ResourcesHelper.GetValue("FlowUserControl_FailureFunctionNamesComboBox_None"), null} } ;

        foreach (var failureFunctionName in (failureFunctionNames ?? new List<string>()).ToDictionary(k => k, k => k))
        {
            failureFunctionNameDict.Add(failureFunctionName.Key, failureFunctionName.Value);
        }

        FlowFailureFunctionNamesComboBox.ItemsSource = failureFunctionNameDict;

        // The requested name is selected only if it is present; otherwise any existing selection
        // is kept.
        if (selectedFailureFunctionName.IsNotNullOrWhiteSpace() && failureFunctionNameDict.ContainsKey(selectedFailureFunctionName))
        {
            FlowFailureFunctionNamesComboBox.SelectedValue = selectedFailureFunctionName;
        }

        // When nothing is selected, for example after ItemsSource is replaced or the name is
        // missing, the selection falls back to the None entry.
        if (FlowFailureFunctionNamesComboBox.SelectedIndex == -1)
        {
            FlowFailureFunctionNamesComboBox.SelectedIndex = 0;
        }
    }

    public void SetFlow(FlowInfo flow, FlowInfoCollection flows, bool showFlowReferences = false)
    {
        // Both references are stored before binding, because the new bindings use Flow as their
        // source and later rename checks read both values.
        Flow = flow.GetOrThrowIfNull(nameof(flow));
        Flows = flows.GetOrThrowIfNull(nameof(flows));

        // Bindings to the previous flow are removed before the controls are bound to the new one,
        // so switching flows leaves no stale source.
        BindingOperations.ClearBinding(FlowNameTextBox, TextBox.TextProperty);
        BindingOperations.ClearBinding(FlowFailureFunctionNamesComboBox, Selector.SelectedValueProperty);
        BindingOperations.ClearBinding(FlowTriggerListBox, ItemsControl.ItemsSourceProperty);
        BindingOperations.ClearBinding(FlowStepListBox, ItemsControl.ItemsSourceProperty);

        BindingOperations.SetBinding(FlowNameTextBox, TextBox.TextProperty, new Binding(nameof(Flow.Name)) {Source = Flow});
        BindingOperations.SetBinding(FlowFailureFunctionNamesComboBox, Selector.SelectedValueProperty, new Binding(nameof(Flow.FailureFunctionName)) {Source = Flow});

        BindingOperations.SetBinding(FlowTriggerListBox, ItemsControl.ItemsSourceProperty, new Binding(nameof(Flow.Triggers)) {Source = Flow});
        BindingOperations.SetBinding(FlowStepListBox, ItemsControl.ItemsSourceProperty, new Binding(nameof(Flow.Steps)) {Source = Flow});

        FlowReferencesPanel.Visibility = showFlowReferences ? Visibility.Visible: Visibility.Collapsed;

        // A flow with no failure function shows None. Selecting index 0 writes None's null value
        // back through the two-way SelectedValue binding.
        if (flow.FailureFunctionName.IsNullOrEmpty() && FlowFailureFunctionNamesComboBox.SelectedIndex != 0)
        {
            FlowFailureFunctionNamesComboBox.SelectedIndex = 0;
        }
    }

    /// <summary>
    /// Only list-based triggers are reported; other trigger kinds are ignored.
    /// </summary>
    public void HandleTriggerListChange(FlowTriggerInfo trigger, string oldListName)
    {
        if (trigger is ListFlowTriggerInfo)
        {
            RaiseTriggerListChanged(trigger, oldListName);
        }
    }

    public void HandleTriggerListRemove(FlowTriggerInfo trigger)
    {
        if (trigger is ListFlowTriggerInfo)
        {
            RaiseTriggerListRemoved(trigger);
        }
    }

    /// <summary>
    /// Only load-list steps are reported, the step kind that refers to a list.
    /// </summary>
    public void HandleStepListChange(FlowStepInfo step, string oldListName)
    {
        if (step is LoadListFlowStepInfo)
        {
            RaiseStepListChanged(step, oldListName);
        }
    }

    public void HandleStepListRemove(FlowStepInfo step)
    {
        if (step is LoadListFlowStepInfo)
        {
            RaiseStepListRemoved(step);
        }
    }
    #endregion

    #region Private methods
    /// <summary>
    /// Moving keyboard focus to the grid takes it away from the name box, which raises LostFocus
    /// and so commits the rename.
    /// </summary>
    private void OnLayoutGridMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (FlowNameTextBox.IsKeyboardFocused)
        {
            LayoutGrid.Focus();
        }
    }

    private void OnFlowNameTextBoxLostFocus(object sender, RoutedEventArgs e)
    {
        CommitFlowRename();
    }

    /// <summary>
    /// Enter commits at once. Marking the event handled keeps the key from reaching other handlers.
    /// </summary>
    private void OnFlowNameTextBoxKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            CommitFlowRename();
            e.Handled = true;
        }
    }

    /// <summary>
    /// Lets a caller commit a name still being typed, for example before saving. It does nothing
    /// until SetFlow has assigned a flow.
    /// </summary>
    public void CommitPendingChanges()
    {
        if (Flow == null)
        {
            return;
        }

        CommitFlowRename();
    }

    /// <summary>
    /// The text is checked first and only then pushed into Flow through the binding, so a rejected
    /// name never reaches the model.
    /// </summary>
    private void CommitFlowRename()
    {
        this.TryRun(() =>
        {
            var isValid = true;
            var newFlowName = FlowNameTextBox.Text;

            // An empty or whitespace name restores the flow's current name and returns focus so
            // the user can type again.
            if (newFlowName.IsNullOrWhiteSpace())
            {
                FlowNameTextBox.SetCurrentValue(TextBox.TextProperty, Flow.Name);
                FlowNameTextBox.Focus();

                isValid = false;
            }
            else if (!Flows.Where(f => !f.Equals(Flow)).ToList().IsUnique(newFlowName, e => e.Name, StringComparison.OrdinalIgnoreCase))
            {
                // The name must be unique among all other flows, ignoring case: with flows "Main"
                // and "Load", renaming Load to "main" fails. Only the Data type shows an error;
                // the UI type just reverts.
                if (Type == FlowUserControlTypes.Data)
                {
                    MessageBoxHelper.ShowError(this.GetParentOfBaseType<Window>(), ResourcesHelper.GetValue("FlowUserControl_FlowNameMustBeUnique"));
                    FlowNameTextBox.Focus();
                }

                // The text box goes back to the flow's current name, whatever the type.
                FlowNameTextBox.SetCurrentValue(TextBox.TextProperty, Flow.Name);

                isValid = false;
            }

            // A name that differs only in case, such as "Main" to "MAIN", counts as unchanged
            // here, so nothing is pushed and no event is raised.
            if (isValid && !newFlowName.Equals(Flow.Name, StringComparison.OrdinalIgnoreCase))
            {
                // The old name is captured before UpdateSource, because pushing the text
                // overwrites Flow.Name.
                var oldName = Flow.Name;

                // UpdateSource writes the text to Flow.Name at once, so handlers of the rename
                // event already see the new name on the flow.
                FlowNameTextBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
                RaiseFlowNameChanged(oldName, newFlowName);
            }
        });
    }

    /// <summary>
    /// The button lives inside an item template; its parent ListBoxItem's DataContext tells whether
    /// a trigger or a step is being removed.
    /// </summary>
    private void OnRemoveFlowItemButtonClick(object sender, RoutedEventArgs e)
    {
        this.TryRun(() =>
        {
            if (sender is Button removeButton)
            {
                var listBoxItem = removeButton.GetParent<ListBoxItem>();

                if (listBoxItem != null)
                {
                    if (listBoxItem.DataContext is FlowTriggerInfo trigger)
                    {
                        Flow?.Triggers.Remove(trigger);
                        HandleTriggerListRemove(trigger);
                    }
                    else if (listBoxItem.DataContext is FlowStepInfo step)
                    {
                        Flow?.Steps.Remove(step);
                        // Steps are removed from the model first and then the displayed step list
                        // is refreshed, so the removed step disappears before the removal event is
                        // raised.
                        FlowStepListBox.Items.Refresh();
                        HandleStepListRemove(step);
                    }

                    // The automation IDs are renumbered after the list has had a chance to update
                    // its item containers; Loaded priority defers the work until then.
                    Dispatcher.BeginInvoke(new Action(UpdateRemoveFlowItemButtonAutomationIds), System.Windows.Threading.DispatcherPriority.Loaded);
                }
            }
        });
    }

    private void OnRemoveFlowItemButtonLoaded(object sender, RoutedEventArgs e)
    {
        this.TryRun(UpdateRemoveFlowItemButtonAutomationIds);
    }

    private void UpdateRemoveFlowItemButtonAutomationIds()
    {
        UpdateRemoveFlowItemButtonAutomationIds(FlowTriggerListBox, "Flow_Button_RemoveTrigger_");
        UpdateRemoveFlowItemButtonAutomationIds(FlowStepListBox, "Flow_Button_RemoveStep_");
    }

    /// <summary>
    /// Each remove button gets the prefix plus its item index, so the third step's button becomes
    /// "Flow_Button_RemoveStep_2". Items with no generated container are skipped, and ApplyTemplate
    /// ensures the template's ClearButton can be found.
    /// </summary>
    private static void UpdateRemoveFlowItemButtonAutomationIds(ListBox listBox, string automationIdPrefix)
    {
        if (listBox == null)
        {
            return;
        }

        for (var index = 0; index < listBox.Items.Count; index++)
        {
            if (listBox.ItemContainerGenerator.ContainerFromIndex(index) is ListBoxItem listBoxItem)
            {
                listBoxItem.ApplyTemplate();

                if (listBoxItem.Template?.FindName("ClearButton", listBoxItem) is Button removeButton)
                {
                    AutomationProperties.SetAutomationId(removeButton, $"{automationIdPrefix}{index}");
                }
            }
        }
    }

    private void OnShowFlowReferencesClick(object sender, RoutedEventArgs e)
    {
        RaiseShowFlowReferencesClicked();
    }

    private void OnCreateFailureFunctionButtonClick(object sender, RoutedEventArgs e)
    {
        RaiseCreateFailureFunctionClicked();
    }

    /// <summary>
    /// The periodic trigger is always offered. Function and then List triggers are inserted at the
    /// front and Schedule is appended. With list and time element names but no trigger functions,
    /// the order is List, Periodic, Schedule.
    /// </summary>
    private void SetSelectableFlowTriggers()
    {
        var flowTriggerInfos = new List<FlowTriggerInfo> { new PeriodicFlowTriggerInfo() };

        if (TriggerFunctionNames != null && TriggerFunctionNames.Count > 0)
        {
            flowTriggerInfos.Insert(0, new FunctionFlowTriggerInfo());
        }

        if (ListNames != null && ListNames.Count > 0)
        {
            flowTriggerInfos.Insert(0, new ListFlowTriggerInfo());
        }

        if (TimeElementNames != null && TimeElementNames.Count > 0)
        {
            flowTriggerInfos.Add(new ScheduleFlowTriggerInfo());
        }

        SelectableFlowTriggerListBox.ItemsSource = flowTriggerInfos;
    }

    /// <summary>
    /// Unlike triggers, this list can be empty. With both kinds of names it is LoadList, then
    /// RunFunction, because LoadList is inserted in front last.
    /// </summary>
    private void SetSelectableFlowSteps()
    {
        var flowStepInfos = new List<FlowStepInfo>();

        if (ExecuteFunctionNames != null && ExecuteFunctionNames.Count > 0)
        {
            flowStepInfos.Insert(0, new RunFunctionFlowStepInfo());
        }

        if (ReloadableListNames != null && ReloadableListNames.Count > 0)
        {
            flowStepInfos.Insert(0, new LoadListFlowStepInfo());
        }

        // Type is read when SetData runs, so it must already be Data for the output-to-list step
        // to be offered.
        if (Type == FlowUserControlTypes.Data)
        {
            if (OutputListNames != null && OutputListNames.Count > 0)
            {
                flowStepInfos.Add(new OutputToListFlowStepInfo());
            }
        }

        SelectableFlowStepListBox.ItemsSource = flowStepInfos;
    }
    #endregion
}
