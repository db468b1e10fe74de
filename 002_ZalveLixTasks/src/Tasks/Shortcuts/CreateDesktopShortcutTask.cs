/*
 * Builds a Windows .lnk shortcut on either the all-users desktop or the current user's desktop,
 * depending on CommonDesktop. ExecuteAsync resolves each configured string through the task
 * context, picks the desktop folder, reports progress and hands the values to CreateShortcut,
 * which drives the WScript.Shell COM object synchronously. CreateReverseTask yields a
 * DeleteShortcutTask aimed at the same desktop folder and ShortcutName, so undo relies on
 * CommonDesktop and ShortcutName staying unchanged between execution and reversal.
 */
#pragma warning disable CA1416 // Validate platform compatibility

using System.Runtime.InteropServices;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;

namespace ZalveLix.Tasks.Tasks.Shortcuts;

/// <summary>
/// Task to create a desktop shortcut using COM interop.
/// </summary>
public class CreateDesktopShortcutTask : ISetupTask, IReversibleTask
{
    public string ShortcutName { get; set; } = string.Empty;
    public string ExecutablePath { get; set; } = string.Empty;
    public string? WorkingDirectory { get; set; }
    public string? Arguments { get; set; }
    public string? Description { get; set; }
    public string? IconPath { get; set; }
    public bool CommonDesktop { get; set; } = true;

    public CreateDesktopShortcutTask()
    {
    }

    public CreateDesktopShortcutTask(string shortcutName, string executablePath, bool commonDesktop = true)
    {
        ShortcutName = shortcutName;
        ExecutablePath = executablePath;
        CommonDesktop = commonDesktop;
    }

    public Task ExecuteAsync(
        ITaskContext context,
        IProgress<TaskProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        var shortcutName = context.Resolve(ShortcutName);
        var executablePath = context.Resolve(ExecutablePath);
        // Without a configured working directory the executable's folder is used, e.g.
        // C:\App\app.exe gives C:\App; a null result here is tolerated because CreateShortcut
        // skips null or empty values.
        var workingDirectory = WorkingDirectory != null ? context.Resolve(WorkingDirectory) : Path.GetDirectoryName(executablePath);
        var arguments = Arguments != null ? context.Resolve(Arguments) : null;
        var description = Description != null ? context.Resolve(Description) : null;
        var iconPath = IconPath != null ? context.Resolve(IconPath) : null;

        // Determine Desktop folder
        var desktopPath = CommonDesktop
            ? Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory)
            : Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        progress?.Report(new TaskProgress { Message = $"Creating Desktop shortcut: {shortcutName}" });

        // The extension is appended to the resolved name, so "App" becomes "<desktop
        // folder>\App.lnk", and the file is written by the Save call inside CreateShortcut.
        CreateShortcut(Path.Combine(desktopPath, shortcutName + ".lnk"), executablePath, workingDirectory!, arguments, description, iconPath);

        return Task.CompletedTask;
    }

    internal static void CreateShortcut(string shortcutPath, string targetPath, string workingDirectory, string? arguments, string? description, string? iconPath)
    {
        // Looks up the COM class by ProgID; when it is not registered the lookup returns null and
        // the task fails with InvalidOperationException rather than a late-binding error.
        Type? shellType = Type.GetTypeFromProgID("WScript.Shell");
        if (shellType == null)
            throw new InvalidOperationException("WScript.Shell is not available");

        dynamic shell = Activator.CreateInstance(shellType)!;
        try
        {
            // The nested try/finally blocks release the shortcut and then the shell COM object,
            // even when a property assignment or Save throws.
            dynamic shortcut = shell.CreateShortcut(shortcutPath);
            try
            {
                shortcut.TargetPath = targetPath;
                // Optional values that are null or empty are simply not assigned to the shortcut.
                if (!string.IsNullOrEmpty(workingDirectory)) shortcut.WorkingDirectory = workingDirectory;
                if (!string.IsNullOrEmpty(arguments)) shortcut.Arguments = arguments;
                if (!string.IsNullOrEmpty(description)) shortcut.Description = description;
                if (!string.IsNullOrEmpty(iconPath)) shortcut.IconLocation = iconPath;
                shortcut.Save();
            }
            finally
            {
                Marshal.ReleaseComObject(shortcut);
            }
        }
        finally
        {
            Marshal.ReleaseComObject(shell);
        }
    }

    public ISetupTask CreateReverseTask(ITaskContext context)
    {
        return new DeleteShortcutTask(
            CommonDesktop
                ? Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory)
                : Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
            ShortcutName);
    }
}
