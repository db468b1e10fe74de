/*
 * Resolves the flows folder, which is either the configured RuntimeApplicationData.FlowFolder or a
 * default under FolderPaths.ObdenixLocalStatePath. It then finds the extensions definition file
 * inside the flows folder for a given id.
 */
using System.IO;

using Obdenix.HUB.Common.Extensions;

using Obdenix.Common;

using Obdenix.HUB.RuntimeWrapper.Core;

namespace Obdenix.HUB.RuntimeWrapper.Helpers
{
    internal static class FolderHelper
    {
        internal const string _extensionsFolderName = "Extensions";
        internal const string _extensionsDefinitionFileName = "Extensions.xml";

        public static DirectoryInfo GetObdenixFlowsFolder(string obdenixId = null)
        {
            if (string.IsNullOrEmpty(RuntimeApplicationData.FlowFolder))
            {
                var folder =
                    new DirectoryInfo(Path.Combine(FolderPaths.ObdenixLocalStatePath, "Obdenixs", "Flows"));

                // For example, obdenixId "abc" gives <ObdenixLocalStatePath>\Obdenixs\Flows\abc,
                // and a null or empty id gives the Flows folder itself.
                return string.IsNullOrEmpty(obdenixId) ? folder : new DirectoryInfo(Path.Combine(folder.FullName, obdenixId));
            }

            // A configured flow folder takes precedence and is returned as is, ignoring
            // obdenixId.
            return new DirectoryInfo(RuntimeApplicationData.FlowFolder);
        }

        public static string GetObdenixExtensionDefinitionPath(string obdenixId)
        {
            obdenixId.ThrowIfNullOrWhiteSpace(nameof(obdenixId));

            // When a flow folder is configured, the id has no effect and the lookup is made
            // directly under that folder.
            var extensionDefinitionFile = new FileInfo(Path.Combine(GetObdenixFlowsFolder(obdenixId).FullName, _extensionsFolderName, _extensionsDefinitionFileName));

            // The result is the Extensions folder path, not the XML file path, or null when the
            // definition file does not exist.
            return !extensionDefinitionFile.Exists ? null : extensionDefinitionFile.DirectoryName;
        }
    }
}
