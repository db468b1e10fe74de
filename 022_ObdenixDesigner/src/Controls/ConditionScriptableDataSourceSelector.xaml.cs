/*
 * Lets a condition value be typed in or picked from a data source through the embedded
 * DataSourceSelectorPopup. Dependency properties carry the value, its type and the input type,
 * while the allowed-type, ignore-datasources, row-index and external-source settings are pushed on
 * to the popup. Closing the popup with UpdateValues copies its value and type back; changing
 * InputType switches between the text box and the check box and can reset the value. Both
 * constructors hook in the format and parse handlers that turn popup selections into binding text
 * and back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for ConditionScriptableDataSourceSelector.xaml
/// </summary>
public partial class ConditionScriptableDataSourceSelector : UserControl
{
    /// <summary>
    /// Leaves the popup's template-designer and row-index settings at their own defaults.
    /// </summary>
    public ConditionScriptableDataSourceSelector()
    {
        InitializeComponent();
        DataSourceSelectorPopup.ValueTemplateFormatHandler = ValueTemplateFormatHandler;
        DataSourceSelectorPopup.DataBindingTemplateParserHandler = DataBindingTemplateParser;
    }

    public ConditionScriptableDataSourceSelector(bool ignoreTemplateDesignerActivity)
    {
        InitializeComponent();
        DataSourceSelectorPopup.IgnoreTemplateDesignerActivity = ignoreTemplateDesignerActivity;
        DataSourceSelectorPopup.ValueTemplateFormatHandler = ValueTemplateFormatHandler;
        DataSourceSelectorPopup.DataBindingTemplateParserHandler = DataBindingTemplateParser;
        // Row-index use is copied once from the popup's TemplateDesignerActive, read after the
        // ignore flag has been set.
        DataSourceSelectorPopup.EnableUseRowIndex = DataSourceSelectorPopup.TemplateDesignerActive;
    }

    #region Dependency properties

    /// <summary>
    /// Text of the condition; written by the popup on close, by LoadInputType and by the clear
    /// button.
    /// </summary>
    public static readonly DependencyProperty ConditionValueProperty = DependencyProperty.Register(
        nameof(ConditionValue),
        typeof(string),
        typeof(ConditionScriptableDataSourceSelector),
        new PropertyMetadata(null, OnValueChanged)
    );

    public string ConditionValue
    {
        get { return (string)GetValue(ConditionValueProperty); }
        set { SetValue(ConditionValueProperty, value); }
    }

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as ConditionScriptableDataSourceSelector)?.OnValueChanged(
            e.OldValue as string,
            e.NewValue as string
        );
    }

    private void OnValueChanged(string oldValue, string newValue)
    {
    }

    /// <summary>
    /// Type reported by the popup along with the last selected value.
    /// </summary>
    public static readonly DependencyProperty ConditionValueTypeProperty = DependencyProperty.Register(
        nameof(ConditionValueType),
        typeof(DataElementInfoTypes?),
        typeof(ConditionScriptableDataSourceSelector),
        new PropertyMetadata(null, OnValueTypeChanged)
    );

    public DataElementInfoTypes? ConditionValueType
    {
        get { return (DataElementInfoTypes?)GetValue(ConditionValueTypeProperty); }
        set { SetValue(ConditionValueTypeProperty, value); }
    }

    private static void OnValueTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as ConditionScriptableDataSourceSelector)?.OnValueTypeChanged(
            e.OldValue as DataElementInfoTypes?,
            e.NewValue as DataElementInfoTypes?
        );
    }

    private void OnValueTypeChanged(DataElementInfoTypes? oldValue, DataElementInfoTypes? newValue)
    {
    }

    /// <summary>
    /// Decides which input is shown; each change runs LoadInputType, which can overwrite
    /// ConditionValue.
    /// </summary>
    public static readonly DependencyProperty InputTypeProperty = DependencyProperty.Register(
        nameof(InputType),
        typeof(DataElementInfoTypes?),
        typeof(ConditionScriptableDataSourceSelector),
        new PropertyMetadata(null, OnInputTypeChanged)
    );

    public DataElementInfoTypes? InputType
    {
        get { return (DataElementInfoTypes?)GetValue(InputTypeProperty); }
        set { SetValue(InputTypeProperty, value); }
    }

    private static void OnInputTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
    {
        (d as ConditionScriptableDataSourceSelector)?.OnInputTypeChanged(
            args.OldValue as DataElementInfoTypes?,
            args.NewValue as DataElementInfoTypes?
        );
    }

    private void OnInputTypeChanged(DataElementInfoTypes? oldValue, DataElementInfoTypes? newValue)
    {
        LoadInputType();
    }

    /// <summary>
    /// Passed to the popup together with IgnoreDatasources, so a change to either re-applies both.
    /// </summary>
    public static readonly DependencyProperty AllowedTypeProperty = DependencyProperty.Register(
        nameof(AllowedType),
        typeof(string),
        typeof(ConditionScriptableDataSourceSelector),
        new PropertyMetadata(null, OnAllowedTypePropertyChanged)
    );

    public string AllowedType
    {
        get { return (string)GetValue(AllowedTypeProperty); }
        set { SetValue(AllowedTypeProperty, value); }
    }

    private static void OnAllowedTypePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as ConditionScriptableDataSourceSelector)?.OnAllowedTypeChanged(
            e.OldValue as string,
            e.NewValue as string
        );
    }

    private void OnAllowedTypeChanged(string oldValue, string newValue)
    {
        // The named popup field is null until InitializeComponent assigns it; a change arriving
        // earlier is dropped rather than forwarded.
        if (DataSourceSelectorPopup != null)
        {
            DataSourceSelectorPopup.SetAllowedType(newValue, IgnoreDatasources);
        }
    }

    public static readonly DependencyProperty IgnoreDatasourcesProperty = DependencyProperty.Register(
        nameof(IgnoreDatasources),
        typeof(bool),
        typeof(ConditionScriptableDataSourceSelector),
        new PropertyMetadata(false, OnIgnoreDatasourcesPropertyChanged)
    );

    public bool IgnoreDatasources
    {
        get { return (bool)GetValue(IgnoreDatasourcesProperty); }
        set { SetValue(IgnoreDatasourcesProperty, value); }
    }

    private static void OnIgnoreDatasourcesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as ConditionScriptableDataSourceSelector)?.OnIgnoreDatasourcesChanged(
            (bool)e.OldValue,
            (bool)e.NewValue
        );
    }

    /// <summary>
    /// Re-sends the current AllowedType with the new flag.
    /// </summary>
    private void OnIgnoreDatasourcesChanged(bool oldValue, bool newValue)
    {
        if (DataSourceSelectorPopup != null)
        {
            DataSourceSelectorPopup.SetAllowedType(AllowedType, newValue);
        }
    }

    /// <summary>
    /// Forwarded to the popup on each change, which needs the popup field already assigned.
    /// </summary>
    public static readonly DependencyProperty ForceUseRowIndexDataSourceNameProperty = DependencyProperty.Register(
        nameof(ForceUseRowIndexDataSourceName),
        typeof(string),
        typeof(ConditionScriptableDataSourceSelector),
        new PropertyMetadata(
            null,
            OnForceUseRowIndexDataSourceNameChanged
        )
    );

    public string ForceUseRowIndexDataSourceName
    {
        get { return (string)GetValue(ForceUseRowIndexDataSourceNameProperty); }
        set { SetValue(ForceUseRowIndexDataSourceNameProperty, value); }
    }

    private static void OnForceUseRowIndexDataSourceNameChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e
    )
    {
        (d as ConditionScriptableDataSourceSelector)?.OnForceUseRowIndexDataSourceNameChanged(
            e.OldValue as string,
            e.NewValue as string
        );
    }

    private void OnForceUseRowIndexDataSourceNameChanged(string oldValue, string newValue)
    {
        DataSourceSelectorPopup.ForceUseRowIndexDataSourceName = newValue;
    }

    /// <summary>
    /// Write-only pass-through to the popup, with no backing dependency property.
    /// </summary>
    public bool EnableUseRowIndex
    {
        set { DataSourceSelectorPopup.EnableUseRowIndex = value; }
    }

    /// <summary>
    /// Forwarded to the popup in the same way as the row-index source name.
    /// </summary>
    public static readonly DependencyProperty ExternalDataSourceProperty = DependencyProperty.Register(
        nameof(ExternalDataSource),
        typeof(DataElementInfo),
        typeof(ConditionScriptableDataSourceSelector),
        new PropertyMetadata(null, OnExternalDataSourceChanged)
    );

    public DataElementInfo ExternalDataSource
    {
        get { return (DataElementInfo)GetValue(ExternalDataSourceProperty); }
        set { SetValue(ExternalDataSourceProperty, value); }
    }

    private static void OnExternalDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as ConditionScriptableDataSourceSelector)?.OnExternalDataSourceChanged(
            e.OldValue as DataElementInfo,
            e.NewValue as DataElementInfo
        );
    }

    private void OnExternalDataSourceChanged(DataElementInfo oldValue, DataElementInfo newValue)
    {
        DataSourceSelectorPopup.ExternalDataSource = newValue;
    }

    #endregion

    /// <summary>
    /// Ignores the data source and row index; column Price becomes the text {Price}.
    /// </summary>
    public string ValueTemplateFormatHandler(string dataSourceName, int rowIndex, string columnName)
    {
        return $"{{{columnName}}}";
    }

    /// <summary>
    /// Reverses the format handler: the binding's Path comes back as the first item, -1 as the row
    /// index and ElementName as the third.
    /// </summary>
    private Tuple<string, int, string> DataBindingTemplateParser(string value)
    {
        var binding = DesignerBinding.Parse(value, true);
        return new Tuple<string, int, string>(binding.Path, -1, binding.ElementName);
    }

    /// <summary>
    /// Blocks typed text containing any character outside 0-9, so a keystroke of 7 passes while a
    /// minus sign or a decimal point is rejected.
    /// </summary>
    private void TxtSourceRow_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        var reg = new System.Text.RegularExpressions.Regex("[^0-9]");
        e.Handled = reg.IsMatch(e.Text);
    }

    /// <summary>
    /// False until LoadInputType first runs; it lets the first load keep the existing value while
    /// later input-type changes reset it.
    /// </summary>
    private bool loadInputTypeInit;

    private void LoadInputType()
    {
        // A Boolean input shows only the check box; every other type, null included, shows only
        // the text box.
        if (InputType is DataElementInfoTypes.Boolean)
        {
            InputTextBox.Visibility = Visibility.Collapsed;
            InputCheckBox.Visibility = Visibility.Visible;
        }
        else
        {
            InputTextBox.Visibility = Visibility.Visible;
            InputCheckBox.Visibility = Visibility.Collapsed;
        }

        // Traced: a first load as Boolean keeps a value of True but turns an empty value into
        // False; a later switch to Boolean always sets False, and a later switch to any other type
        // clears the value to an empty string.
        if (InputType is DataElementInfoTypes.Boolean
            && (loadInputTypeInit || string.IsNullOrWhiteSpace(ConditionValue)))
        {
            ConditionValue = "False";
        }
        else if (loadInputTypeInit)
        {
            ConditionValue = string.Empty;
        }

        loadInputTypeInit = true;
    }

    private void DataSourceSelectorPopup_DataSourceSelectorPopupOpened(object sender, RoutedEventArgs e)
    {
        // With nothing to choose from, a message is shown and the toggle is unchecked so it no
        // longer shows as pressed.
        if (DataSourceSelectorPopup.DataSourceList.Count == 0)
        {
            Helpers.MessageBoxHelper.Show(
                ConditionalFormattingDialog.Current,
                ResourcesHelper.GetValue("_General_ThereAreNoDataSourcesToSelect")
            );
            DataSourceSelectionToggleButton.IsChecked = false;
            return;
        }
    }

    private void DataSourceSelectorPopup_DataSourceSelectorPopupClosed(
        object sender,
        DataSourceSelectorPopupClosedEventArgs e
    )
    {
        // Without UpdateValues the current value and type stay as they were; the toggle is
        // unchecked in both cases.
        if (e.UpdateValues)
        {
            ConditionValue = DataSourceSelectorPopup.Value;
            ConditionValueType = DataSourceSelectorPopup.ValueType;
        }

        DataSourceSelectionToggleButton.IsChecked = false;
    }

    private void DataSourceSelectionToggleButton_Click(object sender, RoutedEventArgs e)
    {
        // Only checking opens the popup; unchecking does not close it here, and the close handler
        // resets the toggle.
        if (DataSourceSelectionToggleButton.IsChecked == true)
        {
            DataSourceSelectorPopup.DataSourceSelectionPopup.IsOpen = true;
        }
    }

    private void OnClearValueButtonClick(object sender, RoutedEventArgs e)
    {
        // Clears to null, unlike LoadInputType, which resets to an empty string or False.
        ConditionValue = null;
    }

    private void OnConditionScriptableDataSourceSelectorKeyDown(object sender, KeyEventArgs e)
    {
        // Marking Enter handled stops its KeyDown event from travelling further along its route.
        if (e.Key == Key.Enter)
        {
            e.Handled = true;
        }
    }
}
