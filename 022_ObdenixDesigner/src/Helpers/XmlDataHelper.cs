/*
 * Loads XML from a resource and turns it into column lists and table rows. GetXmlAsync reads and
 * parses a resource's stream. GetColumnNamesFromXElement proposes column paths from the shape of
 * one sample element. ParseTableFromXml strips namespaces and applies column paths to the rows an
 * XPath selects. Both use the same dotted names, a child or child.attribute, for discovery and
 * extraction.
 */
using Obdenix.Common.Exceptions;
using Obdenix.Common.Logging;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Obdenix.Designer.Helpers
{
    internal static class XmlDataHelper
    {
        public static async Task<XElement> GetXmlAsync(ResourceInfo resource, ConnectionInfo connection, CancellationToken cancellationToken)
        {
            Stream stream = null;

            try
            {
                stream = await resource.GetStream(cancellationToken, connection).ConfigureAwait(false);
                // An empty answer from a URL resource is replaced by a small OK response stamped
                // with local time, so a bodiless reply still parses; an empty stream from any
                // other resource reaches XElement.Load and fails.
                if (stream.Length == 0 && resource is UrlResourceInfo)
                {
                    stream.Dispose();
                    var now = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture);
                    stream = new MemoryStream(Encoding.UTF8.GetBytes("<Response><Status>OK</Status><Timestamp>" + now + "</Timestamp></Response>"));
                }
                return XElement.Load(stream);
            }
            catch (Exception e)
            {
                // Every failure, including a null stream from GetStream, is rethrown as a
                // MessageException with the original as inner exception.
                throw new MessageException(ResourcesHelper.GetValue("XmlDataHelper_UnableToReadAndProcessXMLData_"), e);
            }
            finally
            {
                // XElement.Load has read the whole stream by now; an empty stream replaced above
                // was already disposed, so only its replacement is disposed here.
                stream?.Dispose();
            }
        }

        /// <summary>
        /// Keys are column paths and values the bare names. For &lt;Item&gt;&lt;Name/&gt;&lt;Price
        /// cur="EUR"/&gt;&lt;/Item&gt; this returns Name, Price and Price.cur; if Item also had an
        /// id attribute it would return id, Name and Price, because child attributes are listed
        /// only when the element has none. Dictionary.Add throws when a key repeats, such as two
        /// children with the same name.
        /// </summary>
        public static Dictionary<string, string> GetColumnNamesFromXElement(XElement xElement)
        {
            var result = new Dictionary<string, string>();
            if (xElement.HasAttributes)
            {
                foreach (var a in xElement.Attributes().Where(a => !a.IsNamespaceDeclaration))
                {
                    result.Add(a.Name.LocalName, a.Name.LocalName);
                }
            }

            if (!xElement.HasElements)
            {
                result.Add(xElement.Name.LocalName, xElement.Name.LocalName);
                return result;
            }

            var elements = xElement.Elements();
            foreach (var child in elements)
            {
                result.Add(child.Name.LocalName, child.Name.LocalName);
                if (!xElement.HasAttributes)
                {
                    foreach (var a in child.Attributes().Where(a => !a.IsNamespaceDeclaration))
                    {
                        result.Add(child.Name.LocalName + "." + a.Name.LocalName, a.Name.LocalName);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// A maxRows of zero or less reads every selected element. Parse and XPath errors
        /// propagate, while an error inside one row drops only that row after logging it.
        /// </summary>
        public static ObjectElementInfoCollection ParseTableFromXml(ListElementColumnInfoCollection columns, string xml, string xPath, int maxRows = 50)
        {
            ObjectElementInfoCollection collection = new ObjectElementInfoCollection();

            if (string.IsNullOrWhiteSpace(xml))
            {
                return collection;
            }

            // Removes the literal text backslash-r-backslash-n, not real line breaks.
            var xml2imp = xml.Replace("\\r\\n", "");

            var root = XElement.Parse(xml2imp);

            // Namespace declarations and prefixes are removed throughout, so the XPath and column
            // names can use plain local names.
            root.Attributes().Where((Func<XAttribute, bool>)(x => x.IsNamespaceDeclaration)).Remove();
            root.Name = root.Name.LocalName;
            root.Descendants().Attributes().Where((Func<XAttribute, bool>)(x => x.IsNamespaceDeclaration)).Remove();
            foreach (var elem in root.Descendants())
            {
                elem.Name = elem.Name.LocalName;
            }

            var environmentCollection = new XDocument(root).XPathSelectElements(xPath);
            int i = 0;
            foreach (var element in environmentCollection)
            {
                // The counter rises before the check, so with maxRows 50 the 51st element ends the
                // loop; a row that fails below still counts.
                if (maxRows > 0)
                {
                    if (i++ >= maxRows)
                    {
                        break;
                    }
                }

                try
                {
                    var curRecord = new ObjectElementInfo();

                    foreach (var c in columns)
                    {
                        string path = c.ElementName;

                        // Empty parts are dropped, so Price..cur splits into Price and cur.
                        var split = path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

                        string result = string.Empty;
                        if (split.Length == 1)
                        {
                            var attr = element.Attribute(split[0]);
                            if (attr != null)
                                result = attr.Value;
                        }
                        // This is not an else-if. A one-part path also enters the else branch
                        // below, so a child element's text can overwrite a matching attribute value.
                        if (split.Length == 2)
                        {
                            // A two-part path may name the row element itself, reading its own
                            // attribute, or a child, reading that child's attribute; a missing
                            // child leaves an empty value.
                            if (element.Name.LocalName.Equals(split[0], StringComparison.Ordinal))
                            {
                                result = element.AttributeValueOrDefault(split[1]);
                            }
                            else
                            {
                                var child = element.Element(split[0]);
                                if (child != null)
                                {
                                    result = child.AttributeValueOrDefault(split[1]);
                                }
                            }
                        }
                        else
                        {
                            // A leaf row yields its own text for every such column, whatever the
                            // column name, unless a one-part name matched one of its attributes.
                            if (!element.HasElements && (split.Length != 1 || element.Attribute(split[0]) == null))
                                result = element.Value;
                            else
                            {
                                // Paths of three or more parts also reach here and use only their
                                // first part; an empty path throws on split[0] for a row with
                                // children, which drops the row.
                                var child = element.Element(split[0]);
                                if (child != null)
                                {
                                    result = child.Value;
                                }
                            }
                        }

                        // Each column adds one property in column order, passing an empty string
                        // when nothing matched.
                        curRecord.Add(c.CreateProperty(result, false));
                    }

                    collection.Add(curRecord);
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
            }

            return collection;
        }
    }
}
