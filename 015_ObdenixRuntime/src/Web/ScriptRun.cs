using System.Collections.Generic;

namespace Obdenix.Runtime.Web;

/// <summary>Auftrag zum Ausführen eines Scripts: Art, Name und optionale Argumente.</summary>
public sealed record ScriptRun(string Kind, string Name, List<string>? Args = null);
