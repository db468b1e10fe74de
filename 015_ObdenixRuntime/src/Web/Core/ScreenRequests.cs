namespace Obdenix.Runtime.Web.Core;

/// <summary>A notification a script asks the clients to show (Runtime.ShowNotification).</summary>
public sealed record NotificationRequest(string Message, double CloseAfterMilliseconds, string PanelBackground, string TextForeground,
	string TextFontName, double TextFontSize, string TextAlignment);

/// <summary>A dialog a script asks the clients to show; the clicked button comes back as a DialogResultEvent with the Id.</summary>
public sealed record DialogRequest(string Id, string Title, string Content, IReadOnlyList<string> Buttons);
