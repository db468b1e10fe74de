/*
 * Colours Lua source for an editor one block of text at a time, painting strings, comments,
 * numbers, keywords, modules, functions and Obdenix names onto a FormattedText. Highlight walks
 * the characters once as a small state machine. It takes the state left by the previous block as
 * input and returns the state the next block should start in, so only an unclosed multi-line
 * string or comment carries over. Numbers and words are scanned by the nested CodeTextArray only
 * while no string or comment is open, and SetTextStyle maps each state to a brush and a font
 * style.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;

using Obdenix.Designer.Core;

namespace Obdenix.Designer.Controls
{
    internal class LuaHighligther : IHighlighter
    {
        /// <summary>
        /// The brushes are built once per highlighter and reused for every span it styles.
        /// </summary>
        protected SolidColorBrush CommentColor { get; } = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#009933"));
        protected SolidColorBrush StringColor { get; } = new SolidColorBrush(Colors.Red);
        protected SolidColorBrush NumberColor { get; } = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F68A1B"));
        protected SolidColorBrush ModuleColor { get; } = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C00080"));
        protected SolidColorBrush KeywordColor { get; } = new SolidColorBrush(Colors.Blue);
        protected SolidColorBrush FunctionColor { get; } = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#8000FF"));
        protected SolidColorBrush ObdenixColor { get; } = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#B0764F"));

        #region Syntax definitions

        /// <summary>
        /// These are the characters allowed after a number's first digit: hex digits, the hex
        /// prefix letter, a decimal point and exponent markers. For example, 0x1F is coloured as
        /// one span.
        /// </summary>
        protected static char[] NumberCharacters { get; } =
        {
            '.', 'x', 'X', 'e', 'E', 'p', 'P', 'a', 'b', 'c', 'd', 'e', 'f', 'A', 'B', 'C', 'D', 'E', 'F'
        };

        protected static string[] Modules { get; } =
        {
            "math", "string", "http"
        };

        protected static string[] Keywords { get; } =
        {
            "and", "break", "do", "else", "elseif",
            "end", "false", "for", "function", "if",
            "in", "local", "nil", "not", "or", "repeat",
            "return", "then", "true", "until", "while"
        };

        protected static string[] Functions { get; } =
        {
            "assert", "collectgarbage", "dofile", "error", "getfenv",
            "getmetatable", "ipairs", "load", "loadfile", "loadstring", "module", "next", "pairs",
            "pcall", "print", "rawequal", "rawget", "rawset", "require", "select", "setfenv",
            "setmetatable", "tonumber", "tostring", "type", "unpack", "xpcall"
        };

        protected static string[] Obdenix1 { get; } =
        {
            "data",
            "screen",
            "screens",
            "runtime",
            "brushes",
            "timer"
        };

        protected static string[] Obdenix2 { get; } =
        {
            "datetime",
            "timespan",
            "animation", "easingmode", "backeasefunction", "bounceeasefunction", "circleeasefunction",
            "cubiceasefunction", "elasticeasefunction", "exponentialeasefunction", "powereasefunction",
            "quadraticeasefunction", "quarticeasefunction", "quinticeasefunction", "sineeasefunction",
            "color", "colors", "brush", "solidcolorbrush",
            "math", "random",
            "convert",
            "thickness",
            "fontstyle", "fontfamily", "fontweight", "fontweights",
            "visibility",
            "controltypes",
            "aggregatetypes"
        };

        #endregion

        /// <summary>
        /// previousBlockCode is the value this method returned for the preceding block, with -1
        /// meaning none. If an exception occurs anywhere, the method returns -1, which equals
        /// Codes.None, so the next block starts clean while this block keeps any styling already
        /// applied.
        /// </summary>
        public int Highlight(FormattedText text, int previousBlockCode)
        {
            try
            {
                // Starting in the carried state with start at 0 means a multi-line string or
                // comment opened in an earlier block is coloured from this block's first
                // character.
                var code = (Codes)previousBlockCode;
                var start = 0;
                var array = new CodeTextArray(text.Text.ToCharArray());

                for (int i = 0; i < array.Length; i++)
                {
                    // A quote opens a string only when nothing is open, and it closes only a
                    // string of its own kind. For example, in x = 'ab' the quotes sit at 4 and 7,
                    // giving a span of 7 - 4 + 1 = 4 characters, quotes included.
                    if (array[i] == '\'')
                    {
                        if (code == Codes.None)
                        {
                            start = i;
                            code = Codes.StringSingleQuotes;
                        }
                        else if (code == Codes.StringSingleQuotes)
                        {
                            SetTextStyle(text, code, start, i - start + 1);
                            code = Codes.None;
                        }
                    }
                    else if (array[i] == '"')
                    {
                        if (code == Codes.None)
                        {
                            start = i;
                            code = Codes.StringDoubleQuotes;
                        }
                        else if (code == Codes.StringDoubleQuotes)
                        {
                            SetTextStyle(text, code, start, i - start + 1);
                            code = Codes.None;
                        }
                    }
                    else if (array[i] == '-' && array[i + 1] == '-')
                    {
                        if (code == Codes.None)
                        {
                            start = i;
                            if (array[i + 2] == '[' && array[i + 3] == '[')
                            {
                                i += 2;
                                code = Codes.MultiLineComment;
                            }
                            else
                            {
                                i += 1;
                                code = Codes.Comment;
                            }
                        }
                    }
                    else if (array[i] == ']' && array[i + 1] == ']' && array[i + 2] == '-' && array[i + 3] == '-')
                    {
                        i += 3;

                        if (code == Codes.MultiLineComment)
                        {
                            SetTextStyle(text, code, start, i - start + 1);
                            code = Codes.None;
                        }
                    }
                    else if (array[i] == '[' && array[i + 1] == '[')
                    {
                        if (code == Codes.None)
                        {
                            start = i;
                            code = Codes.MultiLineString;
                        }

                        // The second bracket is skipped whether or not a string was opened.
                        i += 1;
                    }
                    else if (array[i] == ']' && array[i + 1] == ']')
                    {
                        if (code == Codes.MultiLineString)
                        {
                            // i is on the first closing bracket, so + 2 includes both brackets.
                            // For example, [[a]] starting at 0 closes at i = 3, giving a length of
                            // 5.
                            SetTextStyle(text, code, start, i - start + 2);
                            code = Codes.None;
                        }

                        i += 1;
                    }
                    else if (array[i] == '\r' && array[i + 1] == '\n')
                    {
                        // Reset code if not part of string, number, brackets or comment
                        if (code != Codes.MultiLineString && code != Codes.MultiLineComment)
                        {
                            // The span stops before the carriage return. When nothing is open,
                            // Codes.None is passed and matches no case in SetTextStyle, so nothing
                            // is painted.
                            SetTextStyle(text, code, start, i - start);
                            code = Codes.None;
                        }
                    }
                    else if (code == Codes.None)
                    {
                        // TryScanNumber leaves i one past the number, hence the length i - start
                        // with no + 1. continue then skips the word scan and lets the loop step
                        // on.
                        if (array.TryScanNumber(ref start, ref i))
                        {
                            SetTextStyle(text, Codes.Number, start, i - start);
                            continue;
                        }

                        if (array.TryScanSpecialWord(ref start, ref i, out var specialWord))
                        {
                            // On a match, TryScanSpecialWord leaves i on the word's last letter,
                            // so + 1 is needed here.
                            SetTextStyle(text, specialWord, start, i - start + 1);
                        }
                    }
                }

                // Anything still open at the end of the text is painted through to the last
                // character. This covers a multi-line state, or a single-line one with no CRLF
                // after it.
                if (code != Codes.None)
                {
                    SetTextStyle(text, code, start, array.Length - start);
                }

                // Reset code if not part of string, number, brackets or comment at EOL
                if (code != Codes.MultiLineString && code != Codes.MultiLineComment)
                {
                    code = Codes.None;
                }

                return (int)code;
            }
            catch (System.Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// end is a length rather than an end index, as FormattedText's SetForegroundBrush and
        /// SetFontStyle take a start and a count.
        /// </summary>
        private void SetTextStyle(FormattedText text, Codes code, int start, int end)
        {
            switch (code)
            {
                case Codes.StringSingleQuotes:
                case Codes.StringDoubleQuotes:
                case Codes.MultiLineString:
                    text.SetForegroundBrush(StringColor, start, end);
                    text.SetFontStyle(FontStyles.Normal, start, end);
                    break;
                case Codes.Comment:
                case Codes.MultiLineComment:
                    text.SetForegroundBrush(CommentColor, start, end);
                    text.SetFontStyle(FontStyles.Italic, start, end);
                    break;
                case Codes.Number:
                    text.SetForegroundBrush(NumberColor, start, end);
                    text.SetFontStyle(FontStyles.Normal, start, end);
                    break;
                case Codes.Module:
                    text.SetForegroundBrush(ModuleColor, start, end);
                    text.SetFontStyle(FontStyles.Normal, start, end);
                    break;
                case Codes.Keyword:
                    text.SetForegroundBrush(KeywordColor, start, end);
                    text.SetFontStyle(FontStyles.Normal, start, end);
                    break;
                case Codes.Function:
                    text.SetForegroundBrush(FunctionColor, start, end);
                    text.SetFontStyle(FontStyles.Normal, start, end);
                    break;
                case Codes.Obdenix:
                    text.SetForegroundBrush(ObdenixColor, start, end);
                    text.SetFontStyle(FontStyles.Normal, start, end);
                    break;
            }
        }

        /// <summary>
        /// These integers pass between blocks through Highlight's return value and
        /// previousBlockCode, so they must stay stable. None is -1, the same value the catch branch
        /// returns.
        /// </summary>
        private enum Codes
        {
            None = -1,
            StringSingleQuotes = 1,
            StringDoubleQuotes = 2,
            Comment = 3,
            MultiLineString = 4,
            MultiLineComment = 5,
            Number = 6,
            Module = 7,
            Keyword = 8,
            Function = 9,
            Obdenix = 10
        }

        /// <summary>
        /// Both scanners take the caller's span start and loop index by ref and write the found
        /// span back through them.
        /// </summary>
        private class CodeTextArray : TextArray
        {
            public CodeTextArray(char[] array) : base(array)
            {
            }

            public bool TryScanNumber(ref int s, ref int i)
            {
                // A digit starts a number only after whitespace or one of ( = , [ ) ] ;. So the 1
                // in x1 stays unstyled, while the numbers in = 10 or f(2) are coloured.
                if (char.IsDigit(this[i]) && IsWhiteSpaceOrSpecialLuaCharacter(this[i - 1]))
                {
                    s = i;
                    var j = s + 1;
                    for (; j < Length; j++)
                    {
                        if (!char.IsDigit(this[j]) && !NumberCharacters.Contains(this[j]))
                            break;
                    }

                    // For 0x1F) starting at i, j stops at the bracket, so i moves to i + 4.
                    i = j;
                    return true;
                }

                return false;
            }

            public bool TryScanSpecialWord(ref int s, ref int i, out Codes code)
            {
                // A word starts at a letter that is not preceded by a letter. Digits and
                // underscores are not letters, so in my_data = 1 the scan begins again at d, and
                // data is coloured as an Obdenix name.
                if (char.IsLetter(this[i]) && !char.IsLetter(this[i - 1]))
                {
                    s = i;
                    i++;
                    while (i < Length)
                    {
                        if (!char.IsLetter(this[i]))
                        {
                            // i now sits on the first non-letter, so i - 1 is the index of the
                            // word's last letter.
                            var word = Substring(s, i - 1);

                            // The Obdenix lists ignore case; keywords, modules and functions must
                            // match case exactly. Obdenix1 is checked before the keywords, so the
                            // Obdenix colour wins on any overlap.
                            if (Obdenix1.Contains(word, System.StringComparison.OrdinalIgnoreCase))
                            {
                                // Moving i back to the last letter lets Highlight's loop increment
                                // resume right after the word.
                                i -= 1;
                                code = Codes.Obdenix;
                                return true;
                            }

                            if (Keywords.Contains(word))
                            {
                                i -= 1;
                                code = Codes.Keyword;
                                return true;
                            }

                            if (Modules.Contains(word))
                            {
                                i -= 1;
                                code = Codes.Module;
                                return true;
                            }

                            if (Functions.Contains(word))
                            {
                                i -= 1;
                                code = Codes.Function;
                                return true;
                            }

                            // Obdenix2 is checked last, so "math" (which is also a module) gets
                            // the Module colour.
                            if (Obdenix2.Contains(word, System.StringComparison.OrdinalIgnoreCase))
                            {
                                i -= 1;
                                code = Codes.Obdenix;
                                return true;
                            }
                        }

                        // Without a match, scanning keeps stepping forward and tests each later
                        // non-letter position against the span starting at s.
                        i++;
                    }

                    // Reaching the end with no match puts i back on the first letter and reports
                    // false, so Highlight continues from the next character.
                    i = s;
                }

                code = Codes.None;
                return false;
            }

            private bool IsWhiteSpaceOrSpecialLuaCharacter(char c)
            {
                return char.IsWhiteSpace(c) || c == '(' || c == '=' || c == ',' || c == '[' || c == ')' || c == ']' || c == ';';
            }
        }
    }
}
