/*
 * Reads and writes the runtime configuration file. It is an XML document under the local
 * application data folder whose Properties element holds Property children, each with a Name
 * attribute and a text value. GetConfigurationXml is the common entry point and returns null when
 * the file is missing. The merge and filter methods leave out names in
 * RuntimeConstants.IgnoredPropertyNames, compared without regard to case.
 */
using Obdenix.Designer.Core;
using Obdenix.Designer.DataModels;
using System;
using System.IO;
using System.Xml.Linq;

namespace Obdenix.Designer.Helpers
{
    internal static class RuntimeHelper
    {
        public static String GetApplicationDataFolderPath()
        {
            String folderPath = null;
            // The folder is created on demand, including missing parents, so callers always get a
            // path that exists.
            folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obdenix\\LocalState");
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);
            return folderPath;
        }
        public static String GetConfigurationFilePath()
        {
            return Path.Combine(GetApplicationDataFolderPath(), "ObdenixRuntime.config");
        }
        public static XElement GetConfigurationXml(String filePath)
        {
            filePath.GetOrThrowIfNullOrEmpty(nameof(filePath));
            if (!File.Exists(filePath))
                return null;
            // XElement.Load throws on malformed XML, and nothing here catches it.
            return XElement.Load(filePath);
        }
        public static PropertyInfoCollection GetConfigurationProperties(String filePath)
        {
            XElement xml = GetConfigurationXml(filePath);
            // Returns null when the file or its Properties element is missing, and an empty
            // collection when Properties has no Property children.
            if (xml != null)
            {
                XElement xPropertiesContainer = xml.Element("Properties");
                if (xPropertiesContainer != null)
                {
                    PropertyInfoCollection properties = new PropertyInfoCollection();
                    foreach (XElement xProperty in xPropertiesContainer.Elements())
                    {
                        // Only children whose local name is exactly 'Property' are read, so a
                        // namespace is ignored but case must match.
                        if (xProperty.Name.LocalName.Equals("Property", StringComparison.Ordinal))
                        {
                            PropertyInfo property = new PropertyInfo();
                            property.Name = xProperty.AttributeValueOrDefault("Name");
                            property.Value = xProperty?.Value ?? String.Empty;
                            properties.Add(property);
                        }
                    }
                    return properties;
                }
            }
            return null;
        }
        public static void SetConfigurationProperties(String filePath, PropertyInfoCollection properties)
        {
            XElement xml = GetConfigurationXml(filePath);
            if (xml != null)
            {
                XElement xPropertiesContainer = xml.Element("Properties");
                if (xPropertiesContainer != null)
                {
                    // The container is cleared first, but Save runs only when properties has
                    // entries, so null or empty input leaves the file on disk unchanged. A missing
                    // file or Properties element means nothing is written or created.
                    xPropertiesContainer.RemoveNodes();

                    if (properties != null && properties.Count > 0)
                    {
                        foreach (PropertyInfo property in properties)
                            xPropertiesContainer.Add(new XElement("Property", new XAttribute("Name", property.Name), property.Value));
                        xml.Save(filePath);
                    }
                }
            }
        }

        public static PropertyInfoCollection GetNonSystemProperties(PropertyInfoCollection properties)
        {
            PropertyInfoCollection result = new PropertyInfoCollection();
            foreach (PropertyInfo property in properties)
            {
                if (!RuntimeConstants.IgnoredPropertyNames.Contains(property.Name, StringComparison.OrdinalIgnoreCase))
                    result.Add(property);
            }
            return result;
        }
        public static PropertyInfoCollection MergeConfigurationPropertiesWith(PropertyInfoCollection oldProperties, PropertyInfoCollection newProperties)
        {
            PropertyInfoCollection propertiesToBeRemoved = new PropertyInfoCollection();
            // Removals are gathered first because oldProperties is being enumerated. Ignored old
            // entries stay, every other old entry goes, and new non-ignored ones are appended: old
            // {X, A} and new {A2, B}, with only X ignored, becomes {X, A2, B}.
            foreach (PropertyInfo property in oldProperties)
            {
                if (!RuntimeConstants.IgnoredPropertyNames.Contains(property.Name, StringComparison.OrdinalIgnoreCase))
                    propertiesToBeRemoved.Add(property);
            }
            foreach (PropertyInfo property in propertiesToBeRemoved)
                oldProperties.Remove(property);

            foreach (PropertyInfo newProperty in newProperties)
            {
                if (!RuntimeConstants.IgnoredPropertyNames.Contains(newProperty.Name, StringComparison.OrdinalIgnoreCase))
                    oldProperties.Add(newProperty);
            }
            // The same oldProperties instance is returned, changed in place.
            return oldProperties;
        }
        public static PropertyInfoCollection UpdateConfigurationPropertiesWith(String filePath)
        {
            // Only reads and writes nothing: returns the non-ignored properties, or null when the
            // file or Properties element is missing.
            XElement xml = GetConfigurationXml(filePath);
            if (xml != null)
            {
                XElement xPropertiesContainer = xml.Element("Properties");
                if (xPropertiesContainer != null)
                {
                    PropertyInfoCollection newProperties = new PropertyInfoCollection();
                    foreach (XElement xProperty in xPropertiesContainer.Elements())
                    {
                        if (xProperty.Name.LocalName.Equals("Property", StringComparison.Ordinal))
                        {
                            String propertyName = xProperty.AttributeValueOrDefault("Name");
                            if (!RuntimeConstants.IgnoredPropertyNames.Contains(propertyName, StringComparison.OrdinalIgnoreCase))
                            {
                                PropertyInfo property = new PropertyInfo();
                                property.Name = propertyName;
                                property.Value = xProperty?.Value ?? String.Empty;
                                newProperties.Add(property);
                            }
                        }
                    }
                    return newProperties;
                }
            }
            return null;
        }
    }
}
