/*
 * Parses and rebuilds brace-delimited binding text such as {Orders[2].Name}, and resolves it
 * against runtime Data. Parse tries a strict pattern first and then a looser legacy pattern.
 * TryParseWithRegex turns the single match into a binding that holds the element name, decoded
 * parameters, row index, column path and options. ToDesignerBindingString writes those parts back
 * in the same order, using FormatColumnAccessor for the path and EncodeParameterValue for
 * parameter values. GetDataElement walks from the named element through the index and the path to
 * a DataElement.
 */
using Obdenix.Common.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

namespace Obdenix.Runtime;

/// <summary>
/// The debugger shows the element name followed by the raw parameter text, for example
/// Orders?id=7;.
/// </summary>
[DebuggerDisplay("{ElementNameWithParameters}")]
internal class DesignerBinding
{
    /// <summary>
    /// Strict grammar, anchored at both ends: a name starting with a letter or underscore, optional
    /// parameter groups like ?id=7&amp;mode=a; ending in a semicolon, an optional [n] index, an
    /// optional .Column or .["Any Text"] accessor, and an optional (options) part. Parameter names
    /// must be at least two characters, because the name pattern needs one leading letter plus at
    /// least one more non-'=' character.
    /// </summary>
    private static readonly Regex _bindingSyntaxRegex = new("^\\{(?<name>[A-Za-z_]+\\w*)(?<parms>(?:(?<psep>\\?|\\&)(?<pname>[A-Za-z_]+\\w*[^=]+)\\=(?<pval>[^&]*))*\\;)*(?<idx>\\[[0-9]+\\])?(?:\\.(?:(?<path>[A-Za-z_]+\\w*)|\\[(?<q>[\"'])(?<pkey>[^\"']*)\\k<q>\\]))?(?<opts>(?:\\()(?<optval>[^\\(\\)]*)(?:\\)))?\\}$");
    /// <summary>
    /// Same grammar as the strict pattern, except that the element name may also start with a
    /// digit. Parse uses it when withNumberNames is true.
    /// </summary>
    private static readonly Regex _bindingSyntaxRegexWithNumberNumes = new("^\\{(?<name>\\w+\\w*)(?<parms>(?:(?<psep>\\?|\\&)(?<pname>[A-Za-z_]+\\w*[^=]+)\\=(?<pval>[^&]*))*\\;)*(?<idx>\\[[0-9]+\\])?(?:\\.(?:(?<path>[A-Za-z_]+\\w*)|\\[(?<q>[\"'])(?<pkey>[^\"']*)\\k<q>\\]))?(?<opts>(?:\\()(?<optval>[^\\(\\)]*)(?:\\)))?\\}$");

    // This is left for compatibility reasons
    private static readonly Regex _legacyBindingSyntaxRegex = new("^\\s*\\{\\s*(?<name>[A-Za-z_0-9]+[A-Za-z_]*)(?<parms>(?:(?<psep>\\?|\\&)(?<pname>[^=]+)\\=(?<pval>[^&]*))*\\;)*(?<idx>\\[[0-9]+\\])?(?:\\.(?<path>.*))?\\s*\\}\\s*$");
    /// <summary>
    /// Both legacy patterns allow whitespace around and inside the braces, accept any non-'=' text
    /// as a parameter name, and take everything after the first dot as the path. A legacy path can
    /// therefore still carry a ["..."] wrapper, which TryParseWithRegex strips.
    /// </summary>
    private static readonly Regex _legacyBindingSyntaxRegexWithNumberNumes = new("^\\s*\\{\\s*(?<name>[A-Za-z_0-9]+[A-Za-z_0-9]*)(?<parms>(?:(?<psep>\\?|\\&)(?<pname>[^=]+)\\=(?<pval>[^&]*))*\\;)*(?<idx>\\[[0-9]+\\])?(?:\\.(?<path>.*))?\\s*\\}\\s*$");

    public string ElementName { get; protected set; }

    public string ElementNameWithParameters => ElementName + ParametersString;

    public string Path { get; protected set; }

    public object Extra { get; protected set; }

    public string Options { get; protected set; }

    public string ParametersString { get; protected set; }

    /// <summary>
    /// -1 means no [n] part. GetDataElement and ToDesignerBindingString test for Index &gt;= 0.
    /// </summary>
    public int Index { get; protected set; } = -1;

    protected DesignerBinding()
    {
    }

    /// <summary>
    /// An empty ElementName yields an empty string, and no other part is written. Parameters come
    /// from Extra, not from ParametersString, so the output reflects the decoded dictionary
    /// re-encoded. Example: ElementName Orders, Index 2, Path "Unit Price" gives {Orders[2].["Unit
    /// Price"]}.
    /// </summary>
    public string ToDesignerBindingString()
    {
        var bindingString = new StringBuilder();
        if (!ElementName.IsNullOrEmpty())
        {
            // Name
            bindingString.Append("{")
                         .Append(ElementName);

            // Parameters
            if (Extra is Dictionary<string, object> parameters && parameters.Count > 0)
            {
                // .. with always a semicolon at the end and a value
                var first = true;
                // The first pair gets '?' and later pairs get '&'. TryParseWithRegex requires
                // exactly this order and rejects any other sequence of separators.
                foreach (KeyValuePair<string, object> p in parameters)
                {
                    bindingString.Append(first ? "?" : "&");
                    bindingString.Append(p.Key)
                                 .Append("=")
                                 .Append(EncodeParameterValue(p.Value?.ToString() ?? string.Empty));
                    first = false;
                }
                bindingString.Append(';');
            }

            // Index
            if (Index >= 0)
            {
                bindingString.Append($"[")
                             .Append(Index)
                             .Append($"]");
            }

            // Path (column name)
            if (!Path.IsNullOrEmpty())
            {
                bindingString.Append(FormatColumnAccessor(Path));
            }

            // Options
            if (Options.IsNotNullOrEmpty())
            {
                bindingString.Append("(")
                             .Append(Options)
                             .Append(")");
            }

            bindingString.Append($"}}");
        }

        return bindingString.ToString();
    }

    /// <summary>
    /// Strict naming only: withNumberNames is false, so names starting with a digit parse only
    /// through the legacy pattern.
    /// </summary>
    public static bool TryParse(string text, out DesignerBinding binding)
    {
        return (binding = Parse(text, false)) != null;
    }

    public static DesignerBinding Parse(string text, bool withNumberNames = false)
    {
        // Any exception thrown while matching, including int.Parse overflowing on a very long
        // index, is swallowed here and makes Parse return null. The legacy pattern is not tried
        // afterwards.
        if (!text.IsNullOrEmpty())
            try
            {
                // Try with new expression first
                if (TryParseWithRegex(withNumberNames ? _bindingSyntaxRegexWithNumberNumes : _bindingSyntaxRegex, text, out DesignerBinding binding))
                {
                    return binding;
                }

                // It may be a legacy expression
                if (TryParseWithRegex(withNumberNames ? _legacyBindingSyntaxRegexWithNumberNumes : _legacyBindingSyntaxRegex, text, out binding))
                {
                    return binding;
                }
            }
            catch { }

        return null;
    }

    private static bool TryParseWithRegex(Regex regex, string text, out DesignerBinding binding)
    {
        binding = null;

        var matches = regex.Matches(text);
        // The patterns are anchored at both ends, so a count other than one means the text did not
        // match.
        if (matches.Count != 1)
        {
            return false;
        }

        var match = matches[0];
        var elementName = match.Groups["name"].Value;
        if (elementName.IsNullOrEmpty())
        {
            return false;
        }

        var result = new DesignerBinding
        {
            ElementName = elementName,
        };

        var path = match.Groups["path"];
        var pkey = match.Groups["pkey"];
        // The two alternatives are exclusive. For .Name the path group holds Name; for .["Unit
        // Price"] the pkey group holds Unit Price, without quotes or brackets.
        var pathValue = path.Success ? path.Value : (pkey.Success ? pkey.Value : null);
        if (!pathValue.IsNullOrEmpty())
        {
            // pathValue can be " ["1459179_Grid.Daten1"].Name " in case this is an archive database
            if (pathValue.Length > 4 && pathValue.StartsWith("[\"") && pathValue.EndsWith("\"]"))
            {
                pathValue = pathValue.Substring(2, pathValue.Length - 4);
            }

            result.Path = pathValue;
        }

        // The index group contains only digits inside brackets, so the trimmed text is digits or
        // empty.
        var indexText = match.Groups["idx"].Value.Trim('[', ']');
        if (indexText.IsNotNullOrEmpty())
        {
            result.Index = int.Parse(indexText);
        }

        var psep = match.Groups["psep"];
        var pname = match.Groups["pname"];
        var pval = match.Groups["pval"];
        var parameterCount = 0;
        // Counts parameters only when the first separator is '?' and every later one is '&'. Text
        // such as ?a1=x;?b1=y; gives separators ?,? and is rejected: parameterCount stays 0, and
        // ParametersString and Extra stay null.
        if (psep.Success && pname.Success && pval.Success)
        {
            var psepCaptures = psep.Captures;
            if (psepCaptures[0].Value == "?")
            {
                // After the '?', all captures need to be '&'s
                var success = true;
                for (var j = 1; j < psepCaptures.Count; j++)
                {
                    if (psepCaptures[j].Value != "&")
                    {
                        success = false;
                        break;
                    }
                }

                if (success)
                {
                    parameterCount = psepCaptures.Count;
                }
            }
        }

        // Captures are paired by position. For ?id=7&mode=a; the pairs are id→"7" and mode→"a". A
        // duplicate key keeps its first value, and values are unescaped with DecodeParameterValue.
        if (parameterCount > 0)
        {
            result.ParametersString = match.Groups["parms"].Value;

            var parameters = new Dictionary<string, object>();
            for (var j = 0; j < parameterCount; j++)
            {
                var key = pname.Captures[j]?.Value;
                var val = pval.Captures[j]?.Value;

                if (key.IsNotNullOrEmpty() && !parameters.ContainsKey(key))
                {
                    parameters.Add(key, DecodeParameterValue(val));
                }
            }

            result.Extra = parameters;
        }

        var opts = match.Groups["opts"];
        var optval = match.Groups["optval"];

        // Empty parentheses, as in {Orders()}, store null rather than an empty string, so
        // ToDesignerBindingString writes no () back.
        if (opts.Success && optval.Success)
        {
            var options = optval.Value;
            if (options.IsNullOrEmpty())
            {
                options = null;
            }

            result.Options = options;
        }

        binding = result;
        return true;
    }

    /// <summary>
    /// Returns .Name when NameHelper accepts the column name as an identifier, and otherwise the
    /// quoted form, for example .["Unit Price"]. Empty or null input gives an empty string, so
    /// nothing is appended.
    /// </summary>
    public static string FormatColumnAccessor(string columnName)
    {
        if (columnName.IsNullOrEmpty())
        {
            return string.Empty;
        }

        if (!NameHelper.IsValidIdentifierName(columnName))
        {
            return ".[\"" + columnName + "\"]";
        }

        return "." + columnName;
    }

    public DataElement GetDataElement()
    {
        // Uses the DataContext of the current screen view. If that context is not Data, the
        // overload below receives null and returns null.
        return GetDataElement(((FrameworkElement)RuntimePage.Current.ViewerEngine.CurrentScreenView).DataContext as Data);
    }

    /// <summary>
    /// Looks up ElementName in data. Without an index or a path it returns that element. With an
    /// index it needs a ListElement and returns the item, or the item's Path child; an index past
    /// the end yields null. With only a path it needs an ObjectElement. Any type mismatch or
    /// missing child returns null.
    /// </summary>
    public DataElement GetDataElement(Data data)
    {
        if (data != null && ElementName.IsNotNullOrEmpty())
        {
            var element = data[ElementName];
            if (Index < 0 && Path.IsNullOrEmpty())
            {
                return element;
            }
            if (Index >= 0)
            {
                var list = element as ListElement;
                if (list != null)
                {
                    var collectionItem = (DataElement)null;
                    var itemCount = list.Items.Count;
                    if (itemCount > 0 && Index < itemCount)
                    {
                        collectionItem = list.Items[Index];
                    }

                    if (Path.IsNullOrEmpty())
                    {
                        return collectionItem;
                    }

                    var objectElement = collectionItem as ObjectElement;
                    if (objectElement != null)
                    {
                        var subElement = objectElement[Path];
                        if (subElement != null)
                        {
                            return subElement;
                        }
                    }
                }
                return null;
            }
            if (Path.IsNotNullOrEmpty())
            {
                var objectElement = element as ObjectElement;
                if (objectElement != null)
                {
                    var subElement = objectElement[Path];
                    if (subElement != null)
                    {
                        return subElement;
                    }
                }
                return null;
            }
        }
        return null;
    }

    public static string EncodeParameterValue(string value)
    {
        return value.Replace("\r", "\\r")
                    .Replace("\n", "\\n")
                    .Replace("\t", "\\t")
                    .Replace("\b", "\\b")
                    .Replace("\f", "\\f")
                    // encode forbidden chars
                    .Replace("?", "\\u003f")
                    .Replace("&", "\\u0026")
                    .Replace("=", "\\u003d")
                    .Replace(";", "\\u003b");
    }

    /// <summary>
    /// Reverses EncodeParameterValue replacement by replacement, in the same order.
    /// </summary>
    public static string DecodeParameterValue(string value)
    {
        return value.Replace("\\r", "\r")
                    .Replace("\\n", "\n")
                    .Replace("\\t", "\t")
                    .Replace("\\b", "\b")
                    .Replace("\\f", "\f")
                    // decode forbidden chars
                    .Replace("\\u003f", "?")
                    .Replace("\\u0026", "&")
                    .Replace("\\u003d", "=")
                    .Replace("\\u003b", ";");
    }

    /// <summary>
    /// Writes parameters in the same ?key=value&amp;key=value; form as the loop in
    /// ToDesignerBindingString.
    /// </summary>
    private static void ToParameterString(StringBuilder sb, Dictionary<string, object> parameters)
    {
        var first = true;
        foreach (KeyValuePair<string, object> p in parameters)
        {
            sb.Append(first ? "?" : "&");
            sb.Append(p.Key)
              .Append("=")
              .Append(EncodeParameterValue(p.Value?.ToString() ?? string.Empty));
            first = false;
        }
        sb.Append(';');
    }
}
