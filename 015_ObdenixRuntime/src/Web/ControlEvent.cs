using System.Collections.Generic;
using System.Text.Json;

namespace Obdenix.Runtime.Web;

/// <summary>Control-Event (user_interaction) mit Control-Name, Event-Name, optionalem Screen und Properties.</summary>
public sealed record ControlEvent(string ControlName, string EventName,
    string? Screen = null, Dictionary<string, JsonElement>? Properties = null);
