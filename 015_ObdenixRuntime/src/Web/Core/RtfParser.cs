/*
 * Converts an RTF string into an HTML fragment in two passes. ReadTables first pulls the font
 * table, the color table and the \ansicpg code page out of the whole text. ToHtml then walks every
 * character: on '{' it pushes a clone of the current RtfState, on '}' it pops it back, and it
 * sends control words through ReadControl to Apply. Text reaches the output only through
 * AppendText, which drops it while a skipped destination is open and otherwise opens a <p> and a
 * styled <span> lazily. Output, tables and position are all instance fields, so each instance
 * holds one document's conversion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Obdenix.Runtime.Web.Core;

/// <summary>
/// Converts a plain Rich Text (RTF 1.x) document to HTML.
///
/// Destination-controlled groups (\fonttbl, \colortbl, \listtable, \stylesheet,
/// \info, \pict, \object) look like text when treated naively. The parser
/// implements brace-scoped group semantics: formatting is captured while a group
/// is open and everything irrelevant is skipped wholesale instead of leaking into
/// the output.
/// </summary>
internal sealed class RtfParser
{
    /// <summary>
    /// Indexed by byte value minus 0x80 for bytes 0x80–0x9F; DecodeByte reads it only when looking
    /// up the code page throws.
    /// </summary>
    private static readonly char[] Windows1252High =
    [
        '€', '\u0081', '‚', 'ƒ', '„', '…', '†', '‡', 'ˆ', '‰', 'Š', '‹', 'Œ', '\u008D', 'Ž', '\u008F',
        '\u0090', '‘', '’', '“', '”', '•', '–', '—', '˜', '™', 'š', '›', 'œ', '\u009D', 'ž', 'Ÿ'
    ];

    private readonly string _rtf;
    private readonly StringBuilder _html = new();
    /// <summary>
    /// Indexed by RTF font number; unused numbers in between hold empty strings, which produce no
    /// font-family.
    /// </summary>
    private readonly List<string> _fonts = [];
    /// <summary>
    /// Indexed by position in the color table. For "{\colortbl;\red255\green0\blue0;}" the entries
    /// are "", "#ff0000" and "", so \cf1 gives red and \cf0 gives no color.
    /// </summary>
    private readonly List<string> _colors = [];
    /// <summary>
    /// One saved state for each '{' that has not yet been closed.
    /// </summary>
    private readonly Stack<RtfState> _states = new();
    private RtfState _state = new();

    /// <summary>
    /// The run whose properties are currently open in the output. It stays open
    /// across consecutive spans with identical properties instead of being
    /// emitted as a new (redundant) span for every word.
    /// </summary>
    private RtfState? _openSpan;
    /// <summary>
    /// True between an emitted "&lt;p...&gt;" and its "&lt;/p&gt;".
    /// </summary>
    private bool _paragraphOpen;
    private int _position;
    private int _codePage = 1252;
    /// <summary>
    /// -1 means text is currently emitted.
    /// </summary>
    private int _skipDepth = -1;   // group depth at which skipping started
    /// <summary>
    /// Current brace nesting. It is 0 outside all groups, so the document's outer group sits at
    /// depth 1.
    /// </summary>
    private int _depth;

    public RtfParser(string rtf)
    {
        _rtf = rtf;
    }

    public string ToHtml()
    {
        // Tables must be known before the main pass so that \f and \cf indexes resolve, even
        // though the main pass skips the table groups themselves.
        ReadTables();

        _position = 0;
        while (_position < _rtf.Length)
        {
            var character = _rtf[_position];
            if (character == '{')
            {
                _position++;
                _depth++;
                // The clone lets every formatting change made inside the group be undone at its
                // closing brace.
                _states.Push(_state.Clone());
            }
            else if (character == '}')
            {
                _position++;
                // Only the brace that closes the group where skipping began ends it. For "{\*\x
                // text}", \* sets _skipDepth to 1 and the '}' seen at depth 1 clears it.
                if (_skipDepth >= 0 && _depth <= _skipDepth)
                    _skipDepth = -1;
                _depth--;
                // An extra unmatched '}' leaves the current state in place instead of throwing on
                // an empty stack.
                if (_states.Count > 0)
                    _state = _states.Pop();
            }
            else if (character == '\\')
            {
                ReadControl();
            }
            else
            {
                _position++;
                if (character is '\r' or '\n')
                    continue;   // formatted output ignores source line breaks
                AppendText(character.ToString());
            }
        }

        // Closes whatever span and paragraph the last text left open, so the returned HTML is
        // balanced.
        ClosePainting();
        if (_paragraphOpen)
            _html.Append("</p>");

        return _html.ToString();
    }

    private void ReadTables()
    {
        ReadFontTable();
        ReadColorTable();

        // "\ansicpg" is eight characters long, so the digits begin right after it; "\ansicpg1251"
        // gives 1251.
        var codePageStart = _rtf.IndexOf("\\ansicpg", StringComparison.Ordinal);
        if (codePageStart >= 0 && int.TryParse(ReadDigits(codePageStart + 8), out var codePage) && codePage > 0)
            _codePage = codePage;
    }

    private void ReadFontTable()
    {
        var start = _rtf.IndexOf("{\\fonttbl", StringComparison.Ordinal);
        if (start < 0)
            return;

        // The substring runs through the brace that matches the table's opening brace.
        var group = _rtf.Substring(start, Math.Min(GroupLength(start), _rtf.Length - start));
        // The first piece is "\fonttbl..." itself. Its "\f" is followed by letters, so no index
        // parses and the piece is skipped.
        foreach (var entry in group.Split('{', StringSplitOptions.RemoveEmptyEntries))
        {
            var fontIndex = entry.IndexOf("\\f", StringComparison.Ordinal);
            if (fontIndex < 0 || !int.TryParse(ReadDigits(0, entry[(fontIndex + 2)..]), out var index))
                continue;

            // The name runs from the space that ends the last control word to the first semicolon,
            // e.g. "\f0\froman Times New Roman;" gives index 0 and "Times New Roman".
            var nameEnd = entry.IndexOf(';');
            // The search starts at the last backslash before the semicolon, so spaces between
            // earlier control words cannot start the name.
            var nameStart = nameEnd > fontIndex ? entry.IndexOf(' ', entry.LastIndexOf('\\', nameEnd)) : -1;
            if (nameStart < 0 || nameEnd <= nameStart)
                continue;

            // Pads the list so that a sparse number such as \f5 can be stored at index 5.
            while (_fonts.Count <= index)
                _fonts.Add(string.Empty);
            _fonts[index] = entry[(nameStart + 1)..nameEnd].Trim();
        }
    }

    private void ReadColorTable()
    {
        var start = _rtf.IndexOf("{\\colortbl", StringComparison.Ordinal);
        if (start < 0)
            return;

        // Everything up to the first closing brace is split on ';', so each piece is one color
        // entry.
        var end = _rtf.IndexOf('}', start);
        if (end < 0)
            return;

        foreach (var entry in _rtf.Substring(start, end - start).Split(';'))
        {
            var red = ReadComponent(entry, "\\red");
            var green = ReadComponent(entry, "\\green");
            var blue = ReadComponent(entry, "\\blue");

            // An entry missing any component, such as the leading auto color, stays in the list as
            // an empty string so the later indexes still line up.
            _colors.Add(red < 0 || green < 0 || blue < 0
                ? string.Empty
                : $"#{red:x2}{green:x2}{blue:x2}");
        }
    }

    /// <summary>
    /// Returns -1 when the keyword is absent or has no digits after it.
    /// </summary>
    private static int ReadComponent(string entry, string keyword)
    {
        var start = entry.IndexOf(keyword, StringComparison.Ordinal);
        if (start < 0)
            return -1;

        var digits = new string(entry[(start + keyword.Length)..].TakeWhile(char.IsDigit).ToArray());
        return int.TryParse(digits, out var value) ? value : -1;
    }

    /// <summary>
    /// Only the outermost skipped destination records its depth. Nested destinations inside it do
    /// not move the point where skipping ends.
    /// </summary>
    private void BeginSkip()
    {
        if (_skipDepth < 0)
            _skipDepth = _depth;
    }

    private void ReadControl()
    {
        _position++;
        if (_position >= _rtf.Length)
            return;

        var character = _rtf[_position];
        // An escaped backslash or brace is literal text.
        if (character is '\\' or '{' or '}')
        {
            _position++;
            AppendText(character.ToString());
            return;
        }

        // \'hh is a byte in the document code page, not a Unicode code point.
        if (character == '\'')
        {
            _position++;
            // Needs two hex characters. Otherwise only the backslash and apostrophe are consumed
            // and nothing is output.
            if (_position + 1 < _rtf.Length && int.TryParse(_rtf.AsSpan(_position, 2), NumberStyles.HexNumber,
                    CultureInfo.InvariantCulture, out var code))
            {
                _position += 2;
                AppendText(DecodeByte(code));
            }
            return;
        }

        // Any other one-character symbol is consumed without output.
        if (!char.IsLetter(character))
        {
            if (character == '*')
                BeginSkip();   // \* destinations are never rendered
            _position++;
            return;
        }

        var wordStart = _position;
        while (_position < _rtf.Length && char.IsLetter(_rtf[_position]))
            _position++;
        var word = _rtf[wordStart.._position];

        var negative = _position < _rtf.Length && _rtf[_position] == '-';
        if (negative)
            _position++;

        var parameterStart = _position;
        while (_position < _rtf.Length && char.IsDigit(_rtf[_position]))
            _position++;
        int? parameter = parameterStart != _position
            ? int.Parse(_rtf[parameterStart.._position], CultureInfo.InvariantCulture) * (negative ? -1 : 1)
            : null;

        // This space ends the control word and is not part of the text.
        if (_position < _rtf.Length && _rtf[_position] == ' ')   // single word delimiter
            _position++;

        Apply(word, parameter);
    }

    /// <summary>
    /// Control words not listed below are ignored. For toggles, a missing parameter is not 0, so
    /// "\b" turns bold on and "\b0" turns it off.
    /// </summary>
    private void Apply(string word, int? parameter)
    {
        switch (word)
        {
            // Whole destinations: opened by a control word and consumed to the end of the group.
            case "fonttbl" or "colortbl" or "stylesheet" or "info" or "pict" or "object" or "themedata"
                or "colorschememapping" or "latentstyles" or "datastore" or "generator" or "listtable"
                or "listoverridetable":
                BeginSkip();
                break;

            case "par":
                // An empty \par still produces "<p></p>", because EndParagraph opens a paragraph
                // first.
                EndParagraph();
                break;
            case "line":
                // The span is closed before "<br>" and reopened by the next text.
                ClosePainting();
                EnsureParagraph();
                _html.Append("<br>");
                break;
            case "tab":
                AppendText("\t");
                break;
            case "cell" or "row":  // table separators: separate words instead of gluing them
                AppendText(" ");
                break;

            case "b":
                _state.Bold = parameter != 0;
                break;
            case "i":
                _state.Italic = parameter != 0;
                break;
            case "ul":
                _state.Underline = parameter != 0;
                break;
            case "ulnone":
                _state.Underline = false;
                break;
            case "strike":
                _state.Strike = parameter != 0;
                break;
            case "super":
                _state.VerticalAlign = parameter == 0 ? null : "super";
                break;
            case "sub":
                _state.VerticalAlign = parameter == 0 ? null : "sub";
                break;
            case "nosupersub":
                _state.VerticalAlign = null;
                break;
            case "fs":  // half points
                // "\fs24" is 24 half points, giving 12pt.
                _state.FontSize = parameter is > 0 ? parameter.Value / 2.0 : null;
                break;
            case "f":
                _state.FontIndex = parameter;
                break;
            case "cf":
                _state.ColorIndex = parameter;
                break;
            case "cb" or "highlight":
                // Index 0 is treated as no background, rather than as the color table's first
                // entry.
                _state.BackgroundIndex = parameter == 0 ? null : parameter;
                break;
            case "ql":
                _state.Alignment = null;
                break;
            case "qc":
                _state.Alignment = "center";
                break;
            case "qr":
                _state.Alignment = "right";
                break;
            case "qj":
                _state.Alignment = "justify";
                break;
            case "li":  // left indent, twips
                // Twips are converted to points: "\li720" gives 36pt.
                _state.IndentLeft = parameter is > 0 ? parameter.Value / 20.0 : null;
                break;
            case "fi":  // first-line indent is ignored
                break;
            case "plain":
                // Replaces the object rather than mutating it. The clones already on the stack are
                // separate, so they are unaffected.
                _state = _state.WithoutCharacterFormatting();
                break;
            case "pard":
                // Only state changes here. A <p> that is already open keeps the style it was
                // opened with.
                _state.ResetParagraph();
                break;
            case "uc":
                _state.UnicodeFallbackCount = parameter ?? 1;
                break;
            case "u":
                if (parameter is not null)
                {
                    // Values above 32767 are written as signed 16-bit numbers: -3913 + 65536 =
                    // 61623.
                    var codePoint = parameter.Value < 0 ? parameter.Value + 65536 : parameter.Value;
                    // A lone surrogate is emitted as a raw char, because char.ConvertFromUtf32
                    // rejects surrogate code points.
                    AppendText(codePoint is >= 0xD800 and <= 0xDFFF
                        ? ((char)codePoint).ToString()
                        : char.ConvertFromUtf32(codePoint));
                    SkipUnicodeFallback();
                }
                break;
        }
    }

    private void SkipUnicodeFallback()
    {
        // Each "\'hh" counts as one fallback character but spans four positions. A brace stops the
        // skip so group nesting stays intact.
        var toSkip = _state.UnicodeFallbackCount;
        while (toSkip > 0 && _position < _rtf.Length)
        {
            if (_rtf[_position] == '\\' && _position + 1 < _rtf.Length && _rtf[_position + 1] == '\'')
                _position += 4;
            else if (_rtf[_position] == '{' || _rtf[_position] == '}')
                break;
            else
                _position++;
            toSkip--;
        }
    }

    private string DecodeByte(int code)
    {
        if (_codePage > 0)
        {
            try
            {
                // If the code page is not available, the catches below fall back to the table and
                // Latin-1.
                var encoding = Encoding.GetEncoding(_codePage);
                var bytes = new byte[] { (byte)code };
                return encoding.GetString(bytes);
            }
            catch (ArgumentException)
            {
                // Unknown code page: fall through to the latin-1/cp1252 heuristic.
            }
            catch (NotSupportedException)
            {
            }
        }

        // Bytes outside 0x80–0x9F map directly to the char with the same value.
        if (code is >= 0x80 and <= 0x9F)
            return Windows1252High[code - 0x80].ToString();

        return ((char)code).ToString();
    }

    private void AppendText(string text)
    {
        // Text inside a skipped destination is discarded here, which is how the table, info and
        // picture groups stay out of the output.
        if (_skipDepth >= 0 || text.Length == 0)
            return;

        // The paragraph is opened before the span so the span nests inside the <p>.
        EnsureParagraph();
        OpenPainting();
        _html.Append(Escape(text));
    }

    private void EnsureParagraph()
    {
        if (_paragraphOpen)
            return;

        // Paragraph style comes from the state at the moment the first content of the paragraph
        // appears.
        _html.Append("<p");
        var style = new StringBuilder();
        if (_state.Alignment is not null)
            style.Append(CultureInfo.InvariantCulture, $"text-align:{_state.Alignment};");
        if (_state.IndentLeft is not null)
            style.Append(CultureInfo.InvariantCulture, $"margin-left:{_state.IndentLeft.Value.ToString("0.##", CultureInfo.InvariantCulture)}pt;");
        if (style.Length > 0)
            _html.Append(CultureInfo.InvariantCulture, $" style=\"{style}\"");
        _html.Append('>');
        _paragraphOpen = true;
    }

    private void EndParagraph()
    {
        // The span is closed first so the tags nest properly.
        ClosePainting();
        EnsureParagraph();
        _html.Append("</p>");
        _paragraphOpen = false;
    }

    private void OpenPainting()
    {
        // Consecutive text with the same character formatting keeps writing into one span.
        if (_openSpan is not null && _openSpan.SameCharacterFormatting(_state))
            return;

        ClosePainting();

        var style = new StringBuilder();
        if (_state.Bold)
            style.Append("font-weight:bold;");
        if (_state.Italic)
            style.Append("font-style:italic;");

        // Underline plus strike gives "underline line-through". Underline alone gives "underline
        // ", which Trim reduces to "underline".
        var decorations = (_state.Underline ? "underline " : string.Empty) + (_state.Strike ? "line-through" : string.Empty);
        if (decorations.Trim().Length > 0)
            style.Append(CultureInfo.InvariantCulture, $"text-decoration:{decorations.Trim()};");

        if (_state.VerticalAlign is not null)
            style.Append(CultureInfo.InvariantCulture, $"vertical-align:{_state.VerticalAlign};font-size:smaller;");
        if (_state.FontSize is not null)
            style.Append(CultureInfo.InvariantCulture, $"font-size:{_state.FontSize.Value.ToString("0.##", CultureInfo.InvariantCulture)}pt;");

        var font = FontName(_state.FontIndex);
        if (font.Length > 0)
            style.Append(CultureInfo.InvariantCulture, $"font-family:'{font.Replace("'", string.Empty)}';");

        var color = ColorValue(_state.ColorIndex);
        if (color.Length > 0)
            style.Append(CultureInfo.InvariantCulture, $"color:{color};");

        var background = ColorValue(_state.BackgroundIndex);
        if (background.Length > 0)
            style.Append(CultureInfo.InvariantCulture, $"background-color:{background};");

        // Plain text gets no span. _openSpan stays null, so the next text is checked again.
        if (style.Length == 0)
            return;

        _html.Append(CultureInfo.InvariantCulture, $"<span style=\"{EscapeAttribute(style.ToString())}\">");
        // A clone, so later changes to _state cannot alter what the open span is compared against.
        _openSpan = _state.Clone();
    }

    private void ClosePainting()
    {
        if (_openSpan is null)
            return;

        _html.Append("</span>");
        _openSpan = null;
    }

    private string FontName(int? index)
    {
        // A missing or out-of-range index yields an empty string, which adds no style.
        return index is not null && index.Value >= 0 && index.Value < _fonts.Count ? _fonts[index.Value] : string.Empty;
    }

    private string ColorValue(int? index)
    {
        return index is not null && index.Value >= 0 && index.Value < _colors.Count ? _colors[index.Value] : string.Empty;
    }

    /// <summary>
    /// Counts every brace from start and returns the length through the matching closing brace. If
    /// the braces never balance, it returns the rest of the text.
    /// </summary>
    private int GroupLength(int start)
    {
        var depth = 0;
        for (var index = start; index < _rtf.Length; index++)
        {
            if (_rtf[index] == '{')
                depth++;
            else if (_rtf[index] == '}' && --depth == 0)
                return index - start + 1;
        }

        return _rtf.Length - start;
    }

    private string ReadDigits(int start, string? source = null)
    {
        source ??= _rtf;
        // The start is clamped, so a start past the end yields an empty string.
        return new string(source[Math.Min(start, source.Length)..].TakeWhile(char.IsDigit).ToArray());
    }

    private static string Escape(string text)
    {
        // Tabs from \tab become an em space.
        return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\t", "&emsp;");
    }

    private static string EscapeAttribute(string text)
    {
        return text.Replace("&", "&amp;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;");
    }
}

/// <summary>
/// Formatting state that is saved and restored per group. The members are value types and strings,
/// so the shallow MemberwiseClone gives independent copies.
/// </summary>
internal sealed class RtfState
{
    public bool Bold { get; set; }
    public bool Italic { get; set; }
    public bool Underline { get; set; }
    public bool Strike { get; set; }
    public string? VerticalAlign { get; set; }
    public double? FontSize { get; set; }
    public int? FontIndex { get; set; }
    public int? ColorIndex { get; set; }
    public int? BackgroundIndex { get; set; }
    public string? Alignment { get; set; }
    public double? IndentLeft { get; set; }
    public int UnicodeFallbackCount { get; set; } = 1;

    public RtfState Clone() => (RtfState)MemberwiseClone();

    /// <summary>
    /// Paragraph properties and the \uc count survive \plain; all character formatting returns to
    /// its defaults.
    /// </summary>
    public RtfState WithoutCharacterFormatting() => new()
    {
        Alignment = Alignment,
        IndentLeft = IndentLeft,
        UnicodeFallbackCount = UnicodeFallbackCount
    };

    public void ResetParagraph()
    {
        Alignment = null;
        IndentLeft = null;
    }

    public bool SameCharacterFormatting(RtfState other) =>
        Bold == other.Bold
        && Italic == other.Italic
        && Underline == other.Underline
        && Strike == other.Strike
        && VerticalAlign == other.VerticalAlign
        && FontSize == other.FontSize
        && FontIndex == other.FontIndex
        && ColorIndex == other.ColorIndex
        && BackgroundIndex == other.BackgroundIndex;
}
