/*
 * Property editor that shows how many conditional-formatting rules its string value holds and
 * opens the rule dialog to edit them. Each value change parses the JSON string into a
 * ConditionalFormattingModel. The count text turns red when there are rules and black when there
 * are none, and a localized summary is registered for it. Accepting the dialog writes its JSON
 * back into Value, and delete sets Value to an empty string.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obdenix.Designer.Controls;
using Obdenix.Localization;

namespace Obdenix.Designer.Controls;

public partial class ConditionalFormattingPropertyEditor: StringPropertyEditor
{
    private ConditionalFormattingModel _model;

    public ConditionalFormattingPropertyEditor()
    {
        InitializeComponent();
        Unloaded += OnUnloaded;
        Loaded += OnLoaded;

        ValueChanged += ConditionalFormattingPropertyEditor_ValueChanged;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Removing the handler before adding it keeps exactly one subscription, even though the
        // constructor already added it before the first load.
        ValueChanged -= ConditionalFormattingPropertyEditor_ValueChanged;
        ValueChanged += ConditionalFormattingPropertyEditor_ValueChanged;
    }

    private void ConditionalFormattingPropertyEditor_ValueChanged(object sender, System.EventArgs e)
    {
        SetModel();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // The handler is removed on unload and added again when the editor is loaded, so a
        // reloaded editor still refreshes its model on value changes.
        ValueChanged -= ConditionalFormattingPropertyEditor_ValueChanged;
    }

    private void OnOpenDialogButtonClick(object sender, RoutedEventArgs e)
    {
        if (BoundedObject is not null)
        {
            // The dialog starts from the last parsed model, so it reflects Value as of its latest
            // change.
            var dialog = new ConditionalFormattingDialog(BoundedObject, _model)
            {
                Owner = MainWindow.Current
            };

            var result = dialog.ShowDialog();
            if (result.GetValueOrDefault())
                Value = dialog.BindingString;
        }
    }

    private void OnDeleteButtonClick(object sender, RoutedEventArgs e)
    {
        Value = string.Empty;
    }

    private int AppliedRulesCount => _model?.Rules?.Count ?? 0;

    private void SetModel()
    {
        _model = ConditionalFormattingConverter.FromJsonRepresentation(Value);

        TxtAppliedRulesCount.Foreground = AppliedRulesCount > 0 ? new SolidColorBrush(Colors.Red) : new SolidColorBrush(Colors.Black);
        // Ties the count text to GetAppliedRulesSummary through the localization manager, so the
        // text comes from that method for the current culture.
        LocalizationManager.AddLocalizedValue(new MethodLocalizedValue(new LocalizedDependencyProperty(TxtAppliedRulesCount, TextBlock.TextProperty), GetAppliedRulesSummary));
    }

    private object GetAppliedRulesSummary(CultureInfo culture, CultureInfo uiCulture, object parameter)
    {
        var count = AppliedRulesCount;

        // Example: 0 rules gives the not-defined text, 1 gives the single-rule text, and 3 passes
        // 3 into the plural format.
        if (count == 0) 
            return ResourcesHelper.GetValue("ConditionalFormattingPropertyEditor_NotDefined");
        
        return count == 1 ? ResourcesHelper.GetValue("ConditionalFormattingPropertyEditor_OneRuleApplied") : ResourcesHelper.GetValue("ConditionalFormattingPropertyEditor__0_RulesApplied", count);
    }
}
