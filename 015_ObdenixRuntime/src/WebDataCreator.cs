/*
 * Creates the data source for a list XML element: CustomList elements become custom list data
 * sources, and an element with any other name becomes an unsupported list element that loads
 * nothing.
 */
using System;
using System.Xml.Linq;


namespace Obdenix.Runtime
{
    static class WebDataCreator
    {
        public static DataElement ToDataSourceFromXml(XElement element)
        {
            if (element.Name.LocalName.Equals("CustomList", StringComparison.Ordinal))
            {
                return WebCustomListElement.FromXml(element);
            }

            return DataElement.FromXml<WebUnsupportedListElement>(new WebUnsupportedListElement(), element, string.Empty);
        }
    }
}
