/*
 * Turns XML into tabular data. GetColumnNamesFromXElement proposes columns from one sample
 * element, mapping each column key to a display name. ParseTableFromXml reads the rows an XPath
 * selects and fills each column from an attribute, a child's attribute or element text, chosen by
 * the dotted form of the column's ElementName. Namespace declarations and prefixes are stripped
 * before the XPath runs, so paths use plain local names.
 */
using Obdenix.Common;
using Obdenix.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Obdenix.Runtime.Helpers
{
    public static class XmlDataHelper
    {
        /// <summary>
        /// Example: &lt;Row&gt;&lt;A x="2"/&gt;&lt;B/&gt;&lt;/Row&gt; yields A→A, "A.x"→x and B→B,
        /// while &lt;Row Id="1"&gt;&lt;A x="2"/&gt;&lt;/Row&gt; yields Id→Id and A→A. Keys go
        /// through Dictionary.Add, so a repeated key, such as two children with the same name,
        /// throws ArgumentException.
        /// </summary>
        public static Dictionary<string, string> GetColumnNamesFromXElement(XElement xElement)
        {
            var columnNames = new Dictionary<string, string>();

            if (xElement.HasAttributes)
            {
                foreach (var atr in xElement.Attributes().Where(a => !a.IsNamespaceDeclaration))
                {
                    columnNames.Add(atr.Name.LocalName, atr.Name.LocalName);
                }
            }

            // A leaf element becomes a single column named after itself, which stands for its
            // text.
            if (!xElement.HasElements)
            {
                columnNames.Add(xElement.Name.LocalName, xElement.Name.LocalName);
                return columnNames;
            }

            foreach (var childElement in xElement.Elements())
            {
                columnNames.Add(childElement.Name.LocalName, childElement.Name.LocalName);
                // HasAttributes also counts namespace declarations, so a root that carries only an
                // xmlns attribute still suppresses the nested attribute columns.
                if (!xElement.HasAttributes)
                {
                    // only add nested attributes when root element has no attributes at all
                    foreach (var atr in childElement.Attributes().Where(a => !a.IsNamespaceDeclaration))
                    {
                        columnNames.Add(childElement.Name.LocalName + '.' + atr.Name.LocalName, atr.Name.LocalName);
                    }
                }
            }
            return columnNames;
        }

        public static ObjectElementCollection ParseTableFromXml(ListElementColumnCollection columns, string xml, string xPath, int maxRows = 50)
        {
            var objectCollection = new ObjectElementCollection();

            if (string.IsNullOrWhiteSpace(xml))
            {
                return objectCollection;
            }

            // The verbatim pattern matches the literal characters backslash, r, backslash, n, not
            // a carriage return and line feed pair. Parse errors are not caught here and reach the
            // caller.
            var xDocument = XElement.Parse(xml.Replace(@"\r\n", ""));

            xDocument.Attributes().Where(x => x.IsNamespaceDeclaration).Remove();
            // Descendants() excludes the element itself, so the root is renamed separately here.
            xDocument.Name = xDocument.Name.LocalName;
            xDocument.Descendants().Attributes().Where(x => x.IsNamespaceDeclaration).Remove();

            foreach (var element in xDocument.Descendants())
            {
                element.Name = element.Name.LocalName;
            }

            var result = new XDocument(xDocument).XPathSelectElements(xPath);


            var rowCount = 0;
            foreach (var element in result)
            {
                // A maxRows of zero or less means no limit. With the default of 50, elements 1 to
                // 50 are read and the 51st ends the loop.
                if (maxRows > 0)
                {
                    if (rowCount++ >= maxRows)
                    {
                        break;
                    }
                }

                try
                {
                    var objEle = new ObjectElement();
                    foreach (var column in columns)
                    {
                        var colName = column.ElementName.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                        string columnValue = string.Empty;

                        // A one-part name reads an attribute of the row element. The final else
                        // branch also handles one-part names, so this value can still be replaced
                        // there.
                        if (colName.Length == 1)
                        {
                            var atrEle = element.Attribute(colName[0]);
                            if (atrEle != null)
                            {
                                columnValue = atrEle.Value;
                            }
                        }

                        // A two-part name means "element.attribute". It refers to the row element
                        // itself when the row's name matches the first part, otherwise to the
                        // row's direct child of that name.
                        if (colName.Length == 2)
                        {
                            if (element.Name.LocalName.Equals(colName[0]))
                            {
                                columnValue = element.AttributeValueOrDefault(colName[1]);
                            }
                            else
                            {
                                var childElement = element.Element(colName[0]);
                                if (childElement != null)
                                {
                                    columnValue = childElement.AttributeValueOrDefault(colName[1]);
                                }
                            }
                        }
                        else
                        {
                            // Reached for every part count except two. A childless row yields its
                            // own text, unless a one-part name matched an attribute. Otherwise the
                            // direct child named by the first part supplies its text, and it
                            // replaces an attribute value only when that child exists.
                            if (!element.HasElements && (colName.Length != 1 || element.Attribute(colName[0]) == null))
                            {
                                columnValue = element.Value;
                            }
                            else
                            {
                                var childElement = element.Element(colName[0]);
                                if (childElement != null)
                                {
                                    columnValue = childElement.Value;
                                }
                            }
                        }
                        objEle.Add(column.CreateProperty(columnValue));
                    }
                    objectCollection.Add(objEle);
                }
                catch (System.Exception ex)
                {
                    // An exception in any column discards the whole row, which is logged; later
                    // rows still load.
                    Log.Error(ex);
                }
            }

            return objectCollection;
        }
    }
}
