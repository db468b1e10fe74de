/*
 * Lets the user pick one column of a list element and builds a binding string for it. On load, the
 * combo box is filled with the element's column names and selects the column named by the existing
 * binding's path, falling back to the first column. OK combines the list name, an index read from
 * ObjectContext and the formatted column accessor. If no column is selected, BindingString stays
 * null but DialogResult is still true.
 */
using System;
using System.Linq;
using System.Windows;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer
{
    public partial class SelectDataColumnDialog : Window
    {
        private readonly string _text;
        private readonly ListElementInfo _listElement;

        internal string BindingString
        {
            get;
            private set;
        }

        internal SelectDataColumnDialog(string text, ListElementInfo listElement)
        {
            InitializeComponent();
            // Null arguments are replaced with defaults so the handlers need no null checks.
            _text = text ?? string.Empty;
            _listElement = listElement ?? new ListElementInfo();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // Fill the columns combo box.

                ColumnsComboBox.ItemsSource = _listElement.Columns.Select(c => c.Name).ToArray();

                var designerBinding = DesignerBinding.Parse(_text, false);
                if (designerBinding != null)
                {
                    // A null Path is replaced by "-", which matches only a column literally named
                    // "-"; otherwise idx stays -1.
                    var idx = ColumnsComboBox.Items.IndexOf(designerBinding.Path ?? "-");
                    if (idx > -1)
                        ColumnsComboBox.SelectedIndex = idx;
                }

                // With no columns the index stays -1, and OK then leaves BindingString unset.
                if (ColumnsComboBox.SelectedIndex == -1 && ColumnsComboBox.Items.Count > 0)
                    ColumnsComboBox.SelectedIndex = 0;
            });
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                if (ColumnsComboBox.SelectedIndex > -1)
                {
                    // Defaults to 0 when the context holds no index.
                    var idx = ObjectContext.Get<int>(ObjectContextID.TemplateDesignerSrcIdx, 0);
                    // The triple brace emits a literal "{": for list Orders and index 2 this gives
                    // "{Orders[2]" plus the accessor plus "}".
                    BindingString = $"{{{_listElement.Name}[{idx}]{DesignerBinding.FormatColumnAccessor(ColumnsComboBox.SelectedItem?.ToString())}}}";
                }

                DialogResult = true;
            });
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Closes with false without setting BindingString.
            DialogResult = false;
        }
    }
}
