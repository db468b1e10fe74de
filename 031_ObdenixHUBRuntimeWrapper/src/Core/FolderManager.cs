/*
 * Supplies the working folder given at construction and the project's flows folder found by
 * FolderHelper, along with fixed ProgramData locations for local state and cache.
 */
using Obdenix.Common;
using Obdenix.HUB.RuntimeWrapper.Helpers;
using Obdenix.Runtime;

namespace Obdenix.HUB.RuntimeWrapper.Core;

internal class FolderManager : IFolderManager
{
    public FolderManager(string workingFolder)
    {
        WorkingFolder = workingFolder;
    }

    public string WorkingFolder { get; }

    public string GetProjectFolder(string obdenixId = null)
    {
        var fileItem = FolderHelper.GetObdenixFlowsFolder(obdenixId);
        // Returns null when FolderHelper returns no folder item.
        return fileItem?.FullName;
    }

    internal string _obdenixLocalStatePath = FolderPaths.ObdenixLocalStatePath;

    internal string _obdenixLocalCachePath = FolderPaths.ObdenixLocalCachePath;
}

internal static class FolderPaths
{
    public static string ObdenixLocalStatePath = "c:\\ProgramData\\Obdenix\\LocalState";

    public static string ObdenixLocalCachePath = "c:\\ProgramData\\Obdenix\\LocalCache";
}
