/*
 * Rewrites a package's JSON from older layouts into newer ones, one change per method. The changes
 * move per-screen timers into a top-level "Timers" array, turn list element URIs into URL
 * resources, drop obsolete controls and data sources, and convert rule changer data into
 * conditional formatting. Others restructure OAuth settings under a ServerInformation object,
 * rename element types and resource keys, and correct a misspelled script call. Some methods
 * mutate a parsed JObject and return nothing; others return the reserialized text, and those
 * taking a string parse it themselves. Removals made by the clean-up methods are recorded in the
 * shared Changes list as "Name [Kind]" entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Obdenix.Common.Helpers;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using PackageModel = Obdenix.Designer.DataModels.PackageInfo;
using DataProvider = Obdenix.Designer.DataModels.DataInfo;
using ScreenModel = Obdenix.Designer.DataModels.ScreenInfo;
using BackingControlModel = Obdenix.Designer.DataModels.ControlInfo;
using LinearGaugeModel = Obdenix.Designer.DataModels.LinearGaugeInfo;
using QueryListElementModel = Obdenix.Designer.DataModels.QueryListElementInfo;
using WebAuthTokenInfo = Obdenix.Designer.DataModels.WebAuthOAuthInfo;
using DataSourceType = Obdenix.Designer.DataModels;
using PrimitiveVariableType = Obdenix.Designer.DataModels;
using WebAuthTypeInfo = Obdenix.Designer.DataModels;
using InfoType = Obdenix.Designer.ExitPoints.LegacyPackageJson.InfoType;
using ControlModel = Obdenix.Designer.ExitPoints.LegacyPackageJson.ControlModel;
using TextBlockModel = Obdenix.Designer.ExitPoints.LegacyPackageJson.TextBlockModel;
using ListElementInfo = Obdenix.Designer.ExitPoints.LegacyPackageJson.ListElementInfo;
using WebResourceInfo = Obdenix.Designer.ExitPoints.LegacyPackageJson.WebResourceInfo;
using WebAuthOAuthInfo = Obdenix.Designer.ExitPoints.LegacyPackageJson.WebAuthOAuthInfo;

namespace Obdenix.Designer.ExitPoints
{
    public static partial class PackageLoadingExitPoints
    {
        /// <summary>
        /// Gathers the timers of every screen into one top-level "Timers" array and renames each
        /// after its screen. It also rewrites bare screen references in activation and timer
        /// scripts to screens['Title']. When a top-level Timers token already exists, the input
        /// text is returned untouched, so running this on migrated JSON changes nothing; otherwise
        /// the mutated object is serialized and returned.
        /// </summary>
        private static string RearrangeScreenTimers(string originalJson, JObject jsonObject)
        {
            // Do not process if there is already a Timers element
            if (jsonObject.SelectToken("Timers") != null)
            {
                return originalJson;
            }

            // Screens is expected to exist here, because the loop below does not check for null.
            JToken jScreens = jsonObject.SelectToken("Screens");

            JArray jNewTimers = new();
            // Titles seen so far; untitled screens pass them to NameHelper.CreateUniqueName with
            // the base "Screen1".
            List<string> screenNames = new();

            foreach (JObject screen in jScreens)
            {
                // Read once per screen and copied onto each of its timers, so a timer ends up
                // enabled exactly when its screen was; it is null when the screen has no
                // IsEnabled.
                JValue jValue = screen["IsEnabled"] as JValue;
                string screenName;
                string prefix = string.Empty;
                if (screen["Title"] != null)
                {
                    screenName = screen["Title"].Value<string>();
                }
                else
                {
                    screenName = NameHelper.CreateUniqueName("Screen1", screenNames.ToArray());
                }

                // Timer names begin with the screen name, so a title that doesn't start with a
                // letter gets an "s" prefix, e.g. title "2Main" and timer "Tick" give
                // "s2Main_Tick"; the title must be non-empty for this index.
                if (!char.IsLetter(screenName[0]))
                {
                    prefix = "s";
                }

                // Added after the name is chosen so later untitled screens are compared against it
                // too.
                screenNames.Add(screenName);

                // Comments and quoted literals are swapped for placeholders before ReplaceScreen
                // runs, so the word "screen" inside them stays as written; comments are saved
                // first, so quotes inside a comment are never treated as literals.
                if (screen["ActivationScript"] != null && screen["ActivationScript"]["Script"] != null)
                {
                    string scriptCode = screen["ActivationScript"]["Script"].Value<string>();
                    MatchCollection comments = SaveComments(ref scriptCode);
                    MatchCollection quotes = SaveQuotes(ref scriptCode);
                    scriptCode = ReplaceScreen(scriptCode, screenName);
                    scriptCode = RevertComments(scriptCode, comments);
                    scriptCode = RevertQuotes(scriptCode, quotes);
                    screen["ActivationScript"]["Script"] = scriptCode;
                }

                // Screens without a Timers array contribute nothing and keep their shape.
                JArray jTimers = screen["Timers"] as JArray;
                if (jTimers != null)
                {
                    foreach (JToken timer in jTimers)
                    {
                        string timerScriptCode = timer["Script"].Value<string>();
                        MatchCollection timerComments = SaveComments(ref timerScriptCode);
                        MatchCollection timerQuotes = SaveQuotes(ref timerScriptCode);
                        timerScriptCode = ReplaceScreen(timerScriptCode, screenName);
                        timerScriptCode = RevertComments(timerScriptCode, timerComments);
                        timerScriptCode = RevertQuotes(timerScriptCode, timerQuotes);
                        timer["Script"] = timerScriptCode;
                        // The screen name is added as a prefix so that timers from different
                        // screens don't clash once merged, e.g. "Refresh" on screen "Main" becomes
                        // "Main_Refresh".
                        timer["Name"] = $"{prefix}{screenName}_{timer["Name"]}";
                        timer["IsEnabled"] = jValue;
                        // The timer still belongs to the screen's array, so Json.NET adds a copy
                        // that already carries the edits above; removing the screen's Timers
                        // afterwards leaves the copy intact.
                        jNewTimers.Add(timer);
                    }

                    // Parent of the array is the "Timers" property, so this drops the whole key
                    // from the screen; it runs after the loop because removing while enumerating
                    // would break the iteration.
                    jTimers.Parent.Remove();
                }
            }

            // Add new timer array to whole document
            jsonObject.Add("Timers", jNewTimers);

            // The returned text includes every in-place edit made to jsonObject, including the
            // rewritten scripts.
            return jsonObject.ToString();
        }

        /// <summary>
        /// Finds each "--" comment, running from the dashes to the end of its line because "."
        /// stops at a newline, and puts the same placeholder in place of each one. The matches come
        /// back in source order, and RevertComments depends on that order.
        /// </summary>
        private static MatchCollection SaveComments(ref string script)
        {
            MatchCollection comments = Regex.Matches(script, @"(--)(.*)");
            script = Regex.Replace(script, @"(--)(.*)", "&Comment&3278287&");

            return comments;
        }

        /// <summary>
        /// Each pass swaps only the first remaining placeholder, so the n-th placeholder receives
        /// the n-th saved comment; the counts match because both come from the same pattern.
        /// </summary>
        private static string RevertComments(string script, MatchCollection comments)
        {
            Regex regex = new Regex("&Comment&3278287&");
            foreach (Match comment in comments)
            {
                script = regex.Replace(script, comment.Value, 1);
            }

            return script;
        }

        /// <summary>
        /// Matches single- or double-quoted literals that stay on one line and replaces each with a
        /// shared placeholder, keeping the matches in order for RevertQuotes.
        /// </summary>
        private static MatchCollection SaveQuotes(ref string script)
        {
            // Every literal is saved, so a match cannot start at the closing quote of one literal
            // and run to the next one across a bare screen reference.
            MatchCollection quotes = Regex.Matches(script, @"('[^'\n]*')|(\""[^\""\n]*\"")");
            // After this, the script holds exactly as many quote placeholders as there are entries
            // in quotes.
            script = Regex.Replace(script, @"('[^'\n]*')|(\""[^\""\n]*\"")", "&Quote&3278287&");
            return quotes;
        }

        /// <summary>
        /// Puts the literals back in order, one placeholder per pass, mirroring RevertComments.
        /// </summary>
        private static string RevertQuotes(string script, MatchCollection quotes)
        {
            Regex regex = new Regex("&Quote&3278287&");
            foreach (Match quote in quotes)
            {
                // The evaluator puts the literal back as it is, even where it holds a "$".
                script = regex.Replace(script, _ => quote.Value, 1);
            }

            return script;
        }

        /// <summary>
        /// Rewrites the standalone word "screen" or "Screen" to screens['title'] when it sits
        /// between delimiter characters, e.g. "x = screen.Width" becomes "x =
        /// screens['Main'].Width". Words such as "Screens" or "myScreen" are not touched, because
        /// the word has to be bounded by the listed characters.
        /// </summary>
        private static string ReplaceScreen(string script, string title)
        {
            // Characters allowed right before the word: brackets, parentheses, braces, arithmetic
            // and assignment operators, comma, slash and whitespace; endToken lists those allowed
            // right after it.
            string startToken = @"([\[\]\(\)\{\}\-\+\=\*\,\/\s\n\t\r ])";
            string endToken = @"([\.\,\]\)\}\s\n\t\r\=\;\[])";
            script = Regex.Replace(script, startToken + @"([sS]creen)" + endToken, @"$1screens['" + title + "']$3");
            // A second pass is needed because a match consumes its trailing delimiter: in " screen
            // screen." the first pass takes the space between the words, so the second occurrence
            // only matches now.
            script = Regex.Replace(script, startToken + @"([sS]creen)" + endToken, @"$1screens['" + title + "']$3");
            // Without Multiline, ^ and $ anchor to the whole script, so these two lines cover a
            // reference at the very start or the very end of the script, where no delimiter
            // exists.
            script = Regex.Replace(script, @"^([sS]creen)" + endToken, @"screens['" + title + "']$2");
            script = Regex.Replace(script, startToken + @"([sS]creen)$", @"$1screens['" + title + "']");
            return script;
        }

        /// <summary>
        /// Converts every JSonListElementInfo that has a Uri into the resource form: a new Resource
        /// of type UrlResourceInfo holding the URL, a VisibleName of " (URL)" and an empty Path.
        /// Data must be present; only a missing or non-array Elements is tolerated.
        /// </summary>
        private static string ChangeUriToResourceBased(JObject jsonObject)
        {
            JArray tokens = jsonObject.SelectToken("Data")["Elements"] as JArray;
            if (tokens != null)
            {
                foreach (JObject token in tokens)
                {
                    if (token.Value<string>("ElementTypeName") == "JSonListElementInfo" && token["Uri"] != null)
                    {
                        string uri = token.Value<string>("Uri");
                        var jResource = new JObject { { "VisibleName", " (URL)" }, { "Url", uri ?? string.Empty }, { "ResourceTypeName", "UrlResourceInfo" }, { "Path", string.Empty } };
                        // The element's Authentication moves into the resource: it is attached
                        // there first and then removed from the element.
                        if (token.SelectToken("Authentication") != null)
                        {
                            var jAuth = new JProperty("Authentication", token.SelectToken("Authentication"));
                            jResource.Add(jAuth);
                            token.Remove("Authentication");
                        }
                        token.Add("Resource", jResource);
                        // Uri is dropped, so a second run finds no Uri and skips the element.
                        token.Remove("Uri");
                    }
                }
            }

            return jsonObject.ToString();
        }

        /// <summary>
        /// Removes every ListViewInfo control from all screens and records each as "Name [Control]"
        /// in Changes. Every control is expected to have a ControlTypeName.
        /// </summary>
        private static void ControlCleanUp(JObject jsonObject)
        {
            JArray jsonScreens = jsonObject.SelectToken("Screens") as JArray;
            if (jsonScreens == null || jsonScreens.Count == 0) return;
            // Matches are collected first and removed afterwards, because removing items from a
            // JArray while enumerating it would break the loop.
            List<JToken> tokensForRemoval = new List<JToken>();

            foreach (JToken screen in jsonScreens)
            {
                JArray jsonControls = screen.SelectToken("Controls") as JArray;
                if (jsonControls == null || jsonControls.Count == 0) continue;

                foreach (JToken control in jsonControls)
                {
                    if (control[nameof(BackingControlModel.ControlTypeName)].ToString() == nameof(InfoType.ListViewInfo))
                    {
                        tokensForRemoval.Add(control);
                    }
                }
            }
            if (tokensForRemoval.Count == 0) return;

            foreach (JToken control in tokensForRemoval)
            {
                control.Remove();
                // A removed token keeps its own properties, so its Name can still be read for the
                // change log after removal.
                Changes.Add(control[nameof(ControlModel.Name)] + " [Control]");
            }
        }

        /// <summary>
        /// Removes AzureSqlListElementInfo and ObdenixIOTableElementInfo data sources, then clears
        /// control bindings and query extra sources that refer to them as "{Name}".
        /// </summary>
        private static void DataSourceCleanUp(JObject jsonObject)
        {
            // Data must exist; a missing or non-array Elements makes the method return without
            // changes.
            JArray jsonDataSources = jsonObject.SelectToken(nameof(PackageModel.Data))[nameof(DataProvider.Elements)] as JArray;
            if (jsonDataSources == null) return;

            // Materialized with ToList so the sources can be removed while the list is enumerated,
            // not the JArray.
            var tokensForRemoval = jsonDataSources.Cast<JObject>().Where(jObj => jObj[nameof(ListElementInfo.ElementTypeName)].ToString() == "AzureSqlListElementInfo" || jObj[nameof(ListElementInfo.ElementTypeName)].ToString() == "ObdenixIOTableElementInfo").ToList();
            if (tokensForRemoval.Count == 0) return;

            foreach (JObject token in tokensForRemoval)
            {
                token.Remove();
                Changes.Add(token[nameof(ListElementInfo.Name)] + " [DataSource]");

                // Controls are cleared using Source when it is a value, otherwise Text. For
                // example, with a removed source named Orders, a Text of "{Orders}.Count" becomes
                // an empty string.
                JArray jScreens = jsonObject.SelectToken(nameof(PackageModel.Screens)) as JArray;
                if (jScreens != null)
                {
                    foreach (var control in jScreens)
                    {
                        JArray jControls = control.SelectToken(nameof(ScreenModel.Controls)) as JArray;
                        if (jControls == null || jControls.Count == 0) continue;

                        foreach (var jControl in jControls)
                        {
                            JValue jBinding = jControl.SelectToken(nameof(ControlModel.Source)) as JValue;
                            if (jBinding == null) jBinding = jControl.SelectToken(nameof(ControlModel.Text)) as JValue;
                            if (jBinding?.Value<string>()?.Contains($"{{{token[nameof(ControlModel.Name)]}}}") == true)
                            {
                                jBinding.Value = string.Empty;
                            }
                        }
                    }
                }

                // Next, entries that mention "{Name}" are taken out of the ExtraSources of every
                // QueryListElementInfo; each such element must have an ExtraSources array.
                List<JToken> extraSourcesForRemoval = new List<JToken>();
                // PrimitiveVariableType aliases a namespace, so nameof yields just
                // "QueryListElementInfo"; the removed source is already gone from jsonDataSources
                // at this point.
                foreach (JToken dataSource in jsonDataSources.Where(ds => ds.Value<string>(nameof(ListElementInfo.ElementTypeName)) == nameof(DataSourceType.QueryListElementInfo)))
                {
                    foreach (var extraSource in dataSource.SelectToken(nameof(QueryListElementModel.ExtraSources)) as JArray)
                    {
                        if (extraSource.Value<string>().Contains($"{{{token[nameof(ControlModel.Name)]}}}"))
                        {
                            extraSourcesForRemoval.Add(extraSource);
                        }
                    }

                    // Removal happens after the inner loop for the same enumeration reason, and
                    // the list is cleared so it can be reused for the next query element.
                    extraSourcesForRemoval.ForEach(s => s.Remove());
                    extraSourcesForRemoval.Clear();
                }
            }
        }

        /// <summary>
        /// Converts the legacy RuleChangerData of text blocks and linear gauges into conditional
        /// formatting rules. Each rule set becomes a RuleModel: every condition becomes an AND item
        /// that compares the control's bound expression with the condition's value, and every
        /// action becomes a then-item. Screens must be present.
        /// </summary>
        private static string MoveOldRulesToConditionalFormattingStyle(JObject jsonObject)
        {
            foreach (var screenToken in jsonObject[nameof(PackageModel.Screens)])
            {
                // nameof(Controls) evaluates to the text "Controls", the key of each screen's
                // control array.
                JArray jsonControls = screenToken.SelectToken(nameof(Controls)) as JArray;
                if (jsonControls == null || jsonControls.Count == 0) continue;

                foreach (var controlToken in jsonControls)
                {
                    JValue jsonControlType = controlToken[nameof(BackingControlModel.ControlTypeName)] as JValue;
                    if (jsonControlType == null) continue;

                    if ((string)jsonControlType.Value == nameof(InfoType.TextBlockInfo) || (string)jsonControlType.Value == nameof(InfoType.LinearGaugeInfo))
                    {
                        JToken jsonRuleChangerData = controlToken[nameof(TextBlockModel.RuleChangerData)];
                        if (jsonRuleChangerData != null)
                        {
                            string targetProperty;
                            if ((string)jsonControlType.Value == nameof(InfoType.TextBlockInfo))
                            {
                                // The expression that the rules test is Text for a text block and
                                // Value for a linear gauge; that property must be present.
                                targetProperty = (string)(controlToken[nameof(TextBlockModel.Text)] as JValue).Value;
                            }
                            else
                            {
                                targetProperty = (string)(controlToken[nameof(LinearGaugeModel.Value)] as JValue).Value;
                            }

                            // Conversion happens only when that expression parses as a binding; if
                            // it doesn't, the rule data is still removed below and is not carried
                            // over.
                            if(DesignerBinding.Parse(targetProperty) != null)
                            {
                                ObdenixRuleChangerDataBlockCollection ruleChangerEntries = ObdenixRuleChangerDataBlockCollection.Parse((string)(jsonRuleChangerData as JValue).Value);
                                JToken jsonConditionalFormatting = controlToken[nameof(BackingControlModel.ConditionalFormatting)];

                                // New rules are appended after any rules the control already has
                                // in ConditionalFormatting; if it has none, the model starts
                                // empty.
                                ConditionalFormattingModel conditionalFormattingModel = null;
                                if (jsonConditionalFormatting != null)
                                {
                                    conditionalFormattingModel = ConditionalFormattingConverter.FromJsonRepresentation((string)(jsonConditionalFormatting as JValue).Value);
                                }
                                else
                                {
                                    conditionalFormattingModel = new();
                                }

                                foreach (var ruleChangerEntry in ruleChangerEntries)
                                {
                                    RuleModel ruleModel = new() { Title = ruleChangerEntry.RuleSetName };
                                    foreach (var condition in ruleChangerEntry.Rules)
                                    {
                                        // Every condition uses the same left value, the control's
                                        // binding text, so each condition compares the bound value
                                        // with the rule's constant.
                                        ContitionBlockItemModel andBlock = new()
                                        {
                                            LeftValue = new(targetProperty),
                                            Operator = condition.Operator,
                                            RightValue = new(condition.Value)
                                        };

                                        ruleModel.AndBlockConditionItems.Add(andBlock);
                                    }

                                    foreach (var action in ruleChangerEntry.Actions)
                                    {
                                        ThenBlockItemModel thenBlockItemModel = new()
                                        {
                                            Value = action.Value,
                                            PropertyName = action.PropertyName
                                        };

                                        ruleModel.ThenBlockItems.Add(thenBlockItemModel);
                                    }

                                    conditionalFormattingModel.Rules.Add(ruleModel);
                                }

                                // The merged model is written back as its JSON text representation
                                // and replaces any earlier value.
                                controlToken[nameof(BackingControlModel.ConditionalFormatting)] = ConditionalFormattingConverter.ToJsonRepresentation(conditionalFormattingModel);
                            }

                            // Parent is the RuleChangerData property, so the key itself is
                            // removed; this runs whether or not conversion happened, so a second
                            // run finds nothing to convert.
                            jsonRuleChangerData.Parent.Remove();
                        }
                    }
                }
            }

            return jsonObject.ToString();
        }

        /// <summary>
        /// Moves the flat OAuth fields of each element's Resource.Authentication into a nested
        /// ServerInformation object. Only authentications whose AuthenticationType is exactly
        /// "OAuth", compared case-sensitively, are changed. The old RefreshUri ends up as
        /// AccessTokenUriString.
        /// </summary>
        private static void MapOldOauthObjectStructure(JObject jsonObject)
        {
            JToken jsonData = jsonObject[nameof(PackageModel.Data)];
            if (jsonData == null) return;

            // When Data exists, Elements is expected to be present as well.
            foreach (JToken listElement in jsonData[nameof(DataProvider.Elements)])
            {
                JToken jsonResource = listElement[nameof(ListElementInfo.Resource)];
                if (jsonResource == null) continue;

                if (jsonResource["Authentication"] is JObject jsonAuth)
                {
                    JToken jsonAuthType = jsonAuth["AuthenticationType"];
                    if (jsonAuthType == null || !jsonAuthType.Value<string>().Equals("OAuth", StringComparison.InvariantCulture)) continue;

                    // Name, AuthUriString, InitUriString, UserName and Password default to an
                    // empty string when they are missing; the other fields are copied without a
                    // default.
                    var jsonServerInformation = new JObject
                    {
                        { nameof(WebAuthOAuthInfo.Name), jsonAuth[nameof(WebAuthOAuthInfo.Name)] ?? string.Empty },
                        { nameof(WebAuthOAuthInfo.Scope), jsonAuth[nameof(WebAuthOAuthInfo.Scope)] },
                        { nameof(WebAuthOAuthInfo.AuthUriString), jsonAuth[nameof(WebAuthOAuthInfo.AuthUriString)] ?? string.Empty },
                        { nameof(WebAuthOAuthInfo.AccessTokenUriString), jsonAuth[nameof(WebAuthOAuthInfo.RefreshUri)] ?? string.Empty },
                        { nameof(WebAuthOAuthInfo.InitUriString), jsonAuth[nameof(WebAuthOAuthInfo.InitUriString)] ?? string.Empty },
                        { nameof(WebAuthOAuthInfo.ClientId), jsonAuth[nameof(WebAuthOAuthInfo.ClientId)] },
                        { nameof(WebAuthOAuthInfo.ClientSecret), jsonAuth[nameof(WebAuthOAuthInfo.ClientSecret)] },
                        { nameof(WebAuthOAuthInfo.AccessType), jsonAuth[nameof(WebAuthOAuthInfo.AccessType)] },
                        { nameof(WebAuthOAuthInfo.GrantType), jsonAuth[nameof(WebAuthOAuthInfo.GrantType)] },
                        { nameof(WebAuthOAuthInfo.UserName), jsonAuth[nameof(WebAuthOAuthInfo.UserName)] ?? string.Empty },
                        { nameof(WebAuthOAuthInfo.Password), jsonAuth[nameof(WebAuthOAuthInfo.Password)] ?? string.Empty }
                    };

                    // An existing ServerInformation is kept and the freshly built one is
                    // discarded, but the flat fields below are removed in either case.
                    if(!jsonAuth.ContainsKey(nameof(WebAuthTokenInfo.ServerInformation)))
                    {
                        jsonAuth.Add(nameof(WebAuthTokenInfo.ServerInformation), jsonServerInformation);
                    }

                    jsonAuth.Remove(nameof(WebAuthOAuthInfo.Name));
                    jsonAuth.Remove(nameof(WebAuthOAuthInfo.Scope));
                    jsonAuth.Remove(nameof(WebAuthOAuthInfo.AuthUriString));
                    jsonAuth.Remove(nameof(WebAuthOAuthInfo.RefreshUri));
                    jsonAuth.Remove(nameof(WebAuthOAuthInfo.InitUriString));
                    jsonAuth.Remove(nameof(WebAuthOAuthInfo.ClientId));
                    jsonAuth.Remove(nameof(WebAuthOAuthInfo.ClientSecret));
                    jsonAuth.Remove(nameof(WebAuthOAuthInfo.AccessType));
                    jsonAuth.Remove(nameof(WebAuthOAuthInfo.GrantType));
                    jsonAuth.Remove(nameof(WebAuthOAuthInfo.UserName));
                    jsonAuth.Remove(nameof(WebAuthOAuthInfo.Password));
                }
            }
        }

        /// <summary>
        /// Adds the "Obdenix" prefix to the type names of Boolean, String and Number elements. If
        /// Data or Elements is missing, or Elements is not an array, the serialized input is
        /// returned unchanged.
        /// </summary>
        private static string UpdateObdenixPrimitiveVariables(JObject jObject)
        {
            if (jObject.SelectToken(nameof(PackageModel.Data))?[nameof(DataProvider.Elements)] is not JArray jsonDataSources) return jObject.ToString();

            foreach (var dataSource in jsonDataSources)
            {
                // Primitive variable type names gain the "Obdenix" prefix, e.g.
                // "StringElementInfo" becomes "ObdenixStringElementInfo".
                if (dataSource[nameof(ListElementInfo.ElementTypeName)].Value<string>() == nameof(PrimitiveVariableType.BooleanElementInfo) ||
                dataSource[nameof(ListElementInfo.ElementTypeName)].Value<string>() == nameof(PrimitiveVariableType.StringElementInfo) ||
                dataSource[nameof(ListElementInfo.ElementTypeName)].Value<string>() == nameof(PrimitiveVariableType.NumberElementInfo))
                {
                    // Names that already carry the prefix no longer match the three checks, so
                    // running this again does nothing.
                    dataSource[nameof(ListElementInfo.ElementTypeName)]
                        = "Obdenix" + dataSource[nameof(ListElementInfo.ElementTypeName)].Value<string>();
                }
            }

            return jObject.ToString();
        }

        /// <summary>
        /// Parses the text and sets IsEnabled to true on every element in Data.Elements.
        /// Value&lt;bool&gt; reads a missing IsEnabled as false, so afterwards every element has
        /// IsEnabled true.
        /// </summary>
        private static string UpdateEnabledValues(string json)
        {
            var jsonObject = JsonConvert.DeserializeObject(json) as JObject;
            var jsonElements = jsonObject["Data"]?["Elements"] as JArray;

            if(jsonElements != null)
            {
                foreach (JObject jsonElement in jsonElements)
                {
                    if(!jsonElement.Value<bool>(nameof(ListElementInfo.IsEnabled)))
                    {
                        // Removing and re-adding the property, rather than assigning it, moves
                        // IsEnabled to the end of the element object.
                        jsonElement.Remove(nameof(ListElementInfo.IsEnabled));
                        jsonElement.Add(nameof(ListElementInfo.IsEnabled), true);
                    }
                }
            }

            return jsonObject.ToString();
        }

        /// <summary>
        /// A plain text replacement that includes the surrounding quotes, so only the exact string
        /// "ListElementInfo" changes; names such as "JSonListElementInfo" or an already rewritten
        /// "ObdenixListElementInfo" are left alone. Any property or value spelled exactly that way
        /// anywhere in the JSON is renamed.
        /// </summary>
        private static string UpdateNativeObdenixData(string json)
        {
            return json.Replace("\"ListElementInfo\"", "\"ObdenixListElementInfo\"");
        }

        /// <summary>
        /// Moves the flat OAuth fields of each WebAuthOAuthInfo authentication into a new
        /// ServerInformation object, filling missing values with empty strings; authentications
        /// that already have ServerInformation are skipped. Data must be present.
        /// </summary>
        private static string UpdateOAuthServer(string json)
        {
            var jsonObject = JsonConvert.DeserializeObject(json) as JObject;
            var jsonElements = jsonObject["Data"][nameof(DataProvider.Elements)] as JArray;

            if (jsonElements != null)
            {
                foreach (var jsonElementToken in jsonElements)
                {
                    var jsonElement = jsonElementToken as JObject;
                    // A new object is created for every element, so each authentication gets its
                    // own ServerInformation.
                    var jsonServerInformation = new JObject();
                    var jsonAuthentication = jsonElement?.Value<JObject>(nameof(ListElementInfo.Resource))?.Value<JObject>(nameof(WebResourceInfo.Authentication));

                    // Any authentication that is present is expected to carry WebAuthTypeName; the
                    // comparison is case-sensitive against the text "WebAuthOAuthInfo".
                    if(jsonAuthentication != null && jsonAuthentication.Value<string>(nameof(WebResourceInfo.WebAuthTypeName)).Equals(nameof(WebAuthTypeInfo.WebAuthOAuthInfo), StringComparison.InvariantCulture) && !jsonAuthentication.ContainsKey(nameof(WebAuthTokenInfo.ServerInformation)))
                    { 
                        jsonServerInformation.Add(nameof(WebAuthOAuthInfo.Scope), jsonAuthentication.Value<string>(nameof(WebAuthOAuthInfo.Scope)) ?? string.Empty);
                        // The old keys AuthUri, RefreshUri and InitUri become AuthUriString,
                        // AccessTokenUriString and InitUriString in the new object.
                        jsonServerInformation.Add(nameof(WebAuthOAuthInfo.AuthUriString), jsonAuthentication.Value<string>(nameof(WebAuthOAuthInfo.AuthUri)) ?? string.Empty);
                        jsonServerInformation.Add(nameof(WebAuthOAuthInfo.AccessTokenUriString), jsonAuthentication.Value<string>(nameof(WebAuthOAuthInfo.RefreshUri)) ?? string.Empty);
                        jsonServerInformation.Add(nameof(WebAuthOAuthInfo.InitUriString), jsonAuthentication.Value<string>(nameof(WebAuthOAuthInfo.InitUri)) ?? string.Empty);
                        jsonServerInformation.Add(nameof(WebAuthOAuthInfo.ClientId), jsonAuthentication.Value<string>(nameof(WebAuthOAuthInfo.ClientId)) ?? string.Empty);
                        jsonServerInformation.Add(nameof(WebAuthOAuthInfo.ClientSecret), jsonAuthentication.Value<string>(nameof(WebAuthOAuthInfo.ClientSecret)) ?? string.Empty);
                        jsonServerInformation.Add(nameof(WebAuthOAuthInfo.AccessType), jsonAuthentication.Value<string>(nameof(WebAuthOAuthInfo.AccessType)) ?? string.Empty);
                        jsonServerInformation.Add(nameof(WebAuthOAuthInfo.GrantType), jsonAuthentication.Value<string>(nameof(WebAuthOAuthInfo.GrantType)) ?? string.Empty);
                        jsonServerInformation.Add(nameof(WebAuthOAuthInfo.UserName), jsonAuthentication.Value<string>(nameof(WebAuthOAuthInfo.UserName)) ?? string.Empty);
                        jsonServerInformation.Add(nameof(WebAuthOAuthInfo.Password), jsonAuthentication.Value<string>(nameof(WebAuthOAuthInfo.Password)) ?? string.Empty);
                        jsonServerInformation.Add(nameof(WebAuthOAuthInfo.Name), jsonAuthentication.Value<string>(nameof(WebAuthOAuthInfo.Name)) ?? string.Empty);

                        jsonAuthentication.Remove(nameof(WebAuthOAuthInfo.Scope));
                        jsonAuthentication.Remove(nameof(WebAuthOAuthInfo.AuthUri));
                        jsonAuthentication.Remove(nameof(WebAuthOAuthInfo.RefreshUri));
                        jsonAuthentication.Remove(nameof(WebAuthOAuthInfo.InitUri));
                        jsonAuthentication.Remove(nameof(WebAuthOAuthInfo.ClientId));
                        jsonAuthentication.Remove(nameof(WebAuthOAuthInfo.ClientSecret));
                        jsonAuthentication.Remove(nameof(WebAuthOAuthInfo.AccessType));
                        jsonAuthentication.Remove(nameof(WebAuthOAuthInfo.GrantType));
                        jsonAuthentication.Remove(nameof(WebAuthOAuthInfo.Email));
                        jsonAuthentication.Remove(nameof(WebAuthOAuthInfo.Password));
                        jsonAuthentication.Remove(nameof(WebAuthOAuthInfo.Name));

                        jsonAuthentication.Add(nameof(WebAuthTokenInfo.ServerInformation), jsonServerInformation);
                    }
                }
            }

            return jsonObject.ToString();
        }

        /// <summary>
        /// Case-insensitive, and the unescaped "." matches any character, so
        /// "Http.CreateCookieContaier(" becomes "http.createcookiecontainer("; the replacement is
        /// always lowercase whatever the original casing.
        /// </summary>
        private static string UpdateCookieContainerTypo(string json)
        {
            return Regex.Replace(json, @"http.createcookiecontaier", "http.createcookiecontainer", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Calls UpdateResourceValueKey with "Url" and "UrlPath" on every UrlResourceInfo resource
        /// it finds in three places: data element resources, the top-level Resources array, and
        /// control resources. A null input returns null, and otherwise Data must be present.
        /// </summary>
        private static string UpdateUrlResourceValueKeys(string json)
        {
            if (json == null)
            {
                return null;
            }

            var jsonObject = JsonConvert.DeserializeObject(json) as JObject;

            var jsonElements = jsonObject["Data"]["Elements"] as JArray;
            if (jsonElements != null)
            {
                foreach (var jsonElementToken in jsonElements)
                {
                    var jsonElement = jsonElementToken as JObject;
                    var jsonResource = jsonElement?.Value<JObject>("Resource");

                    if (jsonResource != null && jsonResource.Value<string>("ResourceTypeName").Equals("UrlResourceInfo", StringComparison.InvariantCulture))
                    {
                        UpdateResourceValueKey(jsonResource, "Url", "UrlPath");
                    }
                }
            }

            var jsonResources = jsonObject["Resources"] as JArray;
            if (jsonResources != null)
            {
                foreach (var jsonResourceSection in jsonResources)
                {
                    // Each Resources entry is expected to be an object that has a
                    // ResourceTypeName.
                    if (((JObject)jsonResourceSection).Value<string>("ResourceTypeName").Equals("UrlResourceInfo", StringComparison.InvariantCulture))
                    {
                        UpdateResourceValueKey((JObject)jsonResourceSection, "Url", "UrlPath");
                    }
                }
            }

            var jsonScreens = jsonObject["Screens"] as JArray;
            if (jsonScreens != null)
            {
                foreach (var jsonScreenToken in jsonScreens)
                {
                    var jsonControls = ((JObject)jsonScreenToken)["Controls"] as JArray;
                    if (jsonControls != null)
                    {
                        foreach (JObject jsonControl in jsonControls)
                        {
                            var jsonResource = jsonControl["Resource"] as JObject;

                            if (jsonResource != null && jsonResource.Value<string>("ResourceTypeName").Equals("UrlResourceInfo", StringComparison.InvariantCulture))
                            {
                                UpdateResourceValueKey(jsonResource, "Url", "UrlPath");
                            }
                            else
                            {
                                // A control's template controls are checked only when the control
                                // itself holds no URL resource.
                                var template = jsonControl["Template"]?["Controls"] as JArray;
                                if (template != null)
                                {
                                    foreach (JObject templateControl in template)
                                    {
                                        var templateResource = templateControl["Resource"] as JObject;
                                        if (templateResource != null && templateResource.Value<string>("ResourceTypeName").Equals("UrlResourceInfo", StringComparison.InvariantCulture))
                                        {
                                            UpdateResourceValueKey(templateResource, "Url", "UrlPath");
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
        /// Changes the then-items of rectangle conditional formatting that target "BorderThickness"
        /// so they target "StrokeThickness" instead, and writes the formatting back. Screens must
        /// be present.
        /// </summary>
        private static string ReplaceRectangleBorderThicknessPropertyForConditionalFormatting(JObject jsonObject)
        {
            foreach (var screenToken in jsonObject[nameof(PackageModel.Screens)])
            {
                JArray jsonControls = screenToken.SelectToken(nameof(Controls)) as JArray;
                if (jsonControls == null || jsonControls.Count == 0) continue;

                foreach (var controlToken in jsonControls)
                {
                    JValue jsonControlType = controlToken[nameof(BackingControlModel.ControlTypeName)] as JValue;
                    if (jsonControlType == null) continue;

                    if ((string)jsonControlType.Value == nameof(InfoType.RectangleInfo))
                    {
                        if (controlToken[nameof(BackingControlModel.ConditionalFormatting)] is { } token)
                        {
                            ConditionalFormattingModel formatting = ConditionalFormattingConverter.FromJsonRepresentation((string)(token as JValue)?.Value);

                            // Flattens all then-items across all rules and keeps the ones aimed at
                            // BorderThickness; the result is null when the stored formatting could
                            // not be read.
                            var userDefinedFormatting = formatting != null ? (from rule in formatting.Rules from thenBlockItem in rule.ThenBlockItems where thenBlockItem.PropertyName == "BorderThickness" select thenBlockItem).ToList() : null;

                            // The formatting is rewritten only when something was renamed, so
                            // controls with no matching items keep their stored text exactly as it
                            // was.
                            if (userDefinedFormatting?.Count > 0)
                            {
                                foreach (var style in userDefinedFormatting)
                                {
                                    style.PropertyName = "StrokeThickness";
                                }
                                controlToken[nameof(BackingControlModel.ConditionalFormatting)]
                                    = ConditionalFormattingConverter.ToJsonRepresentation(formatting);
                            }
                        }
                    }
                }
            }

            return jsonObject.ToString();
        }
    }
}
