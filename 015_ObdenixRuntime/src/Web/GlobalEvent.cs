using System.Collections.Generic;
using System.Text.Json;

namespace Obdenix.Runtime.Web;

/// <summary>Globales Event mit Event-Name und optionalen Properties.</summary>
public sealed record GlobalEvent(string EventName, Dictionary<string, JsonElement>? Properties = null);
