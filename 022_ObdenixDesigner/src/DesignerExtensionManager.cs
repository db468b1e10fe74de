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
