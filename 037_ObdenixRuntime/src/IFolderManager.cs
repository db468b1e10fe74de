/*
 * Returns a project folder path, optionally for a given Obdenix ID.
 */
namespace Obdenix.Runtime
{
    public interface IFolderManager
    {
        string GetProjectFolder(string obdenixId = null);
    }
}
