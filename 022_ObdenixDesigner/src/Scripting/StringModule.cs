/*
 * Adds two functions to the Lua "string" namespace. gsubph fills named placeholders in a text from
 * a Lua table, using PlaceholderText to parse the text and rebuild it. containspattern tests a
 * string against a .NET regular expression, not a Lua pattern.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using PlaceholderText = Obdenix.Runtime.Scripting.PlaceholderText;

namespace Obdenix.Designer.Scripting
{
    [MoonSharpModule(Namespace = "string")]
    public class StringModule
    {
        public static void MoonSharpInit(Table globalTable, Table ioTable)
        {            
        }

        [MoonSharpModuleMethod(Name = "gsubph")]
        public static DynValue gsubph(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count != 2)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'gsubph'");
            }

            var oldString = args.AsType(0, "gsubph", DataType.String, false).String;
            var replacementTable = args.AsType(1, "gsubph", DataType.Table, false).Table;

            // An empty input string skips parsing and comes back unchanged.
            if (oldString.IsNotNullOrEmpty())
            {               
                var phs = PlaceholderText.Parse(oldString, insertUndefined: true);
                if (phs != null && phs.Count > 0)
                {
                    foreach (var placeholder in phs)
                    {
                        // Keys are matched to the placeholder name ignoring case, and only string
                        // keys count. If the table has two keys differing only by case, the first
                        // one enumerated wins.
                        var key = replacementTable.Keys.FirstOrDefault(k => k.Type == DataType.String && k.String.IsNotNullOrEmpty() && k.String.Equals(placeholder.Name, StringComparison.OrdinalIgnoreCase));
                        // Placeholders with no matching key keep the value PlaceholderText.Parse
                        // gave them.
                        if (key != null)
                        {
                            var val = replacementTable.Get(key);
                            string newVal = String.Empty;
                            // A value that converts to a primitive is written with ToString, so 42
                            // becomes "42". A failed or null conversion writes an empty string.
                            if (val.TryConvertToPrimitiveValue(out var primitive) && primitive != null)
                            {
                                newVal = primitive.ToString();
                            }
                            placeholder.Value = newVal;                            
                        }
                    }
                    oldString = PlaceholderText.Replace(oldString, phs, omitUndefined: true);
                }
                
            }

            return DynValue.NewString(oldString);
        }

        [MoonSharpModuleMethod(Name = "containspattern")]
        public static DynValue containspattern(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count!=2)
            {
                throw new ScriptRuntimeException("wrong number of arguments to 'containspattern'");
            }


            string inputStr = args.AsType(0, "containspattern", DataType.String, false).String;
            string pattern = args.AsType(1, "containspattern", DataType.String, false).String;

            // An empty input or pattern returns false without running the regex, so even a pattern
            // that matches empty text gives false for "".
            if (inputStr.IsNotNullOrEmpty() && pattern.IsNotNullOrEmpty())
            {
                // A new Regex is built on each call, and an invalid pattern makes the Regex
                // constructor throw an ArgumentException.
                var rx = new Regex(pattern);                
                var matches = rx.Matches(inputStr);
                return DynValue.NewBoolean(matches.Count > 0);
            }

            return DynValue.NewBoolean(false);         
        }

    }
}
