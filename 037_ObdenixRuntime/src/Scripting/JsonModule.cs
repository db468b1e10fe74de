/*
 * Adds `json` functions for Lua scripts. `parseex` rewrites escapes in a JSON string before
 * MoonSharp parses it into a table. `getvaluefrompath` passes a JSON string and a path, plus an
 * optional selector, to `JsonHelper` and returns the string it produces.
 */
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using Newtonsoft.Json;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Serialization;
using Obdenix.Runtime.Helpers;
using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Obdenix.Runtime.Scripting
{
  [MoonSharpModule(Namespace = "json")]
  public class JsonModule
  {
    public const string GetValueFromPathName = "getvaluefrompath";

    [MoonSharpModuleMethod(Name = "parseex")]
    public static DynValue ParseEx(ScriptExecutionContext executionContext, CallbackArguments args)
    {
      if (args.Count != 1)
      {
        throw new ScriptRuntimeException("wrong number of arguments to 'parseEx'");
      }

      string json = args.AsType(0, "json", DataType.String, true).String;
      Regex unicodeEscapeRegex = new Regex(@"\\[uU]([0-9a-f]{4})");
      string unescapedJson = unicodeEscapeRegex.Replace(json, match =>
      {
        char c = (char)int.Parse(match.Value.Substring(2), System.Globalization.NumberStyles.HexNumber);
        return (c == '"' || c == '\\' || c < ' ') ? "\\u{" + match.Value.Substring(2) + "}" : c.ToString();
      });

      // Escaped slashes "\/" are turned into plain "/" before parsing.
      Regex escapedSlashRegex = new Regex(@"([\\]\/)");
      if(escapedSlashRegex.IsMatch(unescapedJson))
      {
        unescapedJson = escapedSlashRegex.Replace(unescapedJson, "/");
      }

      return DynValue.NewTable(MoonSharp.Interpreter.Serialization.Json.JsonTableConverter.ParseString(unescapedJson, executionContext.GetScript()).Table);
    }

    /// <summary>
    /// Takes two or three string arguments. The optional third is handed to `JsonHelper` as a
    /// selector, and null is passed when it is omitted.
    /// </summary>
    [MoonSharpModuleMethod(Name = GetValueFromPathName)]
    public static DynValue GetValueFromPath(ScriptExecutionContext executionContext, CallbackArguments args)
    {
      if (args.Count != 2 && args.Count != 3)
        throw new ScriptRuntimeException("wrong number of arguments to 'getvaluefrompath'");

      string jsonString = args.AsType(0, GetValueFromPathName, DataType.String, false).String;
      string jsonPath = args.AsType(1, GetValueFromPathName, DataType.String, false).String;
      string msSelector = null;
      if (args.Count == 3)
        msSelector = args.AsType(2, GetValueFromPathName, DataType.String, false).String;

      return DynValue.NewString(JsonHelper.GetStringValueForJsonPath(jsonString, jsonPath, msSelector));
    }
  }
}
