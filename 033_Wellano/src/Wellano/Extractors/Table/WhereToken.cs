/*
 * Turns a WHERE clause into option lines of at most 72 characters for a table-reading RFC.
 * Tokenize splits the text at spaces outside single-quoted literals and tags each token as a
 * string literal, an IN keyword or other, keeping only its start and length within the original
 * text. ToOptions then packs the tokens, one space apart, into fixed-size lines, splitting long
 * string literals across lines and rejecting any other token longer than a line. WhereToOptions
 * chains both lazily, so nothing runs, and nothing throws, until the lines are enumerated.
 */
using System;
using System.Collections.Generic;

namespace Wellano.Extractors.Table
{
    internal sealed class WhereToken
    {
        internal string Where { get; }
        internal int Start { get; }
        internal int Length { get; }
        internal WhereTokenType TokenType { get; }

        private WhereToken(string where, int start, int length, WhereTokenType tokenType)
        {
            this.Where = where;
            this.Start = start;
            this.Length = length;
            this.TokenType = tokenType;
        }

        public override string ToString() => this.Where.Substring(this.Start, this.Length);

        /// <summary>
        /// Null or empty input yields no tokens. For example, A = 'It''s' yields A, = and 'It''s',
        /// the last tagged StringLiteral.
        /// </summary>
        private static IEnumerable<WhereToken> Tokenize(string where)
        {
            if (string.IsNullOrEmpty(where))
            {
                yield break;
            }

            bool stringLiteral = false;
            int whereLength = where.Length;
            // A value of -1 means no token is in progress.
            int tokenStart = -1;
            for (int iChar = 0; whereLength > iChar; ++iChar)
            {
                switch (where[iChar])
                {
                    // A space outside a literal ends the current token. Spaces inside a literal
                    // fall through to the default case and stay part of it.
                    case ' ' when (false == stringLiteral):
                        if (0 <= tokenStart)
                        {
                            int tokenLength1 = iChar - tokenStart;
                            yield return new WhereToken(where, tokenStart, tokenLength1, GetTokenType(tokenLength1));
                        }

                        tokenStart = -1;
                        break;
                    case '\'':
                        if (stringLiteral)
                        {
                            // A doubled quote skips both characters and the literal continues.
                            if ((whereLength > iChar + 1) && ('\'' == where[iChar + 1]))
                            {
                                // Two single quotes in sequence within a string literal represent a single quote
                                ++iChar;
                                break;
                            }

                            // The closing quote is included. GetTokenType runs before
                            // stringLiteral is reset, so the token is tagged StringLiteral.
                            int tokenLength2 = iChar - tokenStart + 1;
                            yield return new WhereToken(where, tokenStart, tokenLength2, GetTokenType(tokenLength2));

                            tokenStart = -1;
                            stringLiteral = false;
                            break;
                        }

                        // A quote directly after other characters ends that token first, so X'AB'
                        // yields X and 'AB'.
                        if (0 <= tokenStart)
                        {
                            int tokenLength3 = iChar - tokenStart;
                            yield return new WhereToken(where, tokenStart, tokenLength3, GetTokenType(tokenLength3));
                        }

                        tokenStart = iChar;
                        stringLiteral = true;
                        break;
                    default:
                        if (0 > tokenStart)
                        {
                            tokenStart = iChar;
                        }

                        break;
                }
            }

            // An unterminated literal is still emitted, and is tagged StringLiteral because the
            // flag is still set.
            if (0 <= tokenStart)
            {
                int tokenLength = where.Length - tokenStart;
                yield return new WhereToken(where, tokenStart, tokenLength, GetTokenType(tokenLength));
            }

            // This local function reads tokenStart and stringLiteral at call time. IN matches only
            // an exact two-letter token in any case: "in" matches, "INTO" does not.
            WhereTokenType GetTokenType(int length)
            {
                if (stringLiteral)
                {
                    return WhereTokenType.StringLiteral;
                }

                if ((2 == length) && ('I' == where[tokenStart] || 'i' == where[tokenStart]) &&
                    ('N' == where[tokenStart + 1] || 'n' == where[tokenStart + 1]))
                {
                    return WhereTokenType.InKeyword;
                }

                return WhereTokenType.Other;
            }
        }

        private static IEnumerable<string> ToOptions(IEnumerable<WhereToken> tokens)
        {
            const int WhereLineMax = 72; // After the limit of 72, RFC_READ_TABLE will return an exception.
            // One buffer is reused for every line; each emitted line is copied into a new string.
            char[] line = new char[WhereLineMax];
            int linePos = 0;

            using (var tokenEnumerator = tokens.GetEnumerator())
            {
                WhereToken token = null;
                while (tokenEnumerator.MoveNext())
                {
                    token = tokenEnumerator.Current;
                    int tokenLength = token.Length;
                    string where = token.Where;
                    int lineEnd = linePos + tokenLength;
                    bool emptyLine = linePos == 0;
                    int tokenPos = token.Start;
                    int tokenEnd = token.Start + token.Length;
                    // On a non-empty line the token also needs a separating space, hence the
                    // strict check. At linePos 10, a 61-character token fits (10 + 1 + 61 = 72),
                    // but a 62-character one does not.
                    if (emptyLine ? WhereLineMax >= lineEnd : WhereLineMax > lineEnd)
                    {
                        if (!emptyLine)
                        {
                            line[linePos++] = ' ';
                        }
                    }
                    else
                    {
                        // Line needs to be finished before continuing.

                        if (WhereTokenType.StringLiteral == token.TokenType)
                        {
                            // A literal that does not fit flushes the current line, then emits
                            // whole 72-character pieces directly. For example, a 150-character
                            // literal emits two lines of 72 and leaves 6 characters to start the
                            // next line.
                            yield return new string(line, 0, linePos);
                            linePos = 0;

                            while (WhereLineMax <= tokenEnd - tokenPos)
                            {
                                yield return where.Substring(tokenPos, WhereLineMax);
                                tokenPos += WhereLineMax;
                            }
                        }
                        else
                        {
                            // An InKeyword or other means we expect this to be a complete SQL clause.
                            if (WhereLineMax < tokenLength)
                            {
                                // Non-literal tokens cannot be split, so one longer than a line
                                // stops the enumeration with this exception.
                                throw new ArgumentException($"token too long: '{token}'");
                            }

                            yield return new string(line, 0, linePos);
                            linePos = 0;
                        }
                    }

                    // This is either the whole token or what is left of a split literal.
                    int restLength = tokenEnd - tokenPos;
                    where.CopyTo(tokenPos, line, linePos, restLength);
                    // At 71 characters no further token could join the line: a space plus one
                    // character would reach 72 and fail the strict check above.
                    if (WhereLineMax == (linePos += restLength) || (WhereLineMax - 1) == linePos /* No line continuation on 71 */)
                    {
                        yield return new string(line, 0, linePos);
                        linePos = 0;
                    }
                }
            }
            // Emits the last partial line; input with no tokens yields no lines at all.
            if (0 < linePos)
            {
                yield return new string(line, 0, linePos);
            }
        }

        internal static IEnumerable<string> WhereToOptions(string where)
            => ToOptions(Tokenize(where));
    }
}
