// Stand-in for ActiproSoftware.Text (ActiproSoftware.Text.Wpf), the text model under Actipro's
// SyntaxEditor: documents, snapshots, lines, offsets and ranges, token readers over the language's
// lexer (Lexing.cs), and plain search and replace. Written from the callers in this code base; the
// LL parsing engine is not rebuilt (see the LLParser stand-in). No licence logic.
using System.Text.RegularExpressions;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Searching;
using ActiproSoftware.Text.Tagging;
using ActiproSoftware.Text.Utility;

namespace ActiproSoftware.Text
{
    public enum CaseSensitivity { AutoCorrect, Insensitive, Sensitive }
    public enum TextOffsetTrackingMode { Negative, Positive }
    public enum TextChangeTypes { Custom, AutoComplete, Replace, ReplaceAll, Typing, Paste, Delete }

    public interface IKeyedObject
    {
        string Key { get; }
    }

    public interface IClassificationType : IKeyedObject
    {
        string Description { get; }
    }

    public interface IExampleTextProvider
    {
        string ExampleText { get; }
    }

    public interface ISyntaxLanguage : IKeyedObject
    {
        T GetService<T>() where T : class;
        void RegisterService<T>(T service) where T : class;
    }

    public static class ClassificationTypes
    {
        public static IClassificationType SyntaxError { get; } = new ClassificationType("SyntaxError", "Syntax Error");
        public static IClassificationType Warning { get; } = new ClassificationType("Warning", "Warning");
    }

    public readonly struct TextPosition
    {
        public TextPosition(int line, int character)
        {
            Line = line;
            Character = character;
        }

        public int Line { get; }
        public int Character { get; }
    }

    public readonly struct TextPositionRange
    {
        public TextPosition StartPosition { get; }
    }

    public readonly struct TextRange
    {
        public TextRange(int offset) : this(offset, offset) { }

        public TextRange(int startOffset, int endOffset)
        {
            StartOffset = Math.Min(startOffset, endOffset);
            EndOffset = Math.Max(startOffset, endOffset);
        }

        public int StartOffset { get; }
        public int EndOffset { get; }
        public bool IntersectsWith(int offset) => offset >= StartOffset && offset <= EndOffset;
    }

    /// <summary>One immutable version of a document's text.</summary>
    public interface ITextSnapshot
    {
        string Text { get; }
        TextRange TextRange { get; }
        int Length { get; }
        ITextDocument Document { get; }
        ITextSnapshotLineCollection Lines { get; }
        ITextSnapshotReader GetReader(int offset);
        ITextSnapshotReader GetReader(TextPosition position);
        int PositionToOffset(TextPosition position);
        TextPosition OffsetToPosition(int offset);
        ISearchResultSet FindNext(ISearchOptions options, int startOffset, bool canWrap);
        ISearchResultSet FindNext(ISearchOptions options, int startOffset, bool canWrap, TextRange searchTextRange);
        ISearchResultSet FindAll(ISearchOptions options, params TextRange[] searchTextRanges);
    }

    public interface ITextSnapshotLineCollection : IReadOnlyList<ITextSnapshotLine>
    {
    }

    public interface ITextSnapshotLine
    {
        int Index { get; }
        string Text { get; }
        int StartOffset { get; }
        int EndOffset { get; }
        ITextSnapshot Snapshot { get; }
        TextSnapshotRange SnapshotRange { get; }
    }

    /// <summary>Reads a snapshot token by token, at a text offset.</summary>
    public interface ITextSnapshotReader
    {
        IToken Token { get; }
        string TokenText { get; }
        bool IsAtSnapshotEnd { get; }
        bool GoToPreviousToken();
        void GoToSnapshotStart();
        IToken ReadToken();
    }

    public interface ITextVersionRange
    {
        TextSnapshotRange Translate(ITextSnapshot snapshot);
    }

    public interface ITextDocument
    {
        ITextSnapshot CurrentSnapshot { get; }
        bool IsReadOnly { get; set; }
        PropertyDictionary Properties { get; }
        void SetText(string text);
        bool ReplaceText(TextChangeTypes type, TextRange range, string text);
        ISearchResultSet ReplaceAll(ISearchOptions options, params TextRange[] searchTextRanges);
        event EventHandler TextChanged;
    }

    public interface ICodeDocument : ITextDocument
    {
        ISyntaxLanguage Language { get; set; }
        IParseData ParseData { get; set; }
        event EventHandler ParseDataChanged;
    }

    public readonly struct TextSnapshotOffset
    {
        public TextSnapshotOffset(ITextSnapshot snapshot, int offset)
        {
            Snapshot = snapshot;
            Offset = offset;
        }

        public ITextSnapshot Snapshot { get; }
        public int Offset { get; }
        public bool IsDeleted => Snapshot == null || Offset < 0;
        public static TextSnapshotOffset Deleted => new(null, -1);
        public ITextSnapshotLine Line => Snapshot.Lines[Snapshot.OffsetToPosition(Offset).Line];

        /// <summary>Snapshots here keep no change history: the offset carries over, clamped to the target's length.</summary>
        public int TranslateTo(ITextSnapshot snapshot, TextOffsetTrackingMode mode) => Math.Min(Offset, snapshot.Length);
    }

    public readonly struct TextSnapshotRange : ITextVersionRange
    {
        public TextSnapshotRange(TextSnapshotRange range) : this(range.Snapshot, range.StartOffset, range.EndOffset) { }

        public TextSnapshotRange(ITextSnapshot snapshot, int startOffset, int endOffset)
        {
            Snapshot = snapshot;
            StartOffset = Math.Min(startOffset, endOffset);
            EndOffset = Math.Max(startOffset, endOffset);
        }

        public ITextSnapshot Snapshot { get; }
        public int StartOffset { get; }
        public int EndOffset { get; }
        public int Length => EndOffset - StartOffset;
        public bool IsZeroLength => Length == 0;
        public static TextSnapshotRange Deleted => default;
        public TextRange TextRange => new(StartOffset, EndOffset);
        public string Text => Snapshot?.Text.Substring(StartOffset, Length);
        public TextPosition StartPosition => Snapshot.OffsetToPosition(StartOffset);

        public TextSnapshotRange TranslateTo(ITextSnapshot snapshot, TextRangeTrackingModes mode = TextRangeTrackingModes.Default) => Translate(snapshot);

        public TextSnapshotRange Translate(ITextSnapshot snapshot) =>
            new(snapshot, Math.Min(StartOffset, snapshot.Length), Math.Min(EndOffset, snapshot.Length));
    }

    public enum TextRangeTrackingModes { Default, ExpandBothEdges, DeleteWhenZeroLength }
}

namespace ActiproSoftware.Text.Implementation
{
    public class ClassificationType : IClassificationType
    {
        public ClassificationType(string key) : this(key, key) { }

        public ClassificationType(string key, string description)
        {
            Key = key;
            Description = description;
        }

        public string Key { get; }
        public string Description { get; }
    }

    /// <summary>Comments lines by prefixing them with a start delimiter.</summary>
    public class LineBasedLineCommenter
    {
        public string StartDelimiter { get; set; }
    }

    /// <summary>A language: a key and the services (lexer, taggers, parser, ...) registered on it.</summary>
    public class SyntaxLanguage : ISyntaxLanguage
    {
        private readonly Dictionary<Type, object> _services = [];

        public SyntaxLanguage(string key) => Key = key;

        public string Key { get; }

        public T GetService<T>() where T : class => _services.TryGetValue(typeof(T), out var s) ? (T)s : null;

        public void RegisterService<T>(T service) where T : class => _services[typeof(T)] = service;

        public void RegisterService(object service) => _services[service.GetType()] = service;

        public void RegisterParser(IParser parser) => RegisterService<IParser>(parser);

        public void RegisterLineCommenter(LineBasedLineCommenter commenter) => RegisterService(commenter);

        public IParseData Parse(string text)
        {
            var document = new CodeDocument { Language = this };
            document.SetText(text);
            return document.ParseData ?? new TextOnlyParseData(document.CurrentSnapshot);
        }

        private sealed class TextOnlyParseData(ITextSnapshot snapshot) : IParseData
        {
            public ITextSnapshot Snapshot { get; } = snapshot;
        }
    }

    public class TextSnapshot : ITextSnapshot
    {
        private readonly List<int> _lineStarts = [0];

        public TextSnapshot(ITextDocument document, string text)
        {
            Document = document;
            Text = text ?? string.Empty;
            for (var i = 0; i < Text.Length; i++)
                if (Text[i] == '\n') _lineStarts.Add(i + 1);
            Lines = new LineCollection(this);
        }

        public string Text { get; }
        public TextRange TextRange => new(0, Text.Length);
        public int Length => Text.Length;
        public ITextDocument Document { get; }
        public ITextSnapshotLineCollection Lines { get; }

        private IReadOnlyList<IToken> _tokens;

        /// <summary>The snapshot's tokens, lexed once with the language's dynamic lexer when there is one.</summary>
        internal IReadOnlyList<IToken> Tokens => _tokens ??=
            (Document as ICodeDocument)?.Language?.GetService<ILexer>() is Lexing.Implementation.DynamicLexer lexer
                ? lexer.Tokenize(Text)
                : SplitByCharacterClass(Text);

        internal static IReadOnlyList<IToken> SplitByCharacterClass(string text)
        {
            static int Kind(char c) => char.IsLetterOrDigit(c) || c == '_' ? 0 : char.IsWhiteSpace(c) ? 1 : 2;
            var tokens = new List<IToken>();
            for (var start = 0; start < text.Length;)
            {
                var end = start + 1;
                if (Kind(text[start]) != 2)
                    while (end < text.Length && Kind(text[end]) == Kind(text[start])) end++;
                tokens.Add(new Lexing.Implementation.MergableToken(0, null, start, end, null));
                start = end;
            }
            return tokens;
        }

        public ITextSnapshotReader GetReader(int offset) => new TextSnapshotReader(this, offset);
        public ITextSnapshotReader GetReader(TextPosition position) => GetReader(PositionToOffset(position));

        public int PositionToOffset(TextPosition position)
        {
            var line = Math.Clamp(position.Line, 0, _lineStarts.Count - 1);
            return Math.Min(_lineStarts[line] + Math.Max(0, position.Character), Lines[line].EndOffset);
        }

        public TextPosition OffsetToPosition(int offset)
        {
            offset = Math.Clamp(offset, 0, Length);
            var line = _lineStarts.BinarySearch(offset);
            if (line < 0) line = ~line - 1;
            return new TextPosition(line, offset - _lineStarts[line]);
        }

        /// <summary>The next match over the whole text.</summary>
        public ISearchResultSet FindNext(ISearchOptions options, int startOffset, bool canWrap) =>
            FindNext(options, startOffset, canWrap, new TextRange(0, Length));

        public ISearchResultSet FindNext(ISearchOptions options, int startOffset, bool canWrap, TextRange searchTextRange)
        {
            var all = FindAll(options, searchTextRange).Results;
            ISearchResult next = options.SearchUp
                ? all.LastOrDefault(r => r.FindSnapshotRange.EndOffset <= startOffset) ?? (canWrap ? all.LastOrDefault() : null)
                : all.FirstOrDefault(r => r.FindSnapshotRange.StartOffset >= startOffset) ?? (canWrap ? all.FirstOrDefault() : null);
            return new SearchResultSet(next == null ? [] : [next]);
        }

        public ISearchResultSet FindAll(ISearchOptions options, params TextRange[] searchTextRanges)
        {
            if (searchTextRanges == null || searchTextRanges.Length == 0) searchTextRanges = [new TextRange(0, Length)];
            var results = new List<ISearchResult>();
            var regex = options.CreateRegex();
            if (regex == null) return new SearchResultSet(results);
            foreach (var range in searchTextRanges)
            {
                var start = Math.Clamp(range.StartOffset, 0, Length);
                var end = Math.Clamp(range.EndOffset, start, Length);
                foreach (Match m in regex.Matches(Text.Substring(start, end - start)))
                    if (m.Length > 0) results.Add(new SearchResult(new TextSnapshotRange(this, start + m.Index, start + m.Index + m.Length)));
            }
            return new SearchResultSet(results);
        }

        private sealed class LineCollection(TextSnapshot snapshot) : ITextSnapshotLineCollection
        {
            public ITextSnapshotLine this[int index] => new TextSnapshotLine(snapshot, index,
                snapshot._lineStarts[index],
                index + 1 < snapshot._lineStarts.Count ? snapshot._lineStarts[index + 1] - 1 : snapshot.Length);

            public int Count => snapshot._lineStarts.Count;
            public IEnumerator<ITextSnapshotLine> GetEnumerator() { for (var i = 0; i < Count; i++) yield return this[i]; }
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }

        private sealed class TextSnapshotLine(TextSnapshot snapshot, int index, int start, int end) : ITextSnapshotLine
        {
            public int Index => index;
            public int StartOffset => start;
            public int EndOffset => end > start && snapshot.Text[end - 1] == '\r' ? end - 1 : end;
            public int Length => EndOffset - StartOffset;
            public string Text => snapshot.Text.Substring(StartOffset, Length);
            public ITextSnapshot Snapshot => snapshot;
            public TextSnapshotRange SnapshotRange => new(snapshot, StartOffset, EndOffset);
        }
    }

    /// <summary>
    /// Reader over a snapshot's tokens. The tokens come from the dynamic lexer of the document's
    /// language; without one, a token is a run of word characters, a run of white space, or a single
    /// other character (Id 0, no Key).
    /// </summary>
    public class TextSnapshotReader : ITextSnapshotReader
    {
        private readonly IReadOnlyList<IToken> _tokens;

        public TextSnapshotReader(ITextSnapshot snapshot, int offset)
        {
            Snapshot = snapshot;
            Offset = offset;
            _tokens = snapshot is TextSnapshot own ? own.Tokens : TextSnapshot.SplitByCharacterClass(snapshot.Text);
        }

        public ITextSnapshot Snapshot { get; }
        public int Offset { get; set; }
        public bool IsAtSnapshotEnd => Offset >= Snapshot.Length;
        public void GoToSnapshotStart() => Offset = 0;

        private int Index
        {
            get
            {
                if (_tokens.Count == 0) return -1;
                int lo = 0, hi = _tokens.Count - 1;
                while (lo < hi)
                {
                    var mid = (lo + hi + 1) / 2;
                    if (_tokens[mid].StartOffset <= Offset) lo = mid; else hi = mid - 1;
                }
                return lo;
            }
        }

        public IToken Token => Index < 0 ? null : _tokens[Index];

        public string TokenText => Token is { } token ? Snapshot.Text.Substring(token.StartOffset, token.Length) : string.Empty;

        /// <summary>Returns the token at the offset and moves past it.</summary>
        public IToken ReadToken()
        {
            var token = Token;
            Offset = token == null ? Snapshot.Length : Math.Max(token.EndOffset, Offset + 1);
            return token;
        }

        public bool GoToPreviousToken()
        {
            var index = Index;
            if (index <= 0) return false;
            Offset = _tokens[index - 1].StartOffset;
            return true;
        }
    }

    /// <summary>A document holding its current snapshot; each change makes a new snapshot.</summary>
    public class CodeDocument : ICodeDocument
    {
        private IParseData _parseData;

        public CodeDocument() => CurrentSnapshot = new TextSnapshot(this, string.Empty);

        public ITextSnapshot CurrentSnapshot { get; private set; }
        public bool IsReadOnly { get; set; }
        public PropertyDictionary Properties { get; } = new();
        public ISyntaxLanguage Language { get; set; }

        public IParseData ParseData
        {
            get => _parseData;
            set
            {
                _parseData = value;
                ParseDataChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler TextChanged;
        public event EventHandler ParseDataChanged;

        public void SetText(string text) => SetText(TextChangeTypes.Custom, text);

        /// <summary>As the real document does, a text change runs the language's parser and raises ParseDataChanged with its result.</summary>
        public void SetText(TextChangeTypes type, string text)
        {
            CurrentSnapshot = new TextSnapshot(this, text);
            TextChanged?.Invoke(this, EventArgs.Empty);
            if (Language?.GetService<IParser>() is { } parser)
                ParseData = parser.Parse(new ParseRequest(CurrentSnapshot));
        }

        public bool ReplaceText(TextChangeTypes type, TextRange range, string text)
        {
            if (IsReadOnly) return false;
            var current = CurrentSnapshot.Text;
            var start = Math.Clamp(range.StartOffset, 0, current.Length);
            var end = Math.Clamp(range.EndOffset, start, current.Length);
            SetText(type, current[..start] + text + current[end..]);
            return true;
        }

        public ISearchResultSet ReplaceAll(ISearchOptions options, params TextRange[] searchTextRanges)
        {
            var found = CurrentSnapshot.FindAll(options, searchTextRanges);
            if (IsReadOnly || found.Results.Count == 0) return found;
            var text = CurrentSnapshot.Text;
            foreach (var result in found.Results.OrderByDescending(r => r.FindSnapshotRange.StartOffset))
            {
                var r = result.FindSnapshotRange;
                text = text[..r.StartOffset] + (options.ReplaceText ?? string.Empty) + text[r.EndOffset..];
            }
            SetText(TextChangeTypes.ReplaceAll, text);
            return found;
        }
    }

}

namespace ActiproSoftware.Text.Searching
{
    public interface ISearchPatternProvider : IKeyedObject
    {
        /// <summary>The name shown for the provider, such as in a search dialog's list of search types.</summary>
        string Description { get; }
        string GetFindPattern(string findText);
    }

    public static class SearchPatternProviders
    {
        public static ISearchPatternProvider Normal { get; } = new Provider("Normal", "Normal", Regex.Escape);
        public static ISearchPatternProvider RegularExpression { get; } = new Provider("RegularExpression", "Regular expression", t => t);
        public static ISearchPatternProvider Wildcard { get; } = new Provider("Wildcard", "Wildcard", t => Regex.Escape(t).Replace(@"\*", ".*").Replace(@"\?", "."));
        public static ISearchPatternProvider Acronym { get; } = new Provider("Acronym", "Acronym", t => string.Concat(t.Select(c => @"\b" + Regex.Escape(c.ToString()) + @"\w*\W*")));
        public static ISearchPatternProvider Shorthand { get; } = new Provider("Shorthand", "Shorthand", t => string.Join(@"\w*", t.Select(c => Regex.Escape(c.ToString()))));

        private sealed class Provider(string key, string description, Func<string, string> pattern) : ISearchPatternProvider
        {
            public string Key => key;
            public string Description => description;
            public string GetFindPattern(string findText) => pattern(findText);
            public override string ToString() => key;
        }
    }

    public interface ISearchOptions
    {
        string ReplaceText { get; set; }
        bool SearchUp { get; set; }
        Regex CreateRegex();
    }

    public class SearchOptions : ISearchOptions, ICloneable, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));

        public string FindText { get; set; }
        public string ReplaceText { get; set; }
        public bool MatchCase { get; set; }
        public bool MatchWholeWord { get; set; }
        public bool SearchUp { get; set; }
        public ISearchPatternProvider PatternProvider { get; set; } = SearchPatternProviders.Normal;

        public Regex CreateRegex()
        {
            if (string.IsNullOrEmpty(FindText)) return null;
            var pattern = (PatternProvider ?? SearchPatternProviders.Normal).GetFindPattern(FindText);
            if (MatchWholeWord) pattern = @"\b" + pattern + @"\b";
            return new Regex(pattern, MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
        }

        public virtual object Clone() => MemberwiseClone();
    }

    public interface ISearchResult
    {
        TextSnapshotRange FindSnapshotRange { get; }
        TextRange TextRange { get; }
    }

    public interface ISearchResultSet
    {
        IReadOnlyList<ISearchResult> Results { get; }
    }

    public class SearchResult(TextSnapshotRange findSnapshotRange) : ISearchResult
    {
        public TextSnapshotRange FindSnapshotRange { get; } = findSnapshotRange;
        public TextRange TextRange => FindSnapshotRange.TextRange;
    }

    public class SearchResultSet(IReadOnlyList<ISearchResult> results) : ISearchResultSet
    {
        public IReadOnlyList<ISearchResult> Results { get; } = results;
    }
}

namespace ActiproSoftware.Text.Utility
{
    /// <summary>Per-document property bag; singletons are created once per key.</summary>
    public class PropertyDictionary : Dictionary<object, object>
    {
        public delegate T Creator<T>();

        public T GetOrCreateSingleton<T>(object key, Creator<T> creator)
        {
            if (!TryGetValue(key, out var value))
                this[key] = value = creator();
            return (T)value;
        }
    }
}
