/*
 * Edits a condition value either by typing it or by picking a data source from
 * DataSourceSelectorPopup. The popup's closing writes the picked value and type back into
 * ConditionValue and ConditionValueType. Most dependency properties do nothing locally; their
 * change callbacks forward the new value into the popup. InputType switches between text-box and
 * check-box input and resets the value. Each ConditionValue change decides whether the
 * open-data-source-dialog button is shown. Automation ids for the inner controls are derived from
 * one prefix and reapplied on initialization, on Loaded and whenever the prefix changes.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;

namespace Obdenix.Designer.Controls;

public partial class ConditionDataSourceSelector
{
    /// <summary>
    /// Holds the edited value; its change callback re-evaluates OpenDataSourceDialogButton
    /// visibility, so every assignment, including those made by the popup or by clearing, updates
    /// that button.
    /// </summary>
    public static readonly DependencyProperty ConditionValueProperty =
        DependencyProperty.Register(nameof(ConditionValue), typeof(string), typeof(ConditionDataSourceSelector), new PropertyMetadata(null, OnValueChanged));

    public static readonly DependencyProperty ConditionValueTypeProperty =
        DependencyProperty.Register(nameof(ConditionValueType), typeof(DataElementInfoTypes?), typeof(ConditionDataSourceSelector), new PropertyMetadata(null, OnValueTypeChanged));

    /// <summary>
    /// Selects the input mode: Boolean shows the check box and any other value, including null,
    /// shows the text box; see LoadInputType for how the stored value is reset.
    /// </summary>
    public static readonly DependencyProperty InputTypeProperty =
        DependencyProperty.Register(nameof(InputType), typeof(DataElementInfoTypes?), typeof(ConditionDataSourceSelector), new PropertyMetadata(null, OnInputTypeChanged));

    /// <summary>
    /// AllowedType and IgnoreDatasources reach the popup through the single call
    /// SetAllowedType(allowedType, ignore), so a change to either one resends the other's current
    /// value with it.
    /// </summary>
    public static readonly DependencyProperty AllowedTypeProperty =
        DependencyProperty.Register(nameof(AllowedType), typeof(string), typeof(ConditionDataSourceSelector), new PropertyMetadata(null, OnAllowedTypePropertyChanged));

    public static readonly DependencyProperty IgnoreDatasourcesProperty =
        DependencyProperty.Register(nameof(IgnoreDatasources), typeof(bool), typeof(ConditionDataSourceSelector), new PropertyMetadata(false, OnIgnoreDatasourcesPropertyChanged));

    /// <summary>
    /// This property and the next several are mirrored into DataSourceSelectorPopup by their
    /// callbacks; the popup keeps the working copy and this control stores the bound value.
    /// </summary>
    public static readonly DependencyProperty ForceUseRowIndexDataSourceNameProperty =
        DependencyProperty.Register(nameof(ForceUseRowIndexDataSourceName), typeof(string), typeof(ConditionDataSourceSelector), new PropertyMetadata(null, OnForceUseRowIndexDataSourceNameChanged));

    public static readonly DependencyProperty DefaultDataSourceNameProperty =
        DependencyProperty.Register(nameof(DefaultDataSourceName), typeof(string), typeof(ConditionDataSourceSelector), new PropertyMetadata(null, OnDefaultDataSourceNameChanged));

    public static readonly DependencyProperty EnableUseRowIndexProperty =
        DependencyProperty.Register(nameof(EnableUseRowIndex), typeof(bool), typeof(ConditionDataSourceSelector), new PropertyMetadata(false, OnEnableUseRowIndexChanged));

    /// <summary>
    /// Has no change callback, so setting it only stores the value on this control and sends
    /// nothing to the popup.
    /// </summary>
    public static readonly DependencyProperty EnableQueryParametersProperty =
        DependencyProperty.Register(nameof(EnableQueryParameters), typeof(bool), typeof(ConditionDataSourceSelector), new PropertyMetadata(false));

    public static readonly DependencyProperty IsRowIndexSelectedByDefaultProperty =
        DependencyProperty.Register(nameof(IsRowIndexSelectedByDefault), typeof(bool), typeof(ConditionDataSourceSelector), new PropertyMetadata(false, OnIsRowIndexSelectedByDefaultChanged));

    public static readonly DependencyProperty ExternalDataSourceProperty =
        DependencyProperty.Register(nameof(ExternalDataSource), typeof(DataElementInfo), typeof(ConditionDataSourceSelector), new PropertyMetadata(null, OnExternalDataSourceChanged));

    /// <summary>
    /// Defaults to an empty string, which makes ApplyAutomationIds fall back to the control's own
    /// AutomationId or its type name.
    /// </summary>
    public static readonly DependencyProperty AutomationIdPrefixProperty =
        DependencyProperty.Register(nameof(AutomationIdPrefix), typeof(string), typeof(ConditionDataSourceSelector),
            new PropertyMetadata(string.Empty, OnAutomationIdPrefixChanged));

    public string ConditionValue
    {
        get
        {
            return (string)GetValue(ConditionValueProperty);
        }

        set
        {
            SetValue(ConditionValueProperty, value);
        }
    }


    /// <summary>
    /// Each static callback casts the sender back to this control and calls an instance overload
    /// with the typed old and new values.
    /// </summary>
    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as ConditionDataSourceSelector)!.OnValueChanged((string)e.OldValue, (string)e.NewValue);
    }

    // ReSharper disable once UnusedParameter.Local
    private void OnValueChanged(string oldValue, string newValue)
    {
        UpdateOpenDataSourceDialogButtonVisibility();
    }

    public DataElementInfoTypes? ConditionValueType
    {
        get
        {
            return (DataElementInfoTypes?)GetValue(ConditionValueTypeProperty);
        }

        set
        {
            SetValue(ConditionValueTypeProperty, value);
        }
    }

    private static void OnValueTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as ConditionDataSourceSelector)!.OnValueTypeChanged((DataElementInfoTypes?)e.OldValue, (DataElementInfoTypes?)e.NewValue);
    }

    // ReSharper disable once UnusedParameter.Local
    private void OnValueTypeChanged(DataElementInfoTypes? oldValue, DataElementInfoTypes? newValue)
    {
    }

    public DataElementInfoTypes? InputType
    {
        get
        {
            return (DataElementInfoTypes?)GetValue(InputTypeProperty);
        }

        set
        {
            SetValue(InputTypeProperty, value);
        }
    }

    private static void OnInputTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
    {
        (d as ConditionDataSourceSelector)!.OnInputTypeChanged((DataElementInfoTypes?)args.OldValue,
                        (DataElementInfoTypes?)args.NewValue);
    }

    // ReSharper disable once UnusedParameter.Local
    private void OnInputTypeChanged(DataElementInfoTypes? oldValue, DataElementInfoTypes? newValue)
    {
        // Runs only when InputType actually changes, because dependency property callbacks do not
        // fire when a property is set to the value it already holds.
        LoadInputType();
    }
    public string AllowedType
    {
        get
        {
            return (string)GetValue(AllowedTypeProperty);
        }

        set
        {
            SetValue(AllowedTypeProperty, value);
        }
    }

    private static void OnAllowedTypePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as ConditionDataSourceSelector)!.OnAllowedTypeChanged((string)e.OldValue, (string)e.NewValue);
    }

    // ReSharper disable once UnusedParameter.Local
    private void OnAllowedTypeChanged(string oldValue, string newValue)
    {
        // The popup field can still be unset when this callback runs, and in that case the new
        // type is not sent.
        if (DataSourceSelectorPopup != null) DataSourceSelectorPopup.SetAllowedType(newValue, IgnoreDatasources);
    }

    public bool IgnoreDatasources
    {
        get
        {
            return (bool)GetValue(IgnoreDatasourcesProperty);
        }

        set
        {
            SetValue(IgnoreDatasourcesProperty, value);
        }
    }

    private static void OnIgnoreDatasourcesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as ConditionDataSourceSelector)!.OnIgnoreDatasourcesChanged((bool)e.OldValue, (bool)e.NewValue);
    }

    private void OnIgnoreDatasourcesChanged(bool oldValue, bool newValue)
    {
        if (DataSourceSelectorPopup != null) DataSourceSelectorPopup.SetAllowedType(AllowedType, newValue);
    }

    public string ForceUseRowIndexDataSourceName
    {
        get
        {
            return (string)GetValue(ForceUseRowIndexDataSourceNameProperty);
        }

        set
        {
            SetValue(ForceUseRowIndexDataSourceNameProperty, value);
        }
    }

    private static void OnForceUseRowIndexDataSourceNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as ConditionDataSourceSelector)!.OnForceUseRowIndexDataSourceNameChanged((string)e.OldValue, (string)e.NewValue);
    }

    private void OnForceUseRowIndexDataSourceNameChanged(string oldValue, string newValue)
    {
        DataSourceSelectorPopup.ForceUseRowIndexDataSourceName = newValue;
    }


    public string DefaultDataSourceName
    {
        get
        {
            return (string)GetValue(DefaultDataSourceNameProperty);
        }

        set
        {
            SetValue(DefaultDataSourceNameProperty, value);
        }
    }

    private static void OnDefaultDataSourceNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as ConditionDataSourceSelector)!.OnDefaultDataSourceNameChanged((string)e.OldValue, (string)e.NewValue);
    }

    private void OnDefaultDataSourceNameChanged(string oldValue, string newValue)
    {
        DataSourceSelectorPopup.DefaultDataSourceName = newValue;
    }

    public bool EnableUseRowIndex
    {
        get
        {
            return (bool)GetValue(EnableUseRowIndexProperty);
        }

        set
        {
            SetValue(EnableUseRowIndexProperty, value);
        }
    }

    private static void OnEnableUseRowIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The pattern match skips forwarding when the sender is not this control type.
        if (d is ConditionDataSourceSelector conditionDataSourceSelector)
            conditionDataSourceSelector.DataSourceSelectorPopup.EnableUseRowIndex = (bool)e.NewValue;
    }

    public bool EnableQueryParameters
    {
        get
        {
            return (bool)GetValue(EnableQueryParametersProperty);
        }

        set
        {
            SetValue(EnableQueryParametersProperty, value);
        }
    }
    public bool IsRowIndexSelectedByDefault
    {
        get
        {
            return (bool)GetValue(IsRowIndexSelectedByDefaultProperty);
        }

        set
        {
            SetValue(IsRowIndexSelectedByDefaultProperty, value);
        }
    }

    private static void OnIsRowIndexSelectedByDefaultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ConditionDataSourceSelector conditionDataSourceSelector)
            conditionDataSourceSelector.DataSourceSelectorPopup.IsRowIndexSelectedByDefault = (bool)e.NewValue;
    }

    public DataElementInfo ExternalDataSource
    {
        get
        {
            return (DataElementInfo)GetValue(ExternalDataSourceProperty);
        }

        set
        {
            SetValue(ExternalDataSourceProperty, value);
        }
    }

    private static void OnExternalDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as ConditionDataSourceSelector)!.OnExternalDataSourceChanged((DataElementInfo)e.OldValue, (DataElementInfo)e.NewValue);
    }

    private void OnExternalDataSourceChanged(DataElementInfo oldValue, DataElementInfo newValue)
    {
        DataSourceSelectorPopup.ExternalDataSource = newValue;
    }

    public string AutomationIdPrefix
    {
        get
        {
            return (string)GetValue(AutomationIdPrefixProperty);
        }

        set
        {
            SetValue(AutomationIdPrefixProperty, value);
        }
    }

    private static void OnAutomationIdPrefixChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ConditionDataSourceSelector selector)
        {
            selector.ApplyAutomationIds();
        }
    }

    /// <summary>
    /// Write-only pass-through: the flag is stored only on the popup, not on this control.
    /// </summary>
    public bool IgnoreTemplateDesignerActivity
    {
        set { DataSourceSelectorPopup.IgnoreTemplateDesignerActivity = value; }
    }

    /// <summary>
    /// Hooks the popup to this control's two template handlers so that a picked column becomes text
    /// in ConditionValue and a stored value can be parsed back into a selection.
    /// </summary>
    public ConditionDataSourceSelector()
    {
        InitializeComponent();
        Loaded += OnConditionDataSourceSelectorLoaded;

        DataSourceSelectorPopup.ValueTemplateFormatHandler = ValueTemplateFormatHandler;
        DataSourceSelectorPopup.DataBindingTemplateParserHandler = DataBindingTemplateParser;
    }

    /// <summary>
    /// Same as the parameterless constructor, except that the popup's
    /// IgnoreTemplateDesignerActivity flag is set before the template handlers are attached.
    /// </summary>
    public ConditionDataSourceSelector(bool ignoreTemplateDesignerActivity)
    {
        InitializeComponent();
        Loaded += OnConditionDataSourceSelectorLoaded;

        DataSourceSelectorPopup.IgnoreTemplateDesignerActivity = ignoreTemplateDesignerActivity;
        DataSourceSelectorPopup.ValueTemplateFormatHandler = ValueTemplateFormatHandler;
        DataSourceSelectorPopup.DataBindingTemplateParserHandler = DataBindingTemplateParser;
    }

    private void OnConditionDataSourceSelectorLoaded(object sender, RoutedEventArgs e)
    {
        ApplyAutomationIds();
    }

    /// <summary>
    /// Uses only the column name: column "Price" from any data source and row yields "{Price}".
    /// </summary>
    public string ValueTemplateFormatHandler(string dataSourceName, int rowIndex, string columnName)
    {
        return $"{{{columnName}}}";
    }

    /// <summary>
    /// Wraps the parameter name in braces and tildes, so "CustomerId" becomes "~{CustomerId}~", and
    /// takes the value type from InputType; a null, empty or whitespace name leaves both properties
    /// unchanged.
    /// </summary>
    public void SetQueryParameter(string name)
    {
        if (name.IsNotNullOrWhiteSpace())
        {
            ConditionValue = $"~{{{name}}}~";
            ConditionValueType = InputType;
        }
    }

    /// <summary>
    /// Converts a stored value into the popup's (path, row, element) triple, always reporting row
    /// -1 because a DesignerBinding string carries no row index here.
    /// </summary>
    private Tuple<string, int, string> DataBindingTemplateParser(string value)
    {
        var binding = DesignerBinding.Parse(value, true);
        return new Tuple<string, int, string>(binding.Path, -1, binding.ElementName);
    }

    private void TxtSourceRow_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // Marks the input handled whenever it contains any character outside 0-9, so "12" is
        // accepted and "1a" is rejected as a whole.
        var reg = new System.Text.RegularExpressions.Regex("[^0-9]");
        e.Handled = reg.IsMatch(e.Text);
    }

    /// <summary>
    /// Stays false until the first LoadInputType call, so the initial load keeps an existing value
    /// and only later type switches reset it.
    /// </summary>
    private bool loadInputTypeInit = false;
    private void LoadInputType()
    {
        if (InputType == DataElementInfoTypes.Boolean)
        {
            InputTextBox.Visibility = Visibility.Collapsed;
            InputCheckBox.Visibility = Visibility.Visible;
        }
        else
        {
            InputTextBox.Visibility = Visibility.Visible;
            InputCheckBox.Visibility = Visibility.Collapsed;
        }

        // Trace: on the first call, Boolean with "True" keeps "True" and Boolean with an empty
        // value gets "False". On later calls, Boolean always becomes "False" and any other type
        // clears the value to an empty string.
        if (InputType == DataElementInfoTypes.Boolean)
        {
            if (loadInputTypeInit || ConditionValue.IsNullOrWhiteSpace()) ConditionValue = "False";
        }
        else if (loadInputTypeInit)
        {
            ConditionValue = string.Empty;
        }
        loadInputTypeInit = true;
    }

    private void DataSourceSelectorPopup_DataSourceSelectorPopupOpened(object sender, RoutedEventArgs e)
    {
        // When there are no data sources, shows a message instead and unchecks the toggle so the
        // button does not stay pressed.
        if (DataSourceSelectorPopup.DataSourceList.Count == 0)
        {
            MessageBoxHelper.Show(ConditionalFormattingDialog.Current, ResourcesHelper.GetValue("_General_ThereAreNoDataSourcesToSelect"));
            DataSourceSelectionToggleButton.IsChecked = false;
        }
    }

    private void DataSourceSelectorPopup_DataSourceSelectorPopupClosed(object sender, DataSourceSelectorPopupClosedEventArgs e)
    {
        // The value and type are copied only when the event asks for it; otherwise the current
        // ConditionValue is left as it was.
        if (e.UpdateValues)
        {
            ConditionValue = DataSourceSelectorPopup.Value;
            ConditionValueType = DataSourceSelectorPopup.ValueType;
        }

        // Unchecked on every close so the next click checks it again and reopens the popup.
        DataSourceSelectionToggleButton.IsChecked = false;
    }

    private void DataSourceSelectionToggleButton_Click(object sender, RoutedEventArgs e)
    {
        // By the time Click is raised the toggle has already flipped its IsChecked state, so only
        // the transition to checked opens the popup; closing is handled by the popup's Closed
        // event.
        if (DataSourceSelectionToggleButton.IsChecked == true)
        {
            DataSourceSelectorPopup.DataSourceSelectionPopup.IsOpen = true;
        }
    }

    private void OnQueryParametersSplitButtonClick(object sender, RoutedEventArgs e)
    {
        // Opens the split button's menu on a click, provided the sender is a PbSplitButton whose
        // Menu is set.
        if (sender is PbSplitButton { Menu: not null } splitButton)
        {
            splitButton.Menu.IsOpen = true;
        }
    }

    private void OnOpenDataSourceDialogButtonClick(object sender, RoutedEventArgs e)
    {
        // Runs through the owning window's dispatcher helper and passes the current
        // ConditionValue, which this button's visibility rule requires to parse as a
        // DesignerBinding.
        Window.GetWindow(this).TryRunWithDispatcher(() =>
        {
            MainWindow.OpenDataSourceDialogForBinding(ConditionValue);
        });
    }

    private void OnClearValueButtonClick(object sender, RoutedEventArgs e)
    {
        ConditionValue = null;
    }

    private void OnConditionDataSourceSelectorKeyDown(object sender, KeyEventArgs e)
    {
        // Marking Enter as handled stops this key event from reaching handlers further up the
        // element tree.
        if (e.Key == Key.Enter) e.Handled = true;
    }

    private void UpdateOpenDataSourceDialogButtonVisibility()
    {
        if (OpenDataSourceDialogButton != null)
        {
            // The button is shown only when ConditionValue parses as a DesignerBinding; any other
            // text hides it.
            OpenDataSourceDialogButton.Visibility = DesignerBinding.TryParse(ConditionValue, out _) ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        // Automation ids are first applied here, then again on Loaded, so ids stay current if
        // AutomationIdPrefix or the control's own AutomationId is set after initialization.
        ApplyAutomationIds();
    }

    private void ApplyAutomationIds()
    {
        // Returns early if the named inner controls are not connected yet; a later Loaded event or
        // prefix change applies the ids.
        if (InputTextBox == null)
        {
            return;
        }

        // Prefix order: an explicit AutomationIdPrefix, then this control's AutomationId, then the
        // type name. With no prefix and AutomationId "Cond1", the text box gets "Cond1_Input";
        // with neither set, it gets "ConditionDataSourceSelector_Input".
        var prefix = !string.IsNullOrEmpty(AutomationIdPrefix)
            ? AutomationIdPrefix
            : (!string.IsNullOrEmpty(AutomationProperties.GetAutomationId(this))
                ? AutomationProperties.GetAutomationId(this)
                : GetType().Name);

        AutomationProperties.SetAutomationId(InputTextBox, prefix + "_Input");
        AutomationProperties.SetAutomationId(InputCheckBox, prefix + "_CheckInput");
        AutomationProperties.SetAutomationId(DataSourceSelectionToggleButton, prefix + "_ToggleDS");
        AutomationProperties.SetAutomationId(QueryParametersButton, prefix + "_SplitQuery");
        AutomationProperties.SetAutomationId(OpenDataSourceDialogButton, prefix + "_OpenDS");
        AutomationProperties.SetAutomationId(ClearValueButton, prefix + "_Clear");
    }
}
