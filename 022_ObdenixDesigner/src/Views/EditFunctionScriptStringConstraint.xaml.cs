/*
 * Edits the allowed values of a string constraint in one of two forms, chosen by
 * SelectedConstraintType: a list of strings in a one-column DataTable with an allow-empty
 * checkbox, or a single regex pattern. The constructor loads the constraint's Values into that UI,
 * either as a string (the pattern) or as a string array (the list). Adding, deleting or clearing
 * rows, toggling the checkbox and typing in the pattern box each call FormToConstraint, which
 * writes the current UI state back into Values at once. The control is its own DataContext and
 * raises PropertyChanged for the table and the selected type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Syncfusion.UI.Xaml.Grid;

namespace Obdenix.Designer.Views
{
    /// <summary>
    /// Interaktionslogik für EditFunctionScriptStringConstraint.xaml
    /// </summary>
    public partial class EditFunctionScriptStringConstraint : UserControl, IFunctionScriptConstraintControlInterface, INotifyPropertyChanged
    {
        #region Members

        private StringElementConstraint _stringConstraint;
        private DataTable _stringTable;
        private ConstraintSingleVariableType _selectedConstraintType;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the constraint.
        /// </summary>
        public DataElementConstraint Constraint
        {
            get => _stringConstraint;
            // Assigning a constraint that is not a StringElementConstraint leaves the field null
            // through the as cast.
            set => _stringConstraint = value as StringElementConstraint;
        }

        /// <summary>
        /// Gets or sets the selected constraint type.
        /// </summary>
        public ConstraintSingleVariableType SelectedConstraintType
        {
            get => _selectedConstraintType;
            set
            {
                _selectedConstraintType = value;
                OnPropertyChanged("SelectedConstraintType");
            }
        }

        /// <summary>
        /// Gets or sets the string table.
        /// </summary>
        public DataTable StringTable
        {
            get => _stringTable;
            set
            {
                _stringTable = value;
                OnPropertyChanged("StringTable");
            }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Constructor of the String constraint dialog.
        /// </summary>
        /// <param name="stringConstraint">String Constraint.</param>
        public EditFunctionScriptStringConstraint(StringElementConstraint stringConstraint, ConstraintSingleVariableType selectedConstraintType)
        {
            InitializeComponent();

            // DataContext is set before the properties so that bindings receive the
            // PropertyChanged raised by the two setters below.
            this.DataContext = this;
            this.SelectedConstraintType = selectedConstraintType;
            // The table and its single ConstraintString column must exist before the stored values
            // are loaded into rows.
            StringTable = new DataTable();
            StringTable.Columns.Add("ConstraintString");
            // Null is rejected because the loading code and FormToConstraint use the field without
            // checks.
            Constraint = stringConstraint ?? throw new ArgumentNullException(nameof(stringConstraint));
            if (_stringConstraint.Values != null)
            {
                // A string value is treated as a regex pattern, and the early return leaves the
                // value table empty.
                if (_stringConstraint.Values is string)
                {
                    this.RegexPatternBox.Text = (_stringConstraint.Values as string) ?? string.Empty;
                    return;
                }
                
                foreach (string cs in (string[])_stringConstraint.Values)
                {
                    // An empty or null entry is not shown as a row but turns on the allow-empty
                    // checkbox, and FormToConstraint adds the empty string back from that
                    // checkbox. For example, {"A", "", "B"} gives rows A and B with the box
                    // checked.
                    if (string.IsNullOrEmpty(cs))
                        this.AllowEmptyValuesCheckBox.IsChecked = true;
                    else
                    {
                        DataRow row = this.StringTable.NewRow();
                        row.ItemArray = new object[] { cs };
                        this.StringTable.Rows.Add(row);
                    }
                }
            }
        }

        #endregion

        #region Event Handlers

        private void OnClearValuesClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                if (MessageBoxHelper.Confirm(Window.GetWindow(this), ResourcesHelper.GetValue("_General_AreYouSureYouWantToClearAllConstraints"), MessageBoxButton.YesNo))
                {
                    // After clearing, the rebuilt values hold at most the empty string, and only
                    // when the allow-empty box is checked.
                    this.StringTable.Clear();
                    this.FormToConstraint();
                }
            });
        }

        private void OnAddNewStringConstraintClick(object sender, RoutedEventArgs e)
        {
            this.TryRun(() =>
            {
                string newConstraint = StringValueConstraintTextBox.Text;
                if (String.IsNullOrEmpty(newConstraint))
                    return;

                // Duplicates are compared ignoring case, so with "Abc" in the table, adding "ABC"
                // does nothing and the input box keeps its text.
                if (this.StringTable.AsEnumerable().Any(row => string.Equals(row.Field<string>("ConstraintString"), newConstraint, StringComparison.OrdinalIgnoreCase)))
                    return;

                DataRow newRow = this.StringTable.NewRow();
                newRow.ItemArray = new object[] { newConstraint };
                this.StringTable.Rows.Add(newRow);

                this.FormToConstraint();

                // Clear input for new constraints
                StringValueConstraintTextBox.Clear();
            });
        }

        private void DeleteColumnNameButton_Click(object sender, RoutedEventArgs e)
        {
            // This handler reads the row from the button's DataContext and runs outside TryRun,
            // while OnDeleteConstraintButtonClick reads the row from CommandParameter.
            if (sender is Button btn)
            {
                if (btn.DataContext is DataRowView cs)
                {
                    // Ask user if he is sure!
                    if (MessageBoxHelper.Confirm(Window.GetWindow(this), ResourcesHelper.GetValue("_General_AreYouSureYouWantToDeleteThisConstraint_"), MessageBoxButton.YesNo))
                    {
                        this.StringTable.Rows.Remove(cs.Row);
                        this.FormToConstraint();
                    }
                }
            }
        }

        /// <summary>
        /// Confirm if the constraint should be removed. Cancels the event if the user does not confirm.
        /// </summary>
        private void OnConstraintDeleting(object sender, RecordDeletingEventArgs args)
        {
            this.TryRun(() =>
            {
                // Only asks for confirmation; answering no cancels the grid's own record deletion.
                if (!MessageBoxHelper.Confirm(Window.GetWindow(this), ResourcesHelper.GetValue("_General_AreYouSureYouWantToDeleteThisConstraint_"), MessageBoxButton.YesNo))
                    args.Cancel = true;
            });
        }

        private void OnDeleteConstraintButtonClick(object sender, RoutedEventArgs args)
        {
            this.TryRun(() =>
            {
                if (sender is Button btn)
                {
                    if (btn.CommandParameter is DataRowView cs)
                    {
                        // Ask user if he is sure!
                        if (MessageBoxHelper.Confirm(Window.GetWindow(this), ResourcesHelper.GetValue("_General_AreYouSureYouWantToDeleteThisConstraint_"), MessageBoxButton.YesNo))
                        {
                            // Like the other delete handler, the constraint is rebuilt so the
                            // stored values drop the removed entry.
                            this.StringTable.Rows.Remove(cs.Row);
                            this.FormToConstraint();
                        }
                    }
                }
            });
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the new-value box acts like a click on the add button. Enter is marked
            // handled wherever focus is, so it does not go on to the focused element.
            if (e.Key == Key.Enter)
            {
                if (Keyboard.FocusedElement is TextBox tb)
                {
                    if (tb.Name == this.StringValueConstraintTextBox.Name)
                    {
                        this.StringValueConstraintButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    }
                }
                e.Handled = true;
            }
        }

        private void HandoverMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                // The wheel event is raised again on the sender's parent as a fresh
                // MouseWheelEvent, so scrolling passes to the surrounding container. The original
                // event is marked handled so it is not processed twice.
                if (!e.Handled)
                {
                    e.Handled = true;
                    var args = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                    args.RoutedEvent = UIElement.MouseWheelEvent;
                    args.Source = sender;

                    // The parent is looked up as a Panel first and then as a Control. The catch
                    // swallows any exception, including one raised when neither lookup gives a
                    // parent.
                    UIElement parent = (sender as System.Windows.Controls.Panel)?.Parent as UIElement;
                    if (parent == null)
                    {
                        parent = (sender as System.Windows.Controls.Control)?.Parent as UIElement;
                    }
                    parent.RaiseEvent(args);
                }
            }
            catch
            {
                return;
            }
        }

        private void OnRegexTemplatesButtonClick(object sender, RoutedEventArgs e)
        {
            var dialog = DialogHelper.GetRegexDialog(Window.GetWindow(this));
            // The pattern box only changes when the dialog returns true. Setting its text also
            // fires RegexPatternBox_OnTextChanged, which stores the pattern.
            if (dialog.PopupDialog())
            {
                this.RegexPatternBox.Text = dialog.ResultPayload.ToString();
            }
        }

        #endregion

        #region Methods

        public void FormToConstraint()
        {
            // In Values mode, non-empty row strings are collected in table order, and the empty
            // string is appended once if the checkbox is checked. Rows A and B with the box
            // checked give {"A", "B", ""}.
            if (SelectedConstraintType == ConstraintSingleVariableType.Values)
            {
                List<string> s = new List<string>();
                foreach (DataRow dr in this.StringTable.Rows)
                {
                    string cs = dr.ItemArray[0] as string;
                    if (!string.IsNullOrEmpty(cs))
                        s.Add(cs);
                }

                if (this.AllowEmptyValuesCheckBox.IsChecked == true && !s.Contains(string.Empty))
                    s.Add(string.Empty);

                _stringConstraint.Values = s.ToArray();
            }
            else if (SelectedConstraintType == ConstraintSingleVariableType.Regex)
            {
                // In Regex mode the raw pattern text is stored as a string; other constraint types
                // leave Values unchanged.
                _stringConstraint.Values = RegexPatternBox.Text;
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Update the constaints in the model immediately when updating the regex.
        /// </summary>
        private void RegexPatternBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            this.FormToConstraint();
        }

        /// <summary>
        /// Update the constraints in the model immediately when enabling/disabling empty strings as values
        /// </summary>
        private void AllowEmptyValuesCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            // Rebuilds the values from the checkbox's current state, so the empty-string entry is
            // added or left out to match it.
            this.FormToConstraint();
        }

        #endregion
    }
}
