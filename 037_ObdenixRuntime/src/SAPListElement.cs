/*
 * Loads list rows through the connection held by the base class, either over OData via a
 * SapGatewayConnection or by running an XQL statement via a SapDirectRfcConnection.
 * SetupOverrideAsync must run before ReloadOverrideAsync, because it stores the prepared XQL text
 * on this element and the prepared URI on the gateway connection, and both are evaluated at reload
 * time. The gateway path fetches the evaluated URI joined with EntitySet and converts the body
 * with ODataDataHelper. The RFC path builds a fresh R3Connection for each reload, executes the
 * statement and copies the matching table columns into object elements. In both paths Items is
 * replaced only on success.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Xml.Linq;
using ERPConnect;
using ERPConnect.XtractQL;
using HtmlAgilityPack;
using Microsoft.OData;
using Obdenix.Common.Logging;
using Obdenix.Runtime.ConnectionManager;

namespace Obdenix.Runtime
{
    public class SapListElement : ReloadableListElement
    {
        public const string ReturnValueKeyName = "RETVAL";

        public string EntitySet { get; set; }

        public string XqlStatement { get; set; }

        public PreparedText PreparedXqlStatement { get; set; }

        /// <summary>
        /// Hides the base Connection behind a cast. The value is null when the base connection is
        /// not a SapConnection, so the type checks below then match neither connection kind.
        /// </summary>
        public SapConnection Connection => base.Connection as SapConnection;


        protected override async Task SetupOverrideAsync()
        {
            // The statement is prepared with the XQL-specific preparer, while the URI below uses
            // the general one, so the two texts are prepared by different rules.
            PreparedText preparedText = await ScriptHelper.PrepareEvalTextForXQLAsync(XqlStatement, true);
            PreparedXqlStatement = preparedText;

            if (Connection is SapGatewayConnection sapGatewayConnection)
            {
                preparedText = await ScriptHelper.PrepareEvalTextAsync(sapGatewayConnection.Uri, true);
                // The prepared URI is stored on the connection object itself, so GetEvaluatedUri
                // throws for a gateway connection until setup has run.
                sapGatewayConnection.PreparedUri = preparedText;
            }

            await base.SetupOverrideAsync();
        }

        public async Task<string> GetEvaluatedUri()
        {
            // Fails fast when setup has not prepared the URI. For any non-gateway connection, an
            // empty prepared text is evaluated instead.
            if (Connection is SapGatewayConnection sapGatewayConnection && sapGatewayConnection.PreparedUri == null)
            {
                throw new InvalidOperationException("PreparedUri is not available.");
            }

            return (Connection is SapGatewayConnection sapGatewayConnection1) ? await ScriptHelper.EvalPreparedTextAsync(sapGatewayConnection1.PreparedUri) : await ScriptHelper.EvalPreparedTextAsync(new PreparedText(string.Empty));
        }

        protected override void Validate()
        {
            // Only a gateway connection is required to have a URI. A missing or unsupported
            // connection is not checked here; it surfaces in ReloadOverrideAsync, when
            // GenerateSapConnection returns null.
            if (Connection is SapGatewayConnection gw && gw.Uri.IsNullOrEmpty())
            {
                throw new InvalidOperationException("Uri not defined for {0} data source.".ReplaceWith(GetType().Name.Replace("ListElement", string.Empty)));
            }

            if (MaxItems < 0)
            {
                throw new InvalidOperationException("MaxItems not valid for {0} data source.".ReplaceWith(GetType().Name.Replace("ListElement", string.Empty)));
            }

            if (Columns.Count == 0)
            {
                throw new InvalidOperationException("No columns are defined for {0} data source.".ReplaceWith(GetType().Name.Replace("ListElement", string.Empty)));
            }

            if (Columns.Any(c => c.Name.IsNullOrWhiteSpace() || c.ElementName.IsNullOrWhiteSpace()))
            {
                throw new InvalidOperationException("At least one columns is not valid for {0} data source.".ReplaceWith(GetType().Name.Replace("ListElement", string.Empty)));
            }
        }

        public override void LoadDataFromXml(XElement element)
        {
            base.LoadDataFromXml(element);

            // Unrecognised children are ignored, and if an element appears more than once, the
            // last occurrence wins.
            foreach (XElement element1 in element.Elements())
            {
                if (element1.Name.LocalName.Equals("EntitySet", StringComparison.Ordinal))
                {
                    EntitySet = element1?.Value ?? string.Empty;
                }
                else if (element1.Name.LocalName.Equals("XqlStatement", StringComparison.Ordinal))
                {
                    XqlStatement = element1?.Value ?? string.Empty;
                }
            }
        }

        public static SapListElement FromXml(XElement element)
        {
            return FromXml<SapListElement>(new SapListElement(), element, "SapList");
        }

        /// <summary>
        /// Sends a GET request with a 30 second timeout and wraps the response stream in an
        /// ODataMessage that carries the DataServiceVersion and Content-Type headers when present.
        /// Any exception, including the one thrown for a non-success status, is logged and turned
        /// into null, which ReloadOverrideAsync treats as a failed reload.
        /// </summary>
        private async Task<ODataMessage> OpenStreamFromUriAsync(string url)
        {
            try
            {
                AuthenticationHeaderValue authHeader = null;

                // Check if the connection OData!
                if (Connection is SapGatewayConnection gatewayConnection)
                {
                    // Check if the credentials are in the header and read it out
                    if (gatewayConnection.Authentication is HeaderBasedWebAuth headerBasedAuth)
                    {
                        // An Authorization header is sent only for header-based authentication;
                        // other authentication kinds send the request without one.
                        authHeader = new AuthenticationHeaderValue(headerBasedAuth.Scheme, headerBasedAuth.Parameter);
                    }
                }

                HttpClient client = new HttpClient();

                if (authHeader != null)
                {
                    client.DefaultRequestHeaders.Authorization = authHeader;
                }

                client.Timeout = TimeSpan.FromSeconds(30);

                Log.Verbose("OData: Sending request to '{0}'", url);
                var response = await client.GetAsync(url);
                Log.Verbose("OData: Received response ({0})", response.IsSuccessStatusCode ? "SUCCESS" : "FAILED");

                if (!response.IsSuccessStatusCode)
                {
                    // Thrown inside the try, so the catch below logs it and the caller receives
                    // null rather than this exception.
                    throw new InvalidOperationException(
                        $"Unknown error occurred during processing the request. (HTTP status: {response.StatusCode})");
                }

                // Create the OData Message to be provided in the response object
                ODataMessage mimeMessage = new();

                // Prepare the DataVersion from the response
                if (response.Headers.TryGetValues("DataServiceVersion", out var headerDataServiceVersion))
                {
                    var data = headerDataServiceVersion.FirstOrDefault();
                    if (!string.IsNullOrEmpty(data))
                    {
                        mimeMessage.SetHeader("DataServiceVersion", data);
                    }
                }

                // Prepare the ContenType from the response
                if (response.Content.Headers.TryGetValues("Content-Type", out var headerContentType))
                {
                    var data = headerContentType.FirstOrDefault();
                    if (!string.IsNullOrEmpty(data))
                    {
                        mimeMessage.SetHeader("Content-Type", data);
                    }
                }

                // The returned stream is read and disposed by the caller's StreamReader.
                mimeMessage.Stream = await response.Content.ReadAsStreamAsync();

                return mimeMessage;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Loads the rows: through a gateway connection the entity set is read as OData from the
        /// evaluated URI; through an RFC connection the evaluated XQL statement runs and its RETVAL
        /// result becomes the rows. Columns are matched by element name; others are ignored.
        /// </summary>
        protected override async Task<bool> ReloadOverrideAsync(Guid? flowId = null)
        {
            if (Connection is SapGatewayConnection)
            {
                // Trailing slashes are trimmed so that exactly one separator joins the URI and
                // EntitySet, e.g. 'base/svc/' with 'Orders' gives 'base/svc/Orders', and so does
                // 'base/svc'.
                var url = (await GetEvaluatedUri().ConfigureAwait(false)).TrimEnd('/') + "/" + EntitySet;
                var message = await OpenStreamFromUriAsync(url).ConfigureAwait(false);
                if (message?.Stream == null)
                {
                    return false;
                }

                using var reader = new System.IO.StreamReader(message.Stream);
                var content = await reader.ReadToEndAsync().ConfigureAwait(false);
                // Catches an OData error payload that arrived with a successful HTTP status. It is
                // logged, and Items keeps its previous value.
                var errorText = ODataDataHelper.GetErrorMessage(content);
                if (!errorText.IsNullOrEmpty())
                {
                    Log.Error(errorText);
                    return false;
                }

                Items = ODataDataHelper.GetData(content, Columns);
                return true;
            }

            var statement = await ScriptHelper.EvalPreparedTextAsync(PreparedXqlStatement).ConfigureAwait(false);
            // The statement is evaluated before this check. The check throws for any connection
            // that is neither a gateway nor a SapDirectRfcConnection.
            var connection = GenerateSapConnection() ?? throw new InvalidOperationException($"No SAP connection is defined for '{Name}'.");
            try
            {
                connection.Open();
                var xql = new XQL(connection);
                xql.Execute(statement);
                // A null table from CreateTable gives an empty item list through the fallback
                // below, not an exception.
                var table = XqlValueHelper.CreateTable(xql.Data);
                var items = new ObjectElementCollection();
                foreach (DataRow row in table?.Rows.Cast<DataRow>() ?? Enumerable.Empty<DataRow>())
                {
                    var item = new ObjectElement();
                    foreach (var column in Columns)
                    {
                        // Columns whose ElementName is missing from the result table are skipped,
                        // so an item can carry fewer properties than Columns. DBNull values become
                        // null.
                        if (table.Columns.Contains(column.ElementName))
                        {
                            var value = row[column.ElementName];
                            item.Add(column.CreateProperty(value is DBNull ? null : value));
                        }
                    }
                    items.Add(item);
                }

                Items = items;
                return true;
            }
            finally
            {
                // The finally block closes the connection after both a successful run and an
                // exception in Open, Execute or row copying.
                connection.Close();
            }
        }

        /// <summary>
        /// Creates the classic SAP connection based on connection details
        /// </summary>
        public R3Connection GenerateSapConnection()
        {
            // Only a SapDirectRfcConnection yields a connection; every other type returns null.
            // Each field read below is trimmed, so each of them must be non-null.
            if (Connection is SapDirectRfcConnection directConnection)
            {
                R3Connection connection = new R3Connection();
                connection.Language = directConnection.Language.Trim();
                connection.Client = directConnection.Client.Trim();
                connection.UserName = directConnection.UserName.Trim();
                connection.Password = directConnection.Password.Trim();

                // configure the SAP load balancing
                if (string.IsNullOrWhiteSpace(directConnection.MessageServer))
                {
                    connection.Host = directConnection.AppServer.Trim();
                    // Convert.ToInt32 parses the trimmed text, e.g. '00' gives 0, while
                    // non-numeric text such as 'ab' throws FormatException.
                    connection.SystemNumber = Convert.ToInt32(directConnection.SystemNumber.Trim());
                }
                else
                {
                    connection.UsesLoadBalancing = true;

                    connection.MessageServer = directConnection.MessageServer.Trim();
                    connection.LogonGroup = directConnection.LogonGroup.Trim();
                    connection.SID = directConnection.SID.Trim();
                }

                return connection;
            }

            return null;
        }
    }
}
