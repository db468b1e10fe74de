using System.Collections.Generic;
using System.Text.Json;

namespace Obdenix.Runtime.Web;

/// <summary>Server-Schreibstriche in Variablen, nach Variablen-Name.</summary>
public sealed record VariablesWrite(Dictionary<string, JsonElement>? Variables = null);
