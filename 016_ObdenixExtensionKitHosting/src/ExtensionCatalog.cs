/*
 * Reads and writes the extension catalog XML. CatalogPath names either an .xml file or a directory
 * that holds Extensions.xml; a missing path or file yields an empty array instead of an error.
 * Before deserializing, reading rewrites the old default namespace to the new one so both catalog
 * variants map onto ExtensionCatalogXmlRoot. Writing always uses the new namespace.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Obdenix.ExtensionKit.Hosting.Core;

namespace Obdenix.ExtensionKit.Hosting
{
    public class ExtensionCatalog
    {
        public const string OldExtensionNamespace = "http://schemas.wellano-software.com/pbmx/2020/extensions";
        public const string NewExtensionNamespace = "http://schemas.obdenix.com/pbmx/2020/extensions";

        public ExtensionCatalog(string catalogPath)
        {
            CatalogPath = catalogPath;
        }

        public string CatalogPath { get; }

        public ExtensionCatalogEntry[] ReadExtensionsFromFile()
        {
            // The ".xml" ending, compared case-insensitively, is the only test for file versus
            // directory. "C:\ext\Catalog.XML" is read as a file, while "C:\ext" resolves to
            // "C:\ext\Extensions.xml".
            var isCatalogPath = CatalogPath?.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) == true;

            if (CatalogPath.IsNullOrWhiteSpace() || 
                isCatalogPath && !File.Exists(CatalogPath) ||
                !isCatalogPath && !Directory.Exists(CatalogPath))
            {
                return Array.Empty<ExtensionCatalogEntry>();
            }

            var fileName = isCatalogPath ? CatalogPath : Path.Combine(CatalogPath, "Extensions.xml");

            if (!File.Exists(fileName))
            {
                return Array.Empty<ExtensionCatalogEntry>();
            }

            MemoryStream memoryStream = null;
            // Cleared once the inner catch has logged, so the outer catch doesn't log the same
            // failure twice.
            var label = true;

            try
            {
                // Replace namespace name so that we can read old and new extension catalog definitions.
                var fileContent = File.ReadAllText(fileName);
                // Only a literal unprefixed xmlns attribute with the old value is replaced; any
                // other spelling of the declaration is left as is.
                fileContent = fileContent?.Replace("xmlns=\"" + OldExtensionNamespace + "\"", "xmlns=\"" + NewExtensionNamespace + "\"");

                memoryStream = new MemoryStream();

                using (var writer = new StreamWriter(memoryStream))
                {
                    writer.WriteAsync(fileContent);
                    writer.Flush();
                    // Rewinds the stream so the reader starts at the first character that was
                    // written.
                    memoryStream.Position = 0;

                    using (var reader = new StreamReader(memoryStream))
                    {
                        try
                        {
                            var s = new XmlSerializer(typeof(ExtensionCatalogXmlRoot));
                            var definition = (ExtensionCatalogXmlRoot)s.Deserialize(reader);

                            // A missing root or a missing Extensions element is treated as a
                            // failure, not as an empty catalog.
                            if (definition?.Extensions == null)
                            {
                                throw new InvalidOperationException("Serialization failed.");
                            }

                            return definition.Extensions;
                        }
                        catch (Exception exception)
                        {
                            ExtensionHostApplication.Current.Log?.Error("Unable to read content of XML extension file.", exception);
                            label = false;

                            throw;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                if (label)
                {
                    ExtensionHostApplication.Current.Log?.Error("An error occurred while reading the extension catalog.", exception);
                }

                throw;
            }
            finally
            {
                memoryStream?.Close();
            }
        }

        /// <summary>
        /// CatalogPath is used directly as the output file, so unlike reading it must name a file
        /// and not a directory. An existing file is overwritten.
        /// </summary>
        public void SaveExtensionsToFile(ExtensionCatalogEntry[] extensions)
        {
            extensions.ThrowIfNull(nameof(extensions));

            using (var writer = new StreamWriter(CatalogPath))
            {
                try
                {
                    var definition = new ExtensionCatalogXmlRoot { Extensions = extensions };
                    var serializer = new XmlSerializer(typeof(ExtensionCatalogXmlRoot), NewExtensionNamespace);
                    serializer.Serialize(writer, definition);
                }
                catch (Exception exception)
                {
                    ExtensionHostApplication.Current.Log?.Error("Unable to save content to XML extension file.", exception);

                    throw;
                }
            }
        }
    }
}
