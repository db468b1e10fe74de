/*
 * Brings a package loaded from an older file format up to the current shape. Most methods take the
 * parsed JSON object, change it in place, and return it serialized again with ToString. The
 * changes add missing fields, rewrite values, or restructure data. The JSON passes walk two
 * branches: Screens → Controls (including list and tile templates), and Data.Elements →
 * AppliedSteps and Events. UpdateResourceName instead works on the deserialized PackageInfo and
 * renames resources whose names fail validation. UpdateReloadFlows converts the old
 * Data.ReloadFlows into a top-level Flows array.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Common.DataReload;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using static Obdenix.Designer.UI.DesignerTemplates.PackageThemeService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Obdenix.Designer.ExitPoints
{
    public static partial class PackageLoadingExitPoints
    {
        /// <summary>
        /// Updates resource names so unsafe characters don't exist in them
        /// (Can contain unsafe characters if created in pbd version 1.8.2.0 or earlier)
        /// </summary>
        /// <param name="packageInfo">The PackageInfo of the project.</param>
        private static void UpdateResourceName(PackageInfo packageInfo)
        {
            // Resources is queried again for each duplicate check, so a name given to an earlier
            // resource in this loop already counts as taken for later ones.
            foreach (ResourceInfo ri in packageInfo.Resources)
            {
                string newResourceName;

                // The reload state is reset to Unknown for every reloadable resource, even one
                // whose name is already valid and is left alone.
                if (ri is ReloadableResourceInfo rri)
                    rri.ReloadState = ReloadState.Unknown;

                var oldResourceName = ri.Name;
                // Only empty names or names that fail validation are rebuilt; a valid name skips
                // everything below.
                if (string.IsNullOrEmpty(oldResourceName) ||
                    !ConvertHelper.ValidateAndCleanDataSourceName(oldResourceName, out _))
                {
                    // The base name comes from the resource's source. For a file it is the file
                    // name part of the path. For a cloud resource, slashes become backslashes and
                    // the last segment is kept, so "folder/sub/data.csv" gives "data.csv". URL and
                    // other resources reuse their current name, which is then cleaned.
                    oldResourceName = ri switch
                    {
                        FileResourceInfo fileResource => System.IO.Path.GetFileName(fileResource.FileName),
                        CloudResourceInfo cloudResource => cloudResource.CloudResourceIndentifier.Replace('/', '\\').Split('\\').Last(),
                        UrlResourceInfo urlResource => urlResource.Name,
                        _ => ri.Name,
                    };

                    // If cleaning strips every character, a fixed placeholder name is used
                    // instead, so the resource never ends up nameless.
                    newResourceName = ConvertHelper.ConvertToValidName(oldResourceName);
                    if (string.IsNullOrEmpty(newResourceName))
                        newResourceName = "unknownResource";

                    // Check for duplicate names
                    var tempName = newResourceName;
                    // Up to 1000 candidates are tried, case-insensitively: the base name, then
                    // base_1 through base_999. If "sales" belongs to another resource, "sales_1"
                    // is tried next. If every candidate is taken, the loop ends and the name stays
                    // as it was.
                    for (int i = 1; i <= 1000; i++)
                    {
                        // Matching the resource's own current name counts as free, so its own
                        // entry in Resources does not block the candidate.
                        if (string.Equals(ri.Name, tempName, StringComparison.InvariantCultureIgnoreCase) ||
                            !packageInfo.Resources.Any(r => string.Equals(r.Name, tempName, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            ri.Name = tempName;
                            break;
                        }

                        // The suffix is always added to the untouched base name, which gives
                        // "data_2" rather than "data_1_2".
                        tempName = $"{newResourceName}_{i}";
                    }
                }
            }
        }

        /// <summary>
        /// Adds missing "CornerRadius" field for Pickers (Time and Date) (Can happen in pbd version 1.8.3.0 or earlier)
        /// </summary>
        /// <param name="jsonObject">The JObject render from pbd file</param>
        /// <returns>Updated json string</returns>
        private static string UpdatePickersCornerRadius(JObject jsonObject)
        {
            // update screens
            var screens = jsonObject.SelectToken("Screens") as JArray;
            // If Screens is missing or not an array, nothing is changed. A screen with no Controls
            // array, or an empty one, is skipped.
            if (screens is not null)
                foreach (var screen in screens)
                {
                    var controls = screen.SelectToken("Controls") as JArray;
                    if (controls is null || controls.Count == 0)
                        continue;

                    foreach (var control in controls)
                    {
                        // Only the direct controls of each screen are checked, and a control
                        // without a ControlTypeName value is skipped.
                        if (control["ControlTypeName"] is not JValue controlTypeName)
                            continue;

                        if ((string)controlTypeName.Value == "SfDatePickerInfo" || (string)controlTypeName.Value == "SfTimePickerInfo")
                        {
                            // The default of 0 is added only when the property is missing; an
                            // existing corner radius is kept.
                            if (control.SelectToken("CornerRadius") == null)
                                ((JObject)control).Add("CornerRadius", 0);
                        }
                    }
                }

            // JObject.ToString writes the whole changed document with indented formatting.
            return jsonObject.ToString();
        }

        /// <summary>
        /// Adds missing "IconColor" field for Pickers (Time and Date) (Can happen in pbd version 1.8.5.0 or earlier)
        /// </summary>
        /// <param name="jsonObject">The JObject render from pbd file</param>
        /// <returns>Updated json string</returns>
        private static string UpdatePickersIconColor(JObject jsonObject)
        {
            // Unlike the corner radius pass, this one walks the whole document recursively, so
            // pickers nested in templates or containers anywhere also get the field.
            AddMissingPickerIconColor(jsonObject);
            return jsonObject.ToString();
        }

        /// <summary>
        /// A depth-first walk: objects are checked for picker type, then each property value and
        /// array item is visited. Primitive tokens end the recursion.
        /// </summary>
        private static void AddMissingPickerIconColor(JToken token)
        {
            if (token is JObject jObject)
            {
                if (jObject["ControlTypeName"] is JValue controlTypeName)
                {
                    if ((string)controlTypeName.Value == "SfDatePickerInfo" || (string)controlTypeName.Value == "SfTimePickerInfo")
                    {
                        if (jObject.SelectToken("IconColor") == null)
                        {
                            // The new IconColor copies the picker's own Background. If there is no
                            // Background, it uses the theme default DatePicker.BackgroundColor
                            // from the statically imported theme service.
                            var backgroundColor = (string)jObject.SelectToken("Background");
                            jObject.Add("IconColor", backgroundColor ?? DatePicker.BackgroundColor);
                        }
                    }
                }

                // Properties and array items are copied to lists before recursing, so the walk
                // does not enumerate live collections while the tokens under them are being
                // edited.
                foreach (var child in jObject.Properties().ToList())
                {
                    AddMissingPickerIconColor(child.Value);
                }
            }
            else if (token is JArray jArray)
            {
                foreach (var child in jArray.ToList())
                {
                    AddMissingPickerIconColor(child);
                }
            }
        }

        /// <summary>
        /// Adds missing "IsLegacy" field for SwitchRowsColumns Step (Can happen in pbd version 1.8.7.0 or earlier)
        /// </summary>
        /// <param name="jsonObject">The JObject render from pbd file</param>
        /// <returns>Updated json string</returns>
        private static string UpdateSwitchColumnRows(JObject jsonObject)
        {
            // Expects Data.Elements to be an array whose items are objects. An element without
            // AppliedSteps gets a null from the indexer and is skipped.
            JArray dataElements = (JArray)jsonObject["Data"]["Elements"];

            foreach (var element in dataElements)
            {
                JArray appliedSteps = (JArray)((JObject)element)["AppliedSteps"];

                if (appliedSteps != null)
                {
                    foreach (var appliedStep in appliedSteps)
                    {
                        // Casting a missing property to string gives null, so a step without a
                        // type name never matches.
                        var stepTypeName = (string)appliedStep["AppliedStepTypeName"];

                        // Only switch-rows-columns steps are touched. A step that already has
                        // IsLegacy keeps its value, whether true or false.
                        if (stepTypeName == "QueryListElementAppliedStepSwitchRowsColumnsInfo" &&
                            appliedStep["IsLegacy"] == null)
                        {
                            appliedStep["IsLegacy"] = true;
                        }
                    }
                }
            }

            return jsonObject.ToString();
        }

        /// <summary>
        /// For join steps that still carry JoinedColumnsNames but have an empty
        /// SelectedColumnsNames, the old field is removed and the selection is rebuilt from the
        /// element's own Columns. For example, columns Id and Total give "Id,Total". If the element
        /// has no Columns, only the removal happens and the selection stays empty.
        /// </summary>
        private static string FixJoinAppliedStepColumns(JObject jsonObject)
        {
            JArray dataElements = (JArray)jsonObject["Data"]["Elements"];

            // The foreach casts to JObject, so every element and every applied step must be a JSON
            // object.
            foreach (JObject element in dataElements)
            {
                var appliedSteps = element.SelectToken("AppliedSteps");

                if (appliedSteps == null)
                    continue;

                foreach (JObject appliedStep in appliedSteps)
                {
                    if ((string)appliedStep["AppliedStepTypeName"] != "QueryListElementAppliedStepJoinInfo")
                        continue;

                    // Both conditions are needed: a step with a non-empty selection is left alone,
                    // and so is a step that has no joined column list.
                    if (string.IsNullOrEmpty(appliedStep.Value<string>("SelectedColumnsNames")) &&
                        appliedStep.Value<string>("JoinedColumnsNames") != null)
                    {
                        appliedStep.Remove("JoinedColumnsNames");

                        var columns = element.SelectToken("Columns");

                        if (columns != null)
                        {
                            var columnNames = columns
                                .Select(c => c.Value<string>("Name"))
                                .ToList();

                            appliedStep["SelectedColumnsNames"] = string.Join(",", columnNames);
                        }
                    }
                }

            }

            return jsonObject.ToString();
        }

        /// <summary>
        /// Adds missing "Name" field for TileView2Info and ListView2Info Controls (Can happen in pbd version 1.8.9.0 or earlier)
        /// </summary>
        /// <param name="jsonObject">The JObject render from pbd file</param>
        /// <returns>Updated json string</returns>
        private static string AddEmptyNameForListAndTile(JObject jsonObject)
        {
            // Expects every screen to have a Controls array and every control a ControlTypeName,
            // whose text is read with ToString.
            JArray screens = (JArray)jsonObject["Screens"];
            foreach (var screen in screens)
            {
                JArray controls = (JArray)((JObject)screen)["Controls"];
                foreach (var control in controls)
                {
                    string controlName = control["ControlTypeName"].ToString();
                    // Only these two list and tile types get an empty Name when it is missing; a
                    // name that is already there is kept.
                    if (controlName is "ListView2Info" or "TileView2Info")
                    {
                        if (control["Name"] is null)
                        {
                            control["Name"] = "";
                        }
                    }
                }
            }
            return jsonObject.ToString();
        }

        /// <summary>
        /// Adds missing "ReloadState" field for DataElements (Can happen in pbd version 1.8.11.0 or earlier)
        /// </summary>
        /// <param name="jsonObject">The JObject render from pbd file</param>
        /// <returns>Updated json string</returns>
        private static string AddDefaultReloadState(JObject jsonObject)
        {
            _ = (JArray)jsonObject["Screens"];

            var dataElements = (JArray)jsonObject["Data"]["Elements"];
            foreach (var dataElement in dataElements)
            {
                // An element gets ReloadState 0 only if it has a ReloadInterval and no
                // ReloadState. The value is written as a number, not an enum name.
                if (dataElement["ReloadInterval"] is not null && dataElement["ReloadState"] is null)
                {
                    dataElement["ReloadState"] = 0;
                }
            }

            return jsonObject.ToString();
        }

        /// <summary>
        /// Adds missing "DataElementInfoName" field for DataElements (Can happen in pbd version 1.9.0.0 or earlier)
        /// </summary>
        /// <param name="jsonObject">The JObject render from pbd file</param>
        /// <returns>Updated json string</returns>
        private static string SetDataElementInfoNameInRefreshedScript(JObject jsonObject)
        {
            // Every element needs an Events array. A "Refreshed" event with no owner name gets the
            // element's Name, so element "Orders" gives DataElementInfoName "Orders".
            var dataElements = (JArray)jsonObject["Data"]["Elements"];
            foreach (var dataElement in dataElements)
            {
                var name = (string)dataElement["Name"];
                var scripts = (JArray)dataElement["Events"];
                foreach (var script in scripts)
                {
                    if ((string)script["Name"] == "Refreshed" &&
                        string.IsNullOrEmpty((string)script["DataElementInfoName"]))
                    {
                        script["DataElementInfoName"] = name;
                    }
                }
            }

            return jsonObject.ToString();
        }

        /// <summary>
        /// Appends an ElementDropped event to each list or tile control that has an Events array
        /// but no such event yet. The event carries a parameter type and an empty Tags list.
        /// Controls without ControlTypeName or without an Events array are skipped.
        /// </summary>
        private static string AddElementDroppedEvent(JObject jsonObject)
        {
            var screens = (JArray)jsonObject["Screens"];
            foreach (var screen in screens)
            {
                var controls = (JArray)((JObject)screen)["Controls"];
                foreach (var control in controls)
                {
                    var controlTypeName = control["ControlTypeName"];
                    if (controlTypeName is not null && new string[] { "ListView2Info", "TileView2Info" }.Contains(controlTypeName.ToString()))
                    {
                        if (control["Events"] is JArray events)
                        {
                            // Every existing event must have a Name. This existence check makes
                            // the pass add at most one ElementDropped event per control, even if
                            // it runs more than once.
                            if (events.FirstOrDefault(e => e["Name"].ToString() == "ElementDropped") is null)
                            {
                                var newEvent = new JObject()
                                {
                                    { "ParameterType", "ElementDroppedEventArgs" },
                                    { "Name", "ElementDropped" },
                                    { "PackageExplorerItemInfo", new JObject()
                                        {
                                            { "Tags", new JArray() }
                                        }
                                    }
                                };

                                events.Add(newEvent);
                            }
                        }
                    }
                }
            }

            return jsonObject.ToString();
        }

        /// <summary>
        /// Turns ReloadState values that are still Unknown into a concrete state. Elements with no
        /// ReloadState, or with any other value, are not changed.
        /// </summary>
        private static string AddDefaultReloadState2(JObject jsonObject)
        {
            var dataElements = (JArray)jsonObject["Data"]["Elements"];
            foreach (var dataElement in dataElements)
            {
                // Json.NET stores JSON integers as long, so both sides are compared as long. A
                // non-integer value would fail this unboxing cast.
                if (dataElement["ReloadState"] is JValue reloadState && (long)reloadState.Value == (long)ReloadState.Unknown)
                {
                    // A query list flagged to reload when its source refreshes takes priority over
                    // any interval setting.
                    if (dataElement.Value<string>("ElementTypeName") == "QueryListElementInfo" && dataElement.Value<bool>("ReloadWhenSourceRefreshed"))
                    {
                        dataElement["ReloadState"] = (int)ReloadState.ReloadWhenSourceRefreshed;
                    }
                    else if (dataElement["ReloadInterval"] is not null)
                    {
                        // Colons are removed before parsing. "00:00:00" becomes "000000", which is
                        // 0, so the state is NoReload. "00:05:00" becomes 500, and an unparsable
                        // string fails, so both get ReloadEverything. An element matching neither
                        // branch stays Unknown.
                        if (int.TryParse(dataElement.Value<string>("ReloadInterval").Replace(":", ""), out int reloadInterval) &&
                            reloadInterval == 0)
                        {
                            dataElement["ReloadState"] = (int)ReloadState.NoReload;
                        }
                        else
                        {
                            dataElement["ReloadState"] = (int)ReloadState.ReloadEverything;
                        }
                    }
                }
            }
            return jsonObject.ToString();
        }

        /// <summary>
        /// Set Button iconPosition from None to Left for ListView templates,TileView templates,TileInfo,Button inside ListView3  (Can happen in pbd version 1.9.8.0 or earlier)
        /// </summary>
        /// <param name="jsonObject">The JObject rendered from the pbd file.</param>
        /// <returns>Updated JSON string.</returns>
        private static string UpdateButtonIconPosition(JObject jsonObject)
        {
            // Changes a button IconPosition of "None" to "Left" in three places: template controls
            // of list, tile and TileInfo controls, controls inside rule-based templates, and
            // buttons placed directly in a screen's Controls.
            if (jsonObject.SelectToken("Screens") is JArray screens)
            {
                foreach (var screen in screens)
                {
                    if (screen.SelectToken("Controls") is JArray controls && controls.Count > 0)
                    {
                        foreach (JObject control in controls)
                        {
                            //ListView2Info and TileView2Info
                            if ((string)control.SelectToken("ControlTypeName") == "ListView2Info" ||
                                (string)control.SelectToken("ControlTypeName") == "TileView2Info" ||
                                (string)control.SelectToken("ControlTypeName") == "TileInfo")
                            {
                                // These control types must carry a Template object. Only the
                                // template's direct controls are checked, not deeper nesting.
                                if (control.SelectToken("Template").SelectToken("Controls") is JArray templateControls && templateControls.Count > 0)
                                {
                                    foreach (JObject templateControl in templateControls)
                                    {
                                        if ((string)templateControl.SelectToken("ControlTypeName") == "ButtonInfo")
                                        {
                                            var iconPosition = templateControl.SelectToken("IconPosition");
                                            // Only the exact text "None" is replaced; a button
                                            // with no IconPosition stays without one.
                                            if (iconPosition != null && iconPosition.ToString() == "None")
                                            {
                                                templateControl["IconPosition"] = "Left";
                                            }
                                        }
                                    }
                                }
                                //ListView2 rule base tempaltes
                                if (control.SelectToken("RuleBasedTemplates") is JArray ruleBasedTemplates && ruleBasedTemplates.Count > 0)
                                {
                                    // Each rule-based template row is cast to JObject and must
                                    // carry its own Template.
                                    foreach (JToken row in ruleBasedTemplates)
                                    {
                                        if (((JObject)row).SelectToken("Template").SelectToken("Controls") is JArray ruleTemplateControls && ruleTemplateControls.Count > 0)
                                        {
                                            foreach (JObject ruleTemplateControl in ruleTemplateControls)
                                            {
                                                if ((string)ruleTemplateControl.SelectToken("ControlTypeName") == "ButtonInfo")
                                                {
                                                    var iconPosition = ruleTemplateControl.SelectToken("IconPosition");
                                                    if (iconPosition != null && iconPosition.ToString() == "None")
                                                    {
                                                        ruleTemplateControl["IconPosition"] = "Left";
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // This check runs for every screen-level control, separately from the
                            // template branch above.
                            if ((string)control.SelectToken("ControlTypeName") == "ButtonInfo")
                            {
                                //ListView3Info
                                var iconPosition = control.SelectToken("IconPosition");
                                if (iconPosition != null && iconPosition.ToString() == "None")
                                {
                                    control["IconPosition"] = "Left";
                                }
                            }
                        }
                    }
                }
            }

            return jsonObject.ToString();
        }

        /// <summary>
        /// For each report tile control with non-empty ReportSettings text, the text is wrapped in
        /// a settings block: "a: 1" becomes "settings:\n{\na: 1\n}".
        /// </summary>
        private static string UpdatePowerBIReportSettings(JObject jsonObject)
        {
            var screens = jsonObject["Screens"] as JArray;
            if (screens is not null)
            {
                foreach (JToken screen in screens)
                {
                    if (screen["Controls"] is JArray controls)
                    {
                        foreach (JToken control in controls)
                        {
                            if (control["ControlTypeName"]?.ToString() == "PowerBiTileInfo")
                            {
                                string settings = control["ReportSettings"]?.ToString();
                                if (!string.IsNullOrEmpty(settings))
                                {
                                    // The doubled braces in the interpolated string produce
                                    // literal braces around the original text.
                                    control["ReportSettings"] = $"settings:\n{{\n{settings}\n}}";
                                }
                            }
                        }
                    }
                }
            }

            return jsonObject.ToString();
        }

        /// <summary>
        /// Adds missing columns in QueryListElementAppliedStepJoinInfo
        /// <param name="jsonObject">he JObject rendered from the pbd file.</param>
        /// </summary>
        /// <returns>Updated JSON string.</returns>
        private static string AddMissingColumnsInJoinAppliedStepColumns(JObject jsonObject)
        {
            // Widens the selected columns of join steps that change joined column visibility. The
            // new selection takes in the input columns, the left key, and the outputs of earlier
            // aggregate steps.
            JArray dataElements = (JArray)jsonObject["Data"]["Elements"];

            foreach (var element in dataElements)
            {
                var appliedSteps = element.SelectToken("AppliedSteps");

                if (appliedSteps == null)
                    continue;

                // pos holds the index of the current step in AppliedSteps, so the step before it
                // can be looked up. It is increased on both the skip path and the processed path.
                var pos = 0;
                foreach (JObject appliedStep in appliedSteps)
                {
                    // ChangeJoinedColumnsVisibility is read as a string, so a JSON boolean true
                    // becomes "True" and matches.
                    if ((string)appliedStep["AppliedStepTypeName"] != "QueryListElementAppliedStepJoinInfo" ||
                        string.IsNullOrEmpty(appliedStep.Value<string>("SelectedColumnsNames")) ||
                        appliedStep.Value<string>("ChangeJoinedColumnsVisibility") != "True")
                    {
                        pos += 1;
                        continue;
                    }

                    // By default, the join works from the element's own column list.
                    var columns = element.SelectToken("Columns");
                    string[] selectedColumns = appliedStep.Value<string>("SelectedColumnsNames").Split(',');
                    var prevAppliedStep = pos > 0 ? appliedSteps[pos - 1] : null;

                    // When the step just before the join adds a source, that source names another
                    // data element by exact Name. That element's Columns are used instead; if no
                    // element matches, the element's own columns stay.
                    if ((string)prevAppliedStep?["AppliedStepTypeName"] == "QueryListElementAppliedStepAddSourceInfo")
                    {
                        var appliedSource = prevAppliedStep["Source"];
                        if (appliedSource != null)
                        {
                            var elemVariant = dataElements.Where(
                                el => el["Name"].Value<string>() == appliedSource.Value<string>())
                                .FirstOrDefault();
                            if (elemVariant != null)
                            {
                                columns = elemVariant.SelectToken("Columns");
                            }
                        }
                    }

                    // Every aggregate step before this join adds output columns. Functions is
                    // split on '#' into entries, and the second '|' part of each entry is taken,
                    // so "x|A|y#p|B|q" gives A and B.
                    var prevSteps = appliedSteps.Take(pos).Where(
                        st => (string)st["AppliedStepTypeName"] == "QueryListElementAppliedStepAggregateInfo");
                    var newColumns = new List<string>();
                    // Where never returns null, so Any decides whether any aggregate steps were
                    // found.
                    if (prevSteps != null && prevSteps.Any())
                    {
                        foreach (var appliedStepAggregate in prevSteps)
                        {
                            var stepFunctions = (string)appliedStepAggregate["Functions"];
                            if (stepFunctions != null)
                            {
                                foreach (var aggregate in stepFunctions
                                    .Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries))
                                {
                                    var column = aggregate.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries)[1];
                                    newColumns.Add(column);
                                }
                            }
                        }
                        // Union keeps the first-seen order and drops exact duplicates; names
                        // differing only in case both remain.
                        selectedColumns = selectedColumns.Union(newColumns.ToArray()).ToArray();
                    }

                    // The chosen column set must be present here. The order of the result is:
                    // input columns, then the left key if it was missing, then selected columns
                    // not yet listed. For example, Id,Name with key CustId and selection
                    // Name,Total gives "Id,Name,CustId,Total".
                    var columnNames = columns.Cast<JObject>().Select(content => content.Value<string>("Name")).ToList();
                    var leftKeyColumn = (string)appliedStep["LeftKeyColumnNames"];
                    if (!columnNames.Contains(leftKeyColumn))
                    {
                        columnNames.Add(leftKeyColumn);
                    }
                    var columnsNames = columnNames.Union(selectedColumns).ToList();
                    appliedStep["SelectedColumnsNames"] = string.Join(",", columnsNames);

                    pos += 1;
                }
            }
            return jsonObject.ToString();
        }

        /// <summary>
        /// Update reload flows info from json string.
        /// </summary>
        /// <param name="jsonObject">The JObject render from pbd file.</param>
        /// <returns>Updated json string.</returns>
        private static string UpdateReloadFlows(JObject jsonObject)
        {
            // If a non-empty Flows array already exists, the old flows are still read and removed
            // from Data, but the converted flows are not written.
            bool newFlowsExisting = false;
            if (jsonObject["Flows"] is JArray newFlows && newFlows.Count > 0)
            {
                newFlowsExisting = true;
            }
            var dataObject = jsonObject["Data"];

            // Old reload flows
            if (dataObject["ReloadFlows"] is JArray reloadFlows)
            {
                // Maps each flow ID to links from a source element name to the next element name.
                // It is built from each element's ReloadFlowTargets, whose property names are flow
                // GUIDs and whose values are target element names.
                var triggerTargets = new Dictionary<Guid, Dictionary<string, string>>();

                // Records a flag for each element that has targets. It is false unless
                // TriggerReloadFlowOnDataChange is a real boolean. Add throws if two such elements
                // share a name.
                var dataElementTriggerOnlyOnDataChanges = new Dictionary<string, bool>();
                foreach (var dataElement in dataObject["Elements"] as JArray)
                {
                    var executeReloadFlow = dataElement["TriggerReloadFlowOnDataChange"];

                    if (dataElement["ReloadFlowTargets"] is JObject targets)
                    {
                        var dataElementName = dataElement["Name"].Value<string>();
                        // TriggerReloadFlowOnDataChanged did not exist in package v <= 9
                        bool elementTriggerOnlyOnDataChange = false;
                        if (executeReloadFlow is JValue v && v.Type == JTokenType.Boolean)
                        {
                            elementTriggerOnlyOnDataChange = executeReloadFlow.Value<bool>();
                        }
                        dataElementTriggerOnlyOnDataChanges.Add(dataElementName, elementTriggerOnlyOnDataChange);
                        foreach (var targetObject in targets.Properties())
                        {
                            // Guid.Parse throws if a target property name is not a GUID.
                            var flowID = Guid.Parse(targetObject.Name);
                            if (!triggerTargets.TryGetValue(flowID, out var dict))
                            {
                                dict = new Dictionary<string, string>();
                                triggerTargets.Add(flowID, dict);
                            }

                            var targetName = targetObject.Value.Value<string>();
                            // For a given flow, only the first link from each element is kept.
                            if (!dict.ContainsKey(dataElementName))
                            {
                                dict.Add(dataElementName, targetName);
                            }
                        }
                        // remove targets
                        ((JObject)dataElement).Property("ReloadFlowTargets").Remove();
                    }
                }

                // Each old flow becomes one FlowInfo. Its single trigger is the start element, and
                // its steps follow that flow's chain of links.
                var newReloadFlows = new FlowInfoCollection();
                foreach (var reloadFlow in reloadFlows)
                {
                    var newReloadFlow = new FlowInfo()
                    {
                        ID = Guid.Parse(reloadFlow["Id"].Value<string>()),
                        Name = reloadFlow["Name"].Value<string>(),
                        IsEnabled = reloadFlow["IsEnabled"].Value<bool>(),
                    };
                    var startElementName = reloadFlow["StartElementName"].Value<string>();
                    // A start element with no recorded flag triggers on every reload, not only on
                    // data changes.
                    if (!dataElementTriggerOnlyOnDataChanges.TryGetValue(startElementName, out var triggerOnlyOnDataChange))
                    {
                        triggerOnlyOnDataChange = false;
                    }
                    newReloadFlow.Triggers.Add(new ListFlowTriggerInfo() { Name = startElementName, TriggerOnlyOnDataChange = triggerOnlyOnDataChange });

                    if (triggerTargets.TryGetValue(newReloadFlow.ID, out var dict))
                    {
                        // Follows the links until an element has none. With links A→B and B→C and
                        // start A, steps B and then C are added.
                        while (dict.TryGetValue(startElementName, out var targetName))
                        {
                            startElementName = targetName;

                            if (!dataElementTriggerOnlyOnDataChanges.TryGetValue(startElementName, out triggerOnlyOnDataChange))
                            {
                                triggerOnlyOnDataChange = false;
                            }
                            // Each step's ContinueOnlyOnDataChange comes from the flag of that
                            // step's own element.
                            newReloadFlow.Steps.Add(new LoadListFlowStepInfo() { Name = targetName, ContinueOnlyOnDataChange = triggerOnlyOnDataChange });
                        }
                    }

                    newReloadFlows.Add(newReloadFlow);
                }

                // remove reloadflows
                ((JObject)dataObject).Property("ReloadFlows").Remove();
                // A Flows property that is empty or null is removed first, so adding the new one
                // does not create a second property with the same name.
                if (!newFlowsExisting)
                {
                    // The parent of the Data value is the Data property itself, so the new Flows
                    // property goes directly after it. JArray.FromObject serializes the FlowInfo
                    // collection with default serializer settings.
                    if (jsonObject["Flows"] != null)
                    {
                        jsonObject.Property("Flows").Remove();
                    }
                    // add new flows after Data, because of missing Screens in json during deserialization
                    dataObject.Parent.AddAfterSelf(new JProperty("Flows", JArray.FromObject(newReloadFlows)));
                }

            }

            // The returned text includes the removals from Data and its elements, whether or not
            // new Flows were written.
            return jsonObject.ToString();
        }
    }
}
