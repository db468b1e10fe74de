/*
 * Applies conditional formatting to WPF controls: each registered control carries a rule model
 * parsed from JSON, and its rules are evaluated when it is added or when
 * ApplyRulesByChangedDatasource reports a data source it depends on. A matching rule applies its
 * THEN items, which may be fixed values, one-way bindings to the shared Data, ObdenixXaml attached
 * properties or animations. A non-matching rule restores the values the control had before a rule
 * changed them. TryAddControl records which lower-cased data source names a control's conditions
 * read, then applies its rules at once or queues them until ApplyPendingControls marks the manager
 * initialized. Conditions compare two strings, taken from raw text, from the data-template row in
 * DataContext or from a named element of the shared Data, numerically, as booleans or ordinally.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Obdenix.Controls;
using Obdenix.Runtime.Controls;

namespace Obdenix.Runtime
{
    /// <summary>
    /// One instance serves one Data object and keeps registered controls in _controlHolders until
    /// each control unloads. A control is evaluated only when it is added, when its DataContext
    /// changes to an ObjectElement (data-template controls), or when a data source it depends on is
    /// reported as changed.
    /// </summary>
    public class ConditionalFormattingManager
    {
        /// <summary>
        /// Per-control state: the parsed rule model, the names of data sources that trigger
        /// re-evaluation, and snapshots of the values the rules have overwritten.
        /// </summary>
        public class ControlHolder
        {
            public FrameworkElement Control { get; }

            public ConditionalFormattingModel ConditionalFormattingModel { get; }

            /// <summary>
            /// Lower-cased names without duplicates, because ApplyRulesByChangedDatasource
            /// lower-cases its argument and then matches with an ordinal List.Contains. Entries are
            /// only ever added, never removed, while the holder lives.
            /// </summary>
            public List<string> DependantDataSources { get; } = [];
            
            /// <summary>
            /// One entry per property that a matching rule has changed, looked up
            /// case-insensitively by name. An entry is removed when SetControlDefaultValues
            /// restores its value, so the next matching rule takes a fresh snapshot.
            /// </summary>
            public List<TrackingPropertyHolder> ControlTrackingProperties { get; } = [];

            public ControlHolder(FrameworkElement control, ConditionalFormattingModel conditionalFormattingModel)
            {
                Control = control;
                ConditionalFormattingModel = conditionalFormattingModel;
            }
        }
        /// <summary>
        /// Snapshot of a control property as it was before the first matching rule wrote to it.
        /// </summary>
        public class TrackingPropertyHolder
        {
            public string PropertyName { get; }
            /// <summary>
            /// The value read from the control when the entry was created and put back by
            /// SetControlDefaultValues. For the attached-property path it is the result of
            /// GetValue.
            /// </summary>
            public object PropertyValue { get; }
            /// <summary>
            /// Cleared for all of a control's entries at the start of each ApplyRules pass, and set
            /// when a matching rule writes the property. This keeps a later non-matching rule in
            /// the same pass from undoing an earlier match.
            /// </summary>
            public bool IsUpdated { get; set; }

            public TrackingPropertyHolder(string propertyName, object propertyValue)
            {
                PropertyName = propertyName;
                PropertyValue = propertyValue;
            }
        }

        /// <summary>
        /// Used as the Source of every binding created for data-source THEN items, so binding paths
        /// start at a data source name.
        /// </summary>
        private readonly Data _data;
        /// <summary>
        /// Data elements searched by name, case-insensitively, for condition values, template
        /// sources and row indexes.
        /// </summary>
        private readonly DataElementCollection _elements;

        /// <summary>
        /// Controls with registered rules. Membership is checked with Equals on the control, so a
        /// control is held at most once.
        /// </summary>
        private readonly List<ControlHolder> _controlHolders = [];

        /// <summary>
        /// Holders added before initialization; ApplyPendingControls evaluates them and empties the
        /// list.
        /// </summary>
        public List<ControlHolder> PendingControls = [];

        /// <summary>
        /// Set by ApplyPendingControls. Until then TryAddControl queues new holders instead of
        /// evaluating them.
        /// </summary>
        public bool IsInitialized;

        public ConditionalFormattingManager(Data data)
        {
            _data = data;
            // Null-conditional, so a null Data yields a null element collection here rather than
            // an exception.
            _elements = data?.Elements;
        }

        /// <summary>
        /// Registers a control only if it is not yet held and its JSON yields a model with at least
        /// one rule, at least one AND condition and at least one THEN item; otherwise nothing
        /// happens. Both counts are taken over all rules together, so one rule may supply the
        /// condition and another the THEN item.
        /// </summary>
        internal void TryAddControl(FrameworkElement control, string conditionalFormattingJson)
        {
            if (_controlHolders.Any(a => a.Control.Equals(control)))
            {
                return;
            }

            if (!string.IsNullOrEmpty(conditionalFormattingJson))
            {
                var model = ConditionalFormattingConverter.FromJsonRepresentation(conditionalFormattingJson);
                if (model != null && model.Rules.Count > 0)
                {
                    if(model.Rules.SelectMany(r => r.AndBlockConditionItems).Any())
                        if (model.Rules.SelectMany(r => r.ThenBlockItems).Any())
                        {
                            var controlHolder = new ControlHolder(control, model);
                            // The Unloaded handler removes the holder and both handlers, so a
                            // control that loads again must be added again to be formatted.
                            control.Unloaded += Control_Unloaded;
                            _controlHolders.Add(controlHolder);

                            // A data-template control reads its left-hand values from the row in
                            // its DataContext, so its dependencies can be worked out only once
                            // that row is an ObjectElement. Until then, the DataContextChanged
                            // handler waits for it.
                            if (model.IsDataTemplateControl)
                            {
                                control.DataContextChanged += Control_DataContextChanged;

                                if (control.DataContext is ObjectElement)
                                {
                                    AddDependantDatasources(controlHolder);
                                }
                            }
                            else
                            {
                                AddDependantDatasources(controlHolder);
                            }

                            // Holders registered before ApplyPendingControls runs are only queued;
                            // after it runs they are evaluated at once.
                            if (IsInitialized)
                            {
                                ApplyRules(new[]{controlHolder});
                            }
                            else
                            {
                                PendingControls.Add(controlHolder);
                            }
                        }
                }
            }
        }

        /// <summary>
        /// Evaluates each queued holder in order, one at a time, then clears the queue and marks
        /// the manager initialized, so later TryAddControl calls evaluate immediately.
        /// </summary>
        public void ApplyPendingControls()
        {
            foreach (var controlHolder in PendingControls)
            {
                ApplyRules(new[] { controlHolder });
            }

            // The queue is cleared after the loop rather than inside it, so no holder is removed
            // while the list is being enumerated.
            PendingControls.Clear();
            IsInitialized = true;
        }

        /// <summary>
        /// Drops the control's holder and detaches both handlers. Removing the DataContextChanged
        /// handler does nothing for controls that never subscribed to it.
        /// </summary>
        private void Control_Unloaded(object sender, RoutedEventArgs e)
        {
            var control = sender as FrameworkElement;

            var controlHolder = _controlHolders.FirstOrDefault(a => a.Control.Equals(control));

            if (controlHolder != null)
            {
                _controlHolders.Remove(controlHolder);
            }

            control.Unloaded -= Control_Unloaded;
            control.DataContextChanged -= Control_DataContextChanged;
        }

        /// <summary>
        /// Runs for data-template controls when a new row is assigned; a DataContext that is not an
        /// ObjectElement is ignored. Dependencies found for the new row are added to those already
        /// recorded, and all of the control's rules are then evaluated against that row.
        /// </summary>
        private void Control_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var control = sender as FrameworkElement;
            if (control.DataContext is not ObjectElement)
            {
                return;
            }

            var controlHolder = _controlHolders.FirstOrDefault(a => a.Control.Equals(control));

            AddDependantDatasources(controlHolder);
            ApplyRules(new[]{controlHolder});
        }

        /// <summary>
        /// Collects the data source names whose change should re-run this control's rules, from the
        /// AND conditions of every rule and of every OR block.
        /// </summary>
        private void AddDependantDatasources(ControlHolder controlHolder)
        {
            var rules = controlHolder.ConditionalFormattingModel.Rules;

            var references = new List<string>();

            List<ContitionBlockItemModel> condtionBlocks = [.. rules.SelectMany(r => r.AndBlockConditionItems)];
            condtionBlocks.AddRange(rules.SelectMany(r => r.OrBlockItems.SelectMany(ob => ob.AndBlockConditionItems)));

            // For a data-template control the left side is read from the DataContext row, so
            // instead of its own name the list holding that row is recorded. Right-side data
            // sources are added too, because the right side is always read from the shared Data.
            if (controlHolder.ConditionalFormattingModel.IsDataTemplateControl)
            {
                // Nothing is recorded when no condition side is parsed, since raw values cannot
                // change.
                if (condtionBlocks.Any(a => a.LeftValue.IsParsed || a.RightValue.IsParsed))
                {
                    var objElement = controlHolder.Control.DataContext;
                    DataElement templateSourceElement = null;
                    // Finds the first ListElement whose Items contain the DataContext object. The
                    // item count is read once, before the loop starts.
                    foreach (var element in _elements)
                    {
                        if (element is ListElement listElement)
                        {
                            for (int i = listElement.Items.Count, j = 0; j < i; j++)
                            {
                                if (listElement.Items[j] == objElement)
                                {
                                    templateSourceElement = element;
                                    break;
                                }
                            }
                        }
                        if (templateSourceElement is not null)
                        {
                            break;
                        }
                    }
                    // If no list holds the row, the model's template data source name is looked up
                    // instead. If that also fails, only right-side sources are recorded.
                    if (templateSourceElement is null)
                    {
                        var dataSourceName = controlHolder.ConditionalFormattingModel.TemplateDataSourceName;
                        templateSourceElement = _elements.FirstOrDefault(el => el.Name.Equals(dataSourceName, StringComparison.OrdinalIgnoreCase));
                    }
                    if (templateSourceElement != null)
                    {
                        references.Add(templateSourceElement.Name.ToLowerInvariant());
                    }

                    // Right-side names are compared case-insensitively with those already
                    // collected, and are added in lower case.
                    foreach (var conditionBlock in condtionBlocks)
                    {
                        if(conditionBlock.RightValue.IsParsed)
                            if (!references.Contains(conditionBlock.RightValue.DataSourceName,  StringComparison.OrdinalIgnoreCase))
                            {
                                references.Add(conditionBlock.RightValue.DataSourceName.ToLowerInvariant());
                            }
                    }
                }
            }
            else
            {
                // Outside a data template both sides are read from the shared Data, so both parsed
                // names are recorded. Duplicates are removed below.
                foreach (var conditionBlock in condtionBlocks)
                {
                    if (conditionBlock.LeftValue.IsParsed)
                    {
                        references.Add(conditionBlock.LeftValue.DataSourceName.ToLowerInvariant());
                    }
                    if (conditionBlock.RightValue.IsParsed)
                    {
                        references.Add(conditionBlock.RightValue.DataSourceName.ToLowerInvariant());
                    }
                }
            }

            // Removes duplicates within this pass. The loop below also skips names recorded by an
            // earlier call, for example one made after a DataContext change.
            references = [.. references.Distinct()];

            foreach (var reference in references)
            {
                if (!controlHolder.DependantDataSources.Contains(reference))
                {
                    controlHolder.DependantDataSources.Add(reference);
                }
            }
        }

        /// <summary>
        /// Entry point for data changes. The name is lower-cased to match DependantDataSources, and
        /// only holders listing it are evaluated; a null name throws. Example: "Orders" reaches
        /// holders that recorded "orders".
        /// </summary>
        public void ApplyRulesByChangedDatasource(string dataSourceName)
        {
            dataSourceName = dataSourceName.ToLowerInvariant();
            // Only holders still registered are evaluated, since unloaded controls have already
            // been removed from _controlHolders.
            var controlsToCheck = _controlHolders.Where(c => c.DependantDataSources.Contains(dataSourceName)).ToList();
            ApplyRules(controlsToCheck);
        }

        /// <summary>
        /// Evaluates every rule of each holder in model order. A matching rule writes its THEN
        /// items; a non-matching rule restores the properties it names unless a matching rule
        /// already wrote them in this pass. So a matching rule wins over a non-matching one in
        /// either order, and when several rules match, the last value written stays.
        /// </summary>
        private void ApplyRules(IList<ControlHolder> controlHolders)
        {
            foreach (var controlHolder in controlHolders)
            {
                // Clearing the flags first makes IsUpdated mean "written by a matching rule in
                // this pass".
                controlHolder.ControlTrackingProperties.ForEach(p => p.IsUpdated = false);

                foreach (var rule in controlHolder.ConditionalFormattingModel.Rules)
                {
                    if (RuleConditionsValid(controlHolder, rule))
                    {
                        SetDefinedFormattings(controlHolder, rule);
                    }
                    else
                    {
                        SetControlDefaultValues(controlHolder, rule);
                    }
                }
            }
        }

        /// <summary>
        /// Restores the snapshot values of properties that this rule's THEN items name and that no
        /// matching rule has written in the current pass, matching names case-insensitively.
        /// Restored entries are dropped from the tracking list.
        /// </summary>
        private void SetControlDefaultValues(ControlHolder controlHolder, RuleModel rule)
        {
            var control = controlHolder.Control;
            // A running animation is stopped when a rule that defines animation does not match.
            if (rule.ThenBlockItems.Any(tb => tb.PropertyName == "Animation" || tb.PropertyName == "AnimationLoopType"))
                control.StopAnimation();
            // With no snapshots, no rule has changed anything on this control, so there is nothing
            // to restore.
            if (controlHolder.ControlTrackingProperties.Count == 0)
            {
                return;
            }

            // Lazy sequence, enumerated again for each candidate in the filter below.
            var ruleDefinedProperties = rule.ThenBlockItems.Select(tb => tb.PropertyName.ToLowerInvariant());

            // ToList is needed because entries are removed from ControlTrackingProperties inside
            // the loop.
            var resetCandidates = controlHolder.ControlTrackingProperties
                    .Where(p => !p.IsUpdated && ruleDefinedProperties.Contains(p.PropertyName.ToLowerInvariant()))
                    .ToList();

            foreach (var property in resetCandidates)
            {
                // Case-sensitive lookup by the stored name, which for the CLR path is the name the
                // PropertyInfo reported when the snapshot was taken.
                var propertyInfo = control.GetType().GetProperty(property.PropertyName);
                if(propertyInfo is not null)
                {
                    // An entry is removed only after a successful write. One found neither as a
                    // CLR property nor as an ObdenixXaml attached property stays tracked and is
                    // tried again on a later pass.
                    propertyInfo.SetValue(controlHolder.Control, property.PropertyValue);
                    controlHolder.ControlTrackingProperties.Remove(property);
                }
                else
                {
                    // Names that are not CLR properties of the control are looked up as attached
                    // properties on ObdenixXaml, the same fallback that SetDefinedFormattings
                    // uses when it applies them.
                    var xamlAttachedProperty = GetObdenixXamlAttachedProperty(property.PropertyName);
                    if (xamlAttachedProperty is not null)
                    {
                        controlHolder.Control.SetValue(xamlAttachedProperty, property.PropertyValue);
                        controlHolder.ControlTrackingProperties.Remove(property);
                    }
                }
            }
        }

        /// <summary>
        /// A rule matches if all its AND conditions hold; otherwise it still matches if any OR
        /// block with at least one condition has all of its conditions hold. A condition whose
        /// value cannot be read counts as false. A rule with no AND conditions matches without its
        /// OR blocks being looked at, since the first loop then leaves result true.
        /// </summary>
        private bool RuleConditionsValid(ControlHolder controlHolder, RuleModel rule)
        {
            var result = true;

            foreach (var conditionBlock in rule.AndBlockConditionItems)
            {
                if (!GetConditionLeftAndRightValues(out var leftValue, out var rightValue, conditionBlock, controlHolder))
                {
                    result = false;
                    break;
                }

                if (!ConditionBlockValid(leftValue, rightValue, conditionBlock.Operator))
                {
                    result = false;
                    break;
                }
            }

            if (!result)
            {
                // Without OR blocks, the failed AND result stands. Empty OR blocks are skipped and
                // can never make the rule match.
                if (rule.OrBlockItems.Any())
                {
                    result = false;
                    foreach (var orBlockItem in rule.OrBlockItems)
                    {
                        if (!orBlockItem.AndBlockConditionItems.Any())
                        {
                            continue;
                        }

                        var orBlockItemResult = true;
                        foreach (var conditionBlock in orBlockItem.AndBlockConditionItems)
                        {
                            if (!GetConditionLeftAndRightValues(out var leftValue, out var rightValue, conditionBlock, controlHolder))
                            {
                                orBlockItemResult = false;
                                break;
                            }

                            if (!ConditionBlockValid(leftValue, rightValue, conditionBlock.Operator))
                            {
                                orBlockItemResult = false;
                                break;
                            }
                        }

                        // The first OR block whose conditions all hold makes the rule match, and
                        // the remaining blocks are not evaluated.
                        if (orBlockItemResult)
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
           
            return result;
        }

        /// <summary>
        /// Produces the two strings to compare: an unparsed side is its RawValue text, and a parsed
        /// side is read through GetValueFromDataSource. The right side is read with the flag set,
        /// so inside a data template only the left side comes from the DataContext row. Returns
        /// false as soon as a read fails; if the left read fails, rightValue is still null.
        /// </summary>
        private bool GetConditionLeftAndRightValues(out string leftValue, out string rightValue, ContitionBlockItemModel condition, ControlHolder controlHolder)
        {
            rightValue = null;
            leftValue = null;

            if (!condition.LeftValue.IsParsed)
            {
                leftValue = condition.LeftValue.RawValue;
            }
            else
            {
                if (!GetValueFromDataSource(out leftValue, condition.LeftValue, controlHolder))
                {
                    return false;
                }
            }

            if (!condition.RightValue.IsParsed)
            {
                rightValue = condition.RightValue.RawValue;
            }
            else
            {
                if (!GetValueFromDataSource(out rightValue, condition.RightValue, controlHolder, true))
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Reads one condition operand as a string. Inside a data template with the flag off, it
        /// takes the DataContext row's property of that name. Otherwise it takes the named element
        /// of the shared Data: either its whole value or, for list types, the cell at RowIndex and
        /// DataSourceColumnName. A null value gives a null string but still counts as success.
        /// </summary>
        private bool GetValueFromDataSource(out string value, ConditionBlockValueDataModel contitionBlock, ControlHolder controlHolder, bool outOfDataTemplateDataSourceBidingEnabled = false)
        {
            value = null;
            if (controlHolder.ConditionalFormattingModel.IsDataTemplateControl && !outOfDataTemplateDataSourceBidingEnabled)
            {
                // If DataContext is not yet an ObjectElement, or the row has no such property, the
                // read fails.
                if (controlHolder.Control.DataContext is ObjectElement dataElements)
                {
                    // Property names match case-insensitively, and the first property with that
                    // name wins.
                    var element = dataElements.Properties.FirstOrDefault(el => el.Name.Equals(contitionBlock.DataSourceName, StringComparison.OrdinalIgnoreCase));
                    if(element != null)
                    {
                        value = element.Value?.ToString();
                        return true;
                    }
                }
                return false;
            }

            // Elements match by name case-insensitively. A missing element makes the condition
            // fail rather than compare against null.
            var dataElement = _elements.FirstOrDefault(el => el.Name.Equals(contitionBlock.DataSourceName, StringComparison.OrdinalIgnoreCase));
            if (dataElement is null)
            {
                return false;
            }

            if (!contitionBlock.IsListType)
            {
                value = dataElement.Value?.ToString();
                return true;
            }

            // A list-type reference needs the element's value to be an ObjectElementCollection;
            // any other value makes the read fail.
            var listElement = dataElement.Value as ObjectElementCollection;
            if (listElement is null)
            {
                return false;
            }

            //during control user controll controlHolder.Control.DataContext is null so we need to get index of row for datasource
            if (outOfDataTemplateDataSourceBidingEnabled && contitionBlock.RawValue.Contains("[index]"))
            {
                // Example: a control whose DataContext is row 2 of this list gets index 2. If the
                // row is not in this list, the fallback below takes its position in the first list
                // that holds it, or -1 when no list does.
                var index = listElement?.IndexOf(controlHolder.Control.DataContext as ObjectElement) ?? -1;
                if(index == -1)
                {
                    //if entire control is part of header, footer or group header it is outside Listelement in this case we need to find index of row from Listelemnets
                    index = _elements.Select(el => el.Value as ObjectElementCollection).Select(list => list?.IndexOf(controlHolder.Control.DataContext as ObjectElement) ?? -1).Where(i => i != -1).DefaultIfEmpty(-1).First();
                }
                // The index is written back into the condition model and is used by later
                // evaluations of this condition until it is overwritten. Without the [index]
                // marker, the RowIndex already stored in the model is used as is.
                contitionBlock.RowIndex = index;
            }

            // Out-of-range rows, including -1 from a failed lookup, make the read fail. Example: a
            // list of 3 rows accepts indexes 0 to 2.
            if (contitionBlock.RowIndex < 0 || listElement.Count <= contitionBlock.RowIndex)
            {
                return false;
            }

            // The row's properties are indexed by column name; a missing cell is treated as a
            // failed read.
            var cellElement = listElement[contitionBlock.RowIndex].Properties[contitionBlock.DataSourceColumnName];
            if (cellElement is null)
            {
                return false;
            }
            value = cellElement.Value?.ToString();
            return true;
        }
        /// <summary>
        /// Tries three readings in turn. If both strings parse as invariant doubles and
        /// IsStringComparison() is false, they are compared numerically. Otherwise, if both parse
        /// as booleans, only EQ and NE apply. Otherwise they are compared ordinally as strings.
        /// Example: "10" GT "9" holds numerically, although as strings "10" sorts before "9". An
        /// operator a path does not handle returns false.
        /// </summary>
        private bool ConditionBlockValid(string leftValue, string rightValue, ObdenixRuleChangerDataOperators operatorValue)
        {
            // NumberStyles.Any accepts group separators, signs and exponents, so "1,000" and "1e3"
            // both read as 1000. If only one side is numeric, the comparison falls through to the
            // later paths.
            if (double.TryParse(leftValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var left) && double.TryParse(rightValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var right) && !operatorValue.IsStringComparison())
            {
                switch (operatorValue)
                {
                    case ObdenixRuleChangerDataOperators.LT:
                        if (!(left < right))
                        {
                            return false;                            
                        }
                        break;
                    case ObdenixRuleChangerDataOperators.LE:
                        if (!(left <= right))
                        {
                            return false;
                        }
                        break;
                    case ObdenixRuleChangerDataOperators.EQ:
                        if (!(left == right))
                        {
                            return false;
                        }
                        break;
                    case ObdenixRuleChangerDataOperators.NE:
                        if (!(left != right))
                        {
                            return false;
                        }
                        break;
                    case ObdenixRuleChangerDataOperators.GE:
                        if (!(left >= right))
                        {
                            return false;
                        }
                        break;
                    case ObdenixRuleChangerDataOperators.GT:
                        if (!(left > right))
                        {
                            return false;
                        }
                        break;
                    default:
                        return false;
                }

                return true;
            }

            // bool.TryParse accepts "true" and "false" in any letter case, so "True" EQ "true"
            // holds. Ordering operators on booleans give false.
            if (bool.TryParse(leftValue, out var lV) && bool.TryParse(rightValue, out var rV) && !operatorValue.IsStringComparison())
            {
                switch (operatorValue)
                {
                    case ObdenixRuleChangerDataOperators.EQ:
                        if (!(lV == rV))
                        {
                            return false;
                        }
                        break;
                    case ObdenixRuleChangerDataOperators.NE:
                        if (!(lV != rV))
                        {
                            return false;
                        }
                        break;
                    default:
                        return false;
                }
                return true;
            }

            // Empty strings become null, so an empty value and a missing one compare equal:
            // string.Compare orders null before every string and treats two nulls as equal.
            if (leftValue.IsNullOrEmpty())
            {
                leftValue = null;
            }

            if (rightValue.IsNullOrEmpty())
            {
                rightValue = null;
            }

            // Ordinal, so the comparison is case-sensitive. "a" GT "B" holds because 'a' (97) has
            // a higher code than 'B' (66).
            var compareResult = string.Compare(leftValue, rightValue, StringComparison.Ordinal);
            switch (operatorValue)
            {
                case ObdenixRuleChangerDataOperators.LT:
                    if (!(compareResult < 0))
                    {
                        return false;
                    }
                    break;
                case ObdenixRuleChangerDataOperators.LE:
                    if (!(compareResult <= 0))
                    {
                        return false;
                    }
                    break;
                case ObdenixRuleChangerDataOperators.EQ:
                    if (compareResult != 0)
                    {
                        return false;
                    }
                    break;
                case ObdenixRuleChangerDataOperators.NE:
                    if (compareResult == 0)
                    {
                        return false;
                    }
                    break;
                case ObdenixRuleChangerDataOperators.GE:
                    if (!(compareResult >= 0))
                    {
                        return false;
                    }
                    break;
                case ObdenixRuleChangerDataOperators.GT:
                    if (!(compareResult > 0))
                    {
                        return false;
                    }
                    break;
                // The substring operators need both sides non-empty, since empty values were
                // turned into null above.
                case ObdenixRuleChangerDataOperators.StartWith:
                    if (!(leftValue != null && rightValue != null && leftValue.StartsWith(rightValue, StringComparison.Ordinal)))
                    {
                        return false;
                    }
                    break;
                case ObdenixRuleChangerDataOperators.EndsWith:
                    if (!(leftValue != null && rightValue != null && leftValue.EndsWith(rightValue, StringComparison.Ordinal)))
                    {
                        return false;
                    }
                    break;
                case ObdenixRuleChangerDataOperators.Contains:
                    if (!(leftValue != null && rightValue != null && leftValue.IndexOf(rightValue, StringComparison.Ordinal) >= 0))
                    {
                        return false;
                    }
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Applies a matching rule's THEN items in order. Animation items start animations, names
        /// of CLR properties on the control are set or bound, remaining names are tried as
        /// ObdenixXaml attached properties, and unknown names are skipped. Before the first write
        /// to a property, its current value is snapshotted for SetControlDefaultValues. Being async
        /// void, it is not awaited by ApplyRules: once a script evaluation awaits without
        /// completing, the caller moves on and the rest of this method finishes later.
        /// </summary>
        private async void SetDefinedFormattings(ControlHolder controlHolder, RuleModel rule)
        {
            var control = controlHolder.Control;
            var controlType = control.GetType();

            foreach (var thenBlockItemModel in rule.ThenBlockItems)
            {
                // Exact, case-sensitive lookup among the control type's public properties.
                var controlTypeProperty = controlType.GetProperty(thenBlockItemModel.PropertyName);

                // An Animation item is always handled here, whether or not the control has a
                // property of that name.
                if(thenBlockItemModel.PropertyName == "Animation")
                {
                    var animationName = (string)ConvertPropertyValue(typeof(string), thenBlockItemModel.Value);
                    // A null or empty animation name starts nothing.
                    if (animationName.IsNotNullOrEmpty())
                    {
                        var loopTypeThenModel = rule.ThenBlockItems.FirstOrDefault(x => x.PropertyName == "AnimationLoopType");
                        // The loop type comes from a sibling AnimationLoopType item, parsed as a
                        // CustomAnimationLoopTypes member name and passed on as its number.
                        // Without such an item, 1 is passed.
                        var animationLoopType = loopTypeThenModel != null ? (int)Enum.Parse(typeof(CustomAnimationLoopTypes), loopTypeThenModel.Value) : 1;
                        controlHolder.Control.Animate(animationName, AnimationTriggerTypes.ManualByScript, animationLoopType);
                    }
                } else if (thenBlockItemModel.PropertyName == "AnimationLoopType" && rule.ThenBlockItems.FirstOrDefault(x => x.PropertyName == "Animation") == null)
                {
                    // An AnimationLoopType item with no Animation item in the same rule calls the
                    // Animate overload that takes no animation name.
                    var animationLoopType = (int)Enum.Parse(typeof(CustomAnimationLoopTypes), thenBlockItemModel.Value);
                    controlHolder.Control.Animate(AnimationTriggerTypes.ManualByScript, animationLoopType);
                }
                else if (controlTypeProperty != null)
                {
                    var valueToApply = ConvertPropertyValue(controlTypeProperty.PropertyType, thenBlockItemModel.Value);

                    // The snapshot is taken only when no entry exists. Repeated matches therefore
                    // keep the value from before the first change, not a value some rule wrote.
                    var controlTrackingProperty = controlHolder.ControlTrackingProperties.FirstOrDefault(dv => dv.PropertyName.ToLowerInvariant() == controlTypeProperty.Name.ToLowerInvariant());
                    if(controlTrackingProperty == null)
                    {
                        controlTrackingProperty = new TrackingPropertyHolder(controlTypeProperty.Name, controlTypeProperty.GetValue(control));
                        controlHolder.ControlTrackingProperties.Add(controlTrackingProperty);
                    }

                    // A parsed item binds the property one way to a data source path on _data
                    // instead of assigning a fixed value.
                    if (thenBlockItemModel.IsParsed)
                    {
                        // RowIndex from the model is used unless the value contains the [index]
                        // marker; in that case the index is worked out from the DataContext row.
                        var elementRowIndex = thenBlockItemModel.RowIndex;
                        //during control user controll controlHolder.Control.DataContext is null so we need to get index of row for datasource
                        if (thenBlockItemModel.Value.Contains("[index]"))
                        {
                            var templateSourceElement = _elements.FirstOrDefault(el => el.Name.Equals(thenBlockItemModel.DataSourceName, StringComparison.OrdinalIgnoreCase));

                            // If the named data source is missing, the row is searched for in
                            // all lists.
                            var index = (templateSourceElement?.Value as ObjectElementCollection)?.IndexOf(controlHolder.Control.DataContext as ObjectElement) ?? -1;
                            // When no list holds the row, FirstOrDefault yields 0, so the binding
                            // then points at row 0.
                            if (index == -1)
                            {
                                //if entire control is part of header, footer or group header it is outside Listelement in this case we need to find index of row from Listelemnets
                                index = _elements.Select(el => el.Value as ObjectElementCollection).Select(list => list?.IndexOf(controlHolder.Control.DataContext as ObjectElement) ?? -1).Where(i => i != -1).FirstOrDefault();
                            }
                            elementRowIndex = index;
                        }

                        // The dependency property is found by the WPF convention of a public
                        // static field named after the property plus "Property", including fields
                        // declared on base classes. Without such a field nothing is bound, but the
                        // entry is still marked updated.
                        var propertyStaticField = control.GetType().GetField(controlTypeProperty.Name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);

                        if (propertyStaticField != null)
                        {
                            var dependencyProperty = propertyStaticField.GetValue(null) as DependencyProperty;

                            if (dependencyProperty != null)
                            {
                                // Example: DataSourceName "orders", row 3 and column "Total" give
                                // the path "orders[3].Total". A non-list item binds to the data
                                // source name alone.
                                var binding = thenBlockItemModel.IsListType ? new Binding(thenBlockItemModel.DataSourceName + $"[{elementRowIndex}].{thenBlockItemModel.DataSourceColumnName}") : new Binding(thenBlockItemModel.DataSourceName);
                                binding.Source = _data;
                                binding.Mode = BindingMode.OneWay;

                                BindingOperations.SetBinding(control, dependencyProperty, binding);

                                // A ForcePropertyCallbackAttribute names a method on the control
                                // that is invoked without arguments after binding. If no method of
                                // that name exists, nothing is called.
                                var forcePropertyCallbackAttribute = controlTypeProperty.GetCustomAttribute<ForcePropertyCallbackAttribute>();
                                if (forcePropertyCallbackAttribute is not null)
                                {
                                    var propertyCallbackMethodInfo = controlType.GetMethod(forcePropertyCallbackAttribute.CallbackMethodName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                                    _ = propertyCallbackMethodInfo?.Invoke(control, null);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Values that contain script code are evaluated first, and the property is
                        // set through the dispatcher.
                        if (ScriptHelper.ContainsCode(valueToApply.ToString()))
                        {
                            // The text first goes through EvalPreparedTextAsync. Its result is
                            // then evaluated by EvalTextAsync under a new name made from a GUID
                            // with the hyphens removed.
                            var evaluated = await ScriptHelper.EvalPreparedTextAsync(new PreparedText(valueToApply.ToString()));
                            var evalResult = await ScriptHelper.EvalTextAsync(Guid.NewGuid().ToString().Replace("-", string.Empty), evaluated, false);

                            var scriptableText = evalResult;
                            // The write goes through the application dispatcher because it happens
                            // after awaits. The evaluated result is assigned as it is, without
                            // ConvertPropertyValue.
                            Application.Current.Dispatcher.Invoke(() => controlTypeProperty.SetValue(control, scriptableText));
                        }
                        else
                        {
                            controlTypeProperty.SetValue(controlHolder.Control, valueToApply);
                        }                        

                        var forcePropertyCallbackAttribute = controlTypeProperty.GetCustomAttribute<ForcePropertyCallbackAttribute>();
                        if (forcePropertyCallbackAttribute is not null)
                        {
                            var propertyCallbackMethodInfo = controlType.GetMethod(forcePropertyCallbackAttribute.CallbackMethodName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                            _ = propertyCallbackMethodInfo?.Invoke(control, null);
                        }
                    }  
                    
                    // Set after the write or binding attempt, so a later failing rule in the same
                    // pass keeps this value. For script values this happens only once evaluation
                    // has finished.
                    controlTrackingProperty.IsUpdated = true;
                }
                else if(controlTypeProperty == null)
                {
                    // Names that are not CLR properties are tried as ObdenixXaml attached
                    // properties. They are handled like the CLR path, but without script
                    // evaluation or the forced callback.
                    var xamlAttachedProperty = GetObdenixXamlAttachedProperty(thenBlockItemModel.PropertyName);
                    if(xamlAttachedProperty is not null)
                    {
                        var valueToApply = ConvertPropertyValue(xamlAttachedProperty.PropertyType, thenBlockItemModel.Value);

                        // Tracked under the THEN item's own name, which SetControlDefaultValues
                        // later resolves through the same attached-property lookup.
                        var controlTrackingProperty = controlHolder.ControlTrackingProperties.FirstOrDefault(dv => dv.PropertyName.ToLowerInvariant() == thenBlockItemModel.PropertyName.ToLowerInvariant());
                        if (controlTrackingProperty == null)
                        {
                            controlTrackingProperty = new TrackingPropertyHolder(thenBlockItemModel.PropertyName, control.GetValue(xamlAttachedProperty));
                            controlHolder.ControlTrackingProperties.Add(controlTrackingProperty);
                        }

                        if (thenBlockItemModel.IsParsed)
                        {
                            var elementRowIndex = thenBlockItemModel.RowIndex;
                            //during control user controll controlHolder.Control.DataContext is null so we need to get index of row for datasource
                            if (thenBlockItemModel.Value.Contains("[index]"))
                            {
                                var templateSourceElement = _elements.FirstOrDefault(el => el.Name.Equals(thenBlockItemModel.DataSourceName, StringComparison.OrdinalIgnoreCase));

                                var index = (templateSourceElement?.Value as ObjectElementCollection)?.IndexOf(controlHolder.Control.DataContext as ObjectElement) ?? -1;
                                if (index == -1)
                                {
                                    //if entire control is part of header, footer or group header it is outside Listelement in this case we need to find index of row from Listelemnets
                                    index = _elements.Select(el => el.Value as ObjectElementCollection).Select(list => list?.IndexOf(controlHolder.Control.DataContext as ObjectElement) ?? -1).Where(i => i != -1).FirstOrDefault();
                                }
                                elementRowIndex = index;
                            }

                            var binding = thenBlockItemModel.IsListType ? new Binding(thenBlockItemModel.DataSourceName + $"[{elementRowIndex}].{thenBlockItemModel.DataSourceColumnName}") : new Binding(thenBlockItemModel.DataSourceName);
                            binding.Source = _data;
                            binding.Mode = BindingMode.OneWay;

                            // The binding targets the attached property on this control, with the
                            // same path rules as the CLR branch.
                            BindingOperations.SetBinding(control, xamlAttachedProperty, binding);
                        }
                        else
                        {
                            control.SetValue(xamlAttachedProperty, valueToApply);
                        }

                        controlTrackingProperty.IsUpdated = true;
                    }
                }
            }
        }

        /// <summary>
        /// This looks up the ObdenixXaml attached property with the given name, or returns null if
        /// there is none.
        /// </summary>
        private static DependencyProperty GetObdenixXamlAttachedProperty(string propertyName)
        {
            // Searches only public static fields declared on ObdenixXaml. A field holding anything
            // other than a DependencyProperty gives null.
            return typeof(ObdenixXaml).GetField(propertyName + "Property", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as DependencyProperty;
        }

        /// <summary>
        /// Turns a THEN item's text into a value of the target type. Brushes, numbers, booleans,
        /// Visibility, Thickness and CornerRadius are parsed, strings pass through, and enums are
        /// parsed by member name; any other type gives null. Parse failures for numbers, booleans
        /// and colors throw, and only enum failures are caught.
        /// </summary>
        private static object ConvertPropertyValue(Type propertyType, string value)
        {
            if (propertyType == typeof(Brush))
            {
                if (value == null)
                    return null;

                // Text that ColorHelper reads as a linear gradient takes precedence. Otherwise the
                // text is read as a single color, such as "#FF0000" or a named color like "Red".
                var brush = ColorHelper.StringToLinearGradientBrush(value);

                if (brush != null)
                    return brush;

                return new SolidColorBrush((Color)ColorConverter.ConvertFromString(value));
            }

            if (propertyType == typeof(double))
                return double.Parse(value, NumberStyles.Any, CultureInfo.InvariantCulture);

            if (propertyType == typeof(int))
                return int.Parse(value, NumberStyles.Any, CultureInfo.InvariantCulture);

            if (propertyType == typeof(bool))
                return bool.Parse(value);

            if (propertyType == typeof(string))
                return value;

            // Visibility is given as a boolean: "true" gives Visible and "false" gives Collapsed,
            // never Hidden.
            if (propertyType == typeof(Visibility))
                if (bool.Parse(value))
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;

            // Comma-separated. One number gives a uniform thickness, and four give left, top,
            // right and bottom in that order, as in "1,2,3,4". Any other count gives a zero
            // thickness.
            if (propertyType == typeof(Thickness))
            {
                var components = value.Split(',');

                if(components.Length == 1)
                {
                    var t = double.Parse(components[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                    return new Thickness(t);
                }

                if(components.Length == 4)
                {
                    var l = double.Parse(components[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                    var t = double.Parse(components[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                    var r = double.Parse(components[2], NumberStyles.Any, CultureInfo.InvariantCulture);
                    var b = double.Parse(components[3], NumberStyles.Any, CultureInfo.InvariantCulture);
                    return new Thickness(l,t,r,b);
                }

                return new Thickness();
            }

            // Same format as Thickness, with four numbers read as the top-left, top-right,
            // bottom-right and bottom-left corners.
            if (propertyType == typeof(CornerRadius))
            {
                var components = value.Split(',');

                if (components.Length == 1)
                {
                    var t = double.Parse(components[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                    return new CornerRadius(t);
                }

                if (components.Length == 4)
                {
                    var tL = double.Parse(components[0], NumberStyles.Any, CultureInfo.InvariantCulture);
                    var tR = double.Parse(components[1], NumberStyles.Any, CultureInfo.InvariantCulture);
                    var bR = double.Parse(components[2], NumberStyles.Any, CultureInfo.InvariantCulture);
                    var bL = double.Parse(components[3], NumberStyles.Any, CultureInfo.InvariantCulture);
                    return new CornerRadius(tL, tR, bR, bL);
                }

                return new CornerRadius();
            }

            if (propertyType.IsEnum)
            {
                try
                {
                    // Member names are case-sensitive; a name that is not a member falls through
                    // to the null result.
                    return Enum.Parse(propertyType, value);
                }
                catch { }
            }

            // Reached for types without a case above and for enum names that fail to parse.
            return null;
        }
    }
}
