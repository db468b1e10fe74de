/*
 * Property editor for a series' threshold values, stored as one string with values separated by
 * '|'. It shows a count of values, clears to an empty string, or opens a dialog. The dialog needs
 * the series' Source to name a list element in the project package. That element is placed in
 * ObjectContext as the template designer source while the dialog runs. Every failure to resolve
 * the source shows the same no-source message.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.Designer.Views;

namespace Obdenix.Designer.Controls;

/// <summary>
/// Interaction logic for SfChartThresholdValuesPropertyEditor.xaml
/// </summary>
public partial class SfChartThresholdValuesPropertyEditor : StringPropertyEditor, IPropertyEditorValueTextReplacement
{
    public string ValueText
    {
        get
        {
            string value = "n/a";

            try
            {
                if (Value.IsNullOrWhiteSpace())
                {
                    value = "Define values...";
                }
                else
                {
                    // Empty pieces are dropped, so '10|20||30' counts 3 values and a lone '|'
                    // counts 0.
                    value = $"{Value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Length} value(s) defined";
                }
            }
            catch
            {
                // ignore
            }

            return value;
        }
    }

    public SfChartThresholdValuesPropertyEditor()
    {
        InitializeComponent();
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
        var owner = Window.GetWindow(this);

        owner.TryRunWithDispatcher(() =>
        {
            // The series is found through the binding's data item, not BoundedObject, so the
            // editor must be bound to a series for the dialog to open.
            var bindingExpression = BindingOperations.GetBindingExpression(this, ValueProperty);
            if (bindingExpression != null)
            {
                var designerSymbol = bindingExpression.DataItem as SfChartSeriesInfo;
                if (designerSymbol != null && designerSymbol.Source.IsNotNullOrWhiteSpace() && DesignerBinding.TryParse(designerSymbol.Source, out DesignerBinding binding))
                {
                    var listElement = ObdenixProject.Package.Data.Elements[binding.ElementName] as ListElementInfo;
                    if (listElement != null)
                    {
                        // The context values below hold only until this scope is disposed after
                        // the dialog closes.
                        using (ObjectContext.BeginScope(true))
                        {
                            ObjectContext.Set(ObjectContextID.TemplateDesignerActive, true);
                            ObjectContext.Set(ObjectContextID.TemplateDesignerSource, listElement);
                            // The dialog starts from the current string, and its result replaces
                            // Value only on OK.
                            var dialog = new EditSfChartThresholdValuesDialog(Value) { Owner = MainWindow.Current };
                            if (dialog.ShowDialog() == true)
                            {
                                Value = dialog.Value;
                            }
                        }
                    }
                    else
                    {
                        MessageBoxHelper.Show(owner, ResourcesHelper.GetValue("SfChartThresholdValuesPropertyEditor_NoSourceDefined"));
                    }
                }
                else
                {
                    MessageBoxHelper.Show(owner, ResourcesHelper.GetValue("SfChartThresholdValuesPropertyEditor_NoSourceDefined"));
                }
            }
            else
            {
                MessageBoxHelper.Show(owner, ResourcesHelper.GetValue("SfChartThresholdValuesPropertyEditor_NoSourceDefined"));
            }
        });
    }
}
