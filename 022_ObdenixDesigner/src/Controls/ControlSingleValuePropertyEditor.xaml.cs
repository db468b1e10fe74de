/*
 * Lets the user bind a control property to a scalar data element, or to a column and optionally a
 * row of a tabular element, and writes the resulting binding text into the inherited Value. On
 * Loaded it reads DataInfoType to decide which panels show, which value types are allowed, and
 * which elements appear in SourceList. It also parses the existing Value into _designerBinding so
 * the source, column and row can be preselected. Picking a source fills the column list; picking a
 * column or editing the row text leads to UpdateBindingValue, which builds the binding and passes
 * it through SetEditorValue. _selectedType holds the type of the current selection and decides
 * what clearing does.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// The control single value property editor.
    /// </summary>
    public partial class ControlSingleValuePropertyEditor: ControlValueBindingEditor, INotifyPropertyChanged
    {
        /// <summary>
        /// Binding parsed from Value once on Loaded; later handlers read it to restore the column
        /// and row, and it is not re-parsed when Value changes afterwards.
        /// </summary>
        private DesignerBinding _designerBinding;
        /// <summary>
        /// Row used when the row box is empty, and the text the column handler compares against to
        /// decide whether it must update the binding itself.
        /// </summary>
        private readonly string _defaultRowValue = "0";
        /// <summary>
        /// Set only in template designer mode, to the element the template is built on.
        /// </summary>
        private DataElementInfo _designerelement;
        /// <summary>
        /// Filled on Loaded and only checked with IndexOf, so a type added twice changes nothing.
        /// </summary>
        private readonly List<DataElementInfoTypes> _allowedTypes = new List<DataElementInfoTypes>();
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Per-element cache of the columns whose type is in _allowedTypes, built on the first
        /// selection of each tabular element.
        /// </summary>
        private readonly Dictionary<DataElementInfo, ListElementColumnInfo[]> _sourceColumnsMap =
            new Dictionary<DataElementInfo, ListElementColumnInfo[]>();
        /// <summary>
        /// Null while nothing is bound; OnClearValueButtonClick uses this to choose between
        /// emptying Value and resetting the selection.
        /// </summary>
        private DataElementInfoTypes? _selectedType;

        public ControlSingleValuePropertyEditor()
        {
            InitializeComponent();
            // Setup runs on Loaded rather than here, so it sees DataInfoType, Value and
            // ControlInfoProperties as they stand when the control is shown.
            Loaded += this.ControlSingleValuePropertyEditor_Loaded;
        }

        /// <summary>
        /// Adds all data element info types.
        /// </summary>
        private void AddAllDataElementInfoTypes()
        {
            // Fallback used whenever DataInfoType does not narrow the allowed value types.
            this._allowedTypes.Add(DataElementInfoTypes.String);
            this._allowedTypes.Add(DataElementInfoTypes.Number);
            this._allowedTypes.Add(DataElementInfoTypes.Boolean);
            this._allowedTypes.Add(DataElementInfoTypes.Time);
        }

        /// <summary>
        /// Handles the <see cref="E:Loaded" /> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ControlSingleValuePropertyEditor_Loaded(object sender, RoutedEventArgs e)
        {
            DataInfo data = ObdenixProject.Package.Data;
            // Starting candidates are scalar and tabular elements; later steps narrow this list.
            DataElementInfo[] sourcesIterator =
                data.Elements.Where(i => i.GetElementCategory() == DataElementInfoCategories.Scalar
                    || i.GetElementCategory() == DataElementInfoCategories.Tabular).ToArray();
            // Column-only kinds carry no row index, so the row panel is hidden; the all-rows
            // option exists only for ColumnsRowsVariables.
            SourceRowPanel.Visibility = DataInfoType == "Columns" || DataInfoType == "ColumnsAndVariables" ? Visibility.Collapsed : Visibility.Visible;
            UseAllRowsPanel.Visibility = DataInfoType == "ColumnsRowsVariables" ? Visibility.Visible : Visibility.Collapsed;
            if (DataInfoType == "Columns")
            {
                sourcesIterator =
                    data.Elements.Where(i => i.GetElementCategory() == DataElementInfoCategories.Tabular)
                        .ToArray();
            }

            // A Boolean target hides the displayed value and the data source prompts.
            if (DataInfoType == "Boolean")
            {
                this.DisplayedValueBlock.Visibility = Visibility.Collapsed;
                this.OrSelectDataSourceBlock.Visibility = Visibility.Collapsed;
                this.NoSourceFoundMessage.Visibility = Visibility.Collapsed;
            }
            // An Index of -1 in an existing binding means all rows, so the checkbox starts
            // checked; with no binding it starts unchecked.
            this._designerBinding = DesignerBinding.Parse((string) this.Value, true);
            this.UseAllRowsCheckBox.IsChecked = this._designerBinding != null && (this._designerBinding.Index == -1);

            // Three ways to fill _allowedTypes: an empty DataInfoType allows all four types,
            // "TypeBasedFilter;Name" copies the type of a column bound by another property, and
            // anything else is read as a comma list of type names.
            if (string.IsNullOrEmpty(DataInfoType))
                AddAllDataElementInfoTypes();
            else if (DataInfoType.StartsWith("TypeBasedFilter"))
            {
                // The text after the first semicolon names a sibling property whose current
                // binding supplies the column type.
                string sourcePropertyName = DataInfoType.Split(';')[1];
                // Finds that property by name among ControlInfoProperties, then reads the value
                // stored for it.
                if (this.ControlInfoProperties.Keys.FirstOrDefault(prop => prop.Name.Equals(sourcePropertyName)) is { } sourcePropertyInfo && this.ControlInfoProperties.TryGetValue(sourcePropertyInfo, out var value))
                {
                    // The sibling's value is parsed as a binding; its ElementName names a list
                    // element and its Path names a column of that list.
                    DesignerBinding sourceroperty = DesignerBinding.Parse(value?.ToString(), true);
                    string columnName = sourceroperty?.Path;
                    string bindingDataSourceName = sourceroperty?.ElementName;
                    ListElementInfo dataSourceInfo = MainWindow.Current.ViewModel.Package.Data.Elements.ToList().FirstOrDefault(p => p.Name.Equals(bindingDataSourceName,StringComparison.OrdinalIgnoreCase) && p is ListElementInfo) as ListElementInfo;
                    var type = columnName != null ? dataSourceInfo?.Columns[columnName]?.DataType: null;
                    // Any missing link (no binding, no matching list, no column) leaves type null
                    // and falls back to all four types.
                    if (type != null)                    
                        _allowedTypes.Add((DataElementInfoTypes)type);                    
                    else
                        AddAllDataElementInfoTypes(); 
                }
                else
                    AddAllDataElementInfoTypes();                
            }
            else
            {
                // "String, Number" allows exactly those two; any other token, such as "Columns",
                // adds all four types.
                var items = DataInfoType.Split(',');
                foreach (string item in items)
                {
                    switch (item.Trim())
                    {
                        case nameof(DataElementInfoTypes.String):
                            _allowedTypes.Add(DataElementInfoTypes.String);
                            break;
                        case nameof(DataElementInfoTypes.Number):
                            _allowedTypes.Add(DataElementInfoTypes.Number);
                            break;
                        case nameof(DataElementInfoTypes.Boolean):
                            _allowedTypes.Add(DataElementInfoTypes.Boolean);
                            break;
                        case nameof(DataElementInfoTypes.Time):
                            _allowedTypes.Add(DataElementInfoTypes.Time);
                            break;
                        default:
                            AddAllDataElementInfoTypes();
                            break;
                    }
                }
            }

            if (!string.IsNullOrEmpty(DataInfoType))
            {
                // The type-specific "no source found" text is used only when DataInfoType is
                // exactly one of these three names.
                if (DataInfoType.Equals("String") || DataInfoType.Equals("Number") || DataInfoType.Equals("Boolean"))
                    this.NoSourceFoundMessageTextBlock.Text =
                        ResourcesHelper.GetValue("ControlSingleValuePropertyEditor_NoAvaliableDataSourcesOderDataOfType_0_Found_", DataInfoType);
            }

            // Candidates are sorted by name and wrapped with their type name and category for the
            // auto-complete list.
            var sourceItems = sourcesIterator
                .OrderBy(s => s.Name)
                .Select(s => new SourceInfo(s.Name, s != null ? s.ToTypeName() : string.Empty, s, s.GetElementCategory())).ToList();

            bool templateDesignerActive =
                                ObjectContext.GetCombined<bool>(ObjectContextID.TemplateDesignerActive);
            // In template designer mode with a source set, the list is cut to that one element
            // (compared by reference), the source pickers are hidden, and it is preselected.
            if (templateDesignerActive)
            {
                ListElementInfo source = ObjectContext.GetCombined<ListElementInfo>
                    (
                        ObjectContextID.TemplateDesignerSource,
                        null
                    );
                if (source != null)
                {
                    sourceItems.RemoveAll(s => s.DataElement != source);
                    this.SourceRowGrid.Visibility = this.OrSelectDataSourceBlock.Visibility = this.SourceBlock.Visibility =
                            Visibility.Collapsed;
                    _designerelement = data.Elements[source.Name];
                    this.SourceList.SelectedItem = sourceItems.FirstOrDefault(s => s.DataElement == _designerelement);
                }
            }
            // Drops scalars whose type is not allowed and tabular elements with no allowed column;
            // with only Number allowed, a string scalar goes while a list holding one Number
            // column stays.
            sourceItems.RemoveAll(s => (s.DataElementCategory == DataElementInfoCategories.Scalar &&
                                        this._allowedTypes.IndexOf(s.DataElement.GetElementType()) < 0) ||
                                        (s.DataElementCategory == DataElementInfoCategories.Tabular &&
                                            !((ListElementInfo)s.DataElement).Columns.Where(i => this._allowedTypes.IndexOf(i.DataType) >= 0).Any()));
            if (this.IgnoreDatasources)
            {
                // GetType is compared exactly, so only elements of these four concrete types
                // survive and subclasses of them are removed too.
                sourceItems.RemoveAll(s => s.DataElement.GetType() != typeof(ObdenixListElementInfo) && s.DataElement.GetType() != typeof(ObdenixStringElementInfo) &&
                        s.DataElement.GetType() != typeof(ObdenixBooleanElementInfo) &&
                        s.DataElement.GetType() != typeof(ObdenixNumberElementInfo));
            }
            this.ControlPropertyValueBox.Visibility = DataInfoType == "Boolean" ? Visibility.Collapsed : Visibility.Visible;
            this.SourceList.AutoCompleteSource = sourceItems;
            // Outside template mode, the element named in the existing binding is preselected;
            // this local shadows the field of the same name.
            if (!templateDesignerActive && this._designerBinding != null)
            {
                DataElementInfo _designerelement = data.Elements[this._designerBinding.ElementName];
                if (_designerelement != null)
                    this.SourceList.SelectedItem = sourceItems.FirstOrDefault((SourceInfo s) => s.DataElement == _designerelement);
            }
            // Puts the caret at the end of the value text and gives that box keyboard focus.
            ControlPropertyValueBox.Select(ControlPropertyValueBox.Text.Length, 0);
            Keyboard.Focus(ControlPropertyValueBox);
        }

        /// <summary>
        /// Called when [clear value button click].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnClearValueButtonClick(object sender, RoutedEventArgs e)
        {
            // With nothing bound, Value is emptied directly; otherwise the column block is hidden,
            // the type reset and the source selection cleared.
            if (!this._selectedType.HasValue)
                this.Value = string.Empty;
            else
            {
                this.SourceColumnAndRowBlock.Visibility = Visibility.Collapsed;
                this._selectedType = new DataElementInfoTypes?();
                this.SourceList.SelectedItem = null;
            }

            this.ControlPropertyValueBox.Focus();
        }

        /// <summary>
        /// Called when [source list selected item changed].
        /// </summary>
        /// <param name="d">The DependencyObject.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnSourceListSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DataElementInfo dataElement = (this.SourceList.SelectedItem as SourceInfo)?.DataElement;
            // A cleared source selection also empties Value, so the control ends up unbound.
            if (dataElement == null)
            {
                this.SourceColumnAndRowBlock.Visibility = Visibility.Collapsed;
                this._selectedType = new DataElementInfoTypes?();
                this.Value = string.Empty;
            }
            else
            {
                SourceInfo sourceInfo = this.SourceList.SelectedItem as SourceInfo;
                // A scalar binds by name alone: an element Speed gives "{Speed}", and its type
                // becomes _selectedType for the check in SetEditorValue.
                if (sourceInfo.DataElementCategory == DataElementInfoCategories.Scalar)
                {
                    this.SourceColumnAndRowBlock.Visibility = Visibility.Collapsed;
                    this._selectedType = new DataElementInfoTypes?(dataElement.GetElementType());
                    this.SetEditorValue("{{{0}}}".ReplaceWith(dataElement.Name));
                }
                else if (sourceInfo.DataElementCategory == DataElementInfoCategories.Tabular)
                {
                    ListElementColumnInfo[] source;
                    // Columns are filtered by the allowed types only on the first visit to an
                    // element; later visits reuse the cached array.
                    if (!this._sourceColumnsMap.TryGetValue(dataElement, out source))
                    {
                        source = ((ListElementInfo)dataElement).Columns
                            .Where(i => this._allowedTypes.IndexOf(i.DataType) >= 0).ToArray();
                        this._sourceColumnsMap.Add(dataElement, source);
                    }

                    this.SourceColums.AutoCompleteSource = source;
                    // A list with no column of an allowed type still shows the column block, but
                    // disabled.
                    this.SourceColumnAndRowBlock.IsEnabled = source.Length != 0;
                    this.SourceColumnAndRowBlock.Visibility = Visibility.Visible;

                    // When editing an existing binding, its column is reselected and its row
                    // restored; an Index of -1 (all rows) leaves the row text as it is.
                    if (this._designerBinding != null)
                    {
                        ListElementColumnInfo element = ((IEnumerable<ListElementColumnInfo>)source)
                            .FirstOrDefault(c => c.Name == this._designerBinding.Path);
                        if (element != null)
                        {
                            this.SourceColums.SelectedItem = element;
                            if (this._designerBinding.Index > -1)
                                this.SourceRow.Text = this._designerBinding.Index.ToString();
                        }
                        else if (!ObjectContext.GetCombined<bool>(
                            ObjectContextID.TemplateDesignerActive))
                        {
                            // If the bound column is not among the allowed ones, the first allowed
                            // column is picked and the row panel is re-enabled.
                            this.SourceColums.SelectedItem = source.Length != 0 ? source[0] : null;
                            this.SourceRowPanel.IsEnabled = true;
                        }
                    }
                    else if (!ObjectContext.GetCombined<bool>(ObjectContextID.TemplateDesignerActive))
                        this.SourceColums.SelectedItem = source.Length != 0 ? source[0] : null;
                }
            }
        }

        /// <summary>
        /// Called when [source columns selected item changed].
        /// </summary>
        /// <param name="d">The DependencyObject.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnSourceColumnsSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            object selectedItem = this.SourceColums.SelectedItem;
            // Null occurs while the column list is being reset; nothing is bound in that case.
            if (selectedItem == null)
                return;
            // The column's data type becomes the selected type that SetEditorValue checks.
            this._selectedType = (selectedItem as ListElementColumnInfo)?.DataType as DataElementInfoTypes?;

            // If the row text is already "0", setting it would not change it, so the binding is
            // updated here; otherwise the text is set to the template source index (default "0")
            // and updating is left to the row box's handler.
            if (this.SourceRow.Text == this._defaultRowValue)
                this.UpdateBindingValue();
            else
                this.SourceRow.Text = (ObjectContext.Get<object>(ObjectContextID.TemplateDesignerSrcIdx, this._defaultRowValue).ToString());
        }

        /// <summary>
        /// Handles the <see cref="E:TextChanged" /> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void SourceRow_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps digits only, so a typed minus sign or letter disappears; "a1-2" becomes "12".
            if (sender is TextBox textbox)            
                textbox.Text = new string(textbox.Text.Where(char.IsDigit).ToArray());            
            this.TryRunWithDispatcher(this.UpdateBindingValue);
        }

        /// <summary>
        /// Updates the binding value.
        /// </summary>
        private void UpdateBindingValue()
        {
            // Nothing is written until both a source and a column are selected.
            if ((this.SourceList.SelectedItem is SourceInfo sourceInfo) && sourceInfo.DataElement != null)
            {
                if (this.SourceColums.SelectedItem == null || !(this.SourceColums.SelectedItem is ListElementColumnInfo))
                {
                    return;
                }
                // All rows only counts while the row grid is visible; an indeterminate checkbox
                // counts as checked.
                bool useAllrows = this.SourceRowGrid.Visibility == Visibility.Visible ? this.UseAllRowsCheckBox.IsChecked ?? true : false;
                // These kinds bind a whole column without a row; element Orders with column Amount
                // gives "{Orders.Amount}".
                if (DataInfoType == "ColumnsAndVariables" || DataInfoType == "Columns" || (DataInfoType == "ColumnsRowsVariables" && useAllrows))
                {
                    this.SetEditorValue("{{{0}.{1}}}".ReplaceWith(sourceInfo.Name, ((ListElementColumnInfo)this.SourceColums.SelectedItem).Name));
                    return;
                }
                // A scalar source never reaches a row binding here.
                if (sourceInfo.DataElementCategory == DataElementInfoCategories.Tabular)
                {
                    // Row-level binding such as "{Orders[3]...}", with the column accessor
                    // formatted by DesignerBinding; an empty row box means row 0. A digit string
                    // too long for int makes int.Parse throw, which the row box's handler shows as
                    // an error.
                    int result = int.Parse(this.SourceRow.Text.Length == 0 ? _defaultRowValue : this.SourceRow.Text);
                    if (result <= -1)
                    {
                        MessageBoxHelper.ShowError(Window.GetWindow(this), ResourcesHelper.GetValue("_General_TheLowestValidNumberIs_0_", "0"));
                        return;
                    }
                    this.SetEditorValue("{{{0}[{1}]{2}}}".ReplaceWith(sourceInfo.Name, result, DesignerBinding.FormatColumnAccessor(((ListElementColumnInfo)this.SourceColums.SelectedItem).Name)));
                }
            }
        }

        /// <summary>
        /// Sets the editor value.
        /// </summary>
        /// <param name="editorValue">The editor value.</param>
        private void SetEditorValue(string editorValue)
        {

            // && binds tighter than ||, so the warning shows when no type is selected, or when the
            // target is Boolean and the selected type is not; a Number column for a String target
            // is accepted, while for a Boolean target it is rejected and Value stays unchanged.
            if (!this._selectedType.HasValue || this._selectedType.ToString() != this.DataInfoType && this.DataInfoType == "Boolean")
                MessageBoxHelper.Show(Window.GetWindow(this), ResourcesHelper.GetValue("_General_YouNeedToDefineASingleValueOfType_0_ToBindToSelectedProperty", this.DataInfoType));
            else
                this.Value = editorValue;
        }

        /// <summary>
        /// Called When [UseAllRows_CheckBox Checked].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnUseAllRowsCheckBoxChecked(object sender, RoutedEventArgs args)
        {
            // Checking all rows disables the row box and rebuilds the binding, which for
            // ColumnsRowsVariables drops the row index.
            this.TryRun(() =>
            {
                SourceRowPanel.IsEnabled = false;
                UpdateBindingValue();
            });
        }
        /// <summary>
        /// Called When [UseAllRows_CheckBox Unchecked].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnUseAllRowsCheckBoxUnchecked(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                // Unchecking re-enables the row box and rebuilds the binding with the row from the
                // box, or row 0 when it is empty.
                SourceRowPanel.IsEnabled = true;
                UpdateBindingValue();
            });
        }
    }
}
