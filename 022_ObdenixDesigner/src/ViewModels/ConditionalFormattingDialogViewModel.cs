/*
 * Edits a designer control's conditional formatting as a list of rules. Each rule has a main AND
 * block of conditions, optional OR blocks and THEN formattings that set control properties. The
 * constructor reflects over the control to build the properties a formatting may set, with their
 * current values as defaults, then turns the incoming ConditionalFormattingModel into editable
 * Rule objects. Commands change the rule list or the selected rule's blocks. Copy, paste and
 * CreateConditionalFormattingModel all use the same model form, produced by
 * CreateConditionalFormattingRuleModels and read back by ParseConditionalFormattingRuleModels.
 */
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Collections.Specialized;
using System.Data;
using Obdenix.Localization;
using PropertyInfo = System.Reflection.PropertyInfo;

namespace Obdenix.Designer.ViewModels;

/// <summary>
/// View model behind the conditional formatting dialog. It works on one control object, given in
/// the constructor, for its whole lifetime.
/// </summary>
internal class ConditionalFormattingDialogViewModel : ViewModelBase
{
    /// <summary>
    /// Properties a THEN formatting may set, in display order, fixed after construction. Rule
    /// parsing and the add commands look up entries here by PropertyName.
    /// </summary>
    public List<ThenBlockItemProperty> ThenBlockItemProperties { get; }

    private Rule _selectedRule;
    private bool _isCopiedRuleAvailable = false;
    /// <summary>
    /// The control being formatted. Its properties and its optional ordering and ignore methods are
    /// read through reflection.
    /// </summary>
    private readonly object _control;
    /// <summary>
    /// Nullable so that the template designer flag is read from ObjectContext only once and then
    /// cached.
    /// </summary>
    private bool? _templateDesignerActive;
    private string _templateDesignerSourceName;

    public ObservableCollection<Rule> Rules { get; set; }

    public bool TemplateDesignerActive
    {
        get
        {
            // Reads ObjectContext on first access and keeps the answer for later calls.
            if(_templateDesignerActive != null)
                return _templateDesignerActive.Value;
            else
            {
                _templateDesignerActive = ObjectContext.Get<bool>(ObjectContextID.TemplateDesignerActive);
                return _templateDesignerActive.Value;
            }
        }
    }

    public string TemplateDesignerSourceName
    {
        get
        {
            // Only non-blank names are cached, so a missing template source is looked up again on
            // every access.
            if(_templateDesignerSourceName.IsNotNullOrWhiteSpace())
                return _templateDesignerSourceName;
            else
            {
                ListElementInfo templateDesignerTemplateSource = ObjectContext.Get<ListElementInfo>(ObjectContextID.TemplateDesignerSource);
                _templateDesignerSourceName = templateDesignerTemplateSource?.Name;
                return _templateDesignerSourceName;
            }
        }
    }

    public Rule SelectedRule 
    {
        get { return _selectedRule; }
        set { _selectedRule = value; RaisePropertyChanged(nameof(SelectedRule)); }
    }

    public bool IsCopiedRuleAvailable
    {
        get { return _isCopiedRuleAvailable; }
        set { _isCopiedRuleAvailable = value; RaisePropertyChanged(nameof(IsCopiedRuleAvailable)); }
    }

    /// <summary>
    /// Rules_CollectionChanged raises the change notification for this property.
    /// </summary>
    public bool IsRuleExists => Rules.Any();

    /// <summary>
    /// Each command below is wired in the constructor to the matching On...Executed handler in the
    /// command region.
    /// </summary>
    public ICommand AddNewRuleCommand { get; }

    public ICommand AddAndConditionCommand { get; }

    public ICommand DeleteBlockItemCommand { get; }

    public ICommand DeleteConditionBlockCommand { get; }

    public ICommand DublicateRuleCommand { get; }

    public ICommand DuplicateConditionBlockCommand { get; }

    public ICommand CopyRuleCommand { get; }

    public ICommand PasteRuleCommand { get; }

    public ICommand DeleteRuleCommand { get; }

    public ICommand AddOrBlockAndConditionCommand { get; }

    public ICommand AddOrConditionBlockCommand { get; }

    public ICommand AddFormattingCommand { get; }

    public ConditionalFormattingDialogViewModel(object control, ConditionalFormattingModel model)
    {
        _control = control;

        // Get only the properties with the ConditionalFormatting Attribute
        // Everything else is not possible to display in the list.
        // Did this because adding a new Property still requires an Editor, no matter if conditional formatting is supported or not.
        var conditionalFormattingPropertyInfos = _control.GetType().GetProperties()?
            .Where(prop => Attribute.IsDefined(prop, typeof(ConditionalFormattingPropertyAttribute)));

        // Check if there are Properties that should not be included
        var method = _control.GetType().GetMethod("GetIgnoredPropertiesForConditionalFormatting");
        // A missing method, or a result that is not an IList, leaves the ignore list null, and
        // then no property is filtered out. Elements that are not strings would make Cast throw.
        List<string> propertiesToIgnore = method?.Invoke(control, null) as IList is not { } ignoredProperties 
            ? null 
            : ignoredProperties.Cast<string>().ToList();

        // Sort the properties based on GetPropertiesOrderForConditionalFormatting
        var methodSortProperties = _control.GetType().GetMethod("GetPropertiesOrderForConditionalFormatting");
        // A null result skips reordering and keeps the order that reflection returns.
        List<string> propertiesOrder = methodSortProperties?.Invoke(control, null)  is not IList sortingResult 
            ? null 
            : sortingResult.Cast<string>().ToList();

        if (propertiesOrder != null)
        {
            var originalIndex = conditionalFormattingPropertyInfos.ToDictionary(p => p.Name, p => p);

            // Sorts by descending position in the order list, so properties missing from it (index
            // -1) come last. With order ["A","B"] and properties A, B, C the result is B, A, C.
            conditionalFormattingPropertyInfos = conditionalFormattingPropertyInfos.OrderByDescending(p => propertiesOrder.IndexOf(originalIndex[p.Name].Name)).ToList();
        }

        ThenBlockItemProperties = new List<ThenBlockItemProperty>();
        foreach (PropertyInfo property in conditionalFormattingPropertyInfos)
        {
            // Ignored names are matched without regard to case.
            if (propertiesToIgnore == null || !propertiesToIgnore.Any(propertyName => string.Equals(propertyName, property.Name, StringComparison.OrdinalIgnoreCase)))
            {
                // Taking the first element is backed by the IsDefined filter on the property list
                // above.
                ConditionalFormattingPropertyAttribute attribute = (ConditionalFormattingPropertyAttribute)property.GetCustomAttributes(typeof(ConditionalFormattingPropertyAttribute), false)[0];
                var propertyType = property.PropertyType;

                ThenBlockItemProperty thenBlockItemProperty = new ThenBlockItemProperty
                {
                    PropertyDisplayName = property.GetCustomAttributes(typeof(DisplayAttribute), false) is { Length: > 0 } attributes && attributes[0] is DisplayAttribute displayAttribute ? ResourcesHelper.GetValue(displayAttribute.Name) : property.Name,
                    PropertyName = attribute.PropertyName ?? property.Name,
                    PropertyType = propertyType,
                    Editor = attribute.EditorType
                };

                // Animation always defaults to "None" rather than the control's current value.
                // Every other default is read live from the control.
                var value = thenBlockItemProperty.PropertyName == "Animation" ? "None" : property.GetValue(_control);
                
                // In the template designer, a binding string that points at the first item of the
                // template source is rewritten for each item. With source "Orders",
                // "{Orders[0].Price}" becomes "{Orders[index].Price}".
                if (TemplateDesignerActive && value is string valueString)
                {
                    if(valueString.IsNotNullOrWhiteSpace() && TemplateDesignerSourceName.IsNotNullOrWhiteSpace() && DesignerBinding.TryParse(valueString, out DesignerBinding db))
                        value = valueString.Replace("{" + TemplateDesignerSourceName + "[0].", "{" + TemplateDesignerSourceName + "[index].");
                }
                
                thenBlockItemProperty.DefaultValue = value;

                ThenBlockItemProperties.Add(thenBlockItemProperty);
            }
        }
        
        // The rule list must exist and ThenBlockItemProperties must be filled before parsing,
        // because parsing drops any formatting whose property name is not found in that list.
        Rules = new ObservableCollection<Rule>();

        ParseConditionalFormattingModel(model);

        AddNewRuleCommand = new RelayCommand(OnAddNewRuleCommandExecuted);
        AddAndConditionCommand = new RelayCommand(OnAddAndConditionCommandExecuted);
        DeleteBlockItemCommand = new RelayCommand(OnDeleteBlockItemCommandExecuted);
        DublicateRuleCommand = new RelayCommand(OnDublicateRuleCommandExecuted);
        DuplicateConditionBlockCommand = new RelayCommand(OnDuplicateConditionBlockCommandExecuted);
        CopyRuleCommand = new RelayCommand(OnCopyRuleCommandExecuted);
        PasteRuleCommand = new RelayCommand(OnPasteRuleCommandExecuted);
        DeleteRuleCommand = new RelayCommand(OnDeleteRuleCommandExecuted);
        AddOrBlockAndConditionCommand = new RelayCommand(OnAddOrBlockAndConditionCommandExecuted);
        AddOrConditionBlockCommand = new RelayCommand(OnAddOrConditionBlockCommandExecuted);
        DeleteConditionBlockCommand = new RelayCommand(OnDeleteConditionBlockCommandExecuted);
        AddFormattingCommand = new RelayCommand(OnAddFormattingCommandExecuted);

        // Subscribed after the initial parse, so IsRuleExists notifications start with later
        // edits.
        Rules.CollectionChanged += Rules_CollectionChanged;

        // Selects the first parsed rule, or null when the model had no rules.
        SelectedRule = Rules.FirstOrDefault();
        IsCopiedRuleAvailable = ClipboardHelper.IsConditionalFormattingRulesAvailable();
    }

    private void Rules_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        RaisePropertyChanged(nameof(IsRuleExists));
    }

    #region Command methods

    private void OnAddNewRuleCommandExecuted(object parameter)
    {
        // A new rule starts with one empty condition and one formatting for the first available
        // property, using that property's default value.
        Rule rule = new Rule
        {
            Title = "New Rule"
        };

        rule.AndBlockConditionItems.Add(new ContitionBlockItem());

        var prop = ThenBlockItemProperties.FirstOrDefault();
        rule.ThenBlockItems.Add(new ThenBlockItem(prop, prop.DefaultValue));

        Rules.Add(rule);
        // Selecting the rule makes the new rule the one that the block commands below work on.
        SelectedRule = rule;
    }

    private void OnAddAndConditionCommandExecuted(object parameter)
    {
        SelectedRule.AndBlockConditionItems.Add(new ContitionBlockItem());
    }

    private void OnDeleteBlockItemCommandExecuted(object parameter)
    {
        // The parameter pairs two values. Item1 is either the marker "andBlock", with the
        // condition to delete in Item2, or the item to delete, with its owning list in Item2.
        var param = parameter as Tuple<object, object>;
        if (Convert.ToString(param.Item1) == "andBlock")
        {
            // When the last condition of the main AND block is deleted, the first non-empty OR
            // block takes its place and empty OR blocks are dropped. For OR blocks [empty, X, Y],
            // the AND block gets X's conditions and the OR list becomes [Y]. With no non-empty OR
            // block, the AND block is left empty and the OR list is untouched.
            if (SelectedRule.AndBlockConditionItems.Count == 1)
            {
                ObservableCollection<OrBlockItem> OrBlockItems = new ObservableCollection<OrBlockItem>();
                foreach (OrBlockItem orBlockItem in SelectedRule.OrBlockItems)
                {
                    if (orBlockItem.AndBlockConditionItems.Count > 0)
                        OrBlockItems.Add(orBlockItem);
                }

                SelectedRule.AndBlockConditionItems.Clear();

                if (OrBlockItems.Count > 0)
                {
                    OrBlockItem item = OrBlockItems.First();
                    OrBlockItems.Remove(item);

                    foreach (var block in item.AndBlockConditionItems)
                        SelectedRule.AndBlockConditionItems.Add(block);

                    // OrBlockItems is cleared and refilled with the promoted block's siblings.
                    SelectedRule.OrBlockItems.Clear();
                    foreach (var blocks in OrBlockItems)
                        SelectedRule.OrBlockItems.Add(blocks);
                }
            }
            else
                SelectedRule.AndBlockConditionItems.Remove((ContitionBlockItem)param.Item2);
        }
        else
            (param.Item2 as IList).Remove(param.Item1);
    }

    private void OnDublicateRuleCommandExecuted(object parameter)
    {
        // The parameter is either the Rule itself or a FrameworkElement whose parent's DataContext
        // is the Rule. The copy and delete commands accept the same two forms.
        Rule rule = (parameter as Rule) ?? ((parameter as FrameworkElement).Parent as FrameworkElement).DataContext as Rule;
        var clone = rule.Clone();
        // The clone is appended at the end of the list and selected.
        Rules.Add(clone);
        SelectedRule = clone;
    }

    private void OnDuplicateConditionBlockCommandExecuted(object parameter)
    {
        // An OrBlockItem parameter duplicates that OR block. The marker "andBlock" copies the main
        // AND conditions into a new OR block. Any other parameter does nothing.
        OrBlockItem orBlock = parameter as OrBlockItem;

        if (orBlock != null)
        {
            OrBlockItem orBlockItem = orBlock.Clone();
            SelectedRule.OrBlockItems.Add(orBlockItem);
        }
        else if (Convert.ToString(parameter) == "andBlock")
        {
            OrBlockItem orBlockItem = new OrBlockItem();

            for (int i = 0; i < SelectedRule.AndBlockConditionItems.Count; i++)
            {
                var contitionBlockItem = SelectedRule.AndBlockConditionItems[i].Clone();
                orBlockItem.AndBlockConditionItems.Add(contitionBlockItem);
            }

            SelectedRule.OrBlockItems.Add(orBlockItem);
        }
    }

    private void OnCopyRuleCommandExecuted(object parameter)
    {
        Rule rule = parameter as Rule ?? ((parameter as FrameworkElement).Parent as FrameworkElement).DataContext as Rule;
        // The rule goes to the clipboard in the same model form used for saving, so paste can read
        // it back with ParseConditionalFormattingRuleModels.
        ClipboardHelper.SetConditionalFormattingRules(CreateConditionalFormattingRuleModels(new List<Rule>
        {
            rule
        }), _control);

        // Enables paste right away, without querying the clipboard again.
        IsCopiedRuleAvailable = true;
    }

    private void OnDeleteRuleCommandExecuted(object parameter)
    {
        Rule rule = parameter as Rule ?? ((parameter as FrameworkElement).Parent as FrameworkElement).DataContext as Rule;
        // Checked before removal so that selection moves to the first remaining rule, or null,
        // only when the deleted rule was the selected one.
        bool removedSelectedRule = SelectedRule != null && SelectedRule.Equals(rule);
        Rules.Remove(rule);

        if (removedSelectedRule)
        {
            SelectedRule = Rules.FirstOrDefault();
        }
    }

    private void OnPasteRuleCommandExecuted(object parameter)
    {
        // Nothing happens when the clipboard has no rules or yields a null list.
        if (!ClipboardHelper.TryGetConditionalFormattingRules(out List<RuleModel> copiedRules) || copiedRules is null)
        {
            return;
        }

        var availablePropertyNames = new HashSet<string>(ThenBlockItemProperties.Select(prop => prop.PropertyName), StringComparer.Ordinal);
        // Value normalization is needed only when the clipboard records a source type name that
        // differs, by exact ordinal match, from this control's type name.
        bool sourceControlDiffersFromTarget = ClipboardHelper.TryGetConditionalFormattingRulesSourceType(out string copiedSourceControlType) &&
                                              !string.Equals(copiedSourceControlType, _control.GetType().Name, StringComparison.Ordinal);
        int droppedFormattingsCount = 0;

        foreach (RuleModel copiedRule in copiedRules)
        {
            var compatibleThenBlockItems = new List<ThenBlockItemModel>();
            // Each copied formatting is mapped to a property this control offers. Unmapped ones
            // are counted and dropped, and mapped ones are renamed to the target name. A rule with
            // three formattings, one unmapped, keeps two and adds one to the count.
            foreach (var thenBlockItem in copiedRule.ThenBlockItems)
            {
                var compatiblePropertyName = ClipboardHelper.ResolveCompatibleConditionalFormattingPropertyName(thenBlockItem.PropertyName, availablePropertyNames);
                if (compatiblePropertyName == null)
                {
                    droppedFormattingsCount++;
                    continue;
                }

                thenBlockItem.PropertyName = compatiblePropertyName;
                if (sourceControlDiffersFromTarget)
                {
                    thenBlockItem.Value = ClipboardHelper.NormalizeConditionalFormattingValue(thenBlockItem.Value, compatiblePropertyName);
                }

                compatibleThenBlockItems.Add(thenBlockItem);
            }

            // Writes the filtered list back into the copied model in place, so the parse below
            // sees only compatible formattings.
            copiedRule.ThenBlockItems.Clear();
            foreach (var compatibleThenBlockItem in compatibleThenBlockItems)
            {
                copiedRule.ThenBlockItems.Add(compatibleThenBlockItem);
            }
        }

        var pastedRules = ParseConditionalFormattingRuleModels(copiedRules);
        foreach (Rule pastedRule in pastedRules)
            Rules.Add(pastedRule);

        // Selection moves to the last pasted rule, which is the last one in the list.
        if (pastedRules.Count > 0)
            SelectedRule = Rules.Last();

        // One message reports the total number of dropped formattings across all pasted rules.
        if (droppedFormattingsCount > 0)
        {
            MessageBoxHelper.Show(ConditionalFormattingDialog.Current, ResourcesHelper.GetValue("ConditionalFormattingDialogViewModel_PasteIncompatibleFormattings_0_", droppedFormattingsCount));
        }
    }

    private void OnAddOrBlockAndConditionCommandExecuted(object parameter)
    {
        // Parameters that are not an OrBlockItem are ignored.
        if (parameter is OrBlockItem data)
            data.AndBlockConditionItems.Add(new ContitionBlockItem());
    }

    private void OnAddOrConditionBlockCommandExecuted(object parameter)
    {
        // A new OR block is seeded with one empty condition, so it never starts out empty.
        OrBlockItem orBlockItem = new OrBlockItem();
        orBlockItem.AndBlockConditionItems.Add(new ContitionBlockItem());
        SelectedRule.OrBlockItems.Add(orBlockItem);
    }

    private void OnDeleteConditionBlockCommandExecuted(object parameter)
    {
        if (Convert.ToString(parameter) == "andBlock")
        {
            // Deleting the main AND block replaces it with the first OR block, when one exists,
            // and clears it otherwise. The remaining OR blocks replace the existing ones, as in
            // the single-condition delete above.
            if (SelectedRule.OrBlockItems.Count > 0)
            {
                ObservableCollection<OrBlockItem> orBlockItems = new ObservableCollection<OrBlockItem>();
                foreach (var bItem in SelectedRule.OrBlockItems)
                    orBlockItems.Add(bItem);

                var orBlockItem = orBlockItems.First();
                orBlockItems.Remove(orBlockItem);

                SelectedRule.AndBlockConditionItems.Clear();
                foreach (var item in orBlockItem.AndBlockConditionItems)
                    SelectedRule.AndBlockConditionItems.Add(item);

                SelectedRule.OrBlockItems.Clear();
                foreach (var blocks in orBlockItems)
                    SelectedRule.OrBlockItems.Add(blocks);
            }
            else
                SelectedRule.AndBlockConditionItems.Clear();
        }
        else
        {
            // Item1 is the block to remove and Item2 the list that holds it.
            var param = parameter as Tuple<object, object>;
            (param.Item2 as IList).Remove(param.Item1);
        }
    }

    private void OnAddFormattingCommandExecuted(object parameter)
    {
        // Picks the first property that the selected rule does not yet format, and falls back to
        // the first property when all are used. With [Color, Font] and Color already set, Font is
        // chosen; with both set, Color is added again.
        var prop =
            ThenBlockItemProperties.FirstOrDefault(p => !SelectedRule.ThenBlockItems.Any(a => a.Property.Equals(p))) ?? ThenBlockItemProperties.FirstOrDefault();
        SelectedRule.ThenBlockItems.Add(new ThenBlockItem(prop, prop.DefaultValue));
        // Scrolls the dialog to the end so the appended formatting is visible.
        ConditionalFormattingDialog.Current.MainScroller.ScrollToEnd();
    }

    #endregion

    

    private void ParseConditionalFormattingModel(ConditionalFormattingModel model)
    {
        // A null model leaves the rule list empty.
        if (model is null)
        {
            return;
        }

        var parsedModels = ParseConditionalFormattingRuleModels(model.Rules);
        foreach (Rule rule in parsedModels)
                Rules.Add(rule);
    }

    internal ConditionalFormattingModel CreateConditionalFormattingModel()
    {
        ConditionalFormattingModel model = new ConditionalFormattingModel();
        // The template designer flag and the source name go into the model so a data template
        // control can be told apart on output.
        model.IsDataTemplateControl = TemplateDesignerActive;

        if (TemplateDesignerActive)
            model.TemplateDataSourceName = ObjectContext.Get<DataElementInfo>(ObjectContextID.TemplateDesignerSource)?.Name;

        List<RuleModel> ruleModels = CreateConditionalFormattingRuleModels(Rules);
        model.Rules.AddRange(ruleModels);
        return model;
    }

    /// <summary>
    /// Turns stored rule models into editable rules. Conditions keep their raw left and right
    /// values, and the left value's data type is resolved from its data source. Formattings whose
    /// property name does not match any entry in ThenBlockItemProperties are skipped without
    /// notice.
    /// </summary>
    private List<Rule> ParseConditionalFormattingRuleModels(List<RuleModel> ruleModels)
    {
        List<Rule> parsedModels = new List<Rule>();

        foreach (RuleModel item in ruleModels)
        {
            Rule rule = new()
            {
                Title = item.Title
            };

            foreach (var andBlockBodyItem in item.AndBlockConditionItems)
            {
                var dataSourceName = andBlockBodyItem?.LeftValue?.DataSourceName;
                var dataSourceColumnName = andBlockBodyItem?.LeftValue?.DataSourceColumnName;
                var block = new ContitionBlockItem();
                block.LeftValue = andBlockBodyItem.LeftValue.RawValue;
                if (TemplateDesignerActive)
                {
                    // In the template designer, main AND conditions resolve their type against the
                    // template source, and only when the left value is marked parsed. The
                    // DataSourceName is then used as the column name. Otherwise, or when not
                    // parsed, the type falls back to String.
                    block.LeftValueType = ParseDataType((andBlockBodyItem.LeftValue?.IsParsed ?? false) ? ObjectContext.Get<DataElementInfo>(ObjectContextID.TemplateDesignerSource)?.Name : null, dataSourceName);
                }
                else
                    block.LeftValueType = ParseDataType(dataSourceName, dataSourceColumnName);

                block.Operator = andBlockBodyItem.Operator;
                block.RightValue = andBlockBodyItem.RightValue.RawValue;
                rule.AndBlockConditionItems.Add(block);
            }

            foreach (var orBlockItem in item.OrBlockItems)
            {
                OrBlockItem orBlock = new OrBlockItem();
                foreach (var andBlockBodyItem in orBlockItem.AndBlockConditionItems)
                {
                    var dataSourceName = andBlockBodyItem?.LeftValue?.DataSourceName;
                    var dataSourceColumnName = andBlockBodyItem?.LeftValue?.DataSourceColumnName;
                    var block = new ContitionBlockItem();
                    block.LeftValue = andBlockBodyItem.LeftValue.RawValue;
                    // OR block conditions always use the stored data source and column names, even
                    // in the template designer.
                    block.LeftValueType = ParseDataType(dataSourceName,dataSourceColumnName);
                    block.Operator = andBlockBodyItem.Operator;
                    block.RightValue = andBlockBodyItem.RightValue.RawValue;
                    orBlock.AndBlockConditionItems.Add(block);
                }

                rule.OrBlockItems.Add(orBlock);
            }

            foreach (ThenBlockItemModel thenBodyItem in item.ThenBlockItems)
            {
                ThenBlockItemProperty thenBlockItemProperty = ThenBlockItemProperties.FirstOrDefault(a => a.PropertyName == thenBodyItem.PropertyName);
                if (thenBlockItemProperty != null)
                {
                    ThenBlockItem thenBlockItem = new ThenBlockItem(thenBlockItemProperty, thenBodyItem.Value);
                    rule.ThenBlockItems.Add(thenBlockItem);
                }
            }

            parsedModels.Add(rule);
        }

        return parsedModels;
    }

    /// <summary>
    /// Converts editable rules into models for saving or the clipboard. Condition values are
    /// wrapped as they stand, and formatting values become strings.
    /// </summary>
    private List<RuleModel> CreateConditionalFormattingRuleModels(IList<Rule> rules)
    {
        List<RuleModel> ruleModels = new List<RuleModel>();

        foreach (Rule item in rules)
        {
            RuleModel ruleModel = new RuleModel();

            ruleModel.Title = item.Title;

            foreach (ContitionBlockItem andBlockBodyItem in item.AndBlockConditionItems)
            {
                ContitionBlockItemModel andBlockBodyItemModel = new ContitionBlockItemModel();
                andBlockBodyItemModel.LeftValue =new (andBlockBodyItem.LeftValue);
                andBlockBodyItemModel.Operator = andBlockBodyItem.Operator;
                andBlockBodyItemModel.RightValue= new (andBlockBodyItem.RightValue);
                ruleModel.AndBlockConditionItems.Add(andBlockBodyItemModel);
            }

            foreach (OrBlockItem orBlockItem in item.OrBlockItems)
            {
                OrBlockItemModel orBlockModel = new OrBlockItemModel();
                foreach (ContitionBlockItem andBlockBodyItem in orBlockItem.AndBlockConditionItems)
                {
                    var andBlockBodyItemModel = new ContitionBlockItemModel();
                    
                    andBlockBodyItemModel.LeftValue=new (andBlockBodyItem.LeftValue);
                    andBlockBodyItemModel.Operator = andBlockBodyItem.Operator;
                    andBlockBodyItemModel.RightValue = new (andBlockBodyItem.RightValue);
                    orBlockModel.AndBlockConditionItems.Add(andBlockBodyItemModel);
                }

                ruleModel.OrBlockItems.Add(orBlockModel);
            }

            foreach (ThenBlockItem thenBlockItem in item.ThenBlockItems)
            {
                var thenBlockItemModel = new ThenBlockItemModel();
                thenBlockItemModel.PropertyName = thenBlockItem.Property.PropertyName;
                // A property with an editor instance lets that editor produce the string.
                // Otherwise the value is formatted with invariant culture, so 1.5 is stored as
                // "1.5" under any UI culture.
                var modelValue = thenBlockItem.Property.EditorInstance != null
                    ? thenBlockItem.Property.EditorInstance.GetStringValueFromEditorValue(thenBlockItem)
                    : Convert.ToString(thenBlockItem.Value, CultureInfo.InvariantCulture);
                thenBlockItemModel.Value = modelValue;
                ruleModel.ThenBlockItems.Add(thenBlockItemModel);
            }

            ruleModels.Add(ruleModel);
        }

        return ruleModels;
    }

    private DataElementInfoTypes ParseDataType(string elementName, string columnName)
    {
        // String is the result when the element name is empty, no project data element has that
        // name, or the column lookup gives null.
        var columnType = DataElementInfoTypes.String;

        if (!string.IsNullOrEmpty(elementName))
        {
            var element = ObdenixProject.Package.Data.Elements.FirstOrDefault(e => elementName.Equals(e.Name, StringComparison.InvariantCulture));
            // A list element with a column name takes that column's data type. Any other matching
            // element, or a list element without a column, uses the element's own type.
            if (element is ListElementInfo listElement && !string.IsNullOrEmpty(columnName))
            {
                columnType = listElement.Columns[columnName]?.DataType ?? columnType;
            }
            else if (element != null)
            {
                columnType = element.GetElementType();
            }
        }

        return columnType;
    }

    public bool Validate()
    {
        // Only rule titles are checked. A list with no rules passes.
        if (Rules.Any(a => string.IsNullOrWhiteSpace(a.Title)))
        {
            MessageBoxHelper.Show(ConditionalFormattingDialog.Current, ResourcesHelper.GetValue("ConditionalFormattingDialogViewModel_TheRuleNameIsNotAValidName_"));
            return false;
        }

        return true;
    }

    private string GetValueSubPropertyValue(object value, string propertyName)
    {
        // Looks up a public property by exact name and returns its value as an invariant-culture
        // string. The result is null when the value is null or has no such property.
        PropertyInfo propertyInfo = value?.GetType().GetProperties().Where(a => a.Name == propertyName).FirstOrDefault();
        return propertyInfo != null ? Convert.ToString(propertyInfo.GetValue(value), CultureInfo.InvariantCulture) : null;
    }
}
