using System;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;
using Obdenix.Runtime.Scripting;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

namespace Obdenix.Runtime.Web.Core
{
    /// <summary>
    /// The web screen's control scripting API: any stored property can be read, plus
    /// visible/isvisible, isvalid, the hierarchy cursor results and the public command methods.
    /// Setting a property writes it to the shared screen store.
    /// </summary>
    internal sealed class WebControlUserData : DynamicUserData<ControlState>
    {
        /// <summary>
        /// Only a value that is entirely binding markup matches, for example "{Binding
        /// Game.Rounds}". Text with anything before or after the braces is returned as it stands.
        /// </summary>
        private static readonly Regex _bindingMarkupRegex =
            new Regex(@"^\{Binding\s+(.+?)\s*\}$",
                      RegexOptions.Singleline | RegexOptions.Compiled);

        // A binding path is a property path (dotted) where a segment can carry a list index for a
        // list element within several (for example Game.Gallery[1]).
        private static readonly Regex _bindingSegmentRegex =
            new Regex(@"^([^\[\]]+)(?:\[(\d+)\])?$",
                      RegexOptions.Compiled);

        private readonly ScreenStateStore _store;
        private readonly ScreenState _screen;

        public WebControlUserData(ScreenStateStore store, ScreenState screen, ControlState control) : base(control)
        {
            _store = store;
            _screen = screen;
        }

        /// <summary>
        /// Resolves a data binding against the script-side screen data. The body is a dotted
        /// property path, where a segment can carry a list index (for example Game.Gallery[1]):
        /// the path walks through containers, descends into one of several list elements, and
        /// ends on a data element whose value is the binding result.
        /// A path that the script data can not fully resolve yields null.
        /// </summary>
        private static object? ResolveBindingValue(string bindingBody)
        {
            var spec = bindingBody.Trim();

            // Take the path from an explicit Path= argument when present, otherwise from the
            // leading (possibly quoted) argument: {Binding Game.Rounds}, {Binding Path=Game.Rounds},
            // or {Binding Path=Game.Rounds, Mode=TwoWay}.
            var pathMatch = Regex.Match(spec, @"(?:^|,)\s*Path\s*=\s*(?<path>[^,]+)",
                                        RegexOptions.IgnoreCase);
            // An explicit Path= argument wins wherever it stands. Otherwise the first
            // comma-separated argument is the path. Surrounding quotes are dropped, so
            // "Path='Game.Rounds', Mode=TwoWay" gives Game.Rounds.
            var path = (pathMatch.Success
                ? pathMatch.Groups["path"].Value
                : spec.Split(',')[0]).Trim().Trim('\'', '"');

            // Without application data there is nothing to walk, so every binding reads as null.
            if (string.IsNullOrWhiteSpace(path) || RuntimeApplication.Current?.Data is not { } data)
                return null;

            object node = data;
            foreach (var segment in path.Split('.'))
            {
                var match = _bindingSegmentRegex.Match(segment);
                if (!match.Success)
                    return null;

                var name = match.Groups[1].Value;
                // Only the root Data and containers can be descended into. A path that goes on
                // below a plain data element ends here with null.
                var element = node switch
                {
                    Data resolvedData => resolvedData[name],
                    IDataContainer container => container.GetDataElement(name),
                    _ => null
                };

                if (element is null)
                    return null;

                // An index is honoured only on a ListElement and within its bounds. Gallery[1]
                // takes the second item, while Gallery[5] on a three-item list yields null.
                if (match.Groups[2].Success)
                {
                    var index = int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
                    if (element is ListElement list && index >= 0 && index < list.Items.Count)
                        node = list.Items[index];
                    else
                        return null;
                }
                else
                {
                    node = element;
                }
            }

            // The path has to end on a data element. A path that ends on a container or list item
            // yields null, not the container itself.
            return node is DataElement dataElement ? dataElement.Value : null;
        }

        /// <summary>
        /// The validity of a DataValidation control: true while the data-validation flag is off
        /// or the entered text matches the regular expression. An invalid pattern counts as valid,
        /// so a bad expression never locks a screen.
        /// </summary>
        private bool ComputeIsValid()
        {
            var dataValidation = Value.Properties.GetValueOrDefault("datavalidation")?.ToString();
            var pattern = Value.Properties.GetValueOrDefault("regexpattern")?.ToString();
            // The flag is compared case-insensitively, so "true" enables validation too. A blank
            // pattern always counts as valid.
            if (!string.Equals(dataValidation, "True", StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(pattern))
                return true;

            // A control without text is validated as the empty string. It is invalid only if the
            // pattern rejects empty input.
            var text = CurrentTextValue() ?? string.Empty;
            try
            {
                // IsMatch is not anchored, so a pattern that matches any part of the text passes.
                // For example, \d accepts "a1b".
                return Regex.IsMatch(text, pattern);
            }
            catch (ArgumentException)
            {
                // A regular expression that can not be parsed counts as valid.
                return true;
            }
        }

        /// <summary>
        /// The text this control currently carries: the entered text for an input field, or the
        /// text a textbox or label shows, resolved from a binding.
        /// </summary>
        private string? CurrentTextValue()
        {
            if (!Value.Properties.TryGetValue("text", out var textValue))
                return null;

            if (textValue is string textText)
            {
                var match = _bindingMarkupRegex.Match(textText);
                if (match != null && match.Success)
                    return ResolveBindingValue(match.Groups[1].Value)?.ToString();
            }

            return textValue?.ToString();
        }

        protected override DynValue TryIndexUnknown(Script script, object obj, string indexName)
        {
            // The visibility aliases are answered before stored properties. A stored property
            // named visible or isvisible is therefore never returned to a script.
            if (IsVisibleAlias(indexName))
            {
                // A control counts as visible unless its visibility is Collapsed or false.
                var visibility = Value.Properties.GetValueOrDefault("visibility")?.ToString();
                // A control with no visibility property at all reads as visible.
                return DynValue.NewBoolean(
                    !string.Equals(visibility, "Collapsed", StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(visibility, "false", StringComparison.OrdinalIgnoreCase));
            }
            if (indexName.Equals("isvalid", StringComparison.OrdinalIgnoreCase))
                return DynValue.NewBoolean(ComputeIsValid());

            // A control that carries no url but a source answers url with its source.
            if (indexName.Equals("url", StringComparison.OrdinalIgnoreCase) &&
                !Value.Properties.ContainsKey("url") &&
                Value.Properties.TryGetValue("source", out var sourceForUrl))
            {
                // The fallback applies only while no url is stored. The source value is coerced as
                // if it were the url property.
                return DynValue.FromObject(script,
                    WebControlPropertyTypes.Coerce(Value.ControlType, indexName, sourceForUrl));
            }

            // The hierarchy results come before stored properties of the same name. An unparseable
            // selectedlevel therefore reads as -1, not as its raw text.
            if (IsHierarchy && TryIndexHierarchy(script, indexName, out var hierarchyValue))
                return hierarchyValue;

            // Stored properties take precedence over sibling controls, so a property shadows a
            // control with the same name.
            if (Value.Properties.TryGetValue(indexName, out var value))
            {
                // A property set with data binding markup, like {Binding Game.Rounds}, resolves
                // the binding against the script data.
                if (value is string text)
                {
                    var match = _bindingMarkupRegex.Match(text);
                    if (match != null && match.Success)
                        return DynValue.FromObject(script,
                            WebControlPropertyTypes.Coerce(Value.ControlType, indexName,
                                ResolveBindingValue(match.Groups[1].Value)));
                }

                return DynValue.FromObject(script,
                    WebControlPropertyTypes.Coerce(Value.ControlType, indexName, value));
            }

            // A source that is not stored on the control is resolved by the host.
            if (indexName.Equals("source", StringComparison.OrdinalIgnoreCase) &&
                _store.ControlSourceResolver?.Invoke(Value) is { Length: > 0 } resolved)
            {
                return DynValue.NewString(resolved);
            }

            // The page count the control shows.
            if (indexName.Equals("pagecount", StringComparison.OrdinalIgnoreCase) &&
                _store.PdfPageCountResolver?.Invoke(Value) is { } pageCount)
            {
                return DynValue.NewNumber(pageCount);
            }

            // An unknown name falls back to another control on the same screen. This lets scripts
            // chain from one control to a sibling by name.
            if (_screen.Controls.TryGetValue(indexName, out var control))
                return UserData.Create(new WebControlUserData(_store, _screen, control));

            return DynValue.Nil;
        }

        protected override bool TrySetIndexUnknown(Script script, object obj, string indexName, DynValue value)
        {
            if (IsVisibleAlias(indexName))
            {
                // A value that is not a boolean at all shows the control.
                _store.SetControlProperty(_screen, Value, "visibility",
                    value.CastToBool() ? "Visible" : "Collapsed");
                return true;
            }

            // Every other property is stored under its lowercase name.
            _store.SetControlProperty(_screen, Value, indexName.ToLowerInvariant(), value.ToObject());
            return true;
        }

        protected override DynValue TryIndexUnknown(Script script, double index)
        {
            // A numeric index addresses a row of the control's list.
            return UserData.Create(new WebListItemUserData(_store, _screen, Value, Convert.ToInt32(index)));
        }

        [MoonSharpVisible(true)]
        public void Show()
        {
            _store.SetControlProperty(_screen, Value, "visibility", "Visible");
        }

        [MoonSharpVisible(true)]
        public void Hide()
        {
            _store.SetControlProperty(_screen, Value, "visibility", "Collapsed");
        }

        [MoonSharpVisible(true)]
        public void Animate(string animationName = "", double repeatCount = 1)
        {
            // A named animation is run, or the animation the designer assigned to the control,
            // resp. none at all.
            var name = !string.IsNullOrWhiteSpace(animationName)
                ? animationName
                : Value.Properties.GetValueOrDefault("obdenixxaml.animation")?.ToString() ?? string.Empty;
            // A fractional repeat count is truncated, so 2.9 repeats twice.
            _store.RequestAnimation(_screen, Value, name, (int)repeatCount);
        }

        [MoonSharpVisible(true)]
        public void Clear()
        {
            _store.RequestControlCommand(_screen, Value, "clear");
        }

        [MoonSharpVisible(true)]
        public void Start()
        {
            _store.RequestControlCommand(_screen, Value, "start");
        }

        [MoonSharpVisible(true)]
        public void Pause()
        {
            _store.RequestControlCommand(_screen, Value, "pause");
        }

        [MoonSharpVisible(true)]
        public void Restart()
        {
            _store.RequestControlCommand(_screen, Value, "restart");
        }

        [MoonSharpVisible(true)]
        public void Reload()
        {
            _store.RequestControlCommand(_screen, Value, "reload");
        }

        [MoonSharpVisible(true)]
        public void AddGeoJsonLayer(string name, string geojson)
        {
            // A null name is treated as the empty name, so it can be replaced or removed like any
            // other.
            name ??= string.Empty;
            if (!IsJsonContainer(geojson))
            {
                Log.Error($"Map '{Value.Name}': addgeojsonlayer('{name}') got no valid GeoJSON; the layer is not drawn.").GetAwaiter().GetResult();
                return;
            }
            var layers = ReadGeoJsonLayers();
            // Names compare case-insensitively. Replacing a layer keeps its position in the
            // drawing order.
            var index = layers.FindIndex(layer => string.Equals(layer.Name, name, StringComparison.OrdinalIgnoreCase));
            var entry = new GeoJsonLayerEntry(name, geojson);
            if (index >= 0)
                layers[index] = entry;
            else
                layers.Add(entry);
            // The whole layer list is serialized and stored again as one property.
            WriteGeoJsonLayers(layers);
        }

        [MoonSharpVisible(true)]
        public void RemoveGeoJsonLayer(string name)
        {
            var layers = ReadGeoJsonLayers();
            // The store is written only when a layer was actually removed.
            if (layers.RemoveAll(layer => string.Equals(layer.Name, name ?? string.Empty,
                    StringComparison.OrdinalIgnoreCase)) > 0)
                WriteGeoJsonLayers(layers);
        }

        [MoonSharpVisible(true)]
        public void ClearGeoJsonLayers()
        {
            WriteGeoJsonLayers(new List<GeoJsonLayerEntry>());
        }

        [MoonSharpVisible(true)]
        public void Select(string key)
        {
            // The selected key is stored and the client is asked to move the cursor to it.
            _store.SetControlProperty(_screen, Value, "selectedkey", key ?? string.Empty);
            RequestHierarchyCommand("select", key);
        }

        [MoonSharpVisible(true)]
        public void Expand(string key) => RequestHierarchyCommand("expand", key);

        [MoonSharpVisible(true)]
        public void Collapse(string key) => RequestHierarchyCommand("collapse", key);

        [MoonSharpVisible(true)]
        public void ExpandAll() => RequestHierarchyCommand("expandall", null);

        [MoonSharpVisible(true)]
        public void CollapseAll() => RequestHierarchyCommand("collapseall", null);

        [MoonSharpVisible(true)]
        public void ClearSelection()
        {
            // All cursor results are cleared: empty strings, a level of -1 and an empty row.
            foreach (var resultName in new[] { "selectedkey", "selectedtext", "selectedpath" })
                _store.SetControlProperty(_screen, Value, resultName, string.Empty);
            // -1 is the same value selectedlevel reads as when nothing usable is stored.
            _store.SetControlProperty(_screen, Value, "selectedlevel", -1d);
            _store.SetControlProperty(_screen, Value, "selectedrow", "{}");
            RequestHierarchyCommand("clearselection", null);
        }

        private bool IsHierarchy => string.Equals(Value.ControlType,
            "ObdenixHierarchy", StringComparison.OrdinalIgnoreCase);

        private void RequestHierarchyCommand(string command, string? key)
        {
            // The command is sent as a JSON object, for example {"hierarchy":"expand","key":"A1"}.
            // Without a key, "key" is null.
            _store.RequestControlCommand(_screen, Value,
                JsonSerializer.Serialize(new System.Collections.Generic.Dictionary<string, string?>
                {
                    ["hierarchy"] = command,
                    ["key"] = key,
                }));
        }

        /// <summary>
        /// The cursor results only a hierarchy control has, like selectedlevel, selectedrow,
        /// selectedkey, selectedtext, selectedpath from the designer's control element.
        /// </summary>
        private bool TryIndexHierarchy(Script script, string indexName, out DynValue result)
        {
            result = DynValue.Nil;
            switch (indexName.ToLowerInvariant())
            {
                case "selectedrow":
                    // The data element behind the cursor as a table.
                    var row = new Table(script);
                    try
                    {
                        if (Value.Properties.GetValueOrDefault("selectedrow") is string rowJson
                            && !string.IsNullOrWhiteSpace(rowJson))
                        {
                            using var document = JsonDocument.Parse(rowJson);
                            if (document.RootElement.ValueKind == JsonValueKind.Object)
                            {
                                foreach (var property in document.RootElement.EnumerateObject())
                                {
                                    // Numbers become doubles. Nested objects and arrays are handed
                                    // over as their JSON text.
                                    row[property.Name] = property.Value.ValueKind switch
                                    {
                                        JsonValueKind.Number => DynValue.NewNumber(property.Value.GetDouble()),
                                        JsonValueKind.True => DynValue.True,
                                        JsonValueKind.False => DynValue.False,
                                        JsonValueKind.Null => DynValue.Nil,
                                        _ => DynValue.NewString(property.Value.ToString())
                                    };
                                }
                            }
                        }
                    }
                    catch (JsonException)
                    {
                        // A cursor row that is no JSON object shows nothing rather than breaking
                        // the script.
                    }
                    result = DynValue.NewTable(row);
                    return true;
                case "selectedkey":
                case "selectedtext":
                case "selectedpath":
                    // A missing result reads as the empty string, never as nil.
                    result = DynValue.NewString(Value.Properties.GetValueOrDefault(indexName.ToLowerInvariant())?.ToString() ?? string.Empty);
                    return true;
                case "selectedlevel":
                    result = DynValue.NewNumber(double.TryParse(
                        Value.Properties.GetValueOrDefault("selectedlevel")?.ToString(),
                        NumberStyles.Any, CultureInfo.InvariantCulture, out var level) ? level : -1);
                    return true;
            }
            return false;
        }

        private List<GeoJsonLayerEntry> ReadGeoJsonLayers()
        {
            try
            {
                // A stored JSON null also gives an empty list rather than null.
                if (Value.Properties.GetValueOrDefault("geojsonlayers") is string json
                    && !string.IsNullOrWhiteSpace(json))
                    return JsonSerializer.Deserialize<List<GeoJsonLayerEntry>>(json) ?? new();
            }
            catch (JsonException)
            {
                // An unreadable map layer list is rebuilt by the next scripted call instead of
                // breaking the map.
            }
            return new List<GeoJsonLayerEntry>();
        }

        private void WriteGeoJsonLayers(List<GeoJsonLayerEntry> layers) =>
            _store.SetControlProperty(_screen, Value, "geojsonlayers", JsonSerializer.Serialize(layers));

        /// <summary>Only a JSON object or array counts as GeoJSON.</summary>
        private static bool IsJsonContainer(string? text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return false;
            try
            {
                using var document = JsonDocument.Parse(text);
                return document.RootElement.ValueKind is JsonValueKind.Object or JsonValueKind.Array;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        [MoonSharpVisible(true)]
        public void ShowNextPage()
        {
            var page = CurrentPageNumber();
            // Paging wraps around: with 5 pages, page 5 goes to 1. Without a page count the count
            // is 1, so the page stays at 1.
            _store.SetControlProperty(_screen, Value, "page", page >= CurrentPageCount() ? 1 : page + 1);
        }

        [MoonSharpVisible(true)]
        public void ShowPreviousPage()
        {
            var page = CurrentPageNumber();
            // Page 1 or lower wraps to the last page. With 5 pages, page 1 goes to 5.
            _store.SetControlProperty(_screen, Value, "page", page <= 1 ? CurrentPageCount() : page - 1);
        }

        [MoonSharpVisible(true)]
        public string To64Image(double width = 0, double height = 0)
        {
            var resolver = _store.ControlScreenshotResolver;
            if (resolver == null)
                return string.Empty;

            // The capture runs on the thread pool and the script waits at most 20 seconds. A
            // timeout or a null picture returns the empty string.
            var capture = Task.Run(() => resolver(_screen, Value));
            if (!capture.Wait(TimeSpan.FromSeconds(20)) || capture.Result is not { } png)
            {
                Log.Warning($"Could not take a picture of control '{Value.Name}'.").GetAwaiter().GetResult();
                return string.Empty;
            }

            // Width and height are truncated to whole pixels before resizing.
            return Convert.ToBase64String(ResizeScreenshot(png, (int)width, (int)height));
        }

        [MoonSharpVisible(true)]
        public void SendAsMail(string mailTo, string subject, string body, double width, double height, string connectionID)
        {
            SendScreenshotAsMail(mailTo, subject, body, width, height, connectionID, false);
        }

        [MoonSharpVisible(true)]
        public void SendAsMailInBody(string mailTo, string subject, string body, double width, double height, string connectionID)
        {
            SendScreenshotAsMail(mailTo, subject, body, width, height, connectionID, true);
        }

        [MoonSharpVisible(true)]
        public void StoreInHub(string folder, string name, double width, double height, string username = "")
        {
            // This returns to the script at once. Capture and upload failures are only logged.
            Task.Run(async () =>
            {
                try
                {
                    if (await CaptureAsync(width, height).ConfigureAwait(false) is not { } png)
                        return;
                    await HubFileStore.UploadAsync(png, folder,
                        Obdenix.Common.Helpers.FileHelper.EnsurePngExtension(name), username).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    await Log.Error(ex, "Unable to store in Obdenix Hub.").ConfigureAwait(false);
                }
            });
        }

        [MoonSharpVisible(true)]
        public void SaveScreenshotToOneDrive(string connection, string folder, string filename, double width, double height)
        {
            UploadScreenshot(connection, folder, filename, width, height, false);
        }

        [MoonSharpVisible(true)]
        public void SaveScreenshotToSharePoint(string connection, string folder, string filename, double width, double height)
        {
            UploadScreenshot(connection, folder, filename, width, height, true);
        }

        private async Task<byte[]?> CaptureAsync(double width, double height)
        {
            if (_store.ControlScreenshotResolver is not { } resolver
                || await resolver(_screen, Value).ConfigureAwait(false) is not { } png)
            {
                await Log.Warning($"Could not take a picture of control '{Value.Name}'.").ConfigureAwait(false);
                return null;
            }
            return ResizeScreenshot(png, (int)width, (int)height);
        }

        /// <summary>
        /// The two mail calls of the control differ only in whether the picture goes into the body
        /// or as an attachment.
        /// </summary>
        private void SendScreenshotAsMail(string mailTo, string subject, string body,
            double width, double height, string? connectionId, bool inBody)
        {
            Task.Run(async () =>
            {
                try
                {
                    if (await CaptureAsync(width, height).ConfigureAwait(false) is not { } png)
                        return;

                    if (string.IsNullOrEmpty(connectionId))
                    {
                        // Without a connection the mail goes through the Obdenix server.
                        if (inBody)
                            MailModule.SendMailViaObdenixServerWithScreenshotInBody(mailTo, subject, body, png);
                        else
                            MailModule.SendMailViaObdenixServerWithScreenshot(mailTo, subject, body, png);
                        return;
                    }

                    if (inBody)
                        MailModule.SendMailWithScreenshotInBody(connectionId, mailTo, subject, body, png);
                    else
                        MailModule.SendMailWithScreenshot(connectionId, mailTo, subject, body, png);
                }
                catch (Exception ex)
                {
                    await Log.Error(ex, "Unable to send mail.").ConfigureAwait(false);
                }
            });
        }

        /// <summary>
        /// The OneDrive and SharePoint uploads differ only in the upload target.
        /// </summary>
        private void UploadScreenshot(string connection, string folder, string filename,
            double width, double height, bool toSharePoint)
        {
            var target = toSharePoint ? "SharePoint" : "OneDrive";
            Task.Run(async () =>
            {
                try
                {
                    // The connection is checked before capturing, so a missing connection costs no
                    // screenshot.
                    if (RuntimeApplication.Current.ConnectionCollection?[connection] is not MicrosoftGraphConnection graphConnection)
                    {
                        await Log.Error($"Screenshot upload to {target} failed: connection '{connection}' not found.").ConfigureAwait(false);
                        return;
                    }
                    if (await CaptureAsync(width, height).ConfigureAwait(false) is not { } png)
                        return;

                    var name = Obdenix.Common.Helpers.FileHelper.EnsurePngExtension(filename);
                    var helper = new MicrosoftGraphHelper();
                    var uploaded = toSharePoint
                        ? await helper.UploadFileToSharePoint(graphConnection, folder, name, png, System.Threading.CancellationToken.None).ConfigureAwait(false)
                        : await helper.UploadFileToOneDrive(graphConnection, folder, name, png, System.Threading.CancellationToken.None).ConfigureAwait(false);

                    if (uploaded)
                        await Log.Info($"Screenshot uploaded to {target} at {folder}/{name}").ConfigureAwait(false);
                    else
                        await Log.Error($"Screenshot upload to {target} failed at {folder}/{name}").ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    await Log.Error(ex, $"Unable to upload the screenshot to {target}.").ConfigureAwait(false);
                }
            });
        }

        /// <summary>
        /// Scales the captured control to the called width and height; zero or negative values
        /// keep the captured size.
        /// </summary>
        private static byte[] ResizeScreenshot(byte[] png, int width, int height)
        {
            // Both sides must be positive to resize. The aspect ratio is not kept, so a 400x400
            // capture asked for 200x100 is stretched.
            if (width <= 0 || height <= 0)
                return png;

            using var input = new System.IO.MemoryStream(png);
            using var image = System.Drawing.Image.FromStream(input);
            using var resized = new System.Drawing.Bitmap(image, new System.Drawing.Size(width, height));
            using var output = new System.IO.MemoryStream();
            resized.Save(output, System.Drawing.Imaging.ImageFormat.Png);
            return output.ToArray();
        }

        /// <summary>
        /// The current page of a PDF viewer, or 1 when no readable page is stored.
        /// </summary>
        private int CurrentPageNumber()
        {
            // A missing or non-integer page reads as page 1.
            return Value.Properties.GetValueOrDefault("page") is var page
                   && int.TryParse(page?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var number)
                ? number
                : 1;
        }

        private int CurrentPageCount()
        {
            // A missing, zero or negative count is taken as a single page.
            return _store.PdfPageCountResolver?.Invoke(Value) is { } count && count > 0 ? count : 1;
        }

        [MoonSharpVisible(true)]
        public void Refresh()
        {
        }

        /// <summary>
        /// An element that is not a tapped control row gives -1.
        /// </summary>
        [MoonSharpVisible(true)]
        public int GetIndex(DynValue element) => RowIndexOf(element);

        [MoonSharpVisible(true)]
        public DynValue GetItem(DynValue element)
        {
            // The bound list's item at the element's row index.
            var index = RowIndexOf(element);
            // The index must be non-negative and inside the bound list's items. Otherwise the
            // result is nil.
            if (index >= 0 && ResolveItemsSourceListName() is { } listName
                && RuntimeApplication.Current?.Data?[listName] is ListElement { Items: { } list }
                && index < list.Count && list[index] is { } item)
            {
                return UserData.Create(new ObjectElementUserData(item));
            }
            return DynValue.Nil;
        }

        private static int RowIndexOf(DynValue element) =>
            element?.Type == DataType.UserData && element.UserData?.Object is WebTappedControlUserData tapped
                ? tapped.RowIndex
                : -1;

        /// <summary>
        /// The bound list behind the control's ItemsSource ("{Binding Travel.Profiles}" as well
        /// as a bare path).
        /// </summary>
        private string? ResolveItemsSourceListName()
        {
            if (!Value.Properties.TryGetValue("itemssource", out var source) || source?.ToString() is not { Length: > 0 } name)
                return null;
            name = name.Trim();
            // The markup braces are stripped, and then everything from the first comma on. For
            // example, "{Binding Path=Travel.Profiles, Mode=OneWay}" gives Travel.Profiles.
            if (name.StartsWith("{Binding", StringComparison.OrdinalIgnoreCase) && name.EndsWith("}", StringComparison.Ordinal))
                name = name["{Binding".Length..^1].Trim();
            var comma = name.IndexOf(',');
            if (comma >= 0)
                name = name[..comma];
            // The result is looked up as a single name in the top-level data. It is not walked as
            // a dotted path the way bindings are.
            return name.Replace("Path=", string.Empty, StringComparison.OrdinalIgnoreCase).Trim().Trim('\'', '"');
        }

        private static bool IsVisibleAlias(string indexName) =>
            indexName.Equals("visible", StringComparison.OrdinalIgnoreCase) ||
            indexName.Equals("isvisible", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// One geojson layer of a map: a unique name and the GeoJSON container text.
        /// </summary>
        private sealed record GeoJsonLayerEntry(
            [property: JsonPropertyName("name")] string Name,
            [property: JsonPropertyName("geojson")] string GeoJson);
    }
}
