using Obdenix.Designer.DataModels;
using Obdenix.ExtensionKit;
namespace Obdenix.Designer
{
    /// <summary>
    /// Provides extension methods to the <see cref="CustomListPropertyDefinitionCollection"/> class.
    /// </summary>
    internal static class CustomListPropertyDefinitionCollectionExtensions
    {
        /// <summary>
        /// Converts the given <see cref="CustomListPropertyDefinitionCollection"/> to an instance of <see cref="PropertyInfoCollection"/>.
        /// </summary>
        /// <param name="collection">The collection to convert.</param>
        /// <returns>An instance of <see cref="PropertyInfoCollection"/> containing all property infos.</returns>
        public static PropertyInfoCollection ToPropertyInfoCollection(this CustomListPropertyDefinitionCollection collection)
        {
            // A null collection still yields an empty collection, never null, so callers can
            // enumerate the result directly.
            if (collection != null)
            {
                var newCollection = new PropertyInfoCollection();
                foreach (var item in collection)
                    newCollection.Add(new PropertyInfo() { Name = item.Name, Value = item.Value });
                return newCollection;
            }
            return new PropertyInfoCollection();
        }
    }
}
