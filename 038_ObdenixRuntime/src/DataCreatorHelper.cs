/*
 * Turns an XML element into a data element, handling only CustomList and returning null for any
 * other name.
 */
using System;

namespace Obdenix.Runtime
{
    static class DataCreatorHelper
    {
        public static DataElement ToDataSourceFromXml(System.Xml.Linq.XElement element)
        {
            // Matching ignores the XML namespace but is case-sensitive, so "customList" falls
            // through to null.
            if (element.Name.LocalName.Equals("CustomList", StringComparison.Ordinal))
            {
                return CustomListElement.FromXml(element);
            }
            return null;
        }
    }

}
