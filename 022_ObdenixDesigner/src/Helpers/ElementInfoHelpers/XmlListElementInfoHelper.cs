/*
 * Builds the preview table for an XML list element. It loads the resource stream through
 * InnerConnection, strips namespaces, selects rows with the element's XPath, and fills one column
 * per column definition from a child element's value or an attribute, up to a preview limit. Any
 * failed row fails the whole preview. Otherwise the table becomes LastPreviewData, and the column
 * definitions are restored afterwards. GetXmlDataAsync separately loads the XML through
 * XmlDataHelper and stores it with its load time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers
{
    /// <summary>
    /// Elementhelper for Xml-Lists to get preview data.
    /// </summary>
    class XmlListElementInfoHelper : ElementInfoHelper<XmlListElementInfo>
    {
        /// <summary>
        /// Buffered xml for same filename.
        /// </summary>
        private XElement _xmlElement;

        /// <summary>
        /// Time of the last xml load.
        /// </summary>
        private DateTime _timestamp;

        /// <summary>
        /// Passed to the resource when opening its stream; a URL resource connection also enables
        /// the empty-response substitute below.
        /// </summary>
        public ConnectionInfo InnerConnection { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlListElementInfoHelper" /> class.
        /// </summary>
        /// <param name="elementInfo">InfoObject of element.</param>
        internal XmlListElementInfoHelper(XmlListElementInfo elementInfo, ConnectionInfo connection)
            : base(elementInfo)
        {
            InnerConnection = connection;
        }

        /// <summary>
        /// Gets the preview data for this element. Result is stored in lastPreviewData.DataTable
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <exception cref="T:Obdenix.Common.Exceptions.MessageException"></exception>
        public override async Task GetPreviewDataAsync(
            CancellationToken cancellationToken)
        {
            await base.GetPreviewDataAsync(cancellationToken);

            var elementInfoPreviewData = new ElementInfoPreviewData();
            var queryResult = new DataTable("RESULT");
            Stream str = null;

            try
            {
                var element = ElementInfo;
                str = await element.Resource.GetStream(cancellationToken, InnerConnection).ConfigureAwait(false);

                // An empty reply from a URL connection is replaced by a small Response document
                // holding Status OK and the current time. That document still parses, so the
                // preview shows a result instead of an XML error.
                if (str.Length == 0 && InnerConnection is UrlResourceConnectionInfo)
                {
                    str.Dispose();
                    var strDateTime = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                    str = new MemoryStream(Encoding.UTF8.GetBytes("<Response><Status>OK</Status><Timestamp>" + strDateTime + "</Timestamp></Response>"));
                }

                var doc = XDocument.Load(str);

                // Remove Namespaces
                doc.Descendants().Attributes().Where(x => x.IsNamespaceDeclaration).Remove();

                foreach (var xElement in doc.Descendants())
                {
                    xElement.Name = xElement.Name.LocalName;
                }

                var rows = 0;
                // An unparsable MaxItems leaves 0, which the next step treats as no limit of its
                // own.
                int.TryParse(ElementInfo.MaxItems, out var maxLoadItems);

                // The preview setting caps the count. With a setting of 100, MaxItems "20" gives
                // 20, while "500", "0" or "abc" give 100.
                var maxitems = maxLoadItems >= SettingsHelper.ReadPreviewDataCount() || maxLoadItems == 0
                    ? SettingsHelper.ReadPreviewDataCount() : maxLoadItems;

                IEnumerable<XElement> result;
                try
                {
                    // An invalid XPath is reported as a readable message, with the original error
                    // attached.
                    result = doc.XPathSelectElements(element.ElementName);
                }
                catch (Exception e)
                {
                    throw new MessageException(
                        ResourcesHelper.GetValue("XmlElementInfoHelper_XMLPathIsNotValid_"), e);
                }

                try
                {
                    foreach (var xmlElementColumn in element.Columns)
                    {
                        // The column's ElementName is stored in DataColumn.Prefix so the row loop
                        // can read the mapping back. A duplicate column name throws here and is
                        // reported as invalid column definitions.
                        queryResult.Columns.Add(new DataColumn
                        {
                            ColumnName = xmlElementColumn.Name, Prefix = xmlElementColumn.ElementName
                        });
                    }
                }
                catch (Exception e)
                {
                    throw new MessageException(
                        ResourcesHelper.GetValue("_General_ColumnDefinitionsAreNotValid_"), e);
                }

                var errorMessage = new StringBuilder();
                foreach (var element1 in result.Take(maxitems))
                {
                    try
                    {
                        var dataRow = queryResult.NewRow();

                        foreach (DataColumn column in queryResult.Columns)
                        {
                            // "item.id" splits into two parts and reads attribute id, either from
                            // the row element when it is itself named item, or from its child
                            // item. "price" reads the text of child price, or the row's own text
                            // when that child is missing. An empty mapping gives no parts, so
                            // ns[0] throws and the row counts as failed.
                            var ns = column.Prefix.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

                            if (ns.Length == 2)
                            {
                                // Get attributes
                                if (element1.Name.LocalName.Equals(ns[0], StringComparison.InvariantCulture))
                                {
                                    dataRow[column.ColumnName] =
                                        element1.AttributeValueOrDefault(ns[1]);
                                }
                                else
                                {
                                    var cel1 = element1.Element(ns[0]);
                                    if (cel1 != null)
                                    {
                                        dataRow[column.ColumnName] = cel1.AttributeValueOrDefault(ns[1]);
                                    }
                                }
                            }
                            else
                            {
                                // Get element value
                                var cel1 = element1.Element(ns[0]);
                                if (cel1 != null)
                                {
                                    dataRow[column.ColumnName] = cel1.Value;
                                }
                                else
                                {
                                    dataRow[column.ColumnName] = element1.Value;
                                }
                            }
                        }

                        queryResult.Rows.Add(dataRow);
                        rows++;
                    }
                    catch (Exception)
                    {
                        // Failures do not stop the loop. The header line is written once and each
                        // failed row adds its element name, so one message lists every bad row.
                        if (errorMessage.Length == 0)
                        {
                            errorMessage.AppendLine("Could not load rows:");
                        }

                        errorMessage.AppendLine(element1.Name.LocalName ?? $"item {rows}");
                    }
                }

                if (errorMessage.Length > 0)
                {
                    // A single bad row discards the whole preview rather than showing the rows
                    // that did load.
                    throw new MessageException(errorMessage.ToString());
                }
            }
            catch (Exception ex)
            {
                // On any failure the partly filled table is disposed. Malformed XML becomes a
                // localized message, and everything else, including the messages built above, is
                // rethrown unchanged.
                queryResult.Dispose();
                if (ex is XmlException)
                {
                    throw new MessageException(
                        ResourcesHelper.GetValue("XmlElementInfoHelper_XMLIsInValid_"));
                }

                throw;
            }
            finally
            {
                // The stream is released on success and on failure, including the substitute
                // stream.
                str?.Dispose();
            }

            // Runs with the previous preview table, which is null on the first preview, and with
            // the new table before the new one is published.
            await this.ChangeColumnTypes(LastPreviewData?.DataTable, queryResult)
                .ConfigureAwait(false);
            // Column definitions are copied before UpdatePreviewData and written back by index
            // afterwards, so the element keeps its previous definitions. The collection must still
            // have at least as many entries as the copy.
            var clonedColmuns = (ListElementColumnInfoCollection)ElementInfo.Columns.Clone();
            LastPreviewData = new ElementInfoPreviewData { DataTable = queryResult };
            this.UpdatePreviewData(true);
            for (var i = 0; i < clonedColmuns.Count; i++)
            {
                ElementInfo.Columns[i] = clonedColmuns[i];
            }
        }

        /// <summary>
        /// Gets the xml data.
        /// </summary>
        /// <returns>Return xml as XElement.</returns>
        public async Task<XElement> GetXmlDataAsync(CancellationToken cancellationToken)
        {
            // The loaded XML is stored together with its load time before being returned.
            var xml = await XmlDataHelper
                .GetXmlAsync(ElementInfo.Resource, InnerConnection, cancellationToken)
                .ConfigureAwait(false);
            this._xmlElement = xml;
            this._timestamp = DateTime.Now;
            return this._xmlElement;
        }
    }
}
