namespace Obdenix.ExtensionKit.Hosting.Core;

/// <summary>
/// Handles an error that an extension reported.
/// </summary>
public delegate void ExtensionErrorEventHandler(object sender, ExtensionErrorEventArgs e);
