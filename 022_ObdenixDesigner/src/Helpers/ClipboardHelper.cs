/*
 * Moves designer models between the editor and the system text clipboard by writing them as
 * marker-prefixed text and parsing that text back. Most payloads are built from line-based
 * entries: a full type-name line, a value line and a "*" terminator. For those,
 * TryGetClipboardModelDataCollection checks the first line against the expected marker and
 * rebuilds the entries, along with optional screen-name, group and component sections. Most values
 * are JSON run through CryptoBase.EncryptText and then Base64-encoded; control models, data
 * bindings and style payloads hold plain JSON. All clipboard access goes through ContainsData,
 * GetData and SetData, which retry while another thread holds the clipboard open. Most getters
 * catch and log exceptions and report failure as false with null outputs instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using Obdenix.Common;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Obdenix.Designer.Helpers
{
    /// <summary>
    /// This static class provides methods to use the clipboard of the system.
    /// </summary>
    internal static class ClipboardHelper
    {
        #region RetryHelper

        private const uint CLIPBRD_E_CANT_OPEN = 0x800401D0; // This HRESULT is returned when a thread tries to open the clipboard while another thread has the clipboard opened.
        private const uint CLIPBRD_E_BAD_DATA = 0X800401D3; // This HRESULT is returned when the clipboard does not contain data in the specified format.
        
        /// <summary>
        /// Number of attempts ContainsData, GetData and SetData make while the clipboard is busy;
        /// each busy failure is followed by a RetryDelay pause, so a clipboard that stays busy
        /// costs about 3 × 100 = 300 ms before giving up.
        /// </summary>
        private const int RetryTimes = 3;
        private const int RetryDelay = 100; // ms

        #endregion
        
        #region Format strings.
        
        /// <summary>
        /// Each marker begins the clipboard text and is detected with an ordinal StartsWith.
        /// Because every marker ends with ':' at a different position, no marker is a leading part
        /// of another: for example "#PBDDTA:" does not match text starting with "#PBDDTAWSQ:", so
        /// each Is...Available check tells the payload kinds apart.
        /// </summary>
        public const string ControlModelsJsonPrefixText = "#PBD:";
        public const string DataElementModelsPrefixText = "#PBDDTA:";
        public const string DataElementWithSubQueriesPrefixText = "#PBDDTAWSQ:";
        public const string VariableElementModelsPrefixText = "#PBDVAR:";
        public const string VariableElementWithSubQueriesPrefixText = "#PBDVARWSQ:";
        public const string QueryElementModelsPrefixText = "#PBDQRY:";
        public const string QueryElementWithSubQueriesPrefixText = "#PBDQRYWSQ:";
        public const string TileDataTemplatePrefixText = "#PBDTDT:";
        public const string ListViewDataTemplatePrefixText = "#PBDTDLV:";
        public const string TileViewDataTemplatePrefixText = "#PBDTDTV:";
        public const string ScreenElementModelsPrefixText = "#PBDSCR:";
        public const string ResourceElementModelsPrefixText = "#PBDRES:";
        public const string CustomAnimationModelsPrefixText = "#PBDCAN:";
        public const string FlowPrefixText = "#PBDFLW:";
        public const string ConditionalFormattingRulePrefixText = "#PBDCOF:";
        public const string ConditionalFormattingPrefixText = "#PBDCOFS:";
        public const string ChartSeriesModelsPrefixText = "#PBDCRTSER:";
        public const string DataBindingPrefixText = "#PBDBND:";

        #endregion

        #region Control methods
        
        /// <summary>
        /// Returns true, when the clipboard contains control models. Otherwise, false.
        /// </summary>
        public static bool AreControlModelsAvailable()
        {
            // Checks only the leading marker, while the full parser also requires the marker to be
            // the whole first line. So this can report true for text that TryGetControlModels
            // still rejects, such as a copy of an empty model list.
            return ContainsText() && GetText().StartsWith(ControlModelsJsonPrefixText, StringComparison.Ordinal);
        }
        
        /// <summary>
        /// Returns true, when the control models are successfully pasted. Otherwise, false.
        /// </summary>
        public static bool TryGetControlModels(out IList<ControlInfo> models)
        {
            try
            {
                // Control entries hold plain JSON, not the encrypted Base64 form the other element
                // kinds use, matching what SetControlModels writes.
                if (TryGetClipboardModelDataCollection(ControlModelsJsonPrefixText, out var modelDataList))
                {
                    // A parsed collection with no entries counts as nothing to paste and falls
                    // through to the false result.
                    if ((modelDataList?.Count ?? 0) > 0)
                    {
                        models = new List<ControlInfo>();
                        foreach (var modelData in modelDataList)
                        {
                            // DeserializeClipboardModel throws when the type line does not resolve
                            // to a ControlInfo type; the catch below turns one bad entry into a
                            // failure of the whole paste.
                            var createdModel = DeserializeClipboardModel(modelData.Value, modelData.Type, typeof(ControlInfo)) as ControlInfo;
                            models.Add(createdModel);
                            // Each model is matched against the package of the main window's
                            // current view model right after it is created, so resources copied
                            // without IDs are mapped before the caller sees the list.
                            ResolveDummyResources(createdModel, MainWindow.Current.ViewModel.Package);
                        }
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
            models = null;
            return false;
        }

        /// <summary>
        /// Tries to replace dummy resources (resources with empty IDs - "{}") with proper resources (with actual IDs and file hashes) from the package.
        /// </summary>
        internal static void ResolveDummyResources(object model, PackageInfo package)
        {
            PackageResourcesHelper.ResolveDummyResources(model, package);
        }

        /// <summary>
        /// Returns true, when the clipboard contains control models. Otherwise, false.
        /// </summary>
        public static bool TryGetControlModelsAndGroups(out IList<ControlInfo> models, out HierarchyGroupItem rootItem, out string screenName)
        {
            // Same result as the four-output overload, with the component-group section discarded.
            return TryGetControlModelsAndGroups(out models, out rootItem, out screenName, out _);
        }

        /// <summary>
        /// Returns true, when the clipboard contains control models including component-group context. Otherwise, false.
        /// </summary>
        public static bool TryGetControlModelsAndGroups(out IList<ControlInfo> models, out HierarchyGroupItem rootItem, out string screenName, out Dictionary<int, (string Name, string Guid, string ParentGuid)> componentGroups)
        {
            // All outputs start as null, so a clipboard without a matching payload gives false
            // with nothing set.
            models = null;
            rootItem = null;
            screenName = null;
            componentGroups = null;
            try
            {
                // The five-output collection reader also returns the raw group lines, the screen
                // name after the "#+*:" marker and the raw component lines.
                if (TryGetClipboardModelDataCollection(ControlModelsJsonPrefixText, out var modelDataList, out var groups, out var screenNameLocal, out var componentLines))
                {
                    if ((modelDataList?.Count ?? 0) > 0)
                    {
                        models = new List<ControlInfo>();
                        screenName = screenNameLocal;
                        foreach (var modelData in modelDataList)
                        {
                            var createdModel = DeserializeClipboardModel(modelData.Value, modelData.Type, typeof(ControlInfo)) as ControlInfo;
                            models.Add(createdModel);
                            ResolveDummyResources(createdModel, MainWindow.Current.ViewModel.Package);
                        }
                        // Groups are optional: a paste without a "#+:" section still succeeds with
                        // rootItem left null.
                        if (groups != null && groups.Count > 0)
                        {
                            rootItem = new HierarchyGroupItem();
                            foreach (var groupLine in groups)
                            {
                                var groupArray = groupLine.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                var parent = rootItem;
                                foreach (var groupItem in groupArray)
                                {
                                    var groupValues = groupItem.Split('~');
                                    var id = int.Parse(groupValues[0]);
                                    // Quotes are trimmed before decoding, so an escaped quote
                                    // (%22) at either end of the name survives as a real quote
                                    // character.
                                    var name = DecodeSpecialChars(groupValues[1].Trim('\"'));

                                    // Looking the ID up among the current parent's children,
                                    // rather than globally, keeps equal IDs under different
                                    // parents as separate nodes.
                                    if (!parent.Children.TryGetGroup(id, out var group))
                                    {
                                        group = new HierarchyGroupItem() { ID = id, ObjectData = name, Parent = parent };
                                        parent.Children.Add(group);
                                    }
                                    parent = group;
                                }
                            }
                        }

                        // Component lines have the form id~"name"~"guid"~"parentGuid". Unlike
                        // group lines, a malformed component line is skipped instead of failing
                        // the paste.
                        if (componentLines != null && componentLines.Count > 0)
                        {
                            componentGroups = new Dictionary<int, (string Name, string Guid, string ParentGuid)>();
                            foreach (var componentLine in componentLines)
                            {
                                var values = componentLine.Split('~');
                                // A line needs at least four tilde-separated fields and a numeric
                                // ID; any extra fields beyond the fourth are ignored.
                                if (values.Length < 4 || !int.TryParse(values[0], out var id))
                                {
                                    continue;
                                }

                                var name = DecodeSpecialChars(values[1].Trim('\"'));
                                var guid = DecodeSpecialChars(values[2].Trim('\"'));
                                var parentGuid = DecodeSpecialChars(values[3].Trim('\"'));
                                // The indexer assignment means a repeated ID keeps the last line's
                                // values instead of throwing.
                                componentGroups[id] = (name, guid, parentGuid);
                            }
                        }

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
            return false;
        }
        
        /// <summary>
        /// Clears the clipboard and copies the serialized controls to it.
        /// </summary>
        public static void SetControlModels(IList<ControlInfo> models)
        {
            try
            {
                // A null list leaves the clipboard untouched. An empty list writes only the marker
                // and "*", which the reader rejects because it requires at least one model before
                // the end of the text.
                if (models != null)
                {
                    var text = new System.Text.StringBuilder();
                    text.AppendLine(ControlModelsJsonPrefixText);
                    foreach (var model in models)
                    {
                        // The reader pairs each type line with exactly the next line as its value,
                        // so each serialized model has to occupy a single line. The full type name
                        // is what Type.GetType later resolves.
                        text.AppendLine(model.GetType().FullName).AppendLine(JsonHelper.SerializeModel(model));
                    }
                    // A single "*" closes the whole model block. The reader treats the end of the
                    // text as valid only after a "*" and at least one model.
                    text.AppendLine("*");
                    SetText(text.ToString());
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Clears the clipboard and copies the serialized controls and the group hierarchies to it.
        /// </summary>
        public static void SetControlModelsAndGroups(IList<ControlInfo> models, HierarchyGroupItem node = null, string screenName = null, Dictionary<int, (string Name, string Guid, string ParentGuid)> componentGroups = null)
        {
            try
            {
                if (models != null)
                {
                    var text = new System.Text.StringBuilder();
                    // Layout: marker, then type/JSON pairs closed by "*", then optional sections
                    // for screen name ("#+*:"), groups ("#+:") and component groups ("#+C:"), each
                    // closed by its own "*". The reader recognises the section markers wherever
                    // they appear between entries.
                    text.AppendLine(ControlModelsJsonPrefixText);
                    foreach (var model in models)
                    {
                        text.AppendLine(model.GetType().FullName).AppendLine(JsonHelper.SerializeModel(model));
                    }
                    text.AppendLine("*");
                    // Whitespace-only names are not written. The reader takes the single line
                    // after "#+*:" as the name, so the name must not contain a line break.
                    if (screenName.IsNotNullOrWhiteSpace())
                    {
                        text.AppendLine("#+*:");
                        text.AppendLine(screenName);
                        text.AppendLine("*");
                    }
                    // The section is written only if at least one direct child of node is a group;
                    // non-group children are skipped in the loop below.
                    if (node != null && node.Children.Count > 0 && node.Children.Any(c => c.IsGroup(out _)))
                    {
                        text.AppendLine("#+:");
                        foreach (var child in node.Children)
                        {
                            if (child.IsGroup(out var childGroup))
                            {
                                // Only the ID and the escaped name are stored. The escaping keeps
                                // commas, quotes and tildes in names from being read as
                                // separators.
                                var line = $"{childGroup.ID}~\"{EncodeSpecialChars(childGroup.Object.Name)}\"";
                                if (childGroup.Children.Count > 0)
                                {
                                    foreach (var hierarchy in CreateGroupHierarchyStringRepresentation(line, childGroup.Children))
                                    {
                                        text.AppendLine(hierarchy);
                                    }
                                }
                                else
                                {
                                    text.AppendLine(line);
                                }
                            }
                        }
                        text.AppendLine("*");
                    }
                    if (componentGroups != null && componentGroups.Count > 0)
                    {
                        text.AppendLine("#+C:");
                        foreach (var kvp in componentGroups)
                        {
                            // A null ParentGuid is written as an empty quoted string so that every
                            // line keeps four fields; on paste it comes back as an empty string,
                            // not null.
                            text.AppendLine($"{kvp.Key}~\"{EncodeSpecialChars(kvp.Value.Name)}\"~\"{EncodeSpecialChars(kvp.Value.Guid)}\"~\"{EncodeSpecialChars(kvp.Value.ParentGuid ?? string.Empty)}\"");
                        }
                        text.AppendLine("*");
                    }
                    SetText(text.ToString());
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Recursively yields one comma-joined path per leaf group, each prefixed with line. For
        /// example, starting from 1~"A" whose children are group 2 (with child group 3) and group
        /// 4, it yields 1~"A",2~"B",3~"C" and 1~"A",4~"D".
        /// </summary>
        private static IEnumerable<string> CreateGroupHierarchyStringRepresentation(string line, HierarchyItemCollection items)
        {
            // An empty collection ends the recursion and yields the accumulated line itself, which
            // becomes the tail of every path built above it.
            if (items.Count > 0)
            {
                foreach (var child in items)
                {
                    if (child.IsGroup(out var childGroup))
                    {
                        // hierarchyLine is rebuilt from line for every nested result, so each
                        // sibling path starts from the same parent prefix.
                        var hierarchyLine = line;
                        var lineToAdd = $"{childGroup.ID}~\"{EncodeSpecialChars(childGroup.Object.Name)}\"";
                        foreach (var hierarchy in CreateGroupHierarchyStringRepresentation(lineToAdd, childGroup.Children))
                        {
                            hierarchyLine = $"{line},{hierarchy}";
                            yield return hierarchyLine;
                        }
                    }
                }
            }
            else
            {
                // This single yield is what lets a leaf group contribute its own id~"name" text to
                // the paths built by its ancestors.
                yield return line;
            }
        }
        #endregion
        
        #region Data element methods.
        
        /// <summary>
        /// Returns true, when the clipboard contains a data element model. Otherwise, false.
        /// </summary>
        public static bool IsDataElementAvailable()
        {
            // Both this check and the with-subqueries variant below look at the marker only;
            // subqueries are detected by their own distinct marker, not by counting entries.
            return ContainsText() && GetText().StartsWith(DataElementModelsPrefixText, StringComparison.Ordinal);
        }
        
        /// <summary>
        /// Returns true, when the clipboard contains a data element model and a list of subqueries of this element. Otherwise, false.
        /// </summary>
        public static bool IsDataElementWithSubQueriesAvailable()
        {
            // Set by SetDataElementWithSubQueries only when there is at least one subquery and the
            // element is not a variable element.
            return ContainsText() && GetText().StartsWith(DataElementWithSubQueriesPrefixText, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns true, when the clipboard contains variable element data. Otherwise, false.
        /// </summary>
        public static bool IsVariableElementAvailable()
        {
            return ContainsText() && GetText().StartsWith(VariableElementModelsPrefixText, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns true, when the clipboard contains variable element and a list of subelements of this element. Otherwise, false.
        /// </summary>
        public static bool IsVariableElementWithSubElementsAvailable()
        {
            // The variable form of a with-subqueries payload is written by
            // SetDataElementWithSubQueries when isVariableElement is true.
            return ContainsText() && GetText().StartsWith(VariableElementWithSubQueriesPrefixText, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns true, when the clipboard contains a custom animation. Otherwise, false.
        /// </summary>
        public static bool IsCustomAnimationAvailable()
        {
            return ContainsText() && GetText().StartsWith(CustomAnimationModelsPrefixText, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns true, when the clipboard contains flow data. Otherwise, false.
        /// </summary>
        public static bool IsFlowAvailable()
        {
            return ContainsText() && GetText().StartsWith(FlowPrefixText, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns true, when the flow is successfully pasted. Otherwise, false.
        /// </summary>
        public static bool TryGetFlow(out FlowInfo flow)
        {
            // Flow payloads have no type line: the marker is followed directly by one Base64 line,
            // so this method does not use the line-based collection reader.
            try
            {
                if (ContainsText())
                {
                    var text = GetText();
                    if (text.StartsWith(FlowPrefixText, StringComparison.Ordinal))
                    {
                        // The remainder still begins and ends with line breaks from AppendLine;
                        // Convert.FromBase64String ignores whitespace, so no trimming is needed.
                        var textToProcess = text.Substring(FlowPrefixText.Length);
                        // Undoes SetFlow in reverse order: Base64 to UTF-8 text, then decryption,
                        // then JSON.
                        var json = CryptoBase.DecryptText(Encoding.UTF8.GetString(Convert.FromBase64String(textToProcess)));
                        flow = JsonHelper.DeserializeModel(json, typeof(FlowInfo)) as FlowInfo;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            flow = null;
            return false;
        }

        /// <summary>
        /// Clears the clipboard and copies the serialized flow to it.
        /// </summary>
        public static void SetFlow(FlowInfo flow)
        {
            try
            {
                if (flow != null)
                {
                    // The JSON is encrypted first, and the resulting text is then Base64-encoded,
                    // so everything after the marker line is plain Base64 text.
                    var json = CryptoBase.EncryptText(JsonHelper.SerializeModel(flow));
                    var text = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                    var ms = new System.Text.StringBuilder();
                    ms.AppendLine(FlowPrefixText);
                    ms.AppendLine(text);
                    SetText(ms.ToString());
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
        #endregion
        
        #region Conditional formatting methods.
        
        /// <summary>
        /// Groups of property names treated as interchangeable when conditional formatting is
        /// pasted onto a control type that lacks the original property;
        /// ResolveCompatibleConditionalFormattingPropertyName searches them in array order.
        /// </summary>
        private static readonly string[][] ConditionalFormattingPropertySynonyms = new[]
        {
            new[] { "Fill", "Background", "InnerBackground" },
            new[] { "Stroke", "BorderBrush" },
            new[] { "StrokeThickness", "BorderThickness", "BorderSize" }
        };

        /// <summary>
        /// Properties whose pasted values are reduced by NormalizeConditionalFormattingValue to a
        /// single whole number, because a source value may hold a four-sided thickness list.
        /// </summary>
        private static readonly HashSet<string> ConditionalFormattingThicknessPropertyNames = new HashSet<string>(StringComparer.Ordinal)
        {
            "StrokeThickness", "BorderThickness", "BorderSize"
        };

        public static string NormalizeConditionalFormattingValue(string sourceValue, string resolvedPropertyName)
        {
            // Values for any other property, including null, come back unchanged; the property
            // name is matched ordinally and case-sensitively.
            if (!ConditionalFormattingThicknessPropertyNames.Contains(resolvedPropertyName))
            {
                return sourceValue;
            }

            // Null, empty and whitespace-only values all become "0".
            var normalized = (sourceValue ?? string.Empty).Trim();
            if (normalized.Length == 0)
            {
                return "0";
            }

            // Take only the first numeric token for single-value thickness properties
            // (e.g. "10,0,0,0" -> "10", "20.5" -> "20").
            var firstToken = normalized.Split(',')[0].Trim();
            // Negative numbers fail the check and become "0", as does text such as "NaN", because
            // NaN >= 0 is false. Parsing uses invariant culture, so "2.5" is read the same under
            // every regional setting.
            if (double.TryParse(firstToken, NumberStyles.Any, CultureInfo.InvariantCulture, out var value) && value >= 0)
            {
                // Math.Round uses banker's rounding by default, so halves go to the even
                // neighbour: 20.5 gives "20", while 21.5 gives "22".
                return ((int)Math.Round(value)).ToString(CultureInfo.InvariantCulture);
            }

            // Values that cannot be parsed are converted to thickness 0 (no border).
            return "0";
        }

        public static bool TryGetConditionalFormattingRulesSourceType(out string sourceTypeName)
        {
            // Reports the control type name stored before the first ':' of a rules payload, so a
            // caller can compare it with the target control before pasting.
            return TryGetSourceTypeName(ConditionalFormattingRulePrefixText, out sourceTypeName);
        }

        public static bool TryGetConditionalFormattingSourceType(out string sourceTypeName)
        {
            return TryGetSourceTypeName(ConditionalFormattingPrefixText, out sourceTypeName);
        }

        /// <summary>
        /// Reads the single-line form prefix + short type name + ':' + Base64 and returns the part
        /// before the first colon. Exceptions are swallowed without logging and reported as false.
        /// </summary>
        private static bool TryGetSourceTypeName(string prefix, out string sourceTypeName)
        {
            sourceTypeName = null;
            try
            {
                if (!ContainsText())
                {
                    return false;
                }

                var text = GetText();
                if (!text.StartsWith(prefix, StringComparison.Ordinal))
                {
                    return false;
                }

                // For "#PBDCOF:Button:<base64>" the payload is "Button:<base64>". Base64 text
                // contains no ':', so a valid payload splits into exactly two parts.
                var payload = text.Substring(prefix.Length);
                var parts = payload.Split(':');
                if (parts.Length < 2)
                {
                    return false;
                }

                // The name is the unqualified type name written from control.GetType().Name, not a
                // full name.
                sourceTypeName = parts[0];
                return true;
            }
            catch
            {
                // Unlike most getters, this catch does not log.
                return false;
            }
        }

        public static string ResolveCompatibleConditionalFormattingPropertyName(string sourcePropertyName, ICollection<string> targetPropertyNames)
        {
            // An exact match wins, using the comparer of the target collection.
            if (targetPropertyNames.Contains(sourcePropertyName))
            {
                return sourcePropertyName;
            }

            // Only groups that contain the source name ordinally are used. Candidates are tried in
            // group order, so "InnerBackground" pasted onto a target with both "Fill" and
            // "Background" resolves to "Fill".
            foreach (var synonymGroup in ConditionalFormattingPropertySynonyms)
            {
                if (!synonymGroup.Contains(sourcePropertyName, StringComparer.Ordinal))
                {
                    continue;
                }

                // Candidates include the source name itself, which is harmless because the
                // exact-match check above already failed for it.
                foreach (var candidate in synonymGroup)
                {
                    if (targetPropertyNames.Contains(candidate))
                    {
                        return candidate;
                    }
                }
            }

            // Null means the target has neither the property nor any synonym of it; callers have
            // to handle that case.
            return null;
        }

        /// <summary>
        /// Returns true, if the clipboard contains conditional formatting rules. Otherwise, false.
        /// </summary>
        public static bool IsConditionalFormattingRulesAvailable()
        {
            // Exceptions from reading the clipboard are swallowed here, so this can be used as a
            // quick check without risk of throwing.
            try
            {
                if (!ContainsText())
                {
                    return false;
                }

                return GetText().StartsWith(ConditionalFormattingRulePrefixText, StringComparison.Ordinal);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true, when the conditional formatting rules are successfully pasted. Otherwise, false.
        /// </summary>
        public static bool TryGetConditionalFormattingRules(out List<RuleModel> rules)
        {
            try
            {
                if (ContainsText())
                {
                    var text = GetText();
                    if (text.StartsWith(ConditionalFormattingRulePrefixText, StringComparison.Ordinal))
                    {
                        // The stored control type name in parts[0] is ignored here; a payload
                        // without a ':' makes parts[1] throw, which is logged and returned as
                        // false.
                        var parts = text.Substring(ConditionalFormattingRulePrefixText.Length).Split(':');

                        // Only the Base64 segment is decoded, then decrypted and parsed by
                        // ConditionalFormattingConverter.
                        var base64String = parts[1];
                        var encryptedJson = Encoding.UTF8.GetString(Convert.FromBase64String(base64String));
                        var json = CryptoBase.DecryptText(encryptedJson);
                        rules = ConditionalFormattingConverter.RulesFromJsonRepresentation(json);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            rules = null;
            return false;
        }
        
        /// <summary>
        /// Clears the clipboard and copies the serialized conditional formatting rules to it.
        /// </summary>
        public static void SetConditionalFormattingRules(List<RuleModel> rules, object control)
        {
            try
            {
                if (rules != null && rules.Count > 0)
                {
                    // Null or empty rule lists leave the clipboard untouched. The stored text is
                    // the converter's JSON, encrypted and then Base64-encoded.
                    var json = CryptoBase.EncryptText(ConditionalFormattingConverter.RulesToJsonRepresentation(rules));
                    var text = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                    var ms = new System.Text.StringBuilder();
                    ms.Append(ConditionalFormattingRulePrefixText);
                    // Written without line breaks, as marker, short type name, ':' and Base64,
                    // which is the form TryGetSourceTypeName and TryGetConditionalFormattingRules
                    // split on ':'.
                    ms.Append(control.GetType().Name + ":");
                    ms.Append(text);
                    SetText(ms.ToString());
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
        
        /// <summary>
        /// Returns true, if the clipboad contains conditional formatting for the passed control; otherwise, false.
        /// </summary>
        public static bool IsConditionalFormattingAvailable(object control)
        {
            // Matches only when the stored type name equals the control's unqualified type name.
            // There is no try/catch here, but ContainsText and GetText handle busy-clipboard
            // errors themselves.
            if (ContainsText())
            {
                var text = GetText();
                if (text.StartsWith(ConditionalFormattingPrefixText, StringComparison.Ordinal))
                {
                    text = text.Substring(ConditionalFormattingPrefixText.Length);
                    // Adding the ':' makes the comparison exact: a payload saved from type
                    // "ButtonEx" does not match a control of type "Button".
                    if (text.StartsWith(control.GetType().Name + ":", StringComparison.Ordinal))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// Returns true, when the conditional formatting is successfully pasted. Otherwise, false.
        /// </summary>
        public static bool TryGetConditionalFormatting(out string conditionalFormatting)
        {
            try
            {
                if (ContainsText())
                {
                    var text = GetText();
                    if (text.StartsWith(ConditionalFormattingPrefixText, StringComparison.Ordinal))
                    {
                        var parts = text.Substring(ConditionalFormattingPrefixText.Length).Split(':');

                        var base64String = parts[1];
                        var encryptedJson = Encoding.UTF8.GetString(Convert.FromBase64String(base64String));
                        // The decrypted text is returned as-is; unlike the rules variant it is not
                        // converted into models.
                        conditionalFormatting = CryptoBase.DecryptText(encryptedJson);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            conditionalFormatting = null;
            return false;
        }

        /// <summary>
        /// Clears the clipboard and copies the serialized conditional formatting to it.
        /// </summary>
        public static void SetConditionalFormatting(string conditionalFormatting, object control)
        {
            try
            {
                // An empty string is treated like null and leaves the clipboard untouched.
                if (!string.IsNullOrEmpty(conditionalFormatting))
                {
                    var encryptedJson = CryptoBase.EncryptText(conditionalFormatting);
                    var text = Convert.ToBase64String(Encoding.UTF8.GetBytes(encryptedJson));

                    var ms = new System.Text.StringBuilder();
                    ms.Append(ConditionalFormattingPrefixText);
                    ms.Append(control.GetType().Name + ":");
                    ms.Append(text);
                    SetText(ms.ToString());
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
        #endregion

        #region Style methods
        internal static void PasteStyle(ControlInfo model)
        {
            // The target must have exactly the same runtime type as the copied model; subclasses
            // do not match. The type name from the payload decides which properties are copied.
            if (TryGetStyle(out var typeName, out var sourceModel, null) && model.GetType() == sourceModel.GetType())
            {
                CopyPropertiesWithAttribute(sourceModel, model, typeName);
            }
        }

        internal static bool CanPasteStyleToAll(IReadOnlyCollection<ControlInfo> models)
        {
            // Single selections use PasteStyle directly; this bulk path is offered only for two or
            // more models.
            if (models == null || models.Count < 2)
            {
                return false;
            }

            if (!TryGetStyle(out _, out var rawModel, null))
            {
                return false;
            }

            var sourceType = rawModel.GetType();
            // Every model must be non-null and of exactly the clipboard model's runtime type,
            // otherwise bulk paste is not offered at all.
            return models.All(m => m != null && m.GetType() == sourceType);
        }

        internal static void PasteStyleToAll(IReadOnlyCollection<ControlInfo> models)
        {
            // The eligibility check reads and deserializes the clipboard once, before any target
            // is changed.
            if (!CanPasteStyleToAll(models))
            {
                return;
            }

            // Each PasteStyle call reads and deserializes the clipboard again. Three targets
            // therefore mean four reads in total, and each target copies from its own freshly
            // created source object.
            foreach (var model in models)
            {
                PasteStyle(model);
            }
        }

        internal static bool TryGetStyle(out string typeName, out object model, ControlInfo targetModel = null)
        {
            // Unlike most getters, this method has no try/catch, so exceptions from
            // deserialization reach the caller. GetText returns "" on an empty clipboard, so the
            // StartsWith check below is reached without a null check.
            var text = GetText();
            typeName = null;
            model = null;

            if (!text.StartsWith("#PBSTYLE:"))
                return false;

            text = text.StartsWith("#PBSTYLE:") ? text.Substring("#PBSTYLE:".Length) : text;
            // The payload is one line, "#PBSTYLE:" + type name + '|' + JSON. The split is at the
            // first '|', so the JSON may contain that character but the type name may not.
            var sepIdx = text.IndexOf('|');
            if (sepIdx < 0)
                return false;

            typeName = text.Substring(0, sepIdx);
            var json = text.Substring(sepIdx + 1);
            // Type.GetType with a non-assembly-qualified name only finds types in the calling
            // assembly or the core library; it returns null otherwise, which gives false here.
            var type = Type.GetType(typeName);
            if (type == null || !typeof(ControlInfo).IsAssignableFrom(type))
                return false;

            model = JsonHelper.DeserializeModel(json, type);
            if (model == null)
                return false;

            // All callers shown pass null, so this filter is skipped and the type comparison is
            // done by PasteStyle and CanPasteStyleToAll instead.
            if (targetModel != null && model.GetType() != targetModel.GetType())
            {
                return false;
            }

            return true;
        }

        private static void CopyPropertiesWithAttribute(object source, object target, string typeName)
        {
            // Returns silently on missing input, so a failed style paste does not change the
            // target.
            if (source == null || target == null || string.IsNullOrEmpty(typeName)) 
                return;

            var baseType = Type.GetType(typeName);
            if (baseType == null) 
                return;

            // The property list comes from the type named in the payload, not from
            // target.GetType(). Non-public properties declared on that type are included, but
            // reflection does not return private properties declared on its base classes.
            foreach (var prop in baseType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (!prop.CanRead || !prop.CanWrite)
                    continue;

                // Only properties marked CopyableStyleAttribute are copied, so content and
                // identity properties of the target stay as they are.
                if (prop.GetCustomAttribute<CopyableStyleAttribute>() != null)
                {
                    var value = prop.GetValue(source);
                    // Values are assigned as they are, so reference-typed values end up shared
                    // between the source object and the target.
                    prop.SetValue(target, value);
                }
            }
        }
        #endregion

        #region Custom animation methods.
        /// <summary>
        /// Returns true, when the custom animation is successfully pasted. Otherwise, false.
        /// </summary>
        public static bool TryGetCustomAnimation(out CustomAnimationSet animationSet)
        {
            try
            {
                if (ContainsText())
                {
                    var text = GetText();
                    if (text.StartsWith(CustomAnimationModelsPrefixText, StringComparison.Ordinal))
                    {
                        text = text.Substring(CustomAnimationModelsPrefixText.Length);
                        // Everything after the marker, line breaks included, is handed to
                        // CustomAnimationConverter, and only its AnimationSet is kept.
                        animationSet = CustomAnimationConverter.FromStringRepresentation(text).AnimationSet;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            animationSet = null;
            return false;
        }
        #endregion
        
        #region Data element methods.
        
        /// <summary>
        /// Clears the clipboard and copies the serialized data element to it.
        /// </summary>
        public static void SetDataElement(DataElementInfo element, ConnectionInfo connection, params object[] rawDataList)
        {
            try
            {
                if (element != null)
                {
                    // Layout: marker line, element entry (type, encrypted Base64, "*"), an
                    // optional connection entry, and then one System.String entry per raw data
                    // item.
                    var json = CryptoBase.EncryptText(JsonHelper.SerializeModel(element));
                    var text = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                    var ms = new System.Text.StringBuilder();
                    ms.AppendLine(DataElementModelsPrefixText);
                    ms.AppendLine(element.GetType().FullName).AppendLine(text);
                    ms.AppendLine("*");
                    
                    // The connection entry goes second; TryGetDataElement uses the type of the
                    // second entry to tell a connection apart from raw data.
                    AddConnectionToText(connection, ref ms);
                    
                    // params gives an empty array when no extra arguments are passed, so without
                    // raw data this block adds nothing.
                    if (rawDataList.Length > 0)
                    {
                        foreach (var rawData in rawDataList)
                        {
                            // Raw items are tagged with the System.String type name so the generic
                            // reader has a type it can resolve; TryGetDataElement does not
                            // deserialize them and returns the value text directly.
                            ms.AppendLine(typeof(string).FullName);
                            if (rawData == null)
                            {
                                ms.AppendLine(string.Empty);
                            }
                            else
                            {
                                if (rawData is string textData)
                                {
                                    // The reader takes exactly one line per value, so string data
                                    // has to be a single line to be read back intact.
                                    ms.AppendLine(textData);
                                }
                                else if (rawData is byte[] bytesData)
                                {
                                    // Byte arrays are stored as Base64 text, and pasted raw data
                                    // comes back as strings, so the receiver has to decode them
                                    // itself.
                                    ms.AppendLine(Convert.ToBase64String(bytesData));
                                }
                                else
                                {
                                    ms.AppendLine(rawData.ToString());
                                }
                            }
                            ms.AppendLine("*");
                        }
                    }
                    SetText(ms.ToString());
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Clears the clipboard and copies the serialized data element and all subqueries and their order to it.
        /// </summary>
        public static void SetDataElementWithSubQueries(DataElementInfo element, TupleList<DataElementInfo, int> subQueryInfos, bool isVariableElement)
        {
            try
            {
                if (element != null)
                {
                    // Without subqueries this falls back to SetDataElement, which writes the plain
                    // data-element marker even when isVariableElement is true.
                    if (subQueryInfos == null || subQueryInfos.Count == 0)
                    {
                        // If there are no subqueries, just copy just the element.
                        SetDataElement(element, null);
                        return;
                    }

                    var json = CryptoBase.EncryptText(JsonHelper.SerializeModel(element));
                    var text = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                    // Variable and data elements share this layout and differ only in the marker,
                    // which TryGetDataElementWithSubQueries must be given the same flag to match.
                    var modelDataPrefixText = isVariableElement ? VariableElementWithSubQueriesPrefixText : DataElementWithSubQueriesPrefixText;

                    var ms = new System.Text.StringBuilder();
                    ms.AppendLine(modelDataPrefixText);
                    ms.AppendLine(element.GetType().FullName);
                    ms.AppendLine(text);
                    ms.AppendLine("*"); // Marks the end of a clipboard model data entry.

                    // Subqueries are written in list order, and the reader adds them back in that
                    // same order.
                    foreach (var queryTupleInfo in subQueryInfos)
                    {
                        var queryInfo = queryTupleInfo.Item1;
                        var lastId = queryTupleInfo.Item2;
                        
                        json = CryptoBase.EncryptText(JsonHelper.SerializeModel(queryInfo));
                        text = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                        ms.AppendLine(queryInfo.GetType().FullName);
                        // The value line is lastId:base64, for example "12:<base64>". The Base64
                        // alphabet has no ':', so the reader's Split(':') gives exactly the ID and
                        // the data.
                        ms.Append(lastId.ToString()).Append(":").AppendLine(text);

                        ms.AppendLine("*");
                    }
                    SetText(ms.ToString());
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Returns true, when the clipboard contains a connection id of the SharedClient. Otherwise, false.
        /// </summary>
        public static bool TryGetSharedConnection(out string connectionId)
        {
            try
            {
                if (ContainsText())
                {
                    // No marker is checked: any non-empty clipboard text is returned as the
                    // connection ID, because SetSharedConnection writes the bare ID.
                    var contents = GetText();
                    if (!string.IsNullOrEmpty(contents))
                    {
                        connectionId = contents;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            // On failure the output is an empty string, not null as in the other getters.
            connectionId = string.Empty;
            return false;
        }

        /// <summary>
        /// Clears the clipboard and copies the connection id of the SharedClient to it.
        /// </summary>
        public static void SetSharedConnection(string connectionId)
        {
            try
            {
                // A null ID is written as an empty string by SetText, which this getter then
                // reports as not available.
                SetText(connectionId);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Returns true, when the data element is successfully pasted. Otherwise, false.
        /// </summary>
        public static bool TryGetDataElement(out DataElementInfo element, out ConnectionInfo connection)
        {
            return TryGetDataElement(out element, out connection, out _);
        }
        
        /// <summary>
        /// Returns true, when the data element is successfully pasted. Otherwise, false.
        /// </summary>
        public static bool TryGetDataElement(out DataElementInfo element, out ConnectionInfo connection, out IList<string> rawDataList)
        {
            try
            {
                // The first entry is always the element. The optional second entry is either a
                // connection or the first of the raw data items.
                if (TryGetClipboardModelDataCollection(DataElementModelsPrefixText, out var modelDataList))
                {
                    if ((modelDataList?.Count ?? 0) > 0)
                    {
                        var modelData = modelDataList[0];
                        var text = modelData.Value;
                        var json = CryptoBase.DecryptText(Encoding.UTF8.GetString(Convert.FromBase64String(text)));
                        element = DeserializeClipboardModel(json, modelData.Type, typeof(DataElementInfo)) as DataElementInfo;
                        
                        rawDataList = null;
                        connection = null;

                        // A second entry counts as a connection when its resolved type has
                        // ConnectionInfo among its base types. In that case any raw data entries
                        // after it are not returned.
                        if (modelDataList.Count > 1 && modelDataList[1].Type.GetBaseTypes().Contains(typeof(ConnectionInfo)))
                        {
                            modelData = modelDataList[1];
                            text = modelData.Value;
                            json = CryptoBase.DecryptText(Encoding.UTF8.GetString(Convert.FromBase64String(text)));
                            connection = DeserializeClipboardModel(json, modelData.Type, typeof(ConnectionInfo)) as ConnectionInfo;
                            // Certificates are processed after the connection is deserialized,
                            // matching PrepareCopyCertificates, which AddConnectionToText calls
                            // before serializing.
                            if (connection is ICopyPasteCertificates cpc)
                                cpc.ProcessPastedCertificates();
                        }
                        else if (modelDataList.Count > 1)
                        {
                            // Raw values are returned exactly as stored, without decryption; byte
                            // arrays are still Base64 text at this point.
                            rawDataList = new List<string>();
                            for (var i = 1; i < modelDataList.Count; i++)
                            {
                                rawDataList.Add(modelDataList[i].Value);
                            }
                        }
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            element = null;
            rawDataList = null;
            connection = null;
            return false;
        }

        /// <summary>
        /// Returns true, when the data element and its subqueries are successfully pasted. Otherwise, false.
        /// </summary>
        public static bool TryGetDataElementWithSubQueries(out DataElementInfo element, out TupleList<DataElementInfo, int> subQueryInfos, bool isVariableElement)
        {
            try
            {
                // The flag must match the one used when copying, because the two with-subqueries
                // markers differ and the first line must equal the marker exactly.
                if (TryGetClipboardModelDataCollection(isVariableElement ? VariableElementWithSubQueriesPrefixText : DataElementWithSubQueriesPrefixText, out var modelDataList))
                {
                    if ((modelDataList?.Count ?? 0) > 0)
                    {
                        // First model is the data element itself.
                        var modelData = modelDataList[0];
                        var text = modelData.Value;
                        var json = CryptoBase.DecryptText(Encoding.UTF8.GetString(Convert.FromBase64String(text)));
                        element = DeserializeClipboardModel(json, modelData.Type, typeof(DataElementInfo)) as DataElementInfo;

                        subQueryInfos = null;
                        if (modelDataList.Count > 1)
                        {
                            // The remaining items are the subqueries.
                            subQueryInfos = new TupleList<DataElementInfo, int>();
                            for (var i = 1; i < modelDataList.Count; i++)
                            {
                                modelData = modelDataList[i];

                                // Each subquery value holds the last ID of the query and the data, separated by a colon.
                                var split = modelData.Value.Split(':');
                                // int.Parse throws on a missing or non-numeric ID, and split[1]
                                // throws when there is no colon. Either exception is caught below,
                                // and the whole paste then returns false with both outputs null.
                                var lastId = int.Parse(split[0]);
                                text = split[1];

                                json = CryptoBase.DecryptText(Encoding.UTF8.GetString(Convert.FromBase64String(text)));
                                // Each subquery type must derive from DataElementInfo, otherwise
                                // DeserializeClipboardModel throws and the paste fails.
                                var queryInfo = DeserializeClipboardModel(json, modelData.Type, typeof(DataElementInfo)) as DataElementInfo;
                                subQueryInfos.Add(queryInfo, lastId);
                            }
                        }
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            element = null;
            subQueryInfos = null;
            return false;
        }
        #endregion

        #region Variable element methods.
        
        /// <summary>
        /// Clears the clipboard and copies the serialized variable element to it.
        /// </summary>
        public static void SetVariableElement(DataElementInfo element)
        {
            try
            {
                if (element != null)
                {
                    // Same single-entry layout as a data element, but under the variable marker
                    // and without a connection or raw data.
                    var json = CryptoBase.EncryptText(JsonHelper.SerializeModel(element));
                    var text = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                    var ms = new System.Text.StringBuilder();
                    ms.AppendLine(VariableElementModelsPrefixText);
                    ms.AppendLine(element.GetType().FullName).AppendLine(text);
                    ms.AppendLine("*");
                    SetText(ms.ToString());
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        /// <summary>
        /// Returns true, when the variable element is successfully pasted. Otherwise, false.
        /// </summary>
        public static bool TryGetVariableElement(out DataElementInfo element)
        {
            try
            {
                // Only the first entry is read; further entries, if any, are ignored.
                if (TryGetClipboardModelDataCollection(VariableElementModelsPrefixText, out var modelDataList))
                {
                    if ((modelDataList?.Count ?? 0) > 0)
                    {
                        var modelData = modelDataList[0];
                        var text = modelData.Value;
                        var json = CryptoBase.DecryptText(Encoding.UTF8.GetString(Convert.FromBase64String(text)));
                        element = DeserializeClipboardModel(json, modelData.Type, typeof(DataElementInfo)) as DataElementInfo;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            element = null;
            return false;
        }
        #endregion
        
        #region Query element methods.
        
        /// <summary>
        /// Returns true, when the clipboard contains a query element model. Otherwise, false.
        /// </summary>
        public static bool IsQueryListElementAvailable()
        {
            // Checks the marker written by SetQueryListElement; the with-subqueries form uses its
            // own marker.
            return ContainsText() && GetText().StartsWith(QueryElementModelsPrefixText, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns true, when the clipboard contains a query element model and a list of subqueries of this element. Otherwise, false.
        /// </summary>
        public static bool IsQueryListElementWithSubQueriesAvailable()
        {
            return ContainsText() && GetText().StartsWith(QueryElementWithSubQueriesPrefixText, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns true, when the query element is successfully pasted. Otherwise, false.
        /// </summary>
        public static bool TryGetQueryListElement(out QueryListElementInfo query)
        {
            try
            {
                // Only the first entry is used, and its type must derive from
                // QueryListElementInfo.
                if (TryGetClipboardModelDataCollection(QueryElementModelsPrefixText, out var modelDataList))
                {
                    if ((modelDataList?.Count ?? 0) > 0)
                    {
                        var modelData = modelDataList[0];
                        var text = modelData.Value;
                        var json = CryptoBase.DecryptText(Encoding.UTF8.GetString(Convert.FromBase64String(text)));
                        // The expected base type here is QueryListElementInfo, while the
                        // with-subqueries reader below accepts any DataElementInfo.
                        query = DeserializeClipboardModel(json, modelData.Type, typeof(QueryListElementInfo)) as QueryListElementInfo;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            query = null;
            return false;
        }
        
        /// <summary>
        /// Returns true, when the querylist element and its subqueries are successfully pasted. Otherwise, false.
        /// </summary>
        public static bool TryGetQueryListElementWithSubQueries(out DataElementInfo element, out TupleList<DataElementInfo, int> subQueryInfos)
        {
            try
            {
                // Parses the same lastId:base64 subquery layout as
                // TryGetDataElementWithSubQueries, under the query-list with-subqueries marker.
                if (TryGetClipboardModelDataCollection(QueryElementWithSubQueriesPrefixText, out var modelDataList))
                {
                    if ((modelDataList?.Count ?? 0) > 0)
                    {
                        // First model is the data element itself.
                        var modelData = modelDataList[0];
                        var text = modelData.Value;
                        var json = CryptoBase.DecryptText(Encoding.UTF8.GetString(Convert.FromBase64String(text)));
                        element = DeserializeClipboardModel(json, modelData.Type, typeof(DataElementInfo)) as DataElementInfo;

                        subQueryInfos = null;
                        if (modelDataList.Count > 1)
                        {
                            // The remaining items are the subqueries.
                            subQueryInfos = new TupleList<DataElementInfo, int>();
                            for (var i = 1; i < modelDataList.Count; i++)
                            {
                                modelData = modelDataList[i];

                                // Each subquery value holds the last ID of the query and the data, separated by a colon.
                                var split = modelData.Value.Split(':');
                                // A bad ID or a missing colon throws here; the catch turns that
                                // into false with null outputs.
                                var lastId = int.Parse(split[0]);
                                text = split[1];

                                json = CryptoBase.DecryptText(Encoding.UTF8.GetString(Convert.FromBase64String(text)));
                                var queryInfo = DeserializeClipboardModel(json, modelData.Type, typeof(DataElementInfo)) as DataElementInfo;
                                subQueryInfos.Add(queryInfo, lastId);
                            }
                        }
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            element = null;
            subQueryInfos = null;
            return false;
        }
        
        /// <summary>
        /// Clears the clipboard and copies the serialized querylist element to it.
        /// </summary>
        public static void SetQueryListElement(QueryListElementInfo query)
        {
            try
            {
                if (query != null)
                {
                    // The element is stored encrypted and Base64-encoded as one entry under the
                    // query-list marker.
                    var json = CryptoBase.EncryptText(JsonHelper.SerializeModel(query));
                    var text = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                    var ms = new System.Text.StringBuilder();
                    ms.AppendLine(QueryElementModelsPrefixText);
                    ms.AppendLine(query.GetType().FullName).AppendLine(text);
                    ms.AppendLine("*");
                    SetText(ms.ToString());
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
        
        /// <summary>
        /// Clears the clipboard and copies the serialized query element and all subqueries and their order to it.
        /// </summary>
        public static void SetQueryListElementWithSubQueries(DataElementInfo element, TupleList<DataElementInfo, int> subQueryInfos)
        {
            try
            {
                if (element != null)
                {
                    // Without subqueries the element is written through SetDataElement under the
                    // data-element marker. That payload is read by TryGetDataElement, not by
                    // TryGetQueryListElement.
                    if (subQueryInfos == null || subQueryInfos.Count == 0)
                    {
                        // If there are no subqueries, just copy just the element.
                        SetDataElement(element, null);
                        return;
                    }
                    var json = CryptoBase.EncryptText(JsonHelper.SerializeModel(element));
                    var text = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                    var ms = new System.Text.StringBuilder();
                    // Layout: marker, element entry, then one entry per subquery whose value line
                    // is lastId:base64.
                    ms.AppendLine(QueryElementWithSubQueriesPrefixText);
                    ms.AppendLine(element.GetType().FullName);
                    ms.AppendLine(text);
                    ms.AppendLine("*"); // Marks the end of a clipboard model data entry.

                    foreach (var queryTupleInfo in subQueryInfos)
                    {
                        var queryInfo = queryTupleInfo.Item1;
                        var lastId = queryTupleInfo.Item2;
                        
                        json = CryptoBase.EncryptText(JsonHelper.SerializeModel(queryInfo));
                        text = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                        ms.AppendLine(queryInfo.GetType().FullName);
                        ms.Append(lastId.ToString()).Append(":").AppendLine(text);

                        ms.AppendLine("*");
                    }
                    SetText(ms.ToString());
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
        #endregion
        
        #region Screen element methods.
        
        /// <summary>
        /// Returns true, when the clipboard contains screen models. Otherwise, false.
        /// </summary>
        public static bool IsScreenElementAvailable()
        {
            return ContainsText() && GetText().StartsWith(ScreenElementModelsPrefixText, StringComparison.Ordinal);
        }
        
        /// <summary>
        /// Returns true, when the screen is successfully pasted. Otherwise, false.
        /// </summary>
        public static bool TryGetScreenElement(out ScreenInfo screen)
        {
            try
            {
                // Only the first entry is read; its type must derive from ScreenInfo.
                if (TryGetClipboardModelDataCollection(ScreenElementModelsPrefixText, out var modelDataList))
                {
                    if ((modelDataList?.Count ?? 0) > 0)
                    {
                        var modelData = modelDataList[0];
                        var text = modelData.Value;
                        var json = CryptoBase.DecryptText(Encoding.UTF8.GetString(Convert.FromBase64String(text)));
                        screen = DeserializeClipboardModel(json, modelData.Type, typeof(ScreenInfo)) as ScreenInfo;
                        // Null-conditional access means that with no current window or view model
                        // the package passed on is null instead of throwing here.
                        ResolveDummyResources(screen, MainWindow.Current?.ViewModel?.Package);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            screen = null;
            return false;
        }

        /// <summary>
        /// Clears the clipboard and copies the serialized screen to it.
        /// </summary>
        public static void SetScreenElement(ScreenInfo screen)
        {
            try
            {
                if (screen != null)
                {
                    var json = CryptoBase.EncryptText(JsonHelper.SerializeModel(screen));
                    var text = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                    var ms = new System.Text.StringBuilder();
                    ms.AppendLine(ScreenElementModelsPrefixText);
                    ms.AppendLine(screen.GetType().FullName).AppendLine(text);
                    ms.AppendLine("*");
                    SetText(ms.ToString());
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
        #endregion
        
        #region Resource element methods.
        
        public static bool IsResourceElementAvailable()
        {
            // Checks the marker written by SetResourceElement.
            return ContainsText() && GetText().StartsWith(ResourceElementModelsPrefixText, StringComparison.Ordinal);
        }
        
        /// <summary>
        /// Returns true, when the resource is successfully pasted. Otherwise, false.
        /// </summary>
        public static bool TryGetResourceElement(out ResourceInfo resource, out ConnectionInfo connection, out byte[] bytes)
        {
            try
            {
                // Entry order is resource, then optionally a connection entry or a Base64 bytes
                // entry.
                if (TryGetClipboardModelDataCollection(ResourceElementModelsPrefixText, out var modelDataList))
                {
                    if ((modelDataList?.Count ?? 0) > 0)
                    {
                        var modelData = modelDataList[0];
                        var text = modelData.Value;
                        var json = CryptoBase.DecryptText(Encoding.UTF8.GetString(Convert.FromBase64String(text)));
                        resource = DeserializeClipboardModel(json, modelData.Type, typeof(ResourceInfo)) as ResourceInfo;
                        bytes = null;
                        connection = null;

                        // A second entry whose type derives from ConnectionInfo is read as the
                        // connection; in that case bytes stays null even if a bytes entry follows.
                        if (modelDataList.Count > 1 && modelDataList[1].Type.GetBaseTypes().Contains(typeof(ConnectionInfo)))
                        {
                            modelData = modelDataList[1];
                            text = modelData.Value;
                            json = CryptoBase.DecryptText(Encoding.UTF8.GetString(Convert.FromBase64String(text)));
                            connection = DeserializeClipboardModel(json, modelData.Type, typeof(ConnectionInfo)) as ConnectionInfo;
                            if (connection is ICopyPasteCertificates cpc)
                                cpc.ProcessPastedCertificates();
                            // For a connection resource, the pasted connection takes the ID stored
                            // in the resource, so the two refer to each other after pasting.
                            if (resource is ConnectionResourceInfo crInfo)
                                connection.Id = crInfo.ConnectionId;
                        }
                        else if (modelDataList.Count > 1)
                        {
                            // Any other second entry is taken as raw bytes and decoded from Base64
                            // without decryption, the reverse of how SetResourceElement stores
                            // them.
                            modelData = modelDataList[1];
                            text = modelData.Value;
                            bytes = Convert.FromBase64String(text);
                        }
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            resource = null;
            connection = null;
            bytes = null;
            return false;
        }

        /// <summary>
        /// Clears the clipboard and copies the serialized resource to it.
        /// </summary>
        public static void SetResourceElement(ResourceInfo resource, ConnectionInfo connection, byte[] bytes = null)
        {
            try
            {
                if (resource != null)
                {
                    var json = CryptoBase.EncryptText(JsonHelper.SerializeModel(resource));
                    var text = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                    var ms = new System.Text.StringBuilder();
                    ms.AppendLine(ResourceElementModelsPrefixText);
                    ms.AppendLine(resource.GetType().FullName);
                    ms.AppendLine(text);
                    ms.AppendLine("*");
                    
                    // The connection entry goes before the bytes entry, which is the order
                    // TryGetResourceElement expects.
                    AddConnectionToText(connection, ref ms);
                    
                    // Bytes are stored as a System.String entry holding Base64 text. When a
                    // connection is also written, the reader returns the connection and ignores
                    // the bytes.
                    if (bytes != null)
                    {
                        ms.AppendLine(typeof(string).FullName);
                        ms.AppendLine(Convert.ToBase64String(bytes));
                        ms.AppendLine("*");
                    }
                    
                    SetText(ms.ToString());
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
        #endregion

        #region Data template methods.
        
        /// <summary>
        /// Returns true, when the clipboard contains data template models. Otherwise, false.
        /// </summary>
        public static bool IsDataTemplateAvailable(out Type type)
        {
            if (ContainsText())
            {
                var text = GetText();
                // Each of the three template markers maps to the item type the template belongs
                // to; any other text gives false with type null.
                if (text.StartsWith(TileDataTemplatePrefixText, StringComparison.Ordinal))
                {
                    type = typeof(TileItem);
                    return true;
                }
                if (text.StartsWith(ListViewDataTemplatePrefixText, StringComparison.Ordinal))
                {
                    type = typeof(ListView2Item);
                    return true;
                }
                if (text.StartsWith(TileViewDataTemplatePrefixText, StringComparison.Ordinal))
                {
                    type = typeof(TileView2Item);
                    return true;
                }
            }
            type = null;
            return false;
        }

        /// <summary>
        /// Returns true, when the data template is successfully pasted. Otherwise, false.
        /// </summary>
        public static bool TryGetDataTemplate(out Type type, out TemplateInfo templateInfo)
        {
            try
            {
                // The clipboard text is read again for each marker check; prefix and type are
                // chosen together, so type always matches the marker used below.
                var prefix = string.Empty;
                if (GetText().StartsWith(TileDataTemplatePrefixText, StringComparison.InvariantCulture))
                {
                    prefix = TileDataTemplatePrefixText;
                    type = typeof(TileItem);
                }
                else if (GetText().StartsWith(ListViewDataTemplatePrefixText, StringComparison.InvariantCulture))
                {
                    prefix = ListViewDataTemplatePrefixText;
                    type = typeof(ListView2Item);
                }
                else if (GetText().StartsWith(TileViewDataTemplatePrefixText, StringComparison.InvariantCulture))
                {
                    prefix = TileViewDataTemplatePrefixText;
                    type = typeof(TileView2Item);
                }
                else
                {
                    type = null;
                }
                
                // The collection reader requires the first line to equal the chosen marker exactly
                // before the single template entry is read.
                if (TryGetClipboardModelDataCollection(prefix, out var modelDataList))
                {
                    if ((modelDataList?.Count ?? 0) > 0)
                    {
                        var modelData = modelDataList[0];
                        var text = modelData.Value;
                        var json = CryptoBase.DecryptText(Encoding.UTF8.GetString(Convert.FromBase64String(text)));
                        templateInfo = DeserializeClipboardModel(json, modelData.Type, typeof(TemplateInfo)) as TemplateInfo;
                        ResolveDummyResources(templateInfo, MainWindow.Current?.ViewModel?.Package);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            templateInfo = null;
            type = null;
            return false;
        }

        /// <summary>
        /// Clears the clipboard and copies the serialized data template to it.
        /// </summary>
        public static void SetDataTemplate(TemplateInfo templateInfo, Type type)
        {
            try
            {
                if (templateInfo != null)
                {
                    var json = CryptoBase.EncryptText(JsonHelper.SerializeModel(templateInfo));
                    var text = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                    var ms = new System.Text.StringBuilder();
                    // Only the three known item types get a marker. For any other type the text
                    // starts with the type name, which none of these readers accepts.
                    if (type == typeof(TileItem))
                    {
                        ms.AppendLine(TileDataTemplatePrefixText);
                    }
                    else if (type == typeof(ListView2Item))
                    {
                        ms.AppendLine(ListViewDataTemplatePrefixText);
                    }
                    else if (type == typeof(TileView2Item))
                    {
                        ms.AppendLine(TileViewDataTemplatePrefixText);
                    }
                    // The template's own runtime type is stored, which is separate from the item
                    // type encoded by the marker.
                    ms.AppendLine(templateInfo.GetType().FullName).AppendLine(text);
                    ms.AppendLine("*");
                    SetText(ms.ToString());
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
        #endregion
        
        #region Function script methods.

        public static void SetFunctionScript(FunctionScriptInfo functionScript)
        {
            // No marker and no try/catch: the clipboard gets only Base64 text of the encrypted
            // Newtonsoft JSON, and clipboard errors not handled by SetData reach the caller.
            if (functionScript != null)
            {
                // Newtonsoft is called directly with default settings here, unlike the JsonHelper
                // used by the other model kinds.
                var json = CryptoBase.EncryptText(Newtonsoft.Json.JsonConvert.SerializeObject(functionScript));
                var text = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
                SetText(text);
            }
        }

        public static bool TryGetFunctionScript(out FunctionScriptInfo functionScript)
        {
            try
            {
                // Because no marker exists, any text is tried; failures in Base64 decoding,
                // decryption or JSON parsing are swallowed, so this method doubles as the
                // detection step.
                if (ContainsText())
                {
                    var text = GetText();
                    if (!string.IsNullOrEmpty(text))
                    {
                        // Non-Base64 text, such as another kind of payload that begins with a
                        // marker, throws here and ends in the silent false result.
                        var json = CryptoBase.DecryptText(Encoding.UTF8.GetString(Convert.FromBase64String(text)));
                        functionScript = Newtonsoft.Json.JsonConvert.DeserializeObject<FunctionScriptInfo>(json);
                        // JSON "null" deserializes to null and is reported as false.
                        return functionScript != null;
                    }
                }
            }
            catch
            {
            }

            functionScript = null;
            return false;
        }
        #endregion

        #region Chart series methods.

        /// <summary>
        /// Returns true, when the clipboard contains chart series model. Otherwise, false.
        /// </summary>
        public static bool IsChartSeriesElementAvailable()
        {
            return ContainsText() && GetText().StartsWith(ChartSeriesModelsPrefixText, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns true, when the chart series is successfully pasted. Otherwise, false.
        /// </summary>
        public static bool TryGetChartSeriesElement(out SfChartSeriesInfo series)
        {
            try
            {
                // Only the first entry is read; its type must derive from SfChartSeriesInfo.
                if (TryGetClipboardModelDataCollection(ChartSeriesModelsPrefixText, out var modelDataList))
                {
                    if ((modelDataList?.Count ?? 0) > 0)
                    {
                        var modelData = modelDataList[0];
                        var text = modelData.Value;
                        var json = CryptoBase.DecryptText(Encoding.UTF8.GetString(Convert.FromBase64String(text)));
                        series = DeserializeClipboardModel(json, modelData.Type, typeof(SfChartSeriesInfo)) as SfChartSeriesInfo;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            series = null;
            return false;
        }

        /// <summary>
        /// Clears the clipboard and copies the serialized chart series to it.
        /// </summary>
        public static void SetChartSeriesElement(SfChartSeriesInfo series)
        {
            try
            {
                if (series != null)
                {
                    var json = CryptoBase.EncryptText(JsonHelper.SerializeModel(series));
                    var text = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                    var ms = new System.Text.StringBuilder();
                    ms.AppendLine(ChartSeriesModelsPrefixText);
                    ms.AppendLine(series.GetType().FullName).AppendLine(text);
                    ms.AppendLine("*");
                    SetText(ms.ToString());
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
        #endregion

        #region Data binding methods.

        /// <summary>
        /// Returns true, when the clipboard contains data bindings. Otherwise, false.
        /// </summary>
        public static bool IsDataBindingAvailable()
        {
            // Data-binding payloads are a single line of plain JSON directly after the marker.
            return ContainsText() && GetText().StartsWith(DataBindingPrefixText, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns true, when the data bindings were successfully pasted. Otherwise, false.
        /// </summary>
        public static bool TryGetDataBinding(out DataBindingClipboardData binding)
        {
            try
            {
                if (ContainsText())
                {
                    var text = GetText();
                    if (text.StartsWith(DataBindingPrefixText, StringComparison.Ordinal))
                    {
                        // Newtonsoft default settings are used on both sides, matching
                        // SetDataBinding; the JSON text "null" gives a null binding and false.
                        binding = JsonConvert.DeserializeObject<DataBindingClipboardData>(text.Substring(DataBindingPrefixText.Length));
                        return binding != null;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            binding = null;
            return false;
        }

        public static void SetDataBinding(DataBindingClipboardData binding)
        {
            try
            {
                if (binding != null)
                {
                    // No encryption or Base64 is applied: the marker is followed directly by the
                    // JSON.
                    SetText(DataBindingPrefixText + JsonConvert.SerializeObject(binding));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
        #endregion

        #region Helper methods.

        private static object DeserializeClipboardModel(string json, Type type, Type baseType)
        {
            // Limits deserialization to the family the caller expects. An unresolved type line
            // (null) or an unrelated type throws FormatException, which each caller catches and
            // logs.
            if (type == null || !baseType.IsAssignableFrom(type))
            {
                throw new FormatException("Clipboard model type is invalid.");
            }
            return JsonHelper.DeserializeModel(json, type);
        }

        private static bool TryGetClipboardModelDataCollection(string prefixText, out ClipboardModelDataCollection models)
        {
            // Use this for payloads that never carry screen, group or component sections; those
            // sections are still consumed during parsing but discarded.
            return TryGetClipboardModelDataCollection(prefixText, out models, out _, out _, out _);
        }
        
        private static bool TryGetClipboardModelDataCollection(string prefixText, out ClipboardModelDataCollection models, out IList<string> groups, out string screenName)
        {
            return TryGetClipboardModelDataCollection(prefixText, out models, out groups, out screenName, out _);
        }

        private static bool TryGetClipboardModelDataCollection(string prefixText, out ClipboardModelDataCollection models, out IList<string> groups, out string screenName, out IList<string> componentLines)
        {
            // Outputs start as null, so a missing or different marker gives false with nothing
            // set.
            models = null;
            groups = null;
            screenName = null;
            componentLines = null;
            try
            {
                if (ContainsText())
                {
                    using (var sr = new StringReader(GetText()))
                    {
                        // The marker must be the entire first line, compared ordinally.
                        // Single-line formats such as conditional formatting therefore never parse
                        // here.
                        if ((sr.ReadLine() ?? string.Empty).Equals(prefixText))
                        {
                            models = new ClipboardModelDataCollection();
                            // True just after a "*" terminator. It allows blank lines between
                            // entries and decides whether the end of the text is a valid place to
                            // stop.
                            var lineBeforeIsEmpty = false;
                            var modelData = new ClipboardModelData();
                            while (true)
                            {
                                var text = sr.ReadLine();
                                // End of text is accepted only right after a "*" with at least one
                                // model read. For example, marker, type, value, "*" parses to one
                                // model, but the same text without the "*" throws and gives false.
                                if (text == null)
                                {
                                    if (lineBeforeIsEmpty && models.Count > 0)
                                    {
                                        break;
                                    }
                                    throw new FormatException("Clipboard data are invalid (models).");
                                }

                                // "*" does not reset modelData, so the terminator is only a marker
                                // between entries; type and value pairing is kept separately by
                                // modelData.
                                if (text == "*")
                                {
                                    lineBeforeIsEmpty = true;
                                    continue;
                                }

                                // The single line after the marker is the screen name. The
                                // section's own "*" is then handled by the branch above.
                                if (text == "#+*:")
                                {
                                    screenName = sr.ReadLine();
                                    continue;
                                }

                                if (text == "#+:")
                                {
                                    // The group reader consumes lines up to and including its
                                    // closing "*". The flag set by the earlier terminator stays
                                    // true, so the text may end right after this section.
                                    if (TryGetClipboardGroupList(sr, out groups))
                                    {
                                        continue;
                                    }
                                    throw new FormatException("Clipboard data are invalid (groups).");
                                }

                                if (text == "#+C:")
                                {
                                    if (TryGetClipboardComponentList(sr, out componentLines))
                                    {
                                        continue;
                                    }
                                    throw new FormatException("Clipboard data are invalid (components).");
                                }

                                // Blank lines are skipped only after a terminator; elsewhere an
                                // empty line would be taken as a type name or a value.
                                if (lineBeforeIsEmpty)
                                {
                                    if (string.IsNullOrWhiteSpace(text))
                                    {
                                        continue;
                                    }
                                }

                                lineBeforeIsEmpty = false;
                                if (modelData.Type == null)
                                {
                                    // Lines alternate: a line read while modelData has no type is
                                    // taken as the type. Type.GetType returns null for unknown
                                    // names, and that null is rejected later by
                                    // DeserializeClipboardModel.
                                    modelData.Type = Type.GetType(text);
                                }
                                else
                                {
                                    // The second line of a pair becomes the value, and the
                                    // completed pair is stored before a fresh ClipboardModelData
                                    // starts the next entry.
                                    modelData.Value = text.GetOrThrowIfNullOrWhiteSpace("Clipboard JSON model data are invalid.");
                                    models.Add(modelData);
                                    modelData = new ClipboardModelData();
                                }
                            }
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
            return false;
        }

        private static bool TryGetClipboardGroupList(StringReader sr, out IList<string> groups)
        {
            groups = null;
            try
            {
                // Collects group path lines until the first "*" that follows at least one line; a
                // "*" before any line only sets the flag and reading continues.
                var list = new List<string>();
                var lineBeforeIsEmpty = false;
                while (true)
                {
                    var text = sr.ReadLine();
                    if (text == null)
                    {
                        if (lineBeforeIsEmpty && list.Count > 0)
                        {
                            groups = list;
                            break;
                        }
                        throw new FormatException("Clipboard data are invalid (group lines).");
                    }
                    // Finding the terminator after at least one line ends the section, leaving the
                    // reader positioned right after the "*".
                    if (text == "*")
                    {
                        if (list.Count > 0)
                        {
                            groups = list;
                            break;
                        }
                        lineBeforeIsEmpty = true;
                        continue;
                    }
                    lineBeforeIsEmpty = false;
                    // Each comma-separated item must have the form id~"name", with exactly one
                    // tilde; EncodeSpecialChars on the writing side keeps commas and tildes out of
                    // names.
                    var groupArray = text.Split(new []{ ',' }, StringSplitOptions.RemoveEmptyEntries);
                    var hierarchies = new List<string>();
                    foreach (var groupObj in groupArray)
                    {
                        // An item with more or fewer than one tilde fails the whole group section,
                        // which then fails the whole paste.
                        var groupValues = groupObj.Split('~');
                        if (groupValues.Length != 2)
                        {
                            throw new FormatException("Clipboard data are invalid (group array).");
                        }
                        if (!int.TryParse(groupValues[0].Trim(), out var id) && id < 1)
                        {
                            throw new FormatException("Clipboard data are invalid (group ID).");
                        }
                        var name = groupValues[1] ?? string.Empty;
                        if ((name.Length < 2 && !name.StartsWith("\"")) || !name.EndsWith("\""))
                        {
                            throw new FormatException("Clipboard data are invalid (group name).");
                        }
                        // Items are rebuilt from the parsed ID, so spaces around it are dropped: '
                        // 5~"A"' is stored as '5~"A"'.
                        hierarchies.Add($"{id}~{name}");
                    }
                    list.Add(string.Join(",", hierarchies));
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            return false;
        }

        private static bool TryGetClipboardComponentList(StringReader sr, out IList<string> componentLines)
        {
            componentLines = null;
            try
            {
                // Component lines are collected unvalidated; TryGetControlModelsAndGroups parses
                // them later and skips malformed ones.
                var list = new List<string>();
                while (true)
                {
                    var text = sr.ReadLine();
                    if (text == null)
                    {
                        componentLines = list;
                        break;
                    }

                    if (text == "*")
                    {
                        componentLines = list;
                        break;
                    }

                    // A section with no lines before its "*" still succeeds and gives an empty
                    // list, which the caller treats like no components.
                    list.Add(text);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }

            return false;
        }

        private static void AddConnectionToText(ConnectionInfo connection, ref System.Text.StringBuilder text)
        {
            // A null connection adds nothing, so the element entry stays last and the reader finds
            // no connection.
            if (connection != null && text != null)
            {
                // Certificate preparation runs before serialization so that its result is part of
                // the JSON that gets stored.
                if (connection is ICopyPasteCertificates cpc)
                    cpc.PrepareCopyCertificates();
                var json = CryptoBase.EncryptText(JsonHelper.SerializeModel(connection));
                var base64String = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
                text.AppendLine(connection.GetType().FullName).AppendLine(base64String);
                text.AppendLine("*");
            }
        }

        public static bool ContainsText()
        {
            // Only the plain Text format is checked, which is the format SetText writes.
            return ContainsData(DataFormats.Text);
        }

        public static bool ContainsData(string format)
        {
            format.ThrowIfNullOrEmpty(nameof(format));

            // The retry loop ends in one of three ways: success returns immediately; a busy
            // clipboard is retried after a pause; any other COM error is logged and gives false.
            // Other exception types are not caught.
            var retryTimes = RetryTimes;
            while (retryTimes > 0)
            {
                try
                {
                    // System.Windows.Clipboard has to be called from an STA thread such as the UI
                    // thread.
                    return Clipboard.ContainsData(format);
                }
                catch (COMException e)
                {
                    // The HRESULT constant is above int.MaxValue, so it is cast unchecked to the
                    // negative int that COMException.ErrorCode reports.
                    if (e.ErrorCode != unchecked((int)CLIPBRD_E_CANT_OPEN))
                    {
                        LogHelper.Error(e);
                        return false;
                    }
                    retryTimes--;
                    LogHelper.Error(e);
                }
                // The pause blocks the calling thread. It follows only a busy-clipboard failure,
                // because every other path has already returned.
                Thread.Sleep(RetryDelay);
            }
            return false;
        }

        public static string GetText()
        {
            return GetText(string.Empty);
        }

        public static string GetText(string defaultValue)
        {
            // Null or non-string data falls back to defaultValue. GetText() passes "", so callers
            // can call StartsWith on the result without checking for null.
            return GetData(DataFormats.Text) as string ?? defaultValue;
        }

        public static object GetData(string format)
        {
            format.ThrowIfNullOrEmpty(nameof (format));
            
            // Same retry rules as ContainsData. Three busy failures give null, which GetText turns
            // into its default, so callers see no payload.
            var retryTimes = RetryTimes;
            while (retryTimes > 0)
            {
                try
                {
                    return Clipboard.GetData(format);
                }
                catch (COMException e)
                {
                    if (e.ErrorCode != unchecked((int)CLIPBRD_E_CANT_OPEN))
                    {
                        LogHelper.Error(e);
                        return null;
                    }
                    retryTimes--;
                    LogHelper.Error(e);
                }
                Thread.Sleep(RetryDelay);
            }
            return null;
        }

        public static void SetText(string text)
        {
            SetData(DataFormats.Text, text ?? string.Empty);
        }

        public static void SetData(string format, object data)
        {
            format.ThrowIfNullOrEmpty(nameof (format));
            
            var retryTimes = RetryTimes;
            // After three busy failures the write is given up with only log entries; callers get
            // no signal and the clipboard keeps its earlier content.
            while (retryTimes > 0)
            {
                try
                {
                    Clipboard.SetData(format, data);
                    // Success leaves the loop before the pause, so a write that succeeds at once
                    // does not wait.
                    break;
                }
                catch (COMException e)
                {
                    if (e.ErrorCode != unchecked((int)CLIPBRD_E_CANT_OPEN))
                    {
                        LogHelper.Error(e);
                        break;
                    }
                    retryTimes--;
                    LogHelper.Error(e);
                }
                Thread.Sleep(RetryDelay);
            }
        }

        private static string EncodeSpecialChars(string text)
        {
            // Percent-style escapes for the three separator characters of group and component
            // lines: the name A,B is written as A%2CB.
            return (text ?? string.Empty).Replace(",", "%2C").Replace("\"", "%22").Replace("~", "%7E");
        }

        private static string DecodeSpecialChars(string text)
        {
            // The decode replacements run in the reverse order of the encode replacements.
            return (text ?? string.Empty).Replace("%7E", "~").Replace("%22", "\"").Replace("%2C", ",");
        }

        #endregion
    }
}
