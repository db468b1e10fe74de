/*
 * Maps an XML element to a data source: only an element whose local name is exactly CustomList,
 * matched case-sensitively, becomes a CustomListElement, and every other element yields null.
 */
using System;
using System.Xml.Linq;
using Obdenix.HUB.RuntimeWrapper.ExtensionKit;
using Obdenix.Runtime;

namespace Obdenix.HUB.RuntimeWrapper.Helpers;

internal static class DataCreatorHelper
{
    public static DataElement? ToDataSourceFromXml(XElement element)
    {
        if (element.Name.LocalName.Equals("CustomList", StringComparison.Ordinal))
        {
            return CustomListElement.FromXml(element);
        }

        return null;
    }
}
