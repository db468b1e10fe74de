/*
 * Scans one line of script text for references of the form data.name, data.name[expr] and
 * data.name[expr].column and returns each one as a DataAccess record. ExtractDataAccesses walks
 * the line, skipping quoted text and any match that follows a letter, digit or underscore, and
 * hands each hit to ParseDataAccess. ParseDataAccess reads the name, uses FindClosingBracket to
 * take the bracket text, adds any nested references it finds there, then reads an optional column.
 * The caller resumes after the parsed reference, so bracket contents are searched only by that
 * nested pass.
 */
using System;
using System.Collections.Generic;

namespace Obdenix.Runtime.Scripting;

public class ScriptDataAccessHelper
{
    public static List<DataAccess> ExtractDataAccesses(string codeLine)
    {
        var dataAccesses = new List<DataAccess>();
        var currentIndex = 0;
        var codeLength = codeLine.Length;
        // Quote state remembers the opening character, so a double quote inside single-quoted text
        // does not end the string.
        bool insideString = false;
        char stringDelimiter = '\0';

        while (currentIndex < codeLength)
        {
            char currentChar = codeLine[currentIndex];

            if (insideString)
            {
                if (currentChar == stringDelimiter)
                {
                    insideString = false;
                }
                currentIndex++;
                continue;
            }

            if (currentChar == '"' || currentChar == '\'')
            {
                insideString = true;
                stringDelimiter = currentChar;
                currentIndex++;
                continue;
            }

            // The character before the match must not be part of an identifier, so mydata.x is
            // ignored while x = data.x or (data.x) is found.
            if (codeLine.Substring(currentIndex).StartsWith("data.")
                && (currentIndex == 0 || !(char.IsLetterOrDigit(codeLine[currentIndex - 1]) || codeLine[currentIndex - 1] == '_')))
            {
                var dataAccess = ParseDataAccess(codeLine, currentIndex, out int newIndex, dataAccesses);
                if (dataAccess != null)
                {
                    dataAccesses.Add(dataAccess);
                }
                // Jumping to newIndex skips the whole parsed reference, including its brackets, so
                // nested references already added are not found again by this loop.
                currentIndex = newIndex;
                continue;
            }

            currentIndex++;
        }

        return dataAccesses;
    }

    /// <summary>
    /// For example, with data.orders[data.idx.pos].amount the nested call adds {idx, null, pos} to
    /// the list first; this call then returns {orders, data.idx.pos, amount}, which the caller adds
    /// after it.
    /// </summary>
    private static DataAccess ParseDataAccess(string code, int startIndex, out int endIndex, List<DataAccess> dataAccesses)
    {
        int index = startIndex + 5; // Skip past "data."
        int length = code.Length;
        string dataListName = "";

        // Parse the data list name
        while (index < length && (char.IsLetterOrDigit(code[index]) || code[index] == '_'))
        {
            dataListName += code[index];
            index++;
        }

        string indexExpression = null;
        string columnName = null;

        // Check for index (in brackets)
        if (index < length && code[index] == '[')
        {
            int bracketStart = index;
            int bracketEnd = FindClosingBracket(code, bracketStart);

            if (bracketEnd != -1)
            {
                indexExpression = code.Substring(bracketStart + 1, bracketEnd - bracketStart - 1);
                index = bracketEnd + 1;

                // Recursively parse nested data accesses in the index expression
                int nestedDataStart = indexExpression.IndexOf("data.");
                // Each occurrence of data. in the bracket text is parsed unless it lies inside a
                // quoted string, and the next search starts one character further on.
                while (nestedDataStart != -1)
                {
                    // Check if we are inside a string literal
                    if (!IsInsideStringLiteral(indexExpression, nestedDataStart))
                    {
                        var nestedDataAccess = ParseDataAccess(indexExpression, nestedDataStart, out int nestedEndIndex, dataAccesses);
                        if (nestedDataAccess != null)
                        {
                            dataAccesses.Add(nestedDataAccess);
                        }
                    }
                    nestedDataStart = indexExpression.IndexOf("data.", nestedDataStart + 1);
                }
            }
        }

        // Check for column (after a dot)
        if (index < length && code[index] == '.')
        {
            index++; // Skip the dot
            string columnNameBuilder = "";
            while (index < length && (char.IsLetterOrDigit(code[index]) || code[index] == '_'))
            {
                columnNameBuilder += code[index];
                index++;
            }
            // A dot followed by a non-identifier character leaves ColumnName as an empty string
            // rather than null.
            columnName = columnNameBuilder;
        }

        endIndex = index;

        return new DataAccess
        {
            DataListName = dataListName,
            IndexExpression = indexExpression,
            ColumnName = columnName
        };
    }

    /// <summary>
    /// Returns the index of the bracket closing the one at startIndex, counting nested brackets and
    /// ignoring any inside quotes, or -1 when the text ends first. In a[b[1]], starting at index 1,
    /// depth goes 2 at index 3, 1 at index 5 and 0 at index 6, which is returned.
    /// </summary>
    private static int FindClosingBracket(string code, int startIndex)
    {
        int depth = 1;
        int index = startIndex + 1;
        int length = code.Length;
        bool insideString = false;
        char stringDelimiter = '\0';

        while (index < length)
        {
            char currentChar = code[index];

            if (insideString)
            {
                if (currentChar == stringDelimiter)
                {
                    insideString = false;
                }
            }
            else
            {
                if (currentChar == '"' || currentChar == '\'')
                {
                    insideString = true;
                    stringDelimiter = currentChar;
                }
                else if (currentChar == '[')
                {
                    depth++;
                }
                else if (currentChar == ']')
                {
                    depth--;
                    if (depth == 0)
                    {
                        return index;
                    }
                }
            }

            index++;
        }

        return -1; // Closing bracket not found
    }

    /// <summary>
    /// Replays quote state from the start of the text up to position; inside a string, a backslash
    /// skips the next character, so an escaped quote does not close it.
    /// </summary>
    private static bool IsInsideStringLiteral(string code, int position)
    {
        bool insideString = false;
        char stringDelimiter = '\0';

        for (int index = 0; index < position; index++)
        {
            char currentChar = code[index];

            if (insideString)
            {
                if (currentChar == stringDelimiter)
                {
                    insideString = false;
                }
                else if (currentChar == '\\' && index + 1 < position)
                {
                    // Skip escaped characters
                    index++;
                }
            }
            else
            {
                if (currentChar == '"' || currentChar == '\'')
                {
                    insideString = true;
                    stringDelimiter = currentChar;
                }
            }
        }

        return insideString;
    }

    /// <summary>
    /// IndexExpression holds the raw bracket text and is null when there are no brackets;
    /// ColumnName is null when no dot follows.
    /// </summary>
    public class DataAccess
    {
        public string DataListName { get; set; }
        public string IndexExpression { get; set; }
        public string ColumnName { get; set; }
    }
}
