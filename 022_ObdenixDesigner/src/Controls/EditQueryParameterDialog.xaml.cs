/*
 * A modal dialog for editing the parameter values of a named query. The constructor turns each
 * stored value into an EditQueryParameterBindingItem, converting it to the parameter's type or
 * falling back to a default, and rewrites the "~name" form to "{name}" for the editor. On OK, open
 * popups are closed, items are copied into ParameterValues and "{name}" is written back as
 * "~name". Cancel leaves ParameterValues empty. The file also defines an Excel resource editor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace Obdenix.Designer.Controls
{
    partial class EditQueryParameterDialog : ObservableWindow
    {
        public string Name { get; }
        public DataModels.QueryListElementParameterInfoCollection Parameters { get; }
        public ObservableCollection<EditQueryParameterBindingItem> Items { get; }
        /// <summary>
        /// This dictionary starts empty and is filled only by OnOKButtonClick, so the caller reads
        /// it after ShowDialog returns.
        /// </summary>
        public Dictionary<string, object> ParameterValues { get; }

        public QueryListOptions Options { get; }

        internal EditQueryParameterDialog()
        {
            InitializeComponent();

            // Items, Name and the other properties are bound in XAML against the dialog itself.
            DataContext = this;
        }

        internal EditQueryParameterDialog(string name, DataModels.QueryListElementParameterInfoCollection parameters, Dictionary<string, object> values, QueryListOptions options) : this()
        {
            Name = name.GetOrThrowIfNull(nameof(name));
            Parameters = parameters.GetOrThrowIfNull(nameof(parameters));
            Items = new ObservableCollection<EditQueryParameterBindingItem>();
            ParameterValues = new Dictionary<string, object>();
            Options = options;

            foreach (var parameter in parameters)
            {
                object value = null;
                // A null values dictionary is treated as empty, so every parameter takes the
                // default branch.
                if ((values ?? new Dictionary<string, object>()).TryGetValue(parameter.Name, out object rawValue))
                {
                    // A "~" prefix marks a reference and is shown in braces. For example,
                    // "~Customer" becomes "{Customer}", and since TrimStart removes every leading
                    // tilde, "~~a" becomes "{a}".
                    if (rawValue is string sValue && sValue.StartsWith("~"))
                    {
                        value = "{" + sValue.TrimStart('~') + "}";
                    }
                    else if (parameter.Type == DataModels.QueryListElementParameterInfoTypes.String /* default */)
                    {
                        value = rawValue?.ToString();
                    }
                    else if (parameter.Type == DataModels.QueryListElementParameterInfoTypes.Number)
                    {
                        // A double is kept as is, parsable text is converted, and anything else
                        // becomes 0.0. For example, "3.5" gives 3.5 and "abc" gives 0.0.
                        if (rawValue is double)
                        {
                            value = rawValue;
                        }
                        else if (double.TryParse(rawValue?.ToString(), out double parsedDouble))
                        {
                            value = parsedDouble;
                        }
                        else
                        {
                            value = 0.0;
                        }
                    }
                    else if (parameter.Type == DataModels.QueryListElementParameterInfoTypes.Boolean)
                    {
                        // Parsing is case-insensitive, so "true" and "TRUE" both give true.
                        // Unparsable text gives false.
                        if (rawValue is bool)
                        {
                            value = rawValue;
                        }
                        else if (bool.TryParse(rawValue?.ToString(), out bool parsedBoolean))
                        {
                            value = parsedBoolean;
                        }
                        else
                        {
                            value = false;
                        }
                    }
                }
                else // Not found, use default
                {
                    // Missing Number and Boolean parameters get 0.0 and false. Other types stay
                    // null, which the item's Value getter reports as an empty string.
                    if (parameter.Type == DataModels.QueryListElementParameterInfoTypes.Number)
                    {
                        value = 0.0;
                    }
                    else if (parameter.Type == DataModels.QueryListElementParameterInfoTypes.Boolean)
                    {
                        value = false;
                    }
                }

                // AllowedType is the enum member's name, for example "Number".
                Items.Add(new EditQueryParameterBindingItem { Name = parameter.Name, Value = value, AllowedType = parameter.Type.ToString() });
                // This runs once per parameter, so when the collection is empty the check box
                // keeps its XAML state.
                DefaultTriggerCheckBox.IsChecked = options.DefaultTrigger;
            }
        }

        private void CloseOpenPopups()
        {
            // This closes any data source popup still open among the list's rows before values are
            // read and the dialog closes.
            var items = FindVisualChildren<EditQueryParameterDataSourceSelector>(ParametersListView);
            foreach (var item in items)
            {
                item.DataSourceSelectorPopup.ClosePopup();
            }
        }

        /// <summary>
        /// This is a depth-first, recursive search that continues into the children of a match, so
        /// nested matches are also returned.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) yield break;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T castedChild)
                {
                    yield return castedChild;
                }

                foreach (var childOfChild in FindVisualChildren<T>(child))
                {
                    yield return childOfChild;
                }
            }
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                CloseOpenPopups();

                foreach (var item in Items)
                {
                    // Only the first item with a given name is stored, so a duplicate name cannot
                    // make Dictionary.Add throw.
                    if (!ParameterValues.ContainsKey(item.Name))
                    {
                        var val = item.Value;
                        // This converts back to the stored form. For example, "{Customer}" becomes
                        // "~Customer", and "{{a}}" becomes "~a" because all outer braces are
                        // trimmed. A null Value arrives here as an empty string.
                        if (val is string str && str.StartsWith('{') && str.EndsWith('}'))
                        {
                            val = "~" + str.TrimStart('{').TrimEnd('}');
                        }
                        ParameterValues.Add(item.Name, val);
                    }
                }
                // This line is reached only when no exception occurs. If one does, a message is
                // shown and the dialog stays open.
                this.DialogResult = true;
            }
            catch (Exception)
            {
                Helpers.MessageBoxHelper.Show(this, ResourcesHelper.GetValue("_General_AnErrorOccurredWhileSaving_"));
            }
        }
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Clearing the dictionary ensures a cancelled dialog hands back no values, even after
            // a failed OK attempt.
            this.ParameterValues.Clear();
            this.DialogResult = false;
        }

        private void OnDefaultTriggerCheckBoxUnChecked(object sender, RoutedEventArgs e)
        {
            // The check box state is written straight into the caller's Options object, so the
            // change persists even if the dialog is cancelled.
            this.Options.DefaultTrigger = this.DefaultTriggerCheckBox.IsChecked.GetValueOrDefault();
        }
    }

    /// <summary>
    /// A row of the parameter list. Each getter reports null as an empty string, and each setter
    /// goes through SetProperty for change notification.
    /// </summary>
    class EditQueryParameterBindingItem : NotifyableObject
    {
        private string _name = null;
        private object _value = null;
        private string _allowedType = null;


        public string Name
        {
            get => _name ?? string.Empty;
            set => SetProperty(value, ref _name);
        }


        public object Value
        {
            get => _value ?? string.Empty;
            set => SetProperty(value, ref _value);
        }


        public string AllowedType
        {
            get => _allowedType ?? string.Empty;
            set => SetProperty(value, ref _allowedType);
        }
    }



    class ExcelResourcePropertyEditor : ResourcePropertyEditor
    {
        /// <summary>
        /// This passes the Excel resource type and true to the base editor.
        /// </summary>
        public ExcelResourcePropertyEditor()
            : base(DataModels.ResourceInfoTypes.Excel, true)
        {
        }
    }
}
