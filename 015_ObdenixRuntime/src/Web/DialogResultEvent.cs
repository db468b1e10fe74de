namespace Obdenix.Runtime.Web;

/// <summary>Ergebnis eines Dialogs: Dialog-Id und Index des gewählten Buttons.</summary>
public sealed record DialogResultEvent(string DialogId, int ButtonIndex);
