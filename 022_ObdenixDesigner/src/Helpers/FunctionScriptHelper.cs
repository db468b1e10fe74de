/*
 * Checks names for user-defined Lua functions and splits a Lua source file into one record per
 * top-level function. ParseGlobalFunctionFile lexes the text with the edited Lua language and
 * walks its tokens once. It tracks block depth by counting opening keywords against `end`. A small
 * state machine runs alongside: 0 collects text before a function, 1 reads the name, 2 reads
 * parameters, 3 waits for the first non-comment body token, and 4 collects the body. When the
 * `end` that closes the function arrives, the record is stored and a fresh one starts.
 */
using Obdenix.Designer.DataModels;
using Obdenix.Designer.SyntaxEditor;
using Obdenix.Designer.SyntaxEditor.Generated;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Parsing.LLParser.Implementation;

namespace Obdenix.Designer.Helpers;

public static class FunctionScriptHelper
{
    /// <summary>
    /// The set is case-insensitive, so "PRINT", "Math" and "END" all count as reserved. It mixes
    /// host namespaces, Lua globals, libraries and keywords that a user function must not shadow.
    /// </summary>
    private static readonly HashSet<string> ReservedFunctionNames = new(StringComparer.OrdinalIgnoreCase)
    {
        // Obdenix system namespace and functions
        "Log", "Data", "Flows", "ReloadFlows", "Screen", "Screens", "Timers",
        "DateTime", "TimeSpan", "Math2", "Random", "Convert", "AggregateTypes", "ColumnType",
        "SortOrder", "JoinType",

        // Lua Root Namespaces
        "obdenix", "system",

        // Standard Lua Modules and Namespaces
        "math", "string", "table", "date", "http", "__internal__",

        // Standard Lua Global Functions
        "print", "tostring", "tonumber", "type", "pairs", "ipairs", "next",
        "select", "pcall", "xpcall", "error", "assert", "rawget", "rawset",
        "rawequal", "rawlen", "setmetatable", "getmetatable", "unpack", "require",
        "collectgarbage", "load", "loadstring", "dofile", "loadfile",

        // Lua Standard Libraries
        "os", "io", "coroutine", "bit32",

        // Lua Special Variables
        "_G", "_ENV", "_VERSION",

        // Lua Keywords and Reserved Words
        "and", "break", "do", "else", "elseif", "end", "false", "for", "function",
        "goto", "if", "in", "local", "nil", "not", "or", "repeat", "return",
        "then", "true", "until", "while",
    };

    public static bool IsReservedFunctionName(string name)
    {
        // Null and empty names are reported as not reserved, so callers must reject empty names
        // separately.
        return !string.IsNullOrEmpty(name) && ReservedFunctionNames.Contains(name);
    }

    /// <summary>
    /// Removes every character that is not an ASCII letter, digit or underscore and returns true
    /// only if nothing was removed. For example, "my func!" gives cleaned "myfunc" and returns
    /// false. Null gives an empty cleaned value and false, but an empty string returns true.
    /// </summary>
    public static bool ValidateFunctionOrParameterName(string input, out string cleaned)
    {
        const string pattern = @"[^a-zA-Z\d_]";
        if (input == null)
        {
            cleaned = string.Empty;
            return false;
        }
        cleaned = Regex.Replace(input, pattern, "");
        return input.Equals(cleaned);
    }

    /// <summary>
    /// Tries "param", then "param1", "param2" and so on, and returns the first one not in
    /// currentNames. For example, {"param","param1"} gives "param2". The method returns null only
    /// if every suffix below Int32.MaxValue is taken.
    /// </summary>
    public static string CreateParamterName(IEnumerable<string> currentNames)
    {
        var name = "param";
        var p = name;
        for (var i = 1; i < Int32.MaxValue; i++)
        {
            if (!currentNames.Contains(p)) return p;
            p = name + i;
        }

        return null;
    }

    public static List<FunctionScriptInfo> ParseGlobalFunctionFile(string fileContent, bool isUserVisible)
    {
        var luaLanguage = new LuaSyntaxLanguageEdited();

        var globalScripts = new List<FunctionScriptInfo>();
        // Parse returns the language's generic parse data; the cast exposes the snapshot whose
        // token reader drives the loop below.
        var parsedData = (LLParseData)luaLanguage.Parse(fileContent);
        var reader = parsedData.Snapshot.GetReader(0);
        reader.GoToSnapshotStart();

        var currentFunction = new FunctionScriptInfo
            { Name = "", Script = "", IsUserVisible = isUserVisible, ReturnType = FunctionScriptParameterType.Undefined };
        var currentPreFunctionStatement = string.Empty;
        // Each of these tokens raises scopeCount and each `end` lowers it. Because `function`
        // itself counts, the header brings the depth to 1, and the function's own closing `end`
        // brings it back to 0.
        int[] openingTokenTypes =
        {
            LuaTokenId.Function,
            LuaTokenId.If,
            LuaTokenId.While,
            LuaTokenId.Repeat,
            LuaTokenId.Do,
            LuaTokenId.For,
            LuaTokenId.ForWithIn
        };
        var scopeCount = 0;

        int parserState = 0;
        while (!reader.IsAtSnapshotEnd)
        {
            // The depth is updated before the state dispatch, so when the function's closing `end`
            // is handled at the check below, scopeCount is already 0.
            if (openingTokenTypes.Contains(reader.Token.Id))
                scopeCount++;
            else if (reader.Token.Id == LuaTokenId.End)
                scopeCount--;

            if (parserState == 0 && reader.Token.Id == LuaTokenId.Function)
            {
                // before function
                parserState = 1;
            }
            else if (parserState == 0 && !(LuaTokenId.IsCommentClassificationType(reader.Token.Id) ||
                                           LuaTokenId.IsCommentDelimiterClassificationType(reader.Token.Id)))
            {
                // outside of functions, comments are ignored
                currentPreFunctionStatement += reader.TokenText;
            }
            else if (parserState == 1 && reader.Token.Id == LuaTokenId.Dot)
            {
                // Dots and identifiers are concatenated, so "function Utils.format(" yields the
                // name "Utils.format".
                currentFunction.Name += reader.TokenText;
            }
            else if (parserState == 1 && LuaTokenId.IsIdentifierClassificationType(reader.Token.Id))
            {
                currentFunction.Name += reader.TokenText;
            }
            else if (parserState == 1 && reader.Token.Id == LuaTokenId.OpenBracket)
            {
                // Commas and any other non-identifier tokens inside the parentheses are skipped in
                // state 2.
                parserState = 2; // function parameters
            }
            else if (parserState == 2 && LuaTokenId.IsIdentifierClassificationType(reader.Token.Id))
            {
                currentFunction.Parameters.Add(new FunctionScriptParameterInfo
                {
                    ParameterName = reader.TokenText, ParameterType = FunctionScriptParameterType.Undefined
                });
            }
            else if (parserState == 2 && reader.Token.Id == LuaTokenId.CloseBracket)
            {
                // parameters ended, other values become script
                currentFunction.Script += currentFunction.GetParameterComment();

                // The header (`function name(params)`) is never copied into Script; only the
                // parameter comment and the body are.
                parserState = 3;
            }
            else if (parserState == 3 || parserState == 4)
            {
                // Only an `end` at depth 0 closes the function; nested blocks leave scopeCount
                // above 0. That closing `end` is not added to Script.
                if (reader.Token.Id == LuaTokenId.End && scopeCount == 0)
                {
                    // Leading and trailing newlines are trimmed before storing, and then one "\n"
                    // is appended so that further statements continue on a new line.
                    currentPreFunctionStatement = currentPreFunctionStatement.Trim('\n');
                    currentFunction.PreFunctionStatement = currentPreFunctionStatement;
                    currentPreFunctionStatement += "\n";
                    // we reached the end of the function
                    globalScripts.Add(currentFunction);

                    currentFunction = new FunctionScriptInfo
                    {
                        Name = "", Script = "", IsUserVisible = isUserVisible,
                        ReturnType = FunctionScriptParameterType.Undefined
                    };
                    // For user-visible files the text keeps growing across functions, so a later
                    // function's PreFunctionStatement also holds the statements before earlier
                    // functions. Otherwise it restarts empty for each function.
                    currentPreFunctionStatement = isUserVisible ? currentPreFunctionStatement : string.Empty;
                    parserState = 0;
                    // read the next token
                }
                else if (parserState == 3 && !(LuaTokenId.IsCommentClassificationType(reader.Token.Id) || LuaTokenId.IsCommentDelimiterClassificationType(reader.Token.Id)))
                {
                    // first line, no comments
                    currentFunction.Script += reader.TokenText;
                    // Comment tokens between the parameter list and the first real statement are
                    // dropped; from state 4 on, comments are kept.
                    parserState = 4;
                }
                else if (parserState == 4)
                {
                    // next lines, also comments
                    currentFunction.Script += reader.TokenText;
                }
            }

            reader.ReadToken();
        }

        // A function whose closing `end` is never reached is not added.
        return globalScripts;
    }
}
