using System.Collections.Generic;

namespace Obdenix.Configurator.Services;

/// <summary>
/// Result of an install/uninstall/upgrade run from the GUI.
/// Outcome plus warnings only — the reasoning for each warning belongs in the log
/// view, not in a dialog.
/// </summary>
public sealed class ApplyResult
{
    /// <summary>True when the pass completed without an error.</summary>
    public bool Success { get; set; }

    /// <summary>The step that broke the pass; set together with <see cref="Success"/> == false.</summary>
    public string Error { get; set; }

    /// <summary>
    /// Non-fatal findings (renamed/extra services, non-Obdenix port owners, …).
    /// Warnings are about things that need the admin's eye.
    /// </summary>
    public List<string> Warnings { get; } = new List<string>();

    /// <summary>True when a port held by a non-Obdenix process is among the warnings —
    /// the GUI then offers "Restore ports from backup".</summary>
    public bool RestoreOffered { get; set; }
}
