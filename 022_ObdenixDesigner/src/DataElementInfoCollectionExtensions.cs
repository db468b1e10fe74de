using Obdenix.Designer.DataModels;
using System.Collections.Generic;
namespace Obdenix.Designer
{
    /// <summary>
    /// Provides extension methods for the <see cref="DataElementInfoCollection"/> class.
    /// </summary>
    internal static class DataElementInfoCollectionExtensions
    {
        /// <summary>
        /// Retrieves all data element properties as dictionary where the element name holds the key and the element holds the value.
        /// </summary>
        /// <param name="value">The data element to convert.</param>
        /// <returns>A dictionary containing all data elements.</returns>
        public static Dictionary<string, object> ToDictionary(this DataElementInfoCollection value)
        {
            var dictionary = new Dictionary<string, object>();
            if (value != null)
            {
                foreach (var element in value)
                {
                    // The indexer is used instead of Add, so a duplicate name keeps the last value
                    // and does not throw. A null name still throws.
                    dictionary[element.Name] = element.Value;
                }
            }
            return dictionary;
        }
    }
}
