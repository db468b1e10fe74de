/*
 * Turns block-level names into unique Lua identifiers for one generation run. GetName caches each
 * result in NameMap, keyed by lowercased name and type. New names go through GetDistinctName,
 * which cleans them with GetSafeName and appends a number until they clash with neither
 * ReservedWords nor any name already in ReverseMap. Variable and developer-variable names carry
 * VariablePrefix, and Reset empties the maps between runs.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Obdenix.BuildingBlocks
{
    /// <summary>
    /// Contains helper methods
    /// </summary>
    public class Names
    {

        public List<string> ReservedWords { get; protected set; }
        public StringMap NameMap { get; protected set; }
        public List<string> ReverseMap { get; protected set; }
        public string VariablePrefix { get; }
        public VariableMap VariableMap { get; set; }

        public Names()
            : this(null)
        {
        }

        public Names(string variablePrefix)
        {
            // A generated name equal to any entry gets a numeric suffix; the comparison is
            // case-sensitive, and entries listed twice do no harm.
            this.ReservedWords = new List<string>
            {
                "_",
                "__inext",

                "assert", "bit", "colors", "colours", "coroutine", "disk",
                "dofile", "error", "fs", "fetfenv", "getmetatable", "gps", "help",
                "io", "ipairs", "keys", "loadfile", "loadstring", "math", "native",
                "next", "os", "paintutils", "pairs", "parallel", "pcall",
                "peripheral", "print", "printError", "rawequal", "rawget", "rawset",
                "read", "rednet", "redstone", "rs", "select", "setfenv",
                "setmetatable", "sleep", "string", "table", "term", "textutils",
                "tonumber", "tostring", "turtle", "type", "unpack", "vector", "write",
                "xpcall", "_VERSION", "__indext", "HTTP",

                // From http://www.lua.org/pil/1.3.html
                "and",       "break",     "do",        "else",      "elseif",
                "end",       "false",     "for",       "function",  "if",
                "in",        "local",     "nil",       "not",       "or",
                "repeat",    "return",    "then",      "true",      "until",      "while",
                "add", "sub", "mul", "div", "mod", "pow", "unm", "concat", "len",
                "eq", "lt", "le", "index", "newindex", "call",

                // From http://www.lua.org/manual/5.1/manual.html#5.1
                "assert", "collectgarbage", "dofile", "error", "_G",
                "getmetatable", "inpairs", "load", "loadfile", "next", "pairs",
                "pcall", "print", "rawequal", "rawget", "rawlen", "rawset",
                "select", "setmetatable", "tonumber", "tostring", "type",
                "_VERSION", "xpcall", "require", "package", "string", "table",
                "math", "bit32", "io", "file", "os", "debug"
            };

            this.NameMap = new StringMap();
            this.ReverseMap = new List<string>();
            this.VariablePrefix = variablePrefix ?? string.Empty;
        }

        /// <summary>
        /// Clears both maps and detaches VariableMap, so the next run starts with no names taken.
        /// </summary>
        public void Reset()
        {
            this.NameMap?.Clear();
            this.ReverseMap.Clear();

            this.VariableMap = null;
        }

        /// <summary>
        /// For variables, the name is first treated as a variable ID and replaced by that
        /// variable's name when VariableMap knows it. The cache key is the lowercased name plus the
        /// type, so Count and count of one type share one identifier, while one name used with two
        /// types gets two. The prefix is stored stripped and added back on every lookup.
        /// </summary>
        public string GetName(string name, NameType type)
        {
            if (type == NameType.Variable)
            {
                var variableName = GetNameForVariable(name);

                if (variableName != null)
                    name = variableName;
            }

            var normalizedName = $"{name.ToLowerInvariant()}_{type}";
            var prefix = (type == NameType.Variable || type == NameType.DeveloperVariable) ? this.VariablePrefix : string.Empty;
            var mappedName = this.NameMap[normalizedName];

            if (mappedName != null)
                return prefix + mappedName;

            var distinctName = GetDistinctName(name, type);
            this.NameMap.Add(normalizedName, distinctName.Substring(prefix.Length));

            return distinctName;
        }

        public string GetNameForVariable(string id)
        {
            if (this.VariableMap != null)
            {
                var variable = this.VariableMap.GetVariableByID(id);

                if (variable != null)
                    return variable.Name;
            }

            return null;
        }

        public string GetDistinctName(string name, NameType type)
        {
            var safeName = GetSafeName(name);
            var i = string.Empty;

            // Tries name, then name2, name3 and so on: with end reserved and end2 already taken,
            // the result is end3.
            while (this.ReverseMap.Contains(safeName + i) || this.ReservedWords.Contains(safeName + i))
            {
                i = i.Length > 0 ? (Convert.ToInt32(i) + 1).ToString() : "2";
            }

            safeName += i;
            this.ReverseMap.Add(safeName);

            return ((type == NameType.Variable || type == NameType.DeveloperVariable) ? this.VariablePrefix : string.Empty) + safeName;
        }

        /// <summary>
        /// Whitespace becomes _, then URI escaping turns other characters into %XX sequences whose
        /// % also becomes _, so non-ASCII letters end up as _ plus hex digits. A leading digit gets
        /// my_ prepended, so 2 items becomes my_2_items, and null becomes unnamed.
        /// </summary>
        public string GetSafeName(string name)
        {
            if (name == null)
                name = "unnamed";
            else
            {
                var wr = new StringBuilder();

                foreach (var letter in name)
                {
                    wr.Append(char.IsWhiteSpace(letter) ? '_' : letter);
                }

                string safeWhitespace = System.Uri.EscapeUriString(wr.ToString());
                wr.Clear();

                foreach (var c in safeWhitespace)
                {
                    wr.Append(char.IsLower(c) || char.IsUpper(c) || char.IsDigit(c) || c == '_' ? c : '_');
                }

                safeWhitespace = wr.ToString();
                name = char.IsDigit(safeWhitespace[0]) ? "my_" + safeWhitespace : safeWhitespace;
            }

            return name;
        }
    }
}
