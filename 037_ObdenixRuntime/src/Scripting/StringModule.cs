/*
 * Adds two functions to Lua's string table. gsubph fills the placeholders that PlaceholderText
 * finds in a string with values looked up by name in a script table. containspattern tests a
 * string against a .NET regular expression, not a Lua pattern.
 */
namespace Obdenix.Runtime.Scripting
{
    using System.Linq;
    using System.Text.RegularExpressions;
    using MoonSharp.Interpreter;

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
                throw new ScriptRuntimeException("wrong number of arguments to 'gsubph'");

            var rawInput = args.AsType(0, "gsubph", DataType.String).String;

            var placeholdersDict = args.AsType(1, "gsubph", DataType.Table).Table;

            // An empty input skips parsing and is returned unchanged.
            if (rawInput.IsNotNullOrEmpty())
            {
                var placeholders = PlaceholderText.Parse(rawInput, true);

                if (placeholders != null && placeholders.Count > 0)
                {
                    foreach (var placeholder in placeholders)
                    {
                        // Names match table keys case-insensitively, and only string keys count.
                        // When several keys differ only in case, the first one enumerated wins.
                        var lookUpKey = placeholdersDict.Keys.FirstOrDefault(k => k.Type == DataType.String && k.String.IsNotNullOrEmpty() && k.String.Equals(placeholder.Name, System.StringComparison.OrdinalIgnoreCase));

                        if (lookUpKey != null)
                        {
                            var lookedUpValue = placeholdersDict.Get(lookUpKey);
                            string value = string.Empty;
                            // A value that cannot be turned into a primitive, or that converts to
                            // null, fills the placeholder with an empty string. A placeholder
                            // whose name has no key keeps whatever Value it already has.
                            if (lookedUpValue.TryConvertToPrimitiveValue(out var realValue))
                            {
                                if (realValue != null)
                                {
                                    value = realValue.ToString();
                                }
                            }

                            placeholder.Value = value;
                        }
                    }

                    rawInput = PlaceholderText.Replace(rawInput, placeholders, true);
                }
            }

            return DynValue.NewString(rawInput);
        }

        [MoonSharpModuleMethod(Name = "containspattern")]
        public static DynValue containspattern(ScriptExecutionContext executionContext, CallbackArguments args)
        {
            if (args.Count != 2)
                throw new ScriptRuntimeException("wrong number of arguments to 'containspattern'");

            var rawInput = args.AsType(0, "containspattern", DataType.String).String;

            var pattern = args.AsType(1, "containspattern", DataType.String).String;

            // An empty input or an empty pattern gives false without building a regex.
            if (rawInput.IsNotNullOrEmpty() && pattern.IsNotNullOrEmpty())
            {
                // A pattern that is not valid regex syntax makes the Regex constructor throw an
                // ArgumentException, and nothing here catches it.
                var rgx = new Regex(pattern);
                return DynValue.NewBoolean(rgx.Matches(rawInput).Count > 0);
            }

            return DynValue.NewBoolean(false);
        }
    }
}
