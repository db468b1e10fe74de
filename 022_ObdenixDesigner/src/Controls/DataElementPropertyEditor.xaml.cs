/*
 * Edits a string property that holds a designer binding to a data element. For the Tabular
 * category, unless the property's dialog data type is Columns or ColumnsAndVariables, the editor
 * shows a combo box of list data sources; otherwise it shows a text box. When the binding targets
 * a query list with parameters, the editor keeps that list's name, parameters, current values and
 * trigger option in shared fields. OnLoaded, the bound object's change handler, the parameter
 * dialog and RefreshValue all read and write these fields. RefreshValue writes the rebuilt binding
 * string back to Value. The handler is attached on Loaded and detached on Unloaded.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer.Controls
{
    /// <summary>
    /// The editor keeps one instance, hands it to EditQueryParameterDialog, and reads
    /// DefaultTrigger in RefreshValue to decide the binding's extra argument.
    /// </summary>
    [DebuggerDisplay("DefaultTrigger={DefaultTrigger}")]
    public class QueryListOptions
    {
        /// <summary>
        /// Gets or sets, whether the default trigger should be enabled,
        /// when this support is allowed with <see cref="DataElementInfoTypes.QueryList"/>.
        /// </summary>
        public bool DefaultTrigger { get; set; } = true;
    }

    public partial class DataElementPropertyEditor : StringPropertyEditor
    {
        /// <summary>
        /// Never Object, because the constructor throws for that category.
        /// </summary>
        private readonly DataElementInfoCategories _category;
        /// <summary>
        /// Only the type constructor assigns this; every other constructor leaves it null.
        /// </summary>
        private readonly DataElementInfoTypes? _type;

        private readonly QueryListOptions _queryListOptions = new QueryListOptions();
        /// <summary>
        /// These three fields stay null until the bound value targets a query list that has at
        /// least one parameter.
        /// </summary>
        private string _queryListName = null;
        private Dictionary<string, object> _queryListParameterValues = null;
        private QueryListElementParameterInfoCollection _queryListParameters = null;

        /// <summary>
        /// True from the start of a handled property change until its deferred dispatcher work
        /// finishes, so changes made meanwhile are ignored.
        /// </summary>
        private bool _updating = false;

        public bool AllowQueryListParameters { get; }

        /// <summary>
        /// The parameterless and type-based constructors both use the Single category without
        /// query-list parameter support.
        /// </summary>
        public DataElementPropertyEditor()
            : this(DataElementInfoCategories.Single)
        {

        }

        public DataElementPropertyEditor(DataElementInfoTypes type)
            : this(DataElementInfoCategories.Single)
        {
            _type = type;
        }

        public DataElementPropertyEditor(DataElementInfoCategories category)
            : this(category, false)
        {
        }

        /// <summary>
        /// InitializeComponent runs before the category check, so the exception comes after the
        /// visual tree is built.
        /// </summary>
        public DataElementPropertyEditor(DataElementInfoCategories category, bool allowQueryListParameters)
        {
            InitializeComponent();

            if (category == DataElementInfoCategories.Object)
                throw new InvalidOperationException($"{nameof(DataElementInfoCategories)}.{nameof(DataElementInfoCategories.Object)} is not allowed.");

            _category = category;
            AllowQueryListParameters = allowQueryListParameters;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Finds the public property named EditorPropertyName on the bound control's runtime
            // type by reflection. BoundedObject must be a ControlInfo, or the cast throws.
            var controlProperty = ((ControlInfo)BoundedObject).GetType().GetProperties().Where(p => p.Name == EditorPropertyName).FirstOrDefault();
            var controlPropertiesDialogAttribute = controlProperty?.GetCustomAttributes(true).OfType<ControlPropertiesDialogAttribute>().FirstOrDefault();
            var isColumnsDataType = controlPropertiesDialogAttribute?.DataType == "Columns" || controlPropertiesDialogAttribute?.DataType == "ColumnsAndVariables";

            // Combo mode applies only to Tabular properties whose ControlPropertiesDialog data
            // type is not Columns or ColumnsAndVariables. Everything else uses the text box and
            // toggle button.
            if (_category == DataElementInfoCategories.Tabular && !isColumnsDataType)
            {
                var binding = DesignerBinding.Parse(Value);
                if (binding != null)
                {
                    if (MainWindow.Current.ViewModel.Package.Data.Elements[binding.ElementName] is QueryListElementInfo qle)
                    {
                        // The parameter button is shown for any query list but enabled only when
                        // that list has parameters.
                        EditQueryListElementParametersButton.Visibility = Visibility.Visible;

                        if (qle.Parameters != null && qle.Parameters.Count > 0)
                        {
                            _queryListName = qle.Name;
                            _queryListParameters = qle.Parameters;
                            // The binding's extra data seeds the values when it is a dictionary;
                            // otherwise an empty dictionary is used.
                            _queryListParameterValues = qle.Parameters?.GetFinalValues((binding.Extra as Dictionary<string, object>) ?? new Dictionary<string, object>(), false);
                            _queryListOptions.DefaultTrigger = binding.IsDefaultTriggerDefined();

                            EditQueryListElementParametersButton.IsEnabled = true;
                        }
                        else
                        {
                            EditQueryListElementParametersButton.IsEnabled = false;
                        }
                    }
                    else
                    {
                        EditQueryListElementParametersButton.IsEnabled = false;
                        EditQueryListElementParametersButton.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    EditQueryListElementParametersButton.IsEnabled = false;
                    EditQueryListElementParametersButton.Visibility = Visibility.Hidden;
                }

                CmbDataSourceSelector.Visibility = Visibility.Visible;
                TxtValue.Visibility = Visibility.Hidden;
                DataSourceSelectionToggleButton.Visibility = Visibility.Hidden;

                LoadDataSources();
            }
            else
            {
                CmbDataSourceSelector.Visibility = Visibility.Hidden;
                TxtValue.Visibility = Visibility.Visible;
                DataSourceSelectionToggleButton.Visibility = Visibility.Visible;
            }

            // The open-data-source button appears only while Value parses as a designer binding.
            UpdateOpenDataSourceDialogButtonVisibility();

            if (BoundedObject is InfoObject infoObject)
            {
                // Subscribing here pairs with the unsubscribe in OnUnloaded, so an unloaded editor
                // stops reacting to the bound object.
                infoObject.PropertyChanged += OnBoundedObjectPropertyChanged;
            }
        }

        public ObservableCollection<string> DataSourceList { get; } = new ObservableCollection<string>();

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (BoundedObject is InfoObject infoObject)
            {
                infoObject.PropertyChanged -= OnBoundedObjectPropertyChanged;
            }
        }

        private void OnBoundedObjectPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reacts only to changes of the edited property. It skips changes it started itself,
            // tracked by _updating, and changes made inside RefreshValue, where the context flag
            // is set.
            if (e.PropertyName == EditorPropertyName && !_updating && !ObjectContext.Get<bool>("RefreshingDataSourceValue", false))
            {
                try
                {
                    _updating = true;

                    LoadDataSources();

                    // The rest runs later on the dispatcher, so _updating stays true until that
                    // queued work resets it. The catch below only covers exceptions thrown before
                    // scheduling completes.
                    Dispatcher.InvokeAsync(() =>
                    {
                        UpdateOpenDataSourceDialogButtonVisibility();

                        var visible = false;
                        var checkVisible = false;

                        // Query parameter support is only available, if the combo box item is shown and allowed
                        if (_category == DataElementInfoCategories.Tabular && AllowQueryListParameters)
                        {
                            // The previous state is saved and the fields are cleared, so a value
                            // that no longer targets a query list with parameters leaves them
                            // null.
                            var previousQueryListName = _queryListName;
                            var previousParameterValues = _queryListParameterValues;
                            var previousDefaultTrigger = _queryListOptions.DefaultTrigger;
                            _queryListName = null;
                            _queryListParameters = null;
                            _queryListParameterValues = null;
                            _queryListOptions.DefaultTrigger = true;

                            var controlProperty = ((ControlInfo)BoundedObject).GetType().GetProperties().Where(p => p.Name == EditorPropertyName).FirstOrDefault();
                            if (controlProperty?.GetValue(BoundedObject) is string value)
                            {
                                var binding = DesignerBinding.Parse(value);
                                if (binding != null)
                                {
                                    var element = MainWindow.Current.ViewModel.Package.Data.Elements[binding.ElementName];
                                    if (element != null)
                                    {
                                        var qle = element as QueryListElementInfo;
                                        if (qle != null)
                                        {
                                            checkVisible = true;

                                            if ((qle.Parameters?.Count ?? 0) > 0)
                                            {
                                                // Switching to a different query list starts from
                                                // the parameters' default values and the binding's
                                                // trigger setting. Staying on the same list keeps
                                                // the earlier values and trigger choice.
                                                if (qle.Name != previousQueryListName)
                                                {
                                                    _queryListName = qle.Name;
                                                    _queryListParameters = qle.Parameters;
                                                    _queryListParameterValues = qle.Parameters.GetFinalValues(null, false);
                                                    _queryListOptions.DefaultTrigger = binding.IsDefaultTriggerDefined();
                                                }
                                                else
                                                {
                                                    _queryListName = qle.Name;
                                                    _queryListParameters = qle.Parameters;
                                                    _queryListParameterValues = qle.Parameters.GetFinalValues(previousParameterValues, false);
                                                    _queryListOptions.DefaultTrigger = previousDefaultTrigger;
                                                }

                                                visible = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        EditQueryListElementParametersButton.IsEnabled = visible;
                        // Collapsed rather than Hidden here. Outside Tabular mode, or without
                        // AllowQueryListParameters, the button ends up collapsed and disabled.
                        EditQueryListElementParametersButton.Visibility = checkVisible ? Visibility.Visible : Visibility.Collapsed;

                        // Rewrites Value from the refreshed parameter state while _updating is
                        // still true.
                        RefreshValue();

                        _updating = false;
                    });
                }
                catch (Exception)
                {
                    _updating = false;
                    throw;
                }
            }
        }

        /// <summary>
        /// Builds the sorted names of list elements that have at least one column, excluding
        /// Single-category elements.
        /// </summary>
        private void LoadDataSources()
        {
            var sources = MainWindow.Current.ViewModel.Package.Data.Elements.ToList();
            // Single-category elements cannot serve as tabular sources, so they are removed before
            // filtering.
            sources.RemoveAll(x => x.GetElementCategory() == DataElementInfoCategories.Single);

            var items = new List<string>();
            var templateDesignerActive = ObjectContext.Get(ObjectContextID.TemplateDesignerActive, false);
            // The `or` pattern binds to the type test, so this reads: template designer active and
            // the bound object is a ListView2Info or a TileView2Info. In that case only query
            // lists are offered.
            var listView2InfoActive = templateDesignerActive && BoundedObject is ListView2Info or TileView2Info;

            foreach (var element in sources.OrderBy(e => e.Name))
            {
                if (element is ListElementInfo e)
                {
                    if (!listView2InfoActive || e is QueryListElementInfo)
                    {
                        if (e.Columns.Count > 0)
                        {
                            items.Add(e.Name);
                        }
                    }
                }
            }

            // The collection is replaced only when the names differ, so repeated property changes
            // don't clear and refill the combo box.
            if (!items.SequenceEqual(DataSourceList))
            {
                DataSourceList.Clear();
                DataSourceList.AddRange(items);
                CmbDataSourceSelector.AutoCompleteSource = DataSourceList;
            }
        }

        private void OnEditQueryListElementParametersButtonClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                // The dialog gets the current name, parameters, values and the shared options
                // object.
                var editDialog = new EditQueryParameterDialog(_queryListName, _queryListParameters, _queryListParameterValues, _queryListOptions) { Owner = Window.GetWindow(this) };
                if (editDialog.ShowDialog() == true)
                {
                    // The query list is looked up again by name on confirmation. Values are merged
                    // only if it still exists and has parameters.
                    if (MainWindow.Current.ViewModel.Package.Data.Elements[_queryListName] is QueryListElementInfo qle && qle.Parameters != null && qle.Parameters.Count > 0)
                    {
                        _queryListParameterValues = qle.Parameters.GetFinalValues(editDialog.ParameterValues, false);

                        RefreshValue();
                    }
                }
            });
        }

        private void OnUpdateValueButtonClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).TryRunWithDispatcher(() =>
            {
                RefreshValue();
            });
        }

        private void OnClearValueButtonClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).TryRunWithDispatcher(() =>
            {
                Value = string.Empty;
            });
        }

        private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).TryRunWithDispatcher(() =>
            {
                DataSourceSelectorPopup.TogglePopup((ControlInfo)BoundedObject, EditorPropertyName);
            });
        }

        private void OnOpenDataSourceDialogButtonClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).TryRunWithDispatcher(() =>
            {
                MainWindow.OpenDataSourceDialogForBinding(Value);
            });
        }

        private void UpdateOpenDataSourceDialogButtonVisibility()
        {
            // The discarded out value means only parse success matters here.
            OpenDataSourceDialogButton.Visibility = DesignerBinding.TryParse(Value, out var _) ? Visibility.Visible : Visibility.Hidden;
        }

        private void RefreshValue()
        {
            // The scope limits the RefreshingDataSourceValue flag to this rewrite, which keeps
            // OnBoundedObjectPropertyChanged from reacting to the writes below.
            using (ObjectContext.BeginScope())
            {
                ObjectContext.Set("RefreshingDataSourceValue", true);

                var value = Value;
                var dsb = DesignerBinding.Parse(value);
                // Only a binding to the tracked query list is rebuilt. Any other value is written
                // back unchanged.
                if (dsb != null && dsb.ElementName == _queryListName)
                {
                    // When all values equal the defaults, the binding is written without
                    // parameters. For example, a list "Q" whose parameters are all at default
                    // becomes the plain binding for "Q".
                    if (QueryParameterHelper.AreDefaultValuesDefined(_queryListParameters, _queryListParameterValues))
                    {
                        value = DesignerBinding.CreateFrom(_queryListName).ToDesignerBindingString();
                    }
                    else
                    {
                        // Non-default values are embedded, with "T=0" as the extra argument only
                        // when DefaultTrigger is off.
                        value = DesignerBinding.CreateFrom(_queryListName, _queryListParameterValues, _queryListOptions.DefaultTrigger ? null : "T=0").ToDesignerBindingString();
                    }
                }

                // Clearing first makes the final assignment a real change even when the rebuilt
                // string equals the old one.
                Value = string.Empty;
                // Set only before the second write, so it marks the write-back and not the
                // clearing.
                ObjectContext.Set("RefreshingDataSourceValueSettingValueBack", true);
                Value = value;
            }
        }
    }
}
