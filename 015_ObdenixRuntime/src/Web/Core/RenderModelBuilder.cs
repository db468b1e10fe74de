/*
 * Turns a parsed package definition into nested anonymous objects, lists and dictionaries that
 * describe the web player preview. Build finds the screens, which are either direct Screen
 * children or Screen children of a Screens container. It turns each screen's view root into a node
 * tree through recursive BuildNode calls, then adds data defaults, a resource map and the global
 * event names. One eventKeyCounters dictionary is created per Build call and shared by every
 * screen and node, so generated event keys depend on document order across the whole package. The
 * resource map reads Connections.pbcx from disk only when a UrlResource actually needs a host.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Obdenix.Runtime.Web.Core;

/// <summary>
/// Translates a parsed .pbmx definition (an XML DOM) into plain maps/lists for the web player preview.
/// </summary>
public static partial class RenderModelBuilder
{
    /// <summary>
    /// Matches only when the whole value is a binding; the \b rejects text such as "{Bindings}".
    /// Group 1 is the trimmed inner text, so "{Binding Path=Speed, Mode=OneWay}" yields
    /// "Path=Speed, Mode=OneWay" and "{Binding}" yields an empty string.
    /// </summary>
    [GeneratedRegex(@"^\{Binding\b\s*(.*?)\s*\}$", RegexOptions.Singleline)]
    private static partial Regex BindingRegex();

    /// <summary>
    /// Each name=#{script}# pair becomes one event; the lazy match ends a script at its first "}#".
    /// For example, "Click=#{a()}#Load=#{b()}#" gives Click to a() and Load to b().
    /// </summary>
    [GeneratedRegex(@"(\w+)=#\{(.*?)\}#", RegexOptions.Singleline)]
    private static partial Regex EventScriptRegex();

    /// <summary>
    /// Finds an explicit Path= at the start or after a comma, in any letter case, and captures up
    /// to the next comma, so "Mode=OneWay, Path=Speed" yields "Speed".
    /// </summary>
    [GeneratedRegex(@"(?:^|,)\s*Path\s*=\s*(?<path>[^,]+)", RegexOptions.IgnoreCase)]
    private static partial Regex BindingPathRegex();

    /// <summary>
    /// Captures a single-quoted parameter in which backslash escapes are allowed, so
    /// ConverterParameter='a\'b' captures a\'b, which UnescapeMarkupValue later turns into a'b.
    /// </summary>
    [GeneratedRegex(@"ConverterParameter\s*=\s*'((?:\\.|[^'\\])*)'", RegexOptions.IgnoreCase)]
    private static partial Regex ConverterParameterRegex();

    /// <summary>
    /// An explicit Path= wins; otherwise the text before the first comma is used, or the whole
    /// value if there is none. "Speed, Mode=OneWay" gives "Speed", and "'Speed'" loses its quotes
    /// to give Speed. Empty input yields an empty path.
    /// </summary>
    private static string NormalizeBindingPath(string rawBinding)
    {
        var value = rawBinding.Trim();
        var path = BindingPathRegex().Match(value);
        var normalized = path.Success
            ? path.Groups["path"].Value.Trim()
            : value.IndexOf(',') is var comma and >= 0 ? value[..comma].Trim() : value;

        return normalized.Trim('\'', '"');
    }

    public static object Build(PbmxPackage package, bool preview)
    {
        var screens = new List<object>();
        // Shared by every screen so that generated event keys stay unique across the whole
        // package, not just within one screen.
        var eventKeyCounters = new Dictionary<string, int>();
        foreach (var screenElement in FindScreenElements(package.Definition))
            screens.Add(BuildScreen(screenElement, eventKeyCounters, package.Version));

        return new
        {
            id = package.Id,
            title = package.Title,
            width = package.Width,
            height = package.Height,
            isPreview = preview,
            dataDefaults = BuildDataDefaults(package.Definition),
            resources = BuildResourceMap(package),
            globalEvents = BuildGlobalEventNames(package.Definition),
            screens
        };
    }

    /// <summary>Names of the project-level events that have a script, in document order.</summary>
    private static List<string> BuildGlobalEventNames(XElement definition)
    {
        // Only the first top-level Events element is read; any later one is ignored.
        var eventsElement = definition.Elements()
            .FirstOrDefault(x => x.Name.LocalName.Equals("Events", StringComparison.Ordinal));
        if (eventsElement is null)
            return new List<string>();

        // Events with a blank Script are dropped first, then events without a Name, so neither
        // kind shows up as an empty entry.
        return eventsElement.Elements()
            .Where(x => x.Name.LocalName.Equals("Event", StringComparison.Ordinal)
                        && !string.IsNullOrWhiteSpace((string?)x.Attribute("Script")))
            .Select(x => (string?)x.Attribute("Name") ?? string.Empty)
            .Where(name => !string.IsNullOrEmpty(name))
            .ToList();
    }

    /// <summary>
    /// Lazy iterator in document order that looks at only two levels, so a Screen nested any deeper
    /// is never found.
    /// </summary>
    private static IEnumerable<XElement> FindScreenElements(XElement definition)
    {
        foreach (var child in definition.Elements())
        {
            if (child.Name.LocalName.Equals("Screen", StringComparison.Ordinal))
                yield return child;
            else if (child.Name.LocalName.Equals("Screens", StringComparison.Ordinal))
                foreach (var screen in child.Elements().Where(x => x.Name.LocalName.Equals("Screen", StringComparison.Ordinal)))
                    yield return screen;
        }
    }

    private static object BuildScreen(XElement screenElement, Dictionary<string, int> eventKeyCounters, Obdenix.Common.Core.Versioning.ProductVersion? packageVersion)
    {
        var viewElement = screenElement.Elements()
            .FirstOrDefault(x => x.Name.LocalName.Equals("View", StringComparison.Ordinal));
        // The view root is the first child element of View; with no View, or an empty one, the
        // screen gets empty styles and a null root.
        var viewRoot = viewElement?.Elements().FirstOrDefault();

        var groupsElement = screenElement.Elements()
            .FirstOrDefault(x => x.Name.LocalName.Equals("Groups", StringComparison.Ordinal));
        // Every child of Groups is taken whatever its element name, and a missing Name or ID
        // becomes an empty string.
        var groups = groupsElement?.Elements().Select(g => new
        {
            name = (string?)g.Attribute("Name") ?? string.Empty,
            id = (string?)g.Attribute("ID") ?? string.Empty
        }).Cast<object>().ToList() ?? new List<object>();

        return new
        {
            title = (string?)screenElement.Attribute("Title") ?? string.Empty,
            isEnabled = !bool.FalseString.Equals((string?)screenElement.Attribute("IsEnabled"),
                StringComparison.OrdinalIgnoreCase),
            duration = (string?)screenElement.Attribute("Duration") ?? string.Empty,
            loopScreen = ScreenReloadStateOf(screenElement, packageVersion),
            transition = (string?)screenElement.Attribute("Transition") ?? "None",
            activationScript = (string?)screenElement.Attribute("ActivationScript") ?? string.Empty,
            groups,
            styles = viewRoot is not null ? BuildStyles(viewRoot) : new Dictionary<string, Dictionary<string, string>>(),
            root = viewRoot is not null ? BuildNode(viewRoot, eventKeyCounters) : null
        };
    }

    /// <summary>ScreenReloadState of a screen. From 4.2.0 it is stored explicitly; for an absent
    /// one (a project older than 4.2.0) it is derived: a previously Manual screen with a Duration
    /// over two seconds used to reload periodically, so Periodic preserves that behaviour.</summary>
    private static string ScreenReloadStateOf(XElement screenElement, Obdenix.Common.Core.Versioning.ProductVersion? packageVersion)
    {
        // A missing attribute counts as Manual both for new projects and as the input to the
        // legacy rule below.
        var explicitState = (string?)screenElement.Attribute("ScreenReloadState") ?? "Manual";
        // A null version falls through to the legacy derivation, the same as a version below 4.2.
        if (packageVersion is not null && packageVersion >= new Obdenix.Common.Core.Versioning.ProductVersion(4, 2))
            return explicitState;

        // Example: a 4.1 project with no ScreenReloadState and a Duration of "00:00:05" gets
        // Periodic; "00:00:02" is not over two seconds and stays Manual, and an unparsable
        // Duration also stays Manual.
        if (string.Equals(explicitState, "Manual", StringComparison.OrdinalIgnoreCase)
            && TimeSpan.TryParse((string?)screenElement.Attribute("Duration"),
                System.Globalization.CultureInfo.InvariantCulture, out var duration)
            && duration > TimeSpan.FromSeconds(2))
            return "Periodic";

        return explicitState;
    }

    private static Dictionary<string, Dictionary<string, string>> BuildStyles(XElement viewRoot)
    {
        var styles = new Dictionary<string, Dictionary<string, string>>();
        // Only the first element whose name ends in ".Resources" (such as Grid.Resources) on the
        // view root is searched, so styles declared deeper in the tree are not collected here.
        var resources = viewRoot.Elements()
            .FirstOrDefault(x => x.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal));
        if (resources is null)
            return styles;

        foreach (var style in resources.Elements().Where(x => x.Name.LocalName.Equals("Style", StringComparison.Ordinal)))
        {
            // The key is matched by local name only, so x:Key works whatever namespace prefix is
            // used; styles without one are skipped.
            var key = style.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals("Key", StringComparison.Ordinal))?.Value;
            if (key is null)
                continue;

            var setters = new Dictionary<string, string>();
            foreach (var setter in style.Elements().Where(x => x.Name.LocalName.Equals("Setter", StringComparison.Ordinal)))
            {
                var property = (string?)setter.Attribute("Property");
                var value = (string?)setter.Attribute("Value");
                // Setters missing Property or Value are dropped, and a repeated Property keeps its
                // last value; a repeated style key likewise replaces the earlier style.
                if (property is not null && value is not null)
                    setters[property] = value;
            }

            styles[key] = setters;
        }

        return styles;
    }

    /// <summary>
    /// Builds one node and then recurses into its children and property elements; every nested call
    /// gets the same eventKeyCounters, so key generation follows traversal order.
    /// </summary>
    private static object BuildNode(XElement element, Dictionary<string, int> eventKeyCounters)
    {
        var properties = new Dictionary<string, object>();
        var events = new Dictionary<string, string>();
        object? boundProperty = null;
        object? multiBindingProperty = null;
        string? eventScriptsRaw = null;

        foreach (var attribute in element.Attributes())
        {
            // Skipping xmlns declarations keeps them out of properties.
            if (attribute.IsNamespaceDeclaration)
                continue;

            var localName = attribute.Name.LocalName;
            // The script attribute is consumed into events and never stored as a property; the raw
            // text is kept for event key generation below.
            if (localName.Equals("ObdenixXaml.EventScripts", StringComparison.Ordinal))
            {
                eventScriptsRaw = attribute.Value;
                foreach (Match match in EventScriptRegex().Matches(attribute.Value))
                    events[match.Groups[1].Value] = match.Groups[2].Value;

                continue;
            }

            // Dotted attribute names keep only the segment after the last dot, so "Grid.Row"
            // becomes "Row" and would overwrite a plain Row attribute handled earlier.
            var dotIndex = localName.LastIndexOf('.');
            if (dotIndex >= 0)
                localName = localName[(dotIndex + 1)..];

            var binding = BindingRegex().Match(attribute.Value);
            if (binding.Success)
            {
                var bindingPath = NormalizeBindingPath(binding.Groups[1].Value);
                // A bound value becomes a marker dictionary in place of a string, e.g.
                // {"$binding": "Speed"}, with an unescaped "$converterParameter" added when
                // present.
                var bindingObject = new Dictionary<string, string> { ["$binding"] = bindingPath };
                var converterParameter = ConverterParameterRegex().Match(binding.Groups[1].Value);
                if (converterParameter.Success)
                    bindingObject["$converterParameter"] = UnescapeMarkupValue(converterParameter.Groups[1].Value);

                properties[localName] = bindingObject;

                // Only Text, ItemsSource or Source with a non-empty path set boundProperty; if
                // several do, the last one in attribute order wins.
                if (bindingPath.Length > 0 && (localName.Equals("Text", StringComparison.Ordinal)
                    || localName.Equals("ItemsSource", StringComparison.Ordinal)
                    || localName.Equals("Source", StringComparison.Ordinal)))
                    boundProperty = bindingPath;
            }
            else
            {
                properties[localName] = attribute.Value;
            }
        }

        var children = new List<object>();
        var multiBindings = new Dictionary<string, object>();
        foreach (var kv in element.Elements())
        {
            if (kv.Name.LocalName.Contains('.'))
            {
                var name = kv.Name.LocalName;
                // Property elements split at the first dot, unlike attributes, which split at the
                // last, so "Label.ItemTemplate" yields "ItemTemplate".
                var index = kv.Name.LocalName.IndexOf('.') + 1;
                var childName = name[index..];
                if (childName.Equals("Resources", StringComparison.Ordinal))
                {
                    // Keyed DataTemplates in a nested Resources element are stored in
                    // multiBindings under their key, built from their first child; templates
                    // without a key or without content are skipped.
                    foreach (var template in kv.Elements().Where(x => x.Name.LocalName.Equals("DataTemplate", StringComparison.Ordinal)))
                    {
                        var key = template.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals("Key", StringComparison.Ordinal))?.Value;
                        if (key is null)
                            continue;
                        var templateContent = template.Elements().FirstOrDefault();
                        if (templateContent is not null)
                            multiBindings[key] = BuildNode(templateContent, eventKeyCounters);
                    }

                    continue;
                }

                var valueElements = kv.Elements().ToList();
                // A lone MultiBinding under ItemsSource or Source that has a ConverterParameter is
                // stored as multiBindingProperty, not in multiBindings. Otherwise it falls through
                // and is built as an ordinary node.
                if (valueElements.Count == 1 && (childName.Equals("ItemsSource", StringComparison.Ordinal)
                    || childName.Equals("Source", StringComparison.Ordinal))
                    && TryParseParameterizedSource(valueElements[0], out var parameterizedSource))
                {
                    multiBindingProperty = parameterizedSource;
                    continue;
                }

                // One value element becomes a node with any template wrapper removed; several
                // become a synthetic container whose children are the built elements; an empty
                // property element records nothing.
                if (valueElements.Count == 1)
                    multiBindings[childName] = BuildNode(StripTemplateWrapper(valueElements[0]), eventKeyCounters);
                else if (valueElements.Count > 1)
                    multiBindings[childName] = new
                    {
                        property = childName,
                        value = (string?)null,
                        bindingPath = (object?)null,
                        properties = new Dictionary<string, object>(),
                        events = new Dictionary<string, string>(),
                        multiBindings = new Dictionary<string, object>(),
                        children = valueElements.Select(c => BuildNode(c, eventKeyCounters)).ToList()
                    };
            }
            else
            {
                children.Add(BuildNode(kv, eventKeyCounters));
            }
        }

        string? eventKey = null;
        if (events.Count > 0)
        {
            // Name is preferred, then ID, and only string values count, so a bound Name falls
            // through to ID or to a generated key; an empty Name string is still kept as the key.
            var name = properties.TryGetValue("Name", out var nameValue) ? nameValue as string : null;
            name ??= properties.TryGetValue("ID", out var idValue) ? idValue as string : null;
            // The generated key uses the raw script text and the package-wide counters, so its
            // value depends on how many keys were generated before it.
            name ??= ControlEventKeys.ForScripts(eventScriptsRaw ?? string.Empty, eventKeyCounters);
            eventKey = name;
        }

        return new
        {
            type = NormalizeTypeName(element.Name.LocalName),
            name = properties.TryGetValue("Name", out var nv) ? nv : null,
            boundProperty,
            multiBindingProperty,
            eventKey,
            properties,
            events,
            multiBindings,
            children
        };
    }

    private static string UnescapeMarkupValue(string value)
    {
        // Returns the input unchanged when there is no backslash, which avoids building a new
        // string.
        if (!value.Contains('\\', StringComparison.Ordinal))
            return value;

        var builder = new System.Text.StringBuilder(value.Length);
        for (var i = 0; i < value.Length; i++)
        {
            // A backslash is dropped and the following character is kept literally, so a\'b gives
            // a'b and a\\b gives a\b; a trailing lone backslash is kept because nothing follows
            // it.
            if (value[i] == '\\' && i + 1 < value.Length)
                i++;

            builder.Append(value[i]);
        }

        return builder.ToString();
    }

    private static bool TryParseParameterizedSource(XElement element, out object result)
    {
        result = null!;
        // Only a MultiBinding with a non-empty ConverterParameter qualifies; anything else returns
        // false, and the caller then builds the element as a normal node.
        if (!element.Name.LocalName.Equals("MultiBinding", StringComparison.Ordinal))
            return false;

        var parameter = element.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals("ConverterParameter", StringComparison.Ordinal))?.Value;
        if (string.IsNullOrEmpty(parameter))
            return false;

        var sources = new List<string>();
        var bindings = new List<string>();
        foreach (var bindingElement in element.Elements().Where(e => e.Name.LocalName.Equals("Binding", StringComparison.Ordinal)))
        {
            var source = bindingElement.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals("Source", StringComparison.Ordinal))?.Value;
            var path = bindingElement.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals("Path", StringComparison.Ordinal))?.Value;
            // A Binding with a Source counts as a source even if it also has a Path; otherwise its
            // Path counts unless it starts with "DataContext.".
            if (!string.IsNullOrEmpty(source))
                sources.Add(source);
            else if (!string.IsNullOrEmpty(path) && !path.StartsWith("DataContext.", StringComparison.Ordinal))
                bindings.Add(path);
        }

        var pairs = new List<object>();
        // The two lists are paired by position up to the shorter length, so sources [A, B] with
        // bindings [x] give one pair, A with x. The method still returns true when no pairs
        // result.
        for (var i = 0; i < Math.Min(sources.Count, bindings.Count); i++)
            pairs.Add(new { source = sources[i], binding = bindings[i] });

        result = new { converterParameter = parameter, pairs };
        return true;
    }

    private static XElement StripTemplateWrapper(XElement templateContent)
    {
        // <Data.ItemTemplate><DataTemplate><View>…</View></DataTemplate></Data.ItemTemplate>
        if (templateContent.Name.LocalName.EndsWith("Template", StringComparison.Ordinal))
        {
            var inner = templateContent.Elements().FirstOrDefault();
            if (inner is not null)
                return inner;
        }

        return templateContent;
    }

    /// <summary>Strips the Obdenix prefix from a control type name.</summary>
    private static string NormalizeTypeName(string localName)
        => localName.StartsWith("Obdenix", StringComparison.Ordinal)
            ? localName["Obdenix".Length..]
            : localName;

    /// <summary>ResourceId -> source path (the part of version 4 resources without the protocol).</summary>
    private static Dictionary<string, string> BuildResourceMap(PbmxPackage package)
    {
        // Keys are compared case-insensitively, so an ID and a Name differing only in case map to
        // the same entry, and the later write wins.
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var resources = package.Definition.Elements()
            .FirstOrDefault(x => x.Name.LocalName.Equals("Resources", StringComparison.Ordinal));
        // UrlResource entries are resolved against the hosts of the project's connections,
        // living in the Connections.pbcx next to the project.
        Dictionary<string, string>? connectionHosts = null;
        foreach (var resource in resources?.Elements() ?? Enumerable.Empty<XElement>())
        {
            var resourceId = (string?)resource.Attribute("ID");
            var source = (string?)resource.Attribute("Source") ?? string.Empty;
            var protocolIndex = source.IndexOf("://", StringComparison.Ordinal);
            if (!string.IsNullOrEmpty(resourceId) && protocolIndex >= 0)
            {
                map[resourceId] = source[(protocolIndex + 3)..];
                var name = (string?)resource.Attribute("Name");
                if (!string.IsNullOrEmpty(name))
                    map[name] = source[(protocolIndex + 3)..];
            }
            else if (resource.Name.LocalName.Equals("UrlResource", StringComparison.Ordinal))
            {
                var connectionId = (string?)resource.Attribute("ConnectionId") ?? string.Empty;
                // The connection file is read at most once and only if some UrlResource gets this
                // far.
                connectionHosts ??= LoadConnectionHosts(package.FolderPath);
                // An unknown connection ID or an empty host leaves that resource out of the map,
                // and connection IDs match case-sensitively.
                if (!connectionHosts.TryGetValue(connectionId, out var host) || string.IsNullOrEmpty(host))
                    continue;

                var urlPath = (string?)resource.Attribute("UrlPath") ?? string.Empty;
                var url = host.TrimEnd('/') + "/" + urlPath.TrimStart('/');
                var urlResourceId = (string?)resource.Attribute("ID");
                var resourceName = (string?)resource.Attribute("Name");
                if (!string.IsNullOrEmpty(urlResourceId))
                    map[urlResourceId] = url;
                if (!string.IsNullOrEmpty(resourceName))
                    map[resourceName] = url;
            }
        }

        // Entries from CloudResourceMap are applied last and replace any definition entry with the
        // same key.
        foreach (var (resourceId, path) in package.CloudResourceMap)
            map[resourceId] = path;

        return map;
    }

    /// <summary>Connection ID → host, read from the Connections.pbcx next to the project.</summary>
    private static Dictionary<string, string> LoadConnectionHosts(string folderPath)
    {
        var hosts = new Dictionary<string, string>(StringComparer.Ordinal);
        // A missing Connections.pbcx yields an empty map, and every UrlResource is then skipped.
        var pbcx = Path.Combine(folderPath, "Connections.pbcx");
        if (!File.Exists(pbcx))
            return hosts;

        try
        {
            using var doc = JsonDocument.Parse(File.ReadAllText(pbcx));
            // Each top-level property is one connection keyed by its name; only object values with
            // a string Host are kept.
            foreach (var connection in doc.RootElement.EnumerateObject())
            {
                if (connection.Value.ValueKind == JsonValueKind.Object
                    && connection.Value.TryGetProperty("Host", out var host)
                    && host.ValueKind == JsonValueKind.String)
                    hosts[connection.Name] = host.GetString() ?? string.Empty;
            }
        }
        catch
        {
            // Missing or malformed connection data leaves UrlResources unresolved.
        }

        return hosts;
    }

    /// <summary>
    /// Each child of the first top-level Data element is one variable or table, with its element
    /// name as kind.
    /// </summary>
    private static List<object> BuildDataDefaults(XElement definition)
    {
        // Definition-level Data pseudo-view: one entry per variable with its design-time value.
        var defs = new List<object>();
        var dataSection = definition.Elements()
            .FirstOrDefault(x => x.Name.LocalName.Equals("Data", StringComparison.Ordinal));
        if (dataSection is null)
            return defs;

        foreach (var table in dataSection.Elements())
        {
            var columnsRoot = table.Elements().FirstOrDefault(x => x.Name.LocalName.Equals("Columns", StringComparison.Ordinal));
            // Column names come from each element's text, and a missing DataType defaults to
            // String.
            var columns = columnsRoot?.Elements().Select(c => new
            {
                name = c.Value,
                type = (string?)c.Attribute("DataType") ?? "String"
            }).Cast<object>().ToList() ?? new List<object>();

            defs.Add(new
            {
                name = (string?)table.Attribute("Name") ?? string.Empty,
                kind = table.Name.LocalName,
                value = table.Elements().FirstOrDefault(x => x.Name.LocalName.Equals("Value", StringComparison.Ordinal))?.Value,
                timeFormat = (string?)table.Attribute("TimeFormat"),
                columns
            });
        }

        return defs;
    }
}
