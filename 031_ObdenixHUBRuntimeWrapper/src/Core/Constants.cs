/*
 * Holds the fixed folder names and locations for machine-wide and per-user state and cache
 * storage, plus a URI scheme string. The machine-wide paths are compile-time constants built from
 * ObdenixPath. The per-user paths are resolved once, when the type is first used, from the current
 * user's local application data folder.
 */
using System;
using System.IO;

namespace Obdenix.HUB.RuntimeWrapper.Core;

internal static class Constants
{
    public const string LocalCacheFolderName = "LocalCache";
    public const string LocalStateFolderName = "LocalState";
    public const string ObdenixPath = @"c:\ProgramData\Obdenix";
    public const string ObdenixLocalStatePath = @$"{ObdenixPath}\{LocalStateFolderName}";
    public const string ObdenixLocalCachePath = @$"{ObdenixPath}\{LocalCacheFolderName}";
    public const string UriSchemePbmxData = "ts-pbmxdata";

    public static readonly string AppDataLocalPath =
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

    /// <summary>
    /// Per-user counterpart of ObdenixPath, below the current user's local application data
    /// folder.
    /// </summary>
    public static readonly string AppDataLocalObdenixPath = Path.Combine(AppDataLocalPath, "Obdenix");

    /// <summary>
    /// Per-user counterpart of ObdenixLocalStatePath; the next field mirrors ObdenixLocalCachePath.
    /// </summary>
    public static readonly string ObdenixCurrentUserLocalStateDir =
        Path.Combine(AppDataLocalObdenixPath, LocalStateFolderName);

    public static readonly string ObdenixCurrentUserLocalCacheDir =
        Path.Combine(AppDataLocalObdenixPath, LocalCacheFolderName);
}
