/*
 * Loads a JSON document from the element's data resource and turns it into list rows. Setup
 * registers a JPath written as a "#{...}#" script once, and each reload evaluates it again to get
 * the current path. Reload reads the whole stream as text, resolves the path, and hands columns,
 * text, path, skip count and item limit to JsonDataHelper, then replaces Items with the result.
 * XML loading adds the JPath, SkipRows and column-naming settings on top of the base element's
 * data.
 */
using System.Globalization;
using System.Xml.Linq;
using Obdenix.Common.Logging;

namespace Obdenix.Runtime;

public class JsonListElement : ResourceBasedReloadableListElement
{
  private string? _jPathScriptFuncName;

  public int SkipRows { get; set; }

  public string? JPath { get; set; }

  public bool UseFullPathForColumnNaming { get; set; }

  protected override async Task SetupOverrideAsync()
  {
    // A JPath written as "#{...}#" is treated as script code; the "#{" and "}#" wrapper is cut off
    // and the code is registered once here, so reloads only evaluate it.
    if (JPath.IsNotNullOrEmpty() && JPath.StartsWith("#{")) {
      // Without a closing "}#", Trim removes every leading and trailing '#', '{' and '}'
      // character, so "#{x}" becomes "x".
      var cSharpCode = JPath.EndsWith("}#") ? JPath[2..^2] : JPath.Trim('#', '{', '}');
      _jPathScriptFuncName = await ScriptHelper.AddScriptForDataElement(GetType().Name, Name, cSharpCode);
    }

    await base.SetupOverrideAsync();
  }

  protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
  {
    // Response
    var json = string.Empty;

    using (var stream = await DataResource!.GetStreamDirectlyAsync()) {
      if (stream == null) {
        Log.Info("No data returned from URI (JSON).");
        return false;
      }

      // An empty body from a URL resource is replaced by a small object holding "OK" and the local
      // time, so the parser gets that object instead of an empty string; other resource types pass
      // an empty stream on as empty text.
      if (stream.Length == 0 && DataResource is UrlResource) {
        var timestamp = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture);
        json = "{\"Response\":\"OK\", \"Timestamp\": \"" + timestamp + "\"}";
      }
      else {
        using (var reader = new StreamReader(stream)) {
          json = reader.ReadToEnd();
        }
      }
    }

    var jPath = JPath;
    if (_jPathScriptFuncName != null) {
      // The script is evaluated on every reload, so the path can change between reloads; a result
      // that is not a string turns into a null path through the "as" cast.
      jPath = await ScriptHelper.EvalFuncAsync(_jPathScriptFuncName, true, typeof(string), false) as string;
    }

    // Setting Items goes through the ListElement setter, which moves the Changed subscription to
    // the new collection.
    Items = JsonDataHelper.ParseTableFromJson(Columns, json, jPath, SkipRows, MaxItems, UseFullPathForColumnNaming);
    return true;
  }

  public override void LoadDataFromXml(XElement element)
  {
    base.LoadDataFromXml(element);

    foreach (var child in element.Elements()) {
      if (child.Name.LocalName.Equals("JPath",StringComparison.Ordinal)) {
        JPath = child.Value;
      }
      else if (child.Name.LocalName.Equals("UseFullPathForColumnNaming", StringComparison.Ordinal)) {
        // Only the exact, case-sensitive text "True" enables the option; "true" or "1" leave it
        // false.
        UseFullPathForColumnNaming = child.Value.Equals("True");
      }
      else if (child.Name.LocalName.Equals("SkipRows", StringComparison.InvariantCulture)) {
        // Text that is not an integer resets SkipRows to 0 rather than keeping an earlier value.
        SkipRows = int.TryParse(child.Value, out var skipRows) ? skipRows : 0;
      }
    }
  }

  public static JsonListElement? FromXml(XElement element)
  {
    return FromXml<JsonListElement>(new JsonListElement(), element, "JsonList");
  }
}
