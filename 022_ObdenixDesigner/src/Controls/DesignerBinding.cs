/*
 * Models a reference from a designer property to a named data element, written as
 * {Element?p=v&q=w;[3].path(options)}. Parse tries a strict current-syntax regex first and falls
 * back to a looser legacy one. TryParseWithRegex turns the match into element name, parameters,
 * index, path and options. ToDesignerBindingString writes those fields back in the current syntax,
 * so the UpdateElement helpers rename an element by parsing, setting and rewriting, which also
 * turns legacy text into current syntax. The ToXaml methods emit XAML Binding markup, and
 * GetDataElement resolves the reference against the project's data model.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Obdenix.Common.Helpers;
using Obdenix.Controls;
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;

namespace Obdenix.Designer.Controls;

[DebuggerDisplay("{ElementNameWithParameters}")]
internal class DesignerBinding
{
    /// <summary>
    /// Protected, so instances come from Parse, ParseMultiple, CreateFrom or derived types;
    /// properties are then changed through the Set methods.
    /// </summary>
    protected DesignerBinding()
    {
    }

    public string ElementName { get; protected set; }
    public string ElementNameWithParameters => ElementName + ParametersString;

    public string Path { get; protected set; }
    /// <summary>
    /// -1 means no index; every writer emits the [n] part only for values of 0 or more.
    /// </summary>
    public int Index { get; protected set; } = -1;
    /// <summary>
    /// Holds a Dictionary&lt;string, object&gt; of parameters after Parse, SetParameters or the
    /// matching CreateFrom, but a List&lt;string&gt; of options, column and value after
    /// ParseMultiple; only the dictionary form is written out or substituted.
    /// </summary>
    public object Extra { get; protected set; }

    public string Options { get; protected set; }

    /// <summary>
    /// Raw parameter block including the leading ? and closing ;, as captured by Parse or rebuilt
    /// by SetParameters; appended to the name for the debugger display.
    /// </summary>
    public string ParametersString { get; protected set; }

    public void SetElementName(string elementName)
    {
        ElementName = elementName;
    }

    public void SetIndex(int index)
    {
        Index = index;
    }

    public void SetPath(string path)
    {
        Path = path;
    }

    public void SetParameters(Dictionary<string, object> data)
    {
        // Does nothing unless data has entries and Extra is a dictionary with entries.
        if (data != null && data.Count > 0)
            if (Extra is Dictionary<string, object> parameters && parameters.Count > 0)
            {
                var updatedParameters = new Dictionary<string, object>();
                foreach (var param in parameters)
                {
                    // A value of the form ~Name is a placeholder: Extra {id: "~CustomerId"} with
                    // data {CustomerId: 42} yields id = "42"; a placeholder whose name is not in
                    // data is kept as it is, like every other value.
                    if (param.Value is string str && str.StartsWith("~"))
                    {
                        var paramName = str[1..];
                        if (paramName != null && data.Keys.Contains(paramName))
                        {
                            updatedParameters.Add(param.Key, data[paramName]?.ToString());
                            continue;
                        }
                    }

                    updatedParameters.Add(param.Key, param.Value);
                }

                // Both Extra and ParametersString are replaced so ToDesignerBindingString and the
                // debugger display show the substituted values.
                Extra = updatedParameters;
                var sb = new StringBuilder();
                ToParameterString(sb, updatedParameters);
                ParametersString = sb.ToString();
            }
    }

    /// <summary>
    /// Element Orders, index 2 and path Total give {Binding Orders[2].Total}; Extra and Options are
    /// not part of XAML output, and an empty string comes back when no element name is set.
    /// </summary>
    public string ToXamlBindingString()
    {
        // syntax: {Binding ElementName}
        var sb = new StringBuilder();

        if (ElementName.IsNotNullOrEmpty())
        {
            sb.Append("{Binding ").Append(ElementName);

            if (Index >= 0) sb.Append("[").Append(Index).Append("]");

            if (Path.IsNotNullOrEmpty()) AppendXamlPath(sb, Path);

            sb.Append("}");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Same shape as ToXamlBindingString, but the element is read from the DataContext of the first
    /// FrameworkElement ancestor instead of the local one.
    /// </summary>
    public string ToXamlParentDataContextBindingString()
    {
        // syntax: {Binding DataContext.ElementName}
        var sb = new StringBuilder();

        if (ElementName.IsNotNullOrEmpty())
        {
            sb.Append("{Binding DataContext.").Append(ElementName);

            if (Index >= 0) sb.Append("[").Append(Index).Append("]");

            if (Path.IsNotNullOrEmpty()) AppendXamlPath(sb, Path);

            sb.Append(", RelativeSource={RelativeSource AncestorLevel=1, AncestorType={x:Type FrameworkElement}}}");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Binds to Path relative to the template's own data item, without the element name; a path
    /// that is not a plain identifier becomes an indexer with escaped quotes, so Unit Price gives
    /// {Binding [\"Unit Price\"]}.
    /// </summary>
    public string ToXamlBindingStringForTemplate()
    {
        // syntax: {Binding Path}
        if (Path.IsNotNullOrEmpty())
        {
            if (!_identifierPathRegex.IsMatch(Path)) return @"{Binding [\""" + Path + @"\""]}";

            return "{Binding " + Path + "}";
        }

        return string.Empty;
    }

    /// <summary>
    /// A letter or underscore followed by word characters uses dot access; anything else, such as a
    /// name with a space or hyphen, goes through the string indexer.
    /// </summary>
    private static void AppendXamlPath(StringBuilder sb, string path)
    {
        // check if we have an valid identifier path otherway use the column access []
        if (_identifierPathRegex.IsMatch(path))
        {
            sb.Append(".").Append(path);
        }
        else
        {
            sb.Append(@".[\""").Append(path).Append(@"\""]");
        }
    }

    public string ToDesignerBindingString()
    {
        // syntax: {ElementName?Param1=Val1&Param2=Val2[3].path(options)}
        var sb = new StringBuilder();

        if (ElementName.IsNotNullOrEmpty())
        {
            sb.Append('{').Append(ElementName);

            if (Extra is Dictionary<string, object> parameters && parameters.Count > 0)
            {
                var first = true;
                foreach (var pair in parameters)
                {
                    sb.Append(first ? '?' : '&');
                    sb.Append(pair.Key).Append('=').Append(EncodeParameterValue(pair.Value?.ToString() ?? string.Empty));
                    first = false;
                }

                // The closing ; is required by the parms group of the parse regexes to end a
                // parameter block.
                sb.Append(';');
            }

            if (Index >= 0) sb.Append("[").Append(Index).Append("]");

            // FormatColumnAccessor, not the regex test used for XAML, chooses between the .Name
            // and .["Name"] forms.
            if (Path.IsNotNullOrEmpty()) sb.Append(FormatColumnAccessor(Path));

            if (Options.IsNotNullOrEmpty()) sb.Append("(").Append(Options).Append(")");

            sb.Append('}');
        }

        return sb.ToString();
    }

    /// <summary>
    /// Current syntax: a name starting with a letter or underscore, zero or more ?/&amp; parameter
    /// blocks each closed by ;, an optional [digits] index, an optional .identifier or quoted
    /// ['key'] accessor, and an optional (options) part without nested parentheses; no whitespace
    /// around the braces.
    /// </summary>
    private static readonly Regex _bindingSyntaxRegex =
        new(
            """
            ^\{(?<name>[A-Za-z_]+\w*)(?<parms>(?:(?<psep>\?|\&)(?<pname>[A-Za-z_]+\w*[^=]+)\=(?<pval>[^&]*))*\;)*(?<idx>\[[0-9]+\])?(?:\.(?:(?<path>[A-Za-z_]+\w*)|\[(?<q>["'])(?<pkey>[^"']*)\k<q>\]))?(?<opts>(?:\()(?<optval>[^\(\)]*)(?:\)))?\}$
            """);

    /// <summary>
    /// Same as the current syntax except the element name may start with a digit; chosen by the
    /// withNumberNames flag of Parse.
    /// </summary>
    private static readonly Regex _bindingSyntaxRegexWithNumberNumes =
        new(
            """
            ^\{(?<name>\w+\w*)(?<parms>(?:(?<psep>\?|\&)(?<pname>[A-Za-z_]+\w*[^=]+)\=(?<pval>[^&]*))*\;)*(?<idx>\[[0-9]+\])?(?:\.(?:(?<path>[A-Za-z_]+\w*)|\[(?<q>["'])(?<pkey>[^"']*)\k<q>\]))?(?<opts>(?:\()(?<optval>[^\(\)]*)(?:\)))?\}$
            """);

    /// <summary>
    /// Legacy fallback: tolerates whitespace around the braces, accepts any parameter name up to =,
    /// and takes all text after the dot following name and index as the path, so it has no separate
    /// options part.
    /// </summary>
    private static readonly Regex _legacyBindingSyntaxRegex =
        new(
            """
            ^\s*\{\s*(?<name>[A-Za-z_0-9]+[A-Za-z_]*)(?<parms>(?:(?<psep>\?|\&)(?<pname>[^=]+)\=(?<pval>[^&]*))*\;)*(?<idx>\[[0-9]+\])?(?:\.(?<path>.*))?\s*\}\s*$
            """);

    /// <summary>
    /// Legacy fallback used when withNumberNames is set.
    /// </summary>
    private static readonly Regex _legacyBindingSyntaxRegexWithNumberNumes =
        new(
            """
            ^\s*\{\s*(?<name>[A-Za-z_0-9]+[A-Za-z_0-9]*)(?<parms>(?:(?<psep>\?|\&)(?<pname>[^=]+)\=(?<pval>[^&]*))*\;)*(?<idx>\[[0-9]+\])?(?:\.(?<path>.*))?\s*\}\s*$
            """);

    /// <summary>
    /// Plain identifier test used by the XAML writers: a letter or underscore, then word
    /// characters.
    /// </summary>
    private static readonly Regex _identifierPathRegex = new("^[A-Za-z_]" + @"\w*" + "$");

    /// <summary>
    /// Always uses the default name rules, with withNumberNames false.
    /// </summary>
    public static bool TryParse(string text, out DesignerBinding binding)
    {
        return (binding = Parse(text)) != null;
    }

    /// <summary>
    /// Returns null for null or empty text, for text neither regex accepts, and when parsing
    /// throws, such as for an index too large for int.Parse.
    /// </summary>
    public static DesignerBinding Parse(string text, bool withNumberNames = false)
    {
        // syntax: {ElementName?Param1=Val1&Param2=Val2[3].path(options)}
        if (text.IsNotNullOrEmpty())
            try
            {
                // The strict regex goes first, so text valid in both forms gets the structured
                // path and options groups instead of the legacy catch-all path.
                if (TryParseWithRegex(
                        withNumberNames ? _bindingSyntaxRegexWithNumberNumes : _bindingSyntaxRegex,
                        text, out var result))
                {
                    return result;
                }

                if (TryParseWithRegex(
                        withNumberNames ? _legacyBindingSyntaxRegexWithNumberNumes : _legacyBindingSyntaxRegex,
                        text, out result))
                {
                    return result;
                }
            }
            catch
            {
                // ignore exceptions, doesn't represent a legal binding string
            }

        return null;
    }

    private static bool TryParseWithRegex(Regex regex, string text, out DesignerBinding binding)
    {
        binding = null;

        var matches = regex.Matches(text);
        // Both patterns are anchored at both ends, so a text yields one match or none.
        if (matches.Count != 1)
            return false;

        var match = matches[0];

        var name = match.Groups["name"].Value;
        if (name.IsNullOrEmpty())
            return false;

        var designerBinding = new DesignerBinding
        {
            ElementName = name
        };

        // <path> first -> PivotColumn.Header
        // <pkey> fallback -> PivotColumn['Header']
        var pathGroup = match.Groups["path"];
        var pathKeyGroup = match.Groups["pkey"];
        // A dotted identifier fills path, and a quoted bracket accessor fills pkey without its
        // quotes, so {Col.['Header']} gives the path Header.
        var columnPath = pathGroup.Success
            ? pathGroup.Value
            : pathKeyGroup.Success
                ? pathKeyGroup.Value
                : null;

        if (!columnPath.IsNullOrEmpty())
        {
            // Strips a verbatim bracket form that the legacy catch-all path can capture:
            // ["Header"] becomes Header, while a bare [""] of length 4 is left as it is.
            if (columnPath.Length > 4 &&
                columnPath.StartsWith("[\"") &&
                columnPath.EndsWith("\"]"))
                columnPath = columnPath.Substring(2, columnPath.Length - 4);

            designerBinding.Path = columnPath;
        }

        var indexGroup = match.Groups["idx"];
        // The regex allows only digits between the brackets; a value beyond int range throws here
        // and Parse returns null.
        var index = indexGroup.Value.Trim('[', ']');
        if (index.IsNotNullOrEmpty()) designerBinding.Index = int.Parse(index);

        var associatedParameterGroup = match.Groups["psep"];
        var parameterNameGroup = match.Groups["pname"];
        var parameterValueGroup = match.Groups["pval"];

        var parameterCount = 0;
        if (associatedParameterGroup.Success &&
            parameterNameGroup.Success &&
            parameterValueGroup.Success)
        {
            CaptureCollection spaCaptures = associatedParameterGroup.Captures;
            // Parameters are kept only when the first separator is ? and every later one is &:
            // {Data?id=1&mode=2;} yields two, while {Data&id=1;} still parses but with no
            // parameters.
            if (spaCaptures[0].Value == "?")
            {
                // all further separators must be '&'
                var isLegalFormat = true;
                for (var i = 1; i < spaCaptures.Count; i++)
                    if (spaCaptures[i].Value != "&")
                    {
                        isLegalFormat = false;
                        break;
                    }

                if (isLegalFormat) parameterCount = spaCaptures.Count;
            }
        }

        if (parameterCount > 0)
        {
            designerBinding.ParametersString = match.Groups["parms"].Value;

            var parameters = new Dictionary<string, object>();
            // Captures line up by position across all blocks; when a name repeats, the first value
            // wins.
            for (var i = 0; i < parameterCount; i++)
            {
                var parameterName = parameterNameGroup.Captures[i]?.Value;
                var value = parameterValueGroup.Captures[i]?.Value;
                if (parameterName.IsNotNullOrEmpty() && !parameters.ContainsKey(parameterName))
                    parameters.Add(parameterName, DecodeParameterValue(value));
            }

            designerBinding.Extra = parameters;
        }

        var optionsValueGroup = match.Groups["optval"];
        if (match.Groups["opts"].Success && optionsValueGroup.Success)
        {
            var options = optionsValueGroup.Value;
            // Empty parentheses () are stored as null, so ToDesignerBindingString drops them.
            if (options.IsNullOrEmpty()) options = null;
            designerBinding.Options = options;
        }

        binding = designerBinding;
        return true;
    }

    // Produces the dot-pretty form when safe, otherwise the bracket form with the quoted key.
    public static string FormatColumnAccessor(string columnName)
    {
        // Null or empty input writes no accessor; NameHelper.IsValidIdentifierName decides between
        // the dot and bracket forms.
        if (columnName.IsNullOrEmpty()) return string.Empty;

        return NameHelper.IsValidIdentifierName(columnName) ? "." + columnName : ".[\"" + columnName + "\"]";
    }

    public static DesignerBinding[] ParseMultiple(string text)
    {
        // syntax: {#ElementName1,Options1,Column1,Value1;ElementName2,Options2,Column2,Value2;...}
        if (text.IsNotNullOrEmpty())
            try
            {
                // Text without the {# prefix, or with no entry of exactly four parts, returns null
                // rather than an empty array.
                if (text.StartsWith("{#"))
                {
                    var bindings = new List<DesignerBinding>();
                    foreach (var bindingStr in text.TrimStart('{', '#').TrimEnd('}').Split(';'))
                    {
                        // RemoveEmptyEntries drops blank parts, so an entry with an empty field
                        // has fewer than four parts and is skipped; a raw comma inside a part also
                        // changes the count, and the options part is passed through
                        // BindingHelper.DecodeComma.
                        var bindingParts = bindingStr.Split(',', System.StringSplitOptions.RemoveEmptyEntries);
                        if (bindingParts.Length == 4)
                        {
                            // Extra becomes a list of options, column and value, so
                            // ToDesignerBindingString writes these bindings as {Name} only.
                            var extra = new List<string>
                            {
                                BindingHelper.DecodeComma(bindingParts[1].Trim()),
                                bindingParts[2].Trim(),
                                bindingParts[3].Trim()
                            };

                            var binding = new DesignerBinding
                            {
                                ElementName = bindingParts[0].Trim(),
                                Extra = extra
                            };
                            bindings.Add(binding);
                        }
                    }

                    if (bindings.Count > 0) return bindings.ToArray();
                }
            }
            catch
            {
                // ignore exceptions, doesn't represent a legal bindings string
            }

        return null;
    }

    public static DesignerBinding CreateFrom(string elementName)
    {
        return new DesignerBinding
        {
            ElementName = elementName
        };
    }

    public static DesignerBinding CreateFrom(string elementName, string path, int index)
    {
        return new DesignerBinding
        {
            ElementName = elementName,
            Path = path,
            Index = index
        };
    }

    public static DesignerBinding CreateFrom(string elementName, Dictionary<string, object> parameters, string options)
    {
        return new DesignerBinding
        {
            ElementName = elementName,
            Extra = parameters,
            Options = options
        };
    }

    /// <summary>
    /// Renames the element in a stored binding string: {Orders[1].Total} with Orders renamed to
    /// Sales gives {Sales[1].Total}. Text that is not a binding to exactly that name (ordinal,
    /// case-sensitive) comes back unchanged, while matching legacy text comes back in the current
    /// syntax.
    /// </summary>
    public static string UpdateElementIfBound(string property, string elementName, string newElementName)
    {
        var binding = Parse(property);
        if (binding != null && binding.ElementName.Equals(elementName, System.StringComparison.Ordinal))
        {
            binding.SetElementName(newElementName);
            var newProperty = binding.ToDesignerBindingString();
            return newProperty;
        }

        return property;
    }

    /// <summary>
    /// Same as UpdateElementIfBound but writes through ref; property is left untouched when nothing
    /// matches.
    /// </summary>
    public static void UpdateElement(ref string property, string elementName, string newElementName)
    {
        var binding = Parse(property);
        if (binding != null && binding.ElementName.Equals(elementName, System.StringComparison.Ordinal))
        {
            binding.SetElementName(newElementName);
            var newProperty = binding.ToDesignerBindingString();
            property = newProperty;
        }
    }

    public static bool TryUpdateElement(ref string property, string elementName, string newElementName)
    {
        return TryUpdateElement(ref property, elementName, newElementName, out _);
    }

    /// <summary>
    /// Also hands back the parsed and renamed binding, or null with false when property is not a
    /// binding to elementName.
    /// </summary>
    public static bool TryUpdateElement(ref string property, string elementName, string newElementName,
        out DesignerBinding updatedBinding)
    {
        var binding = Parse(property);
        if (binding != null && binding.ElementName.Equals(elementName, System.StringComparison.Ordinal))
        {
            binding.SetElementName(newElementName);
            var newProperty = binding.ToDesignerBindingString();
            property = newProperty;
            updatedBinding = binding;
            return true;
        }

        updatedBinding = null;
        return false;
    }

    /// <summary>
    /// Yields a one-line preview: leading whitespace is skipped, the text is cut at the first line
    /// break, and at most 100 characters are kept, with ... marking each cut side.
    /// </summary>
    public static string ShortenValue(string value)
    {
        if (string.IsNullOrEmpty(value)) return string.Empty;

        var result = value;

        try
        {
            // trim from start with whitespace skip
            int nstart;
            for (nstart = 0; nstart < result.Length; nstart++)
                if (!char.IsWhiteSpace(result[nstart]))
                    break;

            // continue trim result to nlen
            int nlen = 0;
            if (nstart < result.Length)
            {
                // Stops at the first line break or once 151 characters are taken; the final
                // Substring then limits the result to 100.
                for (nlen = nstart; nlen < result.Length; nlen++)
                    if (result[nlen] == '\r' || result[nlen] == '\n' || nlen - nstart > 150)
                        break;

                result = result.Substring(nstart, nlen - nstart);
            }

            // Adds a ... prefix when leading whitespace was skipped and a ... suffix when the scan
            // stopped before the end of value, so "  abc\ndef" gives "...abc...".
            return (nstart > 0 ? "..." : string.Empty) + result.Substring(0, System.Math.Min(100, result.Length)) +
                   (nlen < value.Length ? "..." : string.Empty);
        }
        catch (System.Exception ex)
        {
            // Any exception is logged and the original value returned.
            LogHelper.Error(ex);
        }

        return value;
    }

    public DataElementInfo GetDataElement()
    {
        // Resolves against the data of the currently loaded project package.
        return GetDataElement(ObdenixProject.Package.Data);
    }

    /// <summary>
    /// Returns the element itself when there is neither index nor path, otherwise the list item or
    /// object property they select, and null when data, name, item or property cannot be resolved.
    /// </summary>
    public DataElementInfo GetDataElement(DataInfo data)
    {
        if (data != null && ElementName.IsNotNullOrEmpty())
        {
            var elementInfo = data.Elements[ElementName];
            if (Index < 0 && Path.IsNullOrEmpty())
                return elementInfo;

            // An index only resolves on a list element; a path after it needs that item to be an
            // object element and reads its property.
            if (Index >= 0)
            {
                if (elementInfo is ListElementInfo listElementInfo)
                {
                    DataElementInfo itemElementInfo = null;

                    var count = listElementInfo.Items.Count;
                    // Only indexes within the item list are resolved: with 3 items, indexes 0 to 2.
                    if (count > 0 && Index < count)
                        itemElementInfo = listElementInfo.Items[Index];

                    if (Path.IsNullOrEmpty())
                        return itemElementInfo;

                    if (itemElementInfo is ObjectElementInfo objectElementInfo)
                    {
                        var propertyElementInfo = objectElementInfo.Properties[Path];
                        if (propertyElementInfo != null)
                            return propertyElementInfo;
                    }
                }

                return null;
            }

            // Without an index, a path reads a property of the element itself, which must be an
            // object element.
            if (Path.IsNotNullOrEmpty())
            {
                if (elementInfo is ObjectElementInfo objectElementInfo)
                {
                    var propertyElementInfo = objectElementInfo.Properties[Path];
                    if (propertyElementInfo != null)
                        return propertyElementInfo;
                }

                return null;
            }
        }

        return null;
    }

    public static string EncodeParameterValue(string value)
    {
        return value
            .Replace("\\", "\\u005c")
            .Replace("\r", "\\r")
            .Replace("\n", "\\n")
            .Replace("\t", "\\t")
            .Replace("\b", "\\b")
            .Replace("\f", "\\f")
            .Replace("?", "\\u003f")
            .Replace("&", "\\u0026")
            .Replace("=", "\\u003d")
            .Replace(";", "\\u003b");
    }

    public static string DecodeParameterValue(string value)
    {
        return value
            .Replace("\\r", "\r")
            .Replace("\\n", "\n")
            .Replace("\\t", "\t")
            .Replace("\\b", "\b")
            .Replace("\\f", "\f")
            .Replace("\\u003f", "?")
            .Replace("\\u0026", "&")
            .Replace("\\u003d", "=")
            .Replace("\\u003b", ";")
            .Replace("\\u005c", "\\");
    }

    /// <summary>
    /// Writes the same ?key=value&amp;...; block as ToDesignerBindingString; SetParameters uses it
    /// to rebuild ParametersString.
    /// </summary>
    private static void ToParameterString(StringBuilder sb, Dictionary<string, object> parameters)
    {
        var first = true;
        foreach (var pair in parameters)
        {
            sb.Append(first ? '?' : '&');
            sb.Append(pair.Key).Append('=').Append(EncodeParameterValue(pair.Value?.ToString() ?? string.Empty));
            first = false;
        }

        sb.Append(';');
    }
}
