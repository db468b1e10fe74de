/*
 * Parses a XAML string with XamlReader and returns the root if it is a DataTemplate; null or empty
 * input, or another root type, gives null.
 */
using System.IO;
using System.Windows;
using System.Windows.Markup;
using System.Xml;
using Obdenix.Designer.Core;

namespace Obdenix.Designer.Helpers;

internal static class DataTemplateHelper
{
    public static DataTemplate CreateTemplate(string templateString)
    {
        DataTemplate retVal = null;

        if (templateString.IsNotNullOrEmpty())
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(templateString)))
            {
                retVal = XamlReader.Load(reader) as DataTemplate;
            }
        }

        return retVal;
    }

}
