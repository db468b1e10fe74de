using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.Helpers;
using Obdenix.ExtensionKit;
using Obdenix.ExtensionKit.Hosting;

namespace Obdenix.Designer
{
    /// <summary>
    /// The Designer's extension manager: loads the extensions of the extension package for every
    /// element, and gives the custom list definitions the dialogs and scripts show.
    /// </summary>
    internal class DesignerExtensionManager : ExtensionManager
    {
        private Task _reloading = Task.CompletedTask;

        /// <summary>The folder the Designer's extensions are installed in.</summary>
        public string RepositoryBasePath => FolderHelper.GetExtensionsFolderPath();

        /// <summary>
        /// Reloads the extensions installed in <see cref="RepositoryBasePath"/>. The host objects are
        /// what other extension hosts hand their extensions; the Designer's needs none of them.
        /// <see cref="InstallExtension"/> waits for the reload.
        /// </summary>
        public void Load(object designer, object buildingBlockManager, object uiExtensionServices)
        {
            _reloading = LoadExtensionsFromPackageAsync(RepositoryBasePath);
        }

        /// <summary>
        /// Installs the extension whose setup file lies in an extension folder: the folder's
        /// Extension.xml entry with the setup file's name as ID is registered in the extension list
        /// and loaded (the files are copied from a temporary copy of the folder).
        /// </summary>
        public async Task InstallExtension(string setupFilePath, object uiExtensionServices)
        {
            await _reloading.ConfigureAwait(true);

            var extensionFolderPath = System.IO.Path.GetDirectoryName(setupFilePath);
            var extensionID = System.IO.Path.GetFileNameWithoutExtension(setupFilePath);
            var catalogFilePath = System.IO.Path.Combine(extensionFolderPath!, "Extension.xml");
            if (!System.IO.File.Exists(catalogFilePath))
            {
                return;
            }

            var entry = (new ExtensionCatalog(catalogFilePath).ReadExtensionsFromFile() ?? Array.Empty<ExtensionCatalogEntry>())
                .FirstOrDefault(e => string.Equals(e.ID, extensionID, StringComparison.OrdinalIgnoreCase));
            if (entry == null)
            {
                return;
            }

            var copyFolderPath = ExtensionPackageHelper.CreateRandomTempFolder();
            try
            {
                FolderHelper.CopyFolder(extensionFolderPath, copyFolderPath, Array.Empty<string>());
                await ExtensionPackageHelper.InstallExtensionFromFolderAsync(copyFolderPath, entry, this).ConfigureAwait(true);
            }
            finally
            {
                ExtensionPackageHelper.DeleteFolder(copyFolderPath);
            }
        }

        /// <summary>The Designer loads extensions for all elements, so no element names are given.</summary>
        public Task<IList<ExtensionCatalogEntry>> LoadExtensionsFromPackageAsync(string extensionsFolderPath) =>
            LoadExtensionsFromPackageAsync(extensionsFolderPath, Array.Empty<string>());

        public Task<ExtensionDefinition> LoadExtensionAsync(ExtensionCatalogEntry info, string extensionsFolderPath) =>
            LoadExtensionAsync(info, extensionsFolderPath, Array.Empty<string>());

        /// <summary>
        /// The loaded definition of a custom list, or null. With <paramref name="withDynamicFunctions"/>
        /// a list that supports dynamic functions asks its extension for the functions that the
        /// element's parameter and properties give, and they replace the definition's dynamic ones.
        /// </summary>
        public CustomListDefinition GetCustomListDefinition(string customListId, bool withDynamicFunctions, CustomListElementInfo element)
        {
            var definition = CustomListDefinitions?.FirstOrDefault(d => d.ID == customListId);
            if (definition == null || !withDynamicFunctions || !definition.SupportsDynamicFunctions || element == null)
            {
                return definition;
            }

            if (CustomListID2DefinitionMap.TryGetValue(customListId, out var extensionDefinition))
            {
                var customList = GetExtension(extensionDefinition.ID)?.GetCustomList(customListId);
                if (customList != null)
                {
                    var dynamicFunctions = customList.GetDynamicFunctionsAsync(CustomListDataHelper.CreateData(definition, element)).GetAwaiter().GetResult();
                    definition.Functions.Refresh(dynamicFunctions);
                }
            }

            return definition;
        }
    }
}
