/*
 * Resolves designer binding text into WPF bindings against the project's data package. It also
 * scans controls, tiles, templates, conditional-formatting JSON, event scripts and parameterized
 * texts for references to data elements, styles and resources, and rewrites those references when
 * something is renamed. Binding text is read through DesignerBinding.Parse, conditional formatting
 * is round-tripped through ConditionalFormattingConverter, and script text is searched and
 * rewritten through ScriptHelper. Many checks share ambient state in ObjectContext: while the
 * ControlsActive flag is true, a control that is found to reference something is appended to the
 * Controls list, and conditional-formatting hits also go to ControlsCF or ScreensCF. The rename
 * methods hand back new strings through out parameters and report whether anything changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// Stateless static helpers; the only state they read or write is ObjectProject-wide data in
    /// ObdenixProject.Package.Data and the lists and flags kept in ObjectContext.
    /// </summary>
    internal static class BindingHelper
	{
        /// <summary>
        /// Requests no update notifications and returns only the Binding. The as-cast turns both an
        /// unresolved text and the MultiBinding produced for parameterized list elements into null.
        /// </summary>
        public static Binding GetBinding(string text)
		{
            return GetBindingInfo(text, false, false)?.Binding as Binding;
		}

        /// <summary>
        /// Same resolution as GetBindingInfo with the given notification flags and rewrite
        /// callback, but the BindingInfo wrapper is dropped. The as-cast yields null for the
        /// MultiBinding case and for any text that does not resolve.
        /// </summary>
        public static Binding GetBinding(string text, bool notifyOnSourceUpdated, bool notifyOnTargetUpdated, Func<DesignerBinding, DesignerBinding> updateFunc = null)
        {
            return GetBindingInfo(text, notifyOnSourceUpdated, notifyOnTargetUpdated, updateFunc)?.Binding as Binding;
        }

		/// <summary>
		/// Convenience overload with both notification flags off and no rewrite callback.
		/// </summary>
		public static BindingInfo GetBindingInfo(string text)
		{
			return GetBindingInfo(text, false, false);
		}

		/// <summary>
		/// Resolution runs in a fixed order: parse the text, let updateFunc replace the parsed
		/// binding, look the element up by name, swap in a hidden list clone when parameters are
		/// given, then pick the binding shape from Index, Path and Extra. Every branch that cannot
		/// bind falls through to an empty BindingInfo, so callers get an object rather than null.
		/// </summary>
		public static BindingInfo GetBindingInfo(string text, bool notifyOnSourceUpdated, bool notifyOnTargetUpdated, Func<DesignerBinding, DesignerBinding> updateFunc = null)
        {
            // Parse returns null for text it does not accept, which skips all of the following and
            // produces the empty BindingInfo.
            DesignerBinding db = DesignerBinding.Parse(text, false);
            if (db != null)
            {
                // The callback may return a different DesignerBinding. Its ElementName, Index,
                // Path and Extra then decide everything below, so it must not return null.
                if (updateFunc != null)
                {
                    db = updateFunc.Invoke(db);
                }

                DataInfo data = ObdenixProject.Package.Data;
                // item is tested for null further down; a null here ends in the empty BindingInfo.
                DataElementInfo item = data.Elements[db.ElementName];
                // Only list elements get this substitution. When no hidden clone exists for the
                // parameterized name, the original list element stays in use.
                if (db.AreParametersDefined() && item is ListElementInfo)
				{
                    // Parameter in Data Element Name
                    ListElementInfo listElementClone = data.GetHiddenListElement(db.ElementNameWithParameters);
					if (listElementClone != null)
					{
                        item = listElementClone;
                    }
				}

                if (item != null)
                {
                    // A negative Index means the binding targets the element itself rather than
                    // one of its items.
                    if (db.Index > -1)
                    {
                        // list item with index
                        if (item is IListElement list && list.Items.Count > 0 && db.Index < list.Items.Count)
                        {
                            // Bind Path & Index
                            var binding = new Binding(db.Path.IsNullOrEmpty() ? "Value" : db.Path) { Source = list.Items[db.Index], NotifyOnSourceUpdated = notifyOnSourceUpdated, NotifyOnTargetUpdated = notifyOnTargetUpdated };
                            // The reported source is the selected list item, not the list. For
                            // example, Index 2 on a three-item list binds the third item, while
                            // Index 3 on that list fails the range check and falls through to the
                            // empty result.
                            return new BindingInfo(binding, binding.Source, db);
                        }
                    }
                    else
                    {
                        // no index
                        if (db.Path.IsNotNullOrEmpty())
                        {
                            // bind path
                            var binding = new Binding(db.Path) { Source = item, NotifyOnSourceUpdated = notifyOnSourceUpdated, NotifyOnTargetUpdated = notifyOnTargetUpdated };
                            // Notification flags are copied onto every binding this method
                            // creates, so target and source update events behave the same across
                            // all branches.
                            return new BindingInfo(binding, binding.Source, db);
                        }
                        else
                        {
                            // Only an Extra that is a string-to-object dictionary selects the
                            // MultiBinding form. Any other Extra, or none, leads to a plain
                            // binding on Value.
                            var extra = db.Extra as Dictionary<string, object>;
                            if (extra != null)
                            {
                                // dynamic for List<Dictionary<string, object>> with Parameters
                                var binding = new MultiBinding 
                                {
                                    NotifyOnSourceUpdated = notifyOnSourceUpdated,
                                    NotifyOnTargetUpdated = notifyOnTargetUpdated,
                                    ConverterParameter = item.Name,
                                    Converter = GetQueryListElementItemsUsingParametersConverter.Instance
                                };

                                // Each parameter contributes two children: a path-less binding
                                // whose source is the key string, so it yields the key itself,
                                // followed by a binding for the value. A dictionary with two
                                // entries therefore yields four children, key, value, key, value.
                                foreach (var parameter in extra)
                                {
                                    // first has to list the hidden list element name itself
                                    binding.Bindings.Add(new Binding{ Source = parameter.Key, NotifyOnSourceUpdated = notifyOnSourceUpdated, NotifyOnTargetUpdated = notifyOnTargetUpdated });

                                    Binding parameterBinding = null;
                                    var parameterString = parameter.Value as string;
                                    if (parameterString != null)
									{
                                        // A leading tilde marks a path relative to the whole
                                        // DataInfo package. Substring(1, Length - 1) drops exactly
                                        // that one character, so "~Orders.Count" becomes the path
                                        // "Orders.Count" with data as the source.
                                        if (parameterString.StartsWith("~"))
                                        {
                                            // parameter value is a binding
                                            string path = parameterString;
                                            parameterBinding = new Binding(path.Substring(1, path.Length - 1)) { Source = data, NotifyOnSourceUpdated = notifyOnSourceUpdated, NotifyOnTargetUpdated = notifyOnTargetUpdated };
                                        }
                                        else
                                        {
                                            // parameter value is a string
                                            parameterBinding = new Binding { Source = parameterString, NotifyOnSourceUpdated = notifyOnSourceUpdated, NotifyOnTargetUpdated = notifyOnTargetUpdated };
                                        }
									}
                                    else
									{
                                        // parameter value is of any other object type
                                        parameterBinding = new Binding { Source = parameter.Value, NotifyOnSourceUpdated = notifyOnSourceUpdated, NotifyOnTargetUpdated = notifyOnTargetUpdated };
									}

                                    if (parameterBinding is not null)
									{
                                        binding.Bindings.Add(parameterBinding);
									}
                                }

                                // The reported source is the element, not any child binding's
                                // source.
                                return new BindingInfo(binding, item, db);
                            }
                            else
                            {
                                // to element without index and path --> bind 'Value'
                                var binding = new Binding("Value") { Source = item, NotifyOnSourceUpdated = notifyOnSourceUpdated, NotifyOnTargetUpdated = notifyOnTargetUpdated };
                                // The no-index, no-path, no-parameters case binds the element's
                                // Value property.
                                return new BindingInfo(binding, binding.Source, db);
                            }
                        }
                    }
                }
            }
            // Default BindingInfo, returned for unparsable text, an unknown element, an
            // out-of-range or non-list index, and an index on an empty list.
            return new BindingInfo();
        }

        /// <summary>
        /// A lighter existence test than GetBindingInfo. It requires only that the text parses,
        /// that it names a known element, and, when an index is present, that the element is a
        /// list. It ignores the index range, the path, parameters and hidden list clones, so Index
        /// 10 on a two-item list still yields true.
        /// </summary>
        public static bool IsBindingExisting(string text)
        {
            DesignerBinding db = DesignerBinding.Parse(text, false);
            if (db != null)
            {
                // Plain lookup by ElementName; parameterized hidden list names are not consulted
                // here.
                DataElementInfo item = ObdenixProject.Package.Data.Elements[db.ElementName];
                if (item != null)
                {
                    if (db.Index > -1)
                    {
                        // list item with index
                        if (item is IListElement)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // no index
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A null value becomes a null array, which the array overload treats as empty, so only
        /// Title, Subtitle, conditional formatting and events are checked.
        /// </summary>
        public static bool ContainsElementName(string propertyValue, string elementName, ControlInfo control = null, bool checkConditionalFormatting = true)
        {
            return ContainsElementName(propertyValue is null ? null : new string[] { propertyValue }, elementName, control, checkConditionalFormatting);
        }

        /// <summary>
        /// Sources are checked in order: property values, Title, Subtitle, conditional formatting
        /// when asked, then event scripts. Later sources are skipped once one matches. When
        /// ControlsActive is set, any hit records the control in the Controls list, and a
        /// conditional-formatting hit also records it in ControlsCF.
        /// </summary>
        public static bool ContainsElementName(string[] propertyValues, string elementName, ControlInfo control = null, bool checkConditionalFormatting = true)
        {
            propertyValues ??= Array.Empty<string>();
            // The null or blank check on elementName throws before any source is inspected.
            elementName.ThrowIfNullOrWhiteSpace(nameof(elementName));

            bool referenceExists = false;

            for (var i = 0; i < propertyValues.Length; ++i)
			{
                var propertyValue = propertyValues[i];
                // Each value goes through the string overload, which matches the bound element
                // name and also tilde-prefixed parameter paths.
                if (propertyValue.IsNotNullOrEmpty() && BindingHelper.ContainsElementName(propertyValue, elementName))
                {
                    referenceExists = true;
                    break;
                }
            }

            if (control is not null)
            {
                // Title and Subtitle are treated as designer binding strings just like property
                // values.
                if (!referenceExists && control.Title.IsNotNullOrEmpty() && BindingHelper.ContainsElementName(control.Title, elementName))
                {
                    referenceExists = true;
                }

                if (!referenceExists && control.Subtitle.IsNotNullOrEmpty() && BindingHelper.ContainsElementName(control.Subtitle, elementName))
                {
                    referenceExists = true;
                }

                if (!referenceExists & checkConditionalFormatting)
                {
                    referenceExists = BindingHelper.ContainsElementNameInConditionalFormatting(elementName, control.ConditionalFormatting);
                    // A conditional-formatting hit is recorded twice: in ControlsCF here and in
                    // Controls further down, each only while ControlsActive is true and the list
                    // exists.
                    if (referenceExists)
                    {
                        // ControlsCF is read from ObjectContext on each call; if it is absent the
                        // hit is still reported, just not recorded.
                        var controlsCF = ObjectContext.Get<List<ControlInfo>>(ObjectContextID.ControlsCF);
                        if (controlsCF != null && ObjectContext.Get<bool>(ObjectContextID.ControlsActive))
                        {
                            controlsCF.Add(control);
                        }
                    }
                }

                if (!referenceExists)
                {
                    // Event scripts are the last source checked, and only when nothing earlier
                    // matched.
                    referenceExists = BindingHelper.ContainsElementNameInControlEvents(elementName, control);
                }

                if (referenceExists)
                {
                    // The null-conditional add means a missing Controls list leaves the result
                    // unchanged and records nothing.
                    var controls = ObjectContext.Get<List<ControlInfo>>(ObjectContextID.Controls);
                    if (ObjectContext.Get<bool>(ObjectContextID.ControlsActive))
                    {
                        controls?.Add(control);
                    }
                }
            }

            return referenceExists;
        }

        /// <summary>
        /// Reports whether a single designer binding string refers to elementName. A match is
        /// either the bound ElementName itself or the element named by any tilde-prefixed parameter
        /// value. Both comparisons are ordinal and case-sensitive.
        /// </summary>
        public static bool ContainsElementName(string designerBindingValue, string elementName)
        {
			var referenceIsFound = false;

            if(designerBindingValue.IsNotNullOrEmpty())
            {
                // A null parse result leaves the answer false; an empty or null input never
                // reaches the parser.
                var db = (DesignerBinding)DesignerBinding.Parse(designerBindingValue, false);
                if (db != null)
                {
                    if (db.ElementName.Equals(elementName, StringComparison.Ordinal))
                    {
                        referenceIsFound = true;
                    }
                    else
					{
                        // Only parameters are examined when the main element name differs; a path
                        // or index naming the element does not count.
                        if (db.Extra is Dictionary<string, object> extra)
						{
                            foreach (var parameter in extra)
							{
                                var parameterBindingString = parameter.Value as string;
                                if (parameterBindingString is not null && parameterBindingString.StartsWith("~"))
                                {
                                    // The tilde form is rewrapped in braces so it can be parsed as
                                    // its own designer binding. For example, "~Orders.Count"
                                    // becomes "{Orders.Count}". TrimStart removes every leading
                                    // tilde, not just the first.
                                    parameterBindingString = "{" + parameterBindingString.TrimStart('~') + "}";

                                    // Non-string parameter values and strings without a leading
                                    // tilde are never parsed, so they cannot produce a match.
                                    var parameterBinding = (DesignerBinding)DesignerBinding.Parse(parameterBindingString, false);
                                    if (parameterBinding != null && parameterBinding.ElementName.Equals(elementName, StringComparison.Ordinal))
                                    {
                                        referenceIsFound = true;
                                        break;
                                    }
                                }
                            }
						}
                    }
                }
            }

            return referenceIsFound;
        }

        /// <summary>
        /// Asks each tile, the template and every rule-based template whether the element is used.
        /// If any answer yes, the given control goes into the Controls list; that add does not
        /// depend on ControlsActive. When a ScreenToControlsMap exists in ObjectContext,
        /// ControlsActive is cleared for the duration of the walk. Any check in this class that
        /// reads the flag records nothing while it is false.
        /// </summary>
        public static bool ContainsElementName(DataElementInfo element, ControlInfo control, LiveTileInfoCollection tiles = null, TemplateInfo template = null, RuleBasedTemplateInfoCollection ruleBasedTemplates = null)
        {
            var result = false;

            var controls = ObjectContext.Get<Dictionary<ScreenInfo, List<ControlInfo>>>(ObjectContextID.ScreenToControlsMap);
            if (controls != null)
            {
                // The flag is cleared only when the map is present; without the map the current
                // flag value is left alone.
                ObjectContext.Set(ObjectContextID.ControlsActive, false);
            }

            if (tiles != null)
            {
                foreach (var tile in tiles)
                {
                    // The tile loop stops at its first hit, but the template and the rule-based
                    // templates are still asked afterwards.
                    if (tile.IsDataElementUsed(element))
                    {
                        result = true;
                        break;
                    }
                }
            }

            if (template != null)
            {
                // The template is asked even when a tile has already matched.
                if (template.IsDataElementUsed(element))
                {
                    result = true;
                }
            }

            if (ruleBasedTemplates != null)
            {
                foreach (var ruleBasedTemplate in ruleBasedTemplates)
                {
                    if (ruleBasedTemplate.Template.IsDataElementUsed(element))
                    {
                        result = true;
                        // Without the map the rule-based loop stops at its first hit. With the
                        // map, every rule-based template is still asked.
                        if (controls == null)
                        {
                            break;
                        }
                    }
                }
            }

            if (result)
            {
                // Recording here is not gated by ControlsActive, which is false at this point
                // whenever the map exists.
                ObjectContext.Get<List<ControlInfo>>(ObjectContextID.Controls)?.Add(control);
            }

            if (controls != null)
            {
                // The flag is set to true rather than restored to its earlier value.
                ObjectContext.Set(ObjectContextID.ControlsActive, true);
            }

            return result;
        }

        /// <summary>
        /// Parses the JSON on every call and returns at the first exact match of elementName. It
        /// looks at condition operands in the rule's AND block, at the operands of each OR block's
        /// AND items, and at each THEN item's DataSourceName. A blank element name, null JSON, or
        /// JSON the converter returns as null all give false. Nothing is recorded in ObjectContext
        /// here; callers do that.
        /// </summary>
        public static bool ContainsElementNameInConditionalFormatting(string elementName, string conditionalFormatting)
        {
            var result = false;

            if (elementName.IsNotNullOrWhiteSpace() && conditionalFormatting is not null)
            {
                var ctf = ConditionalFormattingConverter.FromJsonRepresentation(conditionalFormatting);
                if (ctf is not null)
                {
                    foreach (var rule in ctf.Rules)
                    {
                        foreach (var condition in rule.AndBlockConditionItems)
                        {
                            // Comparison uses ==, which is ordinal and case-sensitive for strings;
                            // column names and row indexes play no part.
                            if ((condition.LeftValue.DataSourceName is not null && condition.LeftValue.DataSourceName == elementName) ||
                                (condition.RightValue.DataSourceName is not null && condition.RightValue.DataSourceName == elementName))
                            {
                                return true;
                            }
                        }

                        foreach (var orBlock in rule.OrBlockItems)
                        {
                            foreach (var condition in orBlock.AndBlockConditionItems)
                            {
                                if ((condition.LeftValue.DataSourceName is not null && condition.LeftValue.DataSourceName == elementName) ||
                                    (condition.RightValue.DataSourceName is not null && condition.RightValue.DataSourceName == elementName))
                                {
                                    return true;
                                }
                            }
                        }

                        foreach (var thenBlock in rule.ThenBlockItems)
                        {
                            if (thenBlock.DataSourceName is not null && thenBlock.DataSourceName == elementName)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return result;
        }

        public static bool ContainsStyleInConditionalFormatting(StyleInfo style, string conditionalFormatting)
        {
            if (style is not null && conditionalFormatting is not null)
            {
                var ctf = ConditionalFormattingConverter.FromJsonRepresentation(conditionalFormatting);
                if (ctf is not null)
                {
                    // Only THEN items that set "Font" count. Their Value must equal the style's
                    // Name, and a null Value counts as no match.
                    return ctf.Rules.Any(rule => rule.ThenBlockItems.Any(thenBlock => thenBlock.PropertyName == "Font" && (thenBlock.Value?.Equals(style.Name) ?? false)));
                }
            }

            return false;
        }

        /// <summary>
        /// Returns newStyleName only when the current name equals oldStyleName ordinally. Otherwise
        /// the current name is returned unchanged. Two nulls compare equal, so a null current name
        /// with a null old name yields the new name.
        /// </summary>
        public static string UpdateStyleName(string currentStyleName, string oldStyleName, string newStyleName)
        {
            if (!String.Equals(currentStyleName, oldStyleName, StringComparison.Ordinal))
            {
                return currentStyleName;
            }

            return newStyleName;
        }

        /// <summary>
        /// Every "Font" THEN item whose Value equals oldStyleName is rewritten. The JSON is
        /// serialized again only if at least one item changed. Otherwise the out value is the
        /// original string, untouched, and the method returns false.
        /// </summary>
        public static bool TryUpdateStyleNameInConditionalFormatting(string oldStyleName, string newStyleName, string conditionalFormatting, out string newConditionalFormatting)
        {
            if (conditionalFormatting is not null)
            {
                var ctf = ConditionalFormattingConverter.FromJsonRepresentation(conditionalFormatting);
                if (ctf is not null)
                {
                    var result = false;

                    foreach (var rule in ctf.Rules)
                    {
                        foreach (var thenBlock in rule.ThenBlockItems)
                        {
                            if (thenBlock.PropertyName == "Font")
							{
                                if (thenBlock.Value?.Equals(oldStyleName) ?? false)
                                {
                                    // The item is mutated in place on the parsed model; the model
                                    // is only serialized below if some item changed.
                                    thenBlock.Value = newStyleName;
                                    result = true;
                                }
							}
                        }
                    }

                    if (result)
                    {
                        // Re-serialization can change formatting, which is why it is skipped when
                        // nothing was renamed.
                        newConditionalFormatting = ConditionalFormattingConverter.ToJsonRepresentation(ctf);
                        return true;
                    }
                }
            }

            newConditionalFormatting = conditionalFormatting;
            return false;
        }

        /// <summary>
        /// Searches each event script that is not blank and stops at the first reference. control
        /// is dereferenced as soon as elementName is non-blank, so a null control then throws. This
        /// check records nothing in ObjectContext.
        /// </summary>
        public static bool ContainsElementNameInControlEvents(string elementName, ControlInfo control)
        {
            if (elementName.IsNotNullOrWhiteSpace() && control.Events is not null && control.Events.Count > 0)
            {
                foreach (var controlEvent in control.Events.Where(e => e.Script.IsNotNullOrWhiteSpace()))
				{
                    if (ScriptHelper.ContainsReferencedSource(controlEvent.Script, elementName))
					{
                        return true;
                    }
				}
            }

            return false;
        }

        /// <summary>
        /// Stops at the first script that references the element. That script records the control
        /// through ContainsElementNameInScript. A null array throws when enumerated.
        /// </summary>
        public static bool ContainsElementNameInEncodedScripts(string[] encodedScripts, string elementName, ControlInfo control)
        {
            foreach (var encodedScript in encodedScripts)
            {
                if (ContainsElementNameInEncodedScript(encodedScript, elementName, control))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only text that ScriptHelper.ContainsCode accepts is normalized and searched; a null
        /// normalization result gives false.
        /// </summary>
        public static bool ContainsElementNameInEncodedScript(string encodedScript, string elementName, ControlInfo control)
        {
            if (ScriptHelper.ContainsCode(encodedScript))
            {
                var script = ScriptHelper.NormalizeCode(encodedScript);
                if (script is not null)
                {
                    return ContainsElementNameInScript(script, elementName, control);
                }
            }

            return false;
        }

        public static bool ContainsElementNameInScript(string script, string elementName, ControlInfo control)
        {
            // The null check throws even when the script would not have matched.
            control.ThrowIfNull(nameof(control));

            // On a hit, the control is added to Controls while ControlsActive is true.
            var result = ScriptHelper.ContainsReferencedSource(script, elementName);
            if (result)
            {
                var controls = ObjectContext.Get<List<ControlInfo>>(ObjectContextID.Controls);
                if (ObjectContext.Get<bool>(ObjectContextID.ControlsActive))
                {
                    controls?.Add(control);
                }
            }

            return result;
        }

        /// <summary>
        /// Stops at the first text that references the element; a null array throws when
        /// enumerated.
        /// </summary>
        public static bool ContainsElementNameInParameterizedTexts(string[] parameterizedSTexts, string elementName, ControlInfo control = null)
        {
            foreach (var parameterizedText in parameterizedSTexts)
            {
                if (ContainsElementNameInParameterizedText(parameterizedText, elementName, control))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Short-circuit: the parameter code search runs only for texts that
        /// ScriptHelper.ContainsCode accepts.
        /// </summary>
        public static bool ContainsElementNameInParameterizedText(string parameterizedText, string elementName, ControlInfo control = null)
        {
            return ScriptHelper.ContainsCode(parameterizedText) && ContainsElementNameInParameterCode(parameterizedText, elementName, control);
        }

        /// <summary>
        /// Unlike ContainsElementNameInScript, the control is optional here; without one a hit is
        /// reported but not recorded.
        /// </summary>
        public static bool ContainsElementNameInParameterCode(string text, string elementName, ControlInfo control = null)
        {
            var result = ScriptHelper.ContainsReferencedSourceInParameterCode(text, elementName);
            if (result && control is not null)
            {
                var controls = ObjectContext.Get<List<ControlInfo>>(ObjectContextID.Controls);
                if (ObjectContext.Get<bool>(ObjectContextID.ControlsActive))
                {
                    controls?.Add(control);
                }
            }

            return result;
        }

        /// <summary>
        /// Control-only overload: no property values, so only Title, Subtitle, conditional
        /// formatting and events are read.
        /// </summary>
        public static IList<string> GetDataElementReferences(ControlInfo control, bool checkConditionalFormatting = true)
        {
            return GetDataElementReferences(Array.Empty<string>(), control, checkConditionalFormatting);
        }

        public static IList<string> GetDataElementReferences(string propertyValue, ControlInfo control, bool checkConditionalFormatting = true)
        {
            return GetDataElementReferences(propertyValue is null ? null : new string[] { propertyValue }, control, checkConditionalFormatting);
        }

        /// <summary>
        /// Collects distinct element names in first-seen order from property values, Title,
        /// Subtitle, conditional formatting when asked, and event scripts. For example, if Title
        /// names A and a condition names A and B, the list is A then B. Only the bound ElementName
        /// is taken from binding strings; tilde parameter paths are not collected here, unlike the
        /// ContainsElementName check.
        /// </summary>
        public static IList<string> GetDataElementReferences(string[] propertyValues, ControlInfo control, bool checkConditionalFormatting = true)
        {
            propertyValues ??= Array.Empty<string>();

            var referencedSources = new List<string>();
            // The add helper keeps the first occurrence and drops later duplicates using default
            // string equality, which is ordinal and case-sensitive.
            var add = new Action<string>((source) =>
            {
                if (!referencedSources.Contains(source))
                {
                    referencedSources.Add(source);
                }
            });

            for (var i = 0; i < propertyValues.Length; ++i)
            {
                var propertyValue = propertyValues[i];
                if (propertyValue.IsNotNullOrEmpty())
                {
                    // Values that fail to parse contribute nothing.
                    var db = DesignerBinding.Parse(propertyValue, false);
                    if (db != null)
                    {
                        add(db.ElementName);
                    }
                }
            }

            if (control != null)
            {
                if (control.Title.IsNotNullOrEmpty())
                {
                    var db = (DesignerBinding)DesignerBinding.Parse(control.Title, false);
                    if (db != null)
                    {
                        add(db.ElementName);
                    }
                }

                if (control.Subtitle.IsNotNullOrEmpty())
                {
                    var db = (DesignerBinding)DesignerBinding.Parse(control.Subtitle, false);
                    if (db != null)
                    {
                        add(db.ElementName);
                    }
                }

                if (checkConditionalFormatting)
                {
                    if (control.ConditionalFormatting is not null)
                    {
                        var ctf = ConditionalFormattingConverter.FromJsonRepresentation(control.ConditionalFormatting);
                        if (ctf is not null)
                        {
                            // Every non-null DataSourceName in AND conditions, OR blocks and THEN
                            // items is collected, with no filtering by name.
                            foreach (var rule in ctf.Rules)
                            {
                                foreach (var condition in rule.AndBlockConditionItems)
                                {
                                    if (condition.LeftValue.DataSourceName is not null)
                                    {
                                        add(condition.LeftValue.DataSourceName);
                                    }

                                    if (condition.RightValue.DataSourceName is not null)
                                    {
                                        add(condition.RightValue.DataSourceName);
                                    }
                                }

                                foreach (var orBlock in rule.OrBlockItems)
                                {
                                    foreach (var condition in orBlock.AndBlockConditionItems)
                                    {
                                        if (condition.LeftValue.DataSourceName is not null)
                                        {
                                            add(condition.LeftValue.DataSourceName);
                                        }

                                        if (condition.RightValue.DataSourceName is not null)
                                        {
                                            add(condition.RightValue.DataSourceName);
                                        }
                                    }
                                }

                                foreach (var thenBlock in rule.ThenBlockItems)
                                {
                                    if (thenBlock.DataSourceName is not null)
                                    {
                                        add(thenBlock.DataSourceName);
                                    }
                                }
                            }
                        }
                    }
                }

                // Event-script references are gathered even when checkConditionalFormatting is
                // false.
                var dataElementReferencesInControlEvents = GetDataElementReferencesInControlEvents(control);
                foreach (var dataSourceReference in dataElementReferencesInControlEvents)
                {
                    add(dataSourceReference);
                }

                // The control is recorded in Controls only when at least one name was found and
                // ControlsActive is true; ControlsCF is never touched by this method.
                if (referencedSources.Count > 0)
                {
                    var controls = ObjectContext.Get<List<ControlInfo>>(ObjectContextID.Controls);
                    if (ObjectContext.Get<bool>(ObjectContextID.ControlsActive))
                    {
                        controls?.Add(control);
                    }
                }
            }

            return referencedSources;
        }

        /// <summary>
        /// Merges distinct names reported by every control in the tiles, the template and each
        /// rule-based template, in that order. Unlike the ContainsElementName counterpart, this
        /// does not touch the ControlsActive flag or any ObjectContext list itself.
        /// </summary>
        public static IList<string> GetDataElementReferences(LiveTileInfoCollection tiles = null, TemplateInfo template = null, RuleBasedTemplateInfoCollection ruleBasedTemplates = null)
        {
            var referencedSources = new List<string>();
            var add = new Action<string>((source) =>
            {
                if (!referencedSources.Contains(source))
                {
                    referencedSources.Add(source);
                }
            });

            if (tiles != null)
            {
                foreach (var tile in tiles)
                {
                    foreach (var control in tile.Controls)
                    {
                        var dataSourceReferences = control.GetDataElementReferences();
                        foreach (var dataSourceReference in dataSourceReferences)
                        {
                            add(dataSourceReference);
                        }
                    }
                }
            }

            if (template != null)
            {
                foreach (var control in template.Controls)
                {
                    var dataSourceReferences = control.GetDataElementReferences();
                    foreach (var dataSourceReference in dataSourceReferences)
                    {
                        add(dataSourceReference);
                    }
                }
            }

            if (ruleBasedTemplates != null)
            {
                foreach (var ruleBasedTemplate in ruleBasedTemplates)
                {
                    foreach (var control in ruleBasedTemplate.Template.Controls)
                    {
                        var dataSourceReferences = control.GetDataElementReferences();
                        foreach (var dataSourceReference in dataSourceReferences)
                        {
                            add(dataSourceReference);
                        }
                    }
                }
            }

            return referencedSources;
        }

        /// <summary>
        /// Null or empty Events yields an empty list. Blank scripts are skipped, and duplicates
        /// across events collapse to the first occurrence.
        /// </summary>
        public static IList<string> GetDataElementReferencesInControlEvents(ControlInfo control)
        {
            var referencedSources = new List<string>();

            if (control.Events is not null && control.Events.Count > 0)
            {
                var add = new Action<string>((source) =>
                {
                    if (!referencedSources.Contains(source))
                    {
                        referencedSources.Add(source);
                    }
                });

                foreach (var controlEvent in control.Events.Where(e => e.Script.IsNotNullOrWhiteSpace()))
                {
                    foreach(var source in ScriptHelper.GetReferencedSources(controlEvent.Script, null))
					{
                        add(source);
					}
                }
            }

            return referencedSources;
        }

        /// <summary>
        /// Merges the distinct names of each encoded script in array order. Entries that are not
        /// code contribute nothing, and a null array throws when enumerated.
        /// </summary>
        public static IList<string> GetDataElementReferencesInEncodedScripts(string[] encodedScripts)
        {
            var referencedSources = new List<string>();

            foreach (var encodedScript in encodedScripts)
			{
                var dataSourceReferences = GetDataElementReferencesInEncodedScript(encodedScript);
                foreach (var dataSourceReference in dataSourceReferences)
                {
                    if (!referencedSources.Contains(dataSourceReference))
                    {
                        referencedSources.Add(dataSourceReference);
                    }
                }
            }

            return referencedSources;
        }

        public static IList<string> GetDataElementReferencesInEncodedScript(string encodedScript)
        {
            // Non-code text, or a normalization that returns null, yields a fresh empty list
            // rather than null.
            if (ScriptHelper.ContainsCode(encodedScript))
            {
                var script = ScriptHelper.NormalizeCode(encodedScript);
                if (script is not null)
                {
                    return GetDataElementReferencesInScript(script);
                }
            }

            return new List<string>();
        }

        public static IList<string> GetDataElementReferencesInScript(string script)
        {
            // A blank script returns an empty list without calling ScriptHelper.
            if (!script.IsNotNullOrWhiteSpace())
            {
                return new List<string>();
            }

            return ScriptHelper.GetReferencedSources(script, null);
        }

        /// <summary>
        /// Same distinct, order-preserving merge as for encoded scripts, applied to parameterized
        /// texts.
        /// </summary>
        public static IList<string> GetDataElementReferencesInParameterizedTexts(string[] parameterizedTexts)
        {
            var referencedSources = new List<string>();

            foreach (var parameterizedText in parameterizedTexts)
            {
                var dataSourceReferences = GetDataElementReferencesInParameterizedText(parameterizedText);
                foreach (var dataSourceReference in dataSourceReferences)
                {
                    if (!referencedSources.Contains(dataSourceReference))
                    {
                        referencedSources.Add(dataSourceReference);
                    }
                }
            }

            return referencedSources;
        }

        public static IList<string> GetDataElementReferencesInParameterizedText(string parameterizedText)
        {
            return ScriptHelper.GetReferencedSourcesInParameterCode(parameterizedText);
        }

        /// <summary>
        /// A null name becomes a null array, which the array overload treats as empty; Title,
        /// Subtitle and conditional formatting are still updated.
        /// </summary>
        public static void UpdateElementName(string propertyName, string elementName, string newElementName, ControlInfo control, bool checkConditionalFormatting = true)
        {
            UpdateElementName(propertyName is null ? null : new string[] { propertyName }, elementName, newElementName, control, checkConditionalFormatting);
        }

        /// <summary>
        /// Renames references on a control in place. It validates all inputs first, then rewrites
        /// the named string properties through reflection, then Title and Subtitle, and finally
        /// conditional formatting when asked. Event scripts are not changed by this method.
        /// </summary>
        public static void UpdateElementName(string[] propertyNames, string elementName, string newElementName, ControlInfo control, bool checkConditionalFormatting = true)
        {
            propertyNames ??= Array.Empty<string>();
            elementName.ThrowIfNullOrWhiteSpace(nameof(elementName));
            newElementName.ThrowIfNullOrWhiteSpace(nameof(newElementName));
            control.ThrowIfNull(nameof(control));

            var controlType = control.GetType();

            foreach (var propertyName in propertyNames.Where(p => p.IsNotNullOrEmpty()))
            {
                // Type.GetProperty looks up public properties by name on the runtime type. Names
                // that are missing or not of type string are skipped silently.
                var pi = controlType.GetProperty(propertyName);
                if (pi is not null && pi.PropertyType == typeof(string))
                {
                    var propertyValue = pi.GetValue(control) as string;
                    var newPropertyValue = DesignerBinding.UpdateElementIfBound(propertyValue, elementName, newElementName);
                    // The setter runs only when the value changed. When the original value is
                    // null, the comparison counts as not equal and the setter receives whatever
                    // UpdateElementIfBound returned.
                    if (!(propertyValue?.Equals(newPropertyValue) ?? false))
                    {
                        pi.SetValue(control, newPropertyValue);
                    }
                }
            }

            if (control.Title.IsNotNullOrEmpty())
            {
                // Title and Subtitle are reassigned whenever they are non-empty, even if the
                // rename leaves them unchanged.
                control.Title = DesignerBinding.UpdateElementIfBound(control.Title, elementName, newElementName);
            }

            if (control.Subtitle.IsNotNullOrEmpty())
            {
                control.Subtitle = DesignerBinding.UpdateElementIfBound(control.Subtitle, elementName, newElementName);
            }

            // The JSON is replaced only when at least one reference was renamed.
            if (checkConditionalFormatting && TryUpdateElementNameInConditionalFormatting(elementName, newElementName, control.ConditionalFormatting, out string newCF))
            {
                control.ConditionalFormatting = newCF;
            }
        }

        /// <summary>
        /// Delegates to each tile, the template and every rule-based template; all of them are
        /// visited, not just until the first change.
        /// </summary>
        public static void UpdateElementName(string elementName, string newElementName, LiveTileInfoCollection tiles = null, TemplateInfo template = null, RuleBasedTemplateInfoCollection ruleBasedTemplates = null)
        {
            if (tiles != null)
            {
                foreach (var tile in tiles)
                {
                    tile.UpdateDataElementReferences(elementName, newElementName);
                }
            }

            if (template != null)
            {
                template.UpdateDataElementReferences(elementName, newElementName);
            }

            if (ruleBasedTemplates != null)
            {
                foreach (var ruleBasedTemplate in ruleBasedTemplates)
                {
                    ruleBasedTemplate.UpdateDataElementReferences(elementName, newElementName);
                }
            }
        }

        /// <summary>
        /// Renames exact matches of elementName in condition operands and THEN items, then
        /// serializes the model only if something changed. On false, the out value echoes the input
        /// string. A null input or unparsable JSON gives false.
        /// </summary>
        public static bool TryUpdateElementNameInConditionalFormatting(string elementName, string newElementName, string conditionalFormatting, out string newConditionalFormatting)
        {
            if (conditionalFormatting is not null)
            {
                var ctf = ConditionalFormattingConverter.FromJsonRepresentation(conditionalFormatting);
                if (ctf is not null)
                {
                    bool result = false;

                    foreach (var rule in ctf.Rules)
                    {
                        foreach (var condition in rule.AndBlockConditionItems)
						{
                            if (condition.LeftValue.DataSourceName is not null && condition.LeftValue.DataSourceName == elementName)
							{
                                // The operand is replaced by a new model built from a binding
                                // string with the new name and the old column and row.
                                // UpdateConditionBlockValue also sets the name on the old object
                                // before replacing it.
                                condition.LeftValue = UpdateConditionBlockValue(condition.LeftValue, newElementName, condition.LeftValue.DataSourceColumnName, condition.LeftValue.RowIndex);
                                result = true;
                            }

                            if (condition.RightValue.DataSourceName is not null && condition.RightValue.DataSourceName == elementName)
                            {
                                condition.RightValue = UpdateConditionBlockValue(condition.RightValue, newElementName, condition.RightValue.DataSourceColumnName, condition.RightValue.RowIndex);
                                result = true;
                            }
                        }

                        foreach (var orBlock in rule.OrBlockItems)
                        {
                            foreach (var condition in orBlock.AndBlockConditionItems)
                            {
                                if (condition.LeftValue.DataSourceName is not null && condition.LeftValue.DataSourceName == elementName)
                                {
                                    condition.LeftValue = UpdateConditionBlockValue(condition.LeftValue, newElementName, condition.LeftValue.DataSourceColumnName, condition.LeftValue.RowIndex);
                                    result = true;
                                }

                                if (condition.RightValue.DataSourceName is not null && condition.RightValue.DataSourceName == elementName)
                                {
                                    condition.RightValue = UpdateConditionBlockValue(condition.RightValue, newElementName, condition.RightValue.DataSourceColumnName, condition.RightValue.RowIndex);
                                    result = true;
                                }
                            }
                        }

                        foreach (var thenBlock in rule.ThenBlockItems)
                        {
                            if (thenBlock.DataSourceName is not null && thenBlock.DataSourceName == elementName)
                            {
                                thenBlock.DataSourceName = newElementName;
                                // Value is rebuilt from name, column and row so the stored binding
                                // string agrees with the renamed DataSourceName.
                                thenBlock.Value = DesignerBinding.CreateFrom(thenBlock.DataSourceName, thenBlock.DataSourceColumnName, thenBlock.RowIndex).ToDesignerBindingString();
                                result = true;
                            }
                        }
                    }

                    if (result)
					{
                        newConditionalFormatting = ConditionalFormattingConverter.ToJsonRepresentation(ctf);
                        return true;
                    }
                }
            }

            newConditionalFormatting = conditionalFormatting;
            return false;
        }

        /// <summary>
        /// Builds a new array of the same length with positions preserved. Unchanged entries are
        /// copied through, so with three scripts where only the second changes, the result holds
        /// the first, the rewritten second and the third. When nothing changes, the out array is
        /// null and callers must keep their original array.
        /// </summary>
        public static bool TryUpdateElementNameInEncodedScripts(string[] encodedScripts, string elementName, string newElementName, out string[] newEncodedScripts)
        {
            bool result = false;
            int c = 0;
            var newScripts = new string[encodedScripts.Length];

            foreach (var encodedScript in encodedScripts)
            {
                if (TryUpdateElementNameInEncodedScript(encodedScript, elementName, newElementName, out string newScript))
                {
                    result = true;
                    newScripts[c++] = newScript;
                }
                else
                {
                    newScripts[c++] = encodedScript;
                }
            }

            newEncodedScripts = result ? newScripts : null;
            return result;
        }

        /// <summary>
        /// The rewritten script is re-encoded with MakeCode. On false the out value is null, unlike
        /// the conditional-formatting rename, which echoes its input.
        /// </summary>
        public static bool TryUpdateElementNameInEncodedScript(string encodedScript, string elementName, string newElementName, out string newEncodedScript)
        {
            if (ScriptHelper.ContainsCode(encodedScript))
            {
                if (TryUpdateElementNameInScript(ScriptHelper.NormalizeCode(encodedScript), elementName, newElementName, out var newScript))
                {
                    newEncodedScript = ScriptHelper.MakeCode(newScript);
                    return true;
                }
            }

            newEncodedScript = null;
            return false;
        }

        public static bool TryUpdateElementNameInScript(string script, string elementName, string newElementName, out string newScript)
        {
            // Passes null as the second argument to ScriptHelper and returns whatever its
            // replacement reports.
            return ScriptHelper.TryReplaceReferencedSource(script, null, elementName, newElementName, out newScript);
        }

        /// <summary>
        /// Same positional copy as for encoded scripts; on false the out array is null.
        /// </summary>
        public static bool TryUpdateElementNameInParameterizedTexts(string[] parameterizedTexts, string elementName, string newElementName, out string[] newParameterizedTexts)
        {
            bool result = false;
            int c = 0;
            var newParameterizedTextList = new string[parameterizedTexts.Length];

            foreach (var parameterizedText in parameterizedTexts)
            {
                if (TryUpdateElementNameInParameterizedText(parameterizedText, elementName, newElementName, out string newParameterizedText))
                {
                    result = true;
                    newParameterizedTextList[c++] = newParameterizedText;
                }
                else
                {
                    newParameterizedTextList[c++] = parameterizedText;
                }
            }

            newParameterizedTexts = result ? newParameterizedTextList : null;
            return result;
        }

        public static bool TryUpdateElementNameInParameterizedText(string parameterizedText, string elementName, string newElementName, out string newParameterizedText)
        {
            // On success the out value is the one produced by ScriptHelper.TryReplaceParameters.
            if (ScriptHelper.TryReplaceParameters(parameterizedText, elementName, newElementName, out newParameterizedText))
            {
                return true;
            }

            // Failure always yields null here, regardless of what the replacement call assigned.
            newParameterizedText = null;
            return false;
        }

        /// <summary>
        /// Sets the new name on the passed object, then returns a fresh model built from a binding
        /// string of that name with the given column and row. The caller stores the fresh model
        /// back into the condition.
        /// </summary>
        private static ConditionBlockValueDataModel UpdateConditionBlockValue(ConditionBlockValueDataModel value, string newDataSourceName, string newDataSourceColumnName, int newRowIndex)
        {
            value.DataSourceName = newDataSourceName;
            return new ConditionBlockValueDataModel(DesignerBinding.CreateFrom(value.DataSourceName, newDataSourceColumnName, newRowIndex).ToDesignerBindingString());
        }

        /// <summary>
        /// Matches when target's ID occurs anywhere in source, compared case-insensitively; a null
        /// source gives -1 and so no match. As an example, source "x-Logo-y" contains the ID
        /// "logo".
        /// </summary>
        public static bool ContainsResource(string source, ResourceInfo target, ResourceInfoTypes type, ControlInfo control = null, bool checkConditionalFormatting = true)
        {
            return ContainsResource(() => (source?.IndexOf(target.ID, StringComparison.OrdinalIgnoreCase) ?? -1) > -1, target, type, control, checkConditionalFormatting);
        }

        /// <summary>
        /// Matches on exact ID equality with invariant-culture comparison, which is case-sensitive;
        /// a null source or ID gives no match.
        /// </summary>
        public static bool ContainsResource(ResourceInfo source, ResourceInfo target, ResourceInfoTypes type, ControlInfo control = null, bool checkConditionalFormatting = true)
        {
            return ContainsResource(() => source?.ID?.Equals(target.ID, StringComparison.InvariantCulture) ?? false, target, type, control, checkConditionalFormatting);
        }

        /// <summary>
        /// A direct match counts only when target.Type equals the requested type. Without a direct
        /// match, the control's conditional formatting is checked regardless of type. On any hit,
        /// the control goes into Controls while ControlsActive is true.
        /// </summary>
        private static bool ContainsResource(Func<bool> func, ResourceInfo target, ResourceInfoTypes type, ControlInfo control, bool checkConditionalFormatting)
		{
            var result = false;

            if (target.Type == type && func is not null && func.Invoke())
            {
                result = true;
            }

            if (!result && control is not null)
            {
                result = ContainsResource(target, control, checkConditionalFormatting);
            }

            if (result)
            {
                var controls = ObjectContext.Get<List<ControlInfo>>(ObjectContextID.Controls);
                if (ObjectContext.Get<bool>(ObjectContextID.ControlsActive))
                {
                    controls?.Add(control);
                }
            }

            return result;
        }

        /// <summary>
        /// A THEN item matches when it has no DataSourceName, sets "ResourceID", and has a Value
        /// equal to the target ID. On a hit, the screen goes into ScreensCF, not Controls, while
        /// ControlsActive is true.
        /// </summary>
        public static bool ContainsResourceInConditionalFormatting(ResourceInfo target, ScreenInfo screen)
        {
            var result = false;

            if (screen != null && !result && screen.ConditionalFormatting is not null)
            {
                var ctf = ConditionalFormattingConverter.FromJsonRepresentation(screen.ConditionalFormatting);
                if (ctf is not null)
                {
                    foreach (var rule in ctf.Rules)
                    {
                        foreach (var thenBlock in rule.ThenBlockItems)
                        {
                            if (thenBlock.DataSourceName is null && thenBlock.PropertyName == "ResourceID" && thenBlock.Value == target.ID)
                            {
                                result = true;
                                // break leaves only the inner loop; later rules are still
                                // iterated, but result stays true.
                                break;
                            }
                        }
                    }

                    if (result)
                    {
                        var controlsCF = ObjectContext.Get<List<ScreenInfo>>(ObjectContextID.ScreensCF);
                        if (controlsCF != null && ObjectContext.Get<bool>(ObjectContextID.ControlsActive))
                        {
                            controlsCF.Add(screen);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Control counterpart of the screen check. It requires checkConditionalFormatting, applies
        /// the same ResourceID test, and records hits in ControlsCF.
        /// </summary>
        private static bool ContainsResource(ResourceInfo target, ControlInfo control, bool checkConditionalFormatting)
        {
            var result = false;

            if (control != null && !result & checkConditionalFormatting && control.ConditionalFormatting is not null)
            {
                var ctf = ConditionalFormattingConverter.FromJsonRepresentation(control.ConditionalFormatting);
                if (ctf is not null)
                {
                    foreach (var rule in ctf.Rules)
                    {
                        foreach (var thenBlock in rule.ThenBlockItems)
                        {
                            if (thenBlock.DataSourceName is null && thenBlock.PropertyName == "ResourceID" && thenBlock.Value == target.ID)
                            {
                                result = true;
                                break;
                            }
                        }
                    }

                    if (result)
                    {
                        var controlsCF = ObjectContext.Get<List<ControlInfo>>(ObjectContextID.ControlsCF);
                        if (controlsCF != null && ObjectContext.Get<bool>(ObjectContextID.ControlsActive))
                        {
                            controlsCF.Add(control);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Resource version of the tile and template walk. It uses the same ControlsActive
        /// handling: cleared when a ScreenToControlsMap exists and set back to true afterwards.
        /// With the map, every rule-based template is asked, and on any hit the control goes into
        /// Controls without checking the flag.
        /// </summary>
        public static bool ContainsResource(ResourceInfo target, ControlInfo control, LiveTileInfoCollection tiles = null, TemplateInfo template = null, RuleBasedTemplateInfoCollection ruleBasedTemplates = null)
		{
			var result = false;

            var controls = ObjectContext.Get<Dictionary<ScreenInfo, List<ControlInfo>>>(ObjectContextID.ScreenToControlsMap);
            if (controls != null)
            {
                ObjectContext.Set(ObjectContextID.ControlsActive, false);
            }

            if (tiles != null)
            {
                foreach (var tile in tiles)
                {
                    if (tile.IsResourceElementUsed(target))
                    {
                        result = true;
                        break;
                    }
                }
            }

            if (template != null)
            {
                if (template.IsResourceElementUsed(target))
                {
                    result = true;
                }
            }

            if (ruleBasedTemplates != null)
            {
                foreach (var ruleBasedTemplate in ruleBasedTemplates)
                {
                    if (ruleBasedTemplate.Template.IsResourceElementUsed(target))
                    {
                        result = true;
                        if (controls == null)
                        {
                            break;
                        }
                    }
                }
            }

            if (result)
            {
                ObjectContext.Get<List<ControlInfo>>(ObjectContextID.Controls)?.Add(control);
            }

            if (controls != null)
            {
                ObjectContext.Set(ObjectContextID.ControlsActive, true);
            }

            return result;
        }
        /// <summary>
        /// Null becomes an empty string, and every comma is replaced by the literal sequence
        /// &amp;#1.
        /// </summary>
        public static string EncodeComma(string text)
        {
            return (text ?? string.Empty).Replace(",", "&#1");
        }

        /// <summary>
        /// Reverses EncodeComma. Text that already contained &amp;#1 before encoding also gets
        /// commas here, so "a&amp;#1b" encodes unchanged but decodes to "a,b".
        /// </summary>
        public static string DecodeComma(string text)
        {
            return (text ?? string.Empty).Replace("&#1", ",");
        }
    }
}
