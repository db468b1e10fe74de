/*
 * Migration steps that bring a loaded package up to the current format, either by rewriting its
 * JSON or by changing its deserialized PackageInfo model. The string-based steps parse the JSON,
 * walk "Data"/"Elements", "Screens"/"Controls" or "Resources", edit the matching tokens in place
 * and return the re-serialized text. Two steps instead take an already parsed JObject, and
 * UpdateODataDataSource also writes new entries into a separate connections object. The regex and
 * plain-replace steps edit the raw text without parsing it, and the void methods change typed
 * chart, gauge, combo box and function script objects directly. No method keeps any state between
 * calls.
 */
using MoonSharp.Interpreter;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.Controls;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.ExtensionKit.Hosting.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Obdenix.Designer.DataModels.Data.PBEdge;
using Obdenix.Designer.Core;
using TimelineGridInputType = Obdenix.Designer.DataModels.TimelineType;

namespace Obdenix.Designer.ExitPoints
{
    /// <summary>
    /// Static class to perform format revisions to the package information after a package has been loaded.
    /// </summary>
    public static partial class PackageLoadingExitPoints
    {
        /// <summary>
        /// Converts edge list elements from the older "Devices" object, which maps a name to a
        /// device, into a "DevicesMapping" collection of name/device pairs. It also gives every
        /// such element, and each device it converts, an edge type of 1 when that member is
        /// missing.
        /// </summary>
        private static string AddedEdgeAdc(string json)
        {
            var rootJsonObject = GetJObject(json);

            // Walks the properties of "Data" and acts only on the one named "Elements", so "Data"
            // must be a JSON object whose children can be cast to JProperty.
            foreach (JProperty token in rootJsonObject["Data"])
            {
                if(token.Name.Equals("Elements"))
                {
                    if (token.Value is JArray jArray)
                    {
                        foreach (var item in jArray.Children())
                        {
                            // Elements of any other type are left exactly as they were.
                            if (item[LoadingConstants.ElementTypeNameJTokenName].Value<string>().Equals(LoadingConstants.EDGELISTELEMENTINFO))
                            {
                                if (item is JObject jObject)
                                {
                                    // Conversion runs only when "DevicesMapping" is absent and
                                    // "Devices" is present, so an element that was already
                                    // converted is not converted a second time.
                                    if (!jObject.ContainsKey("DevicesMapping") && jObject.ContainsKey("Devices"))
                                    {
                                        ObdenixEdgeMappingInfoObjectCollection deviceMapping = new();
                                        // Each property of "Devices" is one entry; its name
                                        // becomes the key of the new mapping entry.
                                        foreach (JProperty pbedge in jObject["Devices"])
                                        {
                                            string key = pbedge.Name;
                                            // Entries whose value isn't a JSON object get no
                                            // mapping entry, and the removal of "Devices" below
                                            // means they are not kept in any form.
                                            if (pbedge.Value is JObject device)
                                            {
                                                // The edge type is added before deserializing so
                                                // each ObdenixEdgeDevice is built with that value
                                                // instead of the model default.
                                                if (!device.ContainsKey(LoadingConstants.EDGE_TYPE_MEMBER_NAME))
                                                {
                                                    device.Add(LoadingConstants.EDGE_TYPE_MEMBER_NAME, 1); // adc
                                                }
                                                // The edited JSON is turned back into text and
                                                // deserialized, so the device model is built with
                                                // the edge type that was just added.
                                                var edgeDevice = JsonHelper.DeserializeModel<ObdenixEdgeDevice>(device.ToString());
                                                deviceMapping.Add(new ObdenixEdgeMappingInfoObject(key, edgeDevice));
                                            }
                                        }
                                        // The old "Devices" member is dropped and the serialized
                                        // collection takes its place, leaving only the new
                                        // representation in the element.
                                        jObject.Remove("Devices");
                                        jObject.Add("DevicesMapping", JToken.FromObject(deviceMapping));

                                    }
                                    // This check is separate from the conversion above, so
                                    // elements that already had "DevicesMapping" still get an edge
                                    // type when they lack one.
                                    if(!jObject.ContainsKey(LoadingConstants.EDGE_TYPE_MEMBER_NAME))
                                    {
                                        jObject.Add(LoadingConstants.EDGE_TYPE_MEMBER_NAME, 1);
                                    }
                                    
                                }
                            }
                        }
                    }
                }
            }
            return rootJsonObject.ToString();
        }

        /// <summary>
        /// Change update logic for Tile Texts.
        /// The background color property will now be used to set the background color of the containing Tile.
        /// Previously the background was used for the background AND the foreground color of the Tile text.
        /// The foreground color will be set by the new template's background property.
        /// </summary>
        private static string UpdateTileBackground(string json)
        {
            // Only "TileInfo" controls are changed. Each one needs a "Template" object, because
            // the template's "Background" is read before anything is compared.
            var rootJsonObject = GetJObject(json);

            foreach (var item in rootJsonObject["Screens"])
            {
                foreach (JToken control in item["Controls"])
                {
                    if (control["ControlTypeName"].Value<string>().Equals("TileInfo"))
                    {
                        // get the background color of the tile
                        string background = control.Value<string>("Background");
                        string backgroundTemplate = control["Template"].Value<string>("Background");
                        // The comparison is an exact string match against the "#AARRGGBB" text of
                        // the transparent color. Example: a template background equal to that text
                        // and a tile background of "#FF336699" give the template "#FF336699". Any
                        // other template background, say "#FF00FF00", is instead copied into the
                        // control's own "Background".
                        if (backgroundTemplate.Equals(Brushes.Transparent.Color.ToString()))
                        {
                            control["Template"]["Background"] = background;
                        }
                        else
                        {
                            control["Background"] = backgroundTemplate;
                        }
                    }
                }
            }
            return rootJsonObject.ToString();
        }

        /// <summary>
        /// Every "QRCodeInfo" control on every screen is overwritten with fixed colors, whatever
        /// colors it had before.
        /// </summary>
        private static string SetQRCodeBlackAndWhite(string json)
        {
            var rootJsonObject = GetJObject(json);

            foreach (var item in rootJsonObject["Screens"])
            {
                foreach (JToken control in item["Controls"])
                {
                    if (control["ControlTypeName"].Value<string>().Equals("QRCodeInfo"))
                    {
                        // Background must be white and QR-Code color must be black
                        control["Background"] = "#FFFFFFFF";
                        // Both values are opaque ARGB strings: alpha FF, then the color channels.
                        control["Color"] = "#FF000000";
                    }
                }
            }
            return rootJsonObject.ToString();
        }

        /// <summary>
        /// Gives file resources explicit read and write permissions. Both are set to true when
        /// missing, and any value already present is kept.
        /// </summary>
        private static string AddPermissionnsToResources(string json)
        {
            var rootJsonObject = GetJObject(json);

            // Every entry of "Resources" is cast to JObject, so the array is expected to hold
            // objects only.
            foreach (JObject resourcesItem in rootJsonObject["Resources"])
            {
                // The type name must be a JValue whose boxed value equals the string
                // "FileResourceInfo"; other resource types are skipped.
                if (resourcesItem["ResourceTypeName"] != null && resourcesItem["ResourceTypeName"] is JValue v && v.Value.Equals("FileResourceInfo"))
                {
                    if (resourcesItem["CanRead"] == null)
                    {
                        resourcesItem.Add("CanRead", true);
                    }
                    if (resourcesItem["CanWrite"] == null)
                    {
                        resourcesItem.Add("CanWrite", true);
                    }
                }
            }
            return rootJsonObject.ToString();
        }

        /// <summary>
        /// Replaces the separate uppercase and lowercase dataflow steps with a single case-change
        /// step that carries the case as a property. Other step types are left alone.
        /// </summary>
        private static string CombineUpperAndLowerCaseDataflowStepIntoOne(string json)
        {
            // Null or empty input is returned unchanged without being parsed.
            if (string.IsNullOrEmpty(json))
            {
                return json;
            }
            var rootJsonObject = JsonConvert.DeserializeObject(json) as JObject;

            // update all dataflows                
            foreach (var elementItem in rootJsonObject["Data"]["Elements"])
            {
                var dataflowSteps = elementItem["AppliedSteps"];
                if (dataflowSteps != null)
                {
                    // The count is read once. Each replacement swaps a step in place at the same
                    // index, so the array length and the indexes stay valid during the loop.
                    int stepCount = dataflowSteps.Count();
                    for (int i = 0; i < stepCount; i++)
                    {
                        var step = dataflowSteps[i];
                        // A null type name is turned into an empty string, so it matches neither
                        // case-change type.
                        string stepTypeName = step["AppliedStepTypeName"].Value<string>() ?? string.Empty;
                        bool isUppercase = stepTypeName == "QueryListElementAppliedStepUppercaseInfo";
                        bool isLowercase = stepTypeName == "QueryListElementAppliedStepLowercaseInfo";

                        if (isLowercase || isUppercase)
                        {
                            // found a lowercase or uppercase modification step
                            var caseChangeStep = new QueryListElementAppliedStepCaseChangeInfo
                            {
                                ColumnName = step["ColumnName"].ToString(),
                                CaseType = isLowercase ? TextCaseTypes.Lowercase : isUppercase ? TextCaseTypes.Uppercase : TextCaseTypes.Lowercase
                            };
                            // Only "ColumnName" from the old step is carried over; the new object
                            // is serialized from the model, so any other member of the old step is
                            // not copied.
                            var caseChangeStepJson = JObject.FromObject(caseChangeStep);
                            // Replace swaps the token inside its parent array at the same
                            // position, which keeps the order of the steps.
                            step.Replace(caseChangeStepJson);
                        }
                    }
                }
            }
            return rootJsonObject.ToString();
        }


        /// <summary>
        /// Merges the three older row-range step types (top, last and index range) into one
        /// TakeRowRange step, with a direction that says which kind it is. Null or empty input is
        /// returned unchanged.
        /// </summary>
        private static string CombineAllRangeStepsIntoOne(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return json;
            }
            var rootJsonObject = JsonConvert.DeserializeObject(json) as JObject;

            // update all dataflows                
            foreach (var elementItem in rootJsonObject["Data"]["Elements"])
            {
                var dataflowSteps = elementItem["AppliedSteps"];
                if (dataflowSteps != null)
                {
                    // The count is taken once, and the in-place Replace calls keep the array
                    // length the same, so the indexes stay valid.
                    int stepCount = dataflowSteps.Count();
                    for (int i = 0; i < stepCount; i++)
                    {
                        var step = dataflowSteps[i];
                        string stepTypeName = step["AppliedStepTypeName"].Value<string>() ?? string.Empty;

                        // Type names that match none of the cases fall through the switch, and
                        // those steps stay unchanged.
                        switch (stepTypeName)
                        {
                            // Example: {"Top": 10} becomes a step with direction Top and RowCount
                            // 10.
                            case "QueryListElementAppliedStepTakeTopInfo":
                                var topStep = new QueryListElementAppliedStepTakeRowRangeInfo
                                {
                                    Range = DataflowRangeDirection.Top,
                                    RowCount = (int)step["Top"]
                                };
                                var topStepJson = JObject.FromObject(topStep);
                                step.Replace(topStepJson);
                                break;

                            // Example: {"Last": 4} becomes direction Last with RowCount 4.
                            case "QueryListElementAppliedStepTakeLastInfo":
                                // found a last step, which must be updated
                                var lastStep = new QueryListElementAppliedStepTakeRowRangeInfo
                                {
                                    Range = DataflowRangeDirection.Last,
                                    RowCount = (int)step["Last"]
                                };
                                var lastStepJson = JObject.FromObject(lastStep);
                                step.Replace(lastStepJson);
                                break;

                            // Example: {"Index": 5, "Count": 3} becomes direction Range with
                            // StartingIndex 5 and RowCount 3.
                            case "QueryListElementAppliedStepTakeRangeInfo":
                                // found a range step, which must be updated
                                var rangeStep = new QueryListElementAppliedStepTakeRowRangeInfo
                                {
                                    Range = DataflowRangeDirection.Range,
                                    StartingIndex = (int)step["Index"],
                                    RowCount = (int)step["Count"]
                                };
                                var rangeStepJson = JObject.FromObject(rangeStep);
                                step.Replace(rangeStepJson);
                                break;
                        }
                    }
                }
            }
            return rootJsonObject.ToString();
        }

        /// <summary>
        /// Works on the raw package text, so a matching call anywhere in it is replaced, including
        /// inside embedded script source. Matching ignores case. The dot and the parentheses are
        /// escaped, so only the literal call text matches: for example
        /// "HTTP.CreateCookieContainer()" becomes "nil".
        /// </summary>
        private static string RemoveCookieContainer(string json)
        {
            // CookieContainer is no longer supported
            return Regex.Replace(json, @"http\.createcookiecontainer\(\)", "nil", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Renames the threshold bar and column series types to the plain bar and column series
        /// with an ordinal text replace. Only the exact spacing shown, a single space after the
        /// colon, is matched; text laid out any other way is left as it is.
        /// </summary>
        private static string SwitchChartSeries(string json)
        {
            // SfChartThresholdBarSeriesInfo -> SfChartBarSeriesInfo
            json = json.Replace(@"""SeriesTypeName"": ""SfChartThresholdBarSeriesInfo""", @"""SeriesTypeName"": ""SfChartBarSeriesInfo""");
            // SfChartThresholdColumnSeriesInfo -> SfChartColumnSeriesInfo
            json = json.Replace(@"""SeriesTypeName"": ""SfChartThresholdColumnSeriesInfo""", @"""SeriesTypeName"": ""SfChartColumnSeriesInfo""");
            // Series of any other type are never touched by either replacement.
            return json;
        }

        // The SfChart line series interior/stroke color for a series (used for the line chart) can now have only one color instead of the collection of custom colors. 
        // All other chart series still use a collection of custom colors. A conversion from previous color collections needs to be done for the
        // SfChartLineSeriesInfo and the SfChartSplineSeriesInfo
        private static string UpdateChartLineSeries(JObject jsonObject)
        {


            // Screens without a "Controls" array, or with an empty one, are skipped by the pattern
            // check below.
            foreach (JToken screen in jsonObject["Screens"])
            {
                if (screen.SelectToken("Controls") is JArray controls && controls.Count > 0)
                {
                    foreach (var controlObject in controls)
                    {

                        var controlTypeName = controlObject["ControlTypeName"] as JValue;
                        if (controlTypeName != null && (string)controlTypeName.Value == "SfChartInfo")
                        {
                            var seriesObject = (controlObject).SelectToken("Series") as JArray;
                            if (seriesObject != null && seriesObject.Count > 0)
                            {
                                foreach (JObject seriesItem in seriesObject)
                                {
                                    var seriesTypeName = seriesItem["SeriesTypeName"] as JValue;
                                    if (seriesTypeName != null)
                                    {
                                        string valueOfSeriesTypeName = (string)seriesTypeName.Value;
                                        if (valueOfSeriesTypeName == "SfChartLineSeriesInfo" || valueOfSeriesTypeName == "SfChartSplineSeriesInfo")
                                        {
                                            // The conversion runs only when "Interior" is not set
                                            // yet, so a series that already has a single color
                                            // keeps it.
                                            if (seriesItem["Interior"] == null)
                                            {
                                                // The null-conditional gives null when
                                                // "CustomColors" is missing, and the whitespace
                                                // check then skips the series.
                                                string customColorCollectionAsString = seriesItem["CustomColors"]?.Value<string>();
                                                if (customColorCollectionAsString.IsNotNullOrWhiteSpace())
                                                {
                                                    // The first parsed color becomes both the fill and
                                                    // the stroke. Example: a collection that yields red,
                                                    // green, blue makes Interior and Stroke both red,
                                                    // and the remaining colors are not used.
                                                    var colorMap = SfChartHelper.ParseAndConvertCustomColorsToColorStringMap(customColorCollectionAsString);
                                                    if (colorMap != null && colorMap.Count > 0)
                                                    {
                                                        seriesItem["Interior"] = colorMap[0];
                                                        seriesItem["Stroke"] = colorMap[0];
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
            }



            return jsonObject.ToString();
        }

        /// <summary>
        /// Converts OData list elements that carry their own Uri and Authentication into elements
        /// that point to a shared URL connection. The connection is added to the given connections
        /// object, and each element gets a resource, restructured metadata and a ready-made query
        /// URL.
        /// </summary>
        private static string UpdateODataDataSource(JObject jsonObject, JObject connectionsObject)
        {
            // The null-conditional handles a missing "Data", and the "as" cast gives null when
            // "Elements" is missing or isn't an array; in both cases nothing is changed.
            var elements = jsonObject["Data"]?["Elements"] as JArray;
            if (elements != null)
            {
                foreach (JObject item in elements)
                {
                    var elementType = item.Value<string>("ElementTypeName");
                    if (LoadingConstants.ODATALISTELEMENTINFO == elementType)
                    {
                        var connectionId = item.Value<string>("ConnectionId");

                        // Elements that already have a "ConnectionId", or that have no "Uri", are
                        // left unchanged.
                        if (connectionId == null)
                        {
                            var itemUri = item.Value<string>("Uri");

                            if (itemUri != null)
                            {
                                var auth = item.Value<JObject>("Authentication");
                                var name = item.Value<string>("Name");

                                var previousAuthentication = auth != null ? JsonHelper.DeserializeModel<WebAuthInfo>(auth.ToString()) : null;
                                var previousUri = new Uri(itemUri);


                                var host = previousUri.GetLeftPart(UriPartial.Authority);
                                var path = previousUri.PathAndQuery;

                                // The connection id is derived from the element's Name. The
                                // connection's display name comes from the DisplayNameAttribute on
                                // UrlResourceConnectionInfo, or from "-" when that attribute is
                                // absent.
                                var uniqueIdFromString = ConnectionManagerHelper.CreateUniqueIdFromString(name);

                                var connectionInfo = new UrlResourceConnectionInfo
                                {
                                    Name = ConnectionManagerHelper.CreateNameFromString((typeof(UrlResourceConnectionInfo).GetCustomAttributes(typeof(DisplayNameAttribute), true).FirstOrDefault() as DisplayNameAttribute)?.DisplayName ?? "-"),
                                    Id = uniqueIdFromString,
                                    Host = host,
                                    Authentication = previousAuthentication
                                };

                                var newAuthentication = JObject.FromObject(connectionInfo);
                                // JObject.Add throws when the key already exists, so two elements
                                // whose names produce the same id cannot both be added here.
                                connectionsObject.Add(connectionInfo.Id, newAuthentication);

                                // The resource keeps only the path and query of the old address.
                                // The host now lives in the connection that the resource
                                // references by id.
                                var urlResourceInfo = new UrlResourceInfo
                                {
                                    ID = "",
                                    UrlPath = path,
                                    ConnectionId = uniqueIdFromString
                                };

                                item.Add("Resource", JObject.FromObject(urlResourceInfo));


                                // The old metadata is expected to hold "EntitySets" and
                                // "EntityTypes" arrays; both are enumerated below without a null
                                // check.
                                var metadata = item.Value<JObject>("Metadata");

                                var entitySets = metadata.Value<JArray>("EntitySets");
                                var entityTypes = metadata.Value<JArray>("EntityTypes");

                                var entitySet = item.Value<string>("EntitySet");
                                var properties = item.Value<JArray>("Columns");
                                var filterString = item.Value<string>("FilterString");
                                var maxItems = item.Value<string>("MaxItems");

                                var entitySetItems = new JArray();

                                // Each entity set becomes an object holding its name and the
                                // properties of every entity type whose Name equals the set's
                                // EntityTypeName.
                                foreach (JObject itemEntitySet in entitySets)
                                {
                                    var itemName = itemEntitySet["Name"].ToString();

                                    var entityPropertyContainer = new JArray();

                                    foreach (JObject itemEntityType in entityTypes)
                                    {
                                        if (itemEntityType["Name"].ToString().Equals(itemEntitySet["EntityTypeName"].ToString()))
                                        {
                                            foreach (JObject property in (JArray)itemEntityType["Properties"])
                                            {
                                                entityPropertyContainer.Add(property);
                                            }

                                        }
                                    }

                                    var jObject = new JObject(new JProperty("Name", itemName), new JProperty("EntityProperties", entityPropertyContainer));
                                    entitySetItems.Add(jObject);

                                    // The set whose name equals the element's saved "EntitySet" is
                                    // also stored as "SelectedEntitySet". If no name matches, that
                                    // member is not added.
                                    if (itemName == entitySet)
                                    {
                                        item.Add("SelectedEntitySet", jObject);
                                    }
                                }
                                item.Add("EntitySets", entitySetItems);

                                var propertyItems = new JArray();
                                var selectedProperties = new StringBuilder();
                                // Every old column becomes a Name/Type pair, and its name is
                                // collected into the comma-separated $select list.
                                foreach (JObject itemProperty in properties)
                                {
                                    var itemName = itemProperty["Name"].ToString();
                                    var itemType = itemProperty["DataType"].ToString();

                                    selectedProperties.Append(itemName).Append(",");

                                    var jObject = new JObject(new JProperty("Name", itemName), new JProperty("Type", itemType));
                                    propertyItems.Add(jObject);
                                }
                                item.Add("SelectedProperties", propertyItems);


                                var queryUrlBuilder = new StringBuilder();
                                queryUrlBuilder.Append((host + path).Trim().TrimEnd('/')).Append("/").Append(entitySet).Append("?");
                                queryUrlBuilder.Append("$select=").Append(selectedProperties.ToString().TrimEnd(','));

                                if (filterString.IsNotNullOrEmpty())
                                {
                                    queryUrlBuilder.Append("&$filter=").Append(filterString);
                                }

                                // A missing, non-numeric, zero or negative MaxItems adds no $top
                                // option.
                                if (int.TryParse(maxItems, out int maxItemsInt) && maxItemsInt > 0)
                                {
                                    queryUrlBuilder.Append("&$top=").Append(maxItemsInt);
                                }

                                // EscapeUriString percent-encodes characters such as spaces ("Id
                                // gt 5" becomes "Id%20gt%205") and leaves the URL delimiters ?, &,
                                // = and / as they are.
                                var encodedUrl = Uri.EscapeUriString(queryUrlBuilder.ToString());

                                item.Add("ODataQueryUrl", encodedUrl);

                                // The old members are removed only after everything has been read
                                // from them, so the element keeps only the new representation.
                                item.Remove("Authentication");
                                item.Remove("Uri");
                                item.Remove("Metadata");
                                item.Remove("EntitySet");
                                item.Remove("EntityType");

                            }
                        }
                    }
                }
            }
            return jsonObject.ToString();
        }

        /// <summary>
        /// Brings timeline grid controls up to date: their source is joined with the duration
        /// column, and a missing input type or border radius gets a default.
        /// </summary>
        private static string UpdateTimeLineGrid(JObject jsonObject)
        {
            var screens = jsonObject["Screens"];

            foreach (var item in screens)
            {
                foreach (JToken control in item["Controls"])
                {
                    if (control["ControlTypeName"].Value<string>().Equals("TimelineGridInfo"))
                    {
                        // update existing source that contains "Table.Column" to only this value
                        if (control["Source"] != null && control["ColumnNameDuration"] != null)
                        {
                            var source = control["Source"].Value<string>();
                            // A source that already contains a dot is taken as combined and left
                            // unchanged. Example: Source "{Tasks}" with ColumnNameDuration
                            // "{Duration}" becomes "{Tasks.Duration}".
                            if (!source.Contains("."))
                            {
                                source = source.Replace("{", string.Empty).Replace("}", string.Empty);
                                var column = control["ColumnNameDuration"].Value<string>().Replace("{", string.Empty).Replace("}", string.Empty);

                                // The doubled braces in the interpolated string produce literal
                                // braces around "source.column".
                                control["Source"] = $"{{{source}.{column}}}";
                            }
                        }

                        var inputType = control["InputType"];
                        if (inputType == null)
                        {
                            // The enum member name is stored as a string, so a missing input type
                            // becomes "Duration".
                            control["InputType"] = nameof(TimelineGridInputType.Duration);
                        }

                        var borderRadius = control["BorderRadius"];
                        if (borderRadius == null)
                        {
                            // A missing border radius is set to 0, and an existing value is kept.
                            control["BorderRadius"] = 0;
                        }
                    }
                }
            }
            return jsonObject.ToString();
        }

        /// <summary>
        /// Moves the series-wide threshold line settings, brush and thickness, into each threshold
        /// value and then turns the series-level line off. Only series that support threshold
        /// values and have ShowThresholdLine set are changed.
        /// </summary>
        private static void UpdateThresholdValues(PackageInfo package)
        {
            foreach (var screen in package.Screens)
            {
                foreach (var chart in screen.Controls.OfType<SfChartInfo>())
                {
                    foreach (var series in chart.Series.OfType<ISfChartSeriesThresholdValuesSupport>())
                    {
                        if (series.ShowThresholdLine)
                        {
                            if (series.ThresholdValues.IsNotNullOrWhiteSpace())
                            {
                                // A brush string that can't be converted, or threshold text that
                                // can't be parsed, stops this block. The threshold values are then
                                // left unchanged.
                                try
                                {
                                    SolidColorBrush color = new SolidColorBrush((Color)ColorConverter.ConvertFromString(series.ThresholdLineBrush));
                                    var thresholdValues = ThresholdValueDefinitionCollection.FromStringRepresentation(series.ThresholdValues);
                                    foreach (var thresholdValue in thresholdValues)
                                    {
                                        thresholdValue.ShowLine = true;
                                        thresholdValue.LineBrush = color;
                                        // A missing line thickness falls back to 1.
                                        thresholdValue.LineThickness = series.ThresholdLineThickness.GetValueOrDefault(1);
                                    }
                                    series.ThresholdValues = thresholdValues.ToStringRepresentation();
                                }
                                catch
                                {

                                }
                            }
                            // This runs even when the threshold values are empty or could not be
                            // converted, so the series-level line is turned off in every case.
                            series.ShowThresholdLine = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every chart series that supports rounded corners is set to no rounded corners, whatever
        /// its previous setting was.
        /// </summary>
        private static void UpdateCornerRadius(PackageInfo package)
        {
            foreach (var screen in package.Screens)
            {
                foreach (var chart in screen.Controls.OfType<SfChartInfo>())
                {
                    foreach(var series in chart.Series.OfType<ISfChartSeriesCornerRadiusSupport>())
                    {
                        series.RoundedCornersPosition = SfChartSeriesInfoRoundedCornersPositions.None;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces category primary axes with a date-time category clone of themselves.
        /// </summary>
        private static void UpdatePrimaryAxes(PackageInfo package)
        {
            foreach (var screen in package.Screens)
            {
                foreach (var chart in screen.Controls.OfType<SfChartInfo>())
                {
                    // Axes that are already date-time category axes are skipped. Axes of other
                    // types, and a null axis, don't match the pattern below and are left
                    // unchanged.
                    if(!(chart.PrimaryAxis is SfChartDateTimeCategoryAxisInfo))
                    {
                        if ((chart.PrimaryAxis as SfChartCategoryAxisInfo) is SfChartCategoryAxisInfo categoryAxis)
                        {
                            chart.PrimaryAxis = categoryAxis.CloneToDateTimeCategoryAxis();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renames the built-in shutdown and restart scripts from the "obdenix." prefix to
        /// "system.". Scripts the user can see keep their names.
        /// </summary>
        private static void UpdateObdenixLuaFunctions(PackageInfo packageInfo)
        {
            foreach (var functionScript in packageInfo.FunctionScripts)
            {
                if (!functionScript.IsUserVisible)
                {
                    // The comparison ignores case. Example: "Obdenix.Shutdown" becomes
                    // "system.shutdown".
                    if (functionScript.Name.Equals("obdenix.shutdown", StringComparison.InvariantCultureIgnoreCase))
                    {
                        functionScript.Name = "system.shutdown";
                    }
                    else if (functionScript.Name.Equals("obdenix.restart", StringComparison.InvariantCultureIgnoreCase))
                    {
                        functionScript.Name = "system.restart";
                    }
                }
            }
        }

        /// <summary>
        /// Combo boxes on every screen whose left padding is exactly 0 get a left padding of 5, and
        /// any other value is kept.
        /// </summary>
        private static void UpdateDropDownPaddingLeft(PackageInfo packageInfo)
        {
            foreach (var comboBox in packageInfo.Screens.SelectMany(screen => screen.Controls).OfType<ComboBoxInfo>())
            {
                if (comboBox.Padding.Left == 0)
                {
                    comboBox.Padding.Left = 5;
                }
            }
        }

        /// <summary>
        /// Circular gauges lose their rounded cap and linear gauges get a bar border corner radius
        /// of 0. Gauges of any other type are left unchanged.
        /// </summary>
        private static void UpdateSfGauges(PackageInfo packageInfo)
        {
            foreach (var gauge in packageInfo.Screens.SelectMany(screen => screen.Controls).OfType<SfGaugeInfo>())
            {
                if (gauge is SfCircularGaugeInfo circularGauge)
                {
                    circularGauge.RoundedCap = false;
                }
                else if (gauge is SfLinearGaugeInfo linearGauge)
                {
                    linearGauge.BarBorderCornerRadius = 0;
                }
            }
        }
    }
}
