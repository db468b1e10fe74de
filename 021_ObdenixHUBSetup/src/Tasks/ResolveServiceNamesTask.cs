using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using ZalveLix.Tasks.Interfaces;
using ZalveLix.Tasks.Models;
using Obdenix.HUB.Setup.Services;

namespace Obdenix.HUB.Setup.Tasks;

// Picks the Windows service name and display name for an install.
//
// A service that already runs an executable under the install path (or under the migration source) is reused,
// or renamed when another name is requested. A fresh install uses the canonical name when no other service holds
// it and otherwise adds a numeric suffix. A requested name that another service already uses fails the task.
//
// The chosen name is published into $(ServiceNameVariable) and its display name into $(DisplayNameVariable).
// On a rename, the name of the service to be removed goes into $(PreviousServiceNameVariable).
public class ResolveServiceNamesTask : ISetupTask
{
    // HKLM\SYSTEM\CurrentControlSet\Services: every installed Windows service with its binary path.
    private const string ServicesRoot = @"SYSTEM\CurrentControlSet\Services";

    public string InstallPath { get; set; } = string.Empty;
    public string MigrateFromPath { get; set; } = string.Empty;
    public string ServiceNameVariable { get; set; } = string.Empty;
    public string DisplayNameVariable { get; set; } = string.Empty;
    public string NewServiceVariable { get; set; } = string.Empty;
    public string DefaultServiceName { get; set; } = string.Empty;
    public string DefaultDisplayName { get; set; } = string.Empty;
    public string ExpectedExecutableName { get; set; } = string.Empty;
    public string RequestedServiceName { get; set; } = string.Empty;
    public string RequestedDisplayName { get; set; } = string.Empty;
    public string PreviousServiceNameVariable { get; set; } = string.Empty;
    public string RenameVariable { get; set; } = string.Empty;

    public Task ExecuteAsync(ITaskContext context, IProgress<TaskProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        var installPath = context.Resolve(InstallPath);
        var requestedName = context.Resolve(RequestedServiceName)?.Trim() ?? string.Empty;
        var requestedDisplay = context.Resolve(RequestedDisplayName)?.Trim() ?? string.Empty;

        IReadOnlyList<ServiceEntry> services;
        try
        {
            services = ReadInstalledServices();
        }
        catch (Exception ex)
        {
            LogService.LogWarning($"Could not enumerate Windows services (using canonical name '{DefaultServiceName}'): {ex.Message}");
            // An empty list makes Pick fall through to the canonical name, so a registry failure
            // never blocks the install.
            services = Array.Empty<ServiceEntry>();
        }

        var resolution = Pick(services, installPath, DefaultServiceName, DefaultDisplayName,
            ExpectedExecutableName, requestedName, requestedDisplay,
            context.Resolve(MigrateFromPath));

        // Only a requested name can carry a conflict owner; the suffix search never reports one.
        if (!string.IsNullOrEmpty(resolution.ConflictOwner))
        {
            throw new InvalidOperationException(
                $"The service name '{resolution.Name}' is already used by another Windows service ('{resolution.ConflictOwner}'). " +
                "Choose a different service name and run setup again.");
        }

        if (!string.IsNullOrEmpty(resolution.PreviousName))
        {
            LogService.Log($"Renaming the Windows service at {installPath}: '{resolution.PreviousName}' will be removed and '{resolution.Name}' created.");
            if (progress != null)
            {
                progress.Report(new TaskProgress { Message = $"Renaming service '{resolution.PreviousName}' to '{resolution.Name}'." });
            }
        }
        else if (!resolution.IsNew)
        {
            LogService.Log($"Reconfiguring existing Windows service '{resolution.Name}' at {installPath}.");
            if (progress != null)
            {
                progress.Report(new TaskProgress { Message = "Using existing Windows service '" + resolution.Name + "'." });
            }
        }
        else if (string.IsNullOrEmpty(requestedName) &&
                 !string.Equals(resolution.Name, DefaultServiceName, StringComparison.OrdinalIgnoreCase))
        {
            LogService.Log($"Service name '{DefaultServiceName}' is taken by another install; using '{resolution.Name}' ('{resolution.Display}').");
        }
        else
        {
            LogService.Log($"No Windows service serves {installPath}; will create '{resolution.Name}' ('{resolution.Display}').");
        }

        // Both variables are set even on the migration path, so later steps see the reused or
        // renamed name, not the canonical one.
        context.SetVariable(ServiceNameVariable, resolution.Name);
        context.SetVariable(DisplayNameVariable, resolution.Display);
        if (!string.IsNullOrEmpty(NewServiceVariable))
        {
            // The flag is written as the strings "True" and "False" because task variables are
            // strings.
            context.SetVariable(NewServiceVariable, resolution.IsNew ? "True" : "False");
        }
        if (!string.IsNullOrEmpty(PreviousServiceNameVariable))
        {
            context.SetVariable(PreviousServiceNameVariable, resolution.PreviousName ?? string.Empty);
        }
        if (!string.IsNullOrEmpty(RenameVariable))
        {
            // A rename is signalled only when a previous service is to be removed; a conflict
            // never sets it, because the task has already thrown.
            context.SetVariable(RenameVariable, string.IsNullOrEmpty(resolution.PreviousName) ? "False" : "True");
        }

        return Task.CompletedTask;
    }

    // True when any installed Windows service runs an executable under the given install path.
    public static bool ServiceExistsForPath(string installPath, string? expectedExecutableName = null)
    {
        try
        {
            foreach (var service in ReadInstalledServices())
            {
                if (Matches(service, installPath, expectedExecutableName))
                {
                    return true;
                }
            }
        }
        catch
        {
            // Registry access failed - report no existing service.
        }
        return false;
    }

    private static bool Matches(ServiceEntry service, string installPath, string? expectedExecutableName)
    {
        var exePath = ExtractExecutablePath(service.ImagePath);
        if (!IsUnderPath(exePath, installPath))
        {
            return false;
        }
        if (string.IsNullOrEmpty(expectedExecutableName))
        {
            return true;
        }
        // Without an expected executable, any binary under the path counts, so a helper service in
        // the same folder would match too.
        return string.Equals(Path.GetFileName(exePath), expectedExecutableName, StringComparison.OrdinalIgnoreCase);
    }

    internal readonly record struct ServiceEntry(string Name, string ImagePath, string? DisplayName);

    internal readonly record struct Resolution(string Name, string Display, bool IsNew, string? PreviousName, string? ConflictOwner);

    // Decides the service name from the installed-service list, without touching the registry.
    // Order: keep or rename a service serving this path (or the migration source); install a requested name;
    // keep the canonical name when it is free; otherwise add a numeric suffix.
    internal static Resolution Pick(IReadOnlyList<ServiceEntry> services, string installPath, string canonicalName,
        string canonicalDisplay, string? expectedExecutableName = null, string? requestedName = null,
        string? requestedDisplay = null, string? migrateFromPath = null)
    {
        // Whitespace-only requests count as no request, so blank input falls back to reuse or the
        // canonical name.
        requestedName = string.IsNullOrWhiteSpace(requestedName) ? null : requestedName.Trim();
        // A missing display name falls back to the requested service name, not to the canonical
        // display name.
        requestedDisplay = string.IsNullOrWhiteSpace(requestedDisplay) ? requestedName : requestedDisplay.Trim();

        // 1) A service already serves this install directory. It is kept as it is, unless a different name
        //    was requested, in which case it is renamed.
        ServiceEntry? existing = null;
        foreach (var service in services)
        {
            // The first match in registry order wins when several services serve the same path.
            if (Matches(service, installPath, expectedExecutableName))
            {
                existing = service;
                break;
            }
        }

        // 2) Otherwise look for a service that serves the migration source.
        if (existing == null && !string.IsNullOrWhiteSpace(migrateFromPath))
        {
            foreach (var service in services)
            {
                if (Matches(service, migrateFromPath, expectedExecutableName))
                {
                    existing = service;
                    break;
                }
            }
        }

        if (existing.HasValue)
        {
            var service = existing.Value;
            // A service with no DisplayName value keeps the canonical display name.
            var existingDisplay = string.IsNullOrWhiteSpace(service.DisplayName) ? canonicalDisplay : service.DisplayName!;
            // A request that differs only in case is treated as the same name, so it never
            // triggers a rename.
            if (requestedName == null || string.Equals(service.Name, requestedName, StringComparison.OrdinalIgnoreCase))
            {
                return new Resolution(service.Name, existingDisplay, IsNew: false, PreviousName: null, ConflictOwner: null);
            }
            // The service being renamed is excluded, so its own display name cannot block the new
            // name.
            var requestedOwner = FindOwner(services, requestedName, requestedDisplay!, exclude: service.Name);
            return requestedOwner == null
                ? new Resolution(requestedName, requestedDisplay!, IsNew: true, PreviousName: service.Name, ConflictOwner: null)
                : new Resolution(requestedName, requestedDisplay!, IsNew: true, PreviousName: null, ConflictOwner: requestedOwner);
        }

        // Fresh install with a requested name: fail when another service already uses it.
        if (requestedName != null)
        {
            var requestedOwner = FindOwner(services, requestedName, requestedDisplay!, exclude: null);
            return requestedOwner == null
                ? new Resolution(requestedName, requestedDisplay!, IsNew: true, PreviousName: null, ConflictOwner: null)
                : new Resolution(requestedName, requestedDisplay!, IsNew: true, PreviousName: null, ConflictOwner: requestedOwner);
        }

        // 3) Fresh install: use the canonical name when free, otherwise look for a free suffix.
        var nameTaken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var displayTaken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var service in services)
        {
            // Every service counts as taken here, including ones with no display name.
            nameTaken.Add(service.Name);
            if (!string.IsNullOrWhiteSpace(service.DisplayName))
            {
                displayTaken.Add(service.DisplayName!);
            }
        }

        // Both the name and the display name must be free; a display-only clash also forces a
        // suffix.
        if (!nameTaken.Contains(canonicalName) && !displayTaken.Contains(canonicalDisplay))
        {
            return new Resolution(canonicalName, canonicalDisplay, IsNew: true, PreviousName: null, ConflictOwner: null);
        }
        // Suffixes run from 2 to 99, for example "Hub_2" with display "Hub (2)". The two are
        // chosen together so they always share a number.
        for (var suffix = 2; suffix < 100; suffix++)
        {
            var candidateName = $"{canonicalName}_{suffix}";
            var candidateDisplay = $"{canonicalDisplay} ({suffix})";
            if (!nameTaken.Contains(candidateName) && !displayTaken.Contains(candidateDisplay))
            {
                return new Resolution(candidateName, candidateDisplay, IsNew: true, PreviousName: null, ConflictOwner: null);
            }
        }
        // Every suffixed candidate is taken; the canonical name stays the last resort.
        return new Resolution(canonicalName, canonicalDisplay, IsNew: true, PreviousName: null, ConflictOwner: null);
    }

    private static string? FindOwner(IReadOnlyList<ServiceEntry> services, string name, string display, string? exclude)
    {
        foreach (var service in services)
        {
            if (exclude != null && string.Equals(service.Name, exclude, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            var byName = string.Equals(service.Name, name, StringComparison.OrdinalIgnoreCase);
            // Names and display names are checked crosswise, because Windows rejects a service
            // whose name or display name collides with either field of another service.
            var byDisplay = !string.IsNullOrWhiteSpace(service.DisplayName) &&
                (string.Equals(service.DisplayName!, name, StringComparison.OrdinalIgnoreCase) ||
                 string.Equals(service.DisplayName!, display, StringComparison.OrdinalIgnoreCase));
            var byNameAsDisplay = string.Equals(service.Name, display, StringComparison.OrdinalIgnoreCase);
            if (byName || byDisplay || byNameAsDisplay)
            {
                return service.Name;
            }
        }
        return null;
    }

    // The name of the Windows service serving the given install path, or null.
    public static string? FindServiceNameForPath(string installPath, string? expectedExecutableName = null)
    {
        try
        {
            foreach (var service in ReadInstalledServices())
            {
                if (Matches(service, installPath, expectedExecutableName))
                {
                    return service.Name;
                }
            }
        }
        catch
        {
            // Registry access failed - report no existing service.
        }
        return null;
    }

    // Name of a Windows service already using `name`, when it lives outside `installPath` (and the migration source).
    public static string? FindForeignOwner(string? name, string installPath, string? expectedExecutableName = null, string? migrateFromPath = null)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }
        try
        {
            foreach (var service in ReadInstalledServices())
            {
                if (Matches(service, installPath, expectedExecutableName) ||
                    (!string.IsNullOrWhiteSpace(migrateFromPath) && Matches(service, migrateFromPath!, expectedExecutableName)))
                {
                    continue;
                }
                // Unlike FindOwner, only one string is compared here, against both the name and
                // the display name.
                if (string.Equals(service.Name, name.Trim(), StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(service.DisplayName, name.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return service.Name;
                }
            }
        }
        catch
        {
            // ignore
        }
        return null;
    }

    // Extracts "<path>\<exe>" from a service ImagePath, dropping arguments and expanding environment variables.
    internal static string? ExtractExecutablePath(string? imagePath)
    {
        if (string.IsNullOrWhiteSpace(imagePath))
        {
            return null;
        }
        var trimmed = imagePath!.Trim();
        string executable;
        if (trimmed.StartsWith("\"", StringComparison.Ordinal))
        {
            var closing = trimmed.IndexOf('"', 1);
            // A lone opening quote with nothing after it, or an empty pair, falls back to
            // stripping all quotes.
            executable = closing > 1 ? trimmed.Substring(1, closing - 1) : trimmed.Trim('"');
        }
        else
        {
            // Unquoted paths are cut after the first ".exe", so a folder name containing ".exe"
            // ends the path early.
            var exeIndex = trimmed.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            if (exeIndex >= 0)
            {
                executable = trimmed.Substring(0, exeIndex + 4);
            }
            else
            {
                var spaceIndex = trimmed.IndexOf(' ');
                // Without ".exe" the path ends at the first space, which truncates unquoted paths
                // that contain spaces.
                executable = spaceIndex > 0 ? trimmed.Substring(0, spaceIndex) : trimmed;
            }
        }
        try
        {
            return Environment.ExpandEnvironmentVariables(executable);
        }
        catch
        {
            return executable;
        }
    }

    // True when the executable lives under the install directory (case-insensitive Windows-style path handling).
    internal static bool IsUnderPath(string? exePath, string? installPath)
    {
        if (string.IsNullOrWhiteSpace(exePath) || string.IsNullOrWhiteSpace(installPath))
        {
            return false;
        }
        try
        {
            // The trailing separator stops "C:\App" from matching "C:\App2\x.exe".
            var root = Path.GetFullPath(installPath!).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(exePath!);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }

    private static IReadOnlyList<ServiceEntry> ReadInstalledServices()
    {
        var services = new List<ServiceEntry>();
        // The 64-bit view is opened explicitly so that a 32-bit setup process still reads the real
        // Services key instead of a redirected one.
        using var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        using var root = hklm.OpenSubKey(ServicesRoot);
        if (root == null)
        {
            return services;
        }
        foreach (var name in root.GetSubKeyNames())
        {
            try
            {
                using var key = root.OpenSubKey(name);
                var imagePath = key?.GetValue("ImagePath") as string;
                // Entries without an ImagePath, such as driver groups, cannot be matched to a path
                // and are skipped.
                if (imagePath == null || string.IsNullOrWhiteSpace(imagePath))
                {
                    continue;
                }
                services.Add(new ServiceEntry(name, imagePath, key!.GetValue("DisplayName") as string));
            }
            catch
            {
                // Inaccessible subkey - skip it.
            }
        }
        return services;
    }
}
