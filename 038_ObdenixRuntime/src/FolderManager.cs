/*
 * Returns the full path of an Obdenix folder, or null when FolderHelper returns no folder.
 */
namespace Obdenix.Runtime;

internal class FolderManager : IFolderManager
{
    public string? GetProjectFolder(string? obdenixId = null)
    {
        return FolderHelper.GetObdenixFolder(obdenixId)?.FullName;
    }
}
