/*
 * A WPF control that edits the value of one query parameter. The value can be typed into a text
 * box, toggled with a check box, or picked from the child DataSourceSelectorPopup. Most dependency
 * properties forward their new value to that popup through a change callback, so the popup always
 * mirrors this control's settings. ParameterValue is the value being edited: it is written when
 * the popup closes with UpdateValues, by LoadInputType and by the clear button, and each change
 * re-checks whether the open-binding-dialog button is shown. InputType decides which editor is
 * visible and whether the value is reset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Obdenix.Designer.Controls
{
    public partial class EditQueryParameterDataSourceSelector
    {
        /// <summary>
        /// The value being edited, null by default. Every change, including one made by this
        /// control itself, re-evaluates the open-dialog button's visibility.
        /// </summary>
        public static readonly DependencyProperty ParameterValueProperty = DependencyProperty.Register("ParameterValue", typeof(string), typeof(EditQueryParameterDataSourceSelector), new PropertyMetadata(null, OnParameterValueChanged));
        public string ParameterValue
        {
            get => (string)GetValue(ParameterValueProperty);
            set => SetValue(ParameterValueProperty, value);
        }

        private static void OnParameterValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var @this = (EditQueryParameterDataSourceSelector)d;

            @this.UpdateOpenDataSourceDialogButtonVisibility();
        }


        /// <summary>
        /// This property has no change callback, so setting it causes no update in this control.
        /// </summary>
        public static readonly DependencyProperty ParameterValueTypeProperty = DependencyProperty.Register("ParameterValueType", typeof(DataModels.QueryListElementParameterInfoTypes), typeof(EditQueryParameterDataSourceSelector), new PropertyMetadata(DataModels.QueryListElementParameterInfoTypes.String));
        public DataModels.QueryListElementParameterInfoTypes ParameterValueType
        {
            get => (DataModels.QueryListElementParameterInfoTypes)GetValue(ParameterValueTypeProperty);
            set => SetValue(ParameterValueTypeProperty, value);
        }


        /// <summary>
        /// Defaults to String. A change calls LoadInputType, which swaps the visible editor and,
        /// after the first run, resets ParameterValue.
        /// </summary>
        public static readonly DependencyProperty InputTypeProperty = DependencyProperty.Register("InputType", typeof(DataModels.QueryListElementParameterInfoTypes), typeof(EditQueryParameterDataSourceSelector), new PropertyMetadata(DataModels.QueryListElementParameterInfoTypes.String, OnInputTypePropertyChanged));
        public DataModels.QueryListElementParameterInfoTypes InputType
        {
            get => (DataModels.QueryListElementParameterInfoTypes)GetValue(InputTypeProperty);
            set => SetValue(InputTypeProperty, value);
        }
        private static void OnInputTypePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var @this = (EditQueryParameterDataSourceSelector)d;
            @this.OnInputTypeChanged((DataModels.QueryListElementParameterInfoTypes)args.OldValue, (DataModels.QueryListElementParameterInfoTypes)args.NewValue);
        }

        /// <summary>
        /// Both arguments are ignored; LoadInputType reads the current InputType itself.
        /// </summary>
        private void OnInputTypeChanged(DataModels.QueryListElementParameterInfoTypes oldValue, DataModels.QueryListElementParameterInfoTypes newValue)
        {
            LoadInputType();
        }

        /// <summary>
        /// Defaults to "String". The popup receives it together with IgnoreDatasources, because
        /// SetAllowedType takes both values in one call.
        /// </summary>
        public static readonly DependencyProperty AllowedTypeProperty = DependencyProperty.Register("AllowedType", typeof(string), typeof(EditQueryParameterDataSourceSelector), new PropertyMetadata("String", OnAllowedTypePropertyChanged));

        public string AllowedType
        {
            get => (string)GetValue(AllowedTypeProperty);
            set => SetValue(AllowedTypeProperty, value);
        }

        private static void OnAllowedTypePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var @this = (EditQueryParameterDataSourceSelector)d;
            @this.OnAllowedTypeChanged((string)e.OldValue, (string)e.NewValue);
        }

        private void OnAllowedTypeChanged(string oldValue, string newValue)
        {
            // The popup field stays null until InitializeComponent has connected it. A value set
            // before then is pushed in OnApplyTemplate instead.
            if (DataSourceSelectorPopup != null)
                DataSourceSelectorPopup.SetAllowedType(newValue, IgnoreDatasources);
        }


        public static readonly DependencyProperty IgnoreDatasourcesProperty = DependencyProperty.Register("IgnoreDatasources", typeof(bool), typeof(EditQueryParameterDataSourceSelector), new PropertyMetadata(false, OnIgnoreDatasourcesPropertyChanged));

        public bool IgnoreDatasources
        {
            get => (bool)GetValue(IgnoreDatasourcesProperty);
            set => SetValue(IgnoreDatasourcesProperty, value);
        }

        private static void OnIgnoreDatasourcesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var @this = (EditQueryParameterDataSourceSelector)d;
            @this.OnIgnoreDatasourcesChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        private void OnIgnoreDatasourcesChanged(bool oldValue, bool newValue)
        {
            // The current AllowedType is sent again with the new flag, because the popup only
            // takes both values together.
            if (DataSourceSelectorPopup != null)
                DataSourceSelectorPopup.SetAllowedType(AllowedType, newValue);
        }


        public static readonly DependencyProperty ForceUseRowIndexDataSourceNameProperty = DependencyProperty.Register("ForceUseRowIndexDataSourceName", typeof(string), typeof(EditQueryParameterDataSourceSelector), new PropertyMetadata(null, OnForceUseRowIndexDataSourceNameChanged));

        public string ForceUseRowIndexDataSourceName
        {
            get => (string)GetValue(ForceUseRowIndexDataSourceNameProperty);
            set => SetValue(ForceUseRowIndexDataSourceNameProperty, value);
        }

        private static void OnForceUseRowIndexDataSourceNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var @this = (EditQueryParameterDataSourceSelector)d;
            @this.OnForceUseRowIndexDataSourceNameChanged((string)e.OldValue, (string)e.NewValue);
        }

        private void OnForceUseRowIndexDataSourceNameChanged(string oldValue, string newValue)
        {
            // This forwards without a null check, so it assumes the popup already exists when the
            // property changes.
            DataSourceSelectorPopup.ForceUseRowIndexDataSourceName = newValue;
        }


        public static readonly DependencyProperty DefaultDataSourceNameProperty = DependencyProperty.Register("DefaultDataSourceName", typeof(string), typeof(EditQueryParameterDataSourceSelector), new PropertyMetadata(null, OnDefaultDataSourceNameChanged));

        public string DefaultDataSourceName
        {
            get => (string)GetValue(DefaultDataSourceNameProperty);
            set => SetValue(DefaultDataSourceNameProperty, value);
        }

        private static void OnDefaultDataSourceNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var @this = (EditQueryParameterDataSourceSelector)d;
            @this.OnDefaultDataSourceNameChanged((string)e.OldValue, (string)e.NewValue);
        }

        private void OnDefaultDataSourceNameChanged(string oldValue, string newValue)
        {
            DataSourceSelectorPopup.DefaultDataSourceName = newValue;
        }


        public static readonly DependencyProperty EnableUseRowIndexProperty = DependencyProperty.Register("EnableUseRowIndex", typeof(bool), typeof(EditQueryParameterDataSourceSelector), new PropertyMetadata(false, OnEnableUseRowIndexChanged));

        public bool EnableUseRowIndex
        {
            get => (bool)GetValue(EnableUseRowIndexProperty);
            set => SetValue(EnableUseRowIndexProperty, value);
        }

        private static void OnEnableUseRowIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The pattern match skips the forward if the callback is raised on an object of
            // another type.
            if (d is EditQueryParameterDataSourceSelector popup)
            {
                popup.DataSourceSelectorPopup.EnableUseRowIndex = (bool)e.NewValue;
            }
        }

        public static readonly DependencyProperty IsRowIndexSelectedByDefaultProperty = DependencyProperty.Register("IsRowIndexSelectedByDefault", typeof(bool), typeof(EditQueryParameterDataSourceSelector), new PropertyMetadata(false, OnIsRowIndexSelectedByDefaultChanged));

        public bool IsRowIndexSelectedByDefault
        {
            get => (bool)GetValue(IsRowIndexSelectedByDefaultProperty);
            set => SetValue(IsRowIndexSelectedByDefaultProperty, value);
        }

        private static void OnIsRowIndexSelectedByDefaultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is EditQueryParameterDataSourceSelector popup)
            {
                popup.DataSourceSelectorPopup.IsRowIndexSelectedByDefault = (bool)e.NewValue;
            }
        }


        /// <summary>
        /// The popup holds the actual data source; this property only passes each new value through
        /// to it.
        /// </summary>
        public static readonly DependencyProperty ExternalDataSourceProperty = DependencyProperty.Register("ExternalDataSource", typeof(DataModels.DataElementInfo), typeof(EditQueryParameterDataSourceSelector), new PropertyMetadata(null, OnExternalDataSourceChanged));

        public DataModels.DataElementInfo ExternalDataSource
        {
            get => (DataModels.DataElementInfo)GetValue(ExternalDataSourceProperty);
            set => SetValue(ExternalDataSourceProperty, value);
        }

        private static void OnExternalDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var @this = (EditQueryParameterDataSourceSelector)d;
            @this.OnExternalDataSourceChanged((DataModels.DataElementInfo)e.OldValue, (DataModels.DataElementInfo)e.NewValue);
        }

        private void OnExternalDataSourceChanged(DataModels.DataElementInfo oldValue, DataModels.DataElementInfo newValue)
        {
            this.DataSourceSelectorPopup.ExternalDataSource = newValue;
        }

        /// <summary>
        /// This property is write-only and keeps no state of its own; each set goes straight to the
        /// popup.
        /// </summary>
        public bool IgnoreTemplateDesignerActivity
        {
            set => this.DataSourceSelectorPopup.IgnoreTemplateDesignerActivity = value;
        }

        public EditQueryParameterDataSourceSelector()
        {
            // InitializeComponent must run first, because it creates the popup that the next lines
            // configure.
            this.InitializeComponent();
            this.DataSourceSelectorPopup.ValueTemplateFormatHandler = ValueTemplateFormatHandler;
            this.DataSourceSelectorPopup.DataBindingTemplateParserHandler = DataBindingTemplateParser;
        }

        public EditQueryParameterDataSourceSelector(bool ignoreTemplateDesignerActivity)
        {
            this.InitializeComponent();
            // This flag is set on the popup before the handlers are attached, unlike the
            // parameterless constructor, which leaves it unchanged.
            this.DataSourceSelectorPopup.IgnoreTemplateDesignerActivity = ignoreTemplateDesignerActivity;
            this.DataSourceSelectorPopup.ValueTemplateFormatHandler = ValueTemplateFormatHandler;
            this.DataSourceSelectorPopup.DataBindingTemplateParserHandler = DataBindingTemplateParser;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // This re-sends AllowedType and IgnoreDatasources, covering values that changed while
            // the popup was still null.
            DataSourceSelectorPopup.SetAllowedType(AllowedType, IgnoreDatasources);
            // Resetting the flag makes the next LoadInputType treat the run as a first load, so an
            // existing value survives re-templating. For example, a String parameter holding "abc"
            // keeps "abc".
            loadInputTypeInit = false;
            LoadInputType();
        }

        /// <summary>
        /// Only the column name is used. For example, ("Orders", 3, "Price") returns "{Price}".
        /// </summary>
        public string ValueTemplateFormatHandler(string dataSourceName, int rowIndex, string columnName)
        {
            return "{" + columnName + "}";
        }

        /// <summary>
        /// This inverts ValueTemplateFormatHandler for the popup. The binding Path becomes the
        /// first item, ElementName the third, and the row index is always -1.
        /// </summary>
        private Tuple<string, int, string> DataBindingTemplateParser(string value)
        {
            var binding = DesignerBinding.Parse(value, true);
            return new Tuple<string, int, string>(binding.Path, -1, binding.ElementName);
        }

        private void TxtSourceRow_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any composed text that contains a non-digit is swallowed. For example, "7" passes,
            // while "-" or "a" is blocked.
            var regex = new System.Text.RegularExpressions.Regex("[^0-9]");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// This flag is false until LoadInputType has run once, and again each time the template is
        /// applied. On that first run an existing value is kept, except that a Boolean parameter
        /// with an empty value is set to "False". Every later run resets the value.
        /// </summary>
        private bool loadInputTypeInit = false;
        /// <summary>
        /// The first switch sets which editor is visible, and the second decides whether
        /// ParameterValue is kept or reset.
        /// </summary>
        private void LoadInputType()
        {
            switch (InputType)
            {
                case DataModels.QueryListElementParameterInfoTypes.Boolean:
                    InputTextBox.Visibility = Visibility.Collapsed;
                    InputCheckBox.Visibility = Visibility.Visible;
                    break;

                default:
                    InputTextBox.Visibility = Visibility.Visible;
                    InputCheckBox.Visibility = Visibility.Collapsed;
                    break;
            }

            switch (InputType)
            {
                case DataModels.QueryListElementParameterInfoTypes.Boolean:
                    // On a first load, a Boolean keeps "True" or "False" and only an empty value
                    // becomes "False". On any later load, such as switching InputType to Boolean,
                    // the value always becomes "False".
                    if (loadInputTypeInit || ParameterValue.IsNullOrWhiteSpace())
                    {
                        ParameterValue = bool.FalseString;
                    }
                    break;

                default:
                    // A non-Boolean value is cleared only on later loads, so a value that was set
                    // before the template applied is not lost.
                    if (loadInputTypeInit)
                    {
                        ParameterValue = string.Empty;
                    }
                    break;
            }
            // This is set after both switches, so every later call counts as a type change and
            // resets the value.
            loadInputTypeInit = true;
        }

        private void DataSourceSelectorPopup_DataSourceSelectorPopupOpened(object sender, RoutedEventArgs e)
        {
            // With no data sources there is nothing to choose. The user is told so and the toggle
            // is unchecked, leaving it ready for the next attempt.
            if (DataSourceSelectorPopup.DataSourceList.Count == 0)
            {
                Helpers.MessageBoxHelper.Show(ConditionalFormattingDialog.Current, ResourcesHelper.GetValue("_General_ThereAreNoDataSourcesToSelect"));
                DataSourceSelectionToggleButton.IsChecked = false;
                return;
            }
        }

        private void DataSourceSelectorPopup_DataSourceSelectorPopupClosed(object sender, DataSourceSelectorPopupClosedEventArgs e)
        {
            // ParameterValue is overwritten only when the popup reports UpdateValues. Otherwise
            // the old value stays.
            if (e.UpdateValues)
            {
                ParameterValue = DataSourceSelectorPopup.Value;
            }

            // The toggle is unchecked on every close, so the next click checks it again and
            // reopens the popup.
            DataSourceSelectionToggleButton.IsChecked = false;
        }

        private void DataSourceSelectionToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // The popup is opened only on the click that checks the toggle. Closing is left to the
            // popup's own closed event.
            if (DataSourceSelectionToggleButton.IsChecked == true)
            {
                DataSourceSelectorPopup.DataSourceSelectionPopup.IsOpen = true;
            }
        }

        private void OnOpenDataSourceDialogButtonClick(object sender, RoutedEventArgs e)
        {
            // This passes the current ParameterValue text to the main window's data source dialog,
            // run through the dispatcher of the window that hosts this control.
            Window.GetWindow(this).TryRunWithDispatcher(() => { MainWindow.OpenDataSourceDialogForBinding(ParameterValue); });
        }

        private void OnClearValueButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting null also fires OnParameterValueChanged, which hides the open-dialog button
            // because null does not parse as a binding.
            ParameterValue = null;
        }

        private void OnEditQueryParameterDataSourceSelectorKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                // Marking Space as handled stops this key event from reaching handlers further up
                // the element tree.
                e.Handled = true;
            }
        }

        private void UpdateOpenDataSourceDialogButtonVisibility()
        {
            // The button can still be null when ParameterValue changes before the XAML elements
            // are connected.
            if (OpenDataSourceDialogButton != null)
            {
                OpenDataSourceDialogButton.Visibility = DesignerBinding.TryParse(ParameterValue, out _) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
