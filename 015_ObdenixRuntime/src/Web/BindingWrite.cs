namespace Obdenix.Runtime.Web;

/// <summary>Server-Schreibstriche auf einen aufgelösten Source-Pfad.</summary>
public sealed record BindingWrite(string Path, string Value);
