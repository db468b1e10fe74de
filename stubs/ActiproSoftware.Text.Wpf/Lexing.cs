// Stand-in for ActiproSoftware.Text.Lexing (ActiproSoftware.Text.Wpf). The dynamic lexer holds the
// lexical states, scopes and pattern groups a generated language declares and tokenizes text with
// them (first matching group wins; scopes enter and leave child states). The LL parser's token
// reader is not rebuilt (a plain stand-in): it yields no tokens.
using System.Text.RegularExpressions;
using ActiproSoftware.Text.Parsing;

namespace ActiproSoftware.Text.Lexing
{
    public interface ILexer : IKeyedObject
    {
    }

    public interface IMergableLexer : ILexer
    {
    }

    public interface IToken
    {
        int Id { get; }
        string Key { get; }
        int StartOffset { get; }
        int EndOffset { get; }
        int Length { get; }
    }

    public interface ITextBufferReader
    {
    }

    public interface ITokenReader
    {
        bool IsAtEnd { get; }
        IToken LookAheadToken { get; }
        IToken GetLookAheadToken(int count);
        IToken Advance();
        bool AdvanceTo(int tokenId);
    }

    /// <summary>Token reader over a mergable lexer. The lexing engine is not rebuilt, so it is at its end at once.</summary>
    public class MergableTokenReader : ITokenReader
    {
        public MergableTokenReader(ITextBufferReader reader, IMergableLexer rootLexer)
        {
        }

        public bool IsAtEnd => true;
        public IToken LookAheadToken => null;
        public IToken GetLookAheadToken(int count) => null;

        public IToken Advance() => GetNextToken();

        public bool AdvanceTo(int tokenId)
        {
            while (!IsAtEnd)
                if (Advance()?.Id == tokenId) return true;
            return false;
        }

        protected virtual IToken GetNextToken() => null;
    }
}

namespace ActiproSoftware.Text.Lexing.Implementation
{
    public enum DynamicLexicalPatternType { Explicit, Regex }

    public class DynamicLexicalPattern
    {
        public DynamicLexicalPattern(string pattern) => Pattern = pattern;
        public string Pattern { get; }
    }

    public class DynamicLexicalPatternGroup
    {
        public DynamicLexicalPatternGroup(DynamicLexicalPatternType type, string tokenKey, IClassificationType classificationType)
        {
            Type = type;
            TokenKey = tokenKey;
            ClassificationType = classificationType;
        }

        public DynamicLexicalPatternType Type { get; }
        public string TokenKey { get; }
        public IClassificationType ClassificationType { get; }
        public int TokenId { get; set; }
        public CaseSensitivity CaseSensitivity { get; set; } = CaseSensitivity.Insensitive;
        public string LookAheadPattern { get; set; }
        public string LookBehindPattern { get; set; }
        public List<DynamicLexicalPattern> Patterns { get; } = [];
    }

    public class DynamicLexicalScope
    {
        public DynamicLexicalPatternGroup StartLexicalPatternGroup { get; set; }
        public DynamicLexicalPatternGroup EndLexicalPatternGroup { get; set; }
    }

    public class DynamicLexicalState : IKeyedObject
    {
        public DynamicLexicalState(int id, string key)
        {
            Id = id;
            Key = key;
        }

        public int Id { get; set; }
        public string Key { get; }
        public IClassificationType DefaultClassificationType { get; set; }
        public int DefaultTokenId { get; set; }
        public string DefaultTokenKey { get; set; }
        public List<DynamicLexicalState> ChildLexicalStates { get; } = [];
        public List<DynamicLexicalPatternGroup> LexicalPatternGroups { get; } = [];
        public List<DynamicLexicalScope> LexicalScopes { get; } = [];
    }

    public class LexicalStateCollection : List<DynamicLexicalState>
    {
        public DynamicLexicalState this[string key] => this.FirstOrDefault(s => s.Key == key);
    }

    /// <summary>Lexer defined by lexical states and their pattern groups; starts with a "Default" state.</summary>
    public class DynamicLexer : IMergableLexer
    {
        // Macros of the pattern syntax; whitespace in regex patterns is insignificant.
        private static readonly Dictionary<string, string> Macros = new()
        {
            ["{LineTerminatorWhitespace}"] = @"\s",
            ["{LineTerminator}"] = @"\n",
            ["{Whitespace}"] = @"[\t\x20]",
            ["{NonWord}"] = @"\W",
            ["{Word}"] = @"\w",
            ["{Digit}"] = @"\d",
            ["{HexDigit}"] = @"[0-9A-Fa-f]",
            ["{Alpha}"] = @"[A-Za-z]",
        };

        private readonly Dictionary<string, Regex> _regexCache = [];

        public DynamicLexer()
        {
            DefaultLexicalState = new DynamicLexicalState(0, "Default");
            LexicalStates.Add(DefaultLexicalState);
        }

        public string Key => "Dynamic";
        public DynamicLexicalState DefaultLexicalState { get; }
        public LexicalStateCollection LexicalStates { get; } = [];

        /// <summary>
        /// Splits the text into tokens. In each state the end of the scope that entered it is tried
        /// first, then the scopes of its child states, then its pattern groups in order; text that
        /// nothing matches becomes the state's default token.
        /// </summary>
        public IReadOnlyList<MergableToken> Tokenize(string text)
        {
            text ??= string.Empty;
            var tokens = new List<MergableToken>();
            var stack = new Stack<(DynamicLexicalState State, DynamicLexicalScope Scope)>();
            stack.Push((DefaultLexicalState, null));
            int pos = 0, defaultStart = -1;

            void FlushDefault(int end)
            {
                if (defaultStart < 0) return;
                var state = stack.Peek().State;
                tokens.Add(new MergableToken(state.DefaultTokenId, state.DefaultTokenKey, defaultStart, end, state.DefaultClassificationType));
                defaultStart = -1;
            }

            while (pos < text.Length)
            {
                var (state, scope) = stack.Peek();
                int length;
                if (scope?.EndLexicalPatternGroup != null && (length = Match(scope.EndLexicalPatternGroup, text, pos)) > 0)
                {
                    FlushDefault(pos);
                    tokens.Add(Token(scope.EndLexicalPatternGroup, pos, length));
                    stack.Pop();
                    pos += length;
                    continue;
                }

                var entered = false;
                foreach (var child in state.ChildLexicalStates)
                {
                    foreach (var childScope in child.LexicalScopes)
                    {
                        if (childScope.StartLexicalPatternGroup == null || (length = Match(childScope.StartLexicalPatternGroup, text, pos)) <= 0) continue;
                        FlushDefault(pos);
                        tokens.Add(Token(childScope.StartLexicalPatternGroup, pos, length));
                        stack.Push((child, childScope));
                        pos += length;
                        entered = true;
                        break;
                    }
                    if (entered) break;
                }
                if (entered) continue;

                var matched = false;
                foreach (var group in state.LexicalPatternGroups)
                {
                    if ((length = Match(group, text, pos)) <= 0) continue;
                    FlushDefault(pos);
                    tokens.Add(Token(group, pos, length));
                    pos += length;
                    matched = true;
                    break;
                }
                if (matched) continue;

                if (defaultStart < 0) defaultStart = pos;
                pos++;
            }
            FlushDefault(pos);
            return tokens;
        }

        private static MergableToken Token(DynamicLexicalPatternGroup group, int start, int length) =>
            new(group.TokenId, group.TokenKey, start, start + length, group.ClassificationType);

        /// <summary>Length of the group's match at the position (0 when none), honouring look-behind and look-ahead.</summary>
        private int Match(DynamicLexicalPatternGroup group, string text, int pos)
        {
            if (group.LookBehindPattern != null && !GetRegex(@"\G(?<=" + group.LookBehindPattern + ")", true).IsMatch(text, pos))
                return 0;
            var ignoreCase = group.CaseSensitivity != CaseSensitivity.Sensitive;
            foreach (var pattern in group.Patterns)
            {
                int length;
                if (group.Type == DynamicLexicalPatternType.Explicit)
                {
                    var literal = pattern.Pattern ?? string.Empty;
                    if (literal.Length == 0 || pos + literal.Length > text.Length ||
                        string.Compare(text, pos, literal, 0, literal.Length, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) != 0)
                        continue;
                    length = literal.Length;
                }
                else
                {
                    var m = GetRegex(@"\G(?:" + pattern.Pattern + ")", ignoreCase).Match(text, pos);
                    if (!m.Success || m.Length == 0) continue;
                    length = m.Length;
                }
                if (group.LookAheadPattern != null && !GetRegex(@"\G(?:" + group.LookAheadPattern + ")", true).IsMatch(text, pos + length))
                    continue;
                return length;
            }
            return 0;
        }

        private Regex GetRegex(string pattern, bool ignoreCase)
        {
            var key = (ignoreCase ? "i:" : "s:") + pattern;
            if (!_regexCache.TryGetValue(key, out var regex))
            {
                foreach (var macro in Macros) pattern = pattern.Replace(macro.Key, macro.Value);
                var options = RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant | (ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
                _regexCache[key] = regex = new Regex(pattern, options);
            }
            return regex;
        }
    }

    public class MergableToken : IToken
    {
        public MergableToken(int id, string key, int startOffset, int endOffset, IClassificationType classificationType)
        {
            Id = id;
            Key = key;
            StartOffset = startOffset;
            EndOffset = endOffset;
            ClassificationType = classificationType;
        }

        public int Id { get; }
        public string Key { get; }
        public int StartOffset { get; }
        public int EndOffset { get; }
        public int Length => EndOffset - StartOffset;
        public IClassificationType ClassificationType { get; }
    }

    public abstract class TokenIdProviderBase
    {
        public abstract int MinId { get; }
        public abstract int MaxId { get; }
        public abstract bool ContainsId(int id);
        public abstract string GetDescription(int id);
        public abstract string GetKey(int id);
    }

    public abstract class LexicalStateIdProviderBase
    {
        public abstract int MinId { get; }
        public abstract int MaxId { get; }
        public virtual bool ContainsId(int id) => id >= MinId && id <= MaxId;
        public virtual string GetDescription(int id) => GetKey(id);
        public virtual string GetKey(int id) => null;
    }
}
