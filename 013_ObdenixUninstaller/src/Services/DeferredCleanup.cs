using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using Obdenix.HUB.Setup.Shared.Services;

namespace Obdenix.Uninstaller.Services;

/// <summary>
/// Schedules a deferred wipe of the install folder, which the uninstaller can't
/// remove while it is still running from it.
///
/// Explorer windows showing the folder can be closed first. A self-deleting
/// PowerShell script then removes the folder once the host has exited.
/// </summary>
internal static class DeferredCleanup
{
    /// <summary>
    /// The install folder that will be wiped, or null when it isn't safe to delete:
    /// the path can't be read or fails the deletability guard.
    /// </summary>
    public static string? ResolveTargetFolder()
    {
        try
        {
            var exeDir = Path.GetDirectoryName(Environment.ProcessPath);
            var installPath = ReadInstallPath(exeDir);
            if (!InstallPathSafety.IsDeletableInstallDir(installPath, exeDir)) return null;
            // Trailing separators are stripped so the parent lookup and prefix comparisons see a
            // bare folder path.
            return Path.GetFullPath(installPath!).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
        catch { return null; }
    }

    /// <param name="killExplorer">When true, Explorer windows showing the install folder are closed first.</param>
    public static void Run(bool killExplorer)
    {
        try
        {
            var installPath = ResolveTargetFolder();
            if (installPath == null) return;

            if (killExplorer) CloseExplorerWindowsUnder(installPath);

            // The process id keeps concurrent uninstallers from overwriting each other's script.
            var scriptPath = Path.Combine(Path.GetTempPath(), $"ObdenixHubUninstallCleanup-{Environment.ProcessId}.ps1");
            // The UTF-8 BOM lets Windows PowerShell read non-ASCII paths correctly; without it the
            // file is read in the ANSI code page.
            File.WriteAllText(scriptPath, BuildCleanupScript(installPath, LogService.LogFilePath), new UTF8Encoding(true));

            Process.Start(new ProcessStartInfo
            {
                FileName = "powershell.exe",
                Arguments = "-NoProfile -NonInteractive -ExecutionPolicy Bypass -File \"" + scriptPath + "\"",
                WorkingDirectory = Path.GetTempPath(),
                CreateNoWindow = true,
                UseShellExecute = false
            });
        }
        catch
        {
            // best effort — never let cleanup scheduling mask the uninstall result
        }
    }

    private static string? ReadInstallPath(string? exeDir)
    {
        try
        {
            if (string.IsNullOrEmpty(exeDir)) return null;
            var uninstallJson = Path.Combine(exeDir, "uninstall.json");
            if (!File.Exists(uninstallJson)) return null;
            // Any read or parse failure is caught below and yields null, which the safety guard
            // then rejects.
            var doc = JsonDocument.Parse(File.ReadAllText(uninstallJson));
            if (doc.RootElement.TryGetProperty("variables", out var variables) &&
                variables.TryGetProperty("InstallPath", out var path))
                return path.GetString();
        }
        catch { }
        return null;
    }

    /// <summary>
    /// Waits up to a minute for the host process to exit (stopping it otherwise),
    /// removes the install folder with one retry, logs the outcome, removes the
    /// parent folder if it is left empty, then self-deletes. Internal so tests can
    /// check the script content; nothing else should call this directly.
    /// </summary>
    internal static string BuildCleanupScript(string installPath, string? logPath)
    {
        // Captured here because the script runs in a separate PowerShell process and must wait on
        // this uninstaller's id, not its own.
        var hostPid = Environment.ProcessId;
        var removableParent = ParentIfRemovable(installPath);

        var sb = new StringBuilder();
        sb.AppendLine("# Deferred Obdenix Hub uninstall cleanup. Self-deletes when done.");
        sb.AppendLine("$ErrorActionPreference = 'SilentlyContinue'");
        sb.AppendLine($"$target = {PsLiteral(installPath)}");
        sb.AppendLine($"$targetPid = {hostPid}");
        sb.AppendLine($"$log = {PsLiteral(logPath ?? string.Empty)}");
        sb.AppendLine();
        sb.AppendLine("function Write-Log($level, $message) {");
        // An empty log path, passed when none is known, turns logging off.
        sb.AppendLine("    if (-not $log) { return }");
        sb.AppendLine("    $stamp = (Get-Date).ToString('yyyy-MM-dd HH:mm:ss.fff')");
        sb.AppendLine("    try { Add-Content -LiteralPath $log -Value \"$stamp [$level] deferred cleanup: $message\" -Encoding UTF8 } catch { }");
        sb.AppendLine("}");
        sb.AppendLine();
        // Polls once a second for up to 60 tries, so the wait is capped at about a minute before
        // the host is force-stopped.
        sb.AppendLine("for ($i = 0; $i -lt 60; $i++) {");
        sb.AppendLine("    if (-not (Get-Process -Id $targetPid -ErrorAction SilentlyContinue)) { break }");
        sb.AppendLine("    Start-Sleep -Milliseconds 1000");
        sb.AppendLine("}");
        sb.AppendLine("if (Get-Process -Id $targetPid -ErrorAction SilentlyContinue) {");
        sb.AppendLine("    Stop-Process -Id $targetPid -Force");
        // Gives the OS time to release the stopped process's file handles before the folder is
        // deleted.
        sb.AppendLine("    Start-Sleep -Milliseconds 1500");
        sb.AppendLine("}");
        sb.AppendLine();
        sb.AppendLine("Remove-Item -LiteralPath $target -Recurse -Force");
        // One retry after 2 seconds covers handles that close late, such as an Explorer window
        // that was just told to quit.
        sb.AppendLine("if (Test-Path -LiteralPath $target) {");
        sb.AppendLine("    Start-Sleep -Milliseconds 2000");
        sb.AppendLine("    Remove-Item -LiteralPath $target -Recurse -Force");
        sb.AppendLine("}");
        sb.AppendLine();
        sb.AppendLine("if (Test-Path -LiteralPath $target) {");
        // The count is only for the log line; with SilentlyContinue, locked entries that can't be
        // listed are simply not counted.
        sb.AppendLine("    $left = @(Get-ChildItem -LiteralPath $target -Recurse -Force).Count");
        sb.AppendLine("    Write-Log 'ERROR' \"could NOT remove '$target' ($left item(s) still present, likely locked).\"");
        sb.AppendLine("} else {");
        sb.AppendLine("    Write-Log 'INFO ' \"removed '$target'.\"");
        sb.AppendLine("}");
        sb.AppendLine();

        // Left out when the parent is a volume root, so the script never tries to remove a drive.
        if (removableParent != null)
        {
            sb.AppendLine($"$parent = {PsLiteral(removableParent)}");
            // Only an empty parent is removed, and without -Recurse, so any sibling content stops
            // the delete.
            sb.AppendLine("if ((Test-Path -LiteralPath $parent) -and -not (Get-ChildItem -LiteralPath $parent -Force)) {");
            sb.AppendLine("    Remove-Item -LiteralPath $parent -Force");
            sb.AppendLine("}");
            sb.AppendLine();
        }

        // Runs last so every earlier step finishes before the script file goes; it lives in the
        // temp folder, never under the target.
        sb.AppendLine("Remove-Item -LiteralPath $PSCommandPath -Force");
        return sb.ToString();
    }

    /// <summary>
    /// Doubling each quote is the only escape a PowerShell single-quoted string needs, and nothing
    /// inside it is expanded, so paths with $ or backticks pass through verbatim.
    /// </summary>
    private static string PsLiteral(string value) => "'" + (value ?? string.Empty).Replace("'", "''") + "'";

    private static void CloseExplorerWindowsUnder(string installPath)
    {
        var normalizedInstall = Normalize(installPath);
        if (string.IsNullOrEmpty(normalizedInstall)) return;

        var shellType = Type.GetTypeFromProgID("Shell.Application");
        if (shellType is null) return;
        object? shell = null;
        try
        {
            shell = Activator.CreateInstance(shellType);
            dynamic windows = shellType.InvokeMember("Windows", System.Reflection.BindingFlags.InvokeMethod, null, shell, null)!;

            // Windows are collected first and closed afterwards, since quitting one while indexing
            // the collection can shift the indices.
            var doomed = new List<object>();
            int count = windows.Count;
            for (int i = 0; i < count; i++)
            {
                dynamic w = windows.Item(i);
                if (w == null) continue;

                var exe = Try(() => (string)w.FullName);
                // Internet Explorer windows also appear in this collection; only Explorer is
                // closed.
                if (exe == null || !exe.EndsWith("explorer.exe", StringComparison.OrdinalIgnoreCase)) continue;

                string folder = Normalize(FolderPathOf(w));
                if (folder.Length == 0) continue;
                // The separator suffix keeps a sibling folder sharing the prefix, such as "App2"
                // for "App", from matching.
                if (!folder.Equals(normalizedInstall, StringComparison.OrdinalIgnoreCase) &&
                    !folder.StartsWith(normalizedInstall + "\\", StringComparison.OrdinalIgnoreCase)) continue;

                doomed.Add(w);
            }

            foreach (var window in doomed)
            {
                try { ((dynamic)window).Quit(); } catch { }
            }
        }
        catch { }
        finally
        {
            // The shell COM object is released deterministically rather than waiting for the
            // finalizer.
            if (shell is not null) { try { Marshal.ReleaseComObject(shell); } catch { } }
        }
    }

    // Prefers the path of the shell folder the window shows; falls back to
    // reading the window's LocationURL as a file URI.
    private static string? FolderPathOf(dynamic window)
    {
        var doc = Try(() => (string)window.Document.Folder.Self.Path);
        if (!string.IsNullOrEmpty(doc)) return doc;

        var url = Try(() => (string)window.LocationURL);
        if (string.IsNullOrEmpty(url)) return null;
        try { return new Uri(url!).LocalPath; } catch { return null; }
    }

    private static string? Try(Func<string?> get)
    {
        try { return get(); } catch { return null; }
    }

    private static string Normalize(string path)
    {
        try
        {
            return string.IsNullOrWhiteSpace(path)
                ? string.Empty
                : Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>Returns the enclosing folder only when it can be removed safely (not a volume root).</summary>
    private static string? ParentIfRemovable(string installPath)
    {
        try
        {
            // For "C:\Apps\Hub\" the trim gives "C:\Apps\Hub", so the parent is "C:\Apps"; for
            // "C:\Hub" the parent is "C:\", which equals its root and yields null.
            var parent = Path.GetDirectoryName(Path.GetFullPath(installPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            if (string.IsNullOrEmpty(parent)) return null;
            var root = Path.GetPathRoot(parent)?.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return string.Equals(parent.TrimEnd(Path.DirectorySeparatorChar), root, StringComparison.OrdinalIgnoreCase) ? null : parent;
        }
        catch { return null; }
    }
}
