/*
 * Copies the properties of script user-data objects into new custom list elements, so that data
 * held by a script can be turned back into list objects and collections. Both methods follow the
 * Try pattern and return false with a null output when there is nothing to copy.
 */
using System.Linq;
using Obdenix.ExtensionKit;
using Obdenix.Runtime.Scripting;

namespace Obdenix.Runtime.Scripting
{
    internal static class UserDataExtensions
    {
        /// <summary>
        /// Returns false when the user data, its value or its property list is null; an empty
        /// property list still returns true with an empty element.
        /// </summary>
        public static bool TryCreateCustomListObjectElement(this ObjectElementUserData userData, out CustomListObjectElement objectElement)
        {
            if(userData?.Value?.Properties is not null)
            {
                objectElement = new();
                foreach(var property in userData.Value.Properties)
                {
                    objectElement.Add(property.Name, property.Value);
                }
                return true;
            }
            
            objectElement = null;
            return false;
        }

        /// <summary>
        /// Every item is cast to ObjectElement, so an item of any other type throws
        /// InvalidCastException. Items whose Properties is null are skipped, so items (a,
        /// null-properties, b) yield a collection of two.
        /// </summary>
        public static bool TryCreateCustomListObjectElementCollection(this ListElementUserData userData, out CustomListObjectElementCollection objectElementCollection)
        {
            if(userData?.Value?.Items is not null)
            {
                objectElementCollection = new();
                // Iterate of items converting them to an object element
                foreach (var item in userData.Value.Items.Cast<ObjectElement>())
                {
                    if(item.Properties is not null)
                    {
                        CustomListObjectElement objectElement = new();
                        foreach (var property in item.Properties)
                        {
                            objectElement.Add(property.Name, property.Value);
                        }
                        // Add it to the collection
                        objectElementCollection.Add(objectElement);
                    }
                }
                return true;
            }

            objectElementCollection = null;
            return false;
        }
    }
}
