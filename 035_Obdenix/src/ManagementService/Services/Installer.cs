using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Obdenix.ManagementService.Services;

/// <summary>
/// Installs the VLC libraries the web server unpacked into "libvlcunverified" (from the
/// designer's libvlc.zip) as the "libvlc" folder the runtime plays media with.
/// </summary>
internal static class Installer
{
    internal static string ObdenixDataDir { get; set; } = @"c:\ProgramData\Obdenix";

    private const string VlcFolderName = "libvlc";
    private const string UnverifiedSuffix = "unverified";
    private const string VlcLibraryFileName = "libvlc.dll";

    /// <summary>
    /// The file version of the installed libvlc.dll; an empty string when none is installed.
    /// </summary>
    public static string CheckVlcPlayerVersion()
    {
        var library = FindLibrary(Path.Combine(ObdenixDataDir, VlcFolderName));
        return library == null ? string.Empty : FileVersionInfo.GetVersionInfo(library).FileVersion ?? string.Empty;
    }

    /// <summary>
    /// Moves the unpacked folder to its place when it holds libvlc.dll; otherwise removes it and
    /// throws.
    /// </summary>
    public static void InstallVlcPlayer()
    {
        var unverified = Path.Combine(ObdenixDataDir, VlcFolderName + UnverifiedSuffix);
        if (!Directory.Exists(unverified))
        {
            throw new InvalidOperationException("The VLC libraries to install were not found.");
        }

        if (FindLibrary(unverified) == null)
        {
            Directory.Delete(unverified, true);
            throw new InvalidOperationException($"The VLC libraries to install hold no {VlcLibraryFileName}.");
        }

        Directory.Move(unverified, Path.Combine(ObdenixDataDir, VlcFolderName));
    }

    private static string FindLibrary(string folder)
    {
        return Directory.Exists(folder)
            ? Directory.EnumerateFiles(folder, VlcLibraryFileName, SearchOption.AllDirectories).FirstOrDefault()
            : null;
    }
}
