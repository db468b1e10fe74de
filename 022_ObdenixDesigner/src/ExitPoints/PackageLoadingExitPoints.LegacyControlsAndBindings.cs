/*
 * Migrates package data from older exports into the current shape, either by rewriting the parsed
 * package JSON or by changing the deserialized PackageInfo model. The JObject-based methods walk
 * Screens, their Controls, template controls or Data.Elements, change matching tokens in place and
 * return the whole tree as JToken.ToString text. The checkbox-style helper returns nothing and
 * only edits the control it is given. The PackageInfo-based methods set properties on elements,
 * tags and screens, or hand flow-related script rewriting to a helper. UpdatePowerBIConnection
 * also adds entries to a separate connections JObject, and the conditional formatting migration
 * sets template designer values in ObjectContext while it writes formattings back.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using static Obdenix.Designer.Helpers.ScriptHelper;
using System.Resources;

namespace Obdenix.Designer.ExitPoints
{
    /// <summary>
    /// Provides updates and migrations for the package while loading.
    /// </summary>
    public static partial class PackageLoadingExitPoints
    {
        /// <summary>
        /// Updates Table controls so Columns use new DataElement names.
        /// Needed because exports now save source element names, not the Name element.
        /// With older exports, the DataElement name in Columns is the Name element — we must map by source.
        /// </summary>
        private static string UpdateTableBinding(JObject root)
        {
            // 1) Build map: element name -> (column source name -> column name)
            var sourceToNameMap = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

            // Data.Elements
            var dataElements = root.SelectToken("Data.Elements") as JArray;
            // Without a Data.Elements array the map stays empty, so no table control is changed,
            // but the JSON is still returned re-serialized.
            if (dataElements != null)
            {
                foreach (var token in dataElements)
                {
                    if (token is not JObject el) continue;

                    string elementName = el.Value<string>("Name"); // real element name, e.g. "Choices"
                    // An element without a name cannot match a table's Source, so it is skipped.
                    if (string.IsNullOrEmpty(elementName)) continue;

                    var columns = el["Columns"] as JArray;
                    // An element with no Columns array, or an empty one, adds nothing to the map.
                    if (columns == null || columns.Count == 0) continue;

                    // Keys ignore case, so a column with ElementName "temp" and Name "Temperature"
                    // also maps a table's "TEMP" to "Temperature".
                    var mapping = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var colToken in columns)
                    {
                        if (colToken is not JObject colObj) continue;

                        string elementNameInColumn = colObj.Value<string>("ElementName"); // source
                        string nameInColumn = colObj.Value<string>("Name");               // real column name

                        // A column that lacks either side gives no usable pair and is left out.
                        if (!string.IsNullOrEmpty(elementNameInColumn) && !string.IsNullOrEmpty(nameInColumn))
                        {
                            // Indexer assignment means a repeated source name keeps the last
                            // column's Name instead of throwing.
                            mapping[elementNameInColumn] = nameInColumn;
                        }
                    }

                    // Elements whose columns yield no pair are not added, so tables bound to them
                    // are skipped below; a repeated element name keeps the later mapping.
                    if (mapping.Count > 0)
                    {
                        sourceToNameMap[elementName] = mapping;
                    }
                }
            }

            // 2) Adapt Table controls
            var screens = root["Screens"] as JArray;
            // Only the top-level Controls of each screen are checked here.
            if (screens != null)
            {
                foreach (var screenToken in screens)
                {
                    if (screenToken is not JObject screen) continue;

                    var controls = screen["Controls"] as JArray;
                    if (controls == null) continue;

                    foreach (var ctrlToken in controls)
                    {
                        if (ctrlToken is not JObject ctrl) continue;

                        var typeName = ctrl.Value<string>("ControlTypeName");
                        // The comparison ignores case, so "tablegridinfo" also qualifies.
                        if (!string.Equals(typeName, "TableGridInfo", StringComparison.OrdinalIgnoreCase))
                            continue;

                        // Source is like "{ElementName}"
                        var sourceName = (ctrl.Value<string>("Source") ?? "").Trim('{', '}');
                        // Trim removes every leading and trailing brace, so "{Choices}" becomes
                        // "Choices". A missing Source becomes an empty string, which matches no
                        // key because empty element names were never added.
                        if (!sourceToNameMap.TryGetValue(sourceName, out var sourceMap))
                            continue; // Not an element we know

                        // A table's Columns is stored as a JSON string inside the JSON, not as a
                        // nested array, so it is parsed on its own and written back as a string.
                        var columnsJson = ctrl.Value<string>("Columns");
                        if (string.IsNullOrEmpty(columnsJson))
                            continue;

                        try
                        {
                            // If the text is not a valid JSON array, Parse throws and the catch
                            // below leaves this control's Columns as it was before moving on.
                            JArray columnsArray = JArray.Parse(columnsJson);

                            bool changed = false;

                            foreach (var colToken in columnsArray)
                            {
                                if (colToken is not JObject colObj) continue;

                                var currentName = colObj.Value<string>("DataElementName") ?? "";
                                if (string.IsNullOrEmpty(currentName)) continue;

                                // If the current value is the source, map to Name
                                if (sourceMap.TryGetValue(currentName, out var mappedName))
                                {
                                    // Example: with the map "Value" -> "Temperature", a column
                                    // whose DataElementName is "Value" becomes "Temperature".
                                    // Names not found as a source key are left as they are.
                                    colObj["DataElementName"] = mappedName;
                                    changed = true;
                                }
                            }

                            // Writing back only on change keeps the original string of untouched
                            // controls byte for byte.
                            if (changed)
                            {
                                // Formatting.None stores the array as a compact single-line
                                // string.
                                ctrl["Columns"] = columnsArray.ToString(Formatting.None);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // The map lives only for this call, and the returned string is the whole package tree.
            return root.ToString();
        }

        /// <summary>
        /// Replaces IsGradient with {x,y,color} values since there is no longer any override logic.
        /// Only applies when IsGradient == true.
        /// </summary>
        private static string UpdateGaugeGradients(JObject jsonObject)
        {
            // Without a Screens array nothing changes.
            if (jsonObject.SelectToken("Screens") is JArray screens)
            {
                foreach (var screen in screens)
                {
                    if (screen.SelectToken("Controls") is not JArray controls || controls.Count == 0) continue;

                    foreach (JObject control in controls)
                    {
                        // Type names are compared case-sensitively here, unlike in the table
                        // migration.
                        string controlName = (string)control.SelectToken("ControlTypeName");

                        if (controlName == "SfLinearGaugeInfo" || controlName == "SfCircularGaugeInfo")
                        {
                            var isGradient = control.SelectToken("IsGradient");

                            // Both a JSON boolean true and the string "True" give "True" from
                            // ToString and pass. False or a missing flag leaves the control
                            // untouched.
                            if (isGradient != null && isGradient.ToString() == "True")
                            {
                                var emptyBarBrush = control.SelectToken("EmptyBarBrush");
                                var filledBarBrush = control.SelectToken("FilledBarBrush");

                                // Both brushes are needed to build the value. If either is
                                // missing, IsGradient is kept and the control stays in its old
                                // form.
                                if (emptyBarBrush != null && filledBarBrush != null)
                                {
                                    // The value has four pipe-separated parts: "0,0.5", "1,0.5",
                                    // then "0," with the empty bar brush and "1," with the filled
                                    // bar brush. For example, brushes #FF0000 and #00FF00 give
                                    // "0,0.5|1,0.5|0,#FF0000|1,#00FF00".
                                    control["FilledBarBrush"] = $"0,0.5|1,0.5|0,{emptyBarBrush}|1,{filledBarBrush}";
                                    // Removing IsGradient means a second run finds no flag, so it
                                    // cannot wrap an already encoded value again.
                                    control.Property("IsGradient").Remove();
                                }
                            }
                        }
                    }
                }
            }

            return jsonObject.ToString();
        }

        /// <summary>
        /// Rockwell used to allow empty column names. These are now set to their Pkdb equivalents.
        /// </summary>
        /// <param name="package"> PackageInfo object to operate with </param>
        private static void UpdateRockwellColumnNames(PackageInfo package)
        {
            // Unlike the other model-based migrations here, a null package throws instead of being
            // ignored.
            if (package == null) throw new ArgumentNullException(nameof(package));

            foreach (DataElementInfo element in package.Data.Elements)
            {
                // Only elements of this list type carry tags; other element types are passed over.
                if (element is RockwellListElementInfo rockwellListElementInfo)
                {
                    EthernetIpTagInfoCollection tagCollection = rockwellListElementInfo.Tags;

                    if (tagCollection != null)
                    {
                        foreach (EthernetIpTagInfo tag in tagCollection)
                        {
                            // Non-empty column names are kept, so only blank ones are filled and
                            // running this again changes nothing.
                            if (string.IsNullOrEmpty(tag.ObdenixColumnName))
                            {
                                // The column name is derived from the tag's own Name through
                                // DataSourceHelper.ReplaceColumnName.
                                tag.ObdenixColumnName = DataSourceHelper.ReplaceColumnName(tag.Name);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reset ReloadWhenSourceRefreshed of query elements if their state isn't ReloadState.ReloadOnTimer. Old widget packages can contain incorrectly set widget reloads.
        /// </summary>
        /// <param name="package">PackageInfo object to operate with</param>
        private static void UpdateReloadStateForQueryListElements(PackageInfo package)
        {
            // A null package is ignored without error.
            if (package != null)
            {
                foreach (QueryListElementInfo queryListElementInfo in package.Data.Elements.OfType<QueryListElementInfo>())
                {
                    // Example: an element with ReloadWhenSourceRefreshed true and any ReloadState
                    // other than ReloadOnTimer has the flag cleared. With ReloadOnTimer, or with
                    // the flag already false, nothing changes.
                    if (queryListElementInfo.ReloadWhenSourceRefreshed && queryListElementInfo.ReloadState != Common.DataReload.ReloadState.ReloadOnTimer)
                    {
                        queryListElementInfo.ReloadWhenSourceRefreshed = false;
                    }
                }
            }
        }

        /// <summary>
        /// Updates `PowerBI` widgets to the new connector format.
        /// </summary>
        /// <param name="jsonObject">JObject containing all package details</param>
        /// <param name="connectionsObject">JObject containing all connections for the package</param>
        /// <returns>Returns the converted JObject</returns>
        private static string UpdatePowerBIConnection(JObject jsonObject, JObject connectionsObject)
        {
            // Without a Screens array the JSON is returned re-serialized and connectionsObject is
            // not touched.
            if (jsonObject["Screens"] is not JArray screens) return jsonObject.ToString();

            foreach (JToken screen in screens)
            {
                if (screen["Controls"] is not JArray controls) continue;

                foreach (JObject control in controls)
                {
                    // All four credential keys must be present. A tile missing any of them,
                    // including one already migrated and so stripped of them, is left alone, which
                    // makes a repeated run add no connection.
                    if (control["ControlTypeName"]?.ToString() == "PowerBiTileInfo" &&
                        control.ContainsKey("ClientId") && control.ContainsKey("TenantId") &&
                        control.ContainsKey("AccessToken") && control.ContainsKey("RefreshToken"))
                    {
                        var connection = new MicrosoftPowerBIConnectionInfo();
                        // The id is derived from the default Name of a freshly created connection
                        // through CreateUniqueIdFromString.
                        string connectionId = ConnectionInfoCollection.CreateUniqueIdFromString(connection.Name);

                        // The refresh token becomes the connection's AuthToken. The access token
                        // is not carried over and is removed from the control below.
                        connection.AuthToken = control["RefreshToken"]?.ToString();
                        connection.TenantID = control["TenantId"]?.ToString();
                        connection.ClientID = control["ClientId"]?.ToString();
                        // Every connection created here is set to single-tenant.
                        connection.TenantType = MicrosoftGraphTenant.Singletenant;
                        connection.Id = connectionId;

                        var connectionObject = JObject.FromObject(connection);

                        // JObject.Add throws if a property with this id already exists, so the id
                        // must be new within connectionsObject. The caller's connections object is
                        // changed in place.
                        connectionsObject.Add(connection.Id, connectionObject);

                        // The tile now refers to the connection by id, and its inline credentials
                        // are dropped from the control.
                        control["ConnectionId"] = connectionId;
                        control.Remove("ClientId");
                        control.Remove("TenantId");
                        control.Remove("AccessToken");
                        control.Remove("RefreshToken");
                    }
                }
            }

            return jsonObject.ToString();
        }

        /// <summary>
        /// Updates `MicrosoftCalendarListElementInfo` to `MicrosoftCalendarList2ElementInfo`.
        /// </summary>
        /// <param name="jsonObject">JObject containing all package details</param>
        /// <returns>Returns the converted JObject</returns>
        private static string UpdateMicrosoftCalendarName(JObject jsonObject)
        {
            // Expects Data.Elements to exist as an array of objects.
            var elements = (JArray)jsonObject["Data"]["Elements"];

            foreach (JObject element in elements)
            {
                var typeName = element.Value<string>("ElementTypeName");

                // Only the exact, case-sensitive old type name is replaced; all other properties
                // of the element are kept as they are.
                if (typeName == "MicrosoftCalendarListElementInfo")
                {
                    element["ElementTypeName"] = "MicrosoftCalendarList2ElementInfo";
                }
            }

            return jsonObject.ToString();
        }

        #region Peakflow Migration

        /// <summary>
        /// In Scripts, replaces "getPackages().find('flow', editing:false).execute()" with "getFlows().find(uuid).execute()".
        /// </summary>
        /// <param name="package">PackageInfo object to operate with.</param>
        /// <param name="tempPackageResourceFolderPath">Path to temporary resource folder.</param>
        private static void UpdateReloadFlowExecutionInScript(PackageInfo package, string tempPackageResourceFolderPath)
        {
            if (package != null)
            {
                // The script rewrite runs only when some flow has at least one ListFlowTriggerInfo
                // trigger; otherwise scripts are left alone.
                if (package.Flows.Any(f => f.Triggers.OfType<ListFlowTriggerInfo>().Any()))
                {
                    // The rewriting itself, including any use of the resource folder path, is done
                    // by UpdateOldReloadFlowExecutionUsedInScripts.
                    UpdateOldReloadFlowExecutionUsedInScripts(package, tempPackageResourceFolderPath);
                }
            }
        }

        /// <summary>
        /// Replaces the SourceType "YouTubeVideo" in the Video widget with "WebUrl".
        /// </summary>
        /// <param name="jsonObject">JObject containing all package details</param>
        /// <returns>Returns the converted JObject</returns>
        private static string RemoveYoutubeVideos(JObject jsonObject)
        {
            if (jsonObject.SelectToken("Screens") is JArray screens)
            {
                foreach (var screen in screens)
                {
                    if (screen.SelectToken("Controls") is not JArray controls || controls.Count == 0) continue;

                    foreach (JObject control in controls)
                    {
                        // Controls are matched on the exact type name VideoInfo.
                        if ((string)control.SelectToken("ControlTypeName") != "VideoInfo") continue;

                        // Json.NET reads JSON integers as long, so SourceType is compared as a
                        // long with the enum value. A source type stored as a string or in another
                        // numeric form does not match.
                        if (control["SourceType"] is JValue SourceType && SourceType.Value is long typeInt && typeInt == (long)VideoInfo.VideoSourceType.YouTubeVideo)
                        {
                            // The new value is stored as a long, so it is written as the WebUrl
                            // enum number, just as the old value was a number.
                            control["SourceType"] = (long)VideoInfo.VideoSourceType.WebUrl;
                        }
                    }
                }
            }

            return jsonObject.ToString();
        }

        /// <summary>
        /// Migrates the ControlTypeName to support old controls for 'CheckBoxInfo', 'RadioButtonInfo', and 'ToggleSwitchInfo'
        /// such as 'CheckBoxInfoOld', 'RadioButtonInfoOld'.
        /// This is necessary due to the new control structure introduced in version 3.4.
        /// If the ControlTypeName is not one of the specified types, no migration occurs, maintaining the old control structure.
        /// </summary>
        /// <param name="jsonObject">JObject containing all package details.</param>
        /// <returns>Returns the converted JObject.</returns>
        private static string UpdateOldCheckboxRadioButtonAndToggleToSupportOldControls(JObject jsonObject)
        {
            if (jsonObject.SelectToken("Screens") is JArray screens)
            {
                foreach (var screen in screens)
                {
                    // Screens with no Controls, or an empty array, are skipped.
                    if (screen.SelectToken("Controls") is not JArray controls || controls.Count == 0) continue;

                    if (screen["Controls"] is JArray controlArray)
                    {
                        foreach (JObject control in controlArray)
                        {
                            string controlName = (string)control.SelectToken("ControlTypeName");

                            // Top-level controls of the three types are handled directly. Any
                            // other control is checked for a Template whose Controls may hold
                            // them.
                            if (controlName == "CheckBoxInfo" || controlName == "RadioButtonInfo" || controlName == "ToggleSwitchInfo")
                            {
                                UpdateCheckboxRadioButtonAndToggleStructureToSupportOldControls(controlName, control);
                            }
                            else if (control["Template"] is JObject templateControl
                                    && templateControl["Controls"] is JArray insideTemplateControls)
                            {
                                // Only this one template level is searched; deeper nesting and
                                // RuleBasedTemplates are not visited here.
                                foreach (JObject insideTemplateControl in insideTemplateControls)
                                {
                                    string insideTemplateControlName = (string)insideTemplateControl.SelectToken("ControlTypeName");

                                    if (insideTemplateControlName == "CheckBoxInfo" || insideTemplateControlName == "RadioButtonInfo" || insideTemplateControlName == "ToggleSwitchInfo")
                                    {
                                        UpdateCheckboxRadioButtonAndToggleStructureToSupportOldControls(insideTemplateControlName, insideTemplateControl);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return jsonObject.ToString();
        }

        /// <summary>
        /// Marks CheckBox, RadioButton, and Toggle controls that predate the structure introduced in version 3.4 as old controls.
        /// If "IsNewControl" is null or empty it should be an old control.
        /// </summary>
        /// <param name="controlTypeName">The current type name of the control</param>
        /// <param name="control">The control that should be updated</param>
        private static void UpdateCheckboxRadioButtonAndToggleStructureToSupportOldControls(string controlTypeName, JObject control)
        {
            // A missing IsNewControl casts to a null string and, like an empty one, marks the
            // control as old. A boolean value casts to "True" or "False" and keeps the current
            // type.
            if (((string)control["IsNewControl"]).IsNullOrEmpty())
            {
                // Example: "CheckBoxInfo" becomes "CheckBoxInfoOld". A later run no longer matches
                // the three names in the caller, so the suffix is not added twice.
                control["ControlTypeName"] = controlTypeName + "Old";
            }
        }

        /// <summary>
        /// Disables performance mode by default for Webview and Webwidget controls.
        /// </summary>
        /// <param name="jsonObject">JObject containing all package details.</param>
        /// <returns>Returns the converted JObject.</returns>
        private static string DisablePerformanceModeForLegacyBrowserControls(JObject jsonObject)
        {
            // Descendants visits objects at any depth, including template and rule-based controls,
            // unlike the screen-by-screen walks. ToList takes a snapshot so that adding FullPower
            // inside the loop does not disturb the enumeration.
            foreach (var control in jsonObject.Descendants().OfType<JObject>().ToList())
            {
                var controlTypeName = control["ControlTypeName"]?.ToString();

                // The pattern "or" binds tighter than "&&", so the test reads: type is WebViewInfo
                // or WebWidgetViewInfo, and FullPower is absent.
                if (controlTypeName is "WebViewInfo" or "WebWidgetViewInfo"
                    && control["FullPower"] == null)
                {
                    // An existing FullPower value, true or false, is kept; only a missing one is
                    // set to false.
                    control["FullPower"] = false;
                }
            }

            return jsonObject.ToString();
        }

        /// <summary>
        /// Updates the IsPdfViewerInteractive property in PDFViewer controls to true.
        /// </summary>
        /// <param name="jsonObject">JObject containing all package details.</param>
        /// <returns>Returns the converted JObject.</returns>
        public static string SetPdfViewerToInteractive(JObject jsonObject)
        {
            // This migration is public, unlike the others here. It sets IsInteractive to true on
            // every top-level PDFViewerInfo control and overwrites an existing false.
            if (jsonObject["Screens"] is not JArray screens) return jsonObject.ToString();

            foreach (var screen in screens)
            {
                if (screen["Controls"] is not JArray controls) continue;

                // OfType skips entries that are not objects instead of failing on them.
                foreach (var control in controls.OfType<JObject>())
                {
                    if (control["ControlTypeName"]?.ToString() == "PDFViewerInfo")
                    {
                        control["IsInteractive"] = true;
                    }
                }
            }

            return jsonObject.ToString();
        }

        /// <summary>
        /// Adjusts conditional formattings within data template controls so right values can be out of template bindings and makes template count independant.
        /// For example changes:
        /// { GreaterThan: { value: "90" } } TO { GreaterThan: { value: "data.{source}.{index}.{Value}" } }.
        /// </summary>
        /// <param name="jsonObject">JObject containing all package details.</param>
        /// <returns>Returns the converted JObject.</returns>
        private static string MakeConditionalFormattingRightValueOutOfTemplateBindingPossible(JObject jsonObject)
        {
            // Expects a Screens value. Screens without a non-empty Controls array are skipped.
            foreach (var screen in jsonObject["Screens"])
            {
                if (screen.SelectToken("Controls") is not JArray controls || controls.Count == 0) continue;

                foreach (var control in controls)
                {
                    // Controls without a plain ControlTypeName value are skipped. The type itself
                    // is not checked, so any control with a template is migrated.
                    if (control["ControlTypeName"] is not JValue)
                        continue;

                    // Source is used only when it is a JSON string; otherwise sourceString ends up
                    // null.
                    var sourceValue = control["Source"] is JValue sourceToken &&
                              sourceToken.Type == JTokenType.String &&
                              sourceToken.Value is string str
                        ? str
                        : null;

                    // All braces at each end are removed, so "{Orders}" gives "Orders".
                    var sourceString = sourceValue?.TrimStart('{').TrimEnd('}');

                    var template = control["Template"] as JObject;

                    //migrate normal template conditional formattings master-detail
                    if (template != null)
                    {
                        var controlsArray = template["Controls"] as JArray;

                        if (controlsArray != null)
                        {
                            foreach (JObject tempControl in controlsArray)
                            {
                                // Only non-blank string formattings are parsed; tokens that are
                                // missing, null or not strings are left as they are.
                                if (tempControl["ConditionalFormatting"] is JValue cfToken && cfToken.Value is string cfRaw && !string.IsNullOrWhiteSpace(cfRaw))
                                {
                                    // The formatting is held as a JSON string, so it is parsed
                                    // into a list, rewritten and then serialized back into the
                                    // same property.
                                    var cfList = ConditionalFormattingConverter.FromJsonRepresentation(cfRaw);

                                    // Formattings that parse to null, or are not flagged as
                                    // belonging to a data template control, stay unchanged.
                                    if (cfList?.IsDataTemplateControl == true)
                                    {
                                        // The right values are rewritten into the index-based form
                                        // using the control's source name, which may be null.
                                        ConditionalFormattingConverter.ConvertRightValuesToIndexBasedFormat(cfList, sourceString);

                                        // The using declaration disposes the scope at the end of
                                        // this if block, so the values set below are in place only
                                        // while this one formatting is written back.
                                        using var templateDesignerScope = ObjectContext.BeginScope(false);
                                        ObjectContext.Set(ObjectContextID.TemplateDesignerActive, true);
                                        // The designer source is the control's own Source when it
                                        // is non-blank; otherwise it is the template data source
                                        // name stored in the formatting.
                                        ObjectContext.Set(
                                            ObjectContextID.TemplateDesignerSource,
                                            !string.IsNullOrWhiteSpace(sourceString) ? sourceString : cfList.TemplateDataSourceName
                                        );
                                        // ToJsonRepresentation runs while the scope is open and
                                        // both designer values are set.
                                        tempControl["ConditionalFormatting"] = ConditionalFormattingConverter.ToJsonRepresentation(cfList);
                                    }
                                }
                            }
                        }
                    }

                    //migrate rule based template conditional formattings like master-price or master-description
                    var overridden = control["RuleBasedTemplates"] as JArray;

                    // Each rule in RuleBasedTemplates carries its own Template. These are migrated
                    // the same way and use the outer control's source name.
                    if (overridden != null)
                    {
                        foreach (var oRule in overridden)
                        {
                            var oTemplate = oRule["Template"] as JObject;
                            if (oTemplate != null)
                            {
                                var oControlsArray = oTemplate["Controls"] as JArray;
                                if (oControlsArray != null)
                                {
                                    foreach (JObject tempControl in oControlsArray)
                                    {
                                        if (tempControl["ConditionalFormatting"] is JValue cfToken && cfToken.Value is string cfRaw && !string.IsNullOrWhiteSpace(cfRaw))
                                        {
                                            var cfList = ConditionalFormattingConverter.FromJsonRepresentation(cfRaw);

                                            if (cfList?.IsDataTemplateControl == true)
                                            {
                                                ConditionalFormattingConverter.ConvertRightValuesToIndexBasedFormat(cfList, sourceString);

                                                // A new scope is opened for each formatting and
                                                // disposed at the end of this block, as in the
                                                // normal template branch.
                                                using var templateDesignerScope = ObjectContext.BeginScope(false);
                                                ObjectContext.Set(ObjectContextID.TemplateDesignerActive, true);
                                                ObjectContext.Set(
                                                    ObjectContextID.TemplateDesignerSource,
                                                    !string.IsNullOrWhiteSpace(sourceString) ? sourceString : cfList.TemplateDataSourceName
                                                );
                                                tempControl["ConditionalFormatting"] = ConditionalFormattingConverter.ToJsonRepresentation(cfList);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Template and rule-based controls are changed in place; only their
            // ConditionalFormatting strings are replaced.
            return jsonObject.ToString();
        }
        #endregion
        /// <summary>
        /// Sets "ScreenReloadState" of all screens to ReloadOnTimer if Timer.Duration is larger than 2 seconds and the state is ReloadOnQueryListReloaded
        /// </summary>
        /// <param name="package">PackageInfo object to operate with</param>
        private static void UpdateScreenReloadState(PackageInfo package)
        {
            if (package != null)
            {
                // OfType both limits the loop to ScreenInfo and skips nulls.
                foreach (ScreenInfo screen in package.Screens.OfType<ScreenInfo>())
                {
                    Common.DataReload.ScreenReloadState screenReloadState = screen.ScreenReloadState;
                    // Example: Duration 3 with ReloadOnQueryListReloaded becomes ReloadOnTimer.
                    // Duration exactly 2 does not change, because the test is strictly greater.
                    if (screen.Duration > 2 && screenReloadState == Common.DataReload.ScreenReloadState.ReloadOnQueryListReloaded)
                    {
                        screen.ScreenReloadState = Common.DataReload.ScreenReloadState.ReloadOnTimer;
                    }
                }
            }
        }

        /// <summary>
        /// Updates 'getindex(this)' calls in template control scripts to 'getCurrentViewControlIndex(this)'. This is done because of the conversion of template view docks to template view controls.
        /// </summary>
        /// <param name="jsonObject">JObject containing all package details</param>
        /// <returns>Returns the converted JObject</returns>
        private static string UpdateTemplateViewControlScripts(JObject jsonObject)
        {
            // The pattern matches screens['Name'].control.getindex(this), case-insensitively, with
            // either quote style and any whitespace around brackets, dots and parentheses. Group 3
            // captures the screen name and group 7 the control name.
            var regex = new Regex(@"screens(\s)*\[(\s)*['""](\w+)['""](\s)*\](\s)*\.(\s)*(\w+)(\s)*\.(\s)*getindex(\s)*\((\s)*this(\s)*\)", RegexOptions.IgnoreCase);
            // The regex is built once per call and reused for every script.
            foreach (var screen in jsonObject["Screens"])
            {
                if (screen.SelectToken("Controls") is not JArray controls || controls.Count == 0) continue;

                foreach (var control in controls)
                {
                    // Only event scripts of controls inside a control's Template are rewritten
                    // here; top-level and rule-based template scripts are not searched.
                    if (control["Template"] is JObject template)
                    {
                        if (template["Controls"] is JArray templateControls)
                        {
                            foreach (var templateControl in templateControls)
                            {
                                if (templateControl is JObject controlObj)
                                {
                                    if (controlObj["Events"] is JArray events)
                                    {
                                        foreach (var eventItem in events)
                                        {
                                            if (eventItem is JObject eventObj)
                                            {
                                                var script = eventObj["Script"];
                                                if (script is not null)
                                                {
                                                    // A null Script value becomes an empty string, which
                                                    // is then written back.
                                                    var str = script.Value<string>() ?? string.Empty;
                                                    // The replacement drops the control name and always
                                                    // uses single quotes: screens["Main"] .
                                                    // list1.getIndex( this ) becomes
                                                    // screens['Main'].getCurrentViewControlIndex(this).
                                                    str = regex.Replace(str, "screens['$3'].getCurrentViewControlIndex(this)");
                                                    // Script is assigned even when nothing matched, so
                                                    // unchanged scripts keep their text and only a null
                                                    // becomes an empty string.
                                                    eventObj["Script"] = str;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return jsonObject.ToString();
        }

        /// <summary>
        /// Fixes row data (constraints) when upgrading list variables.
        /// </summary>
        /// <param name="jsonObject">JObject containing all package details</param>
        /// <returns>Returns the converted JObject</returns>
        private static string UpdateListVariableRowDataConstraints(JObject jsonObject)
        {
            // Expects Data.Elements to exist as an array of objects.
            var elements = (JArray)jsonObject["Data"]["Elements"];

            foreach (JObject elem in elements)
            {
                var typeName = elem.Value<string>("ElementTypeName");

                if (typeName == "ObdenixListElementInfo")
                {
                    // Columns and row values are matched by position: value i of each row takes
                    // the Constraint of column i. Each row therefore needs no more values than
                    // there are columns.
                    var columns = (JArray)elem["Columns"];
                    // Each row's Value holds one element object per column.
                    var rows = (JArray)elem["Value"];
                    foreach (var row in rows)
                    {
                        var values = (JArray)((JObject)row)["Value"];
                        for (int i = 0; i < values.Count; i++)
                        {
                            var columnObj = (JObject)columns[i];
                            var valueElement = (JObject)values[i];
                            var valueType = valueElement.Value<string>("ElementTypeName");
                            // Only these three plain element types are rebuilt as their Obdenix
                            // counterparts, with the same Name and Value. Any other type gives
                            // null, and that value stays untouched.
                            object newElement = valueType switch
                            {
                                "BooleanElementInfo" => new ObdenixBooleanElementInfo
                                {
                                    Name = valueElement["Name"].Value<string>(),
                                    Value = (bool)valueElement["Value"]
                                },
                                "StringElementInfo" => new ObdenixStringElementInfo
                                {
                                    Name = valueElement["Name"].Value<string>(),
                                    Value = (string)valueElement["Value"]
                                },
                                "NumberElementInfo" => new ObdenixNumberElementInfo
                                {
                                    Name = valueElement["Name"].Value<string>(),
                                    Value = (double)valueElement["Value"]
                                },
                                _ => null
                            };
                            if (newElement != null)
                            {
                                // The new element is serialized with JObject.FromObject and its
                                // default serializer settings.
                                var newObject = JObject.FromObject(newElement);
                                if (columnObj["Constraint"] != null)
                                {
                                    // DeepClone gives each row value its own copy of the column's
                                    // constraint, so a later edit to one copy does not reach the
                                    // column or other rows.
                                    newObject["Constraint"] = columnObj["Constraint"].DeepClone();
                                }
                                // Replace puts newObject at the same index in the row's Value
                                // array. The loop goes by index, so the swap does not disturb
                                // iteration.
                                valueElement.Replace(newObject);
                            }
                        }
                    }
                }
            }

            // Rows of other element types, and values that were not rebuilt, are returned exactly
            // as they were read.
            return jsonObject.ToString();
        }
    }
}
