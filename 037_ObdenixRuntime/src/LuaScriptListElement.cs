/*
 * Builds list rows from a script that returns a JSON array as a string. Validation requires at
 * least one column, each with a name and an element name. Setup registers the script once, and
 * each reload evaluates it. Reload parses the result, builds one row per array entry with one
 * property per column, and only then replaces Items. The script text comes from the XML "Script"
 * attribute.
 */
using System.Xml.Linq;

namespace Obdenix.Runtime;

public class LuaScriptListElement : ReloadableListElement
{
  public string? Script { get; set; }

  private string? _scriptFuncName;

  protected override void Validate()
  {
    if (Columns.Count == 0) {
      throw new InvalidOperationException("No columns are defined for {0} data source.".ReplaceWith(GetType().Name.Replace("ListElement", string.Empty)));
    }

    // Columns need at least a valid name and key.
    if (Columns.Any(c => c.Name.IsNullOrWhiteSpace() || c.ElementName.IsNullOrWhiteSpace())) {
      throw new InvalidOperationException("At least one columns is not valid for {0} data source.".ReplaceWith(GetType().Name.Replace("ListElement", string.Empty)));
    }
  }

  protected override async Task SetupOverrideAsync()
  {
    if (Script.IsNotNullOrEmpty()) {
      // The "#{" and "}#" wrapper is removed only when both markers are present and the text is at
      // least four characters long; otherwise the whole text is used as code, so "#{}#" gives
      // empty code.
      var cSharpCode = Script!.Length >= 4 && Script.StartsWith("#{") && Script.EndsWith("}#") ? Script[2..^2] : Script!;
      _scriptFuncName = await ScriptHelper.AddScriptForDataElement(GetType().Name, Name, cSharpCode);
    }

    await base.SetupOverrideAsync();
  }

  protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
  {
    // When Setup registered no script, reload logs a message and returns false, leaving the
    // existing Items untouched.
    if (Script.IsNullOrEmpty() || _scriptFuncName == null) {
      Common.Logging.Log.Info("No script defined for LuaScript data source.");
      return false;
    }

    var funcResult = await ScriptHelper.EvalFuncAsync(_scriptFuncName, true, typeof(string), false);
    if (funcResult == null) {
      throw new MessageException("The defined JSON string is not valid.");
    }

    var oec = new ObjectElementCollection();

    // Parse throws if the text is not a JSON array; dynamic access then reads entries by index and
    // by key.
    dynamic tableToUploadFromJson = Newtonsoft.Json.Linq.JArray.Parse(funcResult as string);

    for (var j = 0; j < tableToUploadFromJson.Count; j++) {
      try {
        var oe = new ObjectElement();

        var row = tableToUploadFromJson[j];

        foreach (var column in Columns) {
          // Values are looked up by the column Name, not ElementName, and a missing key passes a
          // null value to CreateProperty.
          oe.Add(column.CreateProperty(row[column.Name]?.Value));
        }

        oec.Add(oe);
      }
      catch (Exception ee) { Common.Logging.Log.Error(ee); }
    }

    // Items is replaced only after every entry has been processed, so listeners see the new
    // collection all at once.
    Items = oec;
    return true;
  }

  public override void LoadDataFromXml(XElement element)
  {
    base.LoadDataFromXml(element);

    // The script is read from an attribute rather than a child element.
    Script = element.AttributeValueOrDefault("Script");
  }

  public new static LuaScriptListElement? FromXml(XElement element)
  {
    return FromXml<LuaScriptListElement>(new LuaScriptListElement(), element, "LuaScriptList");
  }
}
