using Obdenix.Common.Exceptions;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Obdenix.Designer
{
    /// <summary>
    /// Interaction logic for EditRuleBasedTemplatesRulesDialog.xaml
    /// </summary>

    internal partial class EditRuleBasedTemplatesRulesDialog : ObdenixWindow
    {

        /// <summary>
        /// Gets or sets the <see cref="ListElementColumnInfo"/> collection that defines columns available in source list (<see cref="ListElementInfo"/>).
        /// </summary>
        /// <value>The columns.</value>

        public ListElementColumnInfoCollection Columns { get; set; }

        /// <summary>
        /// Gets or sets the column names.
        /// </summary>
        /// <value>The column names.</value>
        
        public string[] ColumnNames { get; set; }

        /// <summary>
        /// Gets or sets the rules.
        /// </summary>
        /// <value>The rules.</value>
        
        public ObdenixTemplateSelectorRuleCollection Rules { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="EditRuleBasedTemplatesRulesDialog"/> class.
        /// </summary>
        /// <param name="rules">The rules.</param>
        /// <param name="columns">The columns.</param>
        /// <exception cref="MessageException">No columns passed as parameter.</exception>
        /// <exception cref="MessageException">No columns available for selected list.</exception>
        public EditRuleBasedTemplatesRulesDialog(ObdenixTemplateSelectorRuleCollection rules, ListElementColumnInfoCollection columns)
        {
            // Setup runs through TryRun, so the MessageExceptions below are reported to the user
            // instead of escaping the constructor.
            WindowExtensions.TryRun(this, () =>
            {
                // initialize the designer
                this.InitializeComponent();

                // save column information
                this.Columns = columns;

                //
                // Injecting this is an uncouth manipulation of the control template data context.
                //
                RuleValueTemplateSelector selector = (RuleValueTemplateSelector)this.Resources["RuleValueTemplateSelector"];
                // The selector is a shared resource with no data context of its own, so it gets
                // the column list directly to look up each rule's data type.
                selector.Columns = this.Columns;

                // raise an error if no columns were passed as parameter
                if (columns == null)
                {
                    throw new MessageException("No columns passed as parameter.");
                }

                // get column names
                this.ColumnNames = columns.Select(c => c.Name).ToArray();
                // An empty column list stops the dialog here, because AddDefaultNewRule reads
                // ColumnNames[0] and would fail without it.
                if ((this.ColumnNames == null) || (this.ColumnNames.Length == 0))
                {
                    throw new MessageException("No columns available for selected list.");
                }

                // clone the rules, if no rules are received, create a default set of rules
                this.Rules = ObdenixTemplateSelectorRuleCollection.Parse(rules?.ToStringRepresentation());
                if (this.Rules.Count == 0)
                {
                    this.AddDefaultNewRule();
                }

                // set the items source of the visualizations list box view
                this.RuleListBox.ItemsSource = this.Rules;
                // DataContext is set to the window so the column combo box can bind to ColumnNames
                // through its Window ancestor.
                this.DataContext = this;
            });
        }


        #region Event/UI handlers (5)

        /// <summary>
        /// Called when the delete button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnRuleListBoxDeleteButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // extract business context
                Button button = sender as Button;
                ListBoxItem item = button.GetParent<ListBoxItem>();
                ObdenixTemplateSelectorRule rule = item.Content as ObdenixTemplateSelectorRule;
                if (rule != null)
                {
                    this.Rules.Remove(rule);
                }
            });
        }


        /// <summary>
        /// Called when the move up or move down button has been clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnRuleListBoxMoveButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // extract business context
                Button button = sender as Button;
                string mode = button.Tag as string;
                ListBoxItem item = button.GetParent<ListBoxItem>();
                ObdenixTemplateSelectorRule rule = item.Content as ObdenixTemplateSelectorRule;
                int index = this.Rules.IndexOf(rule);

                // perform move action
                if (mode == "MoveUp")
                {
                    if (index > 0)
                    {
                        this.Rules.Move(index, index - 1);
                    }
                }
                else if (mode == "MoveDown")
                {
                    if (index < this.Rules.Count - 1)
                    {
                        this.Rules.Move(index, index + 1);
                    }
                }
            });
        }


        /// <summary>
        /// Called when the add button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnAddRuleButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                this.AddDefaultNewRule();
            });
        }


        /// <summary>
        /// Called when the OK button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                // At least one rule is required; the caller's rules are replaced only when this
                // dialog returns true.
                if (this.Rules.Count == 0)
                {
                    MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditRuleBasedTemplatesRulesDialog_YouNeedToDefineAtLeastOneRule_"));
                    this.AddRuleButton.Focus();
                    return;
                }

                foreach (ObdenixTemplateSelectorRule rule in this.Rules)
                {
                    // Every rule's column must exist in Columns, since DataType is read from the
                    // lookup without a null check.
                    ListElementColumnInfo column = this.Columns[rule.ColumnName];
                    // String and Boolean columns only allow EQ and NE; ordering operators are
                    // accepted just for other types such as Number.
                    if (column.DataType == DataElementInfoTypes.String ||
                        column.DataType == DataElementInfoTypes.Boolean)
                    {
                        if ((rule.Operator != ObdenixTemplateSelectorRuleOperators.EQ) && (rule.Operator != ObdenixTemplateSelectorRuleOperators.NE))
                        {
                            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditRuleBasedTemplatesRulesDialog_ForStringAndBooleanColumnsYouCanOnlyUseEQOrNEOperators_"));
                            this.RuleListBox.Focus();
                            return;
                        }
                    }

                    // An empty value is only allowed for String columns, where it can mean
                    // comparing with an empty text.
                    if (string.IsNullOrEmpty(rule.Value) && (column.DataType != DataElementInfoTypes.String))
                    {
                        MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditRuleBasedTemplatesRulesDialog_AtLeastOneRuleHasNotDefinedAValue_"));
                        this.RuleListBox.Focus();
                        return;
                    }
                }

                this.DialogResult = true;
            });
        }


        /// <summary>
        /// Called when the cancel button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            WindowExtensions.TryRun(this, () =>
            {
                this.DialogResult = false;
            });
        }


        #endregion Event/UI handlers

        #region Private Helpers (1)

        /// <summary>
        /// Adds a default new rule.
        /// </summary>
        private void AddDefaultNewRule()
        {
            // default the rule value based on the column data type
            string name = this.ColumnNames[0];
            // The default rule always targets the first column and picks operator and value from
            // its type, for example a Number column gives "> 0".
            ListElementColumnInfo column = this.Columns[name];
            if (column.DataType == DataElementInfoTypes.Number)
            {
                this.Rules.Add(new ObdenixTemplateSelectorRule()
                {
                    ColumnName = name,
                    Operator = ObdenixTemplateSelectorRuleOperators.GT,
                    Value = "0"
                });
            }
            else if (column.DataType == DataElementInfoTypes.Boolean)
            {
                this.Rules.Add(new ObdenixTemplateSelectorRule()
                {
                    ColumnName = name,
                    Operator = ObdenixTemplateSelectorRuleOperators.EQ,
                    Value = "true"
                });
            }
            else
            {
                this.Rules.Add(new ObdenixTemplateSelectorRule()
                {
                    ColumnName = name,
                    Operator = ObdenixTemplateSelectorRuleOperators.EQ,
                    Value = "TEXT"
                });
            }
        }


        #endregion Private Helpers

        /// <summary>
        /// Called when the selected column changes in a rule item.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SelectionChangedEventArgs"/> instance containing the event data.</param>

        private void Column_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The handler is unhooked while it runs because changing the rule's Value and Operator
            // below can fire SelectionChanged on this combo box again.
            if (sender is ComboBox comboBox)
            {
                // remove OnSelectionChanged while the Content is reset
                comboBox.SelectionChanged -= Column_OnSelectionChanged;

                try
                {
                    ListBoxItem listBoxItem = comboBox.GetParent<ListBoxItem>();
                    if (listBoxItem?.DataContext is ObdenixTemplateSelectorRule selectedRule)
                    {
                        // get column info
                        if (comboBox.Tag?.ToString() == "Initialized")
                        {
                            string selectedColumn = selectedRule.ColumnName;
                            ListElementColumnInfo column = this.Columns[selectedColumn];
                            if (column != null)
                            {
                                // reset value for null case, if Boolean and not EQ or NE, rest to EQ
                                selectedRule.Value = column.DataType switch
                                {
                                    DataElementInfoTypes.Number => "0",
                                    DataElementInfoTypes.Boolean => "true",
                                    _ => "TEXT",
                                };

                                if ((column.DataType == DataElementInfoTypes.Boolean) &&
                                    !(new[] { ObdenixTemplateSelectorRuleOperators.EQ, ObdenixTemplateSelectorRuleOperators.NE }.Contains(selectedRule.Operator)))
                                {
                                    selectedRule.Operator = ObdenixTemplateSelectorRuleOperators.EQ;
                                }
                                // Operator is raised even when unchanged so the operator combo box
                                // matches the rule after the reset.
                                selectedRule.RaisePropertyChanged(nameof(ObdenixTemplateSelectorRule.Operator));
                            }
                        }
                    }

                    //
                    // Refresh the ContentPresenter to force OnSelectedTemplateValueChanged.
                    // Simply calling comboBox.Content = comboBox.Content Will have no effect.
                    //
                    ContentPresenter childContentPresenter = listBoxItem.GetChild<ContentPresenter>();
                    // Setting Content to null and back forces the template selector to choose
                    // again, switching between text box and true/false combo box for the new
                    // column type.
                    var content = childContentPresenter.Content;
                    childContentPresenter.Content = null;
                    childContentPresenter.Content = content;
                }
                finally
                {
                    //
                    // Mark the Initialized condition so we don't set the default value each time the datacontext changes.
                    //
                    comboBox.Tag = "Initialized";

                    // restore
                    comboBox.SelectionChanged += Column_OnSelectionChanged;
                }
            }
        }
    }
}
