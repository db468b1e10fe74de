/*
 * Resolves the project folder for the web runtime: GetProjectFolder returns the package's folder
 * path whatever obdenixId is passed, including null.
 */
using Obdenix.Runtime;

namespace Obdenix.Runtime.Web.Core
{
    /// <summary>
    /// Project-folder resolution for the web runtime.
    /// </summary>
    internal sealed class WebFolderManager : IFolderManager
    {
        private PbmxPackage _project;

        public WebFolderManager(PbmxPackage package)
        {
            _project = package;
        }

        public string GetProjectFolder(string obdenixId = null)
        {
            return _project.FolderPath;
        }
    }
}
