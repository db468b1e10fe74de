using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer
{
  /// <summary>
  /// EditObdenixSignalsDialog.xaml の相互作用ロジック
  /// </summary>
  internal partial class EditObdenixSignalsDialog : ObdenixWindow
  {
    public ObdenixSignalCollection SignalList { get; set; }

    public string Signals { get; protected set; }

    private ObdenixSignalDataTypes SelectedSignalType { get; set; }

    private string SelectedDataName { get; set; } = string.Empty;

    public EditObdenixSignalsDialog(object value)
    {
      this.TryRun(async () =>
      {
        this.InitializeComponent();

        if (value is SignalBlockInfo info)
        {
          // A signal block supplies both the stored signals and the bound value that fixes the
          // rule data type.
          this.SignalList = ObdenixSignalCollection.Parse(info.Signals);

          if (DesignerBinding.TryParse(info.Value, out var binding))
          {
            if (ObdenixProject.Package.Data.Elements[binding.ElementName] is { } dataelement)
            {
              this.SelectedDataName = dataelement.Name;

              switch (dataelement)
              {
                case ObdenixStringElementInfo:
                  this.SelectedSignalType = ObdenixSignalDataTypes.String;
                  break;
                case ObdenixNumberElementInfo:
                  this.SelectedSignalType = ObdenixSignalDataTypes.Number;
                  break;
                case ObdenixBooleanElementInfo:
                  this.SelectedSignalType = ObdenixSignalDataTypes.Boolean;
                  break;
                // With an index of -1, the signal type keeps its default and the name stays the
                // element name.
                case ListElementInfo list:
                  // two way binding
                  if (binding.Index > -1)
                  {
                    // Any column type other than String or Number is treated as Boolean, which
                    // limits the operators to EQ and NE.
                    this.SelectedSignalType = list.Columns[binding.Path ?? string.Empty].DataType switch
                    {
                      DataElementInfoTypes.String => ObdenixSignalDataTypes.String,
                      DataElementInfoTypes.Number => ObdenixSignalDataTypes.Number,
                      _ => ObdenixSignalDataTypes.Boolean
                    };

                    // For a list cell the shown name becomes element, path and index, for example
                    // "Items \ Price \ 2".
                    this.SelectedDataName = $"{binding.ElementName} \\ {binding.Path} \\ {binding.Index}";
                  }

                  break;
              }
            }
          }
        }
        else if (value is string stringvalue)
        {
          // A plain string gives only the signals. The data type and name keep their defaults, so
          // the rules dialog falls back to those.
          this.SignalList = ObdenixSignalCollection.Parse(stringvalue);
        }
      });
    }

    /// <summary>
    /// Occurs when the fenster Loaded.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      this.TryRun(async () =>
      {
        // The list is bound once the window has loaded. Later adds and removes act on this same
        // collection.
        this.SignalListBox.ItemsSource = this.SignalList;
      });
    }

    /// <summary>
    /// Occurs when the Signal List Box edit rules button is clicked.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void OnSignalListBoxEditRulesButtonClick(object sender, RoutedEventArgs e)
    {
      this.TryRun(() =>
      {
        if (sender is not System.Windows.Controls.Button button)
        {
          return;
        }

        if (button.DataContext is not ObdenixSignal signal)
        {
          return;
        }

        // The current data type and name are passed on each open, so existing rules are converted
        // to that type on the way in.
        var dialog = new EditObdenixSignalsRulesDialog(signal.Rules, this.SelectedSignalType, this.SelectedDataName)
        {
          Owner = MainWindow.Current
        };

        if (dialog.ShowDialog() == true)
        {
          // Clearing and refilling keeps the same collection instance that the signal holds.
          signal.Rules.Clear();
          dialog.Rules.ForEach(r => signal.Rules.Add(r));
          // The row text is bound to RulesText, which is not refreshed by changes to the rule
          // collection alone.
          signal.RaisePropertyChanged(nameof(ObdenixSignal.RulesText));
        }
      });
    }

    /// <summary>
    /// Occurs when the Signal List Box delete button is clicked.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void OnSignalListBoxDeleteButtonClick(object sender, RoutedEventArgs e)
    {
      this.TryRun(() =>
      {
        if (sender is not System.Windows.Controls.Button button)
        {
          return;
        }

        if (button.DataContext is not ObdenixSignal signal)
        {
          return;
        }

        // Removing the last signal is allowed here; OK then rejects the empty list.
        this.SignalList.Remove(signal);
      });
    }

    /// <summary>
    /// Occurs when the ADD button is clicked.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void OnAddSignalButtonClick(object sender, RoutedEventArgs e)
    {
      this.TryRun(() =>
      {
        this.SignalList.Add(new ObdenixSignal());
      });
    }

    /// <summary>
    /// Occurs when the OK button is clicked.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void OnOKButtonClick(object sender, RoutedEventArgs e)
    {
      this.TryRun(() =>
      {
        // An empty signal list is rejected first, with focus sent to Add; a signal without rules
        // is checked after that.
        if (this.SignalList.Count == 0)
        {
          MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditObdenixSignalsDialog_NoSignalDefined_"));
          this.AddSignalButton.Focus();
          return;
        }

        // A null rule collection counts as having no rules.
        if (this.SignalList.Any(s => s.Rules == null || s.Rules.Count == 0))
        {
          MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditObdenixSignalsDialog_NotForEverySignalARuleIsDefined_"));
          this.SignalListBox.Focus();
          return;
        }

        // Signals is set only after both checks pass, so it stays unset after Cancel or a failed
        // OK.
        this.Signals = this.SignalList.ToStringRepresentation();
        this.DialogResult = true;
      });
    }

    /// <summary>
    /// Occurs when the Cancel button is clicked.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
      this.TryRun(() =>
      {
        this.DialogResult = false;
      });
    }
  }

  internal partial class EditObdenixSignalsRulesDialog : ObdenixWindow
  {
    public ObdenixSignalRuleCollection Rules { get; set; }

    public ObdenixSignalDataTypes DataSourceDataType { get; set; }

    public string SelectedDataSourceName { get; set; }

    public EditObdenixSignalsRulesDialog(ObdenixSignalRuleCollection rules, ObdenixSignalDataTypes dataType = ObdenixSignalDataTypes.Number, string selectedDataName = null)
    {
      this.InitializeComponent();

      // The dialog edits a copy built from the string form of the rules, so Cancel leaves the
      // caller's collection untouched; the caller copies the rules back only when the dialog
      // returns true.
      this.Rules = ObdenixSignalRuleCollection.Parse(rules?.ToStringRepresentation());
      this.DataSourceDataType = dataType;

      // A null name leaves the header text unset.
      if (selectedDataName != null)
      {
        this.SelectedDataSourceName = selectedDataName;
      }

      // An empty or unparsable rule set opens with one blank rule of the source type, so the list
      // never starts empty.
      if (this.Rules.Count == 0)
      {
        this.Rules.Add(new ObdenixSignalRule
        {
          DataType = this.DataSourceDataType
        });
      }
      else
      {
        foreach (ObdenixSignalRule rule in this.Rules)
        {
          // Only rules whose stored type differs from the data source are changed; rules that
          // already match keep their operator and value.
          if (rule.DataType != this.DataSourceDataType)
          {
            rule.DataType = this.DataSourceDataType;

            // Switching to Boolean replaces the old value with "False", so the rule still passes
            // the non-empty value check on OK.
            if (this.DataSourceDataType == ObdenixSignalDataTypes.Boolean)
            {
              rule.Value = bool.FalseString;
            }

            var validOperators = SignalRuleOperatorProvider.GetOperators(this.DataSourceDataType);
            // Guards the [0] access below. If no operators come back, the old operator is kept.
            if (validOperators.Count > 0)
            {
              // The operator is kept if it is still allowed, for example EQ when a Number rule
              // becomes a String rule; otherwise the first allowed operator replaces it.
              if (!validOperators.Any(m => object.Equals(m.Value, rule.Operator)))
              {
                rule.Operator = (ObdenixSignalOperator)validOperators[0].Value!;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Occurs when the window Loaded.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      this.TryRun(async () =>
      {
        // Bound on Loaded to the copied rules, not to the caller's collection.
        this.RuleListBox.ItemsSource = this.Rules;
      });
    }

    /// <summary>
    /// Occurs when the RuleListBoxDeleteButton is clicked.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void OnRuleListBoxDeleteButtonClick(object sender, RoutedEventArgs e)
    {
      this.TryRun(() =>
      {
        if (sender is not System.Windows.Controls.Button button)
        {
          return;
        }

        if (button.DataContext is not ObdenixSignalRule rule)
        {
          return;
        }

        // Removing the last rule is allowed here; OK then rejects the empty set.
        this.Rules.Remove(rule);
      });
    }

    /// <summary>
    /// Occurs when the ADD button is clicked.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void OnAddRuleButtonClick(object sender, RoutedEventArgs e)
    {
      this.TryRun(() =>
      {
        // New rules take the source type, so their operator list matches the other rules.
        var rule = new ObdenixSignalRule
        {
          DataType = this.DataSourceDataType
        };

        if (this.DataSourceDataType == ObdenixSignalDataTypes.Boolean)
        {
          // Boolean rules start as "False" so they pass the value check without typing.
          rule.Value = bool.FalseString;
        }

        this.Rules.Add(rule);
      });
    }

    /// <summary>
    /// Occurs when the OK button is clicked.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void OnOKButtonClick(object sender, RoutedEventArgs e)
    {
      this.TryRun(() =>
      {
        if (this.Rules.Count == 0)
        {
          MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditObdenixSignalsRulesDialog_RuleForTheSignalIsMissing_"));
          this.AddRuleButton.Focus();
          return;
        }

        foreach (ObdenixSignalRule rule in this.Rules)
        {
          // Operators are checked before values. The first rule that fails stops the loop, and
          // only one message is shown.
          if (rule.DataType == ObdenixSignalDataTypes.String || rule.DataType == ObdenixSignalDataTypes.Boolean)
          {
            if (rule.Operator != ObdenixSignalOperator.EQ && rule.Operator != ObdenixSignalOperator.NE)
            {
              MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditObdenixSignalsRulesDialog_ForTheStringAndBooleanDataTypesOnlyTheOperators_Or_AreAllowe"));
              this.RuleListBox.Focus();
              return;
            }
          }

          // Whitespace-only values depend on IsNullOrEmpty, which is not shown here.
          if (rule.Value.IsNullOrEmpty())
          {
            MessageBoxHelper.ShowError(this, ResourcesHelper.GetValue("EditObdenixSignalsRulesDialog_NotForEveryRuleAValueIsDefined_"));
            this.RuleListBox.Focus();
            return;
          }
        }

        this.DialogResult = true;
      });
    }

    /// <summary>
    /// Occurs when the Cancel button is clicked.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void OnCancelButtonClick(object sender, RoutedEventArgs e)
    {
      this.TryRun(() =>
      {
        this.DialogResult = false;
      });
    }
  }

  /// <summary>
  /// SignalRuleOperatorProvider
  /// </summary>
  internal static class SignalRuleOperatorProvider
  {
    public static IList<EnumerationMember> GetOperators(ObdenixSignalDataTypes dataType)
    {
      // ProvideValue(null) yields every member of the operator enum, in enum order. Index 0 of
      // this list is the fallback operator used by the rules dialog.
      var operators = ((EnumerationMember[])new EnumerationExtension(typeof(ObdenixSignalOperator)).ProvideValue(null)).ToList();

      // Every type except Number is limited to EQ and NE. Number gets every operator.
      if (dataType != ObdenixSignalDataTypes.Number)
      {
        operators = operators
          .Where(m => (ObdenixTemplateSelectorRuleOperators)m.Value! == ObdenixTemplateSelectorRuleOperators.EQ ||
                      (ObdenixTemplateSelectorRuleOperators)m.Value! == ObdenixTemplateSelectorRuleOperators.NE).ToList();
      }

      return operators;
    }
  }

  /// <summary>
  /// SignalRuleOperatorFilterMultiConverter
  /// </summary>
  internal class SignalRuleOperatorFilterMultiConverter : System.Windows.Data.IMultiValueConverter
  {
    /// <summary>
    /// Converts source values to a value for the binding target.
    /// </summary>
    /// <param name="values">The array of values that the source bindings in the <see cref="T:System.Windows.Data.MultiBinding" /> produce. The value <see cref="F:System.Windows.DependencyProperty.UnsetValue" /> indicates  that the source binding has no value to provide for conversion.</param>
    /// <param name="targetType">The type of the binding target property.</param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>
    /// A List of EnumerationMember
    /// </returns>
    public object? Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // The template's MultiBinding supplies exactly two values: the rule's DataType and the rule
      // itself.
      if (values.Length != 2)
      {
        return null;
      }

      // check params
      if (values[0] is ObdenixSignalDataTypes dataType &&
          values[1] is ObdenixSignalRule)
      {
        // The second value only has to be a rule. It is there so the list is rebuilt when the item
        // changes, and it is not read.
        var operators = SignalRuleOperatorProvider.GetOperators(dataType);
        return operators;
      }

      // An empty list is returned instead of null, so the combo box shows no choices while a
      // binding is unset.
      return Enumerable.Empty<EnumerationMember>();
    }

    #region IMultiValueConverter members

    /// <summary>
    /// Not support 'ConvertBack'.
    /// </summary>
    /// <param name="value">The value that the binding target produces.</param>
    /// <param name="targetType">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>
    /// Throw NotSupportException
    /// </returns>
    /// <exception cref="System.NotSupportedException">Always thrown.</exception>
    public object?[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      // The operator list is a one-way source for the combo box, so no back conversion is needed.
      throw new NotSupportedException();
    }

    #endregion
  }
}
