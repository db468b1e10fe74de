/*
 * Lets the user fill one filter condition value in several ways: typing, ticking a check box for
 * Boolean inputs, picking a data source (plus a row and column for list sources) from a popup, or
 * writing a script in a dialog. Every path ends by writing ConditionValue. A picked source becomes
 * braced binding text, and a script becomes its text wrapped in "#{" and "}#". The popup's source
 * list lives on the view model of ObdenixHUBDataFilterControl.Current. It is filled on the first
 * popup open and is shared by every selector reading that view model. Each InputType change after
 * the first clears the value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Data;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Scripting;

namespace Obdenix.Designer.Views.Data.ObdenixHUBDataFilter
{
    public partial class ObdenixHUBDataFilterSourceSelector : UserControl
    {
        /// <summary>
        /// False until LoadInputType has run once, so the first InputType assignment keeps the
        /// existing value and only later changes clear it.
        /// </summary>
        bool _loadInputTypeInit = false;

        /// <summary>
        /// The converter shows this text in place of a code value.
        /// </summary>
        public const string DefaultCodePlaceholderText = "Code defined";

        /// <summary>
        /// Script info from the last accepted code edit, reused when the editor reopens. It is
        /// cleared by the clear button and whenever a data source is picked, so the next edit
        /// starts from ConditionValue.
        /// </summary>
        internal SimpleScriptInfo SimpleScript { get; set; }
        /// <summary>
        /// Reads through the static filter control, so all selectors under that view model share
        /// one collection.
        /// </summary>
        ObservableCollection<DataSourceBinding> DataSourceList => ObdenixHUBDataFilterControl.Current.ViewModel.DataSourceList;
        bool DataSourceListInitialized => ObdenixHUBDataFilterControl.Current.ViewModel.DataSourceListInitialized;

        public static readonly DependencyProperty ConditionValueProperty = DependencyProperty.Register(nameof(ConditionValue), typeof(string), typeof(ObdenixHUBDataFilterSourceSelector),
            new PropertyMetadata(null, OnValueChanged));

        public string ConditionValue
        {
            get { return (string)GetValue(ConditionValueProperty); }
            set { SetValue(ConditionValueProperty, value); }
        }

        static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ObdenixHUBDataFilterSourceSelector).OnValueChanged(e.OldValue as string, e.NewValue as string);
        }

        void OnValueChanged(string oldValue, string newValue)
        {
            // Each value change re-evaluates whether the value parses as a binding that the data
            // source dialog can open.
            UpdateOpenDataSourceDialogButtonVisibility();
        }

        public static readonly DependencyProperty ConditionValueTypeProperty = DependencyProperty.Register(nameof(ConditionValueType), typeof(DataElementInfoTypes?), typeof(ObdenixHUBDataFilterSourceSelector),
            new PropertyMetadata(null, OnValueTypeChanged));

        public DataElementInfoTypes? ConditionValueType
        {
            get { return (DataElementInfoTypes?)GetValue(ConditionValueTypeProperty); }
            set { SetValue(ConditionValueTypeProperty, value); }
        }

        static void OnValueTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ObdenixHUBDataFilterSourceSelector).OnValueTypeChanged((DataElementInfoTypes?)e.OldValue, (DataElementInfoTypes?)e.NewValue);
        }

        void OnValueTypeChanged(DataElementInfoTypes? oldValue, DataElementInfoTypes? newValue)
        {
        }

        public static readonly DependencyProperty InputTypeProperty = DependencyProperty.Register(nameof(InputType), typeof(ListElementColumnInfoDataType?), typeof(ObdenixHUBDataFilterSourceSelector),
            new PropertyMetadata(null, OnInputTypeChanged));

        public ListElementColumnInfoDataType? InputType
	    {
	        get { return (ListElementColumnInfoDataType?)GetValue(InputTypeProperty); }
	        set { SetValue(InputTypeProperty, value); }
	    }

        static void OnInputTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
	    {
	        var control = (ObdenixHUBDataFilterSourceSelector)d;
	        control.OnInputTypeChanged((ListElementColumnInfoDataType?)args.OldValue, (ListElementColumnInfoDataType?)args.NewValue);
	    }

        void OnInputTypeChanged(ListElementColumnInfoDataType? oldValue, ListElementColumnInfoDataType? newValue)
        {
            // Any InputType change switches the visible input control and may clear the value.
            LoadInputType(oldValue, newValue);
        }

        public ObdenixHUBDataFilterSourceSelector()
        {
            InitializeComponent();
            // LoadData reads ObdenixHUBDataFilterControl.Current, so a filter control with a view
            // model must already exist when this selector is constructed.
            LoadData();
        }

        private void TxtSourceRow_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed text containing a non-digit; for example "5" is accepted and "-"
            // is rejected, so only non-negative row numbers can be typed.
            Regex regex = new Regex("[^0-9]");
            e.Handled = regex.IsMatch(e.Text);
        }

        void LoadData()
        {
            // Binds directly to the shared view model collection, so entries added later in
            // DataSourceSelectionPopup_Opened appear here without rebinding.
            CmbDataSourceSelector.ItemsSource = DataSourceList;
        }

        void LoadInputType(ListElementColumnInfoDataType? oldValue, ListElementColumnInfoDataType? newValue)
        {
            // Boolean inputs use the check box, except when the value holds code, in which case
            // the current visibility is left as it is.
            if (InputType == ListElementColumnInfoDataType.Boolean)
            {
                if (!ScriptHelper.ContainsCode(ConditionValue))
                {
                    InputTextBox.Visibility = System.Windows.Visibility.Collapsed;
                    InputCheckBox.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                InputTextBox.Visibility = System.Windows.Visibility.Visible;
                InputCheckBox.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Clearing only after initialization keeps a value loaded together with its first
            // InputType.
            if (_loadInputTypeInit)
            {
                if (oldValue != newValue)
                {
                    ConditionValue = string.Empty;
                }
            }

            _loadInputTypeInit = true;
        }

        private void DataSourceSelectionPopup_Opened(object sender, EventArgs e)
        {
            // Parses the current value first so the popup can preselect the source, row and column
            // it already refers to.
            var contitionBlockDataModel = ObdenixHUBDataFilterConverter.ConvertConditionBlockStringToModel(ConditionValue);

            // The shared list is built only once per view model; the flag set below stops every
            // other selector from building it again.
            if (!DataSourceListInitialized)
            {
                // Sorted by name so the popup lists sources alphabetically; non-list sources
                // record their element type for ConditionValueType.
                var datasources = MainWindow.Current.ViewModel.Package.Data.Elements.ToList().OrderBy(l => l.Name);
                foreach (var di in datasources)
                {
                    // Allow selects of list types only if there are columns
                    if (di is ListElementInfo li)
                    {
                        if (li.Columns.Count > 0)
                        {
                            DataSourceList.Add(new DataSourceBinding() { IsListType = true, Name = li.Name });
                        }
                    }
                    else
                    {
                        DataSourceList.Add(new DataSourceBinding() { Name = di.Name, DataType = di.GetElementType() });
                    }
                }
                // Marks the shared list as built even when no source was added, so an empty
                // package is not rescanned on later opens.
                ObdenixHUBDataFilterControl.Current.ViewModel.DataSourceListInitialized = true;
            }

            if (DataSourceList.Count == 0)
            {
                // With nothing to choose, the popup is dismissed by unchecking its toggle button.
                MessageBoxHelper.Show(EditObdenixHUBDataDialog.Current, ResourcesHelper.GetValue("_General_ThereAreNoDataSourcesToSelect"));
                DataSourceSelectionToggleButton.IsChecked = false;
                return;
            }

            // Resets the column picker before restoring the previous selection, so a stale column
            // is not shown for a non-list source.
            CmbDataSourceColumnSelector.Visibility = System.Windows.Visibility.Collapsed;
            CmbDataSourceColumnSelector.SelectedIndex = 0;

            // Names are matched case-insensitively against the parsed source name.
            var d1 = CmbDataSourceSelector.Items.Cast<DataSourceBinding>().FirstOrDefault(a => a.Name.Equals(contitionBlockDataModel.DataSourceName, StringComparison.InvariantCultureIgnoreCase));

            if (contitionBlockDataModel.IsListType && d1 != null)
            {
                CmbDataSourceColumnSelector.Visibility = System.Windows.Visibility.Visible;
                // The source must be selected before the column lookup: the SelectionChanged
                // handler fills the column picker's items, which the search just below relies on.
                CmbDataSourceSelector.SelectedItem = d1;
                TxtSourceRow.Text = contitionBlockDataModel.RowIndex + "";

                var c1 = CmbDataSourceColumnSelector.Items.Cast<DataSourceColumnBinding>().FirstOrDefault(a => a.Name.Equals(contitionBlockDataModel.DataSourceColumnName, StringComparison.InvariantCultureIgnoreCase));

                if (c1 != null)
                {
                    CmbDataSourceColumnSelector.SelectedItem = c1;
                }
            }
            else if (contitionBlockDataModel.IsParsed && d1 != null)
            {
                // A parsed non-list value that names a list source selects nothing, since a list
                // source needs a row and column.
                CmbDataSourceSelector.SelectedItem = (!d1.IsListType) ? d1 : null;
            }
            else
            {
                // Unparsed values and unknown sources open with no selection and row 0.
                CmbDataSourceSelector.SelectedItem = null;
                TxtSourceRow.Text = "0";
            }
        }

        private void CmbDataSourceSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Hidden on every change, so a non-list source or an empty selection shows no column
            // picker.
            CmbDataSourceColumnSelector.Visibility = System.Windows.Visibility.Collapsed;

            if (CmbDataSourceSelector.SelectedItem == null)
            {
                return;
            }

            var db = CmbDataSourceSelector.SelectedItem as DataSourceBinding;
            if (db.IsListType)
            {
                CmbDataSourceColumnSelector.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                return;
            }

            // Columns are built once per binding and then cached on it, so reopening the same
            // source skips the package lookup.
            if (db.Columns == null)
            {
                db.Columns = new List<DataSourceColumnBinding>();
                var li = MainWindow.Current.ViewModel.Package.Data.Elements.FirstOrDefault(a => a.Name.Equals(db.Name, StringComparison.InvariantCultureIgnoreCase) && a is ListElementInfo) as ListElementInfo;
                if (li == null)
                {
                    // Resetting to null lets a later selection retry the lookup instead of caching
                    // an empty column list.
                    db.Columns = null;
                    CmbDataSourceColumnSelector.ItemsSource = null;
                    return;
                }

                foreach (var item in li.Columns)
                {
                    db.Columns.Add(new DataSourceColumnBinding() { Name = item.Name, DataType = item.DataType });
                }
            }

            CmbDataSourceColumnSelector.ItemsSource = db.Columns;
        }

        private void DataSourceSelectionPopup_Closed(object sender, EventArgs e)
        {
            // Both selections are read before the toggle is unchecked, so the current choices are
            // captured first.
            var dsb = CmbDataSourceSelector.SelectedItem as DataSourceBinding;
            var dscb = CmbDataSourceColumnSelector.SelectedItem as DataSourceColumnBinding;

            DataSourceSelectionToggleButton.IsChecked = false;

            // Closing with no source picked leaves the value and script untouched.
            if (dsb == null)
            {
                return;
            }

            // Picking a source replaces any script, even if the list branch below then returns
            // without a column.
            SimpleScript = null;
            var rowIndex = TxtSourceRow.Text.Trim();
            // A blank row box defaults to row 0.
            rowIndex = rowIndex.IsNotNullOrEmpty() ? rowIndex : "0";

            if (!dsb.IsListType)
            {
                // A non-list source becomes its name in braces, for example "{Speed}", and takes
                // the source's type.
                this.ConditionValue = "{" + dsb.Name + "}";
                this.ConditionValueType = dsb.DataType;
                return;
            }
            else
            {
                if (dscb == null)
                {
                    return;
                }

                // Example: source "Orders", row "2" and a chosen column give "{Orders[2" followed
                // by the column accessor text and "}"; the column's type becomes the value type.
                this.ConditionValue = "{" + dsb.Name + "[" + rowIndex + "]" + DesignerBinding.FormatColumnAccessor(dscb.Name) + "}";
                this.ConditionValueType = dscb.DataType;
            }
        }

        private void OnOpenDataSourceDialogButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Window.GetWindow(this).TryRunWithDispatcher(() =>
            {
                // Passes the current value so the dialog can open at the binding it names.
                MainWindow.OpenDataSourceDialogForBinding(this.ConditionValue);
            });
        }

        void UpdateOpenDataSourceDialogButtonVisibility()
        {
            // The button can be null if the value changes before the named elements are connected
            // during InitializeComponent.
            if (OpenDataSourceDialogButton != null)
            {
                // The button is shown only when the value parses as a designer binding.
                OpenDataSourceDialogButton.Visibility = DesignerBinding.TryParse(ConditionValue, out _) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        private void OnClearButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.SimpleScript = null;
            // Setting an empty value also runs OnValueChanged, which updates the data source
            // dialog button.
            this.ConditionValue = string.Empty;

            // Restores the check box for Boolean inputs, since a code edit forces the text box to
            // show.
            if (InputType == ListElementColumnInfoDataType.Boolean)
            {
                InputTextBox.Visibility = System.Windows.Visibility.Collapsed;
                InputCheckBox.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.InputTextBox.Focus();
            }
        }

        private void OnCodeEditButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // An existing code value is normalized to become the editor's starting script; a value
            // with no code starts the editor empty.
            var containsCode = ScriptHelper.ContainsCode(ConditionValue);
            string script = string.Empty;
            if (containsCode)
            {
                script = ScriptHelper.NormalizeCode(ConditionValue);
            }

            SimpleScriptInfo script2 = null;
            // A stored script info takes priority over the value text, so the editor reopens with
            // the last accepted script.
            if (SimpleScript != null)
            {
                script2 = SimpleScript;
            }
            if (script2 == null)
            {
                script2 = new SimpleScriptInfo(script);
            }

            // The dialog is owned by the HUB data dialog so it stays on top of it.
            var window = new EditScriptDataDialog(script2, LuaSnippetsAdditionalDataTypes.None, null, null, null, true, true)
            {
                Owner = EditObdenixHUBDataDialog.Current
            };

            // Only an accepted dialog with a non-empty script changes the value; a cancel or an
            // empty script leaves it as it was.
            if ((window.ShowDialog() ?? false) && !window.ScriptEditorControl.Script.Script.IsNullOrEmpty())
            {
                if (window.ScriptEditorControl.Script is SimpleScriptInfo scriptInfo && this.SimpleScript != scriptInfo)
                {
                    this.SimpleScript = scriptInfo;
                }

                // The script is wrapped in "#{" and "}#"; for example "x + 1" becomes "#{x + 1}#",
                // which ScriptHelper.ContainsCode treats as code.
                this.ConditionValue = "#{" + window.ScriptEditorControl.Script.Script + "}#";
                // Code values always use the text box, even for Boolean inputs, because a check
                // box cannot hold a script.
                this.InputTextBox.Visibility = System.Windows.Visibility.Visible;
                this.InputCheckBox.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.InputTextBox.Focus();
            }
        }
    }
}
