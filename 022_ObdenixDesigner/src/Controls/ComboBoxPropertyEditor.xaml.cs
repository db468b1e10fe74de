/*
 * Edits a string property either by picking from a drop-down filled with one column of a list data
 * element, or by typing into a text box that has a delete button. The column comes from the
 * binding stored in the bounded object's property named SourcePropertyName, which
 * ShowInputComboBox reads by reflection before deciding which input to show, sometimes rewriting
 * Value on the way. Loading, property changes on the bounded object, the delete button and the
 * data source popup all route into ShowInputComboBox or ShowInputTextBlock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using Obdenix.Common.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Core;
using Obdenix.Designer.Helpers;
using ObjectContext = Obdenix.Runtime.ObjectContext;

namespace Obdenix.Designer.Controls
{
    public partial class ComboBoxPropertyEditor : StringPropertyEditor
    {
        /// <summary>
        /// Raised while ShowInputComboBox assigns items and selection, so
        /// OnInputComboBoxSelectionChanged ignores those events and only user picks update Value.
        /// </summary>
        private bool _initializing;
        public string SourcePropertyName { get; set; }

        public ComboBoxPropertyEditor()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A null Value keeps the layout from the XAML; a value wrapped in braces is treated as
            // a binding expression and shown as text, and anything else gets the drop-down.
            if (Value != null)
            {
                if (Value.StartsWith("{") && Value.EndsWith("}"))
                {
                    ShowInputTextBlock();
                }
                else
                {
                    ShowInputComboBox(Value);
                }
            }

            // Subscribed on load and removed on unload, so the editor follows the bounded object
            // only while it is in the visual tree.
            if (BoundedObject is InfoObject info)
            {
                info.PropertyChanged += OnBoundedObjectPropertyChanged;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (BoundedObject is InfoObject info)
            {
                info.PropertyChanged -= OnBoundedObjectPropertyChanged;
            }
        }

        private void OnBoundedObjectPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes are ignored while a data source refresh is running, except during the step
            // flagged as setting the value back.
            if (ObjectContext.Get("RefreshingDataSourceValue", false) && !ObjectContext.Get("RefreshingDataSourceValueSettingValueBack", false))
            {
                return;
            }

            // A new source binding changes the available choices, so the drop-down is rebuilt; a
            // non-blank SelectedValue is shown as text, and a blank one reopens the list.
            if (e.PropertyName == SourcePropertyName)
            {
                ShowInputComboBox(Value);
            }
            else if (e.PropertyName == "SelectedValue")
            {
                if (Value.IsNotNullOrWhiteSpace())
                {
                    ShowInputTextBlock();
                }
                else
                {
                    ShowInputComboBox(Value);
                }
            }
        }

        private void OnInputComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_initializing)
            {
                Value = InputComboBox.SelectedValue?.ToString() ?? string.Empty;
            }
        }

        private void OnDeleteButtonClick(object sender, RoutedEventArgs e)
        {
            // Clearing and rebuilding means that, when the source column has items, the first one
            // is selected and written back as the new Value.
            Window.GetWindow(this).TryRunWithDispatcher(() =>
            {
                Value = string.Empty;
                ShowInputComboBox(Value);
            });
        }

        private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() => DataSourceSelectorPopup.TogglePopup((ControlInfo)BoundedObject, EditorPropertyName));
        }

        private void OnOpenDataSourceDialogButtonClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).TryRunWithDispatcher(() => MainWindow.OpenDataSourceDialogForBinding(Value));
        }

        private void DataSourceSelectorPopup_DataSourceSelectorPopupClosed(object sender, DataSourceSelectorPopupClosedEventArgs e)
        {
            // A popup closed without values to apply leaves the current input as it is.
            if (e.UpdateValues)
            {
                ShowInputTextBlock();
            }
        }

        private void ShowInputComboBox(string value)
        {
            IEnumerable<string> values = null;
            DataElementInfoTypes? boundedElementType = null;
            string dataType = string.Empty;

            // Finds the attribute's DataType and, when the source value parses as a binding with a
            // Path, that column's data type and the non-blank column values of the items in the
            // named list element; a failure is logged and the lookup stops.
            try
            {
                var sourcePropertyInfo = BoundedObject.GetType().GetProperty(SourcePropertyName, BindingFlags.Instance | BindingFlags.Public);
                dataType = sourcePropertyInfo?.GetCustomAttributes(true).OfType<ControlPropertiesDialogAttribute>().FirstOrDefault()?.DataType;

                if (DesignerBinding.TryParse(sourcePropertyInfo?.GetValue(BoundedObject)?.ToString(), out var sourceBinding) && sourceBinding.Path != null)
                {
                    var element = ObdenixProject.Package.Data.Elements[sourceBinding.ElementName] as ListElementInfo;
                    boundedElementType = element?.Columns[sourceBinding.Path]?.DataType;
                    values = element?.Items?.Select(i => i.Properties[sourceBinding.Path]?.Value?.ToString()).Where(i => i.IsNotNullOrWhiteSpace());
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            // A Columns source without a readable list cannot offer choices, so the value is
            // cleared and typing is offered instead.
            if (values is null && dataType == "Columns")
            {
                Value = string.Empty;
                ShowInputTextBlock();
                return;
            }

            if (boundedElementType.HasValue)
            {
                // A binding Value fits when its target has the column's type, taken from a list
                // column or implied by a string, number or boolean element; a fitting binding
                // returns without touching the controls.
                if (DesignerBinding.TryParse(Value, out var binding) && binding.ElementName != null)
                {
                    var element = ObdenixProject.Package.Data.Elements[binding.ElementName];
                    var type = (element as ListElementInfo)?.Columns[binding.Path]?.DataType
                                  ?? (element is ObdenixStringElementInfo ? DataElementInfoTypes.String
                                      : element is ObdenixNumberElementInfo ? DataElementInfoTypes.Number
                                      : element is ObdenixBooleanElementInfo ? DataElementInfoTypes.Boolean
                                      : (DataElementInfoTypes?)null);
                    if (type.HasValue && type == boundedElementType)
                    {
                        return;
                    }
                }
                else if (Value.IsNotNullOrWhiteSpace())
                {
                    // A literal fits when it parses as the column type, for example "3.5" for
                    // Number or "true" for Boolean, and any literal fits a String column; it is
                    // shown as text unless a refresh is running.
                    if (boundedElementType.Value switch
                    {
                        DataElementInfoTypes.String => true,
                        DataElementInfoTypes.Number => double.TryParse(Value, out double _),
                        DataElementInfoTypes.Boolean => bool.TryParse(Value, out bool _),
                        _ => false
                    })
                    {
                        if (!ObjectContext.Get("RefreshingDataSourceValue", false))
                        {
                            ShowInputTextBlock();
                        }
                        return;
                    }
                }
            }

            using (DisposableSwitch.Set(enabled => _initializing = enabled))
            {
                InputComboBox.ItemsSource = values;
                if (InputComboBox.Items.Count > 0)
                {
                    // An empty value, or one missing from the items, falls back to the first item
                    // and stores it: with items A and B, value C leaves SelectedIndex at -1, so A
                    // is selected and written to Value.
                    if (value.IsNullOrEmpty())
                    {
                        InputComboBox.SelectedIndex = 0;
                        Value = InputComboBox.SelectedValue as string;
                    }
                    else
                    {
                        InputComboBox.SelectedValue = value;
                        if (InputComboBox.SelectedIndex < 0)
                        {
                            InputComboBox.SelectedIndex = 0;
                            Value = InputComboBox.SelectedValue as string;
                        }
                    }
                }
            }

            // Without choices typing is the only option; otherwise the drop-down replaces the text
            // box and both buttons.
            if (values is null || !values.ToList().Any())
            {
                ShowInputTextBlock();
            }
            else
            {
                DeleteButton.Visibility = Visibility.Collapsed;
                OpenDataSourceDialogButton.Visibility = Visibility.Collapsed;
                InputComboBox.Visibility = Visibility.Visible;
                InputTextBox.Visibility = Visibility.Collapsed;
            }
        }

        private void ShowInputTextBlock()
        {
            DeleteButton.Visibility = Visibility.Visible;
            InputComboBox.Visibility = Visibility.Collapsed;
            InputTextBox.Visibility = Visibility.Visible;
            OpenDataSourceDialogButton.Visibility = DesignerBinding.TryParse(Value, out _) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
