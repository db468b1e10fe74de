namespace Obdenix.Configurator.Services;

/// <summary>Classification of a lexical token in a JSON document (editor highlighting).</summary>
public enum JsonTokenKind
{
    Plain,

    /// <summary>An object key — a string immediately followed by ':'.</summary>
    PropertyName,
    String,
    Number,
    Literal,
    Punctuation,
    Comment,
}

/// <summary>One token: a contiguous character range plus its lexical class.</summary>
public readonly struct JsonToken
{
    public JsonToken(int start, int length, JsonTokenKind kind)
    {
        Start = start;
        Length = length;
        Kind = kind;
    }

    public int Start { get; }
    public int Length { get; }
    public JsonTokenKind Kind { get; }
}

/// <summary>
/// JSON lexing for the configurator's syntax-highlighted editor. appsettings.json
/// documents may carry JSONC comments, so this lexer accepts them.
/// </summary>
public static class JsonSyntax
{
    /// <summary>
    /// Tokenises <paramref name="text"/> into a contiguous, full-coverage token stream (every character
    /// belongs to exactly one token; concatenating the ranges reproduces the text). Strings before a ':'
    /// are property names; '//' line and '/* */' block comments are recognised.
    /// </summary>
    public static List<JsonToken> Tokenize(string? text)
    {
        List<JsonToken> tokens = [];
        if (string.IsNullOrEmpty(text))
        {
            return tokens;
        }

        int i = 0;
        while (i < text.Length)
        {
            char c = text[i];
            if (c == '"')
            {
                int start = i++;
                while (i < text.Length)
                {
                    if (text[i] == '\\')
                    {
                        // An escape skips two characters and may step past the end, which the
                        // clamp below repairs.
                        i += 2;
                        continue;
                    }
                    if (text[i] == '"')
                    {
                        i++;
                        break;
                    }
                    if (text[i] == '\n')
                    {
                        // The newline is not consumed, so the next loop pass tokenises it.
                        break; // unterminated — end the token at the line break
                    }
                    i++;
                }
                if (i > text.Length)
                {
                    i = text.Length; // unterminated string ran to end of input — clamp to a real index
                }
                JsonTokenKind kind = IsPropertyName(text, i) ? JsonTokenKind.PropertyName : JsonTokenKind.String;
                tokens.Add(new JsonToken(start, i - start, kind));
                continue;
            }

            if (c == '/' && i + 1 < text.Length && text[i + 1] == '/')
            {
                int start = i;
                while (i < text.Length && text[i] != '\n')
                {
                    i++;
                }
                tokens.Add(new JsonToken(start, i - start, JsonTokenKind.Comment));
                continue;
            }

            if (c == '/' && i + 1 < text.Length && text[i + 1] == '*')
            {
                int start = i;
                i += 2;
                // The scan stops one short of the end, so an unterminated comment still ends at
                // the text length after the min.
                while (i + 1 < text.Length && !(text[i] == '*' && text[i + 1] == '/'))
                {
                    i++;
                }
                i = Math.Min(i + 2, text.Length); // unterminated block comment runs to end of input
                tokens.Add(new JsonToken(start, i - start, JsonTokenKind.Comment));
                continue;
            }

            if (char.IsDigit(c) || (c == '-' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
            {
                int start = i++;
                // Numbers are lexed loosely: "1.2.3" or "1e" form one token, and a sign is taken
                // only right after e or E.
                while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.' || text[i] == 'e' || text[i] == 'E'
                    || ((text[i] == '+' || text[i] == '-') && (text[i - 1] == 'e' || text[i - 1] == 'E'))))
                {
                    i++;
                }
                tokens.Add(new JsonToken(start, i - start, JsonTokenKind.Number));
                continue;
            }

            // Any run of letters is a Literal, including words that are not true, false or null.
            if (char.IsLetter(c))
            {
                int start = i;
                while (i < text.Length && char.IsLetter(text[i]))
                {
                    i++;
                }
                tokens.Add(new JsonToken(start, i - start, JsonTokenKind.Literal));
                continue;
            }

            if (c is '{' or '}' or '[' or ']' or ':' or ',')
            {
                tokens.Add(new JsonToken(i, 1, JsonTokenKind.Punctuation));
                i++;
                continue;
            }

            // Any other run of characters becomes one Plain token, so the stream stays contiguous
            // with nothing swallowed.
            int errorStart = i;
            // A lone '-' without a following digit is a token start but matches no rule, so it
            // takes the one-character step below.
            while (i < text.Length && !IsTokenStart(text[i]))
            {
                i++;
            }
            if (i == errorStart)
            {
                i++; // a token-start character that matched no rule (defensive forward progress)
            }
            tokens.Add(new JsonToken(errorStart, i - errorStart, JsonTokenKind.Plain));
        }

        return tokens;
    }

    /// <summary>
    /// True when the string token ending at <paramref name="afterStringEnd"/> is an object key — i.e.
    /// the next non-whitespace character is a ':'.
    /// </summary>
    private static bool IsPropertyName(string text, int afterStringEnd)
    {
        for (int k = afterStringEnd; k < text.Length; k++)
        {
            if (!char.IsWhiteSpace(text[k]))
            {
                return text[k] == ':';
            }
        }
        return false;
    }

    /// <summary>True for a character that begins a lexical token (string, punctuation, number, letter).</summary>
    private static bool IsTokenStart(char c)
    {
        return c == '"' || c == '/' || c == '{' || c == '}' || c == '[' || c == ']' || c == ':' || c == ','
            || char.IsDigit(c) || char.IsLetter(c) || c == '-';
    }
}
