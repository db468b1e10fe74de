/*
 * Talks to an OData service over a URL resource connection to list its entity sets and to preview
 * rows from the chosen one. GetEntitySets fetches the $metadata document, parses every EntitySet
 * and the properties of its EntityType, and stores the result in ElementInfo.EntitySets.
 * GetPreviewDataAsync calls RetrieveData, which first rebuilds ElementInfo.ODataQueryUrl from
 * host, path, selected entity set and MaxItems, then reads the response. That text is checked for
 * a service error, turned into a table and stored as LastPreviewData. Both public operations wrap
 * any failure in a MessageException with a localized lead line.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Obdenix.Common;
using Obdenix.Common.Exceptions;
using Obdenix.Designer.ConnectionManager;
using Obdenix.Designer.DataModels;
using Obdenix.Designer.DataModels.Data.OData;

namespace Obdenix.Designer.Helpers.ElementInfoHelpers
{
    internal class ODataListElementInfoHelper : ElementInfoHelper<ODataListElementInfo>
    {
        /// <summary>
        /// Both URL builders cast this to UrlResourceConnectionInfo and read its Host.
        /// </summary>
        public ConnectionInfo InnerConnection { get; set; }
        internal ODataListElementInfoHelper(ODataListElementInfo elementInfo, ConnectionInfo connection) : base(elementInfo)
        {
            InnerConnection = connection;
        }

        /// <summary>
        /// ChangeColumnTypes receives the previous preview table together with the new one, so it
        /// must run before LastPreviewData is replaced.
        /// </summary>
        public override async Task GetPreviewDataAsync(CancellationToken cancellationToken)
        {
            await base.GetPreviewDataAsync(cancellationToken);

            var elementInfoPreviewData = new ElementInfoPreviewData();
            var queryResult = new DataTable("RESULT");
            Stream str = null;
            try
            {
                var queryResultText = await RetrieveData(cancellationToken);
                var error = ODataDataHelper.GetErrorMessage(queryResultText);
                if (!error.IsNullOrEmpty())
                {
                    throw new MessageException(error);
                }

                queryResult = ODataDataHelper.GetData(queryResultText, ElementInfo.SelectedProperties);
                
                await ChangeColumnTypes(LastPreviewData?.DataTable, queryResult).ConfigureAwait(false);
                
                elementInfoPreviewData.DataTable = queryResult;
                LastPreviewData = elementInfoPreviewData;
                
                UpdatePreviewData(true);
            }
            catch (Exception ex)
            {
                // On any failure the preview is cleared first. Only a MessageException, such as
                // the service error detected above, adds its own text; any other exception is
                // reported only through the generic localized line.
                ClearPreviewData();

                var messageBuilder = new StringBuilder();
                messageBuilder.AppendLine(ResourcesHelper.GetValue("ODataHelper_UnableToReadAndProcessODataData_"));
                if (ex is MessageException)
                {
                    messageBuilder.AppendLine();
                    messageBuilder.AppendLine(ex.Message);
                }
                throw new MessageException(messageBuilder.ToString());
            }
            finally
            {
                str?.Dispose();
                // The table stored in LastPreviewData is kept for the preview; any other table
                // is disposed here.
                if (!ReferenceEquals(LastPreviewData?.DataTable, queryResult))
                {
                    queryResult?.Dispose();
                }
            }
        }

        /// <summary>
        /// CreateODataQueryUrl is called for its side effect of refreshing
        /// ElementInfo.ODataQueryUrl, so each request uses the current entity set and MaxItems. The
        /// whole response body is read into one string.
        /// </summary>
        public async Task<string> RetrieveData(CancellationToken cancellationToken)
        {
            var urlResourceInfo = ElementInfo.Resource as UrlResourceInfo;

            CreateODataQueryUrl();

            // The filter is evaluated as script text and given a leading &, which fits after both
            // the trailing ? of the query URL and a $top parameter.
            string filter = ElementInfo.FilterString.IsNotNullOrEmpty()
                ? "&$filter=" + ScriptHelper.EvalText(ElementInfo.FilterString)
                : string.Empty;

            string str;
            using (var scr = new StreamReader(await urlResourceInfo.GetODataStream(cancellationToken, InnerConnection, ElementInfo.ODataQueryUrl + filter).ConfigureAwait(false)))
            {
                str = scr.ReadToEnd();
            }
            return str;
        }

        public async Task GetEntitySets(CancellationToken cancellationToken)
        {
            Stream str = null;
            try
            {
                var element = ElementInfo;

                var urlResourceInfo = ElementInfo.Resource as UrlResourceInfo;

                var queryUrl = CreateODataMetadataUrl();
                
                str = await urlResourceInfo.GetODataStream(cancellationToken, InnerConnection, queryUrl).ConfigureAwait(false);

                // A null stream leaves the element with no entity sets and raises no error.
                if (str == null)
                {
                    ElementInfo.EntitySets = null;
                    return;
                }

                // An empty body from a URL resource connection is replaced by a small XML status
                // document so the parsing below still succeeds. That document holds no EntitySet
                // nodes, so the result is an empty collection rather than a load error.
                if (str.Length == 0 && InnerConnection is UrlResourceConnectionInfo)
                {
                    str.Dispose();

                    var now = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture);
                    var mqttSuccessResponse = "<Response><Status>OK</Status><Timestamp>" + now + "</Timestamp></Response>";

                    str = new MemoryStream(Encoding.UTF8.GetBytes(mqttSuccessResponse));
                }

                string queryResultText;
                using (var scr = new StreamReader(str))
                {
                    queryResultText = scr.ReadToEnd();
                }

                var error = ODataDataHelper.GetErrorMessage(queryResultText);
                if (!error.IsNullOrEmpty())
                {
                    throw new MessageException(error);
                }

                var entitySetCollection = new ODataEntitySetInfoCollection();
                var document = new XmlDocument();
                document.LoadXml(queryResultText);
                // Matching on local-name() makes the queries independent of the namespace prefixes
                // used in the metadata document.
                foreach (XmlNode node in document.SelectNodes("//*[local-name()='EntitySet']"))
                {
                    var entitySetInfo = new ODataEntitySetInfo();

                    entitySetInfo.Name = node.Attributes["Name"].Value;
                    var typeName = node.Attributes["EntityType"].Value;
                    // Only the part after the last dot is kept, so Model.Product becomes Product;
                    // a name without a dot stays whole because LastIndexOf returns -1.
                    typeName = typeName.Substring(typeName.LastIndexOf(".") + 1);

                    var typeDefinition = document.SelectSingleNode("//*[local-name()='EntityType' and @Name='" + typeName + "']");

                    // An entity set whose type definition is not found is still added, with no
                    // properties.
                    if (typeDefinition != null)
                    {
                        foreach (XmlNode propertyNode in typeDefinition.SelectNodes(".//*[local-name()='Property']"))
                        {
                            var property = new ODataEntityPropertyInfo();
                            property.Name = propertyNode.Attributes["Name"].Value;
                            
                            // Edm.Boolean maps to Boolean, the five numeric Edm types listed map
                            // to Number, and any other type, such as Edm.String or Edm.DateTime,
                            // is treated as String.
                            switch (propertyNode.Attributes["Type"].Value)
                            {
                                case "Edm.Boolean":
                                    property.Type = ListElementColumnInfoDataType.Boolean;
                                    break;
                                case "Edm.Decimal":
                                    property.Type = ListElementColumnInfoDataType.Number;
                                    break;
                                case "Edm.Double":
                                    property.Type = ListElementColumnInfoDataType.Number;
                                    break;
                                case "Edm.Int16":
                                    property.Type = ListElementColumnInfoDataType.Number;
                                    break;
                                case "Edm.Int32":
                                    property.Type = ListElementColumnInfoDataType.Number;
                                    break;
                                case "Edm.Int64":
                                    property.Type = ListElementColumnInfoDataType.Number;
                                    break;
                                default:
                                    property.Type = ListElementColumnInfoDataType.String;
                                    break;
                            }

                            entitySetInfo.EntityProperties.Add(property);
                        }
                    }
                    entitySetCollection.Add(entitySetInfo);
                }
                ElementInfo.EntitySets = entitySetCollection;
            }
            catch (Exception ex)
            {
                // A missing Name, EntityType or Type attribute ends up here as an ordinary
                // exception and is reported only through the generic metadata message.
                var messageBuilder = new StringBuilder();
                messageBuilder.AppendLine(ResourcesHelper.GetValue("ODataHelper_UnableToReadAndProcessODataMetadata_"));
                if (ex is MessageException)
                {
                    messageBuilder.AppendLine();
                    messageBuilder.AppendLine(ex.Message);
                }
                throw new MessageException(messageBuilder.ToString());
            }
            finally
            {
                str?.Dispose();
            }
        }

        /// <summary>
        /// Host and UrlPath are each evaluated as script text, joined, trimmed of whitespace and
        /// trailing slashes, and given /$metadata. A path ending in / therefore still yields a
        /// single slash before $metadata.
        /// </summary>
        public string CreateODataMetadataUrl()
        {
            var urlBuilder = new StringBuilder();
            var urlResourceInfo = ElementInfo.Resource as UrlResourceInfo;

            var urlResouceConnectionInfo = InnerConnection as UrlResourceConnectionInfo;

            urlBuilder
                .Append((ScriptHelper.EvalText(urlResouceConnectionInfo.Host) + ScriptHelper.EvalText(urlResourceInfo.UrlPath)).Trim().TrimEnd('/'))
                .Append("/$metadata");
            
            return Uri.EscapeUriString(urlBuilder.ToString());
        }

        /// <summary>
        /// After the entity set name the URL always ends in ?, and a positive numeric MaxItems adds
        /// &amp;$top. For entity set Orders and MaxItems "25" the tail is /Orders?&amp;$top=25,
        /// while MaxItems "0" or empty leaves /Orders?. The result is stored on the element rather
        /// than returned.
        /// </summary>
        public void CreateODataQueryUrl()
        {
            var urlBuilder = new StringBuilder();
            var urlResourceInfo = ElementInfo.Resource as UrlResourceInfo;
            var urlResouceConnectionInfo = InnerConnection as UrlResourceConnectionInfo;

            urlBuilder
                .Append((ScriptHelper.EvalText(urlResouceConnectionInfo.Host) + ScriptHelper.EvalText(urlResourceInfo.UrlPath)).Trim().TrimEnd('/'))
                .Append("/").Append(ElementInfo.SelectedEntitySet.Name).Append("?");

            if (int.TryParse(ElementInfo.MaxItems, out var top) && top > 0)
            {
                urlBuilder.Append("&$top=").Append(top);
            }
            
            var odataUrl = Uri.EscapeUriString(urlBuilder.ToString());

            ElementInfo.ODataQueryUrl = odataUrl;
        }
    }
}
